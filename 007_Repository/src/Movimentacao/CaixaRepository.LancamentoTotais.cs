/*
 * Records a single cash-register entry as a fully paid account and computes the cash totals of a
 * register session. Lancamento validates the account, can check the cash on hand, then saves in
 * order the account with one allocation, a paid payment, and a payment link to the register, all
 * in one database transaction. VerificarSangria, TotalDinheiro, TotalSangrias, TotalSuprimentos
 * and TotalSaldoInicialDinheiro each query payments, transfers or opening values for one Caixa.
 * Each one finds the company's cash payment method on its own, where it needs one.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.Linq;
using System.Transactions;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        /// <summary>
        /// Any failure before Commit leaves the transaction uncommitted. The catch throws a new
        /// Exception whose message is built by InnerException.Exception from the original error.
        /// </summary>
        public void Lancamento(Conta conta, Caixa caixa, Usuario usuario, bool validaCentroResultado = true, bool validaSaldoDinheiro = true)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (conta.PlanoContaID == null)
                        throw new Exception("Campo Plano de Conta Obrigatório");
                    if (conta.Total == 0)
                        throw new Exception("Valor tem que ser maior que zero");

                    // The account always gets exactly one allocation, which carries the plan
                    // account and the full total.
                    var contaRateio = new ContaRateio()
                    {
                        PlanoContaID = conta.PlanoContaID.Value
                    };
                    // The result centre is required only when Tipo is 1 and validaCentroResultado
                    // is true. If either is not so, the allocation is left without a result
                    // centre.
                    if (conta.Tipo == 1 && validaCentroResultado)
                    {
                        if (conta.CentroResultadoID == null)
                            throw new Exception("Campo Centro de Resultado Obrigatório");
                        contaRateio.CentroResultadoID = conta.CentroResultadoID.Value;
                    }
                    if (conta.FormaPagamentoID == 0)
                        throw new Exception("Campo Forma Pagamento Obrigatório");

                    // Valida Valor no Caixa
                    if (conta.Tipo == 1)
                    {
                        // The balance check runs only for accounts with Tipo 1 paid with a method
                        // whose Tipo is 0, unless validaSaldoDinheiro is false.
                        if (context.FormaPagamento.FirstOrDefault(f => f.ID == conta.FormaPagamentoID).Tipo == 0 && validaSaldoDinheiro)
                        {
                            // A null setting counts the same as false, so the check is enforced
                            // unless the establishment explicitly allows a negative balance.
                            if (usuario.Estabelecimento.PermitirSangriaComValorNegativo == null || !usuario.Estabelecimento.PermitirSangriaComValorNegativo.Value)
                            {
                                // Transfers out of the register's financial account are subtracted
                                // from the balance. DefaultIfEmpty(0) gives 0 when there are none.
                                decimal totalSangria = context.TransferenciaConta.AsNoTracking().Where(w => w.CaixaID != null && w.CaixaID.Value == caixa.ID && w.EmpresaID == usuario.EmpresaID && w.ContaFinanceiraOrigemID == caixa.ContaFinanceiraID).Select(s => s.Valor).DefaultIfEmpty(0).Sum();
                                decimal totalSuprimento = context.TransferenciaConta.AsNoTracking().Where(w => w.CaixaID != null && w.CaixaID.Value == caixa.ID && w.EmpresaID == usuario.EmpresaID && w.ContaFinanceiraDestinoID == caixa.ContaFinanceiraID).Select(s => s.Valor).DefaultIfEmpty(0).Sum();
                                decimal totalInicial = caixa.CaixaValor.Where(w => w.FormaPagamento.Tipo == 0).Select(s => s.ValorInicio).DefaultIfEmpty(0).Sum();

                                decimal totalContaReceber = GetContasPorCaixaTotalDinheiroReceitas(caixa);
                                decimal totalContaPagar = GetContasPorCaixaTotalDinheiroDespesas(caixa);

                                // Example: opening 100, supplies 50, receipts 30, payments 20 and
                                // withdrawals 40 give 120 available. An entry of 130 is rejected,
                                // and an entry of exactly 120 is allowed.
                                decimal totalAberto = totalInicial + totalSuprimento + totalContaReceber - totalContaPagar - totalSangria;

                                if (conta.Total > totalAberto)
                                    throw new Exception("Você não tem esse valor no caixa");
                            }
                        }
                    }

                    contaRateio.EstabelecimentoID = conta.EstabelecimentoID;
                    contaRateio.Valor = conta.Total;
                    contaRateio.ValorPago = conta.Total;
                    conta.ContaRateio.Add(contaRateio);
                    // The forecast payment method is set equal to the method actually used.
                    conta.PrevisaoFormaPagamentoID = conta.FormaPagamentoID;
                    context.Conta.Add(conta);
                    // The account is saved first so that conta.ID is set before the payment item
                    // below reads it.
                    context.Save();

                    // Faz o Pagamento
                    var pagamento = new Pagamento()
                    {
                        EmpresaID = usuario.EmpresaID,
                        Situacao = (byte)Models.Financeiro.Pagamento.Situacoes.Pago,
                        UsuarioAutorizacaoID = usuario.Id,
                        UsuarioCriouID = usuario.Id,
                        DataAutorizacao = conta.Emissao,
                    };
                    var pagamentoItem = new PagamentoItem();
                    pagamento.EstabelecimentoID = caixa.EstabelecimentoID.Value;
                    pagamento.Tipo = conta.Tipo;
                    pagamento.Total = conta.Total;
                    pagamentoItem.ContaID = conta.ID;
                    pagamentoItem.Total = conta.Total;
                    pagamentoItem.Recebido = conta.Total;
                    // The payment header and its single item are both created already in the paid
                    // state, for the full account total.
                    pagamentoItem.Situacao = (byte)Models.Financeiro.Pagamento.Situacoes.Pago;
                    pagamento.PagamentoItem.Add(pagamentoItem);
                    context.Pagamento.Add(pagamento);
                    // The payment is saved before the link is built, because the link reads
                    // pagamento.ID.
                    context.Save();

                    var contaPagamento = new ContaPagamento()
                    {
                        GUID = conta.GUID,
                        Inclusao = DateTime.Now,
                        Edicao = DateTime.Now,
                        FormaPagamentoID = conta.FormaPagamentoID,
                        ContaFinanceiraID = caixa.FrenteCaixa.ContaFinanceiraID,
                        Valor = conta.Total,
                        PagamentoID = pagamento.ID,
                        Data = conta.Emissao,
                        Situacao = (byte)Enumerador.Financeiro.ContaPagamentoSituacao.Pago,
                        Total = conta.Total,
                        CaixaID = caixa.ID
                    };
                    // The link is added through the account's collection, so the SaveChanges below
                    // persists it together with the account.
                    conta.ContaPagamento.Add(contaPagamento);

                    context.SaveChanges();

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns false when the FrenteCaixa threshold is 0 or the company has no cash method.
        /// Otherwise it sums the paid cash payments of this register, limited to the user's company
        /// and establishment.
        /// </summary>
        public bool VerificarSangria(Caixa caixa, Usuario usuario)
        {
            if (caixa.FrenteCaixa.ValorSangria == 0)
                return false;
            var formaPagamentoDinheiro = context.FormaPagamento.FirstOrDefault(x => x.EmpresaID == caixa.EmpresaID && x.Tipo == (byte)Models.Financeiro.FormaPagamento.Type.Dinheiro);
            if (formaPagamentoDinheiro == null)
                return false;
            var total = context.ContaPagamento.Where(x =>
                  x.CaixaID != null
               && x.Conta.EmpresaID == usuario.EmpresaID
               && x.FormaPagamentoID == formaPagamentoDinheiro.ID
               && x.Conta.EstabelecimentoID == usuario.EstabelecimentoID
               && x.CaixaID.Value == caixa.ID
               && x.Situacao == (byte)Enumerador.Financeiro.ContaPagamentoSituacao.Pago).Sum(x => (decimal?)x.Total) ?? 0;
            // The comparison is strict. Example: with a threshold of 500, a total of 500 returns
            // false and 500.01 returns true.
            if (total > caixa.FrenteCaixa.ValorSangria)
                return true;
            return false;
        }

        /// <summary>
        /// Uses the same filter as VerificarSangria, but returns the sum itself.
        /// </summary>
        public decimal TotalDinheiro(Caixa caixa, Usuario usuario)
        {
            var formaPagamentoDinheiro = context.FormaPagamento.FirstOrDefault(x => x.EmpresaID == caixa.EmpresaID && x.Tipo == (byte)Models.Financeiro.FormaPagamento.Type.Dinheiro);
            if (formaPagamentoDinheiro == null)
                return 0;

            var contas = context.ContaPagamento.Where(x =>
                  x.CaixaID != null
               && x.Conta.EmpresaID == usuario.EmpresaID
               && x.FormaPagamentoID == formaPagamentoDinheiro.ID
               && x.Conta.EstabelecimentoID == usuario.EstabelecimentoID
               && x.CaixaID.Value == caixa.ID
               && x.Situacao == (byte)Enumerador.Financeiro.ContaPagamentoSituacao.Pago);
            // Summing a non-nullable decimal over no rows fails in LINQ to Entities, so an empty
            // set returns 0 first.
            if (!contas.Any())
                return 0;
            return contas.Sum(x => x.Total);
        }

        /// <summary>
        /// Sums transfers leaving the FrenteCaixa financial account for this register. Unlike the
        /// check in Lancamento, it does not filter by company.
        /// </summary>
        public decimal TotalSangrias(Caixa caixa, Usuario usuario)
        {
            var contaFinanceira = caixa.FrenteCaixa.ContaFinanceiraID;
            var contas = context.TransferenciaConta.Where(x => x.CaixaID != null && x.CaixaID == caixa.ID && x.ContaFinanceiraOrigemID == contaFinanceira);
            if (!contas.Any())
                return 0;
            return contas.Sum(x => x.Valor);
        }

        /// <summary>
        /// This mirrors TotalSangrias, but sums transfers arriving at the FrenteCaixa financial
        /// account.
        /// </summary>
        public decimal TotalSuprimentos(Caixa caixa, Usuario usuario)
        {
            var contaFinanceira = caixa.FrenteCaixa.ContaFinanceiraID;
            var contas = context.TransferenciaConta.Where(x => x.CaixaID != null && x.CaixaID == caixa.ID && x.ContaFinanceiraDestinoID == contaFinanceira);
            if (!contas.Any())
                return 0;
            return contas.Sum(x => x.Valor);
        }

        /// <summary>
        /// Filters the register's opening values by the cash method's ID in memory, where an empty
        /// Sum yields 0. Lancamento instead filters these values by FormaPagamento.Tipo 0.
        /// </summary>
        public decimal TotalSaldoInicialDinheiro(Caixa caixa, Usuario usuario)
        {
            var formaPagamentoDinheiro = context.FormaPagamento.FirstOrDefault(x => x.EmpresaID == caixa.EmpresaID && x.Tipo == (byte)Models.Financeiro.FormaPagamento.Type.Dinheiro);
            if (formaPagamentoDinheiro == null)
                return 0;
            return caixa.CaixaValor.Where(x => x.FormaPagamentoID == formaPagamentoDinheiro.ID).Sum(x => x.ValorInicio);
        }

    }
}
