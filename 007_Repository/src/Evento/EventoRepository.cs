/*
 * Manages events for a company and establishment. It offers list queries, a combo box feed, saving
 * with validation and permission checks, and cancelling. SalvarPDV closes an event by ending its
 * origin orders and replacing them with one new destination order. Each write method returns a
 * GenericSimpleResult instead of throwing: Message carries the validation, permission or exception
 * text, and Success becomes true only when the whole path completes. GetJson flattens events into
 * positional value tuples.
 */
using Enumerador;
using Infra.Resource;
using Library;
using Repository.Aeb;
using Repository.Financeiro;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Transactions;
using ViewModels.Componente;

namespace Repository.Evento
{
    public class EventoRepository : GenericRepository<Models.Evento.Evento>
    {
        public EventoRepository(Models.EntitiesContext context) : base(context) { }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            return context.Evento.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public List<Models.Evento.Evento> ObterTodosEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.Evento.Where(w =>
            w.EmpresaID == empresaId
            && w.EstabelecimentoID == estabelecimentoId
            ).OrderBy(o => o.Nome).ToList();
        }

        /// <summary>
        /// Besides the company and establishment filter, keeps only events whose Situacao is 0.
        /// </summary>
        public List<Models.Evento.Evento> ObterTodosEstabelecimentoAberto(int empresaId, long estabelecimentoId)
        {
            return context.Evento.Where(w =>
            w.EmpresaID == empresaId
            && w.EstabelecimentoID == estabelecimentoId
            && w.Situacao == 0
            ).OrderBy(o => o.Nome).ToList();
        }

        public GenericSimpleResult Salvar(Models.Evento.Evento evento, Models.Seguranca.Usuario usuario)
        {
            var retorno = new GenericSimpleResult();

            try
            {
                // Validation runs before the permission check. A null or empty name stops here,
                // and a name of exactly 80 characters passes while one of 81 is rejected.
                if (string.IsNullOrEmpty(evento.Nome))
                {
                    retorno.Message = "Atenção: Campo Nome Obrigatório";
                    return retorno;
                }

                if (evento.Nome.Length > 80)
                {
                    retorno.Message = "Limite do campo Nome é 80 caracteres";
                    return retorno;
                }

                var repositorioAutorizacao = new AutorizacaoRepository(context);

                #region Novo

                if (evento.ID == 0)
                {
                    if (!repositorioAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Evento/Evento/Novo"))
                    {
                        retorno.Message = "Atenção: Você não tem autorização para esta ação";
                        return retorno;
                    }

                    // For a new event, the timestamps, GUID and company are set here, overriding
                    // whatever values arrived with it.
                    evento.Inclusao = DateTime.Now;
                    evento.Edicao = DateTime.Now;
                    evento.GUID = Guid.NewGuid();
                    evento.EmpresaID = usuario.EmpresaID;

                    Novo(evento, usuario);
                }

                #endregion

                #region Editar

                else
                {
                    if (!repositorioAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Evento/Evento/Editar"))
                    {
                        retorno.Message = "Atenção: Você não tem autorização para esta ação";
                        return retorno;
                    }

                    // The stored event is looked up within the user's company and only the listed
                    // fields are copied. Situacao, EstabelecimentoID and GUID keep their saved
                    // values, and Edicao is refreshed.
                    var eventoAlterado = context.Evento.FirstOrDefault(f => f.ID == evento.ID && f.EmpresaID == usuario.EmpresaID);
                    eventoAlterado.Edicao = DateTime.Now;
                    eventoAlterado.Tipo = evento.Tipo;
                    eventoAlterado.Nome = evento.Nome;
                    eventoAlterado.ResponsavelID = evento.ResponsavelID;
                    eventoAlterado.Inicio = evento.Inicio;
                    eventoAlterado.Fim = evento.Fim;
                    eventoAlterado.PessoasQuantidade = evento.PessoasQuantidade;
                    eventoAlterado.PessoasValor = evento.PessoasValor;
                    eventoAlterado.PessoasValorTotal = evento.PessoasValorTotal;
                    eventoAlterado.Observacao = evento.Observacao;
                    context.SaveChanges(usuario);
                }

                #endregion

                // Success is set only here, so every early return above leaves it false, with
                // Message explaining why.
                retorno.Success = true;
            }
            catch (Exception exc)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(exc);
            }

            return retorno;
        }

        public GenericSimpleResult ExcluirEvento(Models.Evento.Evento evento, Models.Seguranca.Usuario usuario)
        {
            var retorno = new GenericSimpleResult();

            try
            {
                AutorizacaoRepository repositorioAutorizacao = new AutorizacaoRepository(context);

                if (!repositorioAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Evento/Evento/Excluir"))
                {
                    retorno.Message = "Atenção: Você não tem autorização para esta ação";
                    return retorno;
                }

                #region Validar

                // An Encerrado event cannot be cancelled. Any other Situacao, including one
                // already cancelled, is moved to Cancelado.
                if (evento.Situacao == (byte)Enumerador.Evento.EventoSituacao.Encerrado)
                {
                    retorno.Message = "Evento se encontra encerrado";
                    return retorno;
                }
                #endregion

                evento.Situacao = (byte)Enumerador.Evento.EventoSituacao.Cancelado;
                context.SaveChanges(usuario);
                retorno.Success = true;
            }
            catch (Exception exc)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(exc);
            }

            return retorno;
        }

        public GenericSimpleResult SalvarPDV(Models.Evento.Evento evento, Models.Aeb.AtendimentoAeb atendimento, Models.Seguranca.Usuario usuario)
        {
            var retorno = new GenericSimpleResult();

            // One ReadCommitted TransactionScope wraps both SaveChanges calls below, so the new
            // destination order and the closed event commit together. An early return before
            // Complete leaves nothing committed.
            using (TransactionScope escopo = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    #region Pedido Destino

                    // An event needs at least one origin order and one destination item; an empty
                    // list of either ends the call with a message.
                    if (!evento.EventoPedidoOrigem.Any())
                    {
                        retorno.Message = "Nenhum atendimento origem informado";
                        return retorno;
                    }

                    if (!evento.EventoItemDestino.Any())
                    {
                        retorno.Message = "Nenhum produto destino informado";
                        return retorno;
                    }

                    // The destination order belongs to the user's company and establishment and to
                    // the given attendance. Its Tipo is copied from the attendance type, and
                    // CatracaStatus and CatracaLivre both start false.
                    var pedido = new Models.Aeb.Pedido { Abertura = DateTime.Now, EmpresaID = usuario.EmpresaID, EstabelecimentoID = usuario.EstabelecimentoID, AtendimentoID = atendimento.ID, Tipo = atendimento.AtendimentoTipo.Tipo, CatracaStatus = false, CatracaLivre = false };

                    foreach (var item in evento.EventoItemDestino)
                    {
                        var pedidoItem = new Models.Aeb.PedidoItem();
                        // Sequencial counts the items already added, so lines are numbered 1, 2, 3
                        // in the order of EventoItemDestino.
                        pedidoItem.Sequencial = Convert.ToInt16(pedido.PedidoItem.Count() + 1);
                        pedidoItem.ItemID = item.ItemID;
                        pedidoItem.Valor = item.Valor;
                        pedidoItem.Qde = item.Quantidade;
                        pedidoItem.QdeSolicitada = item.Quantidade;
                        // The line total is price times quantity rounded to two places: Valor
                        // 12.50 and Quantidade 3 give 37.50.
                        pedidoItem.ValorTotal = Math.Round(pedidoItem.Valor * item.Quantidade, 2);
                        // The measure unit is taken from the first ItemMedida row of the Item with
                        // that ID.
                        var itemMedida = context.Item.FirstOrDefault(f => f.ID == item.ItemID).ItemMedida.FirstOrDefault();
                        pedidoItem.MedidaID = itemMedida.MedidaID;

                        pedido.PedidoItem.Add(pedidoItem);
                    }

                    var repositorioPedido = new PedidoRepository(context);

                    foreach (var item in evento.EventoPedidoOrigem)
                    {
                        var pedidoOrigem = context.Pedido.FirstOrDefault(f => f.ID == item.PedidoID);

                        // Each origin order is set to Encerrada and given a closing time before
                        // its movement is checked.
                        pedidoOrigem.Situacao = (byte)Enumerador.Aeb.PedidoSituacao.Encerrada;
                        pedidoOrigem.Fechamento = DateTime.Now;

                        var movimento = context.Movimento.FirstOrDefault(f => f.PedidoID == item.PedidoID);

                        // An origin order without a Movimento gets one built by
                        // PedidoParaMovimento. One that already has a Movimento is refused if any
                        // of its payment forms is marked Pago, and the message names the
                        // attendance code.
                        if (movimento == null)
                        {
                            movimento = repositorioPedido.PedidoParaMovimento(pedidoOrigem, usuario);
                            context.Movimento.Add(movimento);
                        }
                        else
                        {
                            foreach (var formaPagamento in movimento.MovimentoFormaPagamento)
                            {
                                if (formaPagamento.Pago)
                                {
                                    retorno.Message = "Existe adiantamento feito no atendimento de código " + pedidoOrigem.Atendimento.Codigo;
                                    return retorno;
                                }
                            }
                        }
                    }

                    // The new order is added only after every origin has passed. This first
                    // SaveChanges writes it together with the origin changes, so its ID can be
                    // copied to the event next.
                    context.Pedido.Add(pedido);

                    context.SaveChanges(usuario);

                    #endregion

                    // The event is linked to the new destination order and becomes Encerrado,
                    // which also stops ExcluirEvento from cancelling it later.
                    evento.PedidoDestinoID = pedido.ID;
                    evento.Situacao = (byte)Enumerador.Evento.EventoSituacao.Encerrado;

                    context.SaveChanges(usuario);

                    // Complete marks the scope for commit, and it is reached only when both saves
                    // succeed.
                    escopo.Complete();

                    retorno.Success = true;
                }
                catch (Exception exc)
                {
                    escopo.Dispose();
                    retorno.Message = Infra.Resource.InnerException.Exception(exc);
                }
            }

            return retorno;
        }

        /// <summary>
        /// Each event becomes a cv of thirteen values in a fixed order, with the inline comments
        /// naming each position. Dates use the formatted Inicio and Fim strings. The establishment
        /// and the responsible person appear by GUID rather than ID, so both navigation properties
        /// are read for every event.
        /// </summary>
        public object GetJson(List<Models.Evento.Evento> objetos)
        {
            return objetos.Select(i => new cv<long /*id*/
                                           , string /*guid*/
                                           , string /*inicio*/
                                           , string /*fim*/
                                           , byte /*tipo*/
                                           , string /*nome*/
                                           , byte /*situacao*/
                                           , string /*estabelecimentoguid*/
                                           , string /*responsavelguid*/
                                           , int /*pessoasquantidade*/
                                           , decimal /*pessoasvalor*/
                                           , decimal /*pessoasvalortotal*/
                                           , string /*observacao*/
                    >
            (
                i.ID, i.GUID.ToString(), i.InicioFormatado, i.FimFormatado, i.Tipo, i.Nome, i.Situacao, i.Estabelecimento.GUID.ToString(), i.Responsavel.GUID.ToString(), i.PessoasQuantidade, i.PessoasValor, i.PessoasValorTotal, i.Observacao));
        }
    }
}
