/*
 * Links a Pessoa to an Agenda with a Visualizou flag; Data and Hora are both nullable, so a row
 * can exist without any timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models.dbo
{
    public class AgendaParticipante
    {
        [Key]
        public long ID { get; set; }
        public DateTime? Data { get; set; }
        public long AgendaID { get; set; }
        public long PessoaID { get; set; }
        public bool Visualizou { get; set; }
        public TimeSpan? Hora { get; set; }

        public virtual Agenda Agenda { get; set; }
        public virtual Pessoa Pessoa { get; set; }
    }
}
