/*
 * Loads order-item exclusion records for one order, limited to a given company and establishment,
 * through the context the base repository holds.
 */
using Models;
using Models.Aeb;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Aeb
{
    public class PedidoItemExclusaoRepository : GenericRepository<PedidoItemExclusao>
    {
        public PedidoItemExclusaoRepository(EntitiesContext context)
            : base(context)
        {
        }

        public List<PedidoItemExclusao> ObterPorPedidoItemId(long pedidoId, int empresaId, long estabelecimentoID)
        {
            // Filters on each item's parent order ID rather than an item ID, and on the recording
            // user's company and establishment; results are untracked, with PedidoItem eagerly
            // loaded.
            return context.PedidoItemExclusao
                .Include(x => x.PedidoItem)
                .AsNoTracking().Where(f => f.PedidoItem.Pedido.ID == pedidoId && f.Usuario.EmpresaID == empresaId && f.Usuario.EstabelecimentoID == estabelecimentoID)
                .ToList();
        }
    }
}
