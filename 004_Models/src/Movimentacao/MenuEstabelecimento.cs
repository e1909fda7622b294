/*
 * Heads the list of menus one establishment offers for a Tipo and owns MenuEstabelecimentoItem
 * rows. Each of those rows points at a MenuMovimentacao and carries week-day flags. The
 * constructor creates the item set, so a new list can be filled before it is saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// The menus an establishment offers for one Tipo, per week day; Status 1 marks it deleted.
    /// </summary>
    [Table("Movimentacao.MenuEstabelecimento")]
    public class MenuEstabelecimento
    {
        public MenuEstabelecimento()
        {
            MenuEstabelecimentoItem = new HashSet<MenuEstabelecimentoItem>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Tipo { get; set; }
        public byte Status { get; set; }
        public bool Ativo { get; set; }

        /// <summary>
        /// Written with the full namespace because this file has no using directive for Models.dbo.
        /// </summary>
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual ICollection<MenuEstabelecimentoItem> MenuEstabelecimentoItem { get; set; }

        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
