/*
 * Links one establishment menu list to one MenuMovimentacao, both through non-nullable keys, and
 * records the week days on which that menu applies.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>A menu of an establishment's list and the week days it is offered on.</summary>
    [Table("Movimentacao.MenuEstabelecimentoItem")]
    public class MenuEstabelecimentoItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long MenuEstabelecimentoID { get; set; }
        public long MenuMovimentacaoID { get; set; }
        /// <summary>
        /// Tipo is its own column here, independent of MenuEstabelecimento.Tipo.
        /// </summary>
        public byte Tipo { get; set; }
        /// <summary>
        /// Each day is a separate flag, so any mix can be stored, including all seven days or none.
        /// </summary>
        public bool Domingo { get; set; }
        public bool SegundaFeira { get; set; }
        public bool TercaFeira { get; set; }
        public bool QuartaFeira { get; set; }
        public bool QuintaFeira { get; set; }
        public bool SextaFeira { get; set; }
        public bool Sabado { get; set; }

        public virtual MenuEstabelecimento MenuEstabelecimento { get; set; }
        public virtual MenuMovimentacao MenuMovimentacao { get; set; }

        [NotMapped]
        public string MenuMovimentacaoGuid { get; set; }
    }
}
