/*
 * Entity for table Movimentacao.TrocaDevolucaoItem: one line of a TrocaDevolucao pointing at a
 * product and at the MovimentoItem it comes from. It stores the amount and quantity to return and
 * may own grade rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.TrocaDevolucaoItem")]
    public class TrocaDevolucaoItem
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int TrocaDevolucaoID { get; set; }
        public long MovimentoItemID { get; set; }
        public long ItemID { get; set; }

        /// <summary>
        /// These are the stored amounts; Valor, Qtde and ValorTotal below share no code with them,
        /// so nothing here copies or computes between the two sets.
        /// </summary>
        public decimal ValorDevolver { get; set; }
        public decimal QtdeDevolver { get; set; }

        public virtual Item Item { get; set; }
        public virtual MovimentoItem MovimentoItem { get; set; }
        public virtual ICollection<TrocaDevolucaoItemGrade> TrocaDevolucaoItemGrade { get; set; }

        [NotMapped]
        public string ItemGuid { get; set; }

        [NotMapped]
        public string MovimentoItemGuid { get; set; }

        [NotMapped]
        public bool Selecionado { get; set; }

        [NotMapped]
        public decimal Valor { get; set; }

        [NotMapped]
        public decimal Qtde { get; set; }

        [NotMapped]
        public decimal ValorTotal { get; set; }

        public TrocaDevolucaoItem()
        {
            // Starts empty, never null, on a new line.
            TrocaDevolucaoItemGrade = new HashSet<TrocaDevolucaoItemGrade>();
        }
    }
}
