/*
 * Holds three text fields for a problem report: Observacao, Erro and Print.
 */
namespace ViewModels.Configuracao
{
    public class BugViewModel
    {
        public string Observacao { get; set; }

        public string Erro { get; set; }

        public string Print { get; set; }
    }
}
