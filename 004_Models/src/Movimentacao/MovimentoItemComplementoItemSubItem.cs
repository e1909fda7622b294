/*
 * Entity Framework maps this class to a sub-item row. Beyond the usual key, GUID and timestamps,
 * it holds only the link to its parent complement item. It carries no values of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// A sub-item of a chosen complement item.
    /// </summary>
    [Table("Movimentacao.MovimentoItemComplementoItemSubItem")]
    public class MovimentoItemComplementoItemSubItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long MovimentoItemComplementoItemID { get; set; }

        public virtual MovimentoItemComplementoItem MovimentoItemComplementoItem { get; set; }
    }
}
