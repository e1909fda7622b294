/*
 * Entity Framework row of Evento.EventoItemDestino: one Item tied to one Evento with a Valor, a
 * Quantidade and a ValorTotal, plus read-only display strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Evento
{
    [Table("Evento.EventoItemDestino")]
    public class EventoItemDestino
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public long EventoID { get; set; }
        public long ItemID { get; set; }
        public decimal Valor { get; set; }
        public decimal Quantidade { get; set; }
        /// <summary>
        /// Stored as set; nothing in this class computes it from Valor and Quantidade.
        /// </summary>
        public decimal ValorTotal { get; set; }
        public virtual Evento Evento { get; set; }
        public virtual Movimentacao.Item Item { get; set; }

        [NotMapped]
        public string ValorFormatado
        {
            // The "N" format uses the current culture with group separators and its default
            // decimals, e.g. 1234.5 becomes "1,234.50" under en-US; the other two Formatado
            // properties work the same way.
            get { return Valor.ToString("N"); }
        }
        [NotMapped]
        public string QuantidadeFormatado
        {
            get { return Quantidade.ToString("N"); }
        }
        [NotMapped]
        public string ValorTotalFormatado
        {
            get { return ValorTotal.ToString("N"); }
        }

        [NotMapped]
        public string ProdutoNome { get; set; }

    }
}
