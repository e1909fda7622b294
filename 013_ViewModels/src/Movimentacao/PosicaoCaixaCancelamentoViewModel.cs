using System;

namespace ViewModels.Movimentacao
{
    /// <summary>
    /// A cancelled movement of the register, with who cancelled it and when.
    /// </summary>
    public class PosicaoCaixaCancelamentoViewModel
    {
        public DateTime Emissao { get; set; }
        public string Codigo { get; set; }
        public string PessoaNome { get; set; }
        public decimal Total { get; set; }
        public byte Modalidade { get; set; }
        public string CanceladoPor { get; set; }
        public DateTime? CanceladoEm { get; set; }
    }
}
