/*
 * Gives access to PedidoObservacao storage only through the inherited GenericRepository members,
 * on the context passed in.
 */
using Library;
using Models;
using Models.Aeb;
using Repository.Seguranca;

namespace Repository.Aeb
{
    public class PedidoObservacaoRepository : GenericRepository<PedidoObservacao>
    {
        public PedidoObservacaoRepository(EntitiesContext context) : base(context) { }
    }
}
