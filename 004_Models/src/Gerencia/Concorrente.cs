/*
 * Entity for table Gerencia.Concorrente: an integer key and a name, with no other columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Concorrente")]
    public class Concorrente
    {
        [Key]
        public int ID { get; set; }
        public string Nome { get; set; }
    }
}
