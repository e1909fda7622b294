/*
 * Banco entity: a keyed bank record with a GUID, inclusion and edit timestamps, a code, a name and
 * an acronym, tagged with TrackChanges under Adm/Banco.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Models.dbo
{
    [TrackChanges("Banco", @"Adm/Banco")]
    public class Banco
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [DisplayName("Código")]
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Sigla { get; set; }
    }
}
