/*
 * Maps a row of the Movimentacao.MovimentoItemLote table: a quantity of a movement item tied to a
 * lot, with optional manufacture text, serial and expiry date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MovimentoItemLote")]
    public class MovimentoItemLote
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long MovimentoItemID { get; set; }
        public decimal Qtde { get; set; }
        /// <summary>
        /// Only Lote is marked Required; Fabricacao and Serie are free text that may be null, and
        /// DataVencimento is nullable.
        /// </summary>
        [Required]
        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        public DateTime? DataVencimento { get; set; }

        public virtual MovimentoItem MovimentoItem { get; set; }
    }
}
