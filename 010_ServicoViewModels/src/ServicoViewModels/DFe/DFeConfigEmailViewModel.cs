/*
 * Groups the e-mail settings that the DFeViewModel constructor creates as an empty instance and
 * exposes as ConfigEmail. Server, account and sender text fields sit beside boolean switches, and
 * nothing here checks or combines them.
 */
namespace ServicoViewModels.DFe
{
    public class DFeConfigEmailViewModel
    {
        public string EmailNome { get; set; }
        public string EmailConta { get; set; }
        public string EmailUsuario { get; set; }
        public string EmailSenha { get; set; }
        public string EmailServidor { get; set; }
        /// <summary>
        /// EmailPorta is a string, so any consumer that needs a numeric port must parse it, and an
        /// unset value stays null.
        /// </summary>
        public string EmailPorta { get; set; }
        public bool EmailSSL { get; set; }
        public bool EmailTLS { get; set; }
        public bool EmailSegundoPlano { get; set; }
        public string EmailSoftwareHouseWebSite { get; set; }
        public string EmailSoftwareHouseNomeFantasia { get; set; }
        public bool EmailIsHTML { get; set; }
        public string EmailSistemaDescricao { get; set; }
    }
}
