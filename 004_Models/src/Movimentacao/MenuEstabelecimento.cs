using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Movimentacao
{
    /// <summary>
    /// The sales menus of an establishment, one set per Tipo, by day of the week.
    /// </summary>
    [Table("Movimentacao.MenuEstabelecimento")]
    public class MenuEstabelecimento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public bool Ativo { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Status { get; set; }
        public byte Tipo { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        public virtual ICollection<MenuEstabelecimentoItem> MenuEstabelecimentoItem { get; set; }

        [NotMapped]
        public string EstabelecimentoGuid { get; set; }

        public MenuEstabelecimento()
        {
            MenuEstabelecimentoItem = new HashSet<MenuEstabelecimentoItem>();
        }
    }
}
