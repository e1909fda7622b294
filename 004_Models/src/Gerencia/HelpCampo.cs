/*
 * Entity for table Gerencia.HelpCampo: a help title and link for one named field, with its own
 * active flag. It belongs to the Help given by HelpID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.HelpCampo")]
    public class HelpCampo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public bool Ativo { get; set; }
        public long HelpID { get; set; }
        public string Titulo { get; set; }
        public string Campo { get; set; }
        public string Link { get; set; }
    }
}
