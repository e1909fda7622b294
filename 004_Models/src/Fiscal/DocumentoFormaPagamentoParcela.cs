/*
 * Maps one installment row of a DocumentoFormaPagamento, reached through the required
 * DocumentoFormaPagamentoID. Parcela is a byte, so it cannot exceed 255, and Vencimento is
 * non-nullable, so an unset value is DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoFormaPagamentoParcela")]
    public class DocumentoFormaPagamentoParcela
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long DocumentoFormaPagamentoID { get; set; }
        public byte Parcela { get; set; }
        public decimal Valor { get; set; }
        public DateTime Vencimento { get; set; }

        [ForeignKey("DocumentoFormaPagamentoID")]
        public virtual DocumentoFormaPagamento DocumentoFormaPagamento { get; set; }
    }
}
