/*
 * Lookup entity keyed by a byte ID, with a Tipo, Nome and Valor per row. The byte constants give
 * fixed IDs, so code can refer to specific rows without reading the table.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.LicencaTipo")]
    public class LicencaTipo
    {
        // IDs of the rows, one per kind of licence counted in LicencaHistoricoQtde/AssinaturaHistoricoQtde.
        public const byte Estabelecimento = 1;
        public const byte UsuarioDesktop = 2;
        public const byte PDV_Web = 3;
        public const byte PDVDesktop = 4;
        public const byte PDVMobile = 5;
        public const byte MyHouse = 6;
        public const byte IntegradorIPOS = 7;
        public const byte AutoAtendimento = 8;
        public const byte Balanca = 9;
        public const byte IStock = 10;

        /// <summary>
        /// ID is a byte, the same type as the constants, so they compare and assign without a cast.
        /// </summary>
        [Key]
        public byte ID { get; set; }
        public byte Tipo { get; set; }
        public string Nome { get; set; }
        public decimal Valor { get; set; }
    }
}
