/*
 * Copies tax rules from the server into the local database by GUID. It uses the same pattern as
 * the operation and tax services here: a full download on an empty list, a save per row, and a
 * local-first lookup by GUID. Besides its scalar fields, each rule points to an operation and a
 * tax group. It also owns five child sets: formulas, establishments, items, NBS links and NCM
 * links, each reconciled against the server list by GUID. References are resolved through other
 * services built on the same context, and those services may fetch and save rows themselves, so
 * syncing one rule can bring in operations, formulas, products and establishments. NCM codes are
 * never fetched: they must already exist locally, or the sync stops.
 */
namespace ServiceImport.Fiscal
{
    using Infra.Resource;
    using Models;
    using Models.dbo;
    using Models.Fiscal;
    using Models.Sped;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class RegraTributacaoServico : BaseServico
    {
        public RegraTributacaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public RegraTributacaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<RegraTributacao> retornoObjetos)
        {
            try
            {
                // An empty list triggers the full download. A failed request throws with the
                // server's message before any rule is processed.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult result = ObterDados("/api/SincronizaRegraTributacao/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<RegraTributacao>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (RegraTributacao objetoRetornado in retornoObjetos)
                {
                    Guid guid = Guid.Parse(objetoRetornado.GUID.ToString());
                    // Rows are matched by GUID. A rule with no match starts as a new detached
                    // instance and is added to the context only after all of its children are set.
                    RegraTributacao objetoExiste = _context.RegraTributacao.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new RegraTributacao();

                    // Scalar fields are overwritten with the server's values on every pass, and
                    // EmpresaID always becomes the company passed in.
                    objetoExiste.Edicao = Convert.ToDateTime(objetoRetornado.EdicaoFormatado);
                    objetoExiste.Nome = objetoRetornado.Nome;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Regime = objetoRetornado.Regime;
                    objetoExiste.Tipo = objetoRetornado.Tipo;
                    // The location is copied as given, so a cleared location on the server clears
                    // it locally.
                    objetoExiste.PaisID = objetoRetornado.PaisID;
                    objetoExiste.UFID = objetoRetornado.UFID;
                    objetoExiste.MunicipioID = objetoRetornado.MunicipioID;

                    // An empty OperacaoGUID clears the link, but a GUID that the operation service
                    // cannot resolve leaves OperacaoID as it was. Example: a rule linked to
                    // operation 5 whose server GUID resolves to nothing stays on 5, while one with
                    // an empty GUID becomes null.
                    if (!string.IsNullOrEmpty(objetoRetornado.OperacaoGUID))
                    {
                        Guid operacaoGuid = Guid.Parse(objetoRetornado.OperacaoGUID);
                        OperacaoServico operacaoServico = new OperacaoServico(_context, _caminhoServidor, _guid, _token);
                        // On a local miss this call runs the operation's own Sincroniza, which
                        // saves on this same context before the current rule is saved.
                        var operacaoExiste = operacaoServico.BuscaOuCriacaoPorGuid(empresa, operacaoGuid);
                        if (operacaoExiste != null)
                        {
                            objetoExiste.OperacaoID = operacaoExiste.ID;
                        }
                    }
                    else
                    {
                        objetoExiste.OperacaoID = null;

                    }

                    // Follows the same rule as the operation: an empty GUID clears
                    // GrupoTributacaoID, and an unresolved GUID leaves it unchanged.
                    if (!string.IsNullOrEmpty(objetoRetornado.GrupoTributacaoGUID))
                    {
                        Guid grupoTributacaoGuid = Guid.Parse(objetoRetornado.GrupoTributacaoGUID);
                        GrupoTributacaoServico grupoTributacaoServico = new GrupoTributacaoServico(_context, _caminhoServidor, _guid, _token);
                        var grupoTributacaoExiste = grupoTributacaoServico.BuscaOuCriacaoPorGuid(empresa, grupoTributacaoGuid);
                        if (grupoTributacaoExiste != null)
                        {
                            objetoExiste.GrupoTributacaoID = grupoTributacaoExiste.ID;
                        }
                    }
                    else
                    {
                        objetoExiste.GrupoTributacaoID = null;
                    }

                    // Each of the four service-resolved child sets is reconciled in two steps.
                    // First, local children whose GUID is missing from the server list are
                    // deleted, walking backwards so the indices still to be visited stay valid if
                    // a removal shrinks the collection. Second, each server child is updated in
                    // place or created, and it is attached only while its ID is 0. Example: local
                    // formulas A and B against server formulas B and C deletes A, updates B and
                    // adds C.
                    for (int i = objetoExiste.RegraTributacaoFormulaTributo.Count - 1; i >= 0; i--)
                    {
                        if (objetoRetornado.RegraTributacaoFormulaTributo.All(x => x.GUID != objetoExiste.RegraTributacaoFormulaTributo.ElementAt(i).GUID))
                        {
                            _context.RegraTributacaoFormulaTributo.Remove(objetoExiste.RegraTributacaoFormulaTributo.ElementAt(i));
                        }
                    }
                    foreach (RegraTributacaoFormulaTributo formulaTributo in objetoRetornado.RegraTributacaoFormulaTributo)
                    {
                        RegraTributacaoFormulaTributo objItemExiste = objetoExiste.RegraTributacaoFormulaTributo.FirstOrDefault(x => x.GUID == formulaTributo.GUID);
                        if (objItemExiste == null)
                            objItemExiste = new RegraTributacaoFormulaTributo();

                        objItemExiste.GUID = formulaTributo.GUID;

                        // The formula GUID is parsed without the empty check used for the
                        // operation and group, so a missing or malformed value throws and ends the
                        // whole sync through the catch. An unresolved formula leaves
                        // FormulaTributoID unchanged, which is the default for a new link.
                        Guid formulaGuid = Guid.Parse(formulaTributo.FormulaTributoGUID);
                        FormulaTributoServico formulaTributoServico = new FormulaTributoServico(_context, _caminhoServidor, _guid, _token);
                        var formulaTributoExiste = formulaTributoServico.BuscaOuCriacaoPorGuid(empresa, formulaGuid);
                        if (formulaTributoExiste != null)
                        {
                            objItemExiste.FormulaTributoID = formulaTributoExiste.ID;
                        }

                        if (objItemExiste.ID == 0)
                        {
                            objetoExiste.RegraTributacaoFormulaTributo.Add(objItemExiste);
                        }
                    }

                    // Establishment links are reconciled the same way as formula links.
                    for (int i = objetoExiste.RegraTributacaoEstabelecimento.Count - 1; i >= 0; i--)
                    {
                        if (objetoRetornado.RegraTributacaoEstabelecimento.All(x => x.GUID != objetoExiste.RegraTributacaoEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.RegraTributacaoEstabelecimento.Remove(objetoExiste.RegraTributacaoEstabelecimento.ElementAt(i));
                        }
                    }
                    foreach (RegraTributacaoEstabelecimento tributacaoEstabelecimento in objetoRetornado.RegraTributacaoEstabelecimento)
                    {
                        RegraTributacaoEstabelecimento objItemExiste = objetoExiste.RegraTributacaoEstabelecimento.FirstOrDefault(x => x.GUID == tributacaoEstabelecimento.GUID);
                        if (objItemExiste == null)
                            objItemExiste = new RegraTributacaoEstabelecimento();

                        objItemExiste.GUID = tributacaoEstabelecimento.GUID;

                        Guid estabelecimentoGuid = Guid.Parse(tributacaoEstabelecimento.EstabelecimentoGUID);
                        var empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        // Establishments are resolved through the company service, which may fetch
                        // one from the server. If it cannot be resolved, EstabelecimentoID stays
                        // unchanged.
                        var estabelecimentoExiste = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);
                        if (estabelecimentoExiste != null)
                        {
                            objItemExiste.EstabelecimentoID = estabelecimentoExiste.ID;
                        }

                        if (objItemExiste.ID == 0)
                        {
                            objetoExiste.RegraTributacaoEstabelecimento.Add(objItemExiste);
                        }
                    }

                    // Item links are reconciled the same way.
                    for (int i = objetoExiste.RegraTributacaoItem.Count - 1; i >= 0; i--)
                    {
                        if (objetoRetornado.RegraTributacaoItem.All(x => x.GUID != objetoExiste.RegraTributacaoItem.ElementAt(i).GUID))
                        {
                            _context.RegraTributacaoItem.Remove(objetoExiste.RegraTributacaoItem.ElementAt(i));
                        }
                    }
                    foreach (RegraTributacaoItem tributacaoItem in objetoRetornado.RegraTributacaoItem)
                    {
                        RegraTributacaoItem objItemExiste = objetoExiste.RegraTributacaoItem.FirstOrDefault(x => x.GUID == tributacaoItem.GUID);
                        if (objItemExiste == null)
                            objItemExiste = new RegraTributacaoItem();

                        objItemExiste.GUID = tributacaoItem.GUID;

                        Guid itemGuid = Guid.Parse(tributacaoItem.ItemGUID);
                        var itemServico = new Movimentacao.ProdutoServico(_context, _caminhoServidor, _guid, _token);
                        // Items are resolved through the product service. If an item cannot be
                        // resolved, ItemID stays unchanged.
                        var itemExiste = itemServico.BuscaOuCriacaoPorGuid(empresa, itemGuid);
                        if (itemExiste != null)
                        {
                            objItemExiste.ItemID = itemExiste.ID;
                        }

                        if (objItemExiste.ID == 0)
                        {
                            objetoExiste.RegraTributacaoItem.Add(objItemExiste);
                        }
                    }

                    // NBS links are reconciled the same way.
                    for (int i = objetoExiste.RegraTributacaoNBS.Count - 1; i >= 0; i--)
                    {
                        if (objetoRetornado.RegraTributacaoNBS.All(x => x.GUID != objetoExiste.RegraTributacaoNBS.ElementAt(i).GUID))
                        {
                            _context.RegraTributacaoNBS.Remove(objetoExiste.RegraTributacaoNBS.ElementAt(i));
                        }
                    }
                    foreach (RegraTributacaoNBS tributacaoNBS in objetoRetornado.RegraTributacaoNBS)
                    {
                        RegraTributacaoNBS objItemExiste = objetoExiste.RegraTributacaoNBS.FirstOrDefault(x => x.GUID == tributacaoNBS.GUID);
                        if (objItemExiste == null)
                            objItemExiste = new RegraTributacaoNBS();

                        objItemExiste.GUID = tributacaoNBS.GUID;
                        // NBSID is copied exactly as the server sent it, with no lookup, unlike
                        // the NCM links below, which are matched by code.
                        objItemExiste.NBSID = tributacaoNBS.NBSID;

                        if (objItemExiste.ID == 0)
                        {
                            objetoExiste.RegraTributacaoNBS.Add(objItemExiste);
                        }
                    }

                    // NCM links are reconciled the same way.
                    for (int i = objetoExiste.RegraTributacaoNCM.Count - 1; i >= 0; i--)
                    {
                        if (objetoRetornado.RegraTributacaoNCM.All(x => x.GUID != objetoExiste.RegraTributacaoNCM.ElementAt(i).GUID))
                        {
                            _context.RegraTributacaoNCM.Remove(objetoExiste.RegraTributacaoNCM.ElementAt(i));
                        }
                    }
                    foreach (RegraTributacaoNCM tributacaoNCM in objetoRetornado.RegraTributacaoNCM)
                    {
                        RegraTributacaoNCM objItemExiste = objetoExiste.RegraTributacaoNCM.FirstOrDefault(x => x.GUID == tributacaoNCM.GUID);
                        if (objItemExiste == null)
                            objItemExiste = new RegraTributacaoNCM();

                        objItemExiste.GUID = tributacaoNCM.GUID;
                        // The NCM is looked up only in the local table, by its code, and is never
                        // fetched. A missing code throws and ends the sync: rules already
                        // processed have gone through Save, but this rule and the later ones are
                        // not saved by this call.
                        var ncmvalido = _context.NCM.FirstOrDefault(x => x.Codigo == tributacaoNCM.NCMCodigo);
                        if (ncmvalido == null)
                        {
                            throw new Exception($"NCM {tributacaoNCM.NCMCodigo} não encontrado na, atualize a tabela IBPT");
                        }
                        objItemExiste.NCMID = ncmvalido.ID;

                        if (objItemExiste.ID == 0)
                        {
                            objetoExiste.RegraTributacaoNCM.Add(objItemExiste);
                        }
                    }

                    // Inclusao and GUID are set only for a new rule, so a stored rule keeps its
                    // creation time and identity.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(objetoRetornado.InclusaoFormatado);
                        objetoExiste.GUID = objetoRetornado.GUID;
                        _context.RegraTributacao.Add(objetoExiste);
                    }
                    // Saving after each rule keeps the rules that succeeded stored even if a later
                    // rule fails.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including those from nested services, is rethrown with the "Regra
                // Tributação" prefix.
                throw new Exception($"Regra Tributação: {InnerException.Exception(ex, false)}");
            }

        }
        public RegraTributacao BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var regraTributacaoExiste = _context.RegraTributacao.FirstOrDefault(x => x.GUID == guid);

            if (regraTributacaoExiste != null)
            {
                return regraTributacaoExiste;
            }

            // This is reached only when the rule is not stored locally. The server is queried with
            // the company GUID and the requested GUID.
            var resultado = ObterPorGuid($"SincronizaRegraTributacao", empresa.GUID, guid);

            var retornoRegraTributacao = JsonConvert.DeserializeObject<List<RegraTributacao>>(resultado);

            // An empty answer returns null instead of calling Sincroniza, which would otherwise
            // treat the empty list as a request for the full download.
            if (!retornoRegraTributacao.Any())
            {
                return null;
            }
            Sincroniza(empresa, retornoRegraTributacao.ToList());

            // The final lookup returns the row Sincroniza saved, or null if the server's list did
            // not contain this GUID.
            return _context.RegraTributacao.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
