/*
 * Carries the inputs for promotion and discount-rule lookups, and the result of a discount-rule
 * lookup, as plain settable properties with no logic. The promotion parameter classes key on
 * company, establishment, item, a byte Dia and a TimeSpan Hora. The discount pair passes a decimal
 * Total in and returns limits both as a value and as a percentage.
 */
using System;

namespace ViewModels.Movimentacao
{
    public class ParametroPromocaoViewModel
    {
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public int PrecoID { get; set; }
        public long ItemID { get; set; }
        public byte Modalidade { get; set; }
        public byte Dia { get; set; }
        public TimeSpan Hora { get; set; }
    }

    public class ParametroRegraDescontoViewModel
    {
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public int CategoriaID { get; set; }
        public long ColaboradorID { get; set; }
        public long ItemID { get; set; }
        /// <summary>
        /// Total is a decimal, so monetary amounts travel without binary floating-point rounding.
        /// </summary>
        public decimal Total { get; set; }
    }

    public class RetornoRegraDescontoViewModel
    {
        public byte Tipo { get; set; }
        public decimal DescontoMaximoValor { get; set; }
        public decimal DescontoMaximoPercentual { get; set; }
        public decimal Desconto { get; set; }
    }

    public class ParametroRegraPromocaoViewModel
    {
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public int CategoriaID { get; set; }
        public long PessoaID { get; set; }
        public long ItemID { get; set; }
        public int FormaPagamentoID { get; set; }
        public byte Dia { get; set; }
        public TimeSpan Hora { get; set; }
        public byte Modalidade { get; set; }
    }
}
