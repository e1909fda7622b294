/*
 * Entity Framework entity mapped to Aeb.PedidoItem, holding one order line's item, unit of
 * measure, quantities, price and times, together with its tickets, complements, exclusions and
 * transfers. The constructor starts the four collections as empty sets, so Comanda is never null
 * on a new line. Pedido's commission methods read Status and Comanda from these lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;

namespace Models.Aeb
{
    /// <summary>
    /// One line of a table or ticket order. Status 0 is an active line.
    /// </summary>
    [Table("Aeb.PedidoItem")]
    public class PedidoItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ItemID { get; set; }
        /// <summary>
        /// Nullable, so a line may have no unit of measure; Medida is then null.
        /// </summary>
        public int? MedidaID { get; set; }
        public string Observacao { get; set; }
        public byte Origem { get; set; }
        public long PedidoID { get; set; }
        public decimal Qde { get; set; }
        public decimal QdeSolicitada { get; set; }
        public short Sequencial { get; set; }
        /// <summary>
        /// Pedido's commission query counts only lines with Status 0; any other value excludes the
        /// line's tickets from the service charge.
        /// </summary>
        public byte Status { get; set; }
        public decimal TempoEstimado { get; set; }
        public decimal TempoExecutado { get; set; }
        public decimal Valor { get; set; }

        public virtual Item Item { get; set; }
        public virtual Medida Medida { get; set; }
        public virtual Pedido Pedido { get; set; }

        /// <summary>
        /// The tickets of this line; Pedido keeps only those marked Comissionado when it sums
        /// commission.
        /// </summary>
        public virtual ICollection<Comanda> Comanda { get; set; }
        public virtual ICollection<PedidoItemComplemento> PedidoItemComplemento { get; set; }
        public virtual ICollection<PedidoItemExclusao> PedidoItemExclusao { get; set; }
        public virtual ICollection<PedidoItemTransferencia> PedidoItemTransferencia { get; set; }

        /// <summary>
        /// NotMapped members are not stored in the table; ValorTotal is not computed in this class,
        /// so it holds only what a caller assigns.
        /// </summary>
        [NotMapped]
        public string Identificacao { get; set; }
        [NotMapped]
        public string InclusaoAPI { get; set; }
        [NotMapped]
        public string ItemGuid { get; set; }
        [NotMapped]
        public string Localizacao { get; set; }
        [NotMapped]
        public string MedidaGuid { get; set; }
        [NotMapped]
        public string MedidaSigla { get; set; }
        [NotMapped]
        public string PedidoObservacaoDescricao { get; set; }
        [NotMapped]
        public decimal ValorTotal { get; set; }

        public PedidoItem()
        {
            Comanda = new HashSet<Comanda>();
            PedidoItemComplemento = new HashSet<PedidoItemComplemento>();
            PedidoItemExclusao = new HashSet<PedidoItemExclusao>();
            PedidoItemTransferencia = new HashSet<PedidoItemTransferencia>();
        }
    }
}
