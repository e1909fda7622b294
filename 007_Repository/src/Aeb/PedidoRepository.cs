using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Models;
using Models.Seguranca;
using Newtonsoft.Json.Linq;
using Models.Movimentacao;
using Models.dbo;
using System.Configuration;
using Repository.Movimentacao;
using Repository.Financeiro;
using Models.Aeb;
using System.Transactions;
using System.Data.Entity.Validation;
using Repository.Seguranca;
using ViewModels.Aeb;
using ViewModels.dbo;
using Models.Financeiro;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Data.Common;
using Microsoft.AspNet.Identity;
using NFe.Classes.Informacoes;
using Models.Fiscal;
using Dapper;
using System.Data.SqlClient;
using Repository.Estoque;

namespace Repository.Aeb
{
    /// <summary>
    /// Repository for Pedido built on the shared EntitiesContext from GenericRepository. Entities
    /// returned by tracked queries stay attached to that context, so a later SaveChanges on the
    /// same instance writes changes made to them.
    /// </summary>
    public class PedidoRepository : GenericRepository<Pedido>
    {
        /// <summary>
        /// Passes the context on to the base class. Every method here except the four Atualiza
        /// methods that build their own EntitiesContext reads and writes through it.
        /// </summary>
        public PedidoRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Returns the order only when both id and company match, and null otherwise. The result is
        /// untracked, so changes made to it are not written by SaveChanges on this context.
        /// </summary>
        public Pedido ObterPedidoPorIdDetachado(long id, int empresaId)
        {
            return context.Pedido.AsNoTracking().Where(f => f.ID == id && f.EmpresaID == empresaId).FirstOrDefault();
        }

        /// <summary>
        /// Finds the live order of an atendimento, where live means Aberta or Bloqueado, within one
        /// company and establishment. Returns null when there is none, and callers treat that as
        /// the signal to open a new order. Untracked, so it is for reading only.
        /// </summary>
        public Pedido ObterPedidoPorAtendimentoAbertoNoTracking(int empresaId, long estabelecimentoId, long atendimentoId)
        {
            return context.Pedido.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && (x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Aberta || x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado) && x.AtendimentoID == atendimentoId).FirstOrDefault();
        }

        /// <summary>
        /// Same query as the overload above, with one more condition: the atendimento's
        /// AtendimentoTipo.Tipo must equal tipoAtendimento. An order whose atendimento has a
        /// different type yields null.
        /// </summary>
        public Pedido ObterPedidoPorAtendimentoAbertoNoTracking(int empresaId, long estabelecimentoId, long atendimentoId, byte tipoAtendimento)
        {
            return context.Pedido.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && (x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Aberta || x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado) && x.AtendimentoID == atendimentoId && x.Atendimento.AtendimentoTipo.Tipo == tipoAtendimento).FirstOrDefault();
        }

        /// <summary>
        /// Tracked variant of the live-order lookup. Transferir uses it for the destination order,
        /// so the quantities and totals it changes on that order are written by its final
        /// SaveChanges.
        /// </summary>
        public Pedido ObterPedidoPorAtendimentoAberto(int empresaId, long estabelecimentoId, long atendimentoId)
        {
            return context.Pedido.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && (x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Aberta || x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado) && x.AtendimentoID == atendimentoId).FirstOrDefault();
        }

        /// <summary>
        /// Loads the tracked per-item discount row for a pair of order and product. When several
        /// rows share the pair, FirstOrDefault returns one of them. AdicionarItem updates the row
        /// it gets here in place instead of adding a second one.
        /// </summary>
        public PedidoItemDesconto ObterPedidoItemDesconto(long pedidoid, long itemid)
        {
            return context.PedidoItemDesconto.Where(x => x.PedidoID == pedidoid && x.ItemID == itemid).FirstOrDefault();
        }

        /// <summary>
        /// Tracked list of the establishment's live orders, meaning Aberta or Bloqueado ones.
        /// </summary>
        public List<Pedido> GetAbertas(int empresaId, long estabelecimentoId)
        {
            return context.Pedido.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && (x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Aberta || x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado)).ToList();
        }

        /// <summary>
        /// Tracked list of the establishment's orders in the Cancelada situation.
        /// </summary>
        public List<Pedido> GetCanceladas(int empresaId, long estabelecimentoId)
        {
            return context.Pedido.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Cancelada).ToList();
        }


        /// <summary>
        /// Open orders whose customer name contains nome, compared case-insensitively by
        /// upper-casing both sides. Here "open" means Fechamento is null, not a particular
        /// Situacao. Orders without a PessoaID are left out, and so are atendimentos of another
        /// type.
        /// </summary>
        public List<Pedido> GetPorParticipante(int empresaId, long estabelecimentoId, byte tipo, string nome)
        {
            return context.Pedido.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.Atendimento.AtendimentoTipo.Tipo == tipo && w.Fechamento == null && w.PessoaID != null && w.Pessoa.Nome.ToUpper().Contains(nome.ToUpper())).ToList();
        }

        /// <summary>
        /// Searches the items' Localizacao text and projects each match to its parent order. An
        /// order with several matching items therefore appears once per matching item in the list.
        /// As in GetPorParticipante, open means Fechamento is null.
        /// </summary>
        public List<Pedido> GetPorLocalizacao(int empresaId, long estabelecimentoId, byte tipo, string nome)
        {
            return context.PedidoItem.Where(w => w.Pedido.EmpresaID == empresaId && w.Pedido.EstabelecimentoID == estabelecimentoId && w.Pedido.Atendimento.AtendimentoTipo.Tipo == tipo && w.Pedido.Fechamento == null && w.Localizacao != null && w.Localizacao.ToUpper().Contains(nome.ToUpper())).Select(s => s.Pedido).ToList();
        }

        /// <summary>
        /// Orders of one atendimento included between two days, bounds inclusive, with the time of
        /// day of both arguments ignored.
        /// </summary>
        public List<Pedido> GetPedidosAnteriores(int empresaId, long estabelecimentoId, DateTime inicio, DateTime fim, long atendimentoId)
        {
            // Widens the range to whole days: inicio moves to 00:00:00.000 of its day and fim to
            // 23:59:59.997 of its day. Passing the same day for both arguments returns everything
            // included on that day.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.Pedido.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && ((x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0))
            && x.AtendimentoID == atendimentoId).ToList();
        }

        /// <summary>
        /// Inserts a new order through the base class Novo and saves it with the user overload of
        /// SaveChanges, inside one transaction.
        /// </summary>
        public void NovoPedido(Pedido pedido, Usuario usuario)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    Novo(pedido);

                    context.SaveChanges(usuario);

                    transaction.Complete();
                }
                catch (Exception ex)
                {
                    // Disposing the scope before Complete was called rolls the transaction back.
                    // The bare throw then rethrows the original exception with its type and stack
                    // unchanged.
                    transaction.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Marks the given order Estornada without checking its current Situacao. The order must be
        /// tracked by this context, because only the property changes below are saved.
        /// </summary>
        public void Estornar(Pedido pedido, Usuario usuario)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    pedido.Situacao = (byte)Enumerador.Aeb.PedidoSituacao.Estornada;
                    // CatracaStatus false together with CatracaLivre true is the pair set on every
                    // closing path here: reversal, cancel, close, exclusion of the last item,
                    // grouping, and cancellation of an emptied transfer origin.
                    pedido.CatracaStatus = false;
                    pedido.CatracaLivre = true;

                    // AtualizarExterno is raised only when the establishment has
                    // CardapioDigitalTerceiro. The same test guards the flag in AdicionarItem,
                    // Cancelar, Finaliza, Excluir and Agrupar.
                    if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                    {
                        pedido.AtualizarExterno = true;
                    }

                    context.SaveChanges(usuario);

                    transaction.Complete();
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets the order discount as a fixed amount or as a percentage of SubTotal and recomputes
        /// Total. It works on a fresh EntitiesContext that hides the repository's field, so orders
        /// already tracked by the repository context do not see the new values. Errors are returned
        /// in Message instead of being thrown.
        /// </summary>
        public Infra.Resource.GenericSimpleResult AtualizaDesconto(long pedidoId, decimal valor, decimal descontoPercentual, Usuario usuario)
        {
            var result = new Infra.Resource.GenericSimpleResult();
            try
            {
                using (var context = new EntitiesContext())
                {
                    // Buscar o atendimento
                    var pedido = context.Pedido.Where(f => f.ID == pedidoId && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                    if (pedido == null)
                    {
                        result.Message = "Atendimento não encontrado!";
                        return result;
                    }

                    // Early exit: when the stored Desconto already equals valor, nothing is
                    // written and Success is returned, even if descontoPercentual differs from the
                    // stored percentage.
                    if (pedido.Desconto == valor)
                    {
                        result.Success = true;
                        return result;
                    }

                    // A positive percentage wins over valor. For example, SubTotal 80.00 at 12.5
                    // percent gives 80.00 × 12.5 / 100 = 10.00, rounded to two places with
                    // midpoint to even. A zero or negative percentage stores valor unchanged.
                    if (descontoPercentual > 0)
                    {
                        pedido.Desconto = Math.Round((pedido.SubTotal * descontoPercentual) / 100, 2);
                    }
                    else
                    {
                        pedido.Desconto = valor;
                    }

                    // The percentage is stored in both branches. AdicionarItem, Excluir,
                    // Transferir and Agrupar later rescale the discount from it only while both
                    // the percentage and Desconto are above zero.
                    pedido.DescontoPercentual = descontoPercentual;

                    if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                    {
                        pedido.AtualizarExterno = true;
                    }

                    // The Total formula shared across the class. For example, SubTotal 80.00,
                    // Acrescimo 5.00 and Desconto 10.00 give Total 75.00.
                    pedido.Total = (pedido.SubTotal + pedido.Acrescimo) - pedido.Desconto;

                    context.SaveChangesBasic();
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }

            return result;
        }

        /// <summary>
        /// Mirror of AtualizaDesconto for the surcharge: a fixed amount or a percentage of
        /// SubTotal, Total recomputed, on a fresh context, with errors returned in Message.
        /// </summary>
        public Infra.Resource.GenericSimpleResult AtualizaAcrescimo(long pedidoId, decimal valor, decimal acrescimoPercentual, Usuario usuario)
        {
            var result = new Infra.Resource.GenericSimpleResult();
            try
            {
                using (var context = new EntitiesContext())
                {
                    // Buscar o atendimento
                    var pedido = context.Pedido.Where(f => f.ID == pedidoId && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                    if (pedido == null)
                    {
                        result.Message = "Atendimento não encontrado!";
                        return result;
                    }

                    // Same early exit as the discount: an equal Acrescimo returns Success without
                    // saving, whatever percentage was passed.
                    if (pedido.Acrescimo == valor)
                    {
                        result.Success = true;
                        return result;
                    }

                    // Example: SubTotal 120.00 at 10 percent gives Acrescimo 12.00. A zero or
                    // negative percentage stores valor unchanged.
                    if (acrescimoPercentual > 0)
                    {
                        pedido.Acrescimo = Math.Round((pedido.SubTotal * acrescimoPercentual) / 100, 2);
                    }
                    else
                    {
                        pedido.Acrescimo = valor;
                    }


                    if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                    {
                        pedido.AtualizarExterno = true;
                    }
                    // Storing the percentage lets the rescaling in the item-changing methods keep
                    // the surcharge proportional as SubTotal changes.
                    pedido.AcrescimoPercentual = acrescimoPercentual;

                    pedido.Total = (pedido.SubTotal + pedido.Acrescimo) - pedido.Desconto;
                    context.SaveChangesBasic();
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }

            return result;
        }

        /// <summary>
        /// Raises SubTotal to the sum of the item totals when that sum is larger, then recomputes
        /// Total. An order whose items add up to the same or less is left as it is, so this method
        /// never lowers SubTotal. The order is looked up by id alone, with no company filter, and
        /// surcharge and discount are not rescaled.
        /// </summary>
        public Infra.Resource.GenericSimpleResult AtualizaTotais(long pedidoId)
        {
            var result = new Infra.Resource.GenericSimpleResult();
            try
            {
                using (var context = new EntitiesContext())
                {
                    // Buscar o atendimento
                    var pedido = context.Pedido.Where(f => f.ID == pedidoId).FirstOrDefault();

                    if (pedido == null)
                    {
                        result.Message = "Atendimento não encontrado!";
                        return result;
                    }

                    // Sums every item whatever its Status. Items closed by exclusion or transfer
                    // in this class carry ValorTotal 0, so they add nothing. Example: items of
                    // 30.00 and 25.00 against a stored SubTotal of 50.00 raise it to 55.00.
                    var subtotalItens = pedido.PedidoItem.Sum(s => s.ValorTotal);

                    if (subtotalItens > pedido.SubTotal)
                    {
                        pedido.SubTotal = subtotalItens;

                        pedido.Total = (pedido.SubTotal + pedido.Acrescimo) - pedido.Desconto;

                        context.SaveChangesBasic();
                    }
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }

            return result;
        }

        /// <summary>
        /// Assigns the customer of an order found by id alone. No company filter is applied, totals
        /// stay unchanged, and a fresh context is used.
        /// </summary>
        public Infra.Resource.GenericSimpleResult AtualizaParticipante(long pedidoId, long pessoaId)
        {
            var result = new Infra.Resource.GenericSimpleResult();
            try
            {
                using (var context = new EntitiesContext())
                {
                    // Buscar o atendimento
                    var pedido = context.Pedido.Where(f => f.ID == pedidoId).FirstOrDefault();

                    if (pedido == null)
                    {
                        result.Message = "Atendimento não encontrado!";
                        return result;
                    }

                    pedido.PessoaID = pessoaId;

                    context.SaveChangesBasic();
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }

            return result;
        }

        /// <summary>
        /// Adds view-model items to the live order of an atendimento and returns that order after
        /// saving, creating the order when no Aberta or Bloqueado one exists. Each item becomes a
        /// PedidoItem with exactly one Comanda that holds the seller, the round number (sequencia),
        /// the order time and, when the establishment charges a service fee, the commission.
        /// Optional per-item discounts then set the order discount, and SubTotal, rescaled
        /// surcharge and discount and Total are recalculated. Any failure cancels the whole batch
        /// and reaches the caller as a plain Exception with a flattened message.
        /// </summary>
        public Pedido AdicionarItem(long atendimentoId, ref List<PedidoItemViewModel> itens, int precoId, Usuario usuario, byte sequencia, DateTime dataPedido, bool precoDigitado = false, long vendedorId = 0, long pessoaId = 0, string localizacao = "", string identificacao = "", byte origem = 0, bool Posicoes = false, int NumeroPosicoes = 0, List<PedidoItemDesconto> listadescontos = null)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    var atendimentoRepository = new AtendimentoAebRepository(context);
                    var atendimento = atendimentoRepository.ObterPorId(atendimentoId);
                    // An atendimento of another company is reported exactly like a missing one.
                    if (atendimento == null || atendimento.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Atendimento não encontrado");
                    }

                    // The user's PessoaID is required because it becomes the seller whenever
                    // vendedorId is 0.
                    if (!usuario.PessoaID.HasValue)
                    {
                        throw new Exception("Usuário sem Participante associado !");
                    }

                    // Same live-order test as ObterPedidoPorAtendimentoAberto, but tracked and
                    // scoped to the user's own company and establishment, so the changes below are
                    // saved with the order.
                    Pedido pedido = context.Pedido.Where(f => f.EmpresaID == usuario.EmpresaID && f.EstabelecimentoID == usuario.EstabelecimentoID && (f.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Aberta || f.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado) && f.AtendimentoID == atendimentoId).FirstOrDefault();
                    if (pedido == null)
                    {
                        // A new order takes its Tipo from the atendimento type, starts with both
                        // catraca flags false, and takes the position settings from the call.
                        pedido = new Pedido();
                        pedido.Abertura = DateTime.Now;
                        pedido.DataUltimoPedido = DateTime.Now;
                        pedido.EmpresaID = usuario.EmpresaID;
                        pedido.EstabelecimentoID = usuario.EstabelecimentoID;
                        pedido.AtendimentoID = atendimentoId;
                        pedido.Tipo = atendimento.AtendimentoTipo.Tipo;
                        pedido.CatracaStatus = false;
                        pedido.CatracaLivre = false;
                        pedido.Posicoes = Posicoes;
                        pedido.NumeroPosicoes = NumeroPosicoes;

                        // pessoaId 0 means the new order has no customer.
                        if (pessoaId == 0)
                        {
                            pedido.PessoaID = null;
                        }
                        else
                        {
                            pedido.PessoaID = pessoaId;
                        }

                        // When the atendimento carries a Senha, it becomes the order GUID.
                        // Guid.Parse throws FormatException for text that is not a GUID, which
                        // aborts the whole call. Cancelar, Finaliza, Excluir and Agrupar set Senha
                        // to empty, so later orders on that atendimento do not take a GUID from
                        // it.
                        if (!string.IsNullOrEmpty(atendimento.Senha))
                        {
                            pedido.GUID = Guid.Parse(atendimento.Senha);
                        }
                    }
                    else
                    {
                        // An existing order accepts items only while Aberta. The query above also
                        // returns blocked orders, which is why Bloqueado gets its own message here
                        // first.
                        if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado)
                        {
                            throw new Exception("Atendimento se encontra bloqueado!");
                        }

                        if (pedido.Situacao != (byte)Enumerador.Aeb.PedidoSituacao.Aberta)
                        {
                            throw new Exception("Atendimento não se encontra aberto");
                        }

                        // A non-zero pessoaId replaces the customer of an existing order, and zero
                        // keeps the current one.
                        if (pessoaId != 0)
                        {
                            pedido.PessoaID = pessoaId;
                        }


                        // NumeroPosicoes only grows. An order with 4 positions stays at 4 when 3
                        // is passed and becomes 6 when 6 is passed.
                        if (pedido.NumeroPosicoes < NumeroPosicoes)
                        {
                            pedido.NumeroPosicoes = NumeroPosicoes;
                        }
                    }

                    if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                    {
                        pedido.AtualizarExterno = true;
                    }

                    var repItem = new Repository.Movimentacao.ItemRepository(context);

                    var repComissao = new Repository.dbo.PessoaComissaoRepository(context);

                    // vendedorId 0 means the logged-in user's person is the seller. The seller is
                    // loaded once, untracked, and reused for the commission of every item in the
                    // batch.
                    vendedorId = vendedorId == 0 ? usuario.PessoaID.Value : vendedorId;

                    var vendedor = context.Pessoa.AsNoTracking().Where(f => f.ID == vendedorId).FirstOrDefault();

                    foreach (var item in itens)
                    {
                        // Each product is loaded untracked and checked against the user's company.
                        // A single bad product aborts the call, so the batch is added whole or not
                        // at all.
                        var itemEncontrado = repItem.ObterPorIdDetachado(item.ItemId, usuario.EmpresaID);

                        if (itemEncontrado == null || itemEncontrado.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Produto não encontrado");
                        }

                        // The product's principal measure supplies MedidaID and MedidaSigla, and a
                        // product without one is refused.
                        var medida = itemEncontrado.ItemMedida.FirstOrDefault(x => x.Principal);

                        if (medida == null)
                        {
                            throw new Exception("Unidade de Medida Principal não encontrado");
                        }

                        // A price row for precoId is required only when the price was not typed
                        // in. With precoDigitado true, a missing row is allowed and item.Preco is
                        // used.
                        var preco = itemEncontrado.ItemPreco.Where(x => x.PrecoID == precoId).FirstOrDefault();

                        if (!precoDigitado && preco == null)
                        {
                            throw new Exception("Preço do produto não encontrado");
                        }

                        var itemCheio = new PedidoItem();

                        // Sequencial continues from the current item count, which includes items
                        // added earlier in this loop, so an order holding 3 items gives the new
                        // ones 4, 5 and 6. Convert.ToInt16 throws OverflowException above 32767.
                        itemCheio.Sequencial = Convert.ToInt16(pedido.PedidoItem.Count + 1);
                        itemCheio.Origem = origem;
                        itemCheio.ItemID = item.ItemId;
                        // Price precedence: the table price, or the typed price when precoDigitado
                        // is true, and a promotional flag overrides both with item.Preco.
                        itemCheio.Valor = precoDigitado ? item.Preco : preco.Preco;
                        if (item.PrecoPromocional)
                        {
                            itemCheio.Valor = item.Preco;
                        }
                        itemCheio.Qde = item.Qtde;
                        itemCheio.QdeSolicitada = item.Qtde;
                        // ValorTotal is unit value times quantity rounded to two decimals.
                        // Example: 1.333 × 3 = 3.999, which becomes 4.00.
                        itemCheio.ValorTotal = Math.Round(itemCheio.Valor * item.Qtde, 2);
                        itemCheio.MedidaID = medida.MedidaID;
                        itemCheio.MedidaSigla = medida.Medida.Sigla;
                        itemCheio.PedidoID = pedido.ID;
                        itemCheio.Observacao = item.Observacao;
                        // The location passed for the whole call wins over the item's own, both
                        // upper-cased, and empty is used when neither is given. Identificacao
                        // follows the same precedence without changing case.
                        itemCheio.Localizacao = !string.IsNullOrEmpty(localizacao) ? localizacao.ToUpper() : !string.IsNullOrEmpty(item.Localizacao) ? item.Localizacao.ToUpper() : "";
                        itemCheio.Identificacao = !string.IsNullOrEmpty(identificacao) ? identificacao : !string.IsNullOrEmpty(item.Identificacao) ? item.Identificacao : "";

                        // Assembly components become PedidoItemComplemento rows. They carry the
                        // parent product's principal measure, not a measure of their own.
                        foreach (var itemMontagem in item.ItensMontagem)
                        {
                            var itemMontagens = new PedidoItemComplemento();

                            itemMontagens.ItemID = itemMontagem.ItemId;
                            itemMontagens.MedidaID = medida.MedidaID;
                            itemMontagens.MedidaSigla = medida.Medida.Sigla;
                            itemMontagens.Qde = itemMontagem.Qtde;
                            itemMontagens.Total = itemMontagem.Total;
                            itemMontagens.Observacao = itemMontagem.Observacao;

                            itemCheio.PedidoItemComplemento.Add(itemMontagens);
                        }

                        // Each new item gets one Comanda. Excluir, Transferir, Agrupar and
                        // PedidoParaMovimento later read it through Comanda.FirstOrDefault().
                        var comanda = new Comanda();

                        comanda.PedidoID = pedido.ID;
                        comanda.PedidoItemID = itemCheio.ID;
                        comanda.UsuarioID = usuario.Id;
                        comanda.VendedorID = vendedorId;
                        comanda.Sequencia = sequencia;
                        comanda.DataPedido = dataPedido;

                        // A null CobraTaxaServico counts as false, so commission is computed only
                        // when the setting is present and true.
                        if (usuario.Estabelecimento.CobraTaxaServico != null)
                        {
                            if ((bool)usuario.Estabelecimento.CobraTaxaServico)
                            {
                                // The sales modality is Comanda for comanda atendimentos and Mesa
                                // for every other type.
                                var modalidade = atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda ? (byte)Enumerador.Movimentacao.VendaModalidade.Comanda : (byte)Enumerador.Movimentacao.VendaModalidade.Mesa;

                                // A temporary Movimento with this single item exists only as input
                                // to CalculaComissao. CriarObjetoMovimentoPeloItemComanda does not
                                // add it to the context.
                                var movimentoItem = CriarObjetoMovimentoPeloItemComanda(itemCheio, usuario, modalidade, itemEncontrado);
                                if (movimentoItem.Success)
                                {
                                    // Only the first commission entry returned is stored on the
                                    // comanda, as flag, percentage and value.
                                    var listaComissao = repComissao.CalculaComissao(movimentoItem.Result, vendedor, false);
                                    if (listaComissao.Any())
                                    {
                                        var com = listaComissao.FirstOrDefault();
                                        comanda.Comissionado = true;
                                        comanda.ComissaoPercentual = com.Percentual;
                                        comanda.ComissaoValor = com.Valor;
                                    }
                                }
                            }
                        }

                        itemCheio.Comanda.Add(comanda);
                        pedido.PedidoItem.Add(itemCheio);
                        item.Id = itemCheio.ID;
                    }

                    // Per-item discounts: each product in the list is validated the same way as
                    // the items, its discount row on this order is updated or created, and the
                    // order discount then becomes the sum of all its discount rows.
                    if (listadescontos != null && listadescontos.Any())
                    {
                        foreach (var ip in listadescontos)
                        {
                            var itemEncontrado = repItem.ObterPorIdDetachado(ip.ItemID, usuario.EmpresaID);

                            if (itemEncontrado == null || itemEncontrado.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Produto não encontrado");
                            }
                            // For an order that is being created, pedido.ID has not been assigned
                            // yet, so the lookup runs with that value. Existing rows come back
                            // tracked.
                            var descontoExiste = ObterPedidoItemDesconto(pedido.ID, ip.ItemID);
                            if (descontoExiste == null)
                            {
                                descontoExiste = new PedidoItemDesconto();
                            }
                            descontoExiste.Edicao = DateTime.Now;
                            descontoExiste.ItemID = ip.ItemID;
                            descontoExiste.Qde = ip.Qde;
                            descontoExiste.Valor = ip.Valor;
                            // Not rounded: 3 units at 2.50 give ValorTotal 7.50.
                            descontoExiste.ValorTotal = descontoExiste.Qde * descontoExiste.Valor;
                            descontoExiste.Observacao = ip.Observacao;
                            descontoExiste.PedidoID = pedido.ID;

                            // Only rows without an ID are added through the order's collection.
                            // Rows that already exist are tracked and are updated in place.
                            if (descontoExiste.ID == 0)
                            {
                                descontoExiste.Inclusao = DateTime.Now;
                                pedido.PedidoItemDesconto.Add(descontoExiste);
                            }

                        }
                        if (pedido.PedidoItemDesconto.Any())
                        {

                            // Example: rows of 7.50 and 2.00 make Desconto 9.50, replacing any
                            // amount set before through AtualizaDesconto.
                            pedido.Desconto = pedido.PedidoItemDesconto.Sum(p => p.ValorTotal);
                        }

                    }

                    // Only Status 0 items count. Items set to 1 by Excluir or to 2 by transfers
                    // and grouping drop out of the subtotal.
                    pedido.SubTotal = pedido.PedidoItem.Where(y => y.Status == 0).Sum(x => x.ValorTotal);

                    // A surcharge follows the new SubTotal only when both the stored amount and
                    // its percentage are above zero. For example, SubTotal 200.00 at 10 percent
                    // gives 20.00. A fixed surcharge, with a null or zero percentage, is kept as
                    // it is.
                    if (pedido.AcrescimoPercentual != null && pedido.Acrescimo > 0)
                    {
                        if (pedido.AcrescimoPercentual.Value > 0)
                        {
                            pedido.Acrescimo = Math.Round((pedido.SubTotal * (pedido.AcrescimoPercentual.Value)) / 100, 2);
                        }
                    }

                    // Same rule for the discount. Because it runs after the per-item discount sum,
                    // a positive DescontoPercentual overrides that sum.
                    if (pedido.DescontoPercentual != null && pedido.Desconto > 0)
                    {
                        if (pedido.DescontoPercentual.Value > 0)
                        {
                            pedido.Desconto = Math.Round((pedido.SubTotal * (pedido.DescontoPercentual.Value)) / 100, 2);
                        }
                    }

                    // DataUltimoPedido records when items were last added, on new and existing
                    // orders alike.
                    pedido.Total = (pedido.SubTotal + pedido.Acrescimo) - pedido.Desconto;
                    pedido.DataUltimoPedido = DateTime.Now;

                    // A new order is inserted through the base class Novo with the user. An
                    // existing tracked order only needs its changes written.
                    if (pedido.ID == 0)
                    {
                        Novo(pedido, usuario);
                    }
                    else
                    {
                        context.SaveChanges();
                    }

                    transaction.Complete();

                    return pedido;
                }
                catch (Exception ex)
                {
                    // InnerException.Exception flattens the failure to text. The caller receives a
                    // plain Exception carrying that text instead of the original exception type.
                    var msg = Infra.Resource.InnerException.Exception(ex, true);

                    transaction.Dispose();
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// Adds items that the caller has already priced (Valor and Qde on each PedidoItem) to the
        /// order of pedido.AtendimentoID, creating one when no Aberta order exists. Unlike
        /// AdicionarItem, a blocked order is not matched, no commission or per-item discount is
        /// computed, and percentages are not rescaled. Every new line gets one Comanda whose seller
        /// is the user, so usuario.PessoaID must have a value or .Value throws.
        /// </summary>
        public Pedido AdicionarItens(Pedido pedido, Usuario usuario)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    var atendimentoRepository = new AtendimentoAebRepository(context);
                    var atendimento = atendimentoRepository.ObterPorId(pedido.AtendimentoID);
                    if (atendimento == null || atendimento.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Atendimento não encontrado");
                    }

                    // Only Aberta counts here. A blocked order is not found, so a new order is
                    // created for the atendimento instead.
                    Pedido pedidoQuery = context.Pedido.Where(x => x.EmpresaID == usuario.EmpresaID && x.EstabelecimentoID == usuario.EstabelecimentoID && x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Aberta && x.AtendimentoID == pedido.AtendimentoID).FirstOrDefault();
                    if (pedidoQuery == null)
                    {
                        pedidoQuery = new Pedido();
                        pedidoQuery.Abertura = DateTime.Now;
                        pedidoQuery.EmpresaID = usuario.EmpresaID;
                        pedidoQuery.EstabelecimentoID = usuario.EstabelecimentoID;
                        pedidoQuery.AtendimentoID = pedido.AtendimentoID;
                        pedidoQuery.CatracaStatus = false;
                        // Unlike AdicionarItem, a new order here starts with CatracaLivre true and
                        // without DataUltimoPedido.
                        pedidoQuery.CatracaLivre = true;
                        pedidoQuery.Tipo = atendimento.AtendimentoTipo.Tipo;

                        if (!string.IsNullOrEmpty(atendimento.Senha))
                        {
                            pedidoQuery.GUID = Guid.Parse(atendimento.Senha);
                        }
                    }
                    else
                    {
                        if (pedido.Situacao != (byte)Enumerador.Aeb.PedidoSituacao.Aberta)
                        {
                            throw new Exception("Atendimento não se encontra aberto");
                        }
                    }

                    if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                    {
                        pedidoQuery.AtualizarExterno = true;
                    }

                    var repItem = new Repository.Movimentacao.ItemRepository(context);

                    foreach (var item in pedido.PedidoItem)
                    {
                        // The product comes from the repository's ObterPorId, and its company is
                        // checked on the result.
                        var itemEncontrado = repItem.ObterPorId(item.ItemID);
                        if (itemEncontrado == null || itemEncontrado.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Produto não encontrado");
                        }

                        var medida = itemEncontrado.ItemMedida.FirstOrDefault(x => x.Principal);

                        if (medida == null)
                        {
                            throw new Exception("Unidade de Medida Principal não encontrado");
                        }

                        var itemCheio = new PedidoItem();

                        itemCheio.Sequencial = Convert.ToInt16(pedido.PedidoItem.Count + 1);
                        itemCheio.ItemID = item.ItemID;
                        itemCheio.Valor = item.Valor;
                        itemCheio.Qde = item.Qde;
                        itemCheio.QdeSolicitada = item.Qde;
                        // Example: Valor 4.50 and Qde 3 give ValorTotal 13.50.
                        itemCheio.ValorTotal = Math.Round(item.Valor * item.Qde, 2);
                        itemCheio.MedidaID = medida.MedidaID;
                        itemCheio.MedidaSigla = medida.Medida.Sigla;
                        itemCheio.PedidoID = pedido.ID;
                        itemCheio.Observacao = item.Observacao;

                        var comanda = new Comanda();

                        comanda.PedidoID = pedidoQuery.ID;
                        comanda.PedidoItemID = itemCheio.ID;
                        comanda.UsuarioID = usuario.Id;
                        // The seller is always the logged-in user's person.
                        comanda.VendedorID = usuario.PessoaID.Value;

                        itemCheio.Comanda.Add(comanda);
                        pedidoQuery.PedidoItem.Add(itemCheio);
                    }

                    // Totals come from the active lines. Acrescimo and Desconto keep their stored
                    // amounts, with no percentage rescaling.
                    pedidoQuery.SubTotal = pedidoQuery.PedidoItem.Where(y => y.Status == 0).Sum(x => x.ValorTotal);
                    pedidoQuery.Total = (pedidoQuery.SubTotal + pedidoQuery.Acrescimo) - pedidoQuery.Desconto;

                    if (pedidoQuery.ID == 0)
                    {
                        Novo(pedidoQuery, usuario);
                    }
                    else
                    {
                        context.SaveChanges();
                    }

                    transaction.Complete();

                    return pedidoQuery;
                }
                catch (Exception ex)
                {
                    var msg = Infra.Resource.InnerException.Exception(ex, false);
                    transaction.Dispose();
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// Cancels an order after the user's group passes the permission check for the route
        /// /Movimentacao/Venda/Cancelar. Only Cancelada, Encerrada and Estornada are refused, so
        /// open, blocked and excluded orders can be cancelled. Totals and items stay as they are.
        /// </summary>
        public void Cancelar(long pedidoId, string motivo, Usuario usuario)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    var repAutorizacao = new AutorizacaoRepository(context);
                    if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Venda/Cancelar", ""))
                    {
                        throw new Exception("Usuário sem permissão para cancelar o atendimento");
                    }

                    // Loaded through the base class by id; the company is compared on the result.
                    var pedido = ObterPorId(pedidoId);

                    if (pedido == null || pedido.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Atendimento não encontrado");
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Cancelada)
                    {
                        throw new Exception("Atendimento já se encontra cancelado");
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Encerrada)
                    {
                        throw new Exception("Atendimento se encontra encerrado");
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Estornada)
                    {
                        throw new Exception("Atendimento se encontra estornado");
                    }


                    pedido.Situacao = (byte)Enumerador.Aeb.PedidoSituacao.Cancelada;
                    // The reason is kept on the order. Senha is cleared through the Atendimento
                    // navigation, which must be loaded here.
                    pedido.Motivo = motivo;
                    pedido.CatracaStatus = false;
                    pedido.CatracaLivre = true;
                    pedido.Atendimento.Senha = "";

                    if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                    {
                        pedido.AtualizarExterno = true;
                    }

                    context.SaveChanges(usuario);

                    transaction.Complete();
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Closes an order as Encerrada with Fechamento set to now, and clears its atendimento
        /// Senha. There is no permission check and no total recalculation. Blocked and excluded
        /// orders pass the situation checks.
        /// </summary>
        public void Finaliza(long pedidoId, Usuario usuario)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {

                    var pedido = ObterPorId(pedidoId);

                    if (pedido == null || pedido.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Atendimento não encontrado");
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Cancelada)
                    {
                        throw new Exception("Atendimento se encontra cancelado");
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Encerrada)
                    {
                        throw new Exception("Atendimento já se encontra encerrado");
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Estornada)
                    {
                        throw new Exception("Atendimento se encontra estornado");
                    }

                    pedido.Situacao = (byte)Enumerador.Aeb.PedidoSituacao.Encerrada;
                    pedido.Fechamento = DateTime.Now;
                    pedido.CatracaStatus = false;
                    pedido.CatracaLivre = true;
                    pedido.Atendimento.Senha = "";

                    if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                    {
                        pedido.AtualizarExterno = true;
                    }

                    context.SaveChanges(usuario);

                    transaction.Complete();
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes quantities of marked items from an order, writing a PedidoItemExclusao for each
        /// one, then recalculates totals, renumbers and re-commissions the remaining items and,
        /// when configured, writes a PDV audit. When no active item remains, the order becomes
        /// Excluido, unless paid advances on its Movimento exceed the new total. configuracoes
        /// decides whether permission is checked, who the action is attributed to, and whether an
        /// audit is written.
        /// </summary>
        public void Excluir(long pedidoId, List<ComandaExclusaoViewModel> itens, string motivo, Usuario usuario, ConfiguracoesParametrosViewModel configuracoes)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    var pedido = ObterPorId(pedidoId);

                    if (pedido == null || pedido.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Atendimento não encontrado");
                    }

                    // Blocked orders are refused before the permission check. The other situation
                    // checks come after it.
                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado)
                    {
                        throw new Exception("Atendimento se encontra bloqueado!");
                    }

                    // The permission route depends on the atendimento type. For a type that is
                    // neither Comanda nor Mesa, temPermissao stays false and the call is refused.
                    if (configuracoes.ValidarPermissao)
                    {
                        var repAutorizacao = new AutorizacaoRepository(context);
                        var temPermissao = false;
                        if (pedido.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda)
                        {
                            temPermissao = repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Comanda/Excluir", "");
                        }
                        else if (pedido.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Mesa)
                        {
                            temPermissao = repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Mesa/Excluir", "");
                        }
                        if (!temPermissao)
                        {
                            throw new Exception("Usuário sem permissão para excluir o atendimento");
                        }
                    }

                    // Exclusion records and the audit are attributed to the user linked to
                    // configuracoes.PessoaId when that differs from the caller's person, and to
                    // the caller otherwise. The lookup must find a user, because its Id is read
                    // for every excluded item.
                    var usuarioAuditoria = usuario;

                    if (configuracoes.PessoaId != 0 && configuracoes.PessoaId != usuario.PessoaID)
                    {
                        usuarioAuditoria = context.Users.Where(f => f.PessoaID == configuracoes.PessoaId).FirstOrDefault();
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Cancelada)
                    {
                        throw new Exception("Atendimento já se encontra cancelado");
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Encerrada)
                    {
                        throw new Exception("Atendimento se encontra encerrado");
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Estornada)
                    {
                        throw new Exception("Atendimento se encontra estornado");
                    }

                    if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Excluido)
                    {
                        throw new Exception("Atendimento se encontra excluído");
                    }

                    if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                    {
                        pedido.AtualizarExterno = true;
                    }

                    var repAuditoria = new AuditoriaRepository(context);
                    var descricaoAditoria = new StringBuilder();

                    // The audit description is one JSON text built in pieces.
                    // CriarCampoJsonInicioOuFim(true, false, ...) opens it here, each later field
                    // is appended with a leading comma, and CriarCampoJsonInicioOuFim(false, true,
                    // ...) closes it at the end, so this order of appends has to be kept.
                    if (configuracoes.CriarAuditoriaPDV)
                    {
                        var statusPedidoTexto = pedido.Atendimento.AtendimentoTipo.TipoNome;
                        descricaoAditoria.Append(repAuditoria.CriarCampoJsonInicioOuFim(true, false, statusPedidoTexto, "", pedido.Atendimento.Codigo));
                    }

                    // Only entries with Marcado set are processed. The item is looked up among the
                    // order's loaded items by PedidoItemId and must be present, because its ID is
                    // read right away.
                    foreach (var item in itens.Where(w => w.Marcado))
                    {
                        var pedidoItem = pedido.PedidoItem.FirstOrDefault(f => f.ID == item.PedidoItemId);

                        var pedidoItemExclusao = new PedidoItemExclusao();
                        pedidoItemExclusao.PedidoItemID = pedidoItem.ID;
                        pedidoItemExclusao.Motivo = motivo;
                        pedidoItemExclusao.Qde = item.QuantidadeExcluir;
                        pedidoItemExclusao.UsuarioID = usuarioAuditoria.Id;
                        pedidoItemExclusao.Sequencial = pedidoItem.Sequencial;
                        pedidoItemExclusao.Localizacao = pedidoItem.Localizacao;

                        if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                        {
                            pedidoItemExclusao.AtualizarExterno = true;
                        }

                        // Example: Qde 3 at 12.50 with 1 excluded leaves Qde 2 and ValorTotal
                        // 25.00, unrounded. Excluding all 3 gives ValorTotal 0 and Status 1, which
                        // removes the item from every Status 0 sum.
                        pedidoItem.Qde = pedidoItem.Qde - item.QuantidadeExcluir;
                        pedidoItem.PedidoItemExclusao.Add(pedidoItemExclusao);

                        if (pedidoItem.Qde == 0)
                        {
                            pedidoItem.ValorTotal = 0;
                            pedidoItem.Status = 1;
                        }
                        else
                        {
                            pedidoItem.ValorTotal = pedidoItem.Valor * pedidoItem.Qde;
                        }

                        if (configuracoes.CriarAuditoriaPDV)
                        {
                            // Each excluded item adds three audit fields: product name with the
                            // excluded quantity, unit value, and unit value times excluded
                            // quantity, all formatted with "N".
                            descricaoAditoria.Append($",{repAuditoria.CriarCampoJson(pedidoItem.Item.Nome, "", item.QuantidadeExcluir.ToString("N"))}");
                            descricaoAditoria.Append($",{repAuditoria.CriarCampoJson("Valor", "", pedidoItem.Valor.ToString("N"))}");
                            descricaoAditoria.Append($",{repAuditoria.CriarCampoJson("Valor Total", "", (pedidoItem.Valor * item.QuantidadeExcluir).ToString("N"))}");
                        }
                    }

                    // Same recalculation as AdicionarItem. A surcharge or discount with a positive
                    // percentage follows the reduced SubTotal, and fixed amounts stay as they are.
                    pedido.SubTotal = pedido.PedidoItem.Where(w => w.Status == 0).Sum(s => s.ValorTotal);

                    if (pedido.AcrescimoPercentual != null && pedido.Acrescimo > 0)
                    {
                        if (pedido.AcrescimoPercentual.Value > 0)
                        {
                            pedido.Acrescimo = Math.Round((pedido.SubTotal * (pedido.AcrescimoPercentual.Value)) / 100, 2);
                        }
                    }

                    if (pedido.DescontoPercentual != null && pedido.Desconto > 0)
                    {
                        if (pedido.DescontoPercentual.Value > 0)
                        {
                            pedido.Desconto = Math.Round((pedido.SubTotal * (pedido.DescontoPercentual.Value)) / 100, 2);
                        }
                    }

                    pedido.Total = (pedido.SubTotal + pedido.Acrescimo) - pedido.Desconto;

                    // salvaguarda
                    if (pedido.Total < 0)
                    {
                        pedido.Total = 0;
                    }

                    // With no active item left, the order closes as Excluido and its atendimento
                    // Senha is cleared.
                    var encontrou = pedido.PedidoItem.Any(a => a.Status == 0);
                    if (!encontrou)
                    {
                        pedido.Fechamento = DateTime.Now;
                        pedido.Situacao = (byte)Enumerador.Aeb.PedidoSituacao.Excluido;
                        pedido.CatracaStatus = false;
                        pedido.CatracaLivre = true;
                        pedido.Atendimento.Senha = "";

                        // The order's Movimento, when there is one and it is not cancelled, blocks
                        // the exclusion if its paid payments exceed the order total. Example:
                        // 20.00 paid against a total of 0.00 throws, and the rollback also undoes
                        // the quantity changes made above.
                        var movimento = context.Movimento.Where(f => f.EmpresaID == usuario.EmpresaID && f.PedidoID != null && f.PedidoID == pedido.ID).FirstOrDefault();
                        if (movimento != null)
                        {
                            if (movimento.Situacao != (byte)Enumerador.Movimentacao.MovimentoSituacao.Cancelado)
                            {
                                decimal totalPago = movimento.MovimentoFormaPagamento.Where(w => w.Pago).Sum(s => s.Valor);
                                if (totalPago > 0 && totalPago > pedido.Total)
                                {
                                    throw new Exception($"Total adiantamento {totalPago.ToString("N")} não pode ser maior que o total do pedido {pedido.Total.ToString("N")}, estorne primeiro os adiantamentos");
                                }
                            }
                        }
                    }

                    // Active items are renumbered 1, 2, 3 in Inclusao order, closing the gaps left
                    // by fully excluded items. Each item's first comanda then gets its commission
                    // recalculated from the reduced ValorTotal.
                    short sequenciaItem = 1;
                    var repComissao = new Repository.dbo.PessoaComissaoRepository(context);
                    foreach (var item in pedido.PedidoItem.Where(w => w.Status == 0).OrderBy(o => o.Inclusao))
                    {
                        item.Sequencial = sequenciaItem;
                        sequenciaItem++;

                        var comanda = item.Comanda.FirstOrDefault();
                        if (comanda != null)
                        {
                            if (usuario.Estabelecimento.CobraTaxaServico != null)
                            {
                                if ((bool)usuario.Estabelecimento.CobraTaxaServico)
                                {
                                    var modalidade = pedido.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda ? (byte)Enumerador.Movimentacao.VendaModalidade.Comanda : (byte)Enumerador.Movimentacao.VendaModalidade.Mesa;

                                    var movimentoItem = CriarObjetoMovimentoPeloItemComanda(item, usuario, modalidade, item.Item);
                                    if (movimentoItem.Success)
                                    {
                                        // The temporary Movimento carries the comanda's seller, so
                                        // CalculaComissao works for the person who made the sale
                                        // rather than the user excluding.
                                        movimentoItem.Result.VendedorID = comanda.VendedorID;
                                        var listaComissao = repComissao.CalculaComissao(movimentoItem.Result, comanda.Vendedor, false);
                                        if (listaComissao.Any())
                                        {
                                            var com = listaComissao.FirstOrDefault();
                                            comanda.Comissionado = true;
                                            comanda.ComissaoPercentual = com.Percentual;
                                            comanda.ComissaoValor = com.Valor;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Closing part of the audit: the acting person when PessoaId is set, the
                    // reason, and, in the closing field, the order total after the exclusion.
                    if (configuracoes.CriarAuditoriaPDV)
                    {
                        var statusPedidoTexto = pedido.Atendimento.AtendimentoTipo.TipoNome;

                        if (configuracoes.PessoaId > 0)
                        {
                            descricaoAditoria.Append($",{repAuditoria.CriarCampoJson("Usuário Logado", "", usuarioAuditoria.Pessoa.ApelidoOuNome)}");
                        }
                        descricaoAditoria.Append($",{repAuditoria.CriarCampoJson("Motivo", "", motivo)}");

                        descricaoAditoria.Append($",{repAuditoria.CriarCampoJsonInicioOuFim(false, true, $"Total Pedido", "", pedido.Total.ToString("N"))}");
                        var auditoria = repAuditoria.CriarAuditoriaPDV((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, statusPedidoTexto, "Aeb/Pedido", "Aeb/Pedido", pedido.ID.ToString(), descricaoAditoria.ToString(), usuarioAuditoria, configuracoes);
                        context.Auditoria.Add(auditoria);
                    }

                    // One SaveChanges with the user writes the item changes, exclusion records,
                    // commissions and audit together.
                    context.SaveChanges(usuario);

                    transaction.Complete();
                }
                catch (Exception ex)
                {
                    // Errors are flattened with InnerException.Exception(ex, true) and rethrown as
                    // a plain Exception.
                    transaction.Dispose();
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, true));
                }
            }
        }

        /// <summary>
        /// Moves marked quantities from an origin order to the live order of a destination
        /// atendimento found by code, creating that order when the destination has none. Each moved
        /// quantity is logged on both sides with PedidoItemTransferencia, merged into a matching
        /// destination line when possible, and takes its comanda commission and any per-item
        /// discount along. Both orders are then recalculated, renumbered and re-commissioned. An
        /// origin left without active items is cancelled and its payments move to the destination's
        /// Movimento. With configuracoes.AtendimentoDestino set, the destination type comes from
        /// AtendimentoDestinoTipo instead of the origin's type.
        /// </summary>
        public void Transferir(long pedidoOrigemId, string pedidoDestinoCodigo, List<ComandaExclusaoViewModel> itens, Usuario usuario, ConfiguracoesParametrosViewModel configuracoes)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    var pedidoOrigem = ObterPorId(pedidoOrigemId);

                    if (pedidoOrigem == null || pedidoOrigem.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Atendimento origem não encontrado");
                    }

                    if (pedidoOrigem.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado)
                    {
                        throw new Exception("Atendimento origem se encontra bloqueado!");
                    }

                    // The permission route follows the destination type when one is configured,
                    // and the origin type otherwise. Any other type leaves temPermissao false, and
                    // the transfer is refused.
                    if (configuracoes.ValidarPermissao)
                    {
                        var repAutorizacao = new AutorizacaoRepository(context);
                        var temPermissao = false;
                        if (configuracoes.AtendimentoDestino)
                        {
                            if (configuracoes.AtendimentoDestinoTipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda)
                            {
                                temPermissao = repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Comanda/Transferir", "");
                            }
                            else if (configuracoes.AtendimentoDestinoTipo == (byte)Enumerador.Aeb.TipoAtendimento.Mesa)
                            {
                                temPermissao = repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Mesa/Transferir", "");
                            }
                        }
                        else
                        {
                            if (pedidoOrigem.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda)
                            {
                                temPermissao = repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Comanda/Transferir", "");
                            }
                            else if (pedidoOrigem.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Mesa)
                            {
                                temPermissao = repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Mesa/Transferir", "");
                            }
                        }
                        if (!temPermissao)
                        {
                            throw new Exception("Usuário sem permissão para transferir o atendimento");
                        }
                    }

                    if (pedidoOrigem.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Cancelada)
                    {
                        throw new Exception("Atendimento origem já se encontra cancelado");
                    }

                    if (pedidoOrigem.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Encerrada)
                    {
                        throw new Exception("Atendimento origem se encontra encerrado");
                    }

                    if (pedidoOrigem.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Estornada)
                    {
                        throw new Exception("Atendimento origem se encontra estornado");
                    }

                    if (pedidoOrigem.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Excluido)
                    {
                        throw new Exception("Atendimento origem se encontra excluído");
                    }

                    // When the origin already has a Movimento, SubTotal is first rebuilt from the
                    // listed entries as unit value times the quantity that stays. For example, an
                    // item of 3 at 10.00 with 1 moving contributes 20.00. Every entry in itens
                    // counts here, marked or not, and each must exist on the origin order.
                    if (context.Movimento.Where(f => f.PedidoID == pedidoOrigem.ID).FirstOrDefault() != null)
                    {
                        pedidoOrigem.SubTotal = 0;
                        foreach (var item in itens)
                        {
                            var pedidoItem = pedidoOrigem.PedidoItem.FirstOrDefault(f => f.ID == item.PedidoItemId);
                            if (pedidoItem == null)
                            {
                                throw new Exception("item não encontrado neste pedido !");
                            }

                            decimal total = pedidoItem.Qde - item.QuantidadeExcluir;

                            if (total == 0)
                            {
                                pedidoOrigem.SubTotal = pedidoOrigem.SubTotal + 0;
                            }
                            else
                            {
                                pedidoOrigem.SubTotal = pedidoOrigem.SubTotal + (pedidoItem.Valor * total);
                            }
                        }

                        if (pedidoOrigem.AcrescimoPercentual != null && pedidoOrigem.Acrescimo > 0)
                        {
                            if (pedidoOrigem.AcrescimoPercentual.Value > 0)
                            {
                                pedidoOrigem.Acrescimo = Math.Round((pedidoOrigem.SubTotal * (pedidoOrigem.AcrescimoPercentual.Value)) / 100, 2);
                            }
                        }

                        if (pedidoOrigem.DescontoPercentual != null && pedidoOrigem.Desconto > 0)
                        {
                            if (pedidoOrigem.DescontoPercentual.Value > 0)
                            {
                                pedidoOrigem.Desconto = Math.Round((pedidoOrigem.SubTotal * (pedidoOrigem.DescontoPercentual.Value)) / 100, 2);
                            }
                        }

                        pedidoOrigem.Total = (pedidoOrigem.SubTotal + pedidoOrigem.Acrescimo) - pedidoOrigem.Desconto;
                    }

                    // The destination atendimento is found by code within the user's company and
                    // establishment, as a comanda or a mesa, and an unknown code aborts the
                    // transfer. For a type outside both, atendimentoDestino stays the empty object
                    // created here.
                    var atendimentoDestino = new AtendimentoAeb();
                    var atendimentoRepository = new AtendimentoAebRepository(context);
                    if (configuracoes.AtendimentoDestino)
                    {
                        if (configuracoes.AtendimentoDestinoTipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda)
                        {
                            atendimentoDestino = atendimentoRepository.ObterPorCodigoComanda(usuario.EmpresaID, usuario.EstabelecimentoID, pedidoDestinoCodigo);
                            if (atendimentoDestino == null)
                            {
                                throw new Exception("Comanda destino não existe.");
                            }
                        }
                        else if (configuracoes.AtendimentoDestinoTipo == (byte)Enumerador.Aeb.TipoAtendimento.Mesa)
                        {
                            atendimentoDestino = atendimentoRepository.ObterPorCodigoMesa(usuario.EmpresaID, usuario.EstabelecimentoID, pedidoDestinoCodigo);
                            if (atendimentoDestino == null)
                            {
                                throw new Exception("Mesa destino não existe.");
                            }
                        }
                    }
                    else
                    {
                        if (pedidoOrigem.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda)
                        {
                            atendimentoDestino = atendimentoRepository.ObterPorCodigoComanda(usuario.EmpresaID, usuario.EstabelecimentoID, pedidoDestinoCodigo);
                            if (atendimentoDestino == null)
                            {
                                throw new Exception("Comanda destino não existe.");
                            }
                        }
                        else if (pedidoOrigem.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Mesa)
                        {
                            atendimentoDestino = atendimentoRepository.ObterPorCodigoMesa(usuario.EmpresaID, usuario.EstabelecimentoID, pedidoDestinoCodigo);
                            if (atendimentoDestino == null)
                            {
                                throw new Exception("Mesa destino não existe.");
                            }
                        }
                    }

                    // The destination's live order (Aberta or Bloqueado) comes back tracked. A new
                    // one is only added to the context further down, once its items are attached.
                    var pedidoDestino = ObterPedidoPorAtendimentoAberto(usuario.EmpresaID, usuario.EstabelecimentoID, atendimentoDestino.ID);
                    if (pedidoDestino == null)
                    {
                        pedidoDestino = new Pedido();
                        pedidoDestino.Abertura = DateTime.Now;
                        pedidoDestino.EmpresaID = usuario.EmpresaID;
                        pedidoDestino.EstabelecimentoID = usuario.EstabelecimentoID;
                        pedidoDestino.AtendimentoID = atendimentoDestino.ID;
                        pedidoDestino.Tipo = atendimentoDestino.AtendimentoTipo.Tipo;
                        pedidoDestino.CatracaStatus = false;
                        pedidoDestino.CatracaLivre = false;
                        pedidoDestino.DataUltimoPedido = DateTime.Now;
                    }
                    else
                    {
                        if (pedidoDestino == null || pedidoDestino.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Atendimento destino não encontrado");
                        }

                        // An existing destination must be open: every closing situation, and
                        // Bloqueado, aborts the transfer.
                        if (pedidoDestino.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Cancelada)
                        {
                            throw new Exception("Atendimento destino já se encontra cancelado");
                        }

                        if (pedidoDestino.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Encerrada)
                        {
                            throw new Exception("Atendimento destino se encontra encerrado");
                        }

                        if (pedidoDestino.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Estornada)
                        {
                            throw new Exception("Atendimento destino se encontra estornado");
                        }

                        if (pedidoDestino.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Excluido)
                        {
                            throw new Exception("Atendimento destino se encontra excluído");
                        }

                        if (pedidoDestino.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado)
                        {
                            throw new Exception("Atendimento destino se encontra bloqueado!");
                        }
                    }

                    var repAuditoria = new AuditoriaRepository(context);
                    var descricaoAditoria = new StringBuilder();
                    if (configuracoes.CriarAuditoriaPDV)
                    {
                        // A destination order created above has no Atendimento loaded. In that
                        // case the audit header takes its type name and code from the origin's
                        // atendimento, with the destination code as value.
                        var atendimento = pedidoDestino.Atendimento;
                        if (atendimento == null)
                        {
                            atendimento = context.AtendimentoAeb.Where(f => f.ID == pedidoOrigem.AtendimentoID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                        }
                        descricaoAditoria.Append(repAuditoria.CriarCampoJsonInicioOuFim(true, false, atendimento.AtendimentoTipo.TipoNome, atendimento.Codigo, atendimentoDestino.Codigo));
                    }

                    // Same attribution rule as Excluir. Here usuario.PessoaID.Value is read, so
                    // the caller must have a person whenever PessoaId is set.
                    var usuarioAuditoria = usuario;
                    if (configuracoes.PessoaId != 0)
                    {
                        if (configuracoes.PessoaId != usuario.PessoaID.Value)
                        {
                            usuarioAuditoria = context.Users.Where(f => f.PessoaID == configuracoes.PessoaId).FirstOrDefault();
                        }
                    }

                    // Location of the moved items. When configuracoes.Localizacao is set, a
                    // destination using Posicoes gets the next position number (NumeroPosicoes 4
                    // gives "5"), and any other destination gets the configured text. Empty means
                    // lines are matched without regard to location.
                    string localizacao = "";

                    if (!string.IsNullOrEmpty(configuracoes.Localizacao))
                    {
                        if (pedidoDestino.Posicoes)
                        {
                            localizacao = (pedidoDestino.NumeroPosicoes + 1).ToString();
                        }
                        else
                        {
                            localizacao = configuracoes.Localizacao;
                        }
                    }

                    foreach (var item in itens.Where(w => w.Marcado))
                    {
                        var pedidoItemOrigem = pedidoOrigem.PedidoItem.FirstOrDefault(f => f.ID == item.PedidoItemId);
                        if (pedidoItemOrigem == null)
                        {
                            throw new Exception("item não encontrado neste pedido !");
                        }
                        // The origin-side record points at the destination order, and
                        // ComandaMesaOrigemDestino joins the destination's TipoNome and the typed
                        // code with a comma.
                        var pedidoItemOrigemTransferencia = new PedidoItemTransferencia();
                        pedidoItemOrigemTransferencia.PedidoItemID = pedidoItemOrigem.ID;
                        pedidoItemOrigemTransferencia.Qde = item.QuantidadeExcluir;
                        pedidoItemOrigemTransferencia.Tipo = (byte)Enumerador.Aeb.PedidoItemTransferenciaTipo.Origem;
                        pedidoItemOrigemTransferencia.PedidoOrigemDestinoID = pedidoDestino.ID;
                        pedidoItemOrigemTransferencia.UsuarioID = usuarioAuditoria.Id;
                        pedidoItemOrigemTransferencia.ComandaMesaOrigemDestino = $"{pedidoDestino.TipoNome},{pedidoDestinoCodigo}";

                        // The origin quantity drops by the moved amount. For example, 5 at 8.00
                        // moving 2 leaves 3 and 24.00. At zero the line gets Status 2 and
                        // ValorTotal 0.
                        pedidoItemOrigem.Qde = pedidoItemOrigem.Qde - item.QuantidadeExcluir;
                        pedidoItemOrigem.PedidoItemTransferencia.Add(pedidoItemOrigemTransferencia);

                        if (pedidoItemOrigem.Qde == 0)
                        {
                            pedidoItemOrigem.Status = 2;
                            pedidoItemOrigem.ValorTotal = 0;
                        }
                        else
                        {
                            pedidoItemOrigem.ValorTotal = pedidoItemOrigem.Valor * pedidoItemOrigem.Qde;
                        }

                        // A destination line is reused when it has the same product and unit value
                        // and, when a location is in force, the same location.
                        var pedidoItemDestino = pedidoDestino.PedidoItem.FirstOrDefault(f => f.ItemID == pedidoItemOrigem.ItemID && f.Valor == pedidoItemOrigem.Valor
                            && (string.IsNullOrEmpty(localizacao) || f.Localizacao == localizacao));

                        // A new destination line is started when no match exists or when the match
                        // already has a commissioned comanda, so moved units are not added to a
                        // line whose commission is already set. The new line copies the origin
                        // line's complements.
                        if (pedidoItemDestino == null || pedidoItemDestino.Comanda.Any(a => a.Comissionado))
                        {
                            pedidoItemDestino = new PedidoItem();
                            pedidoItemDestino.ItemID = pedidoItemOrigem.ItemID;
                            pedidoItemDestino.Valor = pedidoItemOrigem.Valor;
                            pedidoItemDestino.Localizacao = localizacao;

                            foreach (var varia in pedidoItemOrigem.PedidoItemComplemento)
                            {
                                var variacaoNova = new PedidoItemComplemento();

                                variacaoNova.Edicao = varia.Edicao;
                                variacaoNova.Inclusao = varia.Inclusao;
                                variacaoNova.ItemID = varia.ItemID;
                                variacaoNova.MedidaID = varia.MedidaID;
                                variacaoNova.MedidaSigla = varia.MedidaSigla;
                                variacaoNova.Observacao = varia.Observacao;
                                variacaoNova.Qde = varia.Qde;
                                variacaoNova.Total = varia.Total;

                                pedidoItemDestino.PedidoItemComplemento.Add(variacaoNova);
                            }

                        }
                        else
                        {
                            // A matched line whose product is of type Extra is not merged, and a
                            // fresh line without location or complements is started. The product
                            // is loaded from the database when the navigation is empty.
                            if (pedidoItemDestino.Item == null)
                            {
                                pedidoItemDestino.Item = context.Item.Where(f => f.ID == pedidoItemDestino.ItemID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                                context.Entry(pedidoItemDestino.Item).State = EntityState.Unchanged;
                            }
                            if (pedidoItemDestino.Item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Extra)
                            {
                                pedidoItemDestino = new PedidoItem();
                                pedidoItemDestino.ItemID = pedidoItemOrigem.ItemID;
                                pedidoItemDestino.Valor = pedidoItemOrigem.Valor;
                            }
                        }


                        // Ensures a unit value on a destination line that has none, before
                        // ValorTotal is computed from it.
                        if (pedidoItemDestino.Valor == 0)
                        {
                            pedidoItemDestino.Valor = pedidoItemOrigem.Valor;
                        }

                        // The destination-side record points back at the origin order, and names
                        // the origin type and its atendimento code.
                        var pedidoItemDestinoTransferencia = new PedidoItemTransferencia();
                        pedidoItemDestinoTransferencia.PedidoItemID = pedidoItemDestino.ID;
                        pedidoItemDestinoTransferencia.Qde = item.QuantidadeExcluir;
                        pedidoItemDestinoTransferencia.Tipo = (byte)Enumerador.Aeb.PedidoItemTransferenciaTipo.Destino;
                        pedidoItemDestinoTransferencia.PedidoOrigemDestinoID = pedidoOrigem.ID;
                        pedidoItemDestinoTransferencia.UsuarioID = usuarioAuditoria.Id;
                        pedidoItemDestinoTransferencia.ComandaMesaOrigemDestino = $"{pedidoOrigem.TipoNome},{pedidoOrigem.Atendimento.Codigo}";

                        pedidoItemDestino.Status = 0;
                        // Example: a destination line of 2 at 5.00 receiving 1 becomes 3 and
                        // 15.00. Setting Status 0 reopens a line that an earlier transfer had
                        // emptied.
                        pedidoItemDestino.Qde = pedidoItemDestino.Qde + item.QuantidadeExcluir;
                        pedidoItemDestino.PedidoItemTransferencia.Add(pedidoItemDestinoTransferencia);
                        pedidoItemDestino.ValorTotal = pedidoItemDestino.Valor * pedidoItemDestino.Qde;
                        pedidoItemDestino.MedidaID = pedidoItemOrigem.MedidaID;
                        // Provisional number. The renumbering loop below rewrites Sequencial for
                        // every active destination line.
                        pedidoItemDestino.Sequencial = Convert.ToInt16(pedidoDestino.PedidoItem.Count + 1);

                        // The origin line's first comanda is carried over. Its seller, user and
                        // commission settings start a new destination comanda when the line has
                        // none, and its ComissaoValor is added onto the destination comanda
                        // whether that comanda is new or already existed.
                        var comandaOrigem = pedidoItemOrigem.Comanda.FirstOrDefault();

                        if (comandaOrigem != null)
                        {
                            var comandaDestino = pedidoItemDestino.Comanda.FirstOrDefault();
                            if (comandaDestino == null)
                            {
                                comandaDestino = new Comanda();
                                comandaDestino.PedidoItemID = pedidoItemDestino.ID;
                                comandaDestino.PedidoID = pedidoDestino.ID;
                                comandaDestino.VendedorID = comandaOrigem.VendedorID;
                                comandaDestino.UsuarioID = comandaOrigem.UsuarioID;
                                if (comandaOrigem.ComissaoID != null)
                                {
                                    comandaDestino.ComissaoID = comandaOrigem.ComissaoID.Value;
                                }
                                comandaDestino.ComissaoPercentual = comandaOrigem.ComissaoPercentual;
                                // On a new comanda, Comissionado reflects whether the origin order
                                // has any commission in total, not this line alone.
                                comandaDestino.Comissionado = pedidoOrigem.GetComissaoTotal() > 0;
                            }
                            comandaDestino.ComissaoValor = comandaDestino.ComissaoValor + comandaOrigem.ComissaoValor;
                            if (comandaDestino.ID == 0)
                            {
                                pedidoItemDestino.Comanda.Add(comandaDestino);
                            }
                        }

                        // Only lines without an ID are added. A matched existing line already
                        // belongs to the destination collection.
                        if (pedidoItemDestino.ID == 0)
                        {
                            pedidoDestino.PedidoItem.Add(pedidoItemDestino);
                        }

                        // Each moved item adds its product name with the moved quantity, loading
                        // the product when the navigation is empty.
                        if (configuracoes.CriarAuditoriaPDV)
                        {
                            var item_ = pedidoItemOrigem.Item;
                            if (item_ == null)
                            {
                                item_ = context.Item.Where(f => f.ID == pedidoItemOrigem.ItemID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                            }
                            descricaoAditoria.Append($",{repAuditoria.CriarCampoJson(item_.Nome, "", item.QuantidadeExcluir.ToString("N"))}");
                        }

                    }

                    #region Desconto

                    // Per-item discounts follow the moved units. For each marked item that has a
                    // discount row on the origin, at most that row's quantity is copied to a new
                    // destination row and taken off the origin row.
                    if (pedidoOrigem.Desconto > 0)
                    {
                        var pedidoItemDescontoOrigem = new List<PedidoItemDesconto>();

                        var pedidoItemDescontoDestino = new List<PedidoItemDesconto>();

                        foreach (var item in itens.Where(w => w.Marcado))
                        {
                            var pedidoItem = context.PedidoItem.Where(p => p.ID == item.PedidoItemId).FirstOrDefault();

                            if (pedidoItem != null)
                            {
                                var pedidoDesconto = context.PedidoItemDesconto
                                    .Where(p => p.PedidoID == pedidoOrigem.ID && p.ItemID == pedidoItem.ItemID)
                                    .FirstOrDefault();

                                if (pedidoDesconto != null)
                                {

                                    // Example: an origin row of 2 units at 1.50 with 3 units
                                    // moving gives a destination row of 2 units and 3.00, and the
                                    // origin row drops to 0 units and 0.00.
                                    var pedidoItemDesconto = new PedidoItemDesconto
                                    {
                                        PedidoID = pedidoDestino.ID,
                                        GUID = Guid.NewGuid(),
                                        Inclusao = DateTime.Now,
                                        Edicao = DateTime.Now,
                                        Qde = item.QuantidadeExcluir > pedidoDesconto.Qde ? pedidoDesconto.Qde : item.QuantidadeExcluir,
                                        Valor = pedidoDesconto.Valor,
                                        ItemID = pedidoItem.ItemID,
                                        ValorTotal = item.QuantidadeExcluir > pedidoDesconto.Qde ? pedidoDesconto.Qde * pedidoDesconto.Valor : item.QuantidadeExcluir * pedidoDesconto.Valor
                                    };

                                    pedidoItemDescontoDestino.Add(pedidoItemDesconto);

                                    pedidoDesconto.Qde = pedidoDesconto.Qde - item.QuantidadeExcluir > 0 ? pedidoDesconto.Qde - item.QuantidadeExcluir : 0;

                                    pedidoDesconto.ValorTotal = pedidoDesconto.Qde * pedidoDesconto.Valor;

                                    pedidoItemDescontoOrigem.Add(pedidoDesconto);
                                }
                            }

                        }

                        // The moved discount leaves the origin's Desconto and is added to the
                        // destination's. In the example above, both change by 3.00.
                        pedidoOrigem.Desconto = pedidoOrigem.Desconto - pedidoItemDescontoDestino.Sum(p => p.Qde * p.Valor);

                        pedidoDestino.Desconto = pedidoDestino.Desconto + pedidoItemDescontoDestino.Where(p => p.PedidoID == pedidoDestino.ID).Sum(p => p.Qde * p.Valor);

                        if (pedidoItemDescontoDestino.Any())
                        {
                            context.PedidoItemDesconto.AddRange(pedidoItemDescontoDestino);
                        }
                    }


                    #endregion


                    // Origin SubTotal sums every line. Lines closed by a transfer or by Excluir
                    // carry ValorTotal 0. Percentages are rescaled by the same rule as
                    // AdicionarItem.
                    pedidoOrigem.SubTotal = pedidoOrigem.PedidoItem.Sum(s => s.ValorTotal);

                    if (pedidoOrigem.AcrescimoPercentual != null && pedidoOrigem.Acrescimo > 0)
                    {
                        if (pedidoOrigem.AcrescimoPercentual.Value > 0)
                        {
                            pedidoOrigem.Acrescimo = Math.Round((pedidoOrigem.SubTotal * (pedidoOrigem.AcrescimoPercentual.Value)) / 100, 2);
                        }
                    }

                    if (pedidoOrigem.DescontoPercentual != null && pedidoOrigem.Desconto > 0)
                    {
                        if (pedidoOrigem.DescontoPercentual.Value > 0)
                        {
                            pedidoOrigem.Desconto = Math.Round((pedidoOrigem.SubTotal * (pedidoOrigem.DescontoPercentual.Value)) / 100, 2);
                        }
                    }

                    pedidoOrigem.Total = (pedidoOrigem.SubTotal + pedidoOrigem.Acrescimo) - pedidoOrigem.Desconto;

                    // The destination counts only Status 0 lines, and then applies the same
                    // rescaling rule.
                    pedidoDestino.SubTotal = pedidoDestino.PedidoItem.Where(w => w.Status == 0).Sum(s => s.ValorTotal);

                    if (pedidoDestino.AcrescimoPercentual != null && pedidoDestino.Acrescimo > 0)
                    {
                        if (pedidoDestino.AcrescimoPercentual.Value > 0)
                        {
                            pedidoDestino.Acrescimo = Math.Round((pedidoDestino.SubTotal * (pedidoDestino.AcrescimoPercentual.Value)) / 100, 2);
                        }
                    }

                    if (pedidoDestino.DescontoPercentual != null && pedidoDestino.Desconto > 0)
                    {
                        if (pedidoDestino.DescontoPercentual.Value > 0)
                        {
                            pedidoDestino.Desconto = Math.Round((pedidoDestino.SubTotal * (pedidoDestino.DescontoPercentual.Value)) / 100, 2);
                        }
                    }

                    pedidoDestino.Total = (pedidoDestino.SubTotal + pedidoDestino.Acrescimo) - pedidoDestino.Desconto;

                    var repComissao = new Repository.dbo.PessoaComissaoRepository(context);

                    short sequenciaItem = 1;

                    // Destination lines are renumbered from 1 in Inclusao order, and each first
                    // comanda's commission is recalculated. The modality follows the configured
                    // destination type, and the origin's type otherwise.
                    foreach (var item in pedidoDestino.PedidoItem.Where(w => w.Status == 0).OrderBy(o => o.Inclusao))
                    {
                        item.Sequencial = sequenciaItem;
                        sequenciaItem++;

                        var comanda = item.Comanda.FirstOrDefault();
                        if (comanda != null)
                        {
                            if (usuario.Estabelecimento.CobraTaxaServico != null)
                            {
                                if ((bool)usuario.Estabelecimento.CobraTaxaServico)
                                {
                                    var modalidade = pedidoOrigem.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda ? (byte)Enumerador.Movimentacao.VendaModalidade.Comanda : (byte)Enumerador.Movimentacao.VendaModalidade.Mesa;
                                    if (configuracoes.AtendimentoDestino)
                                    {
                                        modalidade = configuracoes.AtendimentoDestinoTipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda ? (byte)Enumerador.Movimentacao.VendaModalidade.Comanda : (byte)Enumerador.Movimentacao.VendaModalidade.Mesa;
                                    }

                                    var movimentoItem = CriarObjetoMovimentoPeloItemComanda(item, usuario, modalidade, item.Item);
                                    if (movimentoItem.Success)
                                    {
                                        movimentoItem.Result.VendedorID = comanda.VendedorID;
                                        var listaComissao = repComissao.CalculaComissao(movimentoItem.Result, comanda.Vendedor, false);
                                        if (listaComissao.Any())
                                        {
                                            var com = listaComissao.FirstOrDefault();
                                            comanda.Comissionado = true;
                                            comanda.ComissaoPercentual = com.Percentual;
                                            comanda.ComissaoValor = com.Valor;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    sequenciaItem = 1;
                    // The origin's remaining lines are renumbered and re-commissioned the same
                    // way, always with the origin's modality.
                    foreach (var item in pedidoOrigem.PedidoItem.Where(w => w.Status == 0).OrderBy(o => o.Inclusao))
                    {
                        item.Sequencial = sequenciaItem;
                        sequenciaItem++;

                        var comanda = item.Comanda.FirstOrDefault();
                        if (comanda != null)
                        {
                            if (usuario.Estabelecimento.CobraTaxaServico != null)
                            {
                                if ((bool)usuario.Estabelecimento.CobraTaxaServico)
                                {
                                    var modalidade = pedidoOrigem.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda ? (byte)Enumerador.Movimentacao.VendaModalidade.Comanda : (byte)Enumerador.Movimentacao.VendaModalidade.Mesa;

                                    var movimentoItem = CriarObjetoMovimentoPeloItemComanda(item, usuario, modalidade, item.Item);
                                    if (movimentoItem.Success)
                                    {
                                        var listaComissao = repComissao.CalculaComissao(movimentoItem.Result, comanda.Vendedor, false);
                                        if (listaComissao.Any())
                                        {
                                            movimentoItem.Result.VendedorID = comanda.VendedorID;
                                            var com = listaComissao.FirstOrDefault();
                                            comanda.Comissionado = true;
                                            comanda.ComissaoPercentual = com.Percentual;
                                            comanda.ComissaoValor = com.Valor;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // An origin with no active line left is closed as Cancelada. AtualizarExterno
                    // is raised unless configuracoes.NaoIntegrarComAplicativoTerceiro asks to skip
                    // the third-party integration.
                    var encontrou = pedidoOrigem.PedidoItem.Any(a => a.Status == 0);
                    if (!encontrou)
                    {
                        pedidoOrigem.Fechamento = DateTime.Now;
                        pedidoOrigem.Situacao = (byte)Enumerador.Aeb.PedidoSituacao.Cancelada;
                        pedidoOrigem.CatracaStatus = false;
                        pedidoOrigem.CatracaLivre = true;

                        if (usuario.Estabelecimento.CardapioDigitalTerceiro && !configuracoes.NaoIntegrarComAplicativoTerceiro)
                        {
                            pedidoOrigem.AtualizarExterno = true;
                        }
                    }

                    // A new destination order is added and saved here, before the payment step
                    // below, which looks up and creates Movimento rows by pedidoDestino.ID.
                    if (pedidoDestino.ID == 0)
                    {
                        context.Pedido.Add(pedidoDestino);
                        context.SaveChanges();
                    }

                    // When the origin was emptied and cancelled, every payment row of its
                    // Movimento, paid or not, is repointed to the destination's Movimento. That
                    // Movimento is first built from the destination order with PedidoParaMovimento
                    // when it does not exist yet.
                    if (pedidoOrigem.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Cancelada)
                    {
                        var movimentoDestino = context.Movimento.Where(f => f.PedidoID == pedidoDestino.ID).FirstOrDefault();
                        if (movimentoDestino == null)
                        {
                            var movimento = PedidoParaMovimento(pedidoDestino, usuario, null);
                            context.Movimento.Add(movimento);
                            context.SaveChanges();
                            movimentoDestino = context.Movimento.Where(f => f.PedidoID == pedidoDestino.ID).FirstOrDefault();
                        }

                        var movimentoOrigem = context.Movimento.Where(f => f.PedidoID == pedidoOrigem.ID).FirstOrDefault();
                        if (movimentoOrigem != null)
                        {
                            foreach (var itemMovimentoPagamento in movimentoOrigem.MovimentoFormaPagamento)
                            {
                                itemMovimentoPagamento.MovimentoID = movimentoDestino.ID;
                            }
                        }
                    }

                    // Closing part of the audit: the acting person when PessoaId is set, the
                    // origin total, and, in the closing field, the destination total.
                    if (configuracoes.CriarAuditoriaPDV)
                    {
                        var statusPedidoTexto = pedidoOrigem.Atendimento.AtendimentoTipo.TipoNome;

                        if (configuracoes.PessoaId > 0)
                        {
                            descricaoAditoria.Append($",{repAuditoria.CriarCampoJson("Usuário Logado", "", usuarioAuditoria.Pessoa.ApelidoOuNome)}");
                        }

                        descricaoAditoria.Append($",{repAuditoria.CriarCampoJson($"Total Pedido Origem", "", pedidoOrigem.Total.ToString("N"))}");

                        descricaoAditoria.Append($",{repAuditoria.CriarCampoJsonInicioOuFim(false, true, $"Total Pedido Destino", "", pedidoDestino.Total.ToString("N"))}");

                        var auditoria = repAuditoria.CriarAuditoriaPDV((byte)Enumerador.Seguranca.AuditoriaTipo.Transferencia, statusPedidoTexto, "Aeb/Pedido", "Aeb/Pedido", pedidoOrigem.ID.ToString(), descricaoAditoria.ToString(), usuarioAuditoria, configuracoes);
                        context.Auditoria.Add(auditoria);
                    }

                    context.SaveChanges(usuario);

                    transaction.Complete();
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
            }
        }

        /// <summary>
        /// Merges several orders into the one referenced by the first entry of itens. Every line of
        /// each other order is moved onto this principal order, quantities are summed into matching
        /// lines, comanda commissions are combined and payments are repointed to the principal's
        /// Movimento. Absorbed orders end in the Agrupar situation with Fechamento set and Senha
        /// cleared. itens must not be empty, since the first entry's PedidoId is read without a
        /// null check.
        /// </summary>
        public void Agrupar(List<ComandaExclusaoViewModel> itens, Usuario usuario, ConfiguracoesParametrosViewModel configuracoes)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    var pedidoPrimeiroObjeto = itens.FirstOrDefault();
                    var pedidoPrimeiro = context.Pedido.Where(f => f.ID == pedidoPrimeiroObjeto.PedidoId && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                    if (pedidoPrimeiro == null)
                    {
                        throw new Exception("Atendimento não encontrado");
                    }

                    // The permission route follows the principal order's type. Any type other than
                    // Comanda and Mesa is refused.
                    if (configuracoes.ValidarPermissao)
                    {
                        var repAutorizacao = new AutorizacaoRepository(context);
                        var temPermissao = false;
                        if (pedidoPrimeiro.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda)
                        {
                            temPermissao = repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Comanda/Agrupar", "");
                        }
                        else if (pedidoPrimeiro.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Mesa)
                        {
                            temPermissao = repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Mesa/Agrupar", "");
                        }
                        if (!temPermissao)
                        {
                            throw new Exception("Usuário sem permissão para agrupar o atendimento");
                        }
                    }

                    if (pedidoPrimeiro.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado)
                    {
                        throw new Exception("Atendimento se encontra bloqueado!");
                    }

                    var repAuditoria = new AuditoriaRepository(context);
                    var descricaoAditoria = new StringBuilder();

                    if (configuracoes.CriarAuditoriaPDV)
                    {
                        var statusPedidoTexto = pedidoPrimeiro.Atendimento.AtendimentoTipo.TipoNome;
                        descricaoAditoria.Append(repAuditoria.CriarCampoJsonInicioOuFim(true, false, statusPedidoTexto, "", $"Principal: {pedidoPrimeiro.Atendimento.Codigo}"));
                    }

                    var usuarioAuditoria = usuario;
                    if (configuracoes.PessoaId != 0)
                    {
                        if (configuracoes.PessoaId != usuario.PessoaID.Value)
                        {
                            usuarioAuditoria = context.Users.Where(f => f.PessoaID == configuracoes.PessoaId).FirstOrDefault();
                        }
                    }

                    // The principal's Movimento is built from the order and saved at once when it
                    // is missing, then read back, so it exists before payment rows are repointed
                    // to it.
                    var movimentoPrincipal = context.Movimento.Where(f => f.PedidoID == pedidoPrimeiro.ID).FirstOrDefault();
                    if (movimentoPrincipal == null)
                    {
                        var movimento = PedidoParaMovimento(pedidoPrimeiro, usuario, null);
                        context.Movimento.Add(movimento);
                        context.SaveChanges();
                        movimentoPrincipal = context.Movimento.Where(f => f.PedidoID == pedidoPrimeiro.ID).FirstOrDefault();
                    }

                    // Entries that point at the principal order itself are skipped. Every other
                    // entry loads its order within the user's company.
                    foreach (var item in itens)
                    {
                        if (pedidoPrimeiroObjeto.PedidoId != item.PedidoId)
                        {
                            var pedido = context.Pedido.Where(f => f.ID == item.PedidoId && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                            if (pedido == null)
                            {
                                throw new Exception("Atendimento não encontrado");
                            }

                            // Payments are repointed before the Bloqueado check below. A blocked
                            // order still undoes them, because the transaction is never completed.
                            if (movimentoPrincipal != null)
                            {
                                var movimento = context.Movimento.Where(f => f.PedidoID == pedido.ID).FirstOrDefault();
                                if (movimento != null)
                                {
                                    foreach (var itemMovimentoPagamento in movimento.MovimentoFormaPagamento)
                                    {
                                        itemMovimentoPagamento.MovimentoID = movimentoPrincipal.ID;
                                    }
                                }
                            }

                            if (pedido.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado)
                            {
                                throw new Exception("Atendimento se encontra bloqueado!");
                            }

                            if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                            {
                                pedido.AtualizarExterno = true;
                            }

                            // Every line of the absorbed order moves, whatever its Status. The
                            // transfer record stores the entry's QuantidadeExcluir, not the line's
                            // quantity.
                            foreach (var pedidoItem in pedido.PedidoItem)
                            {
                                var pedidoItemTransferencia = new PedidoItemTransferencia();
                                pedidoItemTransferencia.PedidoItemID = pedidoItem.ID;
                                pedidoItemTransferencia.Qde = item.QuantidadeExcluir;
                                pedidoItemTransferencia.Tipo = (byte)Enumerador.Aeb.PedidoItemTransferenciaTipo.Destino;
                                pedidoItemTransferencia.PedidoOrigemDestinoID = pedidoPrimeiro.ID;
                                pedidoItemTransferencia.UsuarioID = usuarioAuditoria.Id;

                                var item_ = context.Item.Where(f => f.ID == pedidoItem.ItemID).FirstOrDefault();
                                if (item_ == null)
                                {
                                    throw new Exception("Item não encontrado");
                                }
                                // Products sold in fractional quantity always get a new line on
                                // the principal. Other products merge into a line with the same
                                // product and unit value.
                                var pedidoItemPrimeiro = item_.QuantidadeFracionada ? null : pedidoPrimeiro.PedidoItem.Where(f => f.ItemID == pedidoItem.ItemID && f.Valor == pedidoItem.Valor).FirstOrDefault();
                                if (pedidoItemPrimeiro == null)
                                {
                                    pedidoItemPrimeiro = new PedidoItem();
                                    pedidoItemPrimeiro.ItemID = pedidoItem.ItemID;
                                    pedidoItemPrimeiro.Valor = pedidoItem.Valor;
                                    pedidoItemPrimeiro.MedidaID = pedidoItem.MedidaID;
                                    pedidoItemPrimeiro.MedidaSigla = pedidoItem.MedidaSigla;
                                    pedidoItemPrimeiro.Sequencial = Convert.ToInt16(pedidoPrimeiro.PedidoItem.Count + 1);
                                }

                                if (configuracoes.CriarAuditoriaPDV)
                                {
                                    descricaoAditoria.Append($",{repAuditoria.CriarCampoJson($"{item_.Nome} (Origem: {pedido.Atendimento.Codigo})", "", pedidoItem.Qde.ToString("N"))}");
                                }

                                // A matching line that an earlier transfer emptied (Qde 0 with
                                // Status 2) is reopened before the quantity is added.
                                if (pedidoItemPrimeiro.Qde == 0 && pedidoItemPrimeiro.Status == 2)
                                {
                                    pedidoItemPrimeiro.Status = 0;
                                }
                                // Example: a principal line of 2 at 6.00 absorbing 3 becomes 5 and
                                // 30.00, while the source line drops to 0, Status 2 and ValorTotal
                                // 0.
                                pedidoItemPrimeiro.Qde = pedidoItemPrimeiro.Qde + pedidoItem.Qde;
                                pedidoItemPrimeiro.ValorTotal = pedidoItemPrimeiro.Valor * pedidoItemPrimeiro.Qde;

                                pedidoItem.Qde = 0;
                                pedidoItem.Status = 2;
                                pedidoItem.ValorTotal = 0;
                                pedidoItem.PedidoItemTransferencia.Add(pedidoItemTransferencia);

                                // Comanda merge as in Transferir. The principal line's first
                                // comanda, or a new one copied from the source comanda,
                                // accumulates the source ComissaoValor. Comissionado on a new
                                // comanda follows the absorbed order's commission total.
                                var comandaOrigem = pedidoItem.Comanda.FirstOrDefault();
                                if (comandaOrigem != null)
                                {
                                    var comandaPrimeira = pedidoItemPrimeiro.Comanda.FirstOrDefault();
                                    if (comandaPrimeira == null)
                                    {
                                        comandaPrimeira = new Comanda();
                                        comandaPrimeira.PedidoItemID = pedidoItemPrimeiro.ID;
                                        comandaPrimeira.PedidoID = pedidoPrimeiro.ID;
                                        comandaPrimeira.VendedorID = comandaOrigem.VendedorID;
                                        comandaPrimeira.UsuarioID = comandaOrigem.UsuarioID;
                                        if (comandaOrigem.ComissaoID != null)
                                        {
                                            comandaPrimeira.ComissaoID = comandaOrigem.ComissaoID.Value;
                                        }
                                        comandaPrimeira.ComissaoPercentual = comandaOrigem.ComissaoPercentual;
                                        comandaPrimeira.Comissionado = pedido.GetComissaoTotal() > 0;
                                    }
                                    comandaPrimeira.ComissaoValor = comandaPrimeira.ComissaoValor + comandaOrigem.ComissaoValor;
                                    if (comandaPrimeira.ID == 0)
                                    {
                                        pedidoItemPrimeiro.Comanda.Add(comandaPrimeira);
                                    }
                                }

                                if (pedidoItemPrimeiro.ID == 0)
                                {
                                    pedidoPrimeiro.PedidoItem.Add(pedidoItemPrimeiro);
                                }
                            }

                            // The absorbed order is closed with the Agrupar situation, and its
                            // atendimento Senha is cleared.
                            pedido.Situacao = (byte)Enumerador.Aeb.PedidoSituacao.Agrupar;
                            pedido.Fechamento = DateTime.Now;
                            pedido.CatracaStatus = false;
                            pedido.CatracaLivre = true;
                            pedido.Atendimento.Senha = "";
                        }
                    }

                    // Principal SubTotal sums every line, because lines emptied here carry
                    // ValorTotal 0. Percentages are rescaled by the same rule as AdicionarItem.
                    pedidoPrimeiro.SubTotal = pedidoPrimeiro.PedidoItem.Sum(s => s.ValorTotal);

                    if (pedidoPrimeiro.AcrescimoPercentual != null && pedidoPrimeiro.Acrescimo > 0)
                    {
                        if (pedidoPrimeiro.AcrescimoPercentual.Value > 0)
                        {
                            pedidoPrimeiro.Acrescimo = Math.Round((pedidoPrimeiro.SubTotal * (pedidoPrimeiro.AcrescimoPercentual.Value)) / 100, 2);
                        }
                    }

                    if (pedidoPrimeiro.DescontoPercentual != null && pedidoPrimeiro.Desconto > 0)
                    {
                        if (pedidoPrimeiro.DescontoPercentual.Value > 0)
                        {
                            pedidoPrimeiro.Desconto = Math.Round((pedidoPrimeiro.SubTotal * (pedidoPrimeiro.DescontoPercentual.Value)) / 100, 2);
                        }
                    }

                    pedidoPrimeiro.Total = (pedidoPrimeiro.SubTotal + pedidoPrimeiro.Acrescimo) - pedidoPrimeiro.Desconto;

                    if (configuracoes.CriarAuditoriaPDV)
                    {
                        var statusPedidoTexto = pedidoPrimeiro.Atendimento.AtendimentoTipo.TipoNome;
                        if (configuracoes.PessoaId > 0)
                        {
                            descricaoAditoria.Append($",{repAuditoria.CriarCampoJson("Usuário Logado", "", usuarioAuditoria.Pessoa.ApelidoOuNome)}");
                        }
                        descricaoAditoria.Append($",{repAuditoria.CriarCampoJsonInicioOuFim(false, true, $"Total Pedido Principal", "", pedidoPrimeiro.Total.ToString("N"))}");
                        var auditoria = repAuditoria.CriarAuditoriaPDV((byte)Enumerador.Seguranca.AuditoriaTipo.Agrupar, statusPedidoTexto, "Aeb/Pedido", "Aeb/Pedido", pedidoPrimeiro.ID.ToString(), descricaoAditoria.ToString(), usuarioAuditoria, configuracoes);
                        context.Auditoria.Add(auditoria);
                    }

                    // One SaveChanges with the user writes both orders' lines, the transfer
                    // records, the moved payments and the audit.
                    context.SaveChanges(usuario);

                    transaction.Complete();
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
            }
        }

        /// <summary>
        /// Deferred, untracked query of an order's exclusion records, limited to the user's
        /// company. It runs when enumerated, so the repository's context must still be alive then.
        /// </summary>
        public IEnumerable<PedidoItemExclusao> GetItensExcluidos(long pedidoId, Usuario usuario)
        {
            return context.PedidoItemExclusao.AsNoTracking().Where(w => w.PedidoItem.Pedido.ID == pedidoId && w.PedidoItem.Pedido.EmpresaID == usuario.EmpresaID);
        }

        /// <summary>
        /// Deferred, untracked query of an order's transfer records, origin and destination sides
        /// alike, limited to the user's company.
        /// </summary>
        public IEnumerable<PedidoItemTransferencia> GetItensTransferidos(long pedidoId, Usuario usuario)
        {
            return context.PedidoItemTransferencia.AsNoTracking().Where(w => w.PedidoItem.Pedido.ID == pedidoId && w.PedidoItem.Pedido.EmpresaID == usuario.EmpresaID);
        }

        /// <summary>
        /// Items whose ID is in ids and whose order belongs to the user's company. The list is
        /// turned into an IN condition when the query runs.
        /// </summary>
        public IEnumerable<PedidoItem> GetItensPorIds(List<long> ids, Usuario usuario)
        {
            return context.PedidoItem.AsNoTracking().Where(w => ids.Contains(w.ID) && w.Pedido.EmpresaID == usuario.EmpresaID);
        }


        /// <summary>
        /// Same as GetItensPorIds, matching on item GUIDs.
        /// </summary>
        public IEnumerable<PedidoItem> GetItensPorGuids(List<Guid> ids, Usuario usuario)
        {
            return context.PedidoItem.AsNoTracking().Where(w => ids.Contains(w.GUID) && w.Pedido.EmpresaID == usuario.EmpresaID);
        }

        /// <summary>
        /// The qtde most recently inserted items of an order, by descending ID. qtde 0 yields no
        /// items.
        /// </summary>
        public IEnumerable<PedidoItem> GetItensPorUltimos(long id, int qtde, Usuario usuario)
        {
            return context.PedidoItem.AsNoTracking().Where(w => w.PedidoID == id && w.Pedido.EmpresaID == usuario.EmpresaID).OrderByDescending(o => o.ID).Take(qtde);
        }

        /// <summary>
        /// Copies the head counts from model onto the stored order, and sets the Comissionado flag
        /// of every comanda on every line to comissao, whatever the line's Status. A positive
        /// atendenteId also becomes the seller of all those comandas. No commission value is
        /// recalculated.
        /// </summary>
        public Infra.Resource.GenericSimpleResult AtualizaComissaoPedido(bool comissao, long atendenteId, Pedido model, Usuario usuario)
        {
            var result = new Infra.Resource.GenericSimpleResult();

            try
            {
                var pedido = context.Pedido.Where(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                if (pedido == null)
                {
                    result.Message = "Pedido não encontrado";
                    return result;
                }

                pedido.QdeCriancas = model.QdeCriancas;
                pedido.QdeHomens = model.QdeHomens;
                pedido.QdeMulheres = model.QdeMulheres;
                pedido.QdePessoas = model.QdePessoas;

                // Changes apply to closed lines as well, since no Status filter is used.
                foreach (var item in pedido.PedidoItem)
                {
                    foreach (var comanda in item.Comanda)
                    {
                        comanda.Comissionado = comissao;

                        if (atendenteId > 0)
                        {
                            comanda.VendedorID = atendenteId;
                        }
                    }
                }

                context.SaveChanges();

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }



            return result;
        }

        /// <summary>
        /// Updates the men, women and children counts of an order in the user's company. QdePessoas
        /// is left as stored.
        /// </summary>
        public Infra.Resource.GenericSimpleResult AtualizaPessoasPedido(long pedidoId, int QdeHomens, int QdeMulheres, int QdeCriancas, Usuario usuario)
        {
            var result = new Infra.Resource.GenericSimpleResult();

            try
            {
                var pedido = context.Pedido.Where(f => f.ID == pedidoId && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                if (pedido == null)
                {
                    result.Message = "Pedido não encontrado";
                    return result;
                }

                pedido.QdeHomens = QdeHomens;
                pedido.QdeMulheres = QdeMulheres;
                pedido.QdeCriancas = QdeCriancas;

                context.SaveChanges();

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }



            return result;
        }

        /// <summary>
        /// Blocks or unblocks an order, records a PedidoHistorico entry of the matching type, and
        /// writes a PDV audit, all in one SaveChangesBasic without a transaction scope. Blocking
        /// applies to an order in any situation. Unblocking is allowed only from Bloqueado and
        /// returns the order to Aberta.
        /// </summary>
        public Infra.Resource.GenericSimpleResult BloquearDesbloquear(long pedidoId, long pessoaId, Usuario usuario, ConfiguracoesParametrosViewModel configuracoes, bool bloqueio = true)
        {
            var result = new Infra.Resource.GenericSimpleResult();

            try
            {
                // The context is reloaded before the order is read and changed.
                context.ReloadContext();
                var pedido = context.Pedido.Where(f => f.ID == pedidoId && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                if (pedido == null)
                {
                    result.Message = "Atendimento não encontrado";
                    return result;
                }

                var pedidoHistorico = new PedidoHistorico();
                pedidoHistorico.GUID = Guid.NewGuid();
                pedidoHistorico.Inclusao = DateTime.Now;
                pedidoHistorico.Edicao = DateTime.Now;
                // The history entry is attributed to pessoaId, or to the caller's person when
                // pessoaId is 0. In that case usuario.PessoaID must have a value.
                pedidoHistorico.PessoaID = pessoaId == 0 ? usuario.PessoaID.Value : pessoaId;

                if (bloqueio)
                {
                    pedido.Situacao = (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado;
                    pedidoHistorico.Tipo = (byte)Enumerador.Aeb.PedidoHistoricoTipo.Bloqueio;
                }
                else
                {
                    if (pedido.Situacao != (byte)Enumerador.Aeb.PedidoSituacao.Bloqueado)
                    {
                        result.Message = "Atendimento não se encontra bloqueado";
                        return result;
                    }

                    pedido.Situacao = (byte)Enumerador.Aeb.PedidoSituacao.Aberta;
                    pedidoHistorico.Tipo = (byte)Enumerador.Aeb.PedidoHistoricoTipo.Desbloqueio;
                }

                pedido.PedidoHistorico.Add(pedidoHistorico);

                // Set on every block and unblock, with no CardapioDigitalTerceiro check.
                pedido.AtualizarExterno = true;

                var statusPedidoTexto = pedido.Atendimento.AtendimentoTipo.TipoNome;
                // Audit JSON: a header with type name and atendimento code, then a Total field
                // followed by a comma, then the closing field. There is no leading comma on the
                // closing field because the Total field already ends with one.
                var descricaoAditoria = new StringBuilder();
                var repAuditoria = new AuditoriaRepository(context);
                descricaoAditoria.Append(repAuditoria.CriarCampoJsonInicioOuFim(true, false, statusPedidoTexto, "", pedido.Atendimento.Codigo));


                descricaoAditoria.Append($",{repAuditoria.CriarCampoJson($"Total", "", pedido.Total.ToString("N"))},");

                descricaoAditoria.Append($"{repAuditoria.CriarCampoJsonInicioOuFim(false, true, $"Desbloqueio", "", bloqueio ? "Sim" : "Não")}");

                var auditoria = repAuditoria.CriarAuditoriaPDV((byte)Enumerador.Seguranca.AuditoriaTipo.BloqueioDesbloqueio, statusPedidoTexto, "Aeb/Pedido", "Aeb/Pedido", pedido.ID.ToString(), descricaoAditoria.ToString(), usuario, configuracoes);
                context.Auditoria.Add(auditoria);

                context.SaveChangesBasic();

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }



            return result;
        }

        /// <summary>
        /// Changes the note of one item, identified by its Sequencial and product within an order
        /// of the user's company. When the order itself is missing, reading .PedidoItem on null
        /// throws NullReferenceException. Like the item-not-found case, it reaches the caller as a
        /// plain Exception with a flattened message.
        /// </summary>
        public void AlterarObservacaoItem(long pedidoId, long itemId, short sequencia, string observacao, Usuario usuario)
        {
            try
            {
                var item = context.Pedido.Where(f => f.ID == pedidoId && f.EmpresaID == usuario.EmpresaID).FirstOrDefault().PedidoItem.Where(f => f.Sequencial == sequencia && f.ItemID == itemId).FirstOrDefault();
                if (item == null)
                {
                    throw new Exception("Item não encontrado!");
                }

                item.Observacao = observacao;

                context.Save();

            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
            }
        }


        /// <summary>
        /// Builds a Movimento that is not saved, with modality, emission time, establishment and a
        /// single MovimentoItem carrying the order item's ValorTotal and product. Commission code
        /// in this class passes it to CalculaComissao.
        /// </summary>
        public Infra.Resource.GenericResult<Movimento> CriarObjetoMovimentoPeloItemComanda(PedidoItem pedidoItem, Usuario usuario, byte modalidade, Item produto = null)
        {
            var result = new Infra.Resource.GenericResult<Movimento>();
            try
            {
                result.Result = new Movimento();
                result.Result.Modalidade = modalidade;
                result.Result.Emissao = DateTime.Now;
                result.Result.EstabelecimentoID = usuario.EstabelecimentoID;

                var movimentoItem = new MovimentoItem();

                movimentoItem.ValorTotal = pedidoItem.ValorTotal;

                // Product precedence: the produto argument, then the item's loaded Item
                // navigation, then a database lookup by ItemID.
                if (produto != null)
                {
                    movimentoItem.Item = produto;
                }
                else if (pedidoItem.Item == null)
                {
                    var item = context.Item.Where(f => f.ID == pedidoItem.ItemID).FirstOrDefault();
                    // A missing product only sets Message. The movement is still returned with a
                    // null Item, and Success is set to true below.
                    if (item == null)
                    {
                        result.Message = "Item não encontrado";
                    }
                    movimentoItem.Item = item;
                }
                else
                {
                    movimentoItem.Item = pedidoItem.Item;
                }

                result.Result.MovimentoItem.Add(movimentoItem);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            return result;
        }


        /// <summary>
        /// Collects the commission of an order's active lines into one MovimentoComissao per
        /// seller, then lets GetComissaoRatear split each seller's amount into extra shares that
        /// are appended to the list. Change auto-detection is switched off for the run and restored
        /// in finally.
        /// </summary>
        public Infra.Resource.GenericResult<List<MovimentoComissao>> GeraComissaoAPartirDoPedido(long pedidoId, Usuario usuario)
        {
            var result = new Infra.Resource.GenericResult<List<MovimentoComissao>>();
            result.Result = new List<MovimentoComissao>();
            // descomprometer o dbcontext autodetect para reduzir rastreamento
            context.Configuration.AutoDetectChangesEnabled = false;
            try
            {
                var pedido = context.Pedido.AsNoTracking().Where(f => f.ID == pedidoId && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                if (pedido == null)
                {
                    result.Message = "Pedido não encontrado";
                    return result;
                }

                // Comissão
                context.Entry(pedido).State = EntityState.Unchanged;
                var repPessoaComissao = new Repository.dbo.PessoaComissaoRepository(context);
                // Only Status 0 lines count, and within them only commissioned comandas with a
                // positive ComissaoValor. The order is attached as Unchanged before this walk.
                foreach (var item in pedido.PedidoItem.Where(w => w.Status == 0))
                {
                    foreach (var comanda in item.Comanda.Where(w => w.Comissionado).Where(w => w.ComissaoValor > 0))
                    {
                        // Entries are matched by seller, so several comandas of one seller add
                        // into a single entry.
                        var movimentoComissao = result.Result.FirstOrDefault(f => f.PessoaID.HasValue && f.PessoaID.Value == comanda.VendedorID);
                        bool novaComissao = false;
                        if (movimentoComissao == null)
                        {
                            novaComissao = true;
                            movimentoComissao = new MovimentoComissao();
                            movimentoComissao.GUID = Guid.NewGuid();
                            movimentoComissao.Inclusao = DateTime.Now;
                            movimentoComissao.Edicao = DateTime.Now;
                            // Data keeps the Inclusao of the seller's first counted comanda, while
                            // Percentual ends as the value of the last one added.
                            movimentoComissao.Data = comanda.Inclusao;
                        }

                        movimentoComissao.Pessoa = comanda.Vendedor;
                        movimentoComissao.PessoaID = comanda.VendedorID;
                        movimentoComissao.PessoaNome = comanda.Vendedor.Nome;
                        movimentoComissao.Valor = movimentoComissao.Valor + comanda.ComissaoValor;
                        movimentoComissao.Percentual = comanda.ComissaoPercentual;

                        if (novaComissao)
                        {
                            result.Result.Add(movimentoComissao);
                        }
                    }
                }

                // Walks backwards over the per-seller entries only. The start index is taken once,
                // and shares appended by AddRange land after it, so they are never split again.
                for (int i = result.Result.Count - 1; i >= 0; i--)
                {
                    var movimentoComissao = result.Result.ElementAt(i);

                    var retAux = repPessoaComissao.GetComissaoRatear(movimentoComissao.Pessoa, pedido.Inclusao, movimentoComissao.Valor, movimentoComissao.Percentual);
                    if (retAux.Success)
                    {
                        if (retAux.Result.Any())
                        {
                            // Share totals, each rounded to five decimals, are subtracted from the
                            // seller's entry. Example: 10.00 at 10 with shares of 4.00 and 4
                            // leaves 6.00 at 6.
                            movimentoComissao.Valor = movimentoComissao.Valor - decimal.Round(retAux.Result.Sum(s => s.Valor), 5);
                            movimentoComissao.Percentual = movimentoComissao.Percentual - decimal.Round(retAux.Result.Sum(s => s.Percentual), 5);
                            result.Result.AddRange(retAux.Result);
                        }
                    }
                    else
                    {
                        // A failed split returns at once with its message. Entries already split
                        // keep their reduced values in the list.
                        result.Message = retAux.Message;
                        return result;
                    }
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the shared context never
                // stays with auto-detection off.
                context.Configuration.AutoDetectChangesEnabled = true;
            }
            return result;
        }

        /// <summary>
        /// Returns the Aberta order of an atendimento, untracked, after confirming that the
        /// atendimento belongs to the given company and establishment. Null is returned when the
        /// atendimento or the open order is missing. Blocked orders are not returned.
        /// </summary>
        public Pedido ObterPedidoPorAtendimento(long atendimentoId, int empresaId, long estabelecimentoId)
        {
            var repAtendimento = new AtendimentoAebRepository(context);
            var atend = context.AtendimentoAeb.AsNoTracking().Where(f => f.ID == atendimentoId && f.EmpresaID == empresaId && f.EstabelecimentoID == estabelecimentoId).FirstOrDefault();
            if (atend == null)
            {
                return null;
            }

            return context.Pedido.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Aberta && x.AtendimentoID == atendimentoId).FirstOrDefault();

        }

        /// <summary>
        /// Prepares an order received as JSON for saving. It resolves the establishment,
        /// atendimento, product, measure, commission and seller GUID strings into local IDs within
        /// the user's company, and fills missing dates. It stops at the first unresolved reference
        /// with a message naming it. Exclusions found on items are written to the audit during
        /// validation. pedido and usuario are both changed in place.
        /// </summary>
        public Infra.Resource.GenericSimpleResult ValidacaoJsonParaDocumento(ref Pedido pedido, Usuario usuario)
        {
            var result = new Infra.Resource.GenericSimpleResult();
            try
            {
                var repAuditoria = new Repository.Seguranca.AuditoriaRepository(context);
                // Zero company and DateTime.MinValue dates mean "not sent", and get the user's
                // company and the current time.
                if (pedido.EmpresaID == 0)
                {
                    pedido.EmpresaID = usuario.EmpresaID;
                }

                if (pedido.Inclusao == DateTime.MinValue)
                {
                    pedido.Inclusao = DateTime.Now;
                }

                if (pedido.Edicao == DateTime.MinValue)
                {
                    pedido.Edicao = DateTime.Now;
                }

                // Text dates are parsed with Convert.ToDateTime, which follows the current
                // culture. An unparsable value throws and ends up in Message.
                if (!string.IsNullOrEmpty(pedido.AberturaData))
                {
                    pedido.Abertura = Convert.ToDateTime(pedido.AberturaData);
                }

                if (!string.IsNullOrEmpty(pedido.FechamentoData))
                {
                    pedido.Fechamento = Convert.ToDateTime(pedido.FechamentoData);
                }

                #region Estabelecimento

                // The establishment GUID must belong to the user's company. It also overwrites
                // usuario.EstabelecimentoID, so the caller's user object points at that
                // establishment afterwards.
                if (!string.IsNullOrEmpty(pedido.EstabelecimentoGUID))
                {
                    var estabelecimentoGUID = Guid.Parse(pedido.EstabelecimentoGUID);
                    var estabelecimento = context.Estabelecimento.Select(s => new { s.GUID, s.ID, s.EmpresaID }).Where(f => f.GUID == estabelecimentoGUID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                    if (estabelecimento == null)
                    {
                        result.Message = $"Estabelecimento não encontrado - API - {estabelecimentoGUID.ToString()}";
                        return result;
                    }
                    else
                    {
                        usuario.EstabelecimentoID = estabelecimento.ID;
                        pedido.EstabelecimentoID = estabelecimento.ID;
                    }
                }

                #endregion


                var atendimentoCodigo = "";

                #region Atendimento

                // The atendimento code found here is later used as the header value in the
                // exclusion audits.
                if (!string.IsNullOrEmpty(pedido.AtendimentoGuid))
                {
                    var atendimentoGuid = Guid.Parse(pedido.AtendimentoGuid);
                    var atendimento = context.AtendimentoAeb.Select(s => new { s.GUID, s.ID, s.Codigo, s.EmpresaID }).Where(x => x.GUID == atendimentoGuid && x.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                    if (atendimento == null)
                    {
                        result.Message = $"Atendimento não encontrado - API - {atendimentoGuid.ToString()}";
                        return result;
                    }
                    else
                    {
                        pedido.AtendimentoID = atendimento.ID;
                        atendimentoCodigo = atendimento.Codigo;
                    }
                }

                #endregion


                #region Pedido Item


                // Every item must carry ItemGuid. A missing one fails with the item's Sequencial
                // in the message.
                foreach (var item in pedido.PedidoItem)
                {
                    // An item's InclusaoAPI sets both Inclusao and Edicao; without it both take
                    // the current time.
                    if (!string.IsNullOrEmpty(item.InclusaoAPI))
                    {
                        item.Inclusao = Convert.ToDateTime(item.InclusaoAPI);
                        item.Edicao = item.Inclusao;
                    }
                    else
                    {
                        item.Inclusao = DateTime.Now;
                        item.Edicao = DateTime.Now;
                    }

                    if (!string.IsNullOrEmpty(item.ItemGuid))
                    {
                        var ItemGUID = Guid.Parse(item.ItemGuid);
                        var itemQuery = context.Item.Include(i => i.ItemMedida).Where(x => x.GUID == ItemGUID && x.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                        if (itemQuery == null)
                        {
                            result.Message = $"Item não encontrado - API :{item.ItemGuid}";
                            return result;
                        }
                        else
                        {
                            item.ItemID = itemQuery.ID;

                            // The measure comes from MedidaGuid when one is sent, otherwise from
                            // the product's principal measure, then from its first measure. When
                            // the product has no measures, MedidaID keeps whatever came in the
                            // JSON.
                            if (string.IsNullOrEmpty(item.MedidaGuid))
                            {
                                //medida principal
                                var medida = itemQuery.ItemMedida.FirstOrDefault(x => x.Principal);

                                if (medida != null)
                                {
                                    item.MedidaID = medida.MedidaID;
                                }
                                else
                                {
                                    //senão primeira
                                    var medida2 = itemQuery.ItemMedida.FirstOrDefault();

                                    if (medida2 != null)
                                    {
                                        item.MedidaID = medida2.MedidaID;
                                    }
                                }
                            }
                            else {
                                //medida que vem
                                var MedidaGUID = Guid.Parse(item.MedidaGuid);

                                var medida = context.Medida.Select(s => new { s.GUID, s.ID, s.EmpresaID }).Where(f => f.GUID == MedidaGUID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                                if (medida == null)
                                {
                                    result.Message = $"Medida não encontrada - API: {item.MedidaGuid}";
                                    return result;
                                }
                                else
                                {
                                    item.MedidaID = medida.ID;
                                }
                            }
                        }

                        #region Comanda


                        // For each comanda: MinValue dates become now, and a commission GUID that
                        // cannot be resolved leaves ComissaoID null without failing. VendedorGuid
                        // is mandatory: Guid.Parse throws for null or malformed text, and the
                        // seller must exist in the company.
                        foreach (var c in item.Comanda)
                        {
                            if (c.Inclusao == DateTime.MinValue)
                            {
                                c.Inclusao = DateTime.Now;
                            }
                            if (c.Edicao == DateTime.MinValue)
                            {
                                c.Edicao = DateTime.Now;
                            }
                            if (!string.IsNullOrEmpty(c.ComissaoGuid))
                            {
                                var ComissaoGuid = Guid.Parse(c.ComissaoGuid);
                                var comissao = context.Comissao.Select(s => new { s.GUID, s.ID, s.EmpresaID }).Where(f => f.GUID == ComissaoGuid && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                                if (comissao != null)
                                {
                                    c.ComissaoID = comissao.ID;
                                }
                                else
                                {
                                    c.ComissaoID = null;
                                }
                            }

                            var VendedorGuid = Guid.Parse(c.VendedorGuid);

                            var Vendedor = context.Pessoa.Select(s => new { s.GUID, s.ID, s.EmpresaID }).Where(f => f.GUID == VendedorGuid && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                            if (Vendedor == null)
                            {
                                result.Message = $"Vendedor não encontrada - API: {c.VendedorGuid}";
                                return result;
                            }
                            else
                            {
                                c.VendedorID = Vendedor.ID;
                                // Sent dates from the API override the defaults set above.
                                if (!string.IsNullOrEmpty(c.InclusaoAPI))
                                {
                                    c.Inclusao = Convert.ToDateTime(c.InclusaoAPI);
                                }
                                if (!string.IsNullOrEmpty(c.DataPedidoAPI))
                                {
                                    c.DataPedido = Convert.ToDateTime(c.DataPedidoAPI);
                                }
                            }

                        }


                        #endregion

                        #region Exclusão do Item


                        // Each exclusion record gets its dates, and an audit row is built and
                        // saved for it at once through repAuditoria.Salvar, before the remaining
                        // items and complements are checked.
                        foreach (var itemExclusao in item.PedidoItemExclusao)
                        {
                            if (!string.IsNullOrEmpty(itemExclusao.InclusaoAPI))
                            {
                                itemExclusao.Inclusao = Convert.ToDateTime(itemExclusao.InclusaoAPI);
                                itemExclusao.Edicao = itemExclusao.Inclusao;
                            }
                            else
                            {
                                if (itemExclusao.Inclusao == DateTime.MinValue)
                                {
                                    itemExclusao.Inclusao = DateTime.Now;
                                }

                                if (itemExclusao.Edicao == DateTime.MinValue)
                                {
                                    itemExclusao.Edicao = DateTime.Now;
                                }
                            }

                            //deixando o usuário em memória.
                            var usuarioExclusao = context.Users.Where(x => x.Id == itemExclusao.UsuarioID).FirstOrDefault();
                            // The user referenced by UsuarioID must exist, since Entry is called
                            // on the result of the lookup.
                            context.Entry(usuarioExclusao).State = EntityState.Detached;
                            usuarioExclusao.EstabelecimentoID = usuario.EstabelecimentoID;
                            //Para não salvar no banco.

                            var descricaoAditoria = new StringBuilder();

                            // Audit JSON: a header with "Comanda" and the atendimento code, then
                            // reason and product fields, then the quantity in the closing field,
                            // joined with commas.
                            var textoTemp = repAuditoria.CriarCampoJsonInicioOuFim(true, false, "Comanda", "", atendimentoCodigo);
                            descricaoAditoria.Append(textoTemp);
                            descricaoAditoria.Append($",");
                            textoTemp = repAuditoria.CriarCampoJson($"Motivo", "", itemExclusao.Motivo);
                            descricaoAditoria.Append(textoTemp);
                            descricaoAditoria.Append($",");
                            textoTemp = repAuditoria.CriarCampoJson($"Produto", "", itemQuery.CodigoNome);
                            descricaoAditoria.Append(textoTemp);
                            descricaoAditoria.Append($",");
                            // Three decimals with group separators of the current culture: a
                            // quantity of 1.5 becomes "1.500" where the dot is the decimal
                            // separator.
                            var qde = $"{itemExclusao.Qde:#,0.000}";
                            textoTemp = repAuditoria.CriarCampoJsonInicioOuFim(false, true, $"Quantidade", "", qde);
                            descricaoAditoria.Append(textoTemp);
                            var telaAction = "Aeb/Pedido";
                            // The audit takes the exclusion's own Inclusao as its time and "0" as
                            // record id, and is attributed to the excluding user.
                            var auditoria = repAuditoria.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Exclusão de Item - Comanda", telaAction, telaAction, "0", descricaoAditoria.ToString(), usuarioExclusao, itemExclusao.Inclusao);
                            repAuditoria.Salvar(auditoria, usuarioExclusao);
                        }

                        #endregion

                        #region Variação

                        // Complements need both an item GUID and a measure GUID resolvable in the
                        // company. Any gap fails with the parent item's Sequencial.
                        foreach (var complemento in item.PedidoItemComplemento)
                        {
                            if (complemento.Inclusao == DateTime.MinValue)
                            {
                                complemento.Inclusao = DateTime.Now;
                            }

                            if (complemento.Edicao == DateTime.MinValue)
                            {
                                complemento.Edicao = DateTime.Now;
                            }

                            if (!string.IsNullOrEmpty(complemento.ItemGUID))
                            {
                                var ItemGUIDComplemento = Guid.Parse(complemento.ItemGUID);
                                var itemQueryComplemento = context.Item.Where(f => f.GUID == ItemGUIDComplemento && f.EmpresaID == usuario.EmpresaID).Select(s => new { s.GUID, s.ID, s.EmpresaID }).FirstOrDefault();
                                if (itemQueryComplemento != null)
                                {
                                    complemento.ItemID = itemQueryComplemento.ID;
                                }
                                else
                                {
                                    result.Message = $"Item do complemento não encontrado - API: {complemento.ItemGUID}";
                                    return result;
                                }
                            }
                            else
                            {
                                result.Message = $"Item do complemento não contem Guid, Sequência - API: {item.Sequencial}";
                                return result;
                            }

                            if (!string.IsNullOrEmpty(complemento.MedidaGUID))
                            {
                                var medidaGUIDComplemento = Guid.Parse(complemento.MedidaGUID);
                                var medidaComplemento = context.Medida.Where(f => f.GUID == medidaGUIDComplemento && f.EmpresaID == usuario.EmpresaID).Select(s => new { s.GUID, s.ID, s.EmpresaID }).FirstOrDefault();
                                if (medidaComplemento != null)
                                {
                                    complemento.MedidaID = medidaComplemento.ID;
                                }
                                else
                                {
                                    result.Message = $"Medida do complemento não encontrado - API: {complemento.MedidaGUID}";
                                    return result;
                                }
                            }
                            else
                            {
                                result.Message = $"Medida do complemento não contem Guid, Sequência - API: {item.Sequencial}";
                                return result;
                            }
                        }

                        #endregion
                    }
                    else
                    {
                        result.Message = $"Item não contem Guid, Sequência - API: {item.Sequencial}";
                        return result;
                    }
                }

                #endregion


                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }

            return result;
        }

        /// <summary>
        /// True when the establishment has at least one Aberta order on a comanda. Blocked orders
        /// do not count.
        /// </summary>
        public bool TemComandasEmAberto(int empresaId, long estabelecimentoId)
        {
            return context.Pedido.AsNoTracking().Where(a => a.EmpresaID == empresaId && a.EstabelecimentoID == estabelecimentoId && a.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Aberta && a.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda).Any();
        }

        /// <summary>
        /// True when the establishment has at least one Aberta order on a mesa. Blocked orders do
        /// not count.
        /// </summary>
        public bool TemMesasEmAberto(int empresaId, long estabelecimentoId)
        {
            return context.Pedido.AsNoTracking().Where(a => a.EmpresaID == empresaId && a.EstabelecimentoID == estabelecimentoId && a.Situacao == (byte)Enumerador.Aeb.PedidoSituacao.Aberta && a.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Mesa).Any();
        }

        /// <summary>
        /// Builds a Movimento, not added to the context, from an order: the header comes from the
        /// order's existing Movimento when there is one, or is built fresh from the order, the
        /// control panel and the user. Totals, active items with complements and per-seller
        /// commissions are then always taken from the order. Callers add the result to the context
        /// themselves, as Transferir and Agrupar do.
        /// </summary>
        public Movimento PedidoParaMovimento(Pedido pedido, Usuario usuario, Caixa caixa = null)
        {
            var movimento = new Movimento();

            var repMovimento = new Repository.Movimentacao.MovimentoRepository(context);
            // The control panel is loaded with its movement settings for the default customer and
            // the natureza de operação used below.
            var movimentoAux = repMovimento.ObterMovimentoPorPedidoId(pedido.ID, pedido.EmpresaID);
            var painelControle = context.PainelControle.Include(i => i.PainelControleMovimentacao).Where(f => f.EmpresaID == pedido.EmpresaID).FirstOrDefault();

            // An existing Movimento keeps its ID, GUID, emission, customer, seller, price list and
            // establishment. VendedorID.Value and PrecoID.Value throw when that Movimento has no
            // seller or no price list.
            if (movimentoAux != null)
            {
                movimento.ID = movimentoAux.ID;
                movimento.GUID = movimentoAux.GUID;
                movimento.Emissao = movimentoAux.Emissao;
                movimento.PessoaID = movimentoAux.PessoaID;
                movimento.PessoaNome = movimentoAux.PessoaNome;
                movimento.VendedorID = movimentoAux.VendedorID.Value;
                movimento.PrecoID = movimentoAux.PrecoID.Value;
                movimento.EstabelecimentoID = movimentoAux.EstabelecimentoID;
                // Only paid payments are copied, as new objects with the same ID and GUID.
                // FormaPagamentoPDV receives the same FormaPagamento object, and the condition is
                // copied only when one is loaded.
                var movimentoPagamentos = movimentoAux.MovimentoFormaPagamento.Where(w => w.Pago);
                foreach (var item in movimentoPagamentos)
                {
                    var movimentoPagamento = new MovimentoFormaPagamento();
                    movimentoPagamento.ID = item.ID;
                    movimentoPagamento.GUID = item.GUID;
                    movimentoPagamento.Inclusao = item.Inclusao;
                    movimentoPagamento.Edicao = item.Edicao;
                    movimentoPagamento.MovimentoID = item.MovimentoID;
                    movimentoPagamento.FormaPagamento = item.FormaPagamento;
                    movimentoPagamento.FormaPagamentoPDV = item.FormaPagamento;
                    movimentoPagamento.FormaPagamentoID = item.FormaPagamentoID;
                    movimentoPagamento.FormaPagamentoNome = item.FormaPagamento.Nome;
                    if (item.CondicaoPagamento != null)
                    {
                        movimentoPagamento.CondicaoPagamentoID = item.CondicaoPagamentoID;
                        movimentoPagamento.CondicaoPagamentoNome = item.CondicaoPagamento.Nome;
                    }
                    movimentoPagamento.CaixaAdiantamentoGUID = item.CaixaAdiantamentoGUID;
                    movimentoPagamento.Valor = item.Valor;
                    movimentoPagamento.Pago = true;
                    movimento.MovimentoFormaPagamento.Add(movimentoPagamento);
                }
            }
            else
            {
                // A fresh header reuses the order GUID as the Movimento GUID and records the
                // creating user.
                movimento.Emissao = DateTime.Now;
                movimento.EmpresaID = pedido.EmpresaID;
                movimento.EstabelecimentoID = pedido.EstabelecimentoID;
                movimento.Natureza = -1;
                movimento.GUID = pedido.GUID;
                movimento.UsuarioCriarID = usuario.Id;

                // Customer precedence: the order's customer, then the control panel's default sale
                // customer, otherwise none.
                if (pedido.PessoaID != null)
                {
                    movimento.PessoaID = pedido.PessoaID.Value;
                    movimento.PessoaNome = pedido.Pessoa.Nome;
                }
                else if (painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.VendaClientePadrao != null)
                {
                    movimento.PessoaID = painelControle.PainelControleMovimentacao.VendaClientePadraoID.Value;
                    movimento.PessoaNome = painelControle.PainelControleMovimentacao.VendaClientePadrao.Nome;
                }

                if (movimento.VendedorID == null)
                {
                    movimento.VendedorID = usuario.PessoaID;
                }

                // The price list of the user's company and establishment is used when the
                // repository returns one with a non-zero ID.
                if (movimento.PrecoID == null)
                {
                    var repPreco = new Repository.Movimentacao.PrecoRepository(context);
                    var preco = repPreco.ObterPrecoDaEmpresaEstabelecimento(usuario.EmpresaID, usuario.EstabelecimentoID);
                    if (preco != null && preco.ID != 0)
                    {
                        movimento.PrecoID = preco.ID;
                    }
                }

                // Modality and type are both Comanda or Mesa according to the atendimento type.
                // Other types leave them unset.
                if (pedido.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Comanda)
                {
                    movimento.Modalidade = (byte)Enumerador.Movimentacao.VendaModalidade.Comanda;
                    movimento.Tipo = (byte)Enumerador.Movimentacao.VendaModalidade.Comanda;
                }
                else if (pedido.Atendimento.AtendimentoTipo.Tipo == (byte)Enumerador.Aeb.TipoAtendimento.Mesa)
                {
                    movimento.Modalidade = (byte)Enumerador.Movimentacao.VendaModalidade.Mesa;
                    movimento.Tipo = (byte)Enumerador.Movimentacao.VendaModalidade.Mesa;
                }
            }


            // An operation configured on the cash register's front desk is applied when a caixa is
            // passed.
            if (caixa != null && caixa.FrenteCaixa != null)
            {
                if (caixa.FrenteCaixa.OperacaoID.HasValue)
                {
                    movimento.OperacaoID = caixa.FrenteCaixa.OperacaoID.Value;
                }
            }


            if (painelControle != null && painelControle.PainelControleMovimentacao != null)
            {
                if (painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoID.HasValue)
                {
                    movimento.NaturezaOperacaoID = painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoID.Value;
                }
            }


            // Company, atendimento data and order totals are copied on both paths. The opening
            // time is formatted as dd/MM/yyyy HH:mm.
            movimento.EmpresaID = pedido.EmpresaID;
            movimento.Natureza = -1;
            movimento.AtendimentoAbertura = pedido != null ? pedido.Abertura.ToString("dd/MM/yyyy HH:mm") : "Iniciando";
            movimento.AtendimentoCodigo = pedido.Atendimento.Codigo;
            movimento.AtendimentoID = pedido.Atendimento.ID;
            movimento.PedidoID = pedido != null ? pedido.ID : 0;
            movimento.SubTotal = pedido != null ? pedido.SubTotal : 0;
            movimento.Desconto = pedido != null ? pedido.Desconto : 0;
            movimento.DescontoPercentual = pedido != null && pedido.DescontoPercentual != null ? pedido.DescontoPercentual.Value : 0;
            movimento.Acrescimo = pedido != null ? pedido.Acrescimo : 0;
            movimento.AcrescimoPercentual = pedido != null && pedido.AcrescimoPercentual != null ? pedido.AcrescimoPercentual.Value : 0;

            if (pedido != null)
            {

                // The order's total commission is added to the surcharge before Total is computed.
                // Example: SubTotal 100.00, commission 10.00 and Desconto 5.00 give Acrescimo
                // 10.00 and Total 105.00.
                movimento.Acrescimo = movimento.Acrescimo + pedido.GetComissaoTotal();
                movimento.Total = (movimento.SubTotal + movimento.Acrescimo) - movimento.Desconto;
                var listaComissaoOrigem = new List<MovimentoComissao>();

                var repItem = new Repository.Movimentacao.ItemRepository(context);
                // Only Status 0 lines become movement items.
                foreach (var item in pedido.PedidoItem.Where(w => w.Status == 0))
                {
                    MovimentoItem movimentoItem = new MovimentoItem();
                    movimentoItem.Inclusao = item.Inclusao;
                    movimentoItem.Edicao = item.Edicao;
                    movimentoItem.GUID = item.GUID;
                    movimentoItem.Item = item.Item;
                    movimentoItem.ItemID = item.ItemID;
                    movimentoItem.Sequencial = item.Sequencial;
                    // The item code is the order line's Sequencial written as text.
                    movimentoItem.Codigo = movimentoItem.Sequencial.ToString();

                    // When the line's product navigation is empty, the product is loaded by ID and
                    // must exist, because its code and name are read right away.
                    if (item.Item == null)
                    {
                        var itemEncontrado = repItem.ObterPorId(item.ItemID);
                        movimentoItem.Item = itemEncontrado;
                        movimentoItem.ItemCodigo = itemEncontrado.Codigo;
                        movimentoItem.ItemNome = itemEncontrado.Nome;
                    }
                    else
                    {
                        movimentoItem.ItemCodigo = item.Item.Codigo;
                        movimentoItem.ItemNome = item.Item.Nome;
                    }
                    movimentoItem.Qde = item.Qde;
                    movimentoItem.Valor = item.Valor;
                    movimentoItem.ValorBruto = item.ValorTotal;
                    movimentoItem.ValorTotal = item.ValorTotal;
                    movimentoItem.Observacao = item.Observacao;
                    // Marks the items as already present in the database for the code that
                    // processes the Movimento.
                    movimentoItem.JaAdicionadoNoBanco = true;
                    var comandaOrigem = item.Comanda.FirstOrDefault();
                    if (comandaOrigem != null)
                    {
                        movimentoItem.VendedorID = comandaOrigem.VendedorID;
                    }

                    // All complement rows of a line are grouped under one
                    // MovimentoItemComplemento.
                    var itemComplemento = new MovimentoItemComplemento();

                    foreach (var variacao in item.PedidoItemComplemento)
                    {
                        var itemComplementoItem = new MovimentoItemComplementoItem();
                        itemComplementoItem.GUID = variacao.GUID;
                        itemComplementoItem.ItemID = variacao.ItemID;
                        itemComplementoItem.Observacao = variacao.Observacao;
                        itemComplementoItem.Qtde = variacao.Qde;
                        itemComplementoItem.Total = variacao.Total;

                        itemComplemento.MovimentoItemComplementoItem.Add(itemComplementoItem);
                    }

                    // The group is attached only when the product has a complement template with
                    // Status 0. Otherwise the line's complement rows are not carried into the
                    // Movimento.
                    if (item.PedidoItemComplemento.Any())
                    {
                        var complementoTemplate = movimentoItem.Item.ItemComplemento.FirstOrDefault(f => f.Status == 0);

                        if (complementoTemplate != null)
                        {
                            itemComplemento.ItemComplementoID = complementoTemplate.ID;

                            itemComplemento.Total = item.PedidoItemComplemento.Sum(s => s.Total);

                            movimentoItem.MovimentoItemComplemento.Add(itemComplemento);
                        }
                    }


                    movimento.MovimentoItem.Add(movimentoItem);
                    // Commission rows are built only when the surcharge, commission included, is
                    // positive. Commissioned comandas are summed per seller, and each seller keeps
                    // the percentage of their first comanda.
                    if (movimento.Acrescimo > 0)
                    {
                        foreach (var comissao in item.Comanda.Where(w => w.Comissionado))
                        {
                            bool novaComissao = false;
                            var movimentoComissao = listaComissaoOrigem.FirstOrDefault(f => f.PessoaID == comissao.VendedorID);
                            if (movimentoComissao == null)
                            {
                                novaComissao = true;
                                movimentoComissao = new MovimentoComissao();
                                movimentoComissao.Data = DateTime.Now;
                                movimentoComissao.Edicao = DateTime.Now;
                                movimentoComissao.Inclusao = DateTime.Now;
                                movimentoComissao.GUID = Guid.NewGuid();
                                movimentoComissao.PessoaID = comissao.VendedorID;
                                movimentoComissao.Percentual = comissao.ComissaoPercentual;
                            }
                            movimentoComissao.Valor = movimentoComissao.Valor + comissao.ComissaoValor;
                            if (novaComissao)
                            {
                                listaComissaoOrigem.Add(movimentoComissao);
                            }
                        }
                    }
                }


                // The per-seller commissions collected across all lines are attached to the
                // movement.
                foreach (var item in listaComissaoOrigem)
                {
                    movimento.MovimentoComissao.Add(item);
                }
            }

            return movimento;
        }

    }
}
