/*
 * One tax entry of a line item, stored in DFeItemViewModel.Impostos. The ST-prefixed and
 * ICMSFCP-prefixed groups repeat base, rate and value as decimals beside the plain
 * BaseCalculoValor, Aliquota and Valor, and no member derives one value from another.
 */
namespace ServicoViewModels.DFe {
    public class DFeItemImpostoViewModel  {
        public byte Tipo { get; set; }
        public string Origem { get; set; }
        public string CST { get; set; }
        public decimal BaseCalculoValor { get; set; }
        public decimal Aliquota { get; set; }
        public decimal Valor { get; set; }
        public decimal QuantidadeVendida { get; set; }
        /// <summary>
        /// Modalidade, STModalidade and MotivoDesoneracaoICMS are raw bytes with no enum here, so
        /// their meaning lives in the code that fills and reads them.
        /// </summary>
        public byte Modalidade { get; set; }
        public decimal ReducaoBase { get; set; }
        public byte STModalidade { get; set; }
        public decimal STAliquota { get; set; }
        public decimal STBaseCalculo { get; set; }
        public decimal STValor { get; set; }
        public decimal STReducaoBase { get; set; }
        public decimal ICMSFCPBase { get; set; }
        public decimal ICMSFCPAliquota { get; set; }
        public decimal ICMSFCPValor { get; set; }
        public string CodigoEnquadramento { get; set; }
        public string ClasseEnquadramento { get; set; }
        public string InformacaoAdicional { get; set; }
        public byte MotivoDesoneracaoICMS { get; set; }
    }

}
