/*
 * Holds one entry of a menu, which can point at an Item, a Categoria or both, and owns its
 * sub-entries in MenuMovimentacaoItemSub. Each entry belongs to a MenuMovimentacao through the
 * required MenuMovimentacaoID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// An entry of a menu: a product or a category, shown in Sequencia order; Pausar hides it
    /// without deleting it.
    /// </summary>
    [Table("Movimentacao.MenuMovimentacaoItem")]
    public class MenuMovimentacaoItem
    {
        public MenuMovimentacaoItem()
        {
            MenuMovimentacaoItemSub = new HashSet<MenuMovimentacaoItemSub>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long MenuMovimentacaoID { get; set; }
        /// <summary>
        /// A byte, so positions run from 0 to 255; a menu with more entries than that cannot give
        /// each one a distinct Sequencia.
        /// </summary>
        public byte Sequencia { get; set; }
        public bool Pausar { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Both keys are nullable, and nothing in the class requires exactly one of them to be set.
        /// </summary>
        public long? ItemID { get; set; }
        public int? CategoriaID { get; set; }
        public int CategoriaOrdem { get; set; }

        public virtual MenuMovimentacao MenuMovimentacao { get; set; }
        public virtual Item Item { get; set; }
        public virtual Categoria Categoria { get; set; }
        public virtual ICollection<MenuMovimentacaoItemSub> MenuMovimentacaoItemSub { get; set; }

        [NotMapped]
        public string ItemGuid { get; set; }
        [NotMapped]
        public string CategoriaGuid { get; set; }
    }
}
