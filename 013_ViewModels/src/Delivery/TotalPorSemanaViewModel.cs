/*
 * A daily total and its display strings, with the day name taken from Data.DiaSemanaFormatado.
 */
using Infra.Resource;

namespace ViewModels.Delivery
{
    public class TotalPorSemanaViewModel
    {
        public int Dia { get; set; }
        public decimal Total { get; set; }

        public string TotalFormatado => this.Total.ToString("N");
        /// <summary>
        /// Dia is shifted down by one before the call, so Dia 1 is passed as 0.
        /// </summary>
        public string DiaFormatado => Data.DiaSemanaFormatado((byte)(this.Dia - 1), true);
    }
}
