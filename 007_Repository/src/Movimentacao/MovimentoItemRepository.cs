/*
 * Entity Framework queries for movement items, each limited to one company through the parent
 * Movimento's EmpresaID, plus a builder for the grid description text. The queries use the context
 * inherited from GenericRepository. The description method reads the Item and complement
 * navigation properties, so these must be loaded or lazily loadable.
 */
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using Models;
using Models.Movimentacao;
using System.Collections.Generic;
using System;

namespace Repository.Movimentacao
{
    public class MovimentoItemRepository : GenericRepository<MovimentoItem>
    {
        public MovimentoItemRepository(EntitiesContext context)
            : base(context)
        {

        }

        /// <summary>
        /// Obtem o item do movimento pelo id, se o id da empresa for diferente ele nao retorna.
        /// </summary>
        public MovimentoItem ObterPorIdEmpresaId(long id, int empresaId)
        {
            return context.MovimentoItem
                    .FirstOrDefault(x => x.ID == id
                                         && x.Movimento.EmpresaID == empresaId);
        }

        /// <summary>
        /// Monta a descrição do item para o grid com Desconto, Acréscimo e Complemento
        /// </summary>
        public string DescricaoItemGrid(MovimentoItem movimentoItem)
        {
            // Each segment appears only when set and ends with " | ". For example, Codigo "A1"
            // with Desconto 2 and no Acrescimo gives "Código: A1 | Desconto: 2.00 | " in an en-US
            // culture, since "N" follows the current culture.
            var text = movimentoItem.Item != null ? "Código: " + movimentoItem.Item.Codigo + " | " : "";
            if (movimentoItem.Desconto > 0)
                text += "Desconto: " + movimentoItem.Desconto.ToString("N") + " | ";
            if (movimentoItem.Acrescimo > 0)
                text += "Acréscimo: " + movimentoItem.Acrescimo.ToString("N") + " | ";
            if (!string.IsNullOrEmpty(movimentoItem.Observacao))
                text += "Observação: " + movimentoItem.Observacao + "      ";

            // Fractional quantities keep four decimals, so 2.5 becomes "2.5000". This also applies
            // when Item is null.
            string qde = string.Format("{0:#,0.0000}", movimentoItem.Qde);
            if (movimentoItem.Item != null
                && !movimentoItem.Item.QuantidadeFracionada)
                qde = Monetario.ToIntRoundUp(movimentoItem.Qde).ToString(); //Para itens não fracionados, quantidade do mov. item é arredondada pra cima

            text += "Qde. " + qde + "  X   Vlr. Unit. " + movimentoItem.Valor.ToString("N");
            // Complements start on a new line. Each entry uses its stored ItemNome, falls back to
            // the linked Item's Nome, and stays empty if both are missing.
            if (movimentoItem.MovimentoItemComplemento.Any())
            {
                text += Environment.NewLine;
                foreach (MovimentoItemComplemento MovimentoItemComplemento in movimentoItem.MovimentoItemComplemento)
                {
                    foreach (MovimentoItemComplementoItem item in MovimentoItemComplemento.MovimentoItemComplementoItem)
                    {
                        var itemNome = item.ItemNome;
                        if (string.IsNullOrEmpty(itemNome))
                            if (item.Item != null)
                                itemNome = item.Item.Nome;
                        text += itemNome + " (Qtde.: " + item.Qtde.ToString("N2") + ") ";
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Obtem os itens de um movimento com o item incluído
        /// </summary>
        public List<MovimentoItem> ObterPorMovimentoIDComIncludes(long id, int empresaId)
        {
            // AsNoTracking returns detached entities, so this context does not save changes made
            // to them. Include loads Item but not the complements.
            return context.MovimentoItem
                .AsNoTracking()
                .Include(i => i.Item)
                .Where(w => w.MovimentoID == id
                         && w.Movimento.EmpresaID == empresaId)
                .ToList();
        }
    }
}
