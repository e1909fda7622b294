/*
 * Entity mapped to Financeiro.PagamentoOnline that records an online payment for an Empresa and
 * Estabelecimento through a FormaPagamento. It can also link a Movimento and one of its
 * MovimentoFormaPagamento lines. The request and authorized payloads are kept as JSON text next to
 * the authorization code, identification, QR code and link. Situacao is a byte that SituacaoNome
 * turns into text.
 */
using Enumerador;
using Enumerador.Financeiro;
using Models.dbo;
using Models.Movimentacao;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.PagamentoOnline")]
    public class PagamentoOnline
    {
        /// <summary>
        /// Leaves every property at its default, so GUID is Guid.Empty and both dates are
        /// DateTime.MinValue until a caller sets them.
        /// </summary>
        public PagamentoOnline()
        {

        }

        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        public long EstabelecimentoID { get; set; }

        public int FormaPagamentoID { get; set; }

        public decimal Valor { get; set; }

        /// <summary>
        /// Both movement links are nullable, so a record can exist without being tied to a
        /// Movimento.
        /// </summary>
        public long? MovimentoID { get; set; }

        public long? MovimentoFormaPagamentoID { get; set; }

        public string CodigoAutorizacao { get; set; }

        public string Identificacao { get; set; }

        public string JSONPagamento { get; set; }

        public string JSONAutorizado { get; set; }

        public string QrCode { get; set; }
        
        public string Link { get; set; }

        public byte Situacao { get; set; }

        public virtual Empresa Empresa { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        public virtual FormaPagamento FormaPagamento { get; set; }

        public virtual Movimento Movimento { get; set; }

        public virtual MovimentoFormaPagamento MovimentoFormaPagamento { get; set; }

        [NotMapped]
        public string SituacaoNome { get { return GenericEnum<PagamentoOnlineSituacao>.GetDescription(Situacao); } }

        /// <summary>
        /// Not stored, and nothing in this class sets these GUID strings.
        /// </summary>
        [NotMapped]
        public string MovimentoGUID { get; set; }

        [NotMapped]
        public string FormaPagamentoGUID { get; set; }

    }
}
