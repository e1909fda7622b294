/*
 * Copies notes (Observacao) from the remote API into the local context for one company, matching
 * them by GUID. Unlike the other services here, the establishment link is optional. Sincroniza
 * resolves that link through EmpresaServico when a GUID is given, and otherwise clears it.
 * BuscaOuCriacaoPorGuid serves a local hit or fetches just that GUID and syncs it.
 */
using Infra.Resource;
using Models;
using Models.Aeb;
using Models.dbo;
using Newtonsoft.Json;
using ServiceImport.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Aeb
{
    public class ObservacaoServico : BaseServico
    {
        public ObservacaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public ObservacaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public void Sincroniza(Empresa empresa, List<Observacao> retornoObjetos)
        {
            try
            {
                // An empty list means sync all: the server's full set is loaded, and an
                // unsuccessful request throws with its message.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult result = ObterDados("/api/SincronizaObservacao/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Observacao>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (Observacao item in retornoObjetos)
                {
                    // An existing note found by GUID is updated; otherwise a new one is built.
                    Guid itemGUID = Guid.Parse(item.GUID.ToString());
                    Observacao objetoExiste = _context.Observacao.Where(x => x.GUID == itemGUID).FirstOrDefault();
                    if (objetoExiste == null)
                        objetoExiste = new Observacao();

                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Codigo = item.Codigo;
                    objetoExiste.Descricao = item.Descricao;

                    // With a GUID, the establishment is resolved and fetched if missing, and a
                    // null result keeps the old EstabelecimentoID; with a null or empty GUID, the
                    // link is set to null even if an existing note had one.
                    if (!String.IsNullOrEmpty(item.EstabelecimentoGuid))
                    {
                        var guidEs = Guid.Parse(item.EstabelecimentoGuid);

                        EmpresaServico empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, guidEs);

                        if (estabelecimento != null)
                        {
                            objetoExiste.EstabelecimentoID = estabelecimento.ID;
                        }
                    }
                    else
                    {
                        objetoExiste.EstabelecimentoID = null;
                    }

                    // ID 0 means the note was built in this pass, so it gets GUID and Inclusao and
                    // is added.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = item.GUID;
                        objetoExiste.Inclusao = DateTime.Now;
                        _context.Observacao.Add(objetoExiste);
                    }

                    // Each note goes to Save on its own, so notes before a failing one have
                    // already been passed to Save.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad establishment GUID, is rethrown with an
                // "Observação: " prefix.
                throw new Exception("Observação: " + InnerException.Exception(ex));
            }
        }

        public Observacao BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var existe = _context.Observacao.FirstOrDefault(x => x.GUID == guid);
            if (existe != null)
                return existe;

            string result = ObterPorGuid("SincronizaObservacao", empresa.GUID, guid);

            List<Observacao> retorno = JsonConvert.DeserializeObject<List<Observacao>>(result);


            // An empty reply returns null rather than reaching Sincroniza, which would treat an
            // empty list as a full sync.
            if (!retorno.Any())
                return null;
            Sincroniza(empresa, retorno.ToList());

            return _context.Observacao.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
