/*
 * Entity Framework entity mapped to the Evento.Evento table. It holds dates, a head count with
 * per-person and total values, a Situacao byte, a responsible Pessoa and an establishment. It owns
 * two child collections: EventoPedidoOrigem rows, each tying in a Pedido, and EventoItemDestino
 * rows, each an Item with value and quantity. Read-only NotMapped properties turn stored values
 * into display text, and two GUID strings live only in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Evento;
using Models.dbo;

namespace Models.Evento
{
    [TrackChanges("Evento", "Evento/Evento")]
    [Table("Evento.Evento")]
    public class Evento
    {
        /// <summary>
        /// The constructor fills both collections with empty HashSets, so child rows can be added
        /// to a new Evento with Add before it is saved, with no null check.
        /// </summary>
        public Evento()
        {
            this.EventoPedidoOrigem = new HashSet<EventoPedidoOrigem>();
            this.EventoItemDestino = new HashSet<EventoItemDestino>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking(false)]
        [Required]
        [Display(Name = "Estabelecimento")]
        public long EstabelecimentoID { get; set; }
        public string Nome { get; set; }
        public byte Tipo { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        public int PessoasQuantidade { get; set; }
        public decimal PessoasValor { get; set; }
        /// <summary>
        /// Stored as its own column; nothing in this class derives it from PessoasQuantidade and
        /// PessoasValor, so it keeps whatever value was last set.
        /// </summary>
        public decimal PessoasValorTotal { get; set; }
        public string Observacao { get; set; }
        public byte Situacao { get; set; }
        public long ResponsavelID { get; set; }
        /// <summary>
        /// Nullable, and unlike the other IDs it has no navigation property in this class, so it is
        /// a plain key column.
        /// </summary>
        public long? PedidoDestinoID { get; set; }
        
        public virtual Empresa Empresa { get; set; }
        public virtual Pessoa Responsavel { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual ICollection<EventoPedidoOrigem> EventoPedidoOrigem { get; set; }
        public virtual ICollection<EventoItemDestino> EventoItemDestino { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            // Recomputed on every read from the Situacao byte through
            // GenericEnum<EventoSituacao>.GetDescription; with no setter and NotMapped, it never
            // reaches the table.
            get { return GenericEnum<EventoSituacao>.GetDescription(Situacao); }
        }

        [NotMapped]
        public string InicioFormatado
        {
            // ToShortDateString follows the current thread culture, so the text depends on the
            // culture in effect and the time part is dropped; FimFormatado works the same way.
            get { return Inicio.ToShortDateString(); }
        }

        [NotMapped]
        public string FimFormatado
        {
            get { return Fim.ToShortDateString(); }
        }

        /// <summary>
        /// ResponsavelGUID and EstabelecimentoGUID are NotMapped, so they are set and read only in
        /// memory and are never saved or loaded with the row.
        /// </summary>
        [NotMapped]
        public string ResponsavelGUID { get; set; }

        [NotMapped]
        public string EstabelecimentoGUID { get; set; }

    }
}
