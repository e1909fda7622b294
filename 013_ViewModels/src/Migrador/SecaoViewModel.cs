/*
 * Pairs a section code with its description for import.
 */
namespace ViewModels.Migrador
{
    public class SecaoViewModel
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
    }
}
