/*
 * Maps a row of the Movimentacao.MovimentoItemComposicao table: a quantity of an item, with its
 * measure and sector, that can hang off a movement item or a complement item.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MovimentoItemComposicao")]
    public class MovimentoItemComposicao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        /// <summary>
        /// Both parent keys are nullable, so a row may point to either parent, both or neither;
        /// only the complement item has a navigation property here.
        /// </summary>
        public long? MovimentoItemID { get; set; }
        public long? MovimentoItemComplementoItemID { get; set; }
        public long ItemID { get; set; }
        public int MedidaID { get; set; }
        public long SetorID { get; set; }
        public decimal Qtde { get; set; }

        public virtual Item Item { get; set; }
        public virtual MovimentoItemComplementoItem MovimentoItemComplementoItem { get; set; }
    }
}
