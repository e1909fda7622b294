/*
 * Holds one component chosen inside an item complement: the item, its measure and sector GUIDs, a
 * note, quantity, total and its own sub-item list. The constructor starts that list empty, so
 * callers can add to it without a null check.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    public class MovimentoItemComplementoItemViewModel
    {
        public MovimentoItemComplementoItemViewModel()
        {
            MovimentoItemComplementoItemSubItem = new List<MovimentoItemComplementoItemSubItemViewModel>();
        }
        public string GUID { get; set; }
        public string ItemGUID { get; set; }
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public string MedidaGUID { get; set; }
        public string SetorGUID { get; set; }
        public string Observacao { get; set; }
        public Decimal Qtde { get; set; }
        public Decimal Total { get; set; }
        public List<MovimentoItemComplementoItemSubItemViewModel> MovimentoItemComplementoItemSubItem { get; set; }

    }
}
