/*
 * Represents one complement applied to a movement item, with a note, a total and its component
 * items. The constructor creates the component list empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    public class MovimentoItemComplementoViewModel
    {
        public MovimentoItemComplementoViewModel()
        {
            MovimentoItemComplementoItem = new List<MovimentoItemComplementoItemViewModel>();
        }
        public string GUID { get; set; }
        public string ItemComplementoGUID { get; set; }
        public string Observacao { get; set; }
        public Decimal Total { get; set; }
        public List<MovimentoItemComplementoItemViewModel> MovimentoItemComplementoItem { get; set; }

    }
}
