/*
 * Maps a row of the Sped.SituacaoTributaria table, keyed by an int ID, and adds an unmapped
 * "Codigo - Nome" label for lists; a null Codigo gives " - Nome".
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    [Table("Sped.SituacaoTributaria")]
    public class SituacaoTributaria
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public byte Regime { get; set; }
        public byte Tipo { get; set; }

        [NotMapped]
        public string CodigoNome { get { return Codigo + " - " + Nome; } }
    }
}
