/*
 * Checks the Conta balance, status reconciliation, fine and interest rules against hand-worked
 * numbers. NovaConta builds an account due on a fixed date, with payments of chosen situation and
 * value. Saldo counts only paid payments, and the fine and interest cases take that balance as
 * their base.
 */
using System;
using Enumerador.Financeiro;
using Models.Financeiro;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class ContaTests
    {
        private static readonly DateTime Vencimento = new DateTime(2026, 3, 10);

        /// <summary>
        /// Each tuple becomes one ContaPagamento with the given situation and value; an empty list
        /// leaves the account with no payments.
        /// </summary>
        private static Conta NovaConta(decimal total, params (byte situacao, decimal valor)[] pagamentos)
        {
            var conta = new Conta { Total = total, Vencimento = Vencimento };
            foreach (var p in pagamentos)
                conta.ContaPagamento.Add(new ContaPagamento { Situacao = p.situacao, Valor = p.valor });
            return conta;
        }

        [Fact]
        public void Saldo_desconta_so_os_pagamentos_pagos()
        {
            var conta = NovaConta(100m,
                ((byte)ContaPagamentoSituacao.Pago, 30m),
                ((byte)ContaPagamentoSituacao.Estornada, 50m),
                ((byte)ContaPagamentoSituacao.Aberto, 10m));

            // From 100 only the Pago 30 is subtracted; the reversed 50 and the open 10 are
            // ignored, giving 70.
            Assert.Equal(70m, conta.Saldo());
        }

        /// <summary>
        /// Paying 100 of 100 gives Pago, paying 40 gives Amortizado, and an Amortizado account with
        /// nothing paid drops back to Aberto. A Cancelado account stays Cancelado even when fully
        /// paid.
        /// </summary>
        [Theory]
        [InlineData(ContaSituacao.Aberto, 100, ContaSituacao.Pago)]
        [InlineData(ContaSituacao.Aberto, 40, ContaSituacao.Amortizado)]
        [InlineData(ContaSituacao.Amortizado, 0, ContaSituacao.Aberto)]
        [InlineData(ContaSituacao.Cancelado, 100, ContaSituacao.Cancelado)]
        public void Conferir_da_a_situacao_pelos_pagamentos(ContaSituacao atual, int pago, ContaSituacao esperada)
        {
            var conta = NovaConta(100m, ((byte)ContaPagamentoSituacao.Pago, pago));
            conta.Situacao = (byte)atual;

            Assert.Equal((byte)esperada, conta.Conferir());
        }

        // Balance 150 (200 less 50 paid); fine reference 2; 3 grace days.
        [Theory]
        [InlineData(TipoValor.Porcentagem, 3, false, 0)]
        [InlineData(TipoValor.Porcentagem, 4, false, 3)]
        [InlineData(TipoValor.Valor, 4, false, 2)]
        [InlineData(TipoValor.Porcentagem, 1, true, 3)]
        public void GetMulta_apos_a_carencia_percentual_do_saldo_ou_valor_fixo(TipoValor tipo, int diasAtraso, bool ignorarCarencia, double esperado)
        {
            var conta = NovaConta(200m, ((byte)ContaPagamentoSituacao.Pago, 50m));
            conta.DescontoEncargo = new DescontoEncargo { MultaTipo = (byte)tipo, MultaReferencia = 2m, MultaDiasCarencia = 3 };

            // Two percent of 150 is 3. Three days late is still inside the grace period, so 0.
            // Four days gives 3, or the fixed 2 for the value type. One day with grace ignored
            // gives 3. The extra 15 hours do not turn the third day into a fourth.
            Assert.Equal((decimal)esperado, conta.GetMulta(Vencimento.AddDays(diasAtraso).AddHours(15), ignorarCarencia));
        }

        // Balance 1000; mora reference 1 a day; 2 grace days.
        [Theory]
        [InlineData(TipoValor.Porcentagem, false, 2, false, 0)]
        [InlineData(TipoValor.Porcentagem, false, 0, true, 0)]
        [InlineData(TipoValor.Porcentagem, false, 1, true, 10)]
        [InlineData(TipoValor.Porcentagem, false, 10, false, 100)]
        [InlineData(TipoValor.Porcentagem, true, 10, false, 104.62)]
        [InlineData(TipoValor.Valor, true, 10, false, 10)]
        public void GetJuros_por_dia_de_atraso_simples_composto_ou_fixo(TipoValor tipo, bool composto, int diasAtraso, bool ignorarCarencia, double esperado)
        {
            var conta = NovaConta(1000m);
            conta.DescontoEncargo = new DescontoEncargo { MultaValorMoraTipo = (byte)tipo, JurosComposto = composto, MultaValorMoraReferencia = 1m, MultaDiasCarencia = 2 };

            // Simple interest at 1% of 1000 is 10 per day, counted from the due date. Two days
            // within grace gives 0. One day with grace ignored gives 10, and ten days gives 100.
            // Compound gives 1000 × (1.01^10 − 1) ≈ 104.62, while the fixed value over ten days is
            // 10.
            Assert.Equal((decimal)esperado, conta.GetJuros(Vencimento.AddDays(diasAtraso), ignorarCarencia, true));
        }

        [Fact]
        public void GetJuros_so_arredonda_aos_centavos_quando_pedido()
        {
            var conta = NovaConta(1000m);
            conta.DescontoEncargo = new DescontoEncargo { MultaValorMoraTipo = (byte)TipoValor.Porcentagem, JurosComposto = true, MultaValorMoraReferencia = 1m };

            // The last argument is false here, so the compound result keeps its extra decimals:
            // 104.6221 to four places instead of 104.62.
            var juros = conta.GetJuros(Vencimento.AddDays(10), false, false);

            Assert.NotEqual(104.62m, juros);
            Assert.Equal(104.6221m, Math.Round(juros, 4));
        }
    }
}
