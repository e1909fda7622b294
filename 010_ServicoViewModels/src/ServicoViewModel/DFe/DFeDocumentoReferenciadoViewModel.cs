/*
 * Describes one referenced document in DFeViewModel.DocumentosReferenciados. It carries a Chave
 * string plus separate identifying fields. Numero and NumeroCOO are longs, while Serie and Modelo
 * stay strings.
 */
namespace ServicoViewModel.DFe {
    public class DFeDocumentoReferenciadoViewModel {
        public string Chave { get; set; }
        public string CodigoUF { get; set; }
        public string AAMM { get; set; }
        public string CNPJ { get; set; }
        public string Modelo { get; set; }
        public string Serie { get; set; }
        public long Numero { get; set; }
        public long NumeroCOO { get; set; }
        public byte Operacao { get; set; }
        public string ECF { get; set; }
    }

}
