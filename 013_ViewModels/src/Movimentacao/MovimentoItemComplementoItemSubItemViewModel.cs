using System;

namespace ViewModels.Movimentacao
{
    /// <summary>
    /// Sub-item of an add-on item, with the same fields as the add-on item it hangs under.
    /// </summary>
    public class MovimentoItemComplementoItemSubItemViewModel
    {
        public string GUID { get; set; }
        public string ItemGUID { get; set; }
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public string MedidaGUID { get; set; }
        public string Observacao { get; set; }
        public Decimal Qtde { get; set; }
        public Decimal Total { get; set; }
    }
}
