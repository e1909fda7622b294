using Repository;
using Models;
using Repository.Bancos;
using Models.Seguranca;
using System.Data.Entity;
using SqlCommand = System.Data.SqlClient.SqlCommand;
using Models.dbo;
using Models.dbo.ECF;
using Models.dbo.ReinfR2099;
using Models.Bancos.Gerenciador;
using Models.dbo.Enum;
using System.Data.SqlTypes;
using Models.EMAIL;
using Models.Financeiro;
using Infra.Resource;
using Models.NFCe;
using Models.Nfe.Enum;

namespace Repository.Gerenciador
{
    public class DocumentoFiscalFilaRepository : GenericRepository<Models.dbo.Cargo>
    {
        public DocumentoFiscalFilaRepository(EntitiesContext context) : base(context)
        {
        }
    }
}
