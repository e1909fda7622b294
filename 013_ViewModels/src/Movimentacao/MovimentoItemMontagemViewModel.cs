/*
 * Describes one assembly of a movement item: item GUID, note, quantity, total and its sub-items.
 * The constructor creates the sub-item list empty, so it is not null after construction unless
 * reassigned.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    public class MovimentoItemMontagemViewModel
    {
        public MovimentoItemMontagemViewModel()
        {
            SubItens = new List<MovimentoItemMontagemSubItemViewModel>();
        }
        public string ItemGUID { get; set; }
        public string Observacao { get; set; }
        public Decimal Quantidade { get; set; }
        public Decimal Total { get; set; }
        public List<MovimentoItemMontagemSubItemViewModel> SubItens { get; set; }

    }
}
