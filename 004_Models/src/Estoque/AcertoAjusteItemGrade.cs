/*
 * Maps one row of table Estoque.AcertoAjusteItemGrade through Entity Framework attributes: a
 * quantity (Qtde) set against a Linha and Coluna pair of GradeItem rows, under the
 * AcertoAjusteItem whose key is in AcertoAjusteItemID. The four NotMapped strings live only on the
 * object and are not read from or written to the table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;


namespace Models.Estoque
{
    [Table("Estoque.AcertoAjusteItemGrade")]
    public class AcertoAjusteItemGrade {           
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long AcertoAjusteItemID { get; set; }

        /// <summary>
        /// An int can't be null, so [Required] here never fails validation and a zero ID passes it.
        /// </summary>
        [Required]
        public int LinhaID { get; set; }

        [Required]
        public int ColunaID { get; set; }

        public decimal Qtde { get; set; }

        [ForeignKey("LinhaID")]
        public virtual GradeItem Linha { get; set; }

        [ForeignKey("ColunaID")]
        public virtual GradeItem Coluna { get; set; }

        public virtual AcertoAjusteItem AcertoAjusteItem { get; set; }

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
