/*
 * Maps the lot breakdown of a quote item line to Movimentacao.OrcamentoItemLote. Each row holds a
 * quantity for one lot code, tied to its line by OrcamentoItemID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.OrcamentoItemLote")]
    public class OrcamentoItemLote
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long OrcamentoItemID { get; set; }
        public decimal Qtde { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// Nullable, so a lot may have no expiry date.
        /// </summary>
        public Nullable<DateTime> DataVencimento { get; set; }

        public virtual OrcamentoItem OrcamentoItem { get; set; }
    }
}
