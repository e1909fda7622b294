using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// A sales menu (price table and sequence of items) of the company.
    /// </summary>
    [Table("Movimentacao.MenuMovimentacao")]
    public class MenuMovimentacao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public bool Ativo { get; set; }
        public int EmpresaID { get; set; }
        public string Nome { get; set; }
        public int? PrecoID { get; set; }
        public byte Status { get; set; }
        public byte Tipo { get; set; }

        public virtual Preco Preco { get; set; }

        public virtual ICollection<MenuMovimentacaoItem> MenuMovimentacaoItem { get; set; }

        [NotMapped]
        public string PrecoGuid { get; set; }

        public MenuMovimentacao()
        {
            MenuMovimentacaoItem = new HashSet<MenuMovimentacaoItem>();
        }
    }
}
