/*
 * Tests the pure rules of LicencaRepository that read only the licence object passed in. These
 * rules are the active modules for today and which licence period counts. Module and period dates
 * are set relative to DateTime.Now, so the tests stay valid on any day they run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Enumerador.dbo;
using Models;
using Models.Gerencia;
using Repository.Gerencia;
using Xunit;

namespace Enterprise.Tests.Repository.Gerencia
{
    public class LicencaRepositoryTests
    {
        private static LicencaRepository Repositorio()
        {
            // The rules below read only the licence handed to them; nothing reaches the database.
            return new LicencaRepository(new EntitiesContext(new SqlConnection(), false));
        }

        /// <summary>
        /// A module whose range is given in days from now. A null end leaves Conclusao null,
        /// meaning no end date.
        /// </summary>
        private static LicencaModulo Modulo(ModuloID modulo, int inicioDias, int? fimDias)
        {
            return new LicencaModulo
            {
                ModuloID = (short)modulo,
                Inicio = DateTime.Now.AddDays(inicioDias),
                Conclusao = fimDias.HasValue ? DateTime.Now.AddDays(fimDias.Value) : (DateTime?)null
            };
        }

        [Fact]
        public void Modulos_ativos_sao_os_do_periodo_de_hoje_e_o_administrativo_sempre()
        {
            // BI started 30 days ago with no end, and CRM ends in 10 days, so both are active.
            // Financeiro ended yesterday and Fiscal starts in 5 days, so neither is active.
            var licenca = new Licenca
            {
                LicencaModulo = new List<LicencaModulo>
                {
                    Modulo(ModuloID.BI, -30, null),
                    Modulo(ModuloID.CRM, -30, 10),
                    Modulo(ModuloID.Financeiro, -30, -1),
                    Modulo(ModuloID.Fiscal, 5, null),
                }
            };

            var modulos = Repositorio().GetModulosAtivos(1, licenca);

            // Administrativo is active even though the licence lists no module for it.
            Assert.True(modulos.Administrativo);
            Assert.True(modulos.BI);
            Assert.True(modulos.CRM);
            Assert.False(modulos.Financeiro);
            Assert.False(modulos.Fiscal);
            // The string form begins with "1;" and then lists the byte code of each active module
            // followed by ";".
            Assert.Equal("1;" + (byte)ModuloID.BI + ";" + (byte)ModuloID.CRM + ";", Repositorio().GetModulosAtivosComRetornoString(1, licenca));
        }

        [Fact]
        public void Periodo_da_licenca_de_teste_e_o_ultimo_e_das_outras_o_vigente()
        {
            var antigo = new LicencaPeriodo { ID = 1, Inicio = DateTime.Now.AddMonths(-2), Conclusao = DateTime.Now.AddMonths(-1) };
            var vigente = new LicencaPeriodo { ID = 2, Inicio = DateTime.Now.AddMonths(-1), Conclusao = DateTime.Now.AddMonths(1) };
            var futuro = new LicencaPeriodo { ID = 3, Inicio = DateTime.Now.AddMonths(1), Conclusao = null };
            var periodos = new List<LicencaPeriodo> { antigo, vigente, futuro };

            // For Tipo 0 the last period in the list wins, even though it has not started yet. For
            // Tipo 1 the result is the period whose range contains now.
            Assert.Same(futuro, Repositorio().GetLicencaPeriodo(new Licenca { Tipo = 0, LicencaPeriodo = periodos }));
            Assert.Same(vigente, Repositorio().GetLicencaPeriodo(new Licenca { Tipo = 1, LicencaPeriodo = periodos }));
            // When no period covers today, the result for Tipo 1 is null.
            Assert.Null(Repositorio().GetLicencaPeriodo(new Licenca { Tipo = 1, LicencaPeriodo = new List<LicencaPeriodo> { antigo } }));
        }
    }
}
