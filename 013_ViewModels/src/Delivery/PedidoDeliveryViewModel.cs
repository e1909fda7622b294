/*
 * Order payload for a delivery. The header carries establishment and price hashes, scheduling,
 * customer address, money totals and payment-method flags. Items nest down to assembly choices and
 * then sub-items. Totals, freight, coupon and change are stored values; nothing here computes or
 * checks them against the items.
 */
using System.Collections.Generic;

namespace ViewModels.Delivery
{
    public class PedidoDeliveryViewModel
    {
        public PedidoDeliveryViewModel()
        {
            this.Itens = new List<PedidoDeliveryItemViewModel>();
        }

        public string EmpresaHash { get; set; }
        public string EstabelecimentoHash { get; set; }
        public string PrecoHash { get; set; }
        /// <summary>
        /// Raw byte code; its meaning is not defined in this class.
        /// </summary>
        public byte Atendimento { get; set; }
        public bool Agendar { get; set; }
        /// <summary>
        /// Scheduling date and time are free text, so they are not validated or parsed here.
        /// </summary>
        public string AgendarData { get; set; }
        public string AgendarHora { get; set; }
        public string ClienteNome { get; set; }
        public string ClienteTelefone { get; set; }
        public string ClienteLogradouro { get; set; }
        public string ClienteNumero { get; set; }
        public string ClienteComplemento { get; set; }
        public string ClienteBairro { get; set; }
        public string ClienteCidade { get; set; }
        public string ClienteCEP { get; set; }
        public string ClienteCPFCNPJ { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Frete { get; set; }
        public decimal CupomValor { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// Stored as given; not derived from Total here.
        /// </summary>
        public decimal Troco { get; set; }
        public string Observacao { get; set; }
        /// <summary>
        /// The four payment flags are independent booleans, so nothing here prevents several being
        /// true or none.
        /// </summary>
        public bool Dinheiro { get; set; }
        public bool CartaoCredito { get; set; }
        public bool CartaoDebito { get; set; }
        public bool Ticket { get; set; }
        public string Senha { get; set; }
        public string HashAtendimento { get; set; }
        public string Cupom { get; set; }

        public List<PedidoDeliveryItemViewModel> Itens { get; set; }
    }

    public class PedidoDeliveryItemViewModel
    {
        public PedidoDeliveryItemViewModel()
        {
            this.Montagens = new List<PedidoDeliveryItemMontagemViewModel>();
        }

        /// <summary>
        /// Each level carries its own GUID plus an ItemGUID.
        /// </summary>
        public System.Guid GUID { get; set; }
        public System.Guid ItemGUID { get; set; }
        public decimal Preco { get; set; }
        /// <summary>
        /// Decimal, so fractional quantities are representable.
        /// </summary>
        public decimal Qtde { get; set; }
        public string Observacao { get; set; }

        /// <summary>
        /// Created empty by the constructor so a new item can take choices directly.
        /// </summary>
        public List<PedidoDeliveryItemMontagemViewModel> Montagens { get; set; }
    }

    public class PedidoDeliveryItemMontagemViewModel
    {
        public PedidoDeliveryItemMontagemViewModel()
        {
            this.SubItens = new List<PedidoDeliveryItemSubItemMontagemViewModel>();
        }

        /// <summary>
        /// Same shape as an order item, but one level down, with its own sub-item list.
        /// </summary>
        public System.Guid GUID { get; set; }
        public System.Guid ItemGUID { get; set; }
        public decimal Preco { get; set; }
        public decimal Qtde { get; set; }
        public string Observacao { get; set; }

        public List<PedidoDeliveryItemSubItemMontagemViewModel> SubItens { get; set; }
    }

    /// <summary>
    /// Leaf level: identifiers and a display name only, with no price or quantity.
    /// </summary>
    public class PedidoDeliveryItemSubItemMontagemViewModel
    {
        public System.Guid GUID { get; set; }
        public System.Guid ItemGUID { get; set; }
        public string NomeExibir { get; set; }
    }
}
