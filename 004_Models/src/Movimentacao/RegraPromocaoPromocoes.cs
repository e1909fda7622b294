/*
 * Maps one Preco entry of a RegraPromocao with three decimals, DescontoReal, DescontoPercentual
 * and Quantidade, plus navigation properties to the rule and the Preco.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Movimentacao.RegraPromocaoPromocoes")]
    public class RegraPromocaoPromocoes
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long RegraPromocaoID { get; set; }
        public int PrecoID { get; set; }
        /// <summary>
        /// The two discount fields are kept side by side; nothing here keeps them consistent or
        /// chooses between them.
        /// </summary>
        public decimal DescontoReal { get; set; }
        public decimal DescontoPercentual { get; set; }
        public decimal Quantidade { get; set; }

        public virtual RegraPromocao RegraPromocao { get; set; }
        public virtual Preco Preco { get; set; }

        [NotMapped]
        public string PrecoGuid { get; set; }
    }
}
