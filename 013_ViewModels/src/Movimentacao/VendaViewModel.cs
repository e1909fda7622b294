/*
 * Carries one sale as a whole: header data and totals, the customer with principal and delivery
 * addresses and contacts, the seller, a price reference, and lists of items and payment entries.
 * Dates travel as strings and money as decimals. Nothing here parses, checks or derives them.
 */
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    public class VendaViewModel
    {
        /// <summary>
        /// Both lists start empty so items and payments can be added directly.
        /// </summary>
        public VendaViewModel()
        {
            MovimentoItem = new List<MovimentoItemViewModel>();
            MovimentoFormaPagamento = new List<MovimentoFormaPagamentoViewModel>();
        }

        public long ID { get; set; }
        public string GUID { get; set; }
        /// <summary>
        /// Inclusao, Emissao and PrevisaoEntrega are text, so their format is whatever the producer
        /// wrote.
        /// </summary>
        public string Inclusao { get; set; }
        public string Emissao { get; set; }
        public string PrevisaoEntrega { get; set; }
        public byte AtendimentoTipo { get; set; }
        public string Codigo { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Desconto { get; set; }
        /// <summary>
        /// Total is stored as sent; it is not computed here from SubTotal, Acrescimo, Desconto and
        /// Frete.
        /// </summary>
        public decimal Total { get; set; }
        public decimal Frete { get; set; }
        public string Observacao { get; set; }
        public string Motivo { get; set; }
        public decimal Troco { get; set; }
        public byte Modalidade { get; set; }
        public byte Origem { get; set; }
        /// <summary>
        /// The customer is carried by GUID, code and name together; nothing here keeps them
        /// consistent.
        /// </summary>
        public string PessoaGUID { get; set; }
        public string PessoaCodigo { get; set; }
        public string PessoaNome { get; set; }
        public string PessoaCPF { get; set; }
        public string PessoaCNPJ { get; set; }
        public bool PrevisaoPagamentoCartao { get; set; }
        /// <summary>
        /// Planned cash payment and its change sit beside the card flag; nothing ties them to
        /// Troco.
        /// </summary>
        public decimal PrevisaoPagamentoDinheiro { get; set; }
        public decimal PrevisaoPagamentoDinheiroTroco { get; set; }
        public string PessoaEnderecoPrincipalLogradouro { get; set; }
        public string PessoaEnderecoPrincipalComplemento { get; set; }
        public string PessoaEnderecoPrincipalBairro { get; set; }
        public string PessoaEnderecoPrincipalCEP { get; set; }
        public string PessoaEnderecoPrincipalNumero { get; set; }
        /// <summary>
        /// Municipality and UF IDs are non-nullable, so an absent address shows as 0 rather than
        /// null.
        /// </summary>
        public int PessoaEnderecoPrincipalMunicipioID { get; set; }
        public byte PessoaEnderecoPrincipalUFID { get; set; }
        public string PessoaEnderecoEntregaLogradouro { get; set; }
        public string PessoaEnderecoEntregaComplemento { get; set; }
        public string PessoaEnderecoEntregaBairro { get; set; }
        public string PessoaEnderecoEntregaCEP { get; set; }
        public string PessoaEnderecoEntregaNumero { get; set; }
        public int PessoaEnderecoEntregaMunicipioID { get; set; }
        public byte PessoaEnderecoEntregaUFID { get; set; }
        public string PessoaContatoTelefone { get; set; }
        public string PessoaContatoCelular { get; set; }
        public string PessoaContatoEmail { get; set; }
        public string VendedorGUID { get; set; }
        public string VendedorCodigo { get; set; }
        public string VendedorNome { get; set; }
        public string PrecoGUID { get; set; }
        public List<MovimentoItemViewModel> MovimentoItem { get; set; }
        public List<MovimentoFormaPagamentoViewModel> MovimentoFormaPagamento { get; set; }
    }
}
