/*
 * Entity for the Menu table: an int-keyed menu entry with a name, a URL and a Modulos string.
 */
namespace Models.Bancos.Gerenciador
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class Menu
    {
        [Key]
        public int ID { get; set; }

        public string Nome { get; set; }

        public string Url { get; set; }

        public string Modulos { get; set; }
    }
}
