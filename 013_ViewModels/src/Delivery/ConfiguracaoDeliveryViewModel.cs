/*
 * Gathers delivery settings as flat properties: base and image URLs, Logo and Nome text, display
 * flags, required customer fields, payment-method flags, a decimal ValorMinimoParaPedido, byte
 * codes for Atendimento, Autenticacao and TipoAutenticacao, and an Estabelecimentos list.
 */
using System.Collections.Generic;

namespace ViewModels.Delivery{
	public class ConfiguracaoDeliveryViewModel
	{
        /// <summary>
        /// Estabelecimentos starts as an empty list, so enumerating a fresh instance yields nothing
        /// instead of throwing.
        /// </summary>
        public ConfiguracaoDeliveryViewModel()
		{
            Estabelecimentos = new List<ConfiguracaoDeliveryEstabelecimentoViewModel>();
        }

        public string UrlBase { get; set; }
        public string UrlImagem { get; set; }
        public string UrlImagemPadrao { get; set; }
        public bool MultiEmpresa { get; set; }

        public string Logo { get; set; }
		public string Nome { get; set; }
		public string AtendimentoCodigo { get; set; }
		public string AtendimentoHASH { get; set; }
		public string Descricao { get; set; }
		/// <summary>
		/// Atendimento is a byte code, limited to 0 to 255 like Autenticacao and TipoAutenticacao.
		/// </summary>
		public byte Atendimento { get; set; }
		public bool AgendarParaEntrega { get; set; }

		public bool ExibirCategorias { get; set; }
		public bool ExibirImagemCategoria { get; set; }
		public bool ExibirImagemProduto { get; set; }
		public bool ExibirImagemProdutoAoClicar { get; set; }

		public bool ClienteExigirLogin { get; set; }
		public bool ClienteExigirTelefoneCelular { get; set; }
		public bool ClienteExigirCPFCNPJ { get; set; }
		public bool ClienteExigirCampoCEP { get; set; }
		public bool ClienteExigirCampoBairro { get; set; }
		public bool ClienteExigirCampoNumero { get; set; }

		public bool FormaPagamentoDinheiro { get; set; }
		public bool FormaPagamentoCartaoCredito { get; set; }
		public bool FormaPagamentoCartaoDebito { get; set; }
		public bool FormaPagamentoTicket { get; set; }

		public decimal ValorMinimoParaPedido { get; set; }
		public byte Autenticacao { get; set; }
        public bool Local { get; set; }
		public byte TipoAutenticacao { get; set; }

		public List<ConfiguracaoDeliveryEstabelecimentoViewModel> Estabelecimentos { get; set; }
	}
}
