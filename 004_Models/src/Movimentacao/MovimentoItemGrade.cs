/*
 * Maps a row of the Movimentacao.MovimentoItemGrade table, holding the quantity of a movement item
 * for one row/column cell of a grid. The row and column are GradeItem records, and unmapped
 * strings carry their GUIDs and names alongside the entity without being stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MovimentoItemGrade")]
    public class MovimentoItemGrade
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long MovimentoItemID { get; set; }
        [Required]
        public int LinhaID { get; set; }
        [Required]
        public int ColunaID { get; set; }
        public decimal Qtde { get; set; }
        /// <summary>
        /// Linha and Coluna both point at GradeItem, so each ForeignKey attribute names its key
        /// column explicitly; this keeps Entity Framework from merging or guessing the two
        /// relationships.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("LinhaID")]
        public virtual GradeItem Linha { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("ColunaID")]
        public virtual GradeItem Coluna { get; set; }
        public virtual MovimentoItem MovimentoItem { get; set; }

        /// <summary>
        /// These four NotMapped strings are never read from or written to the table, so they stay
        /// null unless code fills them.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string LinhaGUID { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string ColunaGUID { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string LinhaNome { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string ColunaNome { get; set; }
    }
}
