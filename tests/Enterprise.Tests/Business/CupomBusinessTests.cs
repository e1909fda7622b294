/*
 * Tests the coupon checks of CupomBusiness.ValidaCupom. Each test starts from a coupon valid on
 * all seven weekdays, adds one restriction (establishment list, validity period, weekday,
 * neighbourhood or participant), and then asserts Success or the exact Message of the result.
 * Parametros always passes establishment 1, so any coupon whose establishment list leaves out 1 is
 * refused.
 */
using Business.Movimentacao;
using Models.dbo;
using Models.Movimentacao;
using System;
using ViewModels.Movimentacao;
using Xunit;

namespace Enterprise.Tests.Business
{
    public class CupomBusinessTests
    {
        // 2026-12-13 is a Sunday.
        private static readonly DateTime Domingo = new DateTime(2026, 12, 13, 12, 0, 0);

        private static Cupom CupomTodosOsDias()
        {
            // With every weekday flag set, the weekday check never refuses on its own, so each
            // test can clear a single flag or add a single restriction and see only that rule act.
            return new Cupom { Domingo = true, SegundaFeira = true, TercaFeira = true, QuartaFeira = true, QuintaFeira = true, SextaFeira = true, Sabado = true };
        }

        private static CupomParametrosViewModel Parametros(DateTime dataHora, long pessoaId = 0, string bairro = null)
        {
            // PessoaId defaults to 0 and Bairro to null; the participant test shows that 0 does
            // not restrict by participant.
            return new CupomParametrosViewModel { EstabelecimentoId = 1, DataHora = dataHora, PessoaId = pessoaId, Bairro = bairro };
        }

        [Fact]
        public void Cupom_sem_restricoes_vale()
        {
            Assert.True(CupomBusiness.ValidaCupom(CupomTodosOsDias(), Parametros(Domingo)).Success);
        }

        [Fact]
        public void Estabelecimento_fora_da_lista_e_recusado()
        {
            var cupom = CupomTodosOsDias();
            // Only establishment 2 is listed, so establishment 1 from Parametros is refused. A
            // non-empty list therefore restricts.
            cupom.CupomEstabelecimento.Add(new CupomEstabelecimento { EstabelecimentoID = 2 });

            Assert.Equal("Cupom não pode ser aplicado nesse estabelecimento", CupomBusiness.ValidaCupom(cupom, Parametros(Domingo)).Message);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void Periodo_de_validade_inclusivo(int minutosAposFim, bool valido)
        {
            var cupom = CupomTodosOsDias();
            cupom.TemPeriodoValidade = true;
            cupom.TemPeriodoValidadeInicio = Domingo.AddDays(-1);
            cupom.TemPeriodoValidadeFim = Domingo;

            var result = CupomBusiness.ValidaCupom(cupom, Parametros(Domingo.AddMinutes(minutosAposFim)));

            Assert.Equal(valido, result.Success);
        }

        [Fact]
        public void Periodo_sem_fim_nao_restringe()
        {
            var cupom = CupomTodosOsDias();
            cupom.TemPeriodoValidade = true;
            // The start is set one day after the tested time and no end is set, yet the coupon
            // still passes.
            cupom.TemPeriodoValidadeInicio = Domingo.AddDays(1);

            Assert.True(CupomBusiness.ValidaCupom(cupom, Parametros(Domingo)).Success);
        }

        [Fact]
        public void Dia_da_semana_desmarcado_e_recusado()
        {
            var cupom = CupomTodosOsDias();
            cupom.Domingo = false;

            // The refusal message names the weekday in Portuguese.
            Assert.Equal("Cupom não é válido para o dia de domingo", CupomBusiness.ValidaCupom(cupom, Parametros(Domingo)).Message);
        }

        [Fact]
        public void Bairro_compara_sem_caixa()
        {
            var cupom = CupomTodosOsDias();
            cupom.CupomBairro.Add(new CupomBairro { Bairro = new Bairro { Nome = "Centro" } });

            // "Centro" matches "CENTRO", so the neighbourhood is compared without regard to case.
            // A neighbourhood not on the list is refused with its own message.
            Assert.True(CupomBusiness.ValidaCupom(cupom, Parametros(Domingo, bairro: "CENTRO")).Success);
            Assert.Equal("Cupom não pode ser aplicado nesse bairro", CupomBusiness.ValidaCupom(cupom, Parametros(Domingo, bairro: "Aldeota")).Message);
        }

        [Fact]
        public void Participante_so_restringe_quando_informado()
        {
            var cupom = CupomTodosOsDias();
            cupom.CupomPessoa.Add(new CupomPessoa { PessoaID = 7 });

            // Participant 0 passes even though the list holds only 7. The listed 7 passes, and 8
            // is refused.
            Assert.True(CupomBusiness.ValidaCupom(cupom, Parametros(Domingo, pessoaId: 0)).Success);
            Assert.True(CupomBusiness.ValidaCupom(cupom, Parametros(Domingo, pessoaId: 7)).Success);
            Assert.Equal("Cupom não pode ser aplicado nesse participante", CupomBusiness.ValidaCupom(cupom, Parametros(Domingo, pessoaId: 8)).Message);
        }
    }
}
