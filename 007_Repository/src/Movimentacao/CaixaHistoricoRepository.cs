using Infra.Resource;
using Models;
using Models.Cadastro;
using Models.Comum;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Cadastro;
using Repository.Seguranca;
using System.Data.SqlClient;

namespace Repository.Movimentacao
{
    public class CaixaHistoricoRepository : GenericRepository<CaixaHistorico>
    {
        public CaixaHistoricoRepository(EntitiesContext context)
             : base(context)
        {

        }
    }
}
