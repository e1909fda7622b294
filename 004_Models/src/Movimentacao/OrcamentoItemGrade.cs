/*
 * Maps the grid breakdown of a quote item line to Movimentacao.OrcamentoItemGrade. Each row
 * records the quantity for one cell, chosen by a row and a column that are both GradeItem entries.
 * The cell belongs to its line through OrcamentoItemID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.OrcamentoItemGrade")]
    public class OrcamentoItemGrade
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long OrcamentoItemID { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public int LinhaID { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public int ColunaID { get; set; }
        public decimal Qtde { get; set; }

        /// <summary>
        /// Both navigations have the GradeItem type, so each needs an explicit ForeignKey to tell
        /// row from column.
        /// </summary>
        [ForeignKey(nameof(LinhaID))]
        public virtual GradeItem Linha { get; set; }

        [ForeignKey(nameof(ColunaID))]
        public virtual GradeItem Coluna { get; set; }

        public virtual OrcamentoItem OrcamentoItem { get; set; }

        /// <summary>
        /// The GUIDs and names of row and column are kept in memory only and are not loaded from
        /// the navigations here.
        /// </summary>
        [NotMapped]
        public string LinhaGUID { get; set; }
        [NotMapped]
        public string ColunaGUID { get; set; }
        [NotMapped]
        public string LinhaNome { get; set; }
        [NotMapped]
        public string ColunaNome { get; set; }
    }
}
