/*
 * Stores one comment by a Pessoa on an Agenda, with its date in Data and its time in a separate,
 * non-nullable Hora.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models.dbo
{
    public class AgendaComentario
    {
        [Key]
        public long ID { get; set; }
        public DateTime Data { get; set; }
        public long AgendaID { get; set; }
        public long PessoaID { get; set; }
        public string Comentario { get; set; }
        public TimeSpan Hora { get; set; }

        public virtual Agenda Agenda { get; set; }
        public virtual Pessoa Pessoa { get; set; }
    }
}
