/*
 * Entity Framework maps this class to a row of the Sped.Cest lookup. It keeps the NCM code as text
 * next to an optional NCMID link, and BaseDadosID is optional too.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    [Table("Sped.Cest")]
    public class Cest
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public long? BaseDadosID { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string NCM { get; set; }
        public int? NCMID { get; set; }
    }
}
