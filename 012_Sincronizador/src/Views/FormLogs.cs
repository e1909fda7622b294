/*
 * Shows the sincronizador's log entries between the two picked dates, newest first. Opening the
 * form and pressing Pesquisar both run Pesquisar, which opens a UnitOfWork, asks the log
 * repository for the period and binds three columns to the grid. Any error is shown in a message
 * box, and the wait cursor is always reset.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Repository;

namespace Sincronizador.Views
{
    /// <summary>
    /// Lists the sincronizador's log (SincronizadorLog) for a range of days, newest first.
    /// </summary>
    public partial class FormLogs : Form
    {
        public FormLogs()
        {
            InitializeComponent();
            // Both pickers start at today, so the search run on Load asks for today's range.
            dtpInicio.Value = DateTime.Today;
            dtpFim.Value = DateTime.Today;
        }

        private void FormLogs_Load(object sender, EventArgs e)
        {
            Pesquisar();
        }

        private void btnPesquisar_Click(object sender, EventArgs e)
        {
            Pesquisar();
        }

        private void Pesquisar()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                using (var geral = new UnitOfWork())
                {
                    // The projection fixes the grid columns as Data, Situacao and Mensagem. ToList
                    // runs the query before the UnitOfWork is disposed, so the grid binds to a
                    // list already in memory.
                    dgvLogs.DataSource = geral.SincronizadorLogRepository
                        .ObterTodosPeriodoInclusao(dtpInicio.Value, dtpFim.Value)
                        .OrderByDescending(x => x.Inclusao)
                        .Select(x => new { Data = x.InclusaoFormatado, Situacao = x.SituacaoNome, x.Mensagem })
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Infra.Resource.InnerException.Exception(ex, false), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
