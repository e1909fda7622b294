/*
 * Maps a Financeiro.ConciliacaoFinanceiraItemAjuste row under a ConciliacaoFinanceira. The row
 * stores DataCredito, separate debit and credit amounts, a Numero, a product code and name, and a
 * byte Tipo. TipoNome reads Tipo back as a MotivoAjusteOuTarifa description through GenericEnum on
 * each call.
 */
using Enumerador;
using Enumerador.Financeiro;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoFinanceiraItemAjuste")]
    public class ConciliacaoFinanceiraItemAjuste
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ConciliacaoFinanceiraID { get; set; }

        public DateTime DataCredito { get; set; }
        /// <summary>
        /// Debit and credit are two separate columns rather than one signed value, so a single row
        /// can carry both.
        /// </summary>
        public decimal ValorDebito { get; set; }
        public decimal ValorCredito { get; set; }
        public string Numero { get; set; }
        public string ProdutoCodigo { get; set; }
        public string ProdutoNome { get; set; }
        public byte Tipo { get; set; }

        public virtual ConciliacaoFinanceira ConciliacaoFinanceira { get; set; }

        /// <summary>
        /// Computed from Tipo on every read; it has no setter and no [NotMapped] attribute.
        /// </summary>
        public string TipoNome { get { return GenericEnum<MotivoAjusteOuTarifa>.GetDescription(this.Tipo); } }
    }
}
