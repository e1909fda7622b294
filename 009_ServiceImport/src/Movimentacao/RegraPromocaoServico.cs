/*
 * Imports promotion rules from a remote server into the local database context and keeps the local
 * copies matching the server's data. Sincroniza either takes the rules it is given or, when the
 * list is empty, downloads all of them. For each rule it finds or creates the local record by
 * GUID, copies its fields and reconciles every child collection: local children missing from the
 * server's data are removed, and the rest are updated or added. Linked prices, establishments,
 * people, payment methods, items and categories are resolved through the find-or-create methods of
 * the other services. BuscaOuCriacaoPorGuid looks up one rule locally and, when it is missing,
 * fetches and synchronizes just that rule before reading it back.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using RestSharp;
using ServiceImport.Cadastro;
using ServiceImport.Configuracao;
using ServiceImport.Financeiro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    /// <summary>
    /// Every helper service created below is built from the same _context, _caminhoServidor, _guid
    /// and _token inherited from BaseServico, so every lookup and insert is handed this one
    /// context.
    /// </summary>
    public class RegraPromocaoServico : BaseServico
    {
        /// <summary>
        /// Both constructors forward the same four arguments to BaseServico, and the ref overload
        /// never assigns context here, so either one gives the same behaviour.
        /// </summary>
        public RegraPromocaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public RegraPromocaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// An empty list means synchronize everything. A non-empty list, such as the one-element
        /// list from BuscaOuCriacaoPorGuid, is processed as given with no server call. Reassigning
        /// retornoObjetos changes only the local variable, not the caller's list. A null list
        /// throws at Any and is reported through the catch below.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<RegraPromocao> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    // Downloads every rule. On success the reply's Message holds the JSON array;
                    // on failure its text becomes the exception message.
                    var retorno = ObterDados("/api/SincronizaRegraPromocao/GetTodos?guid=");
                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<RegraPromocao>>(retorno.Message);
                    }
                    else
                        throw new Exception(retorno.Message);
                }
                foreach (var item in retornoObjetos)
                {
                    // The incoming GUID goes through its string form to get a Guid for the query.
                    // A value that does not parse throws FormatException and ends the whole run
                    // through the catch.
                    var guid = Guid.Parse(item.GUID.ToString());
                    var objetoExiste = _context.RegraPromocao.FirstOrDefault(x => x.GUID == guid);
                    // A rule not yet stored locally starts as a new entity with ID 0. It is
                    // attached to the context only at the end of this iteration, after its
                    // children are built.
                    if (objetoExiste == null)
                    {
                        objetoExiste = new RegraPromocao();
                    }

                    // Convert.ToDateTime parses with the current culture, and a null string yields
                    // DateTime.MinValue rather than an error. Only Conclusao, which may be absent,
                    // is given an explicit null.
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.Status = item.Status;
                    objetoExiste.Codigo = item.Codigo;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.Tipo = item.Tipo;
                    objetoExiste.Inicio = Convert.ToDateTime(item.InicioFormatado);
                    // Every synchronized rule is assigned to the company passed in, replacing
                    // whatever EmpresaID a local copy had.
                    objetoExiste.EmpresaID = empresa.ID;
                    if (!string.IsNullOrEmpty(item.ConclusaoFormatado))
                    {
                        objetoExiste.Conclusao = Convert.ToDateTime(item.ConclusaoFormatado);
                    }
                    else
                    {
                        objetoExiste.Conclusao = null;
                    }

                    // Deletes local children whose GUID is no longer in the server's list. Walking
                    // from the last index down keeps the lower indices valid if removal from the
                    // context also drops the entity from this collection. Example: local A, B, C
                    // and incoming B, D. At i=2 C is removed, at i=1 B is kept, at i=0 A is
                    // removed, and the loop below then updates B and adds D. Each later child
                    // collection repeats this pattern.
                    for (int i = objetoExiste.RegraPromocaoPromocoes.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraPromocaoPromocoes.All(x => x.GUID != objetoExiste.RegraPromocaoPromocoes.ElementAt(i).GUID))
                        {
                            _context.RegraPromocaoPromocoes.Remove(objetoExiste.RegraPromocaoPromocoes.ElementAt(i));
                        }
                    }
                    foreach (var regraPromocaoPromocoes in item.RegraPromocaoPromocoes)
                    {
                        // Matching is by GUID only. A child found here is updated in place;
                        // otherwise a new one with ID 0 is filled in.
                        var regraPromocaoPromocoesLocal = objetoExiste.RegraPromocaoPromocoes.FirstOrDefault(x => x.GUID == regraPromocaoPromocoes.GUID);
                        if (regraPromocaoPromocoesLocal == null)
                        {
                            regraPromocaoPromocoesLocal = new RegraPromocaoPromocoes();
                        }

                        regraPromocaoPromocoesLocal.GUID = regraPromocaoPromocoes.GUID;
                        regraPromocaoPromocoesLocal.DescontoPercentual = regraPromocaoPromocoes.DescontoPercentual;
                        regraPromocaoPromocoesLocal.DescontoReal = regraPromocaoPromocoes.DescontoReal;
                        regraPromocaoPromocoesLocal.Quantidade = regraPromocaoPromocoes.Quantidade;

                        var precoGuid = Guid.Parse(regraPromocaoPromocoes.PrecoGuid);
                        // Resolves the price by GUID and lets PrecoServico fetch it when it is not
                        // local. When the result is null, PrecoID keeps its current value, so a
                        // new child keeps its default.
                        var precoBusca = new PrecoServico(_context,_caminhoServidor,_guid,_token).BuscaOuCriacaoPorGuid(empresa, precoGuid);
                        if(precoBusca != null)
                        {
                            regraPromocaoPromocoesLocal.PrecoID = precoBusca.ID;
                        }

                        // ID 0 marks a child that has not been saved yet. Only those are added,
                        // because existing children already sit in this collection.
                        if (regraPromocaoPromocoesLocal.ID == 0)
                        {
                            objetoExiste.RegraPromocaoPromocoes.Add(regraPromocaoPromocoesLocal);
                        }
                    }
                    for (int i = objetoExiste.RegraPromocaoEstabelecimento.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraPromocaoEstabelecimento.All(x => x.GUID != objetoExiste.RegraPromocaoEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.RegraPromocaoEstabelecimento.Remove(objetoExiste.RegraPromocaoEstabelecimento.ElementAt(i));
                        }
                    }
                    foreach (var regraPromocaoEstabelecimento in item.RegraPromocaoEstabelecimento)
                    {
                        var regraPromocaoEstabelecimentoLocal = objetoExiste.RegraPromocaoEstabelecimento.FirstOrDefault(x => x.GUID == regraPromocaoEstabelecimento.GUID);
                        if (regraPromocaoEstabelecimentoLocal == null)
                        {
                            regraPromocaoEstabelecimentoLocal = new RegraPromocaoEstabelecimento();
                        }
                        regraPromocaoEstabelecimentoLocal.GUID = regraPromocaoEstabelecimento.GUID;

                        var estabelecimentoGuid = Guid.Parse(regraPromocaoEstabelecimento.EstabelecimentoGuid);
                        // Establishments go through EmpresaServico's own find-or-create. As with
                        // prices, a null result leaves EstabelecimentoID unchanged.
                        var estabelecimentoBusca = new EmpresaServico(_context, _caminhoServidor, _guid, _token).BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);
                        if (estabelecimentoBusca != null)
                        {
                            regraPromocaoEstabelecimentoLocal.EstabelecimentoID = estabelecimentoBusca.ID;
                        }

                        if (regraPromocaoEstabelecimentoLocal.ID == 0)
                        {
                            objetoExiste.RegraPromocaoEstabelecimento.Add(regraPromocaoEstabelecimentoLocal);
                        }
                    }
                    // Days are reconciled one level deeper: each day also owns a list of time
                    // ranges, which are reconciled with the same remove-then-upsert pattern
                    // against that day's incoming list.
                    for (int i = objetoExiste.RegraPromocaoDia.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraPromocaoDia.All(x => x.GUID != objetoExiste.RegraPromocaoDia.ElementAt(i).GUID))
                        {
                            _context.RegraPromocaoDia.Remove(objetoExiste.RegraPromocaoDia.ElementAt(i));
                        }
                    }
                    foreach (var regraPromocaoDia in item.RegraPromocaoDia)
                    {
                        {
                            var regraPromocaoDiaLocal = objetoExiste.RegraPromocaoDia.FirstOrDefault(x => x.GUID == regraPromocaoDia.GUID);
                            if (regraPromocaoDiaLocal == null)
                            {
                                regraPromocaoDiaLocal = new RegraPromocaoDia();
                            }
                            regraPromocaoDiaLocal.GUID = regraPromocaoDia.GUID;
                            regraPromocaoDiaLocal.Dia = regraPromocaoDia.Dia;


                            // Stale time ranges are looked up in the local day's own collection. A
                            // range is removed only when its GUID is absent from this specific
                            // incoming day, not from the rule as a whole.
                            for (int i = regraPromocaoDiaLocal.RegraPromocaoDiaHorario.Count - 1; i >= 0; i--)
                            {
                                if (regraPromocaoDia.RegraPromocaoDiaHorario.All(x => x.GUID != regraPromocaoDiaLocal.RegraPromocaoDiaHorario.ElementAt(i).GUID))
                                {
                                    _context.RegraPromocaoDiaHorario.Remove(regraPromocaoDiaLocal.RegraPromocaoDiaHorario.ElementAt(i));
                                }
                            }
                            foreach (var regraPromocaoDiaHorario in regraPromocaoDia.RegraPromocaoDiaHorario)
                            {
                                var regraPromocaoDiaHorarioLocal = regraPromocaoDiaLocal.RegraPromocaoDiaHorario.FirstOrDefault(x => x.GUID == regraPromocaoDiaHorario.GUID);
                                if (regraPromocaoDiaHorarioLocal == null)
                                {
                                    regraPromocaoDiaHorarioLocal = new RegraPromocaoDiaHorario();
                                }
                                regraPromocaoDiaHorarioLocal.GUID = regraPromocaoDiaHorario.GUID;
                                regraPromocaoDiaHorarioLocal.De = regraPromocaoDiaHorario.De;
                                regraPromocaoDiaHorarioLocal.Ate = regraPromocaoDiaHorario.Ate;
                                // New ranges are attached to their day rather than to the context,
                                // so they travel with the day when it or the rule is added.
                                if (regraPromocaoDiaHorarioLocal.ID == 0)
                                {
                                    regraPromocaoDiaLocal.RegraPromocaoDiaHorario.Add(regraPromocaoDiaHorarioLocal);
                                }
                            }

                            // A new day, together with any ranges attached just above, joins the
                            // rule's collection. An existing day is already there.
                            if (regraPromocaoDiaLocal.ID == 0)
                            {
                                objetoExiste.RegraPromocaoDia.Add(regraPromocaoDiaLocal);
                            }
                        }
                    }
                    for (int i = objetoExiste.RegraPromocaoPessoa.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraPromocaoPessoa.All(x => x.GUID != objetoExiste.RegraPromocaoPessoa.ElementAt(i).GUID))
                        {
                            _context.RegraPromocaoPessoa.Remove(objetoExiste.RegraPromocaoPessoa.ElementAt(i));
                        }
                    }
                    // A single ParticipanteServico serves all people of this rule. The price,
                    // establishment, payment, item and category services are created anew for each
                    // child.
                    var pessoaServico = new ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                    foreach (var regraPromocaoPessoa in item.RegraPromocaoPessoa)
                    {
                        var regraPromocaoPessoaLocal = objetoExiste.RegraPromocaoPessoa.FirstOrDefault(x => x.GUID == regraPromocaoPessoa.GUID);
                        if (regraPromocaoPessoaLocal == null)
                        {
                            regraPromocaoPessoaLocal = new RegraPromocaoPessoa();
                        }
                        regraPromocaoPessoaLocal.GUID = regraPromocaoPessoa.GUID;
                        // PessoaGuid arrives as a string. An empty or malformed value makes
                        // Guid.Parse throw and stops the sync.
                        var pessoaGuid = Guid.Parse(regraPromocaoPessoa.PessoaGuid);
                        
                        var pessoaBusca = pessoaServico.BuscaOuCriacaoPorGuid(empresa, pessoaGuid);
                        if (pessoaBusca != null)
                        {
                            regraPromocaoPessoaLocal.PessoaID = pessoaBusca.ID;
                        }

                        if (regraPromocaoPessoaLocal.ID == 0)
                        {
                            objetoExiste.RegraPromocaoPessoa.Add(regraPromocaoPessoaLocal);
                        }
                    }
                    for (int i = objetoExiste.RegraPromocaoFormaPagamento.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraPromocaoFormaPagamento.All(x => x.GUID != objetoExiste.RegraPromocaoFormaPagamento.ElementAt(i).GUID))
                        {
                            _context.RegraPromocaoFormaPagamento.Remove(objetoExiste.RegraPromocaoFormaPagamento.ElementAt(i));
                        }
                    }
                    foreach (var regraPromocaoFormaPagamento in item.RegraPromocaoFormaPagamento)
                    {
                        var regraPromocaoFormaPagamentoLocal = objetoExiste.RegraPromocaoFormaPagamento.FirstOrDefault(x => x.GUID == regraPromocaoFormaPagamento.GUID);
                        if (regraPromocaoFormaPagamentoLocal == null)
                        {
                            regraPromocaoFormaPagamentoLocal = new RegraPromocaoFormaPagamento();
                        }
                        regraPromocaoFormaPagamentoLocal.GUID = regraPromocaoFormaPagamento.GUID;
                        var formaPagamentoGuid = Guid.Parse(regraPromocaoFormaPagamento.FormaPagamentoGuid);
                        // A new FormaPagamentoServico is built for each payment entry. A null
                        // lookup leaves FormaPagamentoID as it was.
                        var formaPagamentoServico = new FormaPagamentoServico(_context, _caminhoServidor, _guid, _token);
                        var formaPagamentoLocal = formaPagamentoServico.BuscaOuCriacaoPorGuid(empresa, formaPagamentoGuid);
                        if(formaPagamentoLocal != null)
                        {
                            regraPromocaoFormaPagamentoLocal.FormaPagamentoID = formaPagamentoLocal.ID;
                        }

                        if (regraPromocaoFormaPagamentoLocal.ID == 0)
                        {
                            objetoExiste.RegraPromocaoFormaPagamento.Add(regraPromocaoFormaPagamentoLocal);
                        }
                    }
                    for (int i = objetoExiste.RegraPromocaoItem.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraPromocaoItem.All(x => x.GUID != objetoExiste.RegraPromocaoItem.ElementAt(i).GUID))
                        {
                            _context.RegraPromocaoItem.Remove(objetoExiste.RegraPromocaoItem.ElementAt(i));
                        }
                    }
                    foreach (var regraPromocaoItem in item.RegraPromocaoItem)
                    {
                        var regraPromocaoItemLocal = objetoExiste.RegraPromocaoItem.FirstOrDefault(x => x.GUID == regraPromocaoItem.GUID);
                        if (regraPromocaoItemLocal == null)
                        {
                            regraPromocaoItemLocal = new RegraPromocaoItem();
                        }
                        regraPromocaoItemLocal.GUID = regraPromocaoItem.GUID;
                        var itemGuid = Guid.Parse(regraPromocaoItem.ItemGuid);
                        // Items are resolved through ProdutoServico, and the resulting entity's ID
                        // is stored as ItemID.
                        var itemLocal = new ProdutoServico(_context, _caminhoServidor, _guid, _token).BuscaOuCriacaoPorGuid(empresa, itemGuid);
                        if(itemLocal != null)
                        {
                            regraPromocaoItemLocal.ItemID = itemLocal.ID;
                        }

                        if (regraPromocaoItemLocal.ID == 0)
                        {
                            objetoExiste.RegraPromocaoItem.Add(regraPromocaoItemLocal);
                        }
                    }
                    for (int i = objetoExiste.RegraPromocaoCategoria.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraPromocaoCategoria.All(x => x.GUID != objetoExiste.RegraPromocaoCategoria.ElementAt(i).GUID))
                        {
                            _context.RegraPromocaoCategoria.Remove(objetoExiste.RegraPromocaoCategoria.ElementAt(i));
                        }
                    }
                    foreach (var regraPromocaoCategoria in item.RegraPromocaoCategoria)
                    {
                        var regraPromocaoCategoriaLocal = objetoExiste.RegraPromocaoCategoria.FirstOrDefault(x => x.GUID == regraPromocaoCategoria.GUID);
                        if (regraPromocaoCategoriaLocal == null)
                        {
                            regraPromocaoCategoriaLocal = new RegraPromocaoCategoria();
                        }
                        regraPromocaoCategoriaLocal.GUID = regraPromocaoCategoria.GUID;
                        var CategoriaGuid = Guid.Parse((regraPromocaoCategoria.CategoriaGuid));
                        // Categories follow the same find-or-create lookup through
                        // CategoriaServico, which fills CategoriaID.
                        var Categoria = new CategoriaServico(_context, _caminhoServidor, _guid, _token).BuscaOuCriacaoPorGuid(empresa,CategoriaGuid);
                        if (Categoria != null)
                        {
                            regraPromocaoCategoriaLocal.CategoriaID = Categoria.ID;
                        }
                        if (regraPromocaoCategoriaLocal.ID == 0)
                        {
                            objetoExiste.RegraPromocaoCategoria.Add(regraPromocaoCategoriaLocal);
                        }
                    }
                    for (int i = objetoExiste.RegraPromocaoModalidade.Count - 1; i >= 0; i--)
                    {
                        if (item.RegraPromocaoModalidade.All(x => x.GUID != objetoExiste.RegraPromocaoModalidade.ElementAt(i).GUID))
                        {
                            _context.RegraPromocaoModalidade.Remove(objetoExiste.RegraPromocaoModalidade.ElementAt(i));
                        }
                    }
                    // Modalities reference no other entity, so only their GUID and Tipo are
                    // copied.
                    foreach (var regraPromocaoModalidade in item.RegraPromocaoModalidade)
                    {
                        var regraPromocaoModalidadeLocal = objetoExiste.RegraPromocaoModalidade.FirstOrDefault(x => x.GUID == regraPromocaoModalidade.GUID);
                        if (regraPromocaoModalidadeLocal == null)
                        {
                            regraPromocaoModalidadeLocal = new RegraPromocaoModalidade();
                        }
                        regraPromocaoModalidadeLocal.GUID = regraPromocaoModalidade.GUID;
                        regraPromocaoModalidadeLocal.Tipo = regraPromocaoModalidade.Tipo;

                        if (regraPromocaoModalidadeLocal.ID == 0)
                        {
                            objetoExiste.RegraPromocaoModalidade.Add(regraPromocaoModalidadeLocal);
                        }
                    }

                    // Inclusao and GUID are set only when the rule is new, so an update never
                    // changes a stored rule's creation date or identity. Adding the root also adds
                    // the new children attached to it above.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.RegraPromocao.Add(objetoExiste);
                    }
                   
                    // Save runs once per rule inside the loop. Rules handled before a failing one
                    // have therefore already been through Save when the exception is raised.
                    _context.Save();
                }
            }
            catch(Exception ex)
            {
                // Every failure, including parse errors and errors from the helper services, is
                // rethrown as a new exception whose message starts with the rule label. Only the
                // text built by InnerException.Exception is kept; the original exception is not
                // attached as InnerException.
                throw new Exception("Regra Promoção: "  + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Returns the local rule with this GUID and synchronizes just that rule from the server
        /// when it is missing. Returns null when the server has none.
        /// </summary>
        public RegraPromocao BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var busca = _context.RegraPromocao.FirstOrDefault(x => x.GUID == guid);
            if (busca != null)
            {
                return busca;
            }
            else
            {
                // Asks the server for this one rule within the company identified by empresa.GUID,
                // and deserializes the reply as a list.
                var retorno = JsonConvert.DeserializeObject<List<RegraPromocao>>(ObterPorGuid("SincronizaRegraPromocao", empresa.GUID, guid));

                // An empty server reply for this GUID would make Sincroniza pull every rule.
                if (!retorno.Any())
                {
                    return null;
                }
                // Passing the non-empty list makes Sincroniza skip its full download and handle
                // only the rules returned here.
                Sincroniza(empresa, retorno.ToList());
            }
            // Queries the context again after Sincroniza, so the caller gets the entity that
            // Sincroniza added and saved.
            return _context.RegraPromocao.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
