/*
 * Lead entity with contact fields and byte codes for Tipo, Segmento, Status and Destino. It has
 * optional Pessoa links for Consultor, Implantador and Cliente, and three child collections:
 * LeadHistorico, LeadComentario and LeadTarefa. Unmapped read-only properties build display text
 * from stored values, the current time and the current culture. A further set of unmapped settable
 * fields, FinalizarTipo and the DataInicio, DataHoraInicio, DataFim and DataHoraFim strings,
 * carries values that are never saved.
 */
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Lead")]
    public class Lead
    {
        /// <summary>
        /// Starts all three child collections empty, so a new lead can take child rows before being
        /// saved.
        /// </summary>
        public Lead()
        {
            this.LeadHistorico = new HashSet<LeadHistorico>();
            this.LeadComentario = new HashSet<LeadComentario>();
            this.LeadTarefa = new HashSet<LeadTarefa>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public string Nome { get; set; }
        public string Contato { get; set; }
        public string ContatoCNPJ { get; set; }
        public string ContatoCargo { get; set; }
        public string ContatoTelefone1 { get; set; }
        public string ContatoTelefone2 { get; set; }
        public string Observacao { get; set; }
        public byte Tipo { get; set; }
        public byte Segmento { get; set; }
        public byte Status { get; set; }
        public int FonteID { get; set; }
        public int? ConcorrentePerdaID { get; set; }
        public byte Destino { get; set; }
        /// <summary>
        /// PessoaCriouID, SDRID, FonteID and ConcorrentePerdaID have no navigation property here
        /// and are handled as raw IDs.
        /// </summary>
        public long PessoaCriouID { get; set; }
        public long? SDRID { get; set; }
        public long? ConsultorID { get; set; }
        public long? ImplantadorID { get; set; }
        public string MotivoPerda { get; set; }
        public decimal ValorNegocio { get; set; }
        public decimal ValorRecorrente { get; set; }
        public DateTime? ComercialFinalizado { get; set; }
        public DateTime? ImplantacaoFinalizado { get; set; }
        public DateTime? ContratoFinalizado { get; set; }
        public long? ClienteID { get; set; }
        public virtual ICollection<LeadHistorico> LeadHistorico { get; set; }
        public virtual ICollection<LeadComentario> LeadComentario { get; set; }
        public virtual ICollection<LeadTarefa> LeadTarefa { get; set; }
        public virtual Pessoa Consultor { get; set; }
        public virtual Pessoa Implantador { get; set; }
        public virtual Pessoa Cliente { get; set; }
        [NotMapped]
        public byte FinalizarTipo { get; set; }
        [NotMapped]
        public string DataInicio { get; set; }
        [NotMapped]
        public string DataHoraInicio { get; set; }
        [NotMapped]
        public string DataFim { get; set; }
        [NotMapped]
        public string DataHoraFim { get; set; }

        // Campos NotMapped
        [NotMapped]
        public string DestinoCor
        {
            get
            {
                // Destino 0, 1 and 2 map to "success-element", "warning-element" and
                // "info-element"; any other value gives an empty string.
                if (Destino == 0)
                {
                    return "success-element";
                }
                else if (Destino == 1)
                {
                    return "warning-element";
                }
                else if (Destino == 2)
                {
                    return "info-element";
                }
                else
                {
                    return "";
                }
            }
        }
        [NotMapped]
        public string ValorNegocioFormatado
        {
            get
            {
                // "N" uses the current culture with two decimals: 1234.5 gives "1,234.50" under
                // en-US and "1.234,50" under pt-BR.
                return this.ValorNegocio.ToString("N");
            }
        }
        [NotMapped]
        public string ValorRecorrenteFormatado
        {
            get
            {
                return this.ValorRecorrente.ToString("N");
            }
        }
        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                return this.Inclusao.ToString("dd/MM/yyyy HH:mm");
            }
        }
        [NotMapped]
        public string ComercialIniciado
        {
            get
            {
                // The test compares calendar dates, but the count uses full timestamps. Inclusao
                // yesterday at 23:00, read today at 08:00, gives " Dias: 0" (leading space
                // included) because only 9 hours have passed. An Inclusao later than now gives
                // "Iniciado hoje".
                if (DateTime.Now.Date > Inclusao.Date)
                {
                    return " Dias: " + DateTime.Now.Subtract(Inclusao).Days.ToString();
                }
                else
                {
                    return "Iniciado hoje";
                }
            }
        }
        [NotMapped]
        public string ImplantacaoIniciado
        {
            get
            {
                // Built from ContratoFinalizado; a null value gives an empty string with no day
                // count.
                if (ContratoFinalizado == null)
                {
                    return "";
                }
                else
                {
                    string retorno = ContratoFinalizado?.ToString("dd/MM/yyyy HH:mm");
                    // The day count is appended only when ContratoFinalizado falls on an earlier
                    // calendar date, using the same whole-day truncation as ComercialIniciado. On
                    // the same day, the result is just the formatted timestamp.
                    if (DateTime.Now.Date > ContratoFinalizado?.Date)
                    {
                        retorno += " Dias: " + DateTime.Now.Subtract(ContratoFinalizado.Value).Days.ToString();
                    }
                    return retorno;
                }
            }
        }
    }
}
