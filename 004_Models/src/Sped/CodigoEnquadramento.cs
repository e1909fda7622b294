/*
 * Entity Framework maps this class to a code-and-description lookup in Sped.CodigoEnquadramento,
 * which has no GUID column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    [Table("Sped.CodigoEnquadramento")]
    public class CodigoEnquadramento
    {
        [Key]
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
    }
}
