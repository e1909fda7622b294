/*
 * Models one line item of a DFe document, kept in DFeViewModel.Itens. Valor, Quantidade, SubTotal,
 * Desconto, Total and the interstate ICMS fields are independent decimals. Nothing here computes
 * one from another, so whoever fills the item must keep them consistent. Taxes hang off the item
 * as a list of DFeItemImpostoViewModel entries.
 */
using System.Collections.Generic;

namespace ServicoViewModels.DFe {
    public class DFeItemViewModel {

        /// <summary>
        /// Starting Impostos as an empty list lets callers add taxes right after construction
        /// without a null check, though the public setter can still replace it, including with
        /// null.
        /// </summary>
        public DFeItemViewModel() {
            Impostos = new List<DFeItemImpostoViewModel>();
        }

        public short Sequencia { get; set; }
        public string Codigo { get; set; }
        public string CodigoBarras { get; set; }
        public string Nome { get; set; }
        public string Medida { get; set; }
        public string NCM { get; set; }
        public string CEST { get; set; }
        public string CFOP { get; set; }
        public decimal Valor { get; set; }
        public decimal Quantidade { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Frete { get; set; }
        public decimal Seguro { get; set; }
        public decimal Desconto { get; set; }
        public decimal Total { get; set; }
        public string InformacoesComplementares { get; set; }
        public decimal ImpostoTotal { get; set; }
        public string PedidoCompra { get; set; }
        public int PedidoCompraItem { get; set; }
        public decimal BaseCalculoUFDestinatario { get; set; }
        public decimal ValorICMSUFRemetente { get; set; }
        public decimal PercFCPUFDestino { get; set; }
        public decimal AliquotaIntUFDestinatario { get; set; }
        public decimal AliquotaInterestadual { get; set; }
        public decimal PercProvisorio { get; set; }
        public decimal ValorICMSUFDestinatario { get; set; }
        public decimal BaseICMSFCPUFDestino { get; set; }
        public decimal ValorICMSFCPUFDestino { get; set; }
        public List<DFeItemImpostoViewModel> Impostos { get; set; }
    }

}
