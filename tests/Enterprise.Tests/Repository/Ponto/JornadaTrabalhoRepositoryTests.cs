/*
 * Stores a month's JornadaTrabalho for one person with one item whose Dia holds 08:15:42.
 * ObterRegistrosPorData is then asked for 14:00 of the same day and must return a non-null result.
 * So the day has to be found even though the stored time and the asked time differ and neither is
 * midnight.
 */
using System;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Models.Ponto;
using Models.Seguranca;
using Repository.Ponto;
using Xunit;

namespace Enterprise.Tests.Repository.Ponto
{
    [Collection("TillDatabase")]
    public class JornadaTrabalhoRepositoryTests
    {
        public JornadaTrabalhoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void ObterRegistrosPorData_acha_o_dia_gravado_com_a_hora_da_batida()
        {
            // The user is never saved. Its company and person IDs are filled in inside the first
            // context and are only there to tell the repository whose record to look up.
            var usuario = new Usuario();
            using (var ctx = new EntitiesContext())
            {
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Empresa do ponto" });
                ctx.SaveChanges();
                var pessoa = ctx.Pessoa.Add(new Pessoa { Nome = "Colaborador", EmpresaID = empresa.ID });
                var horario = ctx.Horario.Add(new Horario { Nome = "Comercial", EmpresaID = empresa.ID });
                ctx.SaveChanges();
                // As RegistrarPonto files the day's first punch: Dia holds the time of the punch.
                var jornada = ctx.JornadaTrabalho.Add(new JornadaTrabalho { EmpresaID = empresa.ID, PessoaID = pessoa.ID, HorarioID = horario.ID, Competencia = new DateTime(2026, 3, 1) });
                jornada.JornadaTrabalhoItem.Add(new JornadaTrabalhoItem { Dia = new DateTime(2026, 3, 17, 8, 15, 42) });
                ctx.SaveChanges();
                usuario.EmpresaID = empresa.ID; usuario.PessoaID = pessoa.ID;
            }

            using (var ctx = new EntitiesContext())
                Assert.NotNull(new JornadaTrabalhoRepository(ctx).ObterRegistrosPorData(new DateTime(2026, 3, 17, 14, 0, 0), usuario));
        }
    }
}
