/*
 * Entity for table Gerencia.HelpNoticia: a titled news link under the Help given by HelpID. Its
 * columns match those of HelpLink.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.HelpNoticia")]
    public class HelpNoticia
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long HelpID { get; set; }
        public string Titulo { get; set; }
        public string Link { get; set; }
    }
}
