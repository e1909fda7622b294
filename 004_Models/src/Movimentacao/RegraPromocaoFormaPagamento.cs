/*
 * Maps one link between a RegraPromocao, by long key, and a FormaPagamento, by int key, with
 * navigation properties to both sides.
 */
namespace Models.Movimentacao
{
    using Models.Financeiro;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Movimentacao.RegraPromocaoFormaPagamento")]
    public class RegraPromocaoFormaPagamento
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long RegraPromocaoID { get; set; }
        public int FormaPagamentoID { get; set; }

        public virtual FormaPagamento FormaPagamento { get; set; }
        public virtual RegraPromocao RegraPromocao { get; set; }
    
        /// <summary>
        /// Unstored GUID text kept apart from FormaPagamentoID; changing one does not change the
        /// other.
        /// </summary>
        [NotMapped]
        public string FormaPagamentoGuid { get; set; }
    }
}
