/*
 * Looks up the ItemComposicao rows that belong to a product.
 */
using Models;
using Models.Movimentacao;
using System.Collections.Generic;
using System.Linq;


namespace Repository.Movimentacao
{
    public class ItemComposicaoRepository : GenericRepository<ItemComposicao>
    {
        public ItemComposicaoRepository(EntitiesContext context) : base(context)
        {

        }

        public IEnumerable<ItemComposicao> ObterItemComposto(long id)
        {
            // Matches on ProdutoID, not the row ID, and runs the query at once.
            return context.ItemComposicao.Where(w => w.ProdutoID == id).ToList();
        }
    }
}
