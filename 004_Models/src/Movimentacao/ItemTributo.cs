/*
 * One tax rule of an item, tied by ItemID to Item.ItemTributo and by SituacaoTributariaID to its
 * SituacaoTributaria. The ST fields (STAliquota, STMVA, STReducaoBase, STModalidade, STTipo,
 * STSomarIPIBase) sit beside the main Aliquota on the same row. The rule's CFOPs hang from it as
 * ItemTributoCFOP rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Sped;

namespace Models.Movimentacao
{
    /// <summary>
    /// One tax rule of an item (ICMS, ST, IPI…), with the CFOPs it applies to.
    /// </summary>
    [Table("Movimentacao.ItemTributo")]
    public class ItemTributo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public decimal Aliquota { get; set; }
        public long ItemID { get; set; }
        public byte Modalidade { get; set; }
        public byte? Origem { get; set; }
        public decimal ReducaoBase { get; set; }
        public decimal STAliquota { get; set; }
        public decimal STMVA { get; set; }
        public byte STModalidade { get; set; }
        public decimal STReducaoBase { get; set; }
        public bool STSomarIPIBase { get; set; }
        public byte STTipo { get; set; }
        public int SituacaoTributariaID { get; set; }
        public byte Tipo { get; set; }
        public byte TributoTipo { get; set; }

        public virtual SituacaoTributaria SituacaoTributaria { get; set; }

        public virtual ICollection<ItemTributoCFOP> ItemTributoCFOP { get; set; }

        [NotMapped]
        public string SituacaoTributariaGuid { get; set; }

        public ItemTributo()
        {
            // Starts empty so CFOPs can be added to a new rule before saving. ItemTributoCFOP does
            // not override Equals, so the set keeps rows by reference.
            ItemTributoCFOP = new HashSet<ItemTributoCFOP>();
        }
    }
}
