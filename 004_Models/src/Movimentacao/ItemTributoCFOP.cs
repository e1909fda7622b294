/*
 * One CFOP attached to an item tax rule through ItemTributoID. Principal flags the default CFOP,
 * but nothing in this class limits how many rows of one rule have it set, so code that picks the
 * default must handle zero or several.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Sped;

namespace Models.Movimentacao
{
    /// <summary>
    /// A CFOP of an item's tax rule; Principal marks the default one.
    /// </summary>
    [Table("Movimentacao.ItemTributoCFOP")]
    public class ItemTributoCFOP
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int CFOPID { get; set; }
        public long ItemTributoID { get; set; }
        public bool Principal { get; set; }

        public virtual CFOP CFOP { get; set; }

        [NotMapped]
        public string CfopGuid { get; set; }
    }
}
