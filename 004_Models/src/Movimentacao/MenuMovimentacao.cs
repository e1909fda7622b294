/*
 * Defines a named sales menu for a company on top of one Preco row and owns its entries in
 * MenuMovimentacaoItem. Establishment lists reach it through MenuEstabelecimentoItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// A sales menu (delivery, self-service…) over one price table; Status 1 marks it deleted.
    /// </summary>
    [Table("Movimentacao.MenuMovimentacao")]
    public class MenuMovimentacao
    {
        public MenuMovimentacao()
        {
            MenuMovimentacaoItem = new HashSet<MenuMovimentacaoItem>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        /// <summary>
        /// These attributes also drive validation messages, where {0} is the field name and {1} the
        /// limit. For an 81-character Nome, the message reads "Limite do campo Nome é 80
        /// caracteres".
        /// </summary>
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        public byte Tipo { get; set; }
        public byte Status { get; set; }
        public bool Ativo { get; set; }
        public int PrecoID { get; set; }

        public virtual Preco Preco { get; set; }
        public virtual ICollection<MenuMovimentacaoItem> MenuMovimentacaoItem { get; set; }

        [NotMapped]
        public string PrecoGuid { get; set; }
    }
}
