/*
 * Reads, saves, authorizes, deletes and reports payments (Pagamento) on the shared EF context
 * inherited from GenericRepository. Salvar is the main path. It checks permissions and each
 * account (Conta) listed in the view model, then builds one Pagamento with one PagamentoItem per
 * account and ContaPagamento entries for the amounts. It spreads each amount over the account's
 * ContaRateio rows through RatearPagamento and, when the user may pay directly, adds Conferencia
 * records and closes settled accounts. A payment saved without that permission stays pending until
 * Autorizar marks it and its entries paid, and only a still-open payment can be removed by
 * Excluir. RelatorioPagamento builds report SQL from a parameter dictionary and runs it on a
 * per-company connection, and the last two methods run raw SQL on the context's connection.
 */
using Dapper;
using Infra;
using Infra.Information;
using Infra.Resource;
using Infra.Security;
using Microsoft.AspNet.Identity.EntityFramework;
using Models;
using Models.Central;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using ViewModels.Financeiro;

namespace Repository.Financeiro
{
    /// <summary>
    /// Repository for Pagamento; the inherited members supply the context and the ObterPorId lookup
    /// used below.
    /// </summary>
    public class PagamentoRepository : GenericRepository<Pagamento>
    {
        /// <summary>
        /// The context passed here is also handed to every repository created inside the methods,
        /// so all their changes go out in the same Save and transaction.
        /// </summary>
        public PagamentoRepository(EntitiesContext context)
            : base(context)
        {
        }
        /* Busca todos os pagamentos da empresa conforme o período informado*/
        public IList<Pagamento> GetPorPeriodoInclusao(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            // Widens the range to whole days: the start drops to midnight and the end becomes
            // 23:59:59.997, the last value a SQL Server datetime column holds before it rounds up
            // to the next midnight.
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Both bounds are inclusive, results are limited to one company and establishment, and
            // ToList runs the query at once.
            return context.Pagamento
                .Where(w => w.Inclusao.CompareTo(dataInicio) >= 0 && w.Inclusao.CompareTo(datafim) <= 0
                    && w.EmpresaID == empresaID && w.EstabelecimentoID == estabelecimentoID).ToList();
        }
        /// <summary>
        /// Same whole-day bounds as GetPorPeriodoInclusao, applied to the authorization date
        /// instead of the inclusion date.
        /// </summary>
        public IList<Pagamento> GetPorPeriodoAutorizacao(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Payments never authorized have a null DataAutorizacao; they are filtered out before
            // .Value is read.
            return context.Pagamento
                .Where(w => w.DataAutorizacao != null && (w.DataAutorizacao.Value).CompareTo(dataInicio) >= 0 && (w.DataAutorizacao.Value).CompareTo(datafim) <= 0
                    && w.EmpresaID == empresaID && w.EstabelecimentoID == estabelecimentoID).ToList();
        }

        /// <summary>
        /// Returns a GenericSimpleResult whose Success is set only after the commit. Every
        /// validation failure sets Message and returns early, so the transaction is disposed
        /// without a commit. Any exception is caught and its text is returned in Message instead of
        /// being rethrown.
        /// </summary>
        public GenericSimpleResult Salvar(PagamentoViewModel pagamentoViewModel, Usuario usuario)
        {
            using (var tran = context.Database.BeginTransaction())
            {
                var retorno = new GenericSimpleResult();
                try
                {
                    // The first permission check covers creating a payment at all; the pay
                    // permission checked below only decides whether the payment is born
                    // authorized.
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Pagamento/Novo"))
                    {
                        retorno.Message = "Você não tem autorização para incluir o registro";
                        return retorno;
                    }

                    // Each element of Itens is one account to pay, carrying its own ID, value
                    // lines (Items), Acrescimo and Desconto.
                    var contas = pagamentoViewModel.Itens;

                    // Only the Geral type draws money from the shared Pagamentos list, so only
                    // that type requires it to be non-empty.
                    if (pagamentoViewModel.PagamentoTipo == (byte)Enumerador.Financeiro.PagamentoTipo.Geral)
                    {
                        if(!pagamentoViewModel.Pagamentos.Any())
                        {
                            retorno.Message = "Nenhum pagamento informado";
                            return retorno;
                        }
                    }

                    var repositoryConta = new ContaRepository(context);

                    // The first account alone picks which pay permission is checked. With an empty
                    // Itens list FirstOrDefault returns null, the ID access throws, and the catch
                    // turns that into the returned message.
                    var conta = repositoryConta.ObterPorId(contas.FirstOrDefault().ID);
                    if (conta == null)
                    {
                        retorno.Message = "Conta não encontrada";
                        return retorno;
                    }

                    // When this is false the payment and all its entries are saved with Situacao 0
                    // and no Conferencia, and they stay pending until Autorizar is called. Tipo 1
                    // checks the payable-side permission; any other Tipo checks the receivable
                    // side.
                    bool autorizado = false;

                    if (conta.Tipo == 1)
                    {
                        autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ContaPagar/Pagar");
                    }
                    else
                    {
                        autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ContaReceber/Pagar");
                    }
                    // tipo and movimento are overwritten for each entry before use; these starting
                    // values only keep the variables assigned.
                    ConferenciaRepository conferenciaRepository = new ConferenciaRepository(context);
                    byte tipo = (byte)(Enumerador.Financeiro.ConferenciaTipo.ContaPagar);
                    string movimento = "";
                    // One header is shared by all accounts in the call. Situacao, authorizing user
                    // and authorization date depend on the permission found above.
                    var pagamento = new Pagamento
                    {
                        Inclusao = DateTime.Now,
                        Edicao = DateTime.Now,
                        EmpresaID = usuario.EmpresaID,
                        Situacao = autorizado ? (byte)1 : (byte)0,
                        UsuarioAutorizacaoID = autorizado ? usuario.Id : null,
                        DataAutorizacao = autorizado ? DateTime.Now : (DateTime?)null,
                        UsuarioCriouID = usuario.Id,
                    };

                    // Each account is looked up again and must exist, belong to the user's
                    // company, not be cancelled and not be fully paid. A foreign-company account
                    // gets the same message as a missing one.
                    foreach (var contaPagamento in contas)
                    {
                        var conta2 = repositoryConta.ObterPorId(contaPagamento.ID);
                        if (conta2 == null)
                        {
                            retorno.Message = "Conta não encontrada!";
                            return retorno;
                        }

                        if (conta2.EmpresaID != usuario.EmpresaID)
                        {
                            retorno.Message = "Conta não encontrada!";
                            return retorno;
                        }

                        if (conta2.Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Cancelado)
                        {
                            retorno.Message = "Esta conta está cancelada, por isso não é permitido pagar!";
                            return retorno;
                        }

                        // Fully paid means Total equals the sum of entries whose Situacao is Pago.
                        // With Total 100 and paid entries of 60 and 40 the account is rejected,
                        // while pending entries do not count.
                        if (conta2.Total == conta2.ContaPagamento.Where(x => x.Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Pago).Sum(x => x.Total))
                        {
                            retorno.Message = "Conta já se encontra paga. Identificador:" + conta2.Identificador;
                            return retorno;
                        }

                        // The payment date is stamped even when the payment will stay pending.
                        conta2.Pagamento = DateTime.Now;

                        // The item's Total is the sum of the values sent for this account.
                        // Recebido, set later, holds what was actually allocated, which in Geral
                        // mode can differ.
                        var pagamentoItem = new PagamentoItem
                        {
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            ContaID = conta2.ID,
                            Total = contaPagamento.Items.Sum(x => x.Valor),
                        };

                        // These are set on every pass, so with mixed account types the last
                        // account's Tipo is the one stored on the header.
                        pagamento.EstabelecimentoID = usuario.EstabelecimentoID;
                        pagamento.Tipo = conta2.Tipo;

                        // Accumulates the amount actually assigned to this account; it becomes
                        // PagamentoItem.Recebido.
                        decimal recebido = 0;

                        // Individual mode: each non-zero value line becomes one ContaPagamento
                        // with exactly its own amount, date, payment form and financial account,
                        // without capping it at the account balance.
                        if (pagamentoViewModel.PagamentoTipo == (byte)Enumerador.Financeiro.PagamentoTipo.Individual)
                        {
                            ContaPagamento cp;
                            foreach (var item in contaPagamento.Items)
                            {
                                // Zero-value lines are skipped entirely, so a missing payment form
                                // or financial account on them is not reported.
                                if (item.Valor != 0)
                                {
                                    if(item.FormaPagamentoID == 0)
                                    {
                                        retorno.Message = string.Format("Forma de Pagamento não preenchida na conta :  Emissão {0} Vencimento {1} Total {2}", conta2.Emissao.ToShortDateString(), conta2.Vencimento.ToShortDateString(), conta2.Total.ToString("N"));
                                        return retorno;
                                    }
                                    if (item.ContaFinanceiraID == 0)
                                    {
                                        retorno.Message = string.Format("Conta Financeira não preenchida na conta :  Emissão {0} Vencimento {1} Total {2}", conta2.Emissao.ToShortDateString(), conta2.Vencimento.ToShortDateString(), conta2.Total.ToString("N"));
                                        return retorno;
                                    }

                                    cp = new ContaPagamento()
                                    {
                                        ContaID = contaPagamento.ID,
                                        FormaPagamentoID = item.FormaPagamentoID,
                                        ContaFinanceiraID = item.ContaFinanceiraID == 0 ? null : (int?)item.ContaFinanceiraID,
                                        Data = item.Pagamento,
                                        Valor = item.Valor,
                                        Total = item.Valor,
                                        Situacao = autorizado ? (byte)1 : (byte)0,
                                        PagamentoID = pagamento.ID,
                                    };
                                    conta2.ContaPagamento.Add(cp);
                                    recebido += item.Valor;
                                    var valorRatear = cp.Total;

                                    // The rateio rows are queried per line. EF hands back the
                                    // instances it already tracks, so a second line for the same
                                    // account continues from the ValorPago set by the first, and
                                    // the changes are saved by the Save below.
                                    var contaRateios = context.ContaRateio.Where(x => x.ContaID == contaPagamento.ID).ToList();

                                    RatearPagamento(ref contaRateios, valorRatear);

                                    // An authorized entry gets a Conferencia built by
                                    // CarregarDados from the financial account, movement type and
                                    // label, value, payment ID, user and date. The type and label
                                    // follow the account: Tipo 1 is payable, anything else
                                    // receivable.
                                    if (autorizado)
                                    {
                                        if (conta2.Tipo == 1)
                                        {
                                            tipo = (byte)Enumerador.Financeiro.ConferenciaTipo.ContaPagar;
                                            movimento = "Contas a Pagar";
                                        }
                                        else
                                        {
                                            tipo = (byte)Enumerador.Financeiro.ConferenciaTipo.ContaReceber;
                                            movimento = "Contas a Receber";
                                        }

                                        var conferencia = conferenciaRepository.CarregarDados(item.ContaFinanceiraID, tipo, item.Valor, pagamento.ID, movimento, usuario, item.Pagamento);
                                        context.Conferencia.Add(conferencia);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Geral mode: the Pagamentos list is shared by all accounts, and each
                            // item's Valor is decreased as it is used. With account balances of 70
                            // and 50 and one payment of 100, the first account takes 70 and the
                            // second takes the remaining 30.
                            decimal valorParcialPagamento = conta2.Saldo();
                            foreach (var item in pagamentoViewModel.Pagamentos.Where(w => w.Valor > 0))
                            {
                                // Once this account's balance reads zero, the remaining payments
                                // are left for the following accounts.
                                if (valorParcialPagamento == 0)
                                    break;

                                // Keeps taking from the same payment item until its Valor is used
                                // up or Saldo returns zero.
                                while (item.Valor > 0)
                                {
                                    if (item.FormaPagamentoID == 0)
                                    {
                                        retorno.Message = string.Format("Forma de Pagamento não preenchida no pagamento de valor {0}", item.Valor.ToString("N"));
                                        return retorno;
                                    }
                                    if (item.ContaFinanceiraID == 0)
                                    {
                                        retorno.Message = string.Format("Conta Financeira não preenchida no pagamento de valor {0}", item.Valor.ToString("N"));
                                        return retorno;
                                    }

                                    //Com base no saldo devedor da conta e no valor a pagar, atribui o valor que será recebido
                                    valorParcialPagamento = conta2.Saldo();
                                    if(valorParcialPagamento == 0)
                                    {
                                        break;
                                    }

                                    // Takes the smaller of what is left in the item and the
                                    // account balance. With Valor 100 and balance 70, pagar is 70
                                    // and Valor drops to 30.
                                    decimal pagar = item.Valor > valorParcialPagamento ? valorParcialPagamento : item.Valor;

                                    item.Valor -= pagar;
                                    recebido += pagar;

                                    var contaPagamentoNovo = new ContaPagamento()
                                    {
                                        ContaID = contaPagamento.ID,
                                        FormaPagamentoID = item.FormaPagamentoID,
                                        ContaFinanceiraID = item.ContaFinanceiraID,
                                        Data = item.Pagamento,
                                        Valor = pagar,
                                        Total = pagar,
                                        Situacao = autorizado ? (byte)1 : (byte)0,
                                        PagamentoID = pagamento.ID,
                                    };
                                    conta2.ContaPagamento.Add(contaPagamentoNovo);

                                    var valorRatear = contaPagamentoNovo.Total;

                                    // Here the rateio rows come from the account's navigation
                                    // collection rather than a query; RatearPagamento updates them
                                    // the same way.
                                    var contaRateios = conta2.ContaRateio.ToList();

                                    RatearPagamento(ref contaRateios, valorRatear);

                                    if (autorizado)
                                    {
                                        if (conta2.Tipo == 1)
                                        {
                                            tipo = (byte)Enumerador.Financeiro.ConferenciaTipo.ContaPagar;
                                            movimento = "Contas a Pagar";
                                        }
                                        else
                                        {
                                            tipo = (byte)Enumerador.Financeiro.ConferenciaTipo.ContaReceber;
                                            movimento = "Contas a Receber";
                                        }

                                        var conferencia = conferenciaRepository.CarregarDados(item.ContaFinanceiraID, tipo, contaPagamentoNovo.Total, pagamento.ID, movimento, usuario, contaPagamentoNovo.Data);
                                        context.Conferencia.Add(conferencia);
                                    }
                                }
                            }
                        }
                        // Recebido and Situacao are set once all of this account's entries exist,
                        // and only then is the item attached to the header.
                        pagamentoItem.Recebido = recebido;
                        pagamentoItem.Situacao = autorizado ? (byte)1 : (byte)0;
                        pagamento.PagamentoItem.Add(pagamentoItem);

                        // Discounts and surcharges are only applied to the account on the
                        // authorized path. The paid sum is taken before Total changes and includes
                        // this call's entries whose Situacao matches Pago.
                        if (autorizado)
                        {
                            decimal totalRecebido = conta2.ContaPagamento.Where(w => w.Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Pago).Sum(x => x.Total);

                            conta2.Acrescimo += contaPagamento.Acrescimo;
                            conta2.Desconto += contaPagamento.Desconto;
                            // With Total 100, Acrescimo 10 and Desconto 5 the new Total is 105,
                            // and the account becomes Pago only if the paid sum reaches 105.
                            conta2.Total = conta2.Total + contaPagamento.Acrescimo - contaPagamento.Desconto;

                            // A negative total aborts the whole call without a commit, even when
                            // earlier accounts passed.
                            if (conta2.Total < 0)
                            {
                                retorno.Message = string.Format("Total não pode ficar menor que zero, verifique o desconto ({0}) ou acréscimo {1}", contaPagamento.Desconto.ToString("N"), contaPagamento.Acrescimo.ToString("N"));
                                return retorno;
                            }

                            if (totalRecebido >= conta2.Total)
                            {
                                conta2.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Pago;
                            }
                        }
                    }

                    // The header total sums the item totals, which are the requested values rather
                    // than the Recebido amounts.
                    pagamento.Total = pagamento.PagamentoItem.Sum(x => x.Total);
                    context.Pagamento.Add(pagamento);
                    // One Save writes the header, items, entries, rateio and account changes and
                    // the Conferencia records together; the commit follows only after it succeeds.
                    context.Save();

                    tran.Commit();

                    retorno.Success = true;
                    return retorno;
                }
                catch (Exception er)
                {
                    // Nothing was committed, so disposing the transaction leaves the database as
                    // it was; InnerException.Exception supplies the text shown to the caller.
                    retorno.Message = InnerException.Exception(er);
                    return retorno;
                }
                finally
                {
                    // The using block disposes the transaction again; the finally only makes that
                    // happen before the method returns.
                    tran.Dispose();
                }
            }
        }

        /// <summary>
        /// Spreads valorRatear over the rows in list order, filling each ValorPago up to its Valor.
        /// The row objects themselves are changed. For rows A (Valor 60) and B (Valor 40), both
        /// unpaid, 70 gives A 60 and B 10. A later 30 skips the full A and brings B to 40. Anything
        /// left after the last row is not stored anywhere.
        /// </summary>
        public void RatearPagamento(ref List<ContaRateio> contaRateio, decimal valorRatear)
        {
            foreach (var rateio in contaRateio)
            {
                // Rows already fully paid and calls with nothing left to spread are skipped.
                if (valorRatear > 0 && rateio.ValorPago != rateio.Valor)
                {
                    if (rateio.ValorPago > 0)
                    {
                        // Partly paid row: an amount that fits, exactly or with room to spare, is
                        // all added here and the remainder drops to zero.
                        if (rateio.Valor == rateio.ValorPago + valorRatear)
                        {
                            rateio.ValorPago = rateio.ValorPago + valorRatear;
                            valorRatear -= valorRatear;
                        }
                        else if (rateio.Valor > rateio.ValorPago + valorRatear)
                        {
                            rateio.ValorPago = rateio.ValorPago + valorRatear;
                            valorRatear -= valorRatear;
                        }
                        else if (rateio.Valor < rateio.ValorPago + valorRatear)
                        {
                            // The amount exceeds what the row still owes. With Valor 40, ValorPago
                            // 10 and 50 to spread, the row is filled to 40 and 20 carries on to
                            // the next row.
                            valorRatear = (valorRatear - rateio.Valor) + rateio.ValorPago;
                            rateio.ValorPago = rateio.Valor;
                        }
                        else if (rateio.Valor > rateio.ValorPago + valorRatear)
                        {
                            valorRatear = Math.Abs((valorRatear - rateio.Valor) + rateio.ValorPago);
                            rateio.ValorPago = rateio.Valor;
                        }
                    }
                    else
                    {
                        // Unpaid row: the same three cases measured from zero. An amount larger
                        // than Valor fills the row and passes the excess on.
                        if (rateio.Valor == valorRatear)
                        {
                            rateio.ValorPago = valorRatear;
                            valorRatear -= valorRatear;
                        }
                        else if (rateio.Valor > valorRatear)
                        {
                            rateio.ValorPago = valorRatear;
                            valorRatear -= valorRatear;
                        }
                        else if (rateio.Valor < valorRatear)
                        {
                            rateio.ValorPago = rateio.Valor;
                            valorRatear -= rateio.Valor;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Throws, instead of returning a result, when the payment is missing, belongs to another
        /// company, is already paid, has no items, or the user lacks the authorize permission. The
        /// payment-side fields are set before the permission check, but nothing is saved unless the
        /// whole method succeeds. Unlike the authorized path in Salvar, no Acrescimo or Desconto is
        /// applied and no Conferencia is created.
        /// </summary>
        public void Autorizar(long id, Usuario usuario)
        {
            using (var tran = context.Database.BeginTransaction())
            {
                try
                {
                    var pagamento = ObterPorId(id);
                    if (pagamento == null || pagamento.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Pagamento não encontrado");
                    
                    if (pagamento.Situacao == (byte)Enumerador.Financeiro.PagamentoSituacao.Pago)
                        throw new Exception("Pagamento já está autorizado");
                    
                    pagamento.DataAutorizacao = DateTime.Now;
                    pagamento.Situacao = (byte)Enumerador.Financeiro.PagamentoSituacao.Pago;
                    pagamento.UsuarioAutorizacaoID = usuario.Id;

                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    // The permission checked depends only on the first item's account Tipo.
                    var itemPagamento = pagamento.PagamentoItem.FirstOrDefault();
                    if (itemPagamento == null)
                        throw new Exception("Pagamento não encontrado");

                    bool autorizado = false;
                    if (itemPagamento.Conta.Tipo == 1)
                    {
                        autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ContaPagar/Autorizar");
                    }
                    else
                    {
                        autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ContaReceber/Autorizar");
                    }
                    if (!autorizado)
                        throw new Exception("Você não tem autorização para autorizar um pagamento");

                    foreach (var itemPag in pagamento.PagamentoItem)
                    {
                        itemPag.Situacao = (byte)Enumerador.Financeiro.PagamentoSituacao.Pago;
                    }

                    // contasA is a deferred query, so the second loop runs it again. EF returns
                    // the same tracked entries with the Situacao just set, which lets the sums
                    // below count them as paid.
                    var contasA = new ContaPagamentoRepository(context).ObterTodos().Where(x => x.PagamentoID == pagamento.ID);
                    foreach (var item in contasA)
                    {
                        item.Situacao = (byte)Enumerador.Financeiro.PagamentoSituacao.Pago;
                    }

                    foreach (var item in contasA)
                    {
                        decimal totalRecebido = item.Conta.ContaPagamento.Where(w => w.Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Pago).Sum(x => x.Total);

                        // An account is closed only when the paid sum equals its Total exactly,
                        // unlike the >= test in Salvar.
                        if (item.Conta.Total == totalRecebido)
                        {
                            item.Conta.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Pago;
                        }
                    }

                    // The save comes before the commit, so a failed save leaves the transaction
                    // uncommitted when it is disposed.
                    context.Save();
                    tran.Commit();
                }
                catch (Exception er)
                {
                    // The original exception is replaced by a plain Exception that carries only
                    // the message from InnerException.Exception.
                    throw new Exception(InnerException.Exception(er));
                }
                finally
                {
                    tran.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes a payment only for a user with the delete permission, within the user's company,
        /// and only while the payment is still open. Every failure is thrown as an Exception with a
        /// message.
        /// </summary>
        public void Excluir(long id, Usuario usuario)
        {
            using (var tran = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    if(!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Pagamento/Excluir"))
                        throw new Exception("Você não tem autorização para excluir um pagamento");

                    var pagamento = ObterPorId(id);
                    if (pagamento == null || pagamento.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Pagamento não encontrado");
                    if(pagamento.Situacao != (byte)Enumerador.Financeiro.PagamentoSituacao.Aberto)
                        throw new Exception("Só pode excluir um Pagamento caso esteja aberto");

                    context.Pagamento.Remove(pagamento);

                    context.Save();

                    tran.Commit();
                }
                catch (Exception er)
                {
                    throw new Exception(InnerException.Exception(er));
                }
                finally
                {
                    tran.Dispose();
                }
            }
        }

        /// <summary>
        /// Keeps only digits, commas and minus signs, and null becomes empty. "1, 2;3" becomes
        /// "1,23", so values must be comma-separated to stay apart.
        /// </summary>
        private static string SomenteNumeros(string valor)
        {
            return new string((valor ?? "").Where(ch => char.IsDigit(ch) || ch == ',' || ch == '-').ToArray());
        }

        // A column as the report's grouping and ordering name it, alone or after the alias of a table
        // of the query, or a number (the ordering may list several, each ASC or DESC). Names can't be
        // SQL parameters, so nothing else is let into the SQL.
        private const string CampoRelatorio = @"\s*(((C|Pe|Es|CP|FP|M|CF|FPP|PC)\.)?[A-Za-z_][A-Za-z0-9_]*|[0-9]+)\s*";

        /// <summary>
        /// Fills a DataSet table "Pagamento" with one row per account and, when pPagamentoDetalhe
        /// is "1", a second table "PagamentoDetalhe" with the paid entries. A missing key yields a
        /// null Value. The values "10" (type, situation, movement nature) and "0" (ID lists) mean
        /// no filter.
        /// </summary>
        public DataSet RelatorioPagamento(Dictionary<string, string> parametros, Usuario usuario)
        {
            var mostrarPagamentoDetalhe = false;
            if (parametros.FirstOrDefault(x => x.Key == "pPagamentoDetalhe").Value == "1")
            {
                mostrarPagamentoDetalhe = true;
            }

            // Date and hour strings are joined with a space and sent as SQL parameters, so SQL
            // Server converts the text to a date.
            string dataInicio = parametros.FirstOrDefault(x => x.Key == "pDataInicio").Value + " " + parametros.FirstOrDefault(x => x.Key == "pHoraInicio").Value;
            string dataFim = parametros.FirstOrDefault(x => x.Key == "pDataFim").Value + " " + parametros.FirstOrDefault(x => x.Key == "pHoraFim").Value;

            string emissao = "AND (c.Emissao BETWEEN @dataInicio AND @dataFim)";
            var grupo = parametros.FirstOrDefault(x => x.Key == "pAgrupar").Value;
            // The grouping expression goes into CAST(... AS VARCHAR(200)) as the Grupo column. A
            // null value is tested as empty and fails the pattern.
            if (!Regex.IsMatch(grupo ?? "", "^" + CampoRelatorio + "$", RegexOptions.IgnoreCase))
                throw new Exception("Agrupamento inválido");
            // Each numeric filter goes into the SQL only after SomenteNumeros has stripped
            // everything but digits, commas and minus signs.
            var tipo = (parametros.FirstOrDefault(x => x.Key == "pTipo").Value != "10") ? string.Format("AND C.Tipo = {0}", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pTipo").Value)) : "";
            var situacao = (parametros.FirstOrDefault(x => x.Key == "pSituacao").Value != "10") ? string.Format("AND (C.Situacao IN ({0})  OR(C.Situacao IS NULL))", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pSituacao").Value)) : "";
            // Traced: any pTipoData other than "1" filters on Emissao. For "1", the first
            // condition also reads the first entry whose key is not pTipoData, and if that is "2"
            // the filter is again Emissao. Otherwise the second test ("1" differs from "0") picks
            // Vencimento.
            var tipoData = (parametros.FirstOrDefault(x => x.Key == "pTipoData").Value != "1" || parametros.FirstOrDefault(x => x.Key != "pTipoData").Value == "2") ? "AND C.Emissao BETWEEN @dataInicio AND @dataFim" :
                (parametros.FirstOrDefault(x => x.Key == "pTipoData").Value != "0" || parametros.FirstOrDefault(x => x.Key != "pTipoData").Value == "2") ? "AND C.Vencimento BETWEEN @dataInicio AND @dataFim" :
                (parametros.FirstOrDefault(x => x.Key == "pTipoData").Value != "0" || parametros.FirstOrDefault(x => x.Key != "pTipoData").Value == "1") ? "AND cp.Data BETWEEN @dataInicio AND @dataFim"
                : emissao;
            var estabelecimento = (parametros.FirstOrDefault(x => x.Key == "pEstabelecimentoFiltro").Value != "0") ? string.Format("AND C.EstabelecimentoID IN ({0})", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pEstabelecimentoFiltro").Value)) : "";
            var idPessoa = (parametros.FirstOrDefault(x => x.Key == "pPessoaID").Value != "0") ? string.Format("AND C.PessoaID IN ({0})", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pPessoaID").Value)) : "";
            var planoConta = (parametros.FirstOrDefault(x => x.Key == "pPlanoContaID").Value != "0") ? string.Format("AND C.PlanoContaID IN ({0})", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pPlanoContaID").Value)) : "";
            var contaFinanceira = (parametros.FirstOrDefault(x => x.Key == "pContaFinanceiraID").Value != "0") ? string.Format("AND CP.ContaFinanceiraID IN ({0})", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pContaFinanceiraID").Value)) : "";
            var formaPagamento = (parametros.FirstOrDefault(x => x.Key == "pFormaPagamentoID").Value != "0") ? string.Format("AND (cp.FormaPagamentoID IN ({0}) OR c.PrevisaoFormaPagamentoID IN ({0}))", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pFormaPagamentoID").Value)) : "";
            // Any value other than "10" filters M.Natureza. For "10" the nested test for "1" is
            // false, so no clause is added.
            var movimentoNatureza = (parametros.FirstOrDefault(x => x.Key == "pMovimentoNatureza").Value != "10") ? string.Format("AND M.Natureza = {0}", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pMovimentoNatureza").Value)) : (parametros.FirstOrDefault(x => x.Key == "pMovimentoNatureza").Value == "1") ? string.Format("AND ({0} = -1  OR C.MovimentoID IS NULL)", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pMovimentoNatureza").Value)) : "";
            var previsaoFormaPagamento = (parametros.FirstOrDefault(x => x.Key == "pPrevisaoFormaPagamentoID").Value != "0") ? string.Format("AND c.PrevisaoFormaPagamentoID IN ({0})", SomenteNumeros(parametros.FirstOrDefault(x => x.Key == "pPrevisaoFormaPagamentoID").Value)) : "";
            var orderBy = parametros.FirstOrDefault(x => x.Key == "pOrdenar").Value;
            // Accepts a comma-separated list of columns or column numbers, each optionally
            // followed by ASC or DESC. "C.Vencimento DESC, 2" passes, while anything with other
            // punctuation, such as a semicolon, is rejected.
            if (!Regex.IsMatch(orderBy ?? "", "^" + CampoRelatorio + @"(ASC|DESC)?\s*(," + CampoRelatorio + @"(ASC|DESC)?\s*)*$", RegexOptions.IgnoreCase))
                throw new Exception("Ordenação inválida");

            // Company ID, validated names and filtered fragments are placed in the text; only the
            // two dates remain parameters. CP is the OUTER APPLY function's result. When it yields
            // no row its columns are null, so ValorPago is 0 and TotalAberto equals the full
            // Total.
            var sql = string.Format(@"
                                    SELECT
	                                    CAST({0} AS VARCHAR(200)) Grupo,
	                                    C.ID, 
	                                    isnull(C.Situacao,0) Situacao ,
	                                    C.Tipo,
	                                    C.Emissao, 
	                                    C.Vencimento, 
	                                    CP.Data Pagamento,
	                                    C.Valor, 
	                                    C.Desconto, 
	                                    C.Acrescimo, 
	                                    C.Total,	
	                                    C.PessoaID, pe.Nome,
                                        FP.Nome FormaPagamento,
                                        C.Documento,
                                        C.Historico,
                                        C.PrevisaoFormaPagamentoID,
	                                    C.PrevisaoData,
	                                    FPP.Nome PrevisaoNome,
	                                    CASE WHEN CP.Situacao = 1 THEN CP.TotalPago ELSE 0 END ValorPago,--CP.Total
	                                    SUBSTRING(CAST(C.GUID  AS VARCHAR(36)) , 1, 6) Identificador,
	                                    C.Total - isnull(CP.TotalPago, 0) TotalAberto,
	                                    PC.Nome PlanoContaNome,
	                                    PC.Codigo PlanoContaCodigo
                                    FROM
                                        Financeiro.Conta C
                                        INNER JOIN dbo.Pessoa Pe ON c.PessoaID = Pe.ID	
	                                    INNER JOIN dbo.Estabelecimento Es ON C.EstabelecimentoID = Es.ID
	                                    --LEFT JOIN  Financeiro.ContaPagamento cp	 ON C.ID = cp.ContaID
	                                    OUTER APPLY fn_getContaUltimoPagamentoAbertoOuPago(c.ID) CP
	                                    LEFT JOIN  Financeiro.FormaPagamento FP ON CP.FormaPagamentoID = FP.ID	
	                                    LEFT JOIN  Movimentacao.Movimento M ON C.MovimentoID = M.ID
	                                    LEFT JOIN  Financeiro.ContaFinanceira CF ON CP.ContaFinanceiraID = CF.ID
                                        LEFT JOIN  Financeiro.FormaPagamento FPP on C.PrevisaoFormaPagamentoID = FPP.ID
                                        LEFT JOIN  Financeiro.PlanoConta Pc on C.PlanoContaID = PC.ID
                                    WHERE
	                                    C.EmpresaID = {1}
	                                    AND (C.Status = 0) 	
	                                    AND (C.Situacao <> 2) 	
	                                    {2} 	
	                                    {3}
                                        {4}
	                                    {5}
	                                    {6}
	                                    {7}
	                                    {8}
	                                    {9}
	                                    {10}
	                                    {11}
                                    ORDER BY {12}", grupo, usuario.EmpresaID, tipo, situacao, tipoData, estabelecimento, idPessoa, planoConta, contaFinanceira, formaPagamento, movimentoNatureza, previsaoFormaPagamento, orderBy);

            // The connection is resolved per company. The central database is read with the
            // EntitiesContext connection string, and the company is found by its GUID. If it has a
            // database record, the decoded Conexao from that record is passed to GetConexao;
            // otherwise the initial value of senhaConexao is used.
            string connection = "";
            try
            {
                string connectionString = ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString;

                var central = new EntitiesCentralContext(connectionString);

                EmpresaCentral empresaCentral = central.EmpresaCentral.FirstOrDefault(f => f.EmpresaGUID == usuario.Empresa.GUID);
                if (empresaCentral == null)
                {
                    throw new Exception("Configuração Empresa não encontrado");
                }

                var senhaConexao = "LanroVia";
                if (empresaCentral.BaseDadosID != null)
                {
                    var baseDados = central.EmpresaBaseDadosCentral.FirstOrDefault(f => f.ID == empresaCentral.BaseDadosID.Value);
                    if (baseDados != null)
                    {
                        senhaConexao = Cryptography.Decodificar(baseDados.Conexao);
                    }
                }
                connection = Infra.Information.Configuracao.GetConexao(connectionString, senhaConexao);
            }
            catch (Exception er)
            {
                throw new Exception(InnerException.Exception(er));
            }

            // Fill opens and closes the connection itself.
            var adapter = new SqlDataAdapter(sql, connection);
            adapter.SelectCommand.Parameters.AddWithValue("@dataInicio", dataInicio);
            adapter.SelectCommand.Parameters.AddWithValue("@dataFim", dataFim);
            var dataSet = new DataSet();
            adapter.Fill(dataSet, "Pagamento");

            // Added as the last clause of the detail query, so detail rows must also have their
            // entry date in the range.
            var emissao2 = "AND (CP.Data BETWEEN @dataInicio AND @dataFim)";

            // Lists only entries with Situacao 1, and the inner joins drop entries that lack a
            // payment form or financial account. All filters from the main query are reused.
            var sql2 = string.Format(@"
                                    SELECT
	                                    C.ID ContaID,
	                                    CP.Data,
	                                    FP.Nome FormaPagamentoNome,
	                                    CF.Nome ContaFinanceiraNome,
	                                    CP.Valor,
	                                    CP.Acrescimo,
	                                    CP.Desconto,
	                                    CP.Total
                                    FROM
	                                    Financeiro.Conta C
	                                    INNER JOIN  Financeiro.ContaPagamento CP on CP.ContaID = C.ID AND CP.Situacao = 1
	                                    INNER JOIN  Financeiro.FormaPagamento FP ON CP.FormaPagamentoID = FP.ID	
	                                    INNER JOIN  Financeiro.ContaFinanceira CF ON CP.ContaFinanceiraID = CF.ID
                                    WHERE
	                                    C.EmpresaID = {0}
	                                    AND (C.Status = 0) 	
	                                    AND (C.Situacao <> 2) 	
	                                    {1} 	
	                                    {2}
                                        {3}
	                                    {4}
	                                    {5}
	                                    {6}
	                                    {7}
	                                    {8}
	                                    {9}
	                                    {10}
	                                    {11}
                                    ORDER BY CP.Data", usuario.EmpresaID, tipo, situacao, tipoData, estabelecimento, idPessoa, planoConta, contaFinanceira, formaPagamento, movimentoNatureza, previsaoFormaPagamento, emissao2);

            if (mostrarPagamentoDetalhe)
            {
                var adapter2 = new SqlDataAdapter(sql2, connection);
                adapter2.SelectCommand.Parameters.AddWithValue("@dataInicio", dataInicio);
                adapter2.SelectCommand.Parameters.AddWithValue("@dataFim", dataFim);
                var dataSet2 = new DataSet();
                adapter2.Fill(dataSet2, "PagamentoDetalhe");
                // A DataTable can belong to only one DataSet, so the detail table is copied before
                // being added.
                dataSet.Tables.Add(dataSet2.Tables[0].Copy());
            }

            return dataSet;
        }

        /// <summary>
        /// Runs arbitrary SQL on the context's own connection, opening it if needed and leaving it
        /// open. Being an iterator, it does nothing until enumerated and reads one row per step.
        /// Each row is an ExpandoObject keyed by column name. Database nulls stay DBNull, and a
        /// repeated column name makes Add throw.
        /// </summary>
        public IEnumerable<dynamic> DynamicListFromSql( string Sql)
        {
            if (context.Database.Connection.State != ConnectionState.Open)
                context.Database.Connection.Open();
            using (var cmd = context.Database.Connection.CreateCommand())
            {
                cmd.CommandText = Sql;
                using (var dataReader = cmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        var dataRow = (IDictionary<string, object>)new ExpandoObject();
                        for (var fieldCount = 0; fieldCount < dataReader.FieldCount; fieldCount++)
                            dataRow.Add(
                                dataReader.GetName(fieldCount),
                                    dataReader[fieldCount]
                            );

                        yield return dataRow;
                    }
                }
            }
        }

        /// <summary>
        /// Returns authorized (Pago) payments of one company and establishment in whole-day bounds
        /// matching the LINQ queries above. Dates are formatted month-first and inlined as string
        /// literals. The where text is appended verbatim, so it must begin with AND or be empty.
        /// SqlQuery maps the selected columns by name onto PagamentoPagoViewModel.
        /// </summary>
        public IList<PagamentoPagoViewModel> GetPagamentosPorPeriodoPagosPorTipoSQL(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID, string where)
        {
            var dataInicio = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            var datafim = fim.ToString("MM/dd/yyyy 23:59:59.997");

            var sql = string.Format(@"SELECT
                                            P.ID,
	                                        P.DataAutorizacao,                                            
	                                        P.Total,
                                            P.Tipo,
                                            P.TotalTaxa
                                        FROM
	                                        Financeiro.Pagamento P	                                        
                                        WHERE
	                                        P.EmpresaID = {0}
	                                        AND P.EstabelecimentoID = {1}                                            
	                                        AND P.DataAutorizacao BETWEEN '{2}' AND '{3}'
                                            AND P.Situacao = {4}
                                            {5}", empresaID, estabelecimentoID, dataInicio, datafim, (byte)Enumerador.Financeiro.PagamentoSituacao.Pago, where);

            return context.Database.SqlQuery<PagamentoPagoViewModel>(sql).ToList();
        }
    }
}
