/*
 * Maps a lot, series and quantity record of a DocumentoItem. Fabricacao is a string while
 * DataVencimento is a nullable DateTime, so the two cannot be compared without parsing.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoItemLote")]
    public class DocumentoItemLote
    {
        [Key]
        public long ID { get; set; }
        public DateTime? DataVencimento { get; set; }
        public long DocumentoItemID { get; set; }
        public string Fabricacao { get; set; }
        public string Lote { get; set; }
        public decimal Qtde { get; set; }
        public string Serie { get; set; }

        [ForeignKey("DocumentoItemID")]
        public virtual DocumentoItem DocumentoItem { get; set; }
    }
}
