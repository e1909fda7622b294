/*
 * Entity Framework entity for Movimentacao.MenuMovimentacaoItemSub: one Item placed at a short
 * Sequencia position under a MenuMovimentacaoItemID, with a Pausar flag and an in-memory ItemGuid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MenuMovimentacaoItemSub")]
    public class MenuMovimentacaoItemSub
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        /// <summary>
        /// No navigation property is declared for this ID, so it is a key column only.
        /// </summary>
        public long MenuMovimentacaoItemID { get; set; }
        public short Sequencia { get; set; }
        public long ItemID { get; set; }
        public bool Pausar { get; set; }

        public virtual Item Item { get; set; }
        [NotMapped]
        public string ItemGuid { get; set; }
    }
}
