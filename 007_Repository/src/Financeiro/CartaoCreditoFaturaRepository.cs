/*
 * Records and reverses payments of credit-card bills for a company, writing one new bill row per
 * payment and month. Pagar checks permission and ownership and sums the open payables due on the
 * card for the month. It then decides whether the amount closes the bill and spreads the amount
 * over those payables in order, writing a bill item, a payment item and a payment entry for each
 * and filling their cost splits. Estornar cancels every non-cancelled bill of the same card and
 * month, cancels their payments, reopens the payables and rolls the splits back. Both work inside
 * one database transaction on the shared context, and every lookup query skips bills whose
 * Situacao is 3.
 */
using Infra.Resource;
using Models;
using Models.Seguranca;
using Repository.Financeiro;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using ViewModels.Componente;

namespace Repository.Financeiro
{
    public class CartaoCreditoFaturaRepository : GenericRepository<Models.Financeiro.CartaoCreditoFatura>
    {
        public CartaoCreditoFaturaRepository(EntitiesContext context) : base(context) { }

        public Models.Financeiro.CartaoCreditoFatura GetFaturaCompetenciaCartaoCredito(DateTime data, Int64 cartaoCreditoId, int empresaId)
        {
            // Matches only the month and year of Competencia, so the day of data is ignored; when
            // several bills share that month, as happens after more than one payment, only the
            // first row returned is used.
            return context.CartaoCreditoFatura.Where(x => x.EmpresaID == empresaId && x.Competencia.Month == data.Month && x.Competencia.Year == data.Year && x.CartaoCreditoID == cartaoCreditoId && x.Situacao != 3).FirstOrDefault();
        }

        public List<Models.Financeiro.CartaoCreditoFatura> GetFaturasCompetenciaCartaoCredito(DateTime data, Int64 cartaoCreditoId, int empresaId)
        {
            // Same filter as the single lookup but returns every matching bill, which Estornar
            // needs because each call to Pagar adds its own bill row for the month.
            return context.CartaoCreditoFatura.Where(x => x.EmpresaID == empresaId && x.Competencia.Month == data.Month && x.Competencia.Year == data.Year && x.CartaoCreditoID == cartaoCreditoId && x.Situacao != 3).ToList();
        }

        public List<Models.Financeiro.CartaoCreditoFatura> GetFaturaCartaoCredito(Int64 cartaoCreditoId, int empresaId)
        {
            // Returns all non-cancelled bills of the card across every month, in no stated order.
            return context.CartaoCreditoFatura.Where(x => x.EmpresaID == empresaId && x.CartaoCreditoID == cartaoCreditoId && x.Situacao != 3).ToList();
        }

        /// <summary>
        /// A valor of 0 means paying the whole outstanding total; every failed check throws, and
        /// any exception is rethrown wrapped by the catch below.
        /// </summary>
        public void Pagar(DateTime dataPagamento, DateTime competencia, Int64 cartaoCreditoId, int contaFinanceiraId, int formaPagamentoId, decimal valor, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var repAutorizacao = new AutorizacaoRepository(context);
                    // Authorization is checked first, before any id or ownership validation,
                    // against the route for paying cards.
                    if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/CartaoCredito/Pagar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    if (cartaoCreditoId == 0)
                        throw new Exception("Cartao de Crédito não encontrado");

                    if (contaFinanceiraId == 0)
                        throw new Exception("Conta Financeira não encontrado");

                    if (formaPagamentoId == 0)
                        throw new Exception("Forma Pagamento não encontrado");

                    var repContaFinanceira = new ContaFinanceiraRepository(context);
                    var contaFinanceira = repContaFinanceira.ObterPorId(contaFinanceiraId);

                    // The account must belong to the caller's company; an account of another
                    // company gets the same message as a missing one.
                    if (contaFinanceira == null || contaFinanceira.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Conta Financeira não encontrado");

                    if (!contaFinanceira.Ativo)
                        throw new Exception("Conta Financeira não está ativa");

                    var rep = new CartaoCreditoRepository(context);
                    var cartaoCredito = rep.ObterPorId(cartaoCreditoId);

                    if (cartaoCredito == null || cartaoCredito.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Cartão de Crédito não encontrado");

                    //Salvar Fatura do Mês
                    var fatura = GetFaturaCompetenciaCartaoCredito(competencia, cartaoCreditoId, usuario.EmpresaID);

                    //Verificando se não é um pagamento de fatura do mês anterior
                    var competenciaAnterior = competencia.AddMonths(-1);
                    // The remaining credit (Saldo) of last month's bill is added to what is
                    // available to close this month; for example, a competencia in March reads the
                    // February bill.
                    var faturaCompetenciaMesAnterior = GetFaturaCompetenciaCartaoCredito(competenciaAnterior, cartaoCreditoId, usuario.EmpresaID);

                    //Salvar Pagamento
                    var repConta = new ContaRepository(context);
                    // These are the open payables charged to this card whose due period matches
                    // competencia; total is the sum of their remaining balances, so balances of
                    // 300 and 200 give a total of 500.
                    var contas = repConta.GetContaPagarPorPeriodoVencimentoCartaoCredito(competencia, usuario.EmpresaID, cartaoCreditoId);
                    var total = contas.Sum(x => x.Saldo());
                    // Unused credit left on an existing bill for the same month also counts
                    // toward closing.
                    var totalFaturaAnterior = faturaCompetenciaMesAnterior == null ? 0 : faturaCompetenciaMesAnterior.Saldo;
                    if (fatura != null) totalFaturaAnterior += fatura.Saldo;

                    // With valor 0 the payment covers the full total, so the bill closes whenever
                    // the carried credit is zero or more.
                    if (valor == 0)
                        valor = total;

                    // fechando is the amount set against total: with a total of 500, carried
                    // credit of 20 and valor 480, fechando is 500 and the bill closes.
                    var fechando = valor + totalFaturaAnterior;
                    byte situacaoFatura = 2; //Aberto

                    // Any amount equal to or above total closes the bill, and a shortfall under
                    // 0.03 also closes it: with total 100.00, fechando 99.98 leaves 0.02 and
                    // closes, while 99.97 leaves 0.03 and stays open (2).
                    if (fechando == total)
                        situacaoFatura = 1; //Fechado
                    else if (fechando > total)
                        situacaoFatura = 1; //Fechado
                    else if (total > fechando)
                        if ((total - fechando) < 0.030M)
                            situacaoFatura = 1; //Fechado

                    // A new bill row is created even when one already exists for the month;
                    // earlier rows keep their own payment and items.
                    fatura = new Models.Financeiro.CartaoCreditoFatura();
                    fatura.Competencia = competencia;
                    fatura.DataPagamento = dataPagamento;
                    fatura.EmpresaID = usuario.EmpresaID;
                    fatura.CartaoCreditoID = cartaoCreditoId;
                    fatura.ContaFinanceiraID = contaFinanceiraId;
                    fatura.FormaPagamentoID = formaPagamentoId;
                    fatura.Situacao = situacaoFatura;
                    // ValorPago, which later becomes the payment total and the Conferencia amount,
                    // equals valor when credit was carried; in the else branch totalFaturaAnterior
                    // is zero or negative and is added to valor.
                    if (totalFaturaAnterior > 0)
                        fatura.ValorPago = valor;
                    else
                        fatura.ValorPago = totalFaturaAnterior + valor;
                    fatura.Valor = valor;

                    // The payment header is created already released and authorized by the caller,
                    // and its total comes from the bill's ValorPago rather than from the amounts
                    // split below.
                    var pagamento = new Models.Financeiro.Pagamento();
                    pagamento.DataAutorizacao = DateTime.Now;
                    pagamento.EmpresaID = usuario.EmpresaID;
                    pagamento.Situacao = 1; //LIBERADO
                    pagamento.UsuarioAutorizacaoID = usuario.Id;
                    pagamento.UsuarioCriouID = usuario.Id;
                    pagamento.Total = fatura.ValorPago;
                    pagamento.EstabelecimentoID = usuario.EstabelecimentoID;
                    pagamento.Tipo = 1; //Conta a Pagar
                    context.Pagamento.Add(pagamento);
                    // Saved before the loop so that pagamento.ID has a value when it is copied
                    // into each ContaPagamento and into the bill.
                    context.Save();

                    // valorPagamento is the money still to distribute; it starts at valor, not
                    // ValorPago, so carried credit is never spent on payables.
                    decimal valorPagamento = valor;

                    // Payables are paid in the order the query returned them: with valor 150 and
                    // balances of 100 and 80, the first is paid fully and marked Recebida, the
                    // second gets 50, and any later ones are skipped once nothing is left.
                    foreach (var conta in contas)
                    {
                        if (valorPagamento == 0)
                            continue;

                        decimal saldo = conta.Saldo();
                        decimal pago = 0;

                        // A balance equal to the remaining money also counts as fully paid.
                        if (saldo <= valorPagamento)
                        {
                            conta.Situacao = (byte)Models.Financeiro.Conta.Situacoes.Recebida;
                            pago = saldo;
                            valorPagamento -= saldo;
                        }
                        else
                        {
                            pago = valorPagamento;
                            valorPagamento = 0;
                        }

                        // Each payable touched gets three records carrying the same amount pago:
                        // an item on the bill, an item on the payment and a ContaPagamento entry
                        // on the payable.
                        var cartaoCreditoFaturaItem = new Models.Financeiro.CartaoCreditoFaturaItem();
                        cartaoCreditoFaturaItem.Valor = pago;
                        cartaoCreditoFaturaItem.ContaID = conta.ID;
                        fatura.CartaoCreditoFaturaItem.Add(cartaoCreditoFaturaItem);

                        var pagamentoItem = new Models.Financeiro.PagamentoItem();
                        pagamentoItem.ContaID = conta.ID;
                        pagamentoItem.Total = pago;
                        pagamentoItem.Recebido = pago;
                        pagamentoItem.Situacao = 1;
                        pagamento.PagamentoItem.Add(pagamentoItem);

                        var contaPagamento = new Models.Financeiro.ContaPagamento();
                        contaPagamento.ContaID = conta.ID;
                        contaPagamento.Valor = pago;
                        contaPagamento.Total = contaPagamento.Valor;
                        contaPagamento.Situacao = (byte)Models.Financeiro.ContaPagamento.Situacoes.Pago;
                        contaPagamento.Data = dataPagamento;
                        contaPagamento.ContaFinanceiraID = contaFinanceiraId;
                        contaPagamento.PagamentoID = pagamento.ID;
                        contaPagamento.FormaPagamentoID = formaPagamentoId;
                        conta.ContaPagamento.Add(contaPagamento);

                        // A fully paid payable has every one of its cost splits marked as fully
                        // paid.
                        if (conta.Situacao == (int)Models.Financeiro.Conta.Situacoes.Recebida)
                        {
                            foreach (var rateio in conta.ContaRateio)
                                rateio.ValorPago = rateio.Valor;
                        }
                        else
                        {
                            // For a partial payment, pago is spread over the cost splits in their
                            // order, skipping splits already fully paid; splits of 60 and 40 with
                            // nothing paid and pago 70 give 60 to the first and 10 to the second.
                            var totalParcial = pago;

                            foreach (var rateio in conta.ContaRateio)
                            {
                                if (totalParcial > 0)
                                {
                                    if (rateio.ValorPago == rateio.Valor)
                                        continue;

                                    // A split that is already partly paid is topped up: if the
                                    // remainder fits, all of it goes to this split; otherwise the
                                    // split is filled and the excess moves on to the next.
                                    if (rateio.ValorPago > 0)
                                    {
                                        if (rateio.Valor == (rateio.ValorPago + totalParcial)) //Pago em vez do valor do rateio ja ta recebido
                                        {
                                            rateio.ValorPago = rateio.ValorPago + totalParcial;
                                            totalParcial = totalParcial - totalParcial;
                                        }
                                        else if (rateio.Valor > (rateio.ValorPago + totalParcial)) //Valor de rateio maior que o ja recebido mais o que agora esta recebendo
                                        {
                                            rateio.ValorPago = rateio.ValorPago + totalParcial;
                                            totalParcial = totalParcial - totalParcial;
                                        }
                                        else if (rateio.Valor < (rateio.ValorPago + totalParcial)) //Valor do rateio menor que o valor que ta recebendo
                                        {
                                            // This branch takes from the remaining totalParcial.
                                            // The next uses contaPagamento.Total, the whole
                                            // amount paid on this payable.
                                            totalParcial = totalParcial - rateio.Valor + rateio.ValorPago;
                                            rateio.ValorPago = rateio.Valor;
                                        }
                                        else if (rateio.Valor > (rateio.ValorPago + contaPagamento.Total))  //Valor do rateio maior que o valor que ta recebendo
                                        {
                                            totalParcial = Math.Abs(contaPagamento.Total - rateio.Valor + rateio.ValorPago);
                                            rateio.ValorPago = rateio.Valor;
                                        }
                                    }
                                    else
                                    {
                                        // An unpaid split takes the whole remainder when that does
                                        // not exceed its value, and otherwise takes its full
                                        // value, passing the rest on.
                                        if (rateio.Valor == totalParcial)
                                        {
                                            rateio.ValorPago = totalParcial;
                                            totalParcial = totalParcial - totalParcial;
                                        }
                                        else if (rateio.Valor > totalParcial)
                                        {
                                            rateio.ValorPago = totalParcial;
                                            totalParcial = totalParcial - totalParcial;
                                        }
                                        else if (rateio.Valor < contaPagamento.Total)
                                        {
                                            rateio.ValorPago = rateio.Valor;
                                            totalParcial = totalParcial - rateio.Valor;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Money left after all payables becomes the bill's Saldo: valor 200 over
                    // balances of 100 and 80 leaves 20, which a later payment for the following
                    // month reads as carried credit.
                    fatura.Saldo = valorPagamento;
                    fatura.PagamentoID = pagamento.ID;
                    
                    var repConferencia = new ConferenciaRepository(context);
                    // The reconciliation entry on the cash account records ValorPago for this
                    // payment; the shown code passes 2 here, while Estornar passes 4.
                    var conferencia = repConferencia.CarregarDados(contaFinanceiraId, 2, fatura.ValorPago, pagamento.ID, "Contas a Pagar de Cartão de Crédito", usuario, dataPagamento);
                    context.Conferencia.Add(conferencia);

                    // The new bill is added through the base repository's Novo only after all its
                    // items are attached, and the commit follows.
                    Novo(fatura);
                    
                    dbContextTransaction.Commit();
                }
                catch (Exception e)
                {
                    // Any failure, including the validation throws above, is rethrown as a plain
                    // Exception with a message built from the original; the transaction is
                    // disposed without Commit, so nothing written inside it is kept.
                    throw new Exception(InnerException.Exception(e, false));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// id may point to any bill of the month, because every non-cancelled bill sharing its card
        /// and Competencia month is reversed together.
        /// </summary>
        public void Estornar(long id, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var repAutorizacao = new AutorizacaoRepository(context);
                    if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/CartaoCredito/Estornar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");


                    var cartaoCreditoFatura = ObterPorId(id);

                    if (cartaoCreditoFatura == null || cartaoCreditoFatura.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Fatura não encontrada");

                    var faturas = GetFaturasCompetenciaCartaoCredito(cartaoCreditoFatura.Competencia, cartaoCreditoFatura.CartaoCreditoID, cartaoCreditoFatura.EmpresaID);

                    int qtdeContas = 0;
                    // qtdeContas counts bill items across those bills; two bills with 2 and 3
                    // items give 5.
                    foreach (var fatura in faturas)
                        qtdeContas += fatura.CartaoCreditoFaturaItem.Count;




                    var estorno = new Models.Financeiro.Estorno();
                    estorno.Inclusao = DateTime.Now;
                    estorno.Edicao = DateTime.Now;
                    estorno.GUID = Guid.NewGuid();
                    estorno.EmpresaID = cartaoCreditoFatura.EmpresaID;
                    estorno.EstabelecimentoID = usuario.EstabelecimentoID;
                    estorno.Tipo = 1; //Cartao de Crédito
                    estorno.Motivo = "Estorno de Cartão de Crédito";
                    estorno.QtdeContas = (byte)qtdeContas;
                    estorno.UsuarioAutorizacaoID = usuario.Id;
                    context.Estorno.Add(estorno);
                    // Saved first so that estorno.ID has a value when it is stamped on each
                    // reversed ContaPagamento and on the Conferencia entries.
                    context.Save();


                    foreach (var fatura in faturas)
                    {
                        // A bill without a payment link cannot be reversed here; the throw aborts
                        // the whole reversal, including the Estorno saved above, because the
                        // transaction is not committed.
                        if (fatura.PagamentoID == null)
                            throw new Exception("Essa Fatura foi criada antes da criação do estorno, por isso não é permitido estornar por aqui");

                        fatura.Situacao = 3; //Cancelado

                        // The payment is found through the bill's PagamentoID and marked as
                        // cancelled.
                        var pagamento = context.Pagamento.Where(f => f.ID == fatura.PagamentoID.Value).FirstOrDefault();
                        pagamento.Situacao = (byte)Models.Financeiro.Pagamento.Situacoes.Cancelado;

                        // Every payment entry written for that payment is processed, and its
                        // payable is reached through the Conta navigation property.
                        var pagamentosItens = context.ContaPagamento.Where(w => w.PagamentoID == fatura.PagamentoID.Value);
                        foreach (var contaPagamento in pagamentosItens)
                        {
                            // Reopens the payable as Em Aberto and takes the reversed amount back
                            // off its cost splits, last split first, as Pagar filled them in order.
                            contaPagamento.Conta.Situacao = 0;//Em Aberto
                            var valorEstornar = contaPagamento.Total;
                            // With splits of 60 (60 paid) and 40 (10 paid) and a Total of 70, the
                            // last split gives back 10 and the first gives back 60, leaving both
                            // at zero.
                            foreach (var rateio in contaPagamento.Conta.ContaRateio.Reverse())
                            {
                                var devolver = Math.Min(valorEstornar, rateio.ValorPago);
                                rateio.ValorPago -= devolver;
                                valorEstornar -= devolver;
                            }
                            // The entries are kept and flagged as reversed with the Estorno, the
                            // user and the date, rather than deleted.
                            contaPagamento.Situacao = 4; //Estornado
                            contaPagamento.EstornoID = estorno.ID;
                            contaPagamento.UsuarioEstornoID = usuario.Id;
                            contaPagamento.EstornoData = estorno.Inclusao;
                        }

                        var repConferencia = new ConferenciaRepository(context);
                        // One reconciliation entry is written per bill, dated with the bill's
                        // payment date and carrying its ValorPago.
                        var conferencia = repConferencia.CarregarDados(fatura.ContaFinanceiraID, 4, fatura.ValorPago, estorno.ID, "Estorno de Cartão de Crédito", usuario, fatura.DataPagamento);
                        context.Conferencia.Add(conferencia);
                    }

                    // The tracked changes on bills, payments, payables and splits are written in
                    // one call before the commit.
                    context.SaveChangesBasic();

                    dbContextTransaction.Commit();
                }
                catch (Exception e)
                {
                    throw new Exception(InnerException.Exception(e, false));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }


    }
}
