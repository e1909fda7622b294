/*
 * Entity Framework maps this class to one item picked inside a line's complement group. The row
 * records its quantity, total and note, plus an optional unit of measure and sector. Each picked
 * item can carry its own composition rows and sub-items. ItemNome is held only in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Estoque;

namespace Models.Movimentacao
{
    /// <summary>
    /// One item chosen in a movement line's complement group.
    /// </summary>
    [Table("Movimentacao.MovimentoItemComplementoItem")]
    public class MovimentoItemComplementoItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ItemID { get; set; }
        public string Observacao { get; set; }
        public decimal Qtde { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// MedidaID and SetorID are nullable, so a picked item may have no unit or sector. In that
        /// case the Medida and Setor navigations stay empty.
        /// </summary>
        public int? MedidaID { get; set; }
        public long? SetorID { get; set; }
        public long MovimentoItemComplementoID { get; set; }

        public virtual Item Item { get; set; }
        public virtual Medida Medida { get; set; }
        public virtual Setor Setor { get; set; }
        public virtual MovimentoItemComplemento MovimentoItemComplemento { get; set; }

        public virtual ICollection<MovimentoItemComposicao> MovimentoItemComposicao { get; set; }
        public virtual ICollection<MovimentoItemComplementoItemSubItem> MovimentoItemComplementoItemSubItem { get; set; }

        [NotMapped]
        public string ItemNome { get; set; }

        /// <summary>
        /// Both child sets start empty, so composition rows and sub-items can be added before the
        /// row is saved or loaded.
        /// </summary>
        public MovimentoItemComplementoItem()
        {
            MovimentoItemComposicao = new HashSet<MovimentoItemComposicao>();
            MovimentoItemComplementoItemSubItem = new HashSet<MovimentoItemComplementoItemSubItem>();
        }
    }
}
