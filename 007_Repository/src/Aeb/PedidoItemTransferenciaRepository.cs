/*
 * Reads transfer records of order items, limited to the company and establishment of the user
 * linked to each transfer.
 */
using Library;
using Models;
using Models.Aeb;
using Repository.Seguranca;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Aeb
{
    public class PedidoItemTransferenciaRepository : GenericRepository<PedidoItemTransferencia>
    {
        public PedidoItemTransferenciaRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// pedidoId is compared with PedidoItem.Pedido.ID. The results are untracked and come with
        /// PedidoItem already loaded.
        /// </summary>
        public List<PedidoItemTransferencia> ObterPorPedidoItemId(long pedidoId, int empresaId, long estabelecimentoID)
        {
            return context.PedidoItemTransferencia.AsNoTracking()
                .Include(x => x.PedidoItem)
                .Where(f => f.PedidoItem.Pedido.ID == pedidoId && f.Usuario.EmpresaID == empresaId && f.Usuario.EstabelecimentoID == estabelecimentoID).ToList();
        }
    }
}
