using Models.Financeiro;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// Maps the link between a price table and a payment form to Movimentacao.PrecoFormaPagamento.
    /// Each row pairs one Preco with one FormaPagamento. The payment-form GUID string is kept in
    /// memory only.
    /// </summary>
    [Table("Movimentacao.PrecoFormaPagamento")]
    public class PrecoFormaPagamento
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int PrecoID { get; set; }
        public int FormaPagamentoID { get; set; }

        public virtual Preco Preco { get; set; }
        public virtual FormaPagamento FormaPagamento { get; set; }

        [NotMapped]
        public string FormaPagamentoGuid { get; set; }
    }
}
