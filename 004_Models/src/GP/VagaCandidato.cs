/*
 * Maps one row of table GP.VagaCandidato: a candidate's name, phone, Whatsapp and notes, linked
 * through VagaID and FaseVagaID, which are held as bare 64-bit ids with no navigation properties,
 * so any join is done by the caller.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.GP
{
    [Table("GP.VagaCandidato")]
    public class VagaCandidato
    {
        [Key]
        public Int64 ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public Int64 VagaID { get; set; }

        public Int64 FaseVagaID { get; set; }

        public String Nome { get; set; }

        public String Telefone { get; set; }

        public String Whatsapp { get; set; }

        public string Observacao { get; set; }
    }
}
