/*
 * Maps one transaction of a bank reconciliation to table Financeiro.ConciliacaoBancariaTransacao,
 * holding its date, description, identifier, type code and value, plus the references tied to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoBancariaTransacao")]
    public class ConciliacaoBancariaTransacao
    {
        public ConciliacaoBancariaTransacao()
        {
            // Starts the references as an empty set so a new transaction can take references
            // before it is saved or loaded.
            this.ConciliacaoBancariaTransacaoReferencia = new HashSet<ConciliacaoBancariaTransacaoReferencia>();
        }

        [Key]
        public int ID { get; set; }
        /// <summary>
        /// Nullable int with no navigation property here; only the number is kept.
        /// </summary>
        public int? AuditoriaConciliacaoBancariaTransacaoID { get; set; }
        public string CodigoSeguranca { get; set; }
        public int ConciliacaoBancariaID { get; set; }
        public DateTime Data { get; set; }
        public string Descricao { get; set; }
        public string Identificador { get; set; }
        public byte Tipo { get; set; }
        public decimal Valor { get; set; }

        [ForeignKey("ConciliacaoBancariaID")]
        public virtual ConciliacaoBancaria ConciliacaoBancaria { get; set; }
        public virtual ICollection<ConciliacaoBancariaTransacaoReferencia> ConciliacaoBancariaTransacaoReferencia { get; set; }
    }
}
