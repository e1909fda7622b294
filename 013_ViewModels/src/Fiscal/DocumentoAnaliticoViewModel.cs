/*
 * One row pairing a CST, CFOP and Aliquota with the value, the ICMS and ICMSST base and amount,
 * the base reduction, the IPI value and an observation code.
 */
namespace ViewModels.Fiscal
{
    public class DocumentoAnaliticoViewModel
    {
        public string CST { get; set; }
        public string CFOP { get; set; }
        public decimal Aliquota { get; set; }
        public decimal Valor { get; set; }
        public decimal ICMSBase { get; set; }
        public decimal ICMSValor { get; set; }
        public decimal ICMSSTBase { get; set; }
        public decimal ICMSSTValor { get; set; }
        public decimal ReducaoBaseCalculoValor { get; set; }
        public decimal IPIValor { get; set; }
        public string CodigoObservacao { get; set; }
    }
}
