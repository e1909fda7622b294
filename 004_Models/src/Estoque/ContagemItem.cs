/*
 * Entity for table Estoque.ContagemItem: one counted line of a Contagem, with a quantity, a factor
 * and an optional measure, and a Tipo byte turned into text by TipoNome via ContagemTipo.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Estoque;
using Enumerador.Financeiro;
namespace Models.Estoque
{
    [TrackChanges("ContagemItem", "Estoque/ContagemItem")]
    [Table("Estoque.ContagemItem")]
    public class ContagemItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ContagemID { get; set; }
        /// <summary>
        /// Nullable, so a line can carry only Codigo with no linked Item, and the Item navigation
        /// then stays null.
        /// </summary>
        public Nullable<long> ItemID { get; set; }

        public byte Tipo { get; set; }
        public string Codigo { get; set; }

        public decimal Quantidade { get; set; }

        public Nullable<int> MedidaID { get; set; }

        public decimal Fator { get; set; }

        public virtual Models.Movimentacao.Item Item { get; set; }

        [NotMapped]
        public string TipoNome
        {
            get
            {
                return GenericEnum<ContagemTipo>.GetDescription(Tipo);
            }
        }
    }
}
