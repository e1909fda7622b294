/*
 * Maps one row of table Estoque.BalancoItemGrade: a quantity for one Linha and Coluna pair of
 * GradeItem rows under a BalancoItem, with a byte Contagem. LinhaGUID and ColunaGUID are NotMapped
 * strings carried only on the object.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlClient;

using Models.dbo;
using Models.Seguranca;
using Models.Movimentacao;

namespace Models.Estoque
{
    [Table("Estoque.BalancoItemGrade")]
    public class BalancoItemGrade
    {            
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long BalancoItemID { get; set; }

        [Required]
        public int LinhaID { get; set; }

        [Required]
        public int ColunaID { get; set; }

        public decimal Qtde { get; set; }

        /// <summary>
        /// Starts at 0 on each new object, so a row saved without setting it stores 0; as a byte it
        /// holds 0 to 255.
        /// </summary>
        public byte Contagem { get; set; } = 0;

        [ForeignKey("LinhaID")]
        public virtual GradeItem Linha { get; set; }

        [ForeignKey("ColunaID")]
        public virtual GradeItem Coluna { get; set; }

        public virtual BalancoItem BalancoItem { get; set; }

        [NotMapped]
        public string LinhaGUID { get; set; }

        [NotMapped]
        public string ColunaGUID { get; set; }
    }
}
