using Infra.Resource;
using Models.Movimentacao;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Movimentacao
{
    /// <summary>
    /// Item cost, supplier price and item lookups that the production, purchase, XML import and
    /// item screens call.
    /// </summary>
    public partial class ItemRepository : GenericRepository<Item>
    {
        /// <summary>
        /// Sets the item's total cost and carries it to the items built from it: each item whose
        /// composition lists this one gets as total cost the sum of its components' total cost
        /// times their quantity (one level up). The caller saves.
        /// </summary>
        public GenericSimpleResult AtualizaCustos(long itemId, decimal custoTotal)
        {
            var result = new GenericSimpleResult();
            try
            {
                var item = context.Item.FirstOrDefault(f => f.ID == itemId);
                if (item == null)
                {
                    result.Message = "Produto não encontrado";
                    return result;
                }

                item.CustoTotal = custoTotal;

                var paisIds = context.ItemComposicao.Where(w => w.ProdutoID == itemId).Select(s => s.ItemID).Distinct().ToList();
                foreach (var pai in context.Item.Where(w => paisIds.Contains(w.ID)).ToList())
                {
                    pai.CustoTotal = context.ItemComposicao.Where(w => w.ItemID == pai.ID).ToList()
                        .Sum(s => (s.ProdutoID == itemId ? custoTotal : (s.Produto ?? context.Item.First(f => f.ID == s.ProdutoID)).CustoTotal) * s.Qtde);
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// The differential price that the supplier (pessoaId) has for the item on that date, or
        /// null: a price row of one of the item's supplier links whose period holds the date (an
        /// open end has no limit).
        /// </summary>
        public ItemFornecedorPrecoDiferencial TemPrecoDiferencial(Item item, long pessoaId, DateTime data)
        {
            var dia = data.Date;
            var fornecedores = context.ItemFornecedor.Where(w => w.ItemID == item.ID && w.FornecedorID == pessoaId).Select(s => s.ID).ToList();
            return context.ItemFornecedorPrecoDiferencial.AsNoTracking()
                .Where(w => fornecedores.Contains(w.ItemFornecedorID) && w.Inicio <= data && (w.Fim == null || w.Fim.Value >= dia))
                .OrderByDescending(o => o.Inicio).FirstOrDefault();
        }

        /// <summary>
        /// The supplier links (with their items) of the company's items that carry this supplier
        /// product code.
        /// </summary>
        public List<ItemFornecedor> ObterPorFornecedor(string codigoFornecedor, long fornecedorId, int empresaId)
        {
            return context.ItemFornecedor.Include(i => i.Item)
                .Where(w => w.FornecedorID == fornecedorId && w.FornecedorCodigo == codigoFornecedor && w.Item.EmpresaID == empresaId).ToList();
        }

        /// <summary>
        /// The company's item with exactly this name, or null.
        /// </summary>
        public Item ObterPorNome(string nome, int empresaId)
        {
            return context.Item.FirstOrDefault(f => f.EmpresaID == empresaId && f.Nome == nome);
        }
    }
}
