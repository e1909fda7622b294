/*
 * Pulls discount rules from the remote sync API and merges them into the local EntitiesContext,
 * matching each rule and each child row by GUID. Sincroniza either takes a list from the caller
 * or, when that list is empty, downloads every rule. It then overwrites each rule's fields and,
 * for each of five child collections, removes local rows missing from the incoming data before
 * updating or adding the rest. Establishment, person and category references are resolved through
 * sibling services that share this context and credentials, while items are only looked up
 * locally. BuscaOuCriacaoPorGuid reuses Sincroniza to fetch one missing rule on demand.
 */
using Infra.Resource;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    /// <summary>
    /// Import service for RegraDesconto, built on BaseServico, which supplies _context, the server
    /// path, guid and token used here and passed on to the sibling services.
    /// </summary>
    public class RegraDescontoServico : BaseServico
    {
        public RegraDescontoServico(Models.EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        /// <summary>
        /// Both overloads forward the same arguments to BaseServico, and the body is empty, so the
        /// ref form never reassigns the caller's variable.
        /// </summary>
        public RegraDescontoServico(ref Models.EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        /// <summary>
        /// Upserts each rule in retornoObjetos together with its child collections, saving once per
        /// rule; any exception, including a null list or a malformed GUID string, is rethrown with
        /// a "Regra Desconto: " prefix.
        /// </summary>
        public void Sincroniza(Empresa empresa, System.Collections.Generic.List<RegraDesconto> retornoObjetos)
        {
            try
            {
                // An empty list means "sync everything": the argument is replaced by the server's
                // full list, so callers that only want a subset must pass at least one rule.
                if (!retornoObjetos.Any())
                {
                    var resultado = ObterDados("/api/SincronizaRegraDesconto/GetTodos?guid=");

                    if (resultado.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<System.Collections.Generic.List<RegraDesconto>>(resultado.Message);
                    }
                    else
                    {
                        // A failed request aborts before anything is touched; the catch below adds
                        // the prefix to this message.
                        throw new Exception(resultado.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    // The GUID goes through ToString and Guid.Parse so the lookup compares against
                    // a Guid value; a string that is not a valid GUID throws FormatException.
                    Guid guidRegraDesconto = Guid.Parse(item.GUID.ToString());
                    // A missing rule gets a fresh instance, which is only attached to the context
                    // at the end of the loop body.
                    var objetoExiste = _context.RegraDesconto.FirstOrDefault(x => x.GUID == guidRegraDesconto);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new RegraDesconto();
                    }

                    // These fields are overwritten on every sync, and EmpresaID comes from the
                    // empresa argument rather than from the incoming data.
                    objetoExiste.Edicao = DateTime.Now;
                    objetoExiste.Status = item.Status;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.EmpresaID = empresa.ID;

                    // deleta os retornos registroDescontoEstabelecimento que não existem mais dentro da regra desconto
                    for (int i = objetoExiste.RegraDescontoEstabelecimento.Count - 1; i >= 0; i--)
                    {
                        // All is true on an empty sequence, so an incoming rule with no
                        // establishments removes every local establishment row of that rule.
                        if (item.RegraDescontoEstabelecimento.All(x => x.GUID != objetoExiste.RegraDescontoEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.RegraDescontoEstabelecimento.Remove(objetoExiste.RegraDescontoEstabelecimento.ElementAt(i));
                        }
                    }

                    // incluir ou edita regra desconto estabelecimento
                    foreach (RegraDescontoEstabelecimento registroDescontoEstabelecimento in item.RegraDescontoEstabelecimento)
                    {
                        // Children are matched by GUID inside the loaded collection; an unmatched
                        // incoming child becomes a new instance with ID 0.
                        RegraDescontoEstabelecimento regraEstabelecimentoObj = objetoExiste.RegraDescontoEstabelecimento.FirstOrDefault(x => x.GUID == registroDescontoEstabelecimento.GUID) ?? new RegraDescontoEstabelecimento();

                        regraEstabelecimentoObj.GUID = registroDescontoEstabelecimento.GUID;
                        var estabelecimentoGuid = Guid.Parse(registroDescontoEstabelecimento.EstabelecimentoGuid);

                        // A new EmpresaServico is built for each child on the same _context, so
                        // any establishment it creates joins the same unit of work as this rule.
                        var configuracaoEmpresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        var estabelecimento = configuracaoEmpresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);

                        // When no establishment is found, EstabelecimentoID is left as it was:
                        // unchanged for an existing row, the default for a new one.
                        if (estabelecimento != null)
                        {
                            regraEstabelecimentoObj.EstabelecimentoID = estabelecimento.ID;
                        }

                        // Only rows from the ?? fallback have ID 0 and need attaching; matched
                        // rows are already in the collection and are edited in place.
                        if (regraEstabelecimentoObj.ID == 0)
                        {
                            objetoExiste.RegraDescontoEstabelecimento.Add(regraEstabelecimentoObj);
                        }
                    }

                    // deleta os retornos registroDescontoColaborador que não existem mais dentro da regra desconto
                    for (int i = objetoExiste.RegraDescontoColaborador.Count - 1; i >= 0; i--)
                    {
                        // Same pruning rule as for establishments: incoming collaborators with no
                        // matching GUID cause the local row to be removed.
                        if (item.RegraDescontoColaborador.All(x => x.GUID != objetoExiste.RegraDescontoColaborador.ElementAt(i).GUID))
                        {
                            _context.RegraDescontoColaborador.Remove(objetoExiste.RegraDescontoColaborador.ElementAt(i));
                        }
                    }

                    foreach (RegraDescontoColaborador registroDescontoColaborador in item.RegraDescontoColaborador)
                    {
                        RegraDescontoColaborador regraColaboradorObj = objetoExiste.RegraDescontoColaborador.FirstOrDefault(x => x.GUID == registroDescontoColaborador.GUID) ?? new RegraDescontoColaborador();

                        regraColaboradorObj.GUID = registroDescontoColaborador.GUID;
                        var pessoaGuid = Guid.Parse(registroDescontoColaborador.PessoaGuid);

                        // Persons are resolved through ParticipanteServico, which may fetch or
                        // create the person for this empresa.
                        var participanteServico = new Cadastro.ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                        var pessoa = participanteServico.BuscaOuCriacaoPorGuid(empresa, pessoaGuid);

                        if (pessoa != null)
                        {
                            regraColaboradorObj.PessoaID = pessoa.ID;
                        }

                        if (regraColaboradorObj.ID == 0)
                        {
                            objetoExiste.RegraDescontoColaborador.Add(regraColaboradorObj);
                        }
                    }

                    // deleta os retornos comissaoTabela que não existem mais dentro da regra desconto
                    for (int i = objetoExiste.RegraDescontoTabela.Count - 1; i >= 0; i--)
                    {
                        // Value tiers are compared on GUID here, as in the update loop below.
                        if (item.RegraDescontoTabela.All(x => x.GUID != objetoExiste.RegraDescontoTabela.ElementAt(i).GUID))
                        {
                            _context.RegraDescontoTabela.Remove(objetoExiste.RegraDescontoTabela.ElementAt(i));
                        }
                    }

                    // Value tiers have no foreign reference to resolve; their range, value and
                    // type fields are copied directly from the incoming tier.
                    foreach (RegraDescontoTabela comissaoTabela in item.RegraDescontoTabela)
                    {
                        RegraDescontoTabela comissaoTabelaObj = objetoExiste.RegraDescontoTabela.FirstOrDefault(x => x.GUID == comissaoTabela.GUID) ?? new RegraDescontoTabela();

                        comissaoTabelaObj.GUID = comissaoTabela.GUID;
                        comissaoTabelaObj.De = comissaoTabela.De;
                        comissaoTabelaObj.Ate = comissaoTabela.Ate;
                        comissaoTabelaObj.Valor = comissaoTabela.Valor;
                        comissaoTabelaObj.Tipo = comissaoTabela.Tipo;
                        comissaoTabelaObj.MovimentoTipo = comissaoTabela.MovimentoTipo;

                        if (comissaoTabelaObj.ID == 0)
                        {
                            objetoExiste.RegraDescontoTabela.Add(comissaoTabelaObj);
                        }
                    }

                    // deleta os retornos itens que não existem mais dentro da regra desconto
                    for (int i = objetoExiste.RegraDescontoItem.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraDescontoItem.All(x => x.GUID != objetoExiste.RegraDescontoItem.ElementAt(i).GUID))
                        {
                            _context.RegraDescontoItem.Remove(objetoExiste.RegraDescontoItem.ElementAt(i));
                        }
                    }

                    // incluir a lista de itens na regra desconto item

                    foreach (RegraDescontoItem regraDescontoItem in item.RegraDescontoItem)
                    {
                        RegraDescontoItem regraItemObj = objetoExiste.RegraDescontoItem.FirstOrDefault(x => x.GUID == regraDescontoItem.GUID) ?? new RegraDescontoItem();

                        regraItemObj.GUID = regraDescontoItem.GUID;
                        Guid ItemGuid = Guid.Parse(regraDescontoItem.ItemGuid);

                        // Unlike the other children, items are only searched in the local table
                        // and never fetched, so an item that is not yet imported leaves ItemID
                        // unset.
                        var itemObj = _context.Item.FirstOrDefault(x => x.GUID == ItemGuid);

                        if (itemObj != null)
                        {
                            regraItemObj.ItemID = itemObj.ID;
                        }

                        if (regraItemObj.ID == 0)
                        {
                            objetoExiste.RegraDescontoItem.Add(regraItemObj);
                        }
                    }

                    // deleta os retornos regras descontos categoria que não existem mais dentro da regra desconto
                    for (int i = objetoExiste.RegraDescontoCategoria.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraDescontoCategoria.All(x => x.GUID != objetoExiste.RegraDescontoCategoria.ElementAt(i).GUID))
                        {
                            _context.RegraDescontoCategoria.Remove(objetoExiste.RegraDescontoCategoria.ElementAt(i));
                        }
                    }

                    // incluir a lista de regras de desconto por categoria na regra desconto categoria

                    foreach (RegraDescontoCategoria regraDescontoCategoria in item.RegraDescontoCategoria)
                    {
                        RegraDescontoCategoria regraCategoriaObj = objetoExiste.RegraDescontoCategoria.FirstOrDefault(x => x.GUID == regraDescontoCategoria.GUID) ?? new RegraDescontoCategoria();

                        regraCategoriaObj.GUID = regraDescontoCategoria.GUID;
                        var categoriaGuid = Guid.Parse(regraDescontoCategoria.CategoriaGuid);

                        // Categories are resolved through CategoriaServico on the same context,
                        // like establishments and persons.
                        var categoriaServico = new Movimentacao.CategoriaServico(_context, _caminhoServidor, _guid, _token);
                        var categoria = categoriaServico.BuscaOuCriacaoPorGuid(empresa, categoriaGuid);
                        if (categoria != null)
                        {
                            regraCategoriaObj.CategoriaID = categoria.ID;
                        }

                        if (regraCategoriaObj.ID == 0)
                        {
                            objetoExiste.RegraDescontoCategoria.Add(regraCategoriaObj);
                        }
                    }

                    // Inclusao and GUID are set only when the rule is new, so an existing rule
                    // keeps its original inclusion time and identity.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = DateTime.Now;
                        objetoExiste.GUID = item.GUID;
                        _context.RegraDesconto.Add(objetoExiste);
                    }
                    // Saving inside the loop stores each rule before the next one is processed.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Every failure is wrapped into a new Exception whose message is the prefix plus
                // the text InnerException.Exception builds from ex.
                throw new Exception("Regra Desconto: " + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Returns the local rule with this GUID, importing it from the server first when it is not
        /// stored yet; returns null when the server has no such rule.
        /// </summary>
        public RegraDesconto BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var regraDesconto = _context.RegraDesconto.FirstOrDefault(x => x.GUID == guid);
            if (regraDesconto != null)
                return regraDesconto;

            // ObterPorGuid asks the SincronizaRegraDesconto endpoint for this empresa and rule,
            // and its reply is read as a list of rules.
            var regraDescontoRetorno = JsonConvert.DeserializeObject<System.Collections.Generic.List<RegraDesconto>>(ObterPorGuid("SincronizaRegraDesconto", empresa.GUID, guid));
            // An empty server reply would make Sincroniza fetch all rules instead of just this one.
            if (!regraDescontoRetorno.Any())
                return null;
            // The reply is passed on as a new list, so Sincroniza merges only the rules in that
            // reply.
            Sincroniza(empresa, regraDescontoRetorno.ToList());

            // The rule is read back by GUID after Sincroniza has saved it; this gives null if the
            // reply held no rule with the requested GUID.
            return _context.RegraDesconto.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
