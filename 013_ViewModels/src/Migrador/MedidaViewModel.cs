/*
 * Names a unit of measure with its acronym for import.
 */
namespace ViewModels.Migrador
{
    public class MedidaViewModel
    {
        public string Nome { get; set; }
        public string Sigla { get; set; }
    }
}
