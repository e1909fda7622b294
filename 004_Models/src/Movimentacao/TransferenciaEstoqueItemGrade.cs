/*
 * Entity Framework entity mapped to Estoque.TransferenciaEstoqueItemGrade although it sits in the
 * Movimentacao namespace. Each row holds a Qtde for one grade cell, given by a LinhaID and a
 * ColunaID, under one TransferenciaEstoqueItem.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Estoque.TransferenciaEstoqueItemGrade")]
    public class TransferenciaEstoqueItemGrade
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long TransferenciaEstoqueItemID { get; set; }
        [Required]
        public int LinhaID { get; set; }
        [Required]
        public int ColunaID { get; set; }
        public decimal Qtde { get; set; }
        /// <summary>
        /// Linha and Coluna both point at GradeItem, so ForeignKey names the ID column each uses;
        /// LinhaGUID and ColunaGUID below are in memory only.
        /// </summary>
        [ForeignKey("LinhaID")]
        public virtual GradeItem Linha { get; set; }
        [ForeignKey("ColunaID")]
        public virtual GradeItem Coluna { get; set; }
        public virtual Models.Estoque.TransferenciaEstoqueItem TransferenciaEstoqueItem { get; set; }

        #region Atributos Transientes

        [NotMapped]
        public string LinhaGUID { get; set; }

        [NotMapped]
        public string ColunaGUID { get; set; } 

        #endregion
    }
}
