/*
 * Synchronises the per-establishment neighbourhood delivery settings (status, delivery fee,
 * delivery time) from the remote API. Each record is upserted by GUID. Its establishment must
 * resolve through EmpresaServico, or the record fails. Its neighbourhood is matched locally by
 * name and municipality and, if absent, created with a municipality taken either from the record,
 * when a postal-code row confirms it, or from the establishment. BuscaOuCriacaoPorGuid fetches a
 * single missing record and feeds it through Sincroniza.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Newtonsoft.Json;
using ServiceImport.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class BairroEstabelecimentoServico : BaseServico
    {
        public BairroEstabelecimentoServico(EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public BairroEstabelecimentoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public void Sincroniza(Models.dbo.Empresa empresa, List<BairroEstabelecimento> retornoObjetos)
        {
            try
            {
                // An empty list triggers a full fetch from GetTodos, and an unsuccessful response
                // is thrown with its message.
                if (retornoObjetos.Any() == false)
                {
                    GenericSimpleResult apiRetorno = ObterDados("/api/SincronizaBairroEstabelecimento/GetTodos?guid=");
                    if (apiRetorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<BairroEstabelecimento>>(apiRetorno.Message);
                    }
                    else
                    {
                        throw new Exception(apiRetorno.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    var objetoExiste = _context.BairroEstabelecimento.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new BairroEstabelecimento();
                    }
                    // Edicao takes the local clock here rather than a date sent by the server.
                    objetoExiste.Edicao = DateTime.Now;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Status = item.Status;
                    objetoExiste.TaxaEntrega = item.TaxaEntrega;
                    objetoExiste.TempoEntrega = item.TempoEntrega;

                    // A blank establishment GUID aborts the whole sync, as does a GUID that cannot
                    // be resolved below. Items already saved before that point stay saved.
                    if (string.IsNullOrEmpty(item.EstabelecimentoGuid))
                    {
                        throw new Exception("Bairro por Estabelecimento : Estabelecimento não encontrado -> " +
                                            item.EstabelecimentoGuid);
                    }

                    var estGuid = Guid.Parse(item.EstabelecimentoGuid);
                    var empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    var result = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estGuid);
                    if (result != null)
                    {
                        objetoExiste.EstabelecimentoID = result.ID;
                    }
                    else
                    {
                        throw new Exception("Bairro por Estabelecimento : Estabelecimento não encontrado -> " +
                                            item.EstabelecimentoGuid);
                    }


                    // The match is exact on name and on the municipality ID sent by the server.
                    // Any difference in spelling or case therefore creates a new neighbourhood.
                    var bairro = _context.Bairro.FirstOrDefault(x => x.Nome == item.BairroNome && x.MunicipioID == item.BairroMunicipioID);
                    if (bairro != null)
                    {
                        objetoExiste.BairroID = bairro.ID;
                    }
                    else
                    {
                        bairro = new Models.dbo.Bairro();
                        bairro.Inclusao = DateTime.Now;
                        bairro.Edicao = DateTime.Now;
                        bairro.GUID = Guid.NewGuid();
                        bairro.Nome = item.BairroNome;
                        // The server's municipality is used only if a postal-code row names this
                        // neighbourhood in it, compared case-insensitively. For example,
                        // BairroNome "Centro" with municipality 5 and a Cep row "CENTRO" in
                        // municipality 5 gives the new row municipality 5.
                        var cep = _context.Cep.FirstOrDefault(f => f.Bairro.ToUpper() == item.BairroNome.ToUpper() && f.MunicipioID == item.BairroMunicipioID);
                        if (cep != null)
                        {
                            bairro.MunicipioID = item.BairroMunicipioID;
                        }
                        else
                        {
                            // Otherwise the municipality comes from the establishment resolved
                            // above, found in the company's loaded establishments. A missing
                            // establishment or municipality aborts the sync.
                            var estabelecimento = empresa.Estabelecimento.FirstOrDefault(f => f.ID == objetoExiste.EstabelecimentoID);
                            if (estabelecimento == null)
                            {
                                throw new Exception("Bairro por Estabelecimento : Sincronize o bairro primeiro");
                            }

                            if (estabelecimento.MunicipioID == null)
                            {
                                throw new Exception("Bairro por Estabelecimento : Sincronize o bairro primeiro");
                            }

                            bairro.MunicipioID = estabelecimento.MunicipioID.Value;
                        }
                        _context.Bairro.Add(bairro);
                        // The new neighbourhood is saved at once so its generated ID can be
                        // assigned to BairroID before the record itself is saved.
                        _context.SaveChangesBasic();
                        objetoExiste.BairroID = bairro.ID;
                    }

                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = item.GUID;
                        objetoExiste.Inclusao = DateTime.Now;
                        _context.BairroEstabelecimento.Add(objetoExiste);
                    }
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Bairro por Estabelecimento :" + InnerException.Exception(ex, false));
            }
        }


        /// <summary>
        /// The list passed to Sincroniza is never empty at this point, so the single-record path
        /// never falls back to fetching everything.
        /// </summary>
        public BairroEstabelecimento BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var objeto = _context.BairroEstabelecimento.FirstOrDefault(x => x.GUID == guid);
            if (objeto != null)
            {
                return objeto;
            }

            string jsonText = ObterPorGuid("SincronizaBairroEstabelecimento", empresa.GUID, guid);
            var objetos = JsonConvert.DeserializeObject<List<BairroEstabelecimento>>(jsonText);
            if (!objetos.Any())
            {
                return null;
            }
            Sincroniza(empresa, objetos.ToList());
            return _context.BairroEstabelecimento.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
