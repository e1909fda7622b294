/*
 * Entity Framework maps each card transaction row to this class. The non-nullable CaixaID means
 * every row belongs to a Caixa. MovimentoFormaPagamentoID is nullable, so a transaction can be
 * stored without a link to a payment. The receipt copies, authorisation codes and JSON payloads
 * are kept as plain strings, and this class does no processing on them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// A card transaction (TEF/POS) of a payment, with its receipts and cancellation data.
    /// </summary>
    [Table("Movimentacao.MovimentoFormaPagamentoTEF")]
    public class MovimentoFormaPagamentoTEF
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long CaixaID { get; set; }
        /// <summary>
        /// The flag is nullable, so a row with no cancellation state recorded (null) can be told
        /// apart from one explicitly marked false.
        /// </summary>
        public bool? Cancelado { get; set; }
        /// <summary>
        /// The Cancelado* columns hold the cancellation's authorisation code and receipt copies,
        /// parallel to CodigoAutorizacao and the Via* columns of the original transaction below.
        /// </summary>
        public string CanceladoCodigoAutorizacao { get; set; }
        public string CanceladoViaCliente { get; set; }
        public string CanceladoViaEstabelecimento { get; set; }
        public string CanceladoViaReduzida { get; set; }
        public string CanceladoViaUnica { get; set; }
        public string CodigoAutorizacao { get; set; }
        public string CodigoControle { get; set; }
        public string CodigoEstabelecimento { get; set; }
        /// <summary>
        /// The receipt's date and time of day are stored apart: the date here and the time in
        /// HoraComprovante.
        /// </summary>
        public DateTime? DataComprovante { get; set; }
        public DateTime? DataHoraRedeOriginal { get; set; }
        public DateTime? DataPreDatado { get; set; }
        public byte? FormaPagamentoFintech { get; set; }
        public int FormaPagamentoID { get; set; }
        public byte FormaPagamentoOperacao { get; set; }
        public byte FormaPagamentoTipo { get; set; }
        public TimeSpan? HoraComprovante { get; set; }
        public string Identificacao { get; set; }
        public string IdentificadorCliente { get; set; }
        /// <summary>
        /// These three JSON columns are stored as text, and nothing in this class parses or checks
        /// them.
        /// </summary>
        public string JSONAutorizado { get; set; }
        public string JSONCancelado { get; set; }
        public string JSONPagamento { get; set; }
        public string Link { get; set; }
        /// <summary>
        /// Unlike CaixaID this is nullable. When it is null, the MovimentoFormaPagamento navigation
        /// has no row to point at.
        /// </summary>
        public long? MovimentoFormaPagamentoID { get; set; }
        public string NSUCancelamento { get; set; }
        public string NSUOriginal { get; set; }
        public string NomeCartaoOuAdministradora { get; set; }
        public string NumeroCartao { get; set; }
        public string NumeroLogicoTerminal { get; set; }
        public byte? Operacao { get; set; }
        public byte Operadora { get; set; }
        public string QrCode { get; set; }
        /// <summary>
        /// QtdeParcelas is a byte, so the instalment count is limited to 0 to 255.
        /// </summary>
        public byte QtdeParcelas { get; set; }
        public string RedeAdquirente { get; set; }
        public byte Tipo { get; set; }
        public string TipoCartao { get; set; }
        public byte? TipoFinanciamento { get; set; }
        public decimal Valor { get; set; }
        public string ViaCliente { get; set; }
        public string ViaEstabelecimento { get; set; }
        public string ViaReduzida { get; set; }
        public string ViaUnica { get; set; }
        public byte? ViasComprovante { get; set; }

        public virtual Caixa Caixa { get; set; }
        public virtual MovimentoFormaPagamento MovimentoFormaPagamento { get; set; }
    }
}
