/*
 * Holds how many logs to fetch and the RabbitUrl string, unchecked.
 */
namespace ViewModels.Sincronizador
{
    public class SincronizadorVerificaViewModel
    {
        public int LogsQtdeBuscar { get; set; }
        public string RabbitUrl { get; set; }
    }
}
