/*
 * Reports the message count and consumer count of one RabbitMQ queue. Each Verificar click opens a
 * connection to the broker at host, checks the queue without changing it, and writes either the
 * counts or the error message into lblSituacao.
 */
using System;
using System.Windows.Forms;
using RabbitMQ.Client;

namespace Sincronizador.Views
{
    /// <summary>
    /// Looks at this till's RabbitMQ queue (named by its establishment or till GUID, as in
    /// Principal.rabbit): how many messages wait in it and how many consumers read it.
    /// </summary>
    public partial class FormRabbit : Form
    {
        private readonly string host;
        private readonly string fila;

        public FormRabbit(string host, string estabelecimentoGUID)
        {
            InitializeComponent();
            this.host = host;
            // The GUID is lower-cased before it is used as the queue name, and the label shows
            // that exact name.
            fila = estabelecimentoGUID.ToLower();
            lblFila.Text = $"Fila: {fila}";
        }

        private void btnVerificar_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // A new connection is made and disposed on every click. If host is not a valid
                // URI, new Uri throws and the message lands in the label.
                var factory = new ConnectionFactory { RequestedHeartbeat = 30, Uri = new Uri(host) };
                using (var connection = factory.CreateConnection())
                using (var channel = connection.CreateModel())
                {
                    // A passive declare only inspects the queue and never creates it. If the queue
                    // is absent, the broker refuses and the resulting exception is shown.
                    var declarada = channel.QueueDeclarePassive(fila);
                    lblSituacao.Text = $"Mensagens aguardando: {declarada.MessageCount}{Environment.NewLine}Consumidores: {declarada.ConsumerCount}";
                }
            }
            catch (Exception ex)
            {
                lblSituacao.Text = ex.Message;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
