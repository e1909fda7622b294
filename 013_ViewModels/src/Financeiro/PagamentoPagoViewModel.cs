/*
 * Holds one paid payment: id, authorisation date, total, optional fee and type. Saldo takes any
 * fee off the total, and each value has display text.
 */
using Enumerador.Financeiro;
using System;

namespace ViewModels.Financeiro
{
    public class PagamentoPagoViewModel
    {
        public long ID { get; set; }

        public DateTime DataAutorizacao { get; set; }

        public decimal Total { get; set; }

        public decimal? TotalTaxa { get; set; }

        public byte Tipo { get; set; }

        public string DataAutorizacaoFormatado { get { return DataAutorizacao.ToShortDateString(); } }

        public string TotalFormatado { get { return Total.ToString("N"); } }

        /// <summary>
        /// With no fee this gives the fixed text "0,00" rather than formatting zero with the
        /// current culture.
        /// </summary>
        public string TotalTaxaFormatado { get { return TotalTaxa == null ? "0,00" : TotalTaxa.Value.ToString("N"); } }

        /// <summary>
        /// A null fee counts as zero, e.g. Total 100 with TotalTaxa 3.5 gives 96.5, and with no fee
        /// 100.
        /// </summary>
        public decimal Saldo { get { return TotalTaxa == null ? Total : Total - TotalTaxa.Value; } }

        public string SaldoFormatado { get { return Saldo.ToString("N"); } }

        public string TipoNome { get { return Enumerador.GenericEnum<ContaTipo>.GetDescription(Tipo); } }
    }
}
