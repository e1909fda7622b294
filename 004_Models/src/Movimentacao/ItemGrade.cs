/*
 * Maps the quantity of one item in one grid cell to the Movimentacao.ItemGrade table. The cell is
 * given by a row and a column GradeItem, for one establishment and sector. Four unmapped Guid
 * strings sit beside the stored IDs for in-memory use.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemGrade")]
    public class ItemGrade
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 ItemID { get; set; }
        [Required]
        public Int32 LinhaID { get; set; }
        [Required]
        public Int32 ColunaID { get; set; }
        public Decimal Qtde { get; set; }
        [Required]
        public Int64 EstabelecimentoID { get; set; }
        [Required]
        public Int64 SetorID { get; set; }

        /// <summary>
        /// Linha and Coluna both reference GradeItem, so each ForeignKey attribute binds one of
        /// them to its own column and keeps the two relationships apart.
        /// </summary>
        [ForeignKey("LinhaID")]
        public virtual GradeItem Linha { get; set; }
        [ForeignKey("ColunaID")]
        public virtual GradeItem Coluna { get; set; }

        public virtual Item Item { get; set; }
        public virtual dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.Estoque.Setor Setor { get; set; }

        [NotMapped]
        public string LinhaGuid { get; set; }
        [NotMapped]
        public string ColunaGuid { get; set; }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public string SetorGuid { get; set; }

    }
}
