using System;
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    /// <summary>
    /// What the card-sales reconciliation export covers: establishment, emission period, and either
    /// the TEF payments (TEF) or the chosen payment forms.
    /// </summary>
    public class ExportacaoVendaViewModel
    {
        public long EstabelecimentoID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        public bool TEF { get; set; }
        public List<int> FormaPagamentoIds { get; set; } = new List<int>();
    }
}
