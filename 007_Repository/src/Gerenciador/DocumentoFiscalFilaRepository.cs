/*
 * Declares a repository over Models.dbo.Cargo that adds nothing beyond a constructor passing the
 * shared EntitiesContext to GenericRepository.
 */
using Repository;
using Models;
using Models.Seguranca;
using System.Data.Entity;
using SqlCommand = System.Data.SqlClient.SqlCommand;
using Models.dbo;
using Models.Bancos.Gerenciador;
using System.Data.SqlTypes;
using Models.Financeiro;
using Infra.Resource;

namespace Repository.Gerenciador
{
    public class DocumentoFiscalFilaRepository : GenericRepository<Models.dbo.Cargo>
    {
        public DocumentoFiscalFilaRepository(EntitiesContext context) : base(context)
        {
        }
    }
}
