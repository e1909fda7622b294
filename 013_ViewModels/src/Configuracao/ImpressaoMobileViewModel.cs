namespace ViewModels.Configuracao
{
    /// <summary>
    /// Imprime Mensagem remotamente
    /// </summary>
    public class ImpressaoMobileViewModel
    {
        /// <summary>
        /// Printer that receives the message sent from a mobile device.
        /// </summary>
        public long impressoraId { get; set; }

        public string mensagem { get; set; }
    }
}
