/*
 * Adds lookups and small updates to the company repository. It can find a company by its GUID,
 * build a company logo's address from the file-storage base set in its control panel, and switch
 * monitoring on for a company.
 */
using Models;
using Models.dbo;
using Models.Configuracao;
using System;
using System.Linq;

namespace Repository.dbo
{
    public partial class EmpresaRepository : GenericRepository<Models.dbo.Empresa>
    {
        public Models.dbo.Empresa ObterPorGuid(Guid guid)
        {
            return context.Empresa.FirstOrDefault(f => f.GUID == guid);

        }

        public string GetUrlLogo(string logo, int empresaId, PainelControle painelControle = null)
        {
            string urlLogo = "https://app.lanrovia.com.br/";

            // The panel is loaded by company only when the caller passes none, so a caller that
            // already holds it avoids a second query.
            if (painelControle == null)
            {
                var empresaRepository = new Repository.Configuracao.PainelControleRepository(context);
                painelControle = empresaRepository.ObterPorEmpresa(empresaId);
            }

            // The configured SistemaArquivo replaces the hard-coded base only when both the panel
            // and its PainelControleGeral exist; the fixed path segment is appended in either
            // case.
            if (painelControle != null && painelControle.PainelControleGeral != null)
            {
                urlLogo = painelControle.PainelControleGeral.SistemaArquivo;
            }

            urlLogo += "A38ECFE04DAA48D1836276F30FE53D14/Logos/";

            // A null or empty logo name falls back to the default image file name.
            if (string.IsNullOrEmpty(logo))
            {
                logo = "logodefault.png";
            }

            return urlLogo + logo;

        }

        public void HabilitaMonitoramento(int empresaId)
        {
            var empresa = context.Empresa.FirstOrDefault(f => f.ID == empresaId);
            empresa.Monitoramento = true;
            context.SaveChangesBasic();
        }

    }
}
