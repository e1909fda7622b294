/*
 * Entity Framework maps this class to a chosen complement group of one movement line. It links the
 * group definition (ItemComplementoID) and the line (MovimentoItemID), and keeps a Total and a
 * note. The items picked inside the group hang off it as MovimentoItemComplementoItem rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// A complement group chosen for a movement line (e.g. toppings), with its items.
    /// </summary>
    [Table("Movimentacao.MovimentoItemComplemento")]
    public class MovimentoItemComplemento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ItemComplementoID { get; set; }
        public string Observacao { get; set; }
        public decimal Total { get; set; }
        public long MovimentoItemID { get; set; }

        public virtual ItemComplemento ItemComplemento { get; set; }
        public virtual MovimentoItem MovimentoItem { get; set; }

        public virtual ICollection<MovimentoItemComplementoItem> MovimentoItemComplementoItem { get; set; }

        /// <summary>
        /// The set starts empty, so chosen items can be added to a new group without a null check.
        /// </summary>
        public MovimentoItemComplemento()
        {
            MovimentoItemComplementoItem = new HashSet<MovimentoItemComplementoItem>();
        }
    }
}
