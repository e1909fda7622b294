/*
 * Entity Framework maps this class to a code-and-name row of the Sped.NBS lookup, with a combined
 * text for display.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    [Table("Sped.NBS")]
    public class NBS
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }

        /// <summary>
        /// CodigoNome joins code and name with " - ". Null parts become empty text, so Codigo "A1"
        /// with a null Nome gives "A1 - ".
        /// </summary>
        [NotMapped]
        public string CodigoNome { get { return Codigo + " - " + Nome; } }
    }
}
