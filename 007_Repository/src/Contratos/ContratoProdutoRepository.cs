/*
 * Exposes contract product records through the generic repository base, adding no members beyond a
 * constructor that passes the shared entities context along.
 */
using Models.Contratos;
using Models.Seguranca;
using ViewModels.Componente;
using Repository.Seguranca;
using System.Linq.Expressions;

namespace Repository.Contratos
{
    public class ContratoProdutoRepository : GenericRepository<Models.Contratos.ContratoProduto>
    {
        public ContratoProdutoRepository(Models.EntitiesContext context) : base(context)
        {

        }
    }
}
