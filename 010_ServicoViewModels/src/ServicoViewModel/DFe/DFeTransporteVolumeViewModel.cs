/*
 * One entry of DFeViewModel.TransporteVolumes: an int Quantidade, descriptive strings, and
 * PesoLiquido and PesoBruto as decimals.
 */
namespace ServicoViewModel.DFe {
    public class DFeTransporteVolumeViewModel  {
        public int Quantidade { get; set; }
        public string Especie { get; set; }
        public string Marca { get; set; }
        public string Numeracao { get; set; }
        public decimal PesoLiquido { get; set; }
        public decimal PesoBruto { get; set; }

    }
}
