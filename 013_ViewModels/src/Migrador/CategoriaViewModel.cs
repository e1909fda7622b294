/*
 * Pairs a category code with its description for import.
 */
namespace ViewModels.Migrador
{
    public class CategoriaViewModel
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
    }
}
