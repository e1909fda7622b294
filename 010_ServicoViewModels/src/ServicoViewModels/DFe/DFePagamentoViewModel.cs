/*
 * Models one payment within DFeViewModel.Pagamentos, with ValorBruto, Desconto and Valor kept as
 * separate decimals that nothing here reconciles. The parcel type lives in the singular
 * ServicoViewModel.DFe namespace, which is why that using is needed.
 */
using System.Collections.Generic;
using ServicoViewModel.DFe;

namespace ServicoViewModels.DFe {
    public class DFePagamentoViewModel {

        /// <summary>
        /// Parcelas starts as an empty list so installments can be appended at once without a null
        /// check.
        /// </summary>
        public DFePagamentoViewModel() {
            Parcelas = new List<DFePagamentoParcelaViewModel>();
        }

        public byte Tipo { get; set; }
        public byte Operacao { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal Valor { get; set; }
        public decimal Desconto { get; set; }
        public string Descricao { get; set; }
        public string CodigoAdminstradora { get; set; }
        public string CNPJ { get; set; }
        public string Autorizacao { get; set; }
        public byte Bandeira { get; set; }
        public string Codigo { get; set; }
        public List<DFePagamentoParcelaViewModel> Parcelas { get; set; }
    }
}
