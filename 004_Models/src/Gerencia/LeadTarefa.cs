/*
 * Entity for table Gerencia.LeadTarefa: a typed task on one Lead, with a description, a start and
 * end time, and the Pessoa who created it. It can optionally be linked to an Agenda entry.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.LeadTarefa")]
    public class LeadTarefa
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public byte Tipo { get; set; }
        public long LeadID { get; set; }
        public long CriadoPorID { get; set; }
        public string Descricao { get; set; }
        public DateTime DataHoraInicio { get; set; }
        public DateTime DataHoraFim { get; set; }
        /// <summary>
        /// Null when no Agenda entry is linked; the Agenda navigation then stays null.
        /// </summary>
        public long? AgendaID { get; set; }

        #region Relacionamentos
        public virtual Lead Lead { get; set; }
        public virtual Pessoa CriadoPor { get; set; }
        public virtual Agenda Agenda { get; set; }
        #endregion
    }
}
