/*
 * Assigns the sector an item leaves from in one establishment. It has three required IDs, each
 * paired by name with a navigation (Estabelecimento, Item, Setor), plus unmapped GUID and name
 * strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Estoque;

namespace Models.Movimentacao
{
    /// <summary>
    /// The sector from which an item leaves, per establishment.
    /// </summary>
    [Table("Movimentacao.ItemSetorSaida")]
    public class ItemSetorSaida
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long EstabelecimentoID { get; set; }
        public long ItemID { get; set; }
        public long SetorID { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Item Item { get; set; }
        public virtual Setor Setor { get; set; }

        /// <summary>
        /// Not stored: these four strings carry the establishment's and sector's GUID and name as
        /// text, and they stay null unless a caller fills them.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public string EstabelecimentoNome { get; set; }
        [NotMapped]
        public string SetorGuid { get; set; }
        [NotMapped]
        public string SetorNome { get; set; }
    }
}
