/*
 * Builds HTML fragments for error, password-recovery and suggestion mails, and sends HTML mail at
 * high priority through SmtpClient with SSL, using the sending address and password as
 * credentials. The builders encode every caller value with WebUtility.HtmlEncode and return a
 * StringBuilder for the caller to use as a body. The three senders differ in recipients, port and
 * attachments: one recipient with file attachments, several recipients with one in-memory PDF, or
 * a body read from a template file. Failures are rethrown as a new Exception carrying text from
 * InnerException.Exception or, in AtivarConta, the exception's ToString.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.IO;

namespace Infra.Resource
{
    public static class Email
    {
        /// <summary>
        /// Values are HTML-encoded so that text from users or errors shows literally instead of
        /// becoming markup. The message goes in a grey padded block.
        /// </summary>
        public static StringBuilder MontarEmailErro(string empresaNome, string empresaCNPJ, string usuario, string pMessage, string pUrl)
        {
            StringBuilder message = new StringBuilder();

            message.Append("<p>" + "Empresa:" + WebUtility.HtmlEncode(empresaNome) + " - " + WebUtility.HtmlEncode(empresaCNPJ) + "</p><br/>");
            message.Append("<p>" + "Usuário:" + WebUtility.HtmlEncode(usuario) + "</p><br/>");
            message.Append("<b>Página: " + WebUtility.HtmlEncode(pUrl) + "</b>");

            message.Append("</strong> <div style='padding:10px; background:#f5f5f5'><b>Erro:</b><br/> ");
            message.Append(WebUtility.HtmlEncode(pMessage));

            message.Append("</div>");

            return message;
        }

        /// <summary>
        /// Produces the same markup as MontarEmailErro, including the Erro label.
        /// </summary>
        public static StringBuilder MontarEmailRecuperarSenha(string empresaNome, string empresaCNPJ, string usuario, string pMessage, string pUrl)
        {
            StringBuilder message = new StringBuilder();

            message.Append("<p>" + "Empresa:" + WebUtility.HtmlEncode(empresaNome) + " - " + WebUtility.HtmlEncode(empresaCNPJ) + "</p><br/>");
            message.Append("<p>" + "Usuário:" + WebUtility.HtmlEncode(usuario) + "</p><br/>");
            message.Append("<b>Página: " + WebUtility.HtmlEncode(pUrl) + "</b>");

            message.Append("</strong> <div style='padding:10px; background:#f5f5f5'><b>Erro:</b><br/> ");
            message.Append(WebUtility.HtmlEncode(pMessage));

            message.Append("</div>");

            return message;
        }

        /// <summary>
        /// Only pCRN and pUsuario form the header line, and the message follows in the same grey
        /// block.
        /// </summary>
        public static StringBuilder MontarEmailSugestao(string pCRN, string pMessage, string pUsuario)
        {
            StringBuilder message = new StringBuilder();

            message.Append("<p>" + "Nutricionista:" + WebUtility.HtmlEncode(pCRN) + " - " + WebUtility.HtmlEncode(pUsuario) + "</p><br/>");

            message.Append("</strong> <div style='padding:10px; background:#f5f5f5'><b>Erro:</b><br/> ");
            message.Append(WebUtility.HtmlEncode(pMessage));

            message.Append("</div>");

            return message;
        }

        public static void EnviarEmailUnico(string pEmailEnvio, string pEmailDestino, string pAssunto, string pCorpo, string pSenha, string pHost, string[] anexos = null, int porta = 587)
        {
            try
            {
                //Client
                SmtpClient client = new SmtpClient(pHost, porta);

                // For a Gmail sender UseDefaultCredentials is switched off first. The explicit
                // Credentials are assigned afterwards, since changing UseDefaultCredentials resets
                // them.
                if (pEmailEnvio.Contains("gmail.com"))
                {
                    client.UseDefaultCredentials = false;
                }
                client.EnableSsl = true;
                client.Credentials = new NetworkCredential(pEmailEnvio, pSenha);

                //Message
                MailMessage Message = new MailMessage(
                    new MailAddress(pEmailEnvio, "LanroVia"),
                    new MailAddress(pEmailDestino));

                // Sender and From both carry the sending address with the same fixed display name.
                Message.Sender = new MailAddress(pEmailEnvio, "LanroVia");

                Message.Subject = pAssunto;
                Message.Body = pCorpo;

                if (anexos != null)
                {
                    // Each entry is a file path that Attachment opens, so a missing path fails
                    // here and surfaces through the catch.
                    foreach (string cAnexo in anexos)
                    {
                        Message.Attachments.Add(new Attachment(cAnexo));
                    }
                }

                Message.IsBodyHtml = true;
                Message.Priority = MailPriority.High;

                //Enviando email
                client.Send(Message);
            }
            catch (System.Exception exception)
            {
                // Only the text from InnerException.Exception is passed on. The caught exception
                // is not attached as InnerException.
                throw new Exception(InnerException.Exception(exception, false));
            }
        }

        public static void EnviarEmails(string pEmailEnvio, string[] pEmails, string pAssunto, string pCorpo, string pSenha, string pHost, string attachmentname, byte[] attachament = null)
        {
            try
            {
                //Client
                SmtpClient client = new SmtpClient();

                //The server name
                client.Host = pHost;
                // The port is fixed at 587 here, with no parameter to change it.
                client.Port = 587;

                client.EnableSsl = true;

                //Access credentials
                client.Credentials = new NetworkCredential(pEmailEnvio, pSenha);

                //Message
                MailMessage Message = new MailMessage();

                Message.Sender = new MailAddress(pEmailEnvio, "LanroVia");
                Message.From = new MailAddress(pEmailEnvio, "LanroVia");

                // All addresses go on the To line with empty display names, so each recipient sees
                // the others. An invalid address makes MailAddress throw FormatException, which
                // the catch wraps.
                foreach (var email in pEmails)
                {
                    Message.To.Add(new MailAddress(email, ""));
                }

                Message.Subject = pAssunto;
                Message.Body = pCorpo;

                if (attachament != null)
                {
                    System.IO.MemoryStream MS2 = new MemoryStream(attachament);
                    // The attachment is named attachmentname plus .pdf, and an empty string gives
                    // the fixed name contrato_proposta.pdf. A null name passes the test and yields
                    // just .pdf.
                    Message.Attachments.Add(new System.Net.Mail.Attachment(MS2, attachmentname != string.Empty ? string.Format("{0}.pdf", attachmentname) : "contrato_proposta.pdf"));
                    // Attachments[0] is the one just added, since the message starts empty. These
                    // lines only write the stream identity and length to the console.
                    if (Message.Attachments[0].ContentStream == MS2)
                        System.Console.WriteLine("Streams are referencing the same resource");

                    System.Console.WriteLine("Stream length: " + Message.Attachments[0].ContentStream.Length.ToString());
                }

                Message.IsBodyHtml = true;
                Message.Priority = MailPriority.High;

                //Enviando email
                client.Send(Message);
            }
            catch (System.Exception exception)
            {
                throw new Exception(InnerException.Exception(exception, false));
            }
        }

        public static void AtivarConta(string pEmailEnvio, string pEmail, string pAssunto, string pSenha, string pHost, string pEmpresa, string urlAtivacao)
        {
            try
            {
                //Client
                SmtpClient client = new SmtpClient();

                //The server name
                client.Host = pHost;
                // No port is set, so the SmtpClient default applies.
                client.EnableSsl = true;

                //Access credentials
                client.Credentials = new NetworkCredential(pEmailEnvio, pSenha);

                //Message
                MailMessage Message = new MailMessage();

                Message.Sender = new MailAddress(pEmailEnvio, "DrariZo");
                Message.From = new MailAddress(pEmailEnvio, "DrariZo");

                Message.To.Add(new MailAddress(pEmail, ""));

                Message.Subject = "Ativação de Conta - LanroVia";

                // The template is read from Templates/AtivarConta.txt under the application base
                // directory. A missing file throws and is rethrown with its full ToString text.
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "AtivarConta.txt");

                var file = new StreamReader(path);
                string line = "";
                string texto = "";
                while ((line = file.ReadLine()) != null)
                {
                    // Lines are joined without line breaks, so text at the end of one line runs
                    // straight into the next.
                    texto += line;
                }
                // {{usuario}} is always replaced with the same fixed literal. The address and the
                // activation link are HTML-encoded before insertion.
                texto = texto.Replace("{{usuario}}", "Fulano");
                texto = texto.Replace("{{email}}", WebUtility.HtmlEncode(pEmail));
                texto = texto.Replace("{{linkativacao}}", WebUtility.HtmlEncode(urlAtivacao));

                Message.Body = texto;

                Message.IsBodyHtml = true;
                Message.Priority = MailPriority.High;

                //Enviando email
                client.Send(Message);
            }
            catch (System.Exception e)
            {
                throw new Exception(e.ToString());
            }
        }
    }
}
