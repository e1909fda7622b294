/*
 * Holds an amount summary by type and status. Saldo is the amount still owed.
 */
namespace ViewModels.Financeiro
{
    public class GetPorPeriodoVencimentoViewModel
    {
        public byte Tipo { get; set; }
        public byte Situacao { get; set; }
        public decimal Total { get; set; }
        public decimal Valor { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Desconto { get; set; }
        public decimal ValorPago { get; set; }
        /// <summary>
        /// E.g. Valor 100 + Acrescimo 10 - Desconto 5 - ValorPago 30 gives 75. Total is not used.
        /// </summary>
        public decimal Saldo { get { return Valor + Acrescimo - Desconto - ValorPago; } }

    }
}
