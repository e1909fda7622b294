/*
 * Records one import error as screen, description and error text.
 */
namespace ViewModels.Migrador
{
    public class ImportacaoErrosViewModel
    {
        public string Tela { get; set; }
        public string Descricao { get; set; }
        public string Erro { get; set; }
    }
}
