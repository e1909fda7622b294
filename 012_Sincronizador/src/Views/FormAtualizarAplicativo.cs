/*
 * Shows the installed version and folder, and collects a new version number and download address.
 * Atualizar refuses to go on unless both fields are filled, then calls the update with the trimmed
 * values under a wait cursor. Any exception is shown in an error box, and the form stays open.
 */
using System;
using System.Windows.Forms;

namespace Sincronizador.Views
{
    /// <summary>
    /// Updates the sincronizador by hand: shows the running version and folder, and hands the new
    /// version's number and download address to Program.UpdateVersion, the same path the server's
    /// "atualizaaplicativo" message takes.
    /// </summary>
    public partial class FormAtualizarAplicativo : Form
    {
        public FormAtualizarAplicativo(string versao, string caminhoAplicativo)
        {
            InitializeComponent();
            lblVersao.Text = TextoVersao(versao, caminhoAplicativo);
        }

        /// <summary>
        /// The method is static, so the text can be built without creating the form; for example,
        /// it gives "Versão instalada: 1.0", a new line, then "Pasta: C:\App".
        /// </summary>
        public static string TextoVersao(string versao, string caminhoAplicativo)
        {
            return $"Versão instalada: {versao}{Environment.NewLine}Pasta: {caminhoAplicativo}";
        }

        private void btnAtualizar_Click(object sender, EventArgs e)
        {
            // Whitespace counts as empty, so nothing is sent until both fields hold text.
            if (string.IsNullOrWhiteSpace(txtVersaoNova.Text) || string.IsNullOrWhiteSpace(txtLink.Text))
            {
                MessageBox.Show("Informe a versão nova e o endereço de download", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The download address is passed first and the version second.
                Program.UpdateVersion(txtLink.Text.Trim(), txtVersaoNova.Text.Trim());
            }
            catch (Exception ex)
            {
                MessageBox.Show(Infra.Resource.InnerException.Exception(ex, false), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // This runs in finally, so the cursor is restored even when the update throws.
                Cursor.Current = Cursors.Default;
            }
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
