/*
 * Returns the price history of one item, limited to items of the given company.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;

namespace Repository.Movimentacao
{
    public class ItemPrecoHistoricoRepository : GenericRepository<ItemPrecoHistorico>
    {
        public ItemPrecoHistoricoRepository(EntitiesContext context) : base(context) { }

        public List<ItemPrecoHistorico> ObterPorItem(long itemID, int empresaId)
        {
            // Filtering through Item.EmpresaID means an item ID from another company gives an
            // empty list, not that company's rows.
            return context.ItemPrecoHistorico.Where(x => x.Item.EmpresaID == empresaId && x.ItemID == itemID).ToList();
        }       
     }
}
