namespace Infra.Resource
{
    /// <summary>
    /// What EmailBuilder needs to send one message: the sender account and its SMTP server, the
    /// subject and body, and how to send it.
    /// </summary>
    public class ConfiguracaoEmail
    {
        public ConfiguracaoEmail(string email, string senha, string assunto, string corpo, string smtp, int porta, bool ssl, bool html, int timeout, bool credenciaisPadrao)
        {
            Email = email;
            Senha = senha;
            Assunto = assunto;
            Corpo = corpo;
            SMTP = smtp;
            Porta = porta;
            SSL = ssl;
            Html = html;
            Timeout = timeout;
            CredenciaisPadrao = credenciaisPadrao;
        }

        public string Email { get; }
        public string Senha { get; }
        public string Assunto { get; }
        public string Corpo { get; }
        public string SMTP { get; }
        public int Porta { get; }
        public bool SSL { get; }
        public bool Html { get; }

        /// <summary>Milliseconds the SMTP client waits.</summary>
        public int Timeout { get; }

        /// <summary>Sends with the machine's default credentials instead of Email/Senha.</summary>
        public bool CredenciaisPadrao { get; }
    }
}
