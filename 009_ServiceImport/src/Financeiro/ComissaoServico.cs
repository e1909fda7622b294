/*
 * Imports commission rules (Comissao) and their child collections from the remote sync API,
 * matching parents and children by GUID. Sincroniza updates the parent fields and the
 * ComissaoTabela rows. SincronizaSecundaria does the same and also syncs categories, items,
 * establishments and splits, resolving each referenced entity through other import services built
 * over this same context. Each child collection follows one pattern: delete the local children
 * whose GUID is absent from the incoming record, then update or create the rest and attach new
 * ones to the parent. Each commission is saved on its own, and any failure is rethrown with a
 * Comissão prefix.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using System.Net;

namespace ServiceImport.Financeiro
{
    public class ComissaoServico : BaseServico
    {
        public ComissaoServico(EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public ComissaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        /// <summary>
        /// Updates commissions and their tables only; categories, items, establishments and splits
        /// are left untouched here. An empty list triggers a full download from GetTodos, and a
        /// failed download throws with the server message.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Comissao> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    var retorno = ObterDados("/api/SincronizaComissao/GetTodos?guid=");
                    if (retorno.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<Comissao>>(retorno.Message);
                    else
                        throw new Exception(retorno.Message);
                }

                foreach (var _objeto in retornoObjetos)
                {
                    Guid guid = Guid.Parse(_objeto.GUID.ToString());
                    var objetoExiste = _context.Comissao.FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                    {
                        objetoExiste = new Comissao();
                    }

                    // Edit and creation times come from the server's formatted values through
                    // Convert.ToDateTime, so a value it cannot convert aborts the whole call
                    // through the catch below.
                    objetoExiste.Edicao = Convert.ToDateTime(_objeto.EdicaoFormatado);
                    objetoExiste.Nome = _objeto.Nome;
                    objetoExiste.Ratear = _objeto.Ratear;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Tipo = _objeto.Tipo;
                    objetoExiste.RateioTipo = _objeto.RateioTipo;
                    objetoExiste.Calculo = _objeto.Calculo;
                    objetoExiste.OrdemServicoTipo = _objeto.OrdemServicoTipo;

                    #region Remove as tabelas que não existem mais na origem

                    // Walking backwards keeps the indices still to be visited valid if removing a
                    // row also shrinks the navigation collection. All returns true when no
                    // incoming table shares the GUID, including when the incoming list is empty,
                    // so an empty list deletes every local table of this commission.
                    for (int i = objetoExiste.ComissaoTabela.Count - 1; i >= 0; i--)
                    {
                        if (_objeto.ComissaoTabela.All(x => x.GUID != objetoExiste.ComissaoTabela.ElementAt(i).GUID))
                        {
                            _context.ComissaoTabela.Remove(objetoExiste.ComissaoTabela.ElementAt(i));
                        }
                    }
                    #endregion

                    #region Faz a gravação ou alteração das tabelas
                    // Tables are matched by GUID within this commission only. Unmatched ones are
                    // created and attached to the parent collection so that the commission's save
                    // stores them.
                    foreach (var cTabela in _objeto.ComissaoTabela)
                    {
                        var tabela = objetoExiste.ComissaoTabela.FirstOrDefault(x => x.GUID == cTabela.GUID);
                        if (tabela == null)
                        {
                            tabela = new ComissaoTabela();
                        }

                        tabela.GUID = cTabela.GUID;
                        tabela.ComissaoGuid = cTabela.ComissaoGuid;
                        tabela.De = cTabela.De;
                        tabela.Ate = cTabela.Ate;
                        tabela.Valor = cTabela.Valor;
                        tabela.Tipo = cTabela.Tipo;
                        tabela.MovimentoTipo = cTabela.MovimentoTipo;

                        if (tabela.ID == 0)
                        {
                            objetoExiste.ComissaoTabela.Add(tabela);
                        }
                    }
                    #endregion

                    #region Grava

                    // Only a new commission gets its GUID and Inclusao and is added to the set; an
                    // existing one keeps both.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(_objeto.InclusaoFormatado);
                        objetoExiste.GUID = _objeto.GUID;
                        _context.Comissao.Add(objetoExiste);
                    }

                    // One save per commission, so commissions processed before a failure stay
                    // stored.
                    _context.Save();
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Comissão :" + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Full sync of each commission with all its child collections. A split whose person or
        /// team cannot be resolved aborts the run.
        /// </summary>
        public void SincronizaSecundaria(Empresa empresa, List<Comissao> retornoObjetos)
        {
            try
            {
                // All local commissions are loaded once and matched in memory instead of with one
                // query per incoming record. Commissions created during this run are not added to
                // this list.
                var lista = _context.Comissao.ToList();

                if (!retornoObjetos.Any())
                {
                    // Calls the same GetTodos endpoint as Sincroniza, but directly with a bearer
                    // token header. Any status other than 200 throws with the status text and the
                    // response body.
                    var dados = new RestClient(_caminhoServidor + "/api/SincronizaComissao/GetTodos?guid=" + _guid);
                    var requestDados = new RestRequest(Method.GET);
                    requestDados.AddHeader("Content-Type", "application/json");
                    requestDados.AddHeader("Authorization", string.Format("bearer {0}", _token));

                    var list = dados.Execute(requestDados);
                    if (list.StatusCode == HttpStatusCode.OK)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Comissao>>(list.Content);
                    }
                    else
                        throw new Exception(list.StatusDescription + " - " + list.Content);
                }

                foreach (var _objeto in retornoObjetos)
                {
                    Guid guid = Guid.Parse(_objeto.GUID.ToString());
                    var objetoExiste = lista.FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                    {
                        objetoExiste = new Comissao();
                    }

                    objetoExiste.Edicao = Convert.ToDateTime(_objeto.EdicaoFormatado);
                    objetoExiste.Nome = _objeto.Nome;
                    objetoExiste.Ratear = _objeto.Ratear;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Tipo = _objeto.Tipo;
                    objetoExiste.RateioTipo = _objeto.RateioTipo;
                    objetoExiste.Calculo = _objeto.Calculo;
                    objetoExiste.OrdemServicoTipo = _objeto.OrdemServicoTipo;

                    #region Remove as categorias que não existem mais na origem
                    // Same remove-then-update pattern as for tables: walking backwards keeps
                    // indices valid, and an empty incoming list removes every local category.
                    for (int i = objetoExiste.ComissaoCategoria.Count - 1; i >= 0; i--)
                    {
                        if (_objeto.ComissaoCategoria.All(x => x.GUID != objetoExiste.ComissaoCategoria.ElementAt(i).GUID))
                        {
                            _context.ComissaoCategoria.Remove(objetoExiste.ComissaoCategoria.ElementAt(i));
                        }
                    }
                    #endregion

                    #region Faz a gravação ou alteração das categorias
                    foreach (var item in _objeto.ComissaoCategoria)
                    {
                        var categoria = objetoExiste.ComissaoCategoria.FirstOrDefault(x => x.GUID == item.GUID);
                        if (categoria == null)
                        {
                            categoria = new ComissaoCategoria();
                        }

                        categoria.GUID = item.GUID;
                        // Guid.Parse throws on a missing or malformed CategoriaGuid, which ends
                        // the whole run through the catch below. A new CategoriaServico is built
                        // for each category over the same context.
                        Guid guidCategoria = Guid.Parse(item.CategoriaGuid);
                        var itemGateway = new Movimentacao.CategoriaServico(_context, _caminhoServidor, _guid, _token);
                        var categoriaGateway = itemGateway.BuscaOuCriacaoPorGuid(empresa, guidCategoria);

                        // When no category comes back, CategoriaID is left as it was. An existing
                        // row keeps its old link and a new one keeps its default value.
                        if (categoriaGateway != null)
                            categoria.CategoriaID = categoriaGateway.ID;

                        if (categoria.ID == 0)
                        {
                            objetoExiste.ComissaoCategoria.Add(categoria);
                        }
                    }
                    #endregion

                    #region Remove os itens que não existem mais na origem
                    // Items follow the same removal rule, keyed on each ComissaoItem's own GUID
                    // rather than on the GUID of the item it references.
                    for (int i = objetoExiste.ComissaoItem.Count - 1; i >= 0; i--)
                    {
                        if (_objeto.ComissaoItem.All(x => x.GUID != objetoExiste.ComissaoItem.ElementAt(i).GUID))
                        {
                            _context.ComissaoItem.Remove(objetoExiste.ComissaoItem.ElementAt(i));
                        }
                    }
                    #endregion

                    #region Faz a gravação ou alteração dos itens
                    foreach (var item in _objeto.ComissaoItem)
                    {
                        var itemFor = objetoExiste.ComissaoItem.FirstOrDefault(x => x.GUID == item.GUID);
                        if (itemFor == null)
                        {
                            itemFor = new ComissaoItem();
                        }

                        itemFor.GUID = item.GUID;
                        itemFor.ComissaoGuid = item.ComissaoGuid;
                        itemFor.Tipo = item.Tipo;
                        itemFor.Valor = item.Valor;
                        itemFor.Calcula = item.Calcula;

                        // Items are looked up only in the local set and are never fetched from the
                        // server here. A missing item leaves ItemID unchanged.
                        Guid ItemGuid = Guid.Parse(item.ItemGuid);
                        var itemFind = _context.Item.FirstOrDefault(x => x.GUID == ItemGuid);
                        if (itemFind != null)
                            itemFor.ItemID = itemFind.ID;

                        if (itemFor.ID == 0)
                        {
                            objetoExiste.ComissaoItem.Add(itemFor);
                        }
                    }
                    #endregion

                    #region Remove os estabelecimento que não existem mais na origem
                    // Only the link rows are removed here, not the establishments they point to.
                    for (int i = objetoExiste.ComissaoEstabelecimento.Count - 1; i >= 0; i--)
                    {
                        if (_objeto.ComissaoEstabelecimento.All(x => x.GUID != objetoExiste.ComissaoEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.ComissaoEstabelecimento.Remove(objetoExiste.ComissaoEstabelecimento.ElementAt(i));
                        }
                    }
                    #endregion

                    #region Faz a gravação ou alteração das estabelecimento
                    foreach (var item in _objeto.ComissaoEstabelecimento)
                    {
                        var estab = objetoExiste.ComissaoEstabelecimento.FirstOrDefault(x => x.GUID == item.GUID);
                        if (estab == null)
                        {
                            estab = new ComissaoEstabelecimento();
                        }

                        estab.GUID = item.GUID;

                        // Establishments are resolved by GUID through EmpresaServico. A null
                        // result leaves EstabelecimentoID unchanged, as with categories.
                        Guid guidEstabelecimento = Guid.Parse(item.EstabelecimentoGuid);
                        var itemGateway = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        var estabelecimento = itemGateway.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, guidEstabelecimento);

                        if (estabelecimento != null)
                            estab.EstabelecimentoID = estabelecimento.ID;

                        if (estab.ID == 0)
                        {
                            objetoExiste.ComissaoEstabelecimento.Add(estab);
                        }
                    }
                    #endregion

                    #region Remove os rateamentos que não existem mais na origem
                    // Splits absent from the source are removed before the remaining ones are
                    // checked below, so a dropped split never triggers the person or team error.
                    for (int i = objetoExiste.ComissaoRatear.Count - 1; i >= 0; i--)
                    {
                        if (_objeto.ComissaoRatear.All(x => x.GUID != objetoExiste.ComissaoRatear.ElementAt(i).GUID))
                        {
                            _context.ComissaoRatear.Remove(objetoExiste.ComissaoRatear.ElementAt(i));
                        }
                    }
                    #endregion

                    #region Faz a gravação ou alteração dos rateamentos
                    foreach (var item in _objeto.ComissaoRatear)
                    {
                        var ratear = objetoExiste.ComissaoRatear.FirstOrDefault(x => x.GUID == item.GUID);
                        if (ratear == null)
                        {
                            ratear = new ComissaoRatear();
                        }

                        ratear.GUID = item.GUID;
                        ratear.ComissaoGuid = item.ComissaoGuid;
                        ratear.Tipo = item.Tipo;
                        ratear.Valor = item.Valor;
                        ratear.Por = item.Por;

                        // Por selects the split target: Colaborador is a person and Equipe is a team. Setting one
                        // clears the other, so a rule never points at both.
                        if (ratear.Por == (byte)Enumerador.Financeiro.ComissaoRatearPor.Colaborador)
                        {
                            // EquipeID is cleared only when the person resolves. An empty
                            // PessoaGuid or a null lookup sets PessoaID to null, and the check
                            // below then throws.
                            if (!String.IsNullOrEmpty(item.PessoaGuid))
                            {
                                Guid guidPessoa = Guid.Parse(item.PessoaGuid);
                                var srcPessoa = new Cadastro.ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                                var equipePessoa = srcPessoa.BuscaOuCriacaoPorGuid(empresa, guidPessoa);
                                if (equipePessoa != null)
                                {
                                    ratear.PessoaID = equipePessoa.ID;
                                    ratear.EquipeID = null;
                                }
                                else
                                    ratear.PessoaID = null;
                            }
                            else
                                ratear.PessoaID = null;

                            // The throw happens before this commission's Save is reached, so its
                            // changes are not stored and no later commission is processed.
                            if (ratear.PessoaID == null)
                            {
                                throw new Exception(_objeto.Nome + " -> Campo Colaborador inválido no rateamento");
                            }
                        }
                        else if (ratear.Por == (byte)Enumerador.Financeiro.ComissaoRatearPor.Equipe)
                        {
                            // Mirrors the person branch: a resolved team sets EquipeID and clears
                            // PessoaID, and an unresolved one makes the check below throw.
                            if (!String.IsNullOrEmpty(item.EquipeGuid))
                            {
                                Guid guidEquipe = Guid.Parse(item.EquipeGuid);
                                var srcEquipe = new Configuracao.EquipeServico(_context, _caminhoServidor, _guid, _token);
                                var equipe = srcEquipe.BuscaOuCriacaoPorGuid(empresa, guidEquipe);
                                if (equipe != null)
                                {
                                    ratear.EquipeID = equipe.ID;
                                    ratear.PessoaID = null;
                                }
                                else
                                    ratear.EquipeID = null;
                            }
                            else
                                ratear.EquipeID = null;

                            if (ratear.EquipeID == null)
                            {
                                throw new Exception(_objeto.Nome + " -> Campo Equipe inválido no rateamento");
                            }
                        }

                        // A Por value that is neither Colaborador nor Equipe takes neither branch,
                        // so PessoaID and EquipeID keep their earlier values.
                        if (ratear.ID == 0)
                        {
                            objetoExiste.ComissaoRatear.Add(ratear);
                        }
                    }
                    #endregion

                    #region Remove as tabelas que não existem mais na origem
                    // Tables are synced last, with the same steps as in Sincroniza.
                    for (int i = objetoExiste.ComissaoTabela.Count - 1; i >= 0; i--)
                    {
                        if (_objeto.ComissaoTabela.All(x => x.GUID != objetoExiste.ComissaoTabela.ElementAt(i).GUID))
                        {
                            _context.ComissaoTabela.Remove(objetoExiste.ComissaoTabela.ElementAt(i));
                        }
                    }
                    #endregion

                    #region Faz a gravação ou alteração das tabelas
                    foreach (var cTabela in _objeto.ComissaoTabela)
                    {
                        var tabela = objetoExiste.ComissaoTabela.FirstOrDefault(x => x.GUID == cTabela.GUID);
                        if (tabela == null)
                        {
                            tabela = new ComissaoTabela();
                        }

                        tabela.GUID = cTabela.GUID;
                        tabela.ComissaoGuid = cTabela.ComissaoGuid;
                        tabela.De = cTabela.De;
                        tabela.Ate = cTabela.Ate;
                        tabela.Valor = cTabela.Valor;
                        tabela.Tipo = cTabela.Tipo;
                        tabela.MovimentoTipo = cTabela.MovimentoTipo;

                        if (tabela.ID == 0)
                        {
                            objetoExiste.ComissaoTabela.Add(tabela);
                        }
                    }
                    #endregion

                    #region Grava

                    // A new commission takes its creation time and GUID from the server; an
                    // existing one keeps both.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(_objeto.InclusaoFormatado);
                        objetoExiste.GUID = _objeto.GUID;
                        _context.Comissao.Add(objetoExiste);
                    }

                    // Child removals and additions above are only registered on the context and
                    // reach storage through this call, together with the parent.
                    _context.Save();
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Comissão: " + InnerException.Exception(ex, false));
            }
        }

        public Comissao BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var obj = _context.Comissao.FirstOrDefault(x => x.GUID == guid);

            if (obj != null)
            {
                return obj;
            }
            else
            {
                // An empty list from ObterPorGuid means the GUID is unknown remotely, so callers
                // get null instead of an exception.
                var result = JsonConvert.DeserializeObject<List<Comissao>>(ObterPorGuid("SincronizaComissao", empresa.GUID, guid));

                if (!result.Any())
                {
                    return null;
                }
                // Calls Sincroniza, not SincronizaSecundaria, so a commission imported on demand
                // gets its tables but none of its categories, items, establishments or splits.
                Sincroniza(empresa, result.ToList());

                // Queries again so the caller receives the tracked entity that was just saved.
                return _context.Comissao.FirstOrDefault(x => x.GUID == guid);
            }
        }
    }
}
