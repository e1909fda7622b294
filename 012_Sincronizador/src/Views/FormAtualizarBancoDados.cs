/*
 * When it loads, the form reads the current database version and shows it in lblSituacao.
 * Atualizar runs the pending scripts against the connection string named "EntitiesContext" and
 * puts the text from TextoResultado in the same label. Each step opens and disposes its own
 * UnitOfWork. Errors from either step are written into the label instead of being thrown, so the
 * form stays usable.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using Repository;

namespace Sincronizador.Views
{
    /// <summary>
    /// Runs, on demand, the local database's pending update scripts (InstrucoesRepository) and
    /// shows the version before and after.
    /// </summary>
    public partial class FormAtualizarBancoDados : Form
    {
        public FormAtualizarBancoDados()
        {
            InitializeComponent();
        }

        private void FormAtualizarBancoDados_Load(object sender, EventArgs e)
        {
            try
            {
                using (var geral = new UnitOfWork())
                {
                    // The label shows either this version or, from the catch below, the error
                    // text.
                    lblSituacao.Text = $"Versão do banco de dados: {geral.InstrucoesRepository.VersaoAtual()}";
                }
            }
            catch (Exception ex)
            {
                lblSituacao.Text = Infra.Resource.InnerException.Exception(ex, false);
            }
        }

        private void btnAtualizar_Click(object sender, EventArgs e)
        {
            // The button is disabled while the update runs, so a second click cannot start another
            // run; finally enables it again.
            btnAtualizar.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                using (var geral = new UnitOfWork())
                {
                    // The connection string is passed in explicitly; if the "EntitiesContext"
                    // entry is missing, the exception goes to the label.
                    var resultado = geral.InstrucoesRepository.AtualizarBancoDeDados(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString);
                    lblSituacao.Text = TextoResultado(resultado);
                }
            }
            catch (Exception ex)
            {
                lblSituacao.Text = Infra.Resource.InnerException.Exception(ex, false);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                btnAtualizar.Enabled = true;
            }
        }

        /// <summary>
        /// AtualizarBancoDeDados succeeds with the new version as its message, fails with an empty
        /// message when nothing was pending, and fails with the error otherwise.
        /// </summary>
        public static string TextoResultado(Infra.Resource.GenericSimpleResult resultado)
        {
            // On success the message holds the new version; for example, Message "42" gives "Banco
            // de dados atualizado para a versão 42".
            if (resultado.Success)
                return $"Banco de dados atualizado para a versão {resultado.Message}";
            // A failure with an empty or null message means no script was pending, so this reports
            // the database as already up to date.
            if (string.IsNullOrEmpty(resultado.Message))
                return "O banco de dados já está atualizado";
            return resultado.Message;
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
