/*
 * Holds an empty order class and an order-line class with code, name, quantity, price, discount,
 * total and assembly sub-items. Total is stored as given and is not computed from the other
 * fields.
 */
using System.Collections.Generic;

namespace ViewModels.Aeb
{
    public class PedidoViewModel
    {
    }

    public class PedidoItemViewModel
    {
        /// <summary>
        /// ItensMontagem starts empty so a new line can take sub-items without a null check.
        /// </summary>
        public PedidoItemViewModel()
        {
            ItensMontagem = new List<PedidoItemMontagemViewModel>();
        }

        public long Id { get; set; }
        public long ItemId { get; set; }
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public decimal Qtde { get; set; }
        public decimal Preco { get; set; }
        public decimal Desconto { get; set; }
        public decimal Total { get; set; }
        public string UnidadeMedida { get; set; }
        public string Observacao { get; set; }
        public string Localizacao { get; set; }
        public string Identificacao { get; set; }
        public bool PrecoPromocional { get; set; }
        public List<PedidoItemMontagemViewModel> ItensMontagem { get; set; }
    }
}
