/*
 * Stores the quantity of a returned or exchanged item for one grid cell, given by a line and a
 * column that are both GradeItem records. The unmapped GUID and Nome strings carry display and
 * form values.
 */
using System;
using Models.dbo;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Models.Movimentacao
{
    [Table("Movimentacao.TrocaDevolucaoItemGrade")]
    public class TrocaDevolucaoItemGrade
    {
        //Atributos
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int TrocaDevolucaoItemID { get; set; }
        [Required]
        public int LinhaID { get; set; }
        [Required]
        public int ColunaID { get; set; }
        /// <summary>
        /// Decimal, so fractional quantities are allowed.
        /// </summary>
        public decimal Qtde { get; set; }

        //Relacionamento
        [ForeignKey("LinhaID")]
        public virtual Models.Movimentacao.GradeItem Linha { get; set; }
        [ForeignKey("ColunaID")]
        public virtual Models.Movimentacao.GradeItem Coluna { get; set; }
        public virtual Models.Movimentacao.TrocaDevolucaoItem TrocaDevolucaoItem { get; set; }

        //Não mapeados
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
