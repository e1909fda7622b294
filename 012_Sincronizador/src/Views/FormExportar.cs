/*
 * Runs one manual export when the button is clicked. It looks up the local user whose email
 * matches the parameters' user and whose company is the ID this form was given, then hands
 * Principal an export client built from the API address and token. The button stays disabled and
 * the wait cursor shows until the pass ends. A failure is also shown in a message box, and the
 * status label says how the pass ended.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ServiceExport;

namespace Sincronizador.Views
{
    /// <summary>
    /// Sends what is waiting in the local database to the central server on demand, through the
    /// same pass as the main timer's tick (Principal.ExportarPendentes), which also writes the log.
    /// </summary>
    public partial class FormExportar : Form
    {
        private readonly int empresaID;
        private readonly string enderecoHash;
        private readonly string token;
        private readonly Principal principal;

        public FormExportar(int empresaID, string enderecoHash, string token, ref Principal principal)
        {
            InitializeComponent();
            this.empresaID = empresaID;
            this.enderecoHash = enderecoHash;
            this.token = token;
            this.principal = principal;
        }

        private void btnExportar_Click(object sender, EventArgs e)
        {
            btnExportar.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                var exportar = new SincronizadorExportar(enderecoHash, token);
                using (var context = principal.ServiceContext.GetContext())
                {
                    // A missing user throws here, before anything is sent, so the catch below logs
                    // it and shows it.
                    var usuarioLogado = context.Users.FirstOrDefault(x => x.Email == principal.parametros.UsuarioEmail && x.EmpresaID == empresaID);
                    if (usuarioLogado == null)
                        throw new Exception("Usuário Logado não encontrado");

                    lblSituacao.Text = "Exportando...";
                    // DoEvents lets the label repaint before the export blocks the UI thread.
                    Application.DoEvents();
                    principal.ExportarPendentes(exportar, usuarioLogado);
                }
                lblSituacao.Text = "Exportação concluída";
            }
            catch (Exception ex)
            {
                lblSituacao.Text = "Exportação com erro";
                principal.criaLog(ex.Message, true);
                MessageBox.Show(Infra.Resource.InnerException.Exception(ex, false), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                // The finally block re-enables the button after both success and failure, so
                // another attempt is possible.
                btnExportar.Enabled = true;
            }
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
