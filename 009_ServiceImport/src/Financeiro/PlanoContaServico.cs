/*
 * Synchronizes the chart of accounts (PlanoConta) from the sync service into the local context,
 * matching accounts by GUID. Sincroniza copies each account's fields, links it to its parent
 * account and to a person, and saves it. An empty input list first downloads every account. Parent
 * accounts are resolved through this class's own BuscaOuCriacaoPorGuid, which fetches a missing
 * parent and runs it through Sincroniza, so one call can climb the parent chain before the child
 * is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Financeiro;
using Newtonsoft.Json;
using ServiceImport.Cadastro;

namespace ServiceImport.Financeiro
{
    public class PlanoContaServico: BaseServico
    {
        public PlanoContaServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public PlanoContaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<PlanoConta> retornoObjetos)
        {
            try
            {
                // With no records passed in, every account is downloaded from the service; a
                // failed request is rethrown with its message.
                if (!retornoObjetos.Any())
                {
                    var getDados = ObterDados("/api/SincronizaPlanoConta/GetTodos?guid=");

                    if (getDados.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<PlanoConta>>(getDados.Message);
                    }
                    else
                    {
                        throw new Exception(getDados.Message);
                    }
                }

                // OrderBy on a bool key puts false before true, so accounts whose
                // PlanoContaOrigemID is set are visited before those where it is null. The sort is
                // stable, so the service's order is kept inside each group. A parent that is not
                // yet stored is fetched on demand below, whatever the order.
                foreach (var retorno in retornoObjetos.OrderBy(x => x.PlanoContaOrigemID == null))
                {
                    var guid = Guid.Parse(retorno.GUID.ToString());
                    var objetoExiste = _context.PlanoConta.FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                    {
                        objetoExiste = new PlanoConta();
                    }

                    // EdicaoFormatado is parsed with Convert.ToDateTime under the current culture,
                    // so its text format must be readable locally.
                    objetoExiste.Edicao = Convert.ToDateTime(retorno.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Status = retorno.Status;
                    objetoExiste.Nome = retorno.Nome;
                    objetoExiste.Codigo = retorno.Codigo;
                    objetoExiste.Analitica = retorno.Analitica;
                    objetoExiste.Natureza = retorno.Natureza;
                    objetoExiste.ExibirNoPDV = retorno.ExibirNoPDV;
                    objetoExiste.QuantidadeContasMinimoMes = retorno.QuantidadeContasMinimoMes;
                    objetoExiste.Tipo = retorno.Tipo;

                    #region Plano de Conta Origem

                    // The parent is linked by GUID. Example: child C arrives with parent P unknown
                    // locally, so P is downloaded, synced and saved, and C then gets P's ID and
                    // name. An empty GUID clears the link, while a GUID that resolves to nothing
                    // keeps the previous parent.
                    if (!string.IsNullOrEmpty(retorno.PlanoContaOrigemGUID))
                    {
                        var planoContaGuid = Guid.Parse(retorno.PlanoContaOrigemGUID);
                        var origem = BuscaOuCriacaoPorGuid(empresa, planoContaGuid);

                        if (origem != null)
                        {
                            objetoExiste.PlanoContaOrigemID = origem.ID;
                            objetoExiste.PlanoContaOrigemNome = origem.Nome;
                        }
                    }
                    else
                    {
                        objetoExiste.PlanoContaOrigemID = null;
                    }

                    #endregion

                    #region Pessoa
                    // The person is resolved through ParticipanteServico, and both the ID and the
                    // Nome are copied. An empty GUID clears only PessoaID, and an unresolved GUID
                    // leaves both fields as they were.
                    if (!string.IsNullOrEmpty(retorno.PessoaGUID))
                    {
                        var pessoaGuid = Guid.Parse(retorno.PessoaGUID);
                        var servicoPessoa = new ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                        var pessoa = servicoPessoa.BuscaOuCriacaoPorGuid(empresa, pessoaGuid);

                        if (pessoa != null)
                        {
                            objetoExiste.PessoaID = pessoa.ID;
                            objetoExiste.PessoaNome = pessoa.Nome;
                        }
                    }
                    else
                    {
                        objetoExiste.PessoaID = null;
                    }
                    #endregion

                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(retorno.InclusaoFormatado);
                        objetoExiste.GUID = retorno.GUID;

                        _context.PlanoConta.Add(objetoExiste);
                    }

                    // Saving per account makes it findable by GUID for the parent lookups of the
                    // accounts that follow and for the recursive calls above.
                    _context.Save();
                }   
            }
            catch (Exception ex)
            {
                throw new Exception("Plano de Conta: " + Infra.Resource.InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Returns the local account with this GUID, or downloads that single account, syncs it
        /// (fetching its parents too) and re-reads it. Returns null when the service sends none,
        /// which keeps an empty result from starting a full download.
        /// </summary>
        public PlanoConta BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var planoConta = _context.PlanoConta.FirstOrDefault(x => x.GUID == guid);

            if (planoConta != null)
            {
                return planoConta;
            }

            var objeto = ObterPorGuid("SincronizaPlanoConta", empresa.GUID, guid);

            var retornoConvertido = JsonConvert.DeserializeObject<List<PlanoConta>>(objeto);

            if (!retornoConvertido.Any())
            {
                return null;
            }

            Sincroniza(empresa, retornoConvertido.ToList());

            return _context.PlanoConta.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
