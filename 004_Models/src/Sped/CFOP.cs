/*
 * Entity Framework maps this class to a row of the Sped.CFOP lookup, which holds a code and a name
 * under an int key and no timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    [Table("Sped.CFOP")]
    public class CFOP
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }
}
