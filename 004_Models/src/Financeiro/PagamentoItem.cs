/*
 * Maps one line of a payment and ties it to a Conta and to its Pagamento through two required
 * foreign keys. Entity Framework fills the Conta and Pagamento navigations from ContaID and
 * PagamentoID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.PagamentoItem")]
    public class PagamentoItem
    {
        [Key]
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long ContaID { get; set; }
        public long PagamentoID { get; set; }
        public decimal Recebido { get; set; }
        public decimal Saldo { get; set; }
        public byte Situacao { get; set; }
        public decimal Total { get; set; }

        [ForeignKey("ContaID")]
        public virtual Conta Conta { get; set; }
        [ForeignKey("PagamentoID")]
        public virtual Pagamento Pagamento { get; set; }
    }
}
