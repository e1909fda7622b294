/*
 * Maps one payment method used on a Documento, linked to a FormaPagamento by an int key. Its
 * installments are DocumentoFormaPagamentoParcela rows that point back through
 * DocumentoFormaPagamentoID. FormaPagamentoGUID is not stored, so setting it never changes
 * FormaPagamentoID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoFormaPagamento")]
    public class DocumentoFormaPagamento
    {
        public DocumentoFormaPagamento()
        {
            // Starts the installment set empty so installments can be added before the payment row
            // is saved.
            this.DocumentoFormaPagamentoParcela = new HashSet<DocumentoFormaPagamentoParcela>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string AdmCNPJ { get; set; }
        public string Bandeira { get; set; }
        public string Codigo { get; set; }
        public string CodigoAutorizacao { get; set; }
        public string CredenciadoraCartao { get; set; }
        public decimal Desconto { get; set; }
        public long DocumentoID { get; set; }
        public int FormaPagamentoID { get; set; }
        public byte FormaPagamentoOperacao { get; set; }
        public byte FormaPagamentoTipo { get; set; }
        /// <summary>
        /// A separate byte, capped at 255. Nothing in this class keeps it equal to the number of
        /// installment rows.
        /// </summary>
        public byte QtdeParcelas { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorBruto { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
        [ForeignKey("FormaPagamentoID")]
        public virtual Models.Financeiro.FormaPagamento FormaPagamento { get; set; }
        public virtual ICollection<DocumentoFormaPagamentoParcela> DocumentoFormaPagamentoParcela { get; set; }

        [NotMapped]
        public string FormaPagamentoGUID { get; set; }
    }
}
