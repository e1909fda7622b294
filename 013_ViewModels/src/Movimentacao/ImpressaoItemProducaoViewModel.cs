/*
 * Describes one item line of a production ticket as data only, holding its assembly parts in a
 * list.
 */
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    /// <summary>An item line of a production ticket, with the parts it is assembled from.</summary>
    public class ImpressaoItemProducaoViewModel
    {
        /// <summary>
        /// Starting ItensMontagem as an empty list lets callers add parts or loop over it without a
        /// null check, unless a caller later assigns null.
        /// </summary>
        public ImpressaoItemProducaoViewModel()
        {
            ItensMontagem = new List<ImpressaoItemProducaoMontagemViewModel>();
        }

        public bool Negrito { get; set; }
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public decimal Quantidade { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public string UnidadeMedida { get; set; }
        public bool ExibirCodigoProduto { get; set; }
        public byte AtendimentoTipo { get; set; }
        public byte ImpressaoTamanho { get; set; }
        public List<ImpressaoItemProducaoMontagemViewModel> ItensMontagem { get; set; }
    }
}
