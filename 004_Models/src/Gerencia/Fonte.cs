/*
 * Entity for table Gerencia.Fonte: an integer key and a name, with no other columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Fonte")]
    public class Fonte
    {
        [Key]
        public int ID { get; set; }
        public string Nome { get; set; }
    }
}
