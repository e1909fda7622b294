/*
 * Maps one item line of a quote to Movimentacao.OrcamentoItem, tied to its quote by OrcamentoID.
 * It records the item, quantity, conversion factor and unit, unit value, discount, surcharge and
 * totals, plus an optional measure and sector. Each line can be split into grid cells
 * (OrcamentoItemGrade) and into lots (OrcamentoItemLote), both pointing back through
 * OrcamentoItemID. The name and GUID strings at the end are in memory only.
 */
using Models.Estoque;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.OrcamentoItem")]
    public class OrcamentoItem
    {
        /// <summary>
        /// Starts both breakdown collections empty, so grid and lot entries can be added straight
        /// away on a new line.
        /// </summary>
        public OrcamentoItem()
        {
            this.OrcamentoItemGrade = new HashSet<OrcamentoItemGrade>();
            this.OrcamentoItemLote = new HashSet<OrcamentoItemLote>();
        }
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Codigo { get; set; }
        public long OrcamentoID { get; set; }
        public long ItemID { get; set; }
        /// <summary>
        /// Description only sets label metadata; it adds no validation to the byte.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Description = "Situação")]
        public byte Situacao { get; set; }
        public short Sequencial { get; set; }
        public decimal Qde { get; set; }
        public decimal Fator { get; set; }
        public string FatorMedida { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorTotal { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal SubTotal { get; set; }
        /// <summary>
        /// MedidaID and SetorID are nullable, so the Medida and Setor navigations may be null for a
        /// line.
        /// </summary>
        public Nullable<int> MedidaID { get; set; }
        public Nullable<long> SetorID { get; set; }
        public string Observacao { get; set; }

        public virtual Orcamento Orcamento { get; set; }
        public virtual Item Item { get; set; }
        public virtual Medida Medida { get; set; }
        public virtual Setor Setor { get; set; }
        public virtual ICollection<OrcamentoItemGrade> OrcamentoItemGrade { get; set; }
        public virtual ICollection<OrcamentoItemLote> OrcamentoItemLote { get; set; }
        /// <summary>
        /// Not stored; ItemNome holds a display name, and the GUID strings hold references as text
        /// beside the numeric keys.
        /// </summary>
        [NotMapped]
        public string ItemNome { get; set; }
        [NotMapped]
        public string ItemGUID { get; set; }
        [NotMapped]
        public string MedidaGUID { get; set; }
        [NotMapped]
        public string SetorGUID { get; set; }
    }
}
