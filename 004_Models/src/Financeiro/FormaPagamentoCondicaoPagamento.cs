/*
 * Maps a link row between a payment method and a payment condition; both keys are required, and
 * the FormaPagamento constructor starts its collection of these rows empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.FormaPagamentoCondicaoPagamento")]
    public class FormaPagamentoCondicaoPagamento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public byte Status { get; set; }
        public int CondicaoPagamentoID { get; set; }
        public int FormaPagamentoID { get; set; }

        [ForeignKey("CondicaoPagamentoID")]
        public virtual CondicaoPagamento CondicaoPagamento { get; set; }
        [ForeignKey("FormaPagamentoID")]
        public virtual FormaPagamento FormaPagamento { get; set; }

        /// <summary>
        /// Not stored; they carry the condition's GUID as text and its name alongside the link.
        /// </summary>
        [NotMapped]
        public string CondicaoPagamentoGUID { get; set; }
        [NotMapped]
        public string CondicaoPagamentoNome { get; set; }
    }
}
