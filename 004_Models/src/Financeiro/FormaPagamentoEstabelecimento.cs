/*
 * Maps a link row tying a payment method to one establishment, both keys required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.FormaPagamentoEstabelecimento")]
    public class FormaPagamentoEstabelecimento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public long EstabelecimentoID { get; set; }
        public int FormaPagamentoID { get; set; }

        [ForeignKey("EstabelecimentoID")]
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        [ForeignKey("FormaPagamentoID")]
        public virtual FormaPagamento FormaPagamento { get; set; }

        /// <summary>
        /// Not stored; spelled EstabelecimentoGuid here but EstabelecimentoGUID on FormaPagamento,
        /// so code copying between them must use each name.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
