/*
 * Maps a sub-item of a complement option to the Movimentacao.ItemComplementoProdutoSubItem table.
 * It links the option to another Item with a QtdeSaida quantity and its own display name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemComplementoProdutoSubItem")]
    public class ItemComplementoProdutoSubItem
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 ItemComplementoProdutoID { get; set; }
        public Int64 ItemID { get; set; }
        public Byte Status { get; set; }
        public String NomeExibir { get; set; }
        public Decimal QtdeSaida { get; set; }

        public virtual Item Item { get; set; }

        /// <summary>
        /// Unmapped, so it is held only in memory.
        /// </summary>
        [NotMapped]
        public string ItemGuid { get; set; }
    }
}
