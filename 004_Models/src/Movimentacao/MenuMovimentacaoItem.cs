using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// An entry of a sales menu: an item or a category, with its order.
    /// </summary>
    [Table("Movimentacao.MenuMovimentacaoItem")]
    public class MenuMovimentacaoItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int? CategoriaID { get; set; }
        public byte CategoriaOrdem { get; set; }
        public long? ItemID { get; set; }
        public long MenuMovimentacaoID { get; set; }
        public string Nome { get; set; }
        public bool Pausar { get; set; }
        public short Sequencia { get; set; }

        public virtual Categoria Categoria { get; set; }
        public virtual Item Item { get; set; }

        public virtual ICollection<MenuMovimentacaoItemSub> MenuMovimentacaoItemSub { get; set; }

        [NotMapped]
        public string CategoriaGuid { get; set; }
        [NotMapped]
        public string ItemGuid { get; set; }

        public MenuMovimentacaoItem()
        {
            MenuMovimentacaoItemSub = new HashSet<MenuMovimentacaoItemSub>();
        }
    }
}
