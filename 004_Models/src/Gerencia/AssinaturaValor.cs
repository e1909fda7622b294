/*
 * Row tying an Assinatura to a Conta with a stored ValorRepresentante. Vencimento, Valor,
 * Desconto, Acrescimo and Total are unmapped, so they are never loaded or saved and hold their
 * defaults until code fills them.
 */
using Models.Financeiro;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.AssinaturaValor")]
    public class AssinaturaValor
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long AssinaturaID { get; set; }
        public long ContaID { get; set; }
        public decimal ValorRepresentante { get; set; }
        // Relacionamento
        public virtual Assinatura Assinatura { get; set; }
        public virtual Conta Conta { get; set; }
        [NotMapped]
        public DateTime Vencimento { get; set; }
        [NotMapped]
        public decimal Valor { get; set; }
        [NotMapped]
        public decimal Desconto { get; set; }
        [NotMapped]
        public decimal Acrescimo { get; set; }
        /// <summary>
        /// Total is a plain settable field; nothing here computes it from Valor, Desconto and
        /// Acrescimo.
        /// </summary>
        [NotMapped]
        public decimal Total { get; set; }
    }
}
