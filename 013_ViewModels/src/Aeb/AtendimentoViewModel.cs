using System;

namespace ViewModels.Aeb
{
    /// <summary>
    /// A table or tab (Atendimento) with the order open on it, if any, as the Aeb screens list
    /// them; the order's columns are empty for a free one.
    /// </summary>
    public class AtendimentoViewModel
    {
        public long AtendimentoID { get; set; }
        public string Codigo { get; set; }
        public int AmbienteID { get; set; }
        public byte Tipo { get; set; }
        public long? PedidoID { get; set; }
        public DateTime? Abertura { get; set; }
        public DateTime? Fechamento { get; set; }
        public DateTime? DataUltimoPedido { get; set; }
        public decimal? Total { get; set; }
        public byte? Situacao { get; set; }
        public bool? Posicoes { get; set; }
        public int? NumeroPosicoes { get; set; }
    }
}
