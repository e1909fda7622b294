/*
 * Loads the ItemPreco rows of one item as a list, limited to the company through the item.
 */
using Models;
using Models.Movimentacao;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Movimentacao
{
    public class ItemPrecoRepository : GenericRepository<ItemPreco>
    {
        public ItemPrecoRepository(EntitiesContext context) : base(context)
        {
        }
        /// <summary>
        /// Returns an empty list when nothing matches.
        /// </summary>
        public List<ItemPreco> ObterPorItem(long itemID, int empresaId)
        {
            return context.ItemPreco.Where(x=>x.Item.EmpresaID == empresaId && x.ItemID == itemID).ToList();
        }
    }
}
