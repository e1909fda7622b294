/*
 * Tests GetParcelas. It splits a total into instalments using the rules of a payment condition
 * reached through a payment method. It fails with a message when fixed amounts exceed the total,
 * and fails with no instalments when the condition is not linked to the method. Each test builds
 * the method and condition in memory with Forma and passes them in directly instead of seeding
 * rows.
 */
using System;
using Enumerador.Financeiro;
using Models;
using Models.Financeiro;
using Repository.Financeiro;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    public class CondicaoPagamentoRepositoryTests
    {
        /// <summary>
        /// Fixed base date. The tests check due dates as offsets in days from it.
        /// </summary>
        private static readonly DateTime Data = new DateTime(2026, 3, 10);

        /// <summary>
        /// Builds a FormaPagamento linked to one condition whose instalment rules are given in
        /// order as (type, parameter, days). The link carries the condition's ID, and the tests
        /// pass that ID or another one as the last argument of GetParcelas.
        /// </summary>
        private static FormaPagamento Forma(int condicaoId, params (ParcelaTipo tipo, decimal parametro, short dias)[] regras)
        {
            var condicao = new CondicaoPagamento { ID = condicaoId };
            foreach (var r in regras)
                condicao.CondicaoPagamentoParcela.Add(new CondicaoPagamentoParcela { Tipo = (byte)r.tipo, Parametro = r.parametro, NumeroDias = r.dias });
            var forma = new FormaPagamento();
            forma.FormaPagamentoCondicaoPagamento.Add(new FormaPagamentoCondicaoPagamento { CondicaoPagamentoID = condicaoId, CondicaoPagamento = condicao });
            return forma;
        }

        private static CondicaoPagamentoRepository Repositorio()
        {
            return new CondicaoPagamentoRepository(new EntitiesContext("Host=sem-banco"));
        }

        [Fact]
        public void GetParcelas_percentual_e_saldo_somam_o_total_com_vencimentos_por_dias()
        {
            // With a total of 1000, the 30 percent rule gives 300 and the fixed rule gives 100.
            // The balance rule takes the rest, 1000 - 300 - 100 = 600, due 30 days after Data.
            var forma = Forma(7, (ParcelaTipo.Percentual, 30m, 0), (ParcelaTipo.ValorFixo, 100m, 15), (ParcelaTipo.Saldo, 0m, 30));

            var r = Repositorio().GetParcelas(Data, 1000m, forma, 7);

            Assert.True(r.Success);
            Assert.Equal(new[] { 300m, 100m, 600m }, r.Result.ConvertAll(p => p.Valor));
            Assert.Equal(new byte[] { 1, 2, 3 }, r.Result.ConvertAll(p => p.Parcela));
            Assert.Equal(Data.AddDays(30), r.Result[2].Vencimento);
        }

        [Fact]
        public void GetParcelas_valor_fixo_maior_que_o_total_para_com_mensagem()
        {
            // A fixed amount of 80 against a total of 50 must stop with the message instead of
            // producing a negative balance.
            var r = Repositorio().GetParcelas(Data, 50m, Forma(7, (ParcelaTipo.ValorFixo, 80m, 0)), 7);

            Assert.False(r.Success);
            Assert.Contains("maior que o valor da parcela", r.Message);
        }

        [Fact]
        public void GetParcelas_condicao_fora_da_forma_de_pagamento_nao_gera_parcelas()
        {
            // Condition 8 is not linked to the method built with 7, so the result fails with an
            // empty list rather than null.
            var r = Repositorio().GetParcelas(Data, 50m, Forma(7, (ParcelaTipo.Saldo, 0m, 0)), 8);

            Assert.False(r.Success);
            Assert.Empty(r.Result);
        }

        [Fact]
        public void GetParcelas_valores_fixos_que_somados_passam_do_total_param_com_mensagem()
        {
            // Each fixed amount alone fits in 1000, but together they reach 1200. The check must
            // therefore apply to the running sum, not to each rule by itself.
            var forma = Forma(7, (ParcelaTipo.ValorFixo, 600m, 0), (ParcelaTipo.ValorFixo, 600m, 30), (ParcelaTipo.Saldo, 0m, 60));

            var r = Repositorio().GetParcelas(Data, 1000m, forma, 7);

            Assert.False(r.Success);
            Assert.Contains("maior que o valor da parcela", r.Message);
        }
    }
}
