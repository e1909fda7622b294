/*
 * Holds one marketplace or delivery integration of an establishment as an Entity Framework entity,
 * with its on/off switches, credential strings and discount-mapping fields. It links to its
 * Estabelecimento and to up to two FormaPagamento rows for the discount mapping. Movimento,
 * MarketPlacePedido and MarketPlaceFormaPagamento refer to it by its int ID. The Formatado
 * properties turn the two timestamps into text and back, and the other NotMapped strings are never
 * stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Financeiro;

namespace Models.Movimentacao
{
    /// <summary>
    /// A marketplace or delivery platform integration of an establishment, with its credentials.
    /// </summary>
    [Table("Movimentacao.MarketPlace")]
    public class MarketPlace
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public bool AceitarSemPerguntar { get; set; }
        public bool AcompanhamentoWhatsapp { get; set; }
        public bool AnalisarEventosCancelamento { get; set; }
        public bool Ativo { get; set; }
        public bool AutenticacaoPedido { get; set; }
        public bool CardapioDigital { get; set; }
        public string Descricao { get; set; }
        public int EmpresaID { get; set; }
        public bool Entrega { get; set; }
        public long EstabelecimentoID { get; set; }
        public string ImagemProduto { get; set; }
        public string ImagemProdutoDetalhe { get; set; }
        public bool IntegracaoEntregaFacil { get; set; }
        public bool IntegrarComFrete { get; set; }
        public bool MapearDesconto { get; set; }
        /// <summary>
        /// Both discount payment keys are nullable, so each link is optional: a row can hold a
        /// percentage with zero, one or two payment methods.
        /// </summary>
        public int? MapearDescontoFormaPagamento2ID { get; set; }
        public int? MapearDescontoFormaPagamentoID { get; set; }
        public decimal? MapearDescontoPercentual { get; set; }
        public byte MapearDescontoPor { get; set; }
        public string MerchandId { get; set; }
        public string Nome { get; set; }
        public bool NovaApi { get; set; }
        public long? NumeroUltimoPedido { get; set; }
        public int SegundosRequisicao { get; set; }
        public string Senha { get; set; }
        public bool SomNovoPedido { get; set; }
        public byte Status { get; set; }
        public byte Tipo { get; set; }
        public string Token { get; set; }
        public string Url { get; set; }
        public string Usuario { get; set; }
        public string Versao { get; set; }
        /// <summary>
        /// These lower-camel properties have no Column attribute, so Entity Framework maps each one
        /// to a column with exactly this name. Renaming a property changes the column it expects.
        /// </summary>
        public string authorizationCode { get; set; }
        public string authorizationCodeVerifier { get; set; }
        public int? expiresIn { get; set; }
        public string refreshToken { get; set; }
        public string userCode { get; set; }
        public string verificationUrl { get; set; }
        public string verificationUrlComplete { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
        /// <summary>
        /// Two navigations reach FormaPagamento, so each one is tied to its own key column by name.
        /// Without the attributes, the pairing would rest on naming convention alone.
        /// </summary>
        [ForeignKey("MapearDescontoFormaPagamentoID")]
        public virtual FormaPagamento MapearDescontoFormaPagamento { get; set; }
        [ForeignKey("MapearDescontoFormaPagamento2ID")]
        public virtual FormaPagamento MapearDescontoFormaPagamento2 { get; set; }

        /// <summary>
        /// The getter formats with the current culture's date and time separators, while the setter
        /// always parses as pt-BR and reads the first number as the day. A null string sets
        /// DateTime.MinValue, and text that cannot be parsed throws FormatException.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string MapearDescontoFormaPagamento2Guid { get; set; }
        [NotMapped]
        public string MapearDescontoFormaPagamentoGuid { get; set; }
        [NotMapped]
        public string TipoNome { get; set; }
    }
}
