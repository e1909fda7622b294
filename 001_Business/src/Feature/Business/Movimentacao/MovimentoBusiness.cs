/*
 * Checks the money totals of a Movimento. ValidaInconsistencaMovimentoSaida returns true when the
 * header's freight, discount, surcharge or total disagrees with the sums of its items.
 * ValidaFecharVenda compares payments with the total when a sale is closed and adjusts cash
 * payments and small differences in place. ValidaSeAdiantamentoEMaiorQueOsItens rejects paid
 * advances above the items' total. The two validators report problems through a
 * GenericSimpleResult and catch exceptions.
 */
using Infra.Resource;
using Models.Financeiro;
using Models.Movimentacao;
using System;
using System.Linq;

namespace Feature.Business.Movimentacao
{
    public class MovimentoBusiness
    {
        public static bool ValidaInconsistencaMovimentoSaida(Movimento movimento)
        {
            // Each item amount is rounded to two places before summing, and the sum is rounded
            // again, so per-item cents drive the result rather than the unrounded products.
            var soma_total_itens = Math.Round(movimento.MovimentoItem.Sum(x => Math.Round(x.Valor * x.Qde, 2)), 2);
            var soma_frete_itens = Math.Round(movimento.MovimentoItem.Sum(x => Math.Round(x.Frete, 2)), 2);
            var soma_desconto_itens = Math.Round(movimento.MovimentoItem.Sum(x => Math.Round(x.Desconto, 2)), 2);
            var soma_acrescimo_itens = Math.Round(movimento.MovimentoItem.Sum(x => Math.Round(x.Acrescimo, 2)), 2);
            var soma_valor_total_itens = Math.Round(movimento.MovimentoItem.Sum(x => Math.Round(x.ValorTotal, 2)), 2);

            var soma = Math.Round(soma_total_itens + soma_frete_itens + soma_acrescimo_itens - soma_desconto_itens, 2);

            var inconsistencia =
                (movimento.Frete != soma_frete_itens) ||
                (movimento.Desconto != soma_desconto_itens) ||
                (movimento.Acrescimo != soma_acrescimo_itens) ||
                soma_valor_total_itens != soma;

            // The header total is compared only once the item sums agree with each other and with
            // the header's freight, discount and surcharge. Example: one item with Valor 10, Qde
            // 2, Frete 1, Desconto 0.5 and ValorTotal 20.5 gives soma 20.5. A header with SubTotal
            // 20, Frete 1, Acrescimo 0 and Desconto 0.5 matches it, so the method returns false.
            if (!inconsistencia)
            {
                var totalMovimento = movimento.SubTotal + movimento.Frete + movimento.Acrescimo - movimento.Desconto;

                inconsistencia = soma != totalMovimento;
            }

            return inconsistencia;
        }

        public static GenericSimpleResult ValidaFecharVenda(Models.Movimentacao.Movimento movimento)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                var totalPagamento = movimento.MovimentoFormaPagamento.Sum(x => x.Valor);
                if (totalPagamento > movimento.Total)
                {
                    // Change is taken from cash payments: a Dinheiro payment larger than the
                    // excess is reduced by that excess in place. Example: a Total of 100 paid with
                    // 120 in cash leaves the cash payment at 100.
                    foreach (var item in movimento.MovimentoFormaPagamento)
                    {
                        FormaPagamento formaPagamento = item.FormaPagamento ?? item.FormaPagamentoPDV;

                        if (formaPagamento != null && formaPagamento.Tipo == (byte)Models.Enums.FormasPagamentoTipo.Dinheiro)
                        {
                            var dif = totalPagamento - movimento.Total;

                            if (dif < item.Valor)
                            {
                                item.Valor -= dif;
                                totalPagamento -= dif;
                            }
                        }
                    }

                    // An excess of up to 0.05 that remains after the cash adjustment is absorbed
                    // by raising movimento.Total, so the model's total changes.
                    var diferenca = totalPagamento - movimento.Total;

                    if (diferenca <= 0.05M && diferenca > decimal.Zero)
                    {
                        movimento.Total += diferenca;
                    }

                    if (totalPagamento > movimento.Total)
                    {
                        result.Message = $"Total do Pagamentos {totalPagamento.ToString("N")} diferente do Total do Movimento {movimento.Total.ToString("N")}";
                        return result;
                    }
                }
                else if (totalPagamento < movimento.Total)
                {
                    // A shortfall of up to 0.03 is accepted, but only the local sum is raised and
                    // the model is not changed. Example: a Total of 50 paid with 49.98 passes,
                    // while 49.96 fails.
                    var diferenca = movimento.Total - totalPagamento;

                    if (diferenca <= 0.03M && diferenca > decimal.Zero)
                    {
                        totalPagamento += diferenca;
                    }

                    if (totalPagamento < movimento.Total)
                    {
                        result.Message = $"Total do Pagamentos {totalPagamento.ToString("N")} é menor que o Total do Movimento {movimento.Total.ToString("N")}";
                        return result;
                    }
                }

                result.Success = true;
            }
            catch(Exception ex)
            {
                result.Message = InnerException.Exception(ex);
            }

            return result;
        }

        public static GenericSimpleResult ValidaSeAdiantamentoEMaiorQueOsItens(Movimento movimento)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            // The result starts as a success, so only an excess beyond the tolerance or an
            // exception makes it fail.
            result.Success = true;

            try
            {
                var totalpagamento = movimento.MovimentoFormaPagamento.Where(w => w.Pago).Sum(x => x.Valor);
                var totaloitens = movimento.MovimentoItem.Sum(s => s.ValorTotal);

                // Only payments marked Pago count, and an excess of up to 0.03 is tolerated. Items
                // totalling 100 accept 100.03 paid but reject 100.04.
                if (totalpagamento > totaloitens && totalpagamento - totaloitens > 0.03M)
                {
                    result.Message = $"Valor Adiantamento não pode ser maior que o total do movimento";
                    result.Success = false;
                }
            }
            catch(Exception ex)
            {
                result.Message = InnerException.Exception(ex);
                result.Success = false;
            }

            return result;
        }
    }
}
