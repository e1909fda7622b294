/*
 * Plain record of Placa, UF and RNTC, one entry in DFeViewModel.TransporteReboques.
 */
namespace ServicoViewModel.DFe {
    public class DFeTransporteReboqueViewModel {
        public string Placa { get; set; }
        public string UF { get; set; }
        public string RNTC { get; set; }
    }

}
