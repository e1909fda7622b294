/*
 * Maps a quantity for one column and row pair on a DocumentoItem, reached through DocumentoItemID.
 * ColunaID and LinhaID have no navigation properties here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoItemGrade")]
    public class DocumentoItemGrade
    {
        [Key]
        public long ID { get; set; }
        public int ColunaID { get; set; }
        public long DocumentoItemID { get; set; }
        public int LinhaID { get; set; }
        public decimal Qtde { get; set; }

        [ForeignKey("DocumentoItemID")]
        public virtual DocumentoItem DocumentoItem { get; set; }
    }
}
