/*
 * Looks up which central database record belongs to a company, using a context opened from the
 * shared EntitiesContext connection string adjusted for "Empresa". GetBancoDados goes in two
 * steps: company GUID to EmpresaCentral, then its BaseDadosID to EmpresaBaseDadosCentral.
 */
using Models.Central;
using Models.dbo;
using System;
using System.Data.Entity;
using System.Linq;
using Infra.Information;
using System.Configuration;

namespace Repository.Empresa
{
    public class EmpresaConfiguracaoRepository : GenericRepository<Cargo>
    {
        public EmpresaConfiguracaoRepository(Models.EntitiesContext context)
            : base(context) { }

        public EntitiesCentralContext GetContexto()
        {
            var connectionString = Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Empresa");
            return new EntitiesCentralContext(connectionString);
        }

        public EmpresaBaseDadosCentral GetBancoDados(Guid guid, EntitiesCentralContext contexto = null)
        {
            // Callers may pass a context to reuse; otherwise a new one is opened here.
            if (contexto == null)
                contexto = this.GetContexto();

            var empresaCentral = contexto.EmpresaCentral.FirstOrDefault(f => f.EmpresaGUID == guid);
            if (empresaCentral != null)
            {
                // Returns null when the company is missing or has no BaseDadosID, and also when no
                // row has that ID.
                if(empresaCentral.BaseDadosID != null)
                    return contexto.EmpresaBaseDadosCentral.FirstOrDefault(f => f.ID == empresaCentral.BaseDadosID.Value);
            }
            return null;
        }
    }
}
