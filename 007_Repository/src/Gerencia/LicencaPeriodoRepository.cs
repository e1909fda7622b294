/*
 * Finds or creates the license period covering the current month for a user's company, and looks
 * up the period of a given license that is valid on a given date.
 */
using Infra.Resource;
using Models.Gerencia;
using Models.Seguranca;
using System;
using System.Linq;

namespace Repository.Gerencia
{
    public class LicencaPeriodoRepository : GenericRepository<Models.Gerencia.LicencaPeriodo>
    {
        public LicencaPeriodoRepository(Models.EntitiesContext context) : base(context) {}
        public LicencaPeriodo PeriodoAtual(Models.Seguranca.Usuario usuario)
        {
            // When the company has no license, an empty, unsaved period is returned.
            var licencaAtual = context.Licenca.FirstOrDefault(x=>x.EmpresaID==usuario.EmpresaID);
            if (licencaAtual == null)
                return new Models.Gerencia.LicencaPeriodo();

            // This is the first day of the current month, built as "01/" + month + "/" + year and
            // parsed with the current culture's date format.
            var competenciaAtual = Convert.ToDateTime("01/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString());
            
            // A stored period whose range includes that first day is reused. Otherwise a new
            // period from that day to the month's last day is added through Novo with the user.
            var licencaPeriodoAtual = this.ObterTodos().FirstOrDefault(x => x.LicencaID == licencaAtual.ID && x.Inicio<=competenciaAtual && x.Conclusao>=competenciaAtual);
            if (licencaPeriodoAtual != null)
                return licencaPeriodoAtual;

            licencaPeriodoAtual = new Models.Gerencia.LicencaPeriodo();
            licencaPeriodoAtual.LicencaID = licencaAtual.ID;
            licencaPeriodoAtual.Inicio = competenciaAtual;
            licencaPeriodoAtual.Conclusao = Infra.Resource.Data.ObterUltimoDiaMes(competenciaAtual);
            this.Novo(licencaPeriodoAtual,usuario);
            return licencaPeriodoAtual;            
        }

        public LicencaPeriodo TemLicenca(DateTime data, int empresaId, long licencaId)
        {
            var dataFinal = Convert.ToDateTime(data.ToString("dd/MM/yyyy 00:00:00.000"));//força a data atual cm 00:00:00.000
            // The comparison uses data.Date, so the time of day is ignored. A null Conclusao
            // counts as open-ended, and null is returned when no period matches.
            var licenca = context.LicencaPeriodo.FirstOrDefault(x => x.Licenca.EmpresaID == empresaId && x.LicencaID == licencaId && x.Inicio.CompareTo(data.Date)<= 0 && (x.Conclusao == null || x.Conclusao.Value.CompareTo(data.Date) >= 0));
            return licenca;
        }
    }
}
