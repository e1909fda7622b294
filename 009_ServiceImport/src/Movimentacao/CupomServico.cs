/*
 * Copies discount coupons (Cupom) and their neighbourhood, establishment and person links from a
 * remote server into the local context for a company. Sincroniza upserts each coupon by GUID,
 * copies its scalar fields and then reconciles each of the three child collections: local children
 * missing from the incoming coupon are deleted, and incoming ones are matched by GUID or created.
 * Establishment and person references are resolved through EmpresaServico and ParticipanteServico,
 * which share this service's context and server settings and may fetch from the server.
 * BuscaOuCriacaoPorGuid checks locally first, then syncs a single-GUID server result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using Infra.Resource;

namespace ServiceImport.Movimentacao
{
    public class CupomServico : BaseServico
    {

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="context">Contexto Entity Framework.</param>
        public CupomServico(Models.EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="context">Contexto Entity Framework.</param>
        public CupomServico(ref Models.EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// An empty list triggers a download of every coupon. Each coupon is saved on its own at
        /// the end of its iteration, so earlier coupons stay saved if a later one fails.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Cupom> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    var retorno = ObterDados("/api/SincronizaCupom/GetTodos?guid=");

                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Cupom>>(retorno.Message);
                    }
                    else
                    {
                        throw new Exception(retorno.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    // Unlike the other services, a new coupon is detected with this flag rather
                    // than by a zero ID. The flag decides whether the entity is added to the Cupom
                    // set before saving.
                    var notFoundInFirstDb = false;
                    var objetoExiste = _context.Cupom.FirstOrDefault(x => x.GUID == item.GUID);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Cupom();
                        notFoundInFirstDb = true;
                    }
                    // GUID is copied on every sync, not only on creation, because this branch
                    // handles new and existing coupons alike.
                    objetoExiste.GUID = item.GUID;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.Ativo = item.Ativo;
                    objetoExiste.Codigo = item.Codigo;
                    objetoExiste.Tipo = item.Tipo;
                    objetoExiste.TipoDesconto = item.TipoDesconto;
                    objetoExiste.Desconto = item.Desconto;
                    objetoExiste.TemQuantidadeMaximaUsadoParaValidade = item.TemQuantidadeMaximaUsadoParaValidade;
                    objetoExiste.TemQuantidadeMaximaUsadoParaValidadeQuantidade = item.TemQuantidadeMaximaUsadoParaValidadeQuantidade;

                    objetoExiste.AplicarNoTotal = item.AplicarNoTotal;
                    objetoExiste.ValorMinimo = item.ValorMinimo;

                    objetoExiste.Domingo = item.Domingo;
                    objetoExiste.SegundaFeira = item.SegundaFeira;
                    objetoExiste.TercaFeira = item.TercaFeira;
                    objetoExiste.QuartaFeira = item.QuartaFeira;
                    objetoExiste.QuintaFeira = item.QuintaFeira;
                    objetoExiste.SextaFeira = item.SextaFeira;
                    objetoExiste.Sabado = item.Sabado;

                    objetoExiste.Desconto = item.Desconto;

                    // Deletes local neighbourhood links whose GUID is absent from the incoming
                    // coupon. For example, local links A, B, C and incoming B give deletions of C
                    // and A. The loop walks from the last index down, so any removal that shrinks
                    // the collection leaves the indices still to be visited unchanged.
                    for (var i = objetoExiste.CupomBairro.Count() - 1; i >= 0; i--)
                    {
                        if (item.CupomBairro.All(x => x.GUID != objetoExiste.CupomBairro.ElementAt(i).GUID))
                        {
                            _context.CupomBairro.Remove(objetoExiste.CupomBairro.ElementAt(i));
                        }
                    }

                    // Upserts each incoming link by GUID within this coupon's own collection. A
                    // link that is not found is created and attached only when its ID is zero, so
                    // links that are already stored are updated in place.
                    foreach (var cupomBairro in item.CupomBairro)
                    {
                        var cupomBairroServidor = objetoExiste.CupomBairro.FirstOrDefault(x => x.GUID == cupomBairro.GUID);
                        if (cupomBairroServidor == null)
                        {
                            cupomBairroServidor = new CupomBairro();
                        }
                        cupomBairroServidor.GUID = cupomBairro.GUID;

                        // The neighbourhood is looked up only in the local Bairro table, with no
                        // server fallback. When the text is empty or no row matches, BairroID
                        // keeps its previous value. Malformed GUID text makes Guid.Parse throw,
                        // which the outer catch wraps with the "Cupom: " prefix.
                        if (!string.IsNullOrEmpty(cupomBairro.BairroGuid))
                        {
                            var bairroGuid = Guid.Parse(cupomBairro.BairroGuid);
                            var empresaBairro = _context.Bairro.FirstOrDefault(f => f.GUID == bairroGuid);

                            if (empresaBairro != null)
                            {
                                cupomBairroServidor.BairroID = empresaBairro.ID;
                            }
                        }

                        if (cupomBairroServidor.ID == 0)
                        {
                            objetoExiste.CupomBairro.Add(cupomBairroServidor);
                        }
                    }

                    for (var i = objetoExiste.CupomEstabelecimento.Count() - 1; i >= 0; i--)
                    {
                        if (item.CupomEstabelecimento.All(x => x.GUID != objetoExiste.CupomEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.CupomEstabelecimento.Remove(objetoExiste.CupomEstabelecimento.ElementAt(i));
                        }
                    }

                    foreach (var cupomEstabelecimento in item.CupomEstabelecimento)
                    {
                        var cupomEstabelecimentoServidor = objetoExiste.CupomEstabelecimento.FirstOrDefault(x => x.GUID == cupomEstabelecimento.GUID);
                        if (cupomEstabelecimentoServidor == null)
                        {
                            cupomEstabelecimentoServidor = new CupomEstabelecimento();
                        }
                        cupomEstabelecimentoServidor.GUID = cupomEstabelecimento.GUID;

                        if (!string.IsNullOrEmpty(cupomEstabelecimento.EstabelecimentoGuid))
                        {
                            var estabelecimentoGuid = Guid.Parse(cupomEstabelecimento.EstabelecimentoGuid);

                            // A new EmpresaServico is built for each establishment link, on the
                            // same context, so any establishment it creates lands in the same unit
                            // of work. A null result leaves EstabelecimentoID unchanged.
                            var empresaCadastro = new ServiceImport.Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);

                            var empresaEstabelecimento = empresaCadastro.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);

                            if (empresaEstabelecimento != null)
                            {
                                cupomEstabelecimentoServidor.EstabelecimentoID = empresaEstabelecimento.ID;
                            }
                        }

                        if (cupomEstabelecimentoServidor.ID == 0)
                        {
                            objetoExiste.CupomEstabelecimento.Add(cupomEstabelecimentoServidor);
                        }
                    }

                    for (var i = objetoExiste.CupomPessoa.Count() - 1; i >= 0; i--)
                    {
                        if (item.CupomPessoa.All(x => x.GUID != objetoExiste.CupomPessoa.ElementAt(i).GUID))
                        {
                            _context.CupomPessoa.Remove(objetoExiste.CupomPessoa.ElementAt(i));
                        }
                    }

                    foreach (var cupomPessoa in item.CupomPessoa)
                    {
                        var cupomPessoaServidor = objetoExiste.CupomPessoa.FirstOrDefault(x => x.GUID == cupomPessoa.GUID);
                        if (cupomPessoaServidor == null)
                        {
                            cupomPessoaServidor = new CupomPessoa();
                        }
                        cupomPessoaServidor.GUID = cupomPessoa.GUID;

                        if (!string.IsNullOrEmpty(cupomPessoa.PessoaGuid))
                        {
                            var pessoaGuid = Guid.Parse(cupomPessoa.PessoaGuid);

                            // ParticipanteServico resolves the person locally or from the server.
                            // As with establishments, a null result keeps the previous PessoaID.
                            var empresaCadastro = new ServiceImport.Cadastro.ParticipanteServico(_context, _caminhoServidor, _guid, _token);

                            var empresaPessoa = empresaCadastro.BuscaOuCriacaoPorGuid(empresa, pessoaGuid);

                            if (empresaPessoa != null)
                            {
                                cupomPessoaServidor.PessoaID = empresaPessoa.ID;
                            }
                        }

                        if (cupomPessoaServidor.ID == 0)
                        {
                            objetoExiste.CupomPessoa.Add(cupomPessoaServidor);
                        }
                    }


                    
                    // The coupon is added only after its child collections are filled, so the new
                    // coupon and its links are all pending when Save is called.
                    if (notFoundInFirstDb)
                    {
                        _context.Cupom.Add(objetoExiste);
                    }
                
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Every error is rethrown as a new Exception prefixed with "Cupom: ", whether it
                // comes from the server response, GUID parsing or a nested service.
                throw new Exception("Cupom: " + InnerException.Exception(ex, false));
            }
        }

        public Cupom BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var objeto = _context.Cupom.FirstOrDefault(x => x.GUID == guid);
            if (objeto != null)
            {
                return objeto;
            }
            // Reached only for coupons that are not stored locally. A server list with items goes
            // to Sincroniza, which then upserts only those coupons. An empty list returns null
            // without syncing.
            var buscaServidor = ObterPorGuid("SincronizaCupom", empresa.GUID, guid);
            var listaServidor = JsonConvert.DeserializeObject<List<Cupom>>(buscaServidor);

            if (!listaServidor.Any())
            {
                return null;
            }
            Sincroniza(empresa, listaServidor.ToList());

            return _context.Cupom.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
