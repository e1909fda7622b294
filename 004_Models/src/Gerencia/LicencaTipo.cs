using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    /// <summary>
    /// Lookup whose ID is a byte, limiting it to 256 rows.
    /// </summary>
    [Table("Gerencia.LicencaTipo")]
    public class LicencaTipo
    {
        [Key]
        public byte ID { get; set; }
        public byte Tipo { get; set; }
        public string Nome { get; set; }
        public decimal Valor { get; set; }
    }
}
