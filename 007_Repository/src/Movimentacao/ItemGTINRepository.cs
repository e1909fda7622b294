/*
 * Finds one ItemGTIN by code within a company through the shared context. Each lookup also filters
 * on the owning Item: Status 0, and optionally active, available for sale, establishment or type.
 * Each returns the first match, or null if none.
 */
using Models;
using Models.Movimentacao;
using System.Linq;

namespace Repository.Movimentacao
{
    public class ItemGTINRepository : GenericRepository<ItemGTIN>
    {
        public ItemGTINRepository(EntitiesContext context) : base(context)
        {
        }

        public ItemGTIN ObterPorCodigo(string codigo, int empresaId)
        {
            return context.ItemGTIN.FirstOrDefault(f => f.Codigo == codigo && f.Item.EmpresaID == empresaId && f.Item.Status == 0);
        }

        /// <summary>
        /// Items with no ItemEstabelecimento links match any establishment; otherwise one link must
        /// equal estabelecimentoId.
        /// </summary>
        public ItemGTIN ObterPorCodigoEstabelecimento(string codigo, int empresaId, long estabelecimentoId)
        {
            return context.ItemGTIN.FirstOrDefault(f => f.Codigo == codigo && f.Item.EmpresaID == empresaId && f.Item.Status == 0 && (!f.Item.ItemEstabelecimento.Any() || f.Item.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)));
        }

        public ItemGTIN ObterPorCodigoAtivoDisponivelParaVenda(string codigo, int empresaId)
        {
            return context.ItemGTIN.FirstOrDefault(f => f.Codigo == codigo && f.Item.EmpresaID == empresaId && f.Item.Status == 0 && f.Item.Ativo && f.Item.DisponivelParaVenda);
        }

        /// <summary>
        /// A stored "SEM GTIN" code never matches, even when it is passed in as codigo.
        /// </summary>
        public ItemGTIN ObterPorCodigo_Tipo(string codigo, int empresaId, int tipo)
            => context.ItemGTIN.FirstOrDefault(x => x.Item.EmpresaID == empresaId && x.Codigo != "SEM GTIN" && x.Codigo == codigo && x.Tipo == tipo && x.Item.Ativo && x.Item.Status == 0);
    }
}
