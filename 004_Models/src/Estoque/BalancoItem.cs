/*
 * Maps one row of table Estoque.BalancoItem, one Item within the Balanco keyed by BalancoID. It
 * holds the unit, cost, a byte state code and several decimal quantities: current stock, three
 * counts, a final count and an adjusted count. Breakdowns by grade and by lot hang off it as the
 * BalancoItemGrade and BalancoItemLote collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;
using Enumerador.Estoque;


namespace Models.Estoque
{
    [Table("Estoque.BalancoItem")]
    public class BalancoItem {

        /// <summary>
        /// Both child collections start empty, so a new item can take grade and lot rows at once.
        /// </summary>
        public BalancoItem() {
            this.BalancoItemGrade = new HashSet<BalancoItemGrade>();
            this.BalancoItemLote = new HashSet<BalancoItemLote>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long BalancoID { get; set; }
        public long ItemID { get; set; }
        public int MedidaID { get; set; }
        public decimal Custo { get; set; }
        public byte Situacao { get; set; }
        /// <summary>
        /// The six quantities are stored as given; nothing in this class derives one from another.
        /// </summary>
        public decimal EstoqueAtual { get; set; }
        public decimal Contagem1 { get; set; }
        public decimal Contagem2 { get; set; }
        public decimal Contagem3 { get; set; }
        public decimal ContagemFinal { get; set; }
        public decimal ContagemAjustada { get; set; }

        public virtual Item Item { get; set; }

        public virtual Medida Medida { get; set; }

        public virtual ICollection<BalancoItemGrade> BalancoItemGrade { get; set; }
        public virtual ICollection<BalancoItemLote> BalancoItemLote { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            // Recomputed on each read from Situacao through GenericEnum over BalancoItemSituacao;
            // not stored.
            get { return Enumerador.GenericEnum<BalancoItemSituacao>.GetDescription(Situacao); }
        }

        /// <summary>
        /// NotMapped, so this flag is never saved.
        /// </summary>
        [NotMapped]
        public bool ItemZerado { get; set; }
    }
}
