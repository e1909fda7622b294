/*
 * Entity Framework entity mapped to Estoque.TransferenciaEstoqueItemGradeAutorizado, with the same
 * columns as TransferenciaEstoqueItemGrade: a Qtde per LinhaID and ColunaID grade cell under one
 * TransferenciaEstoqueItem, kept in its own table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Estoque.TransferenciaEstoqueItemGradeAutorizado")]
    public class TransferenciaEstoqueItemGradeAutorizado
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
        /// Both navigations target GradeItem, so ForeignKey ties Linha to LinhaID and Coluna to
        /// ColunaID; the GUID strings below are NotMapped and live only in memory.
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
