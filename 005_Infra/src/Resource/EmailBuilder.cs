using System.Net;
using System.Net.Mail;
using System.Text;

namespace Infra.Resource
{
    /// <summary>
    /// Builds a message from a ConfiguracaoEmail (sender, subject, body), takes recipients and
    /// attached files, and sends it over the configuration's SMTP server.
    /// </summary>
    public class EmailBuilder
    {
        private readonly ConfiguracaoEmail configuracao;

        public EmailBuilder(ConfiguracaoEmail configuracao)
        {
            this.configuracao = configuracao;
            Mensagem = new MailMessage
            {
                From = new MailAddress(configuracao.Email),
                Subject = configuracao.Assunto,
                Body = configuracao.Corpo,
                IsBodyHtml = configuracao.Html,
                BodyEncoding = Encoding.UTF8,
                SubjectEncoding = Encoding.UTF8
            };
        }

        public MailMessage Mensagem { get; }

        /// <summary>Adds a recipient; an empty name shows the address only.</summary>
        public void AdicionarDestinatario(string email, string nome)
        {
            Mensagem.To.Add(string.IsNullOrEmpty(nome) ? new MailAddress(email) : new MailAddress(email, nome));
        }

        public void AdicionarAnexo(string caminho)
        {
            Mensagem.Attachments.Add(new Attachment(caminho));
        }

        /// <summary>
        /// Sends and waits when aoConcluir is null (a failure is thrown); otherwise sends in the
        /// background and reports to aoConcluir.
        /// </summary>
        public void Enviar(SendCompletedEventHandler aoConcluir)
        {
            var cliente = new SmtpClient(configuracao.SMTP, configuracao.Porta)
            {
                EnableSsl = configuracao.SSL,
                Timeout = configuracao.Timeout,
                UseDefaultCredentials = configuracao.CredenciaisPadrao
            };
            if (!configuracao.CredenciaisPadrao)
                cliente.Credentials = new NetworkCredential(configuracao.Email, configuracao.Senha);

            if (aoConcluir == null)
            {
                using (cliente)
                    cliente.Send(Mensagem);
                return;
            }

            cliente.SendCompleted += aoConcluir;
            cliente.SendCompleted += (s, e) => cliente.Dispose();
            cliente.SendAsync(Mensagem, null);
        }
    }
}
