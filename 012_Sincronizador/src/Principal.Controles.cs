/*
 * Runs the main window of a background synchronizer. The start and stop buttons switch a group of
 * controls, and btnIniciar.Enabled also serves as the stopped state that the menus and the restart
 * logic check. IniciarSincronizador waits for internet, sets _iniciadoSincronizado, starts the
 * principal and participants timers, saves Iniciado and runs rabbit("INICIADO") on a pool thread,
 * starting it again if it ends while still started. The two timer handlers export pending data and
 * participants on pool threads, and only while _iniciadoSincronizado is set and exportandoAgora is
 * clear. Messages go through criaLog, which stores a record when an establishment is loaded and
 * appends to the on-screen console.
 */
using Infra;
using Microsoft.AspNet.Identity;
using Models;
using Models.Configuracao;
using Models.Pdv;
using Models.Seguranca;
using Newtonsoft.Json;
using NLog;
using Repository;
using RestSharp;
using ServiceExport;
using ServiceImport;
using Sincronizador.Services;
using Sincronizador.Utils;
using Sincronizador.Views;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Integration;

namespace Sincronizador
{
    public partial class Principal : Form
    {
        #region Funcoes

        /// <summary>
        /// Probes connectivity by opening a stream to the address in the EnderecoVerificaInternet
        /// app setting. Any exception, including a missing setting or an unreachable host, returns
        /// false.
        /// </summary>
        private bool VerificarConexaoInternet()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // The stream is only opened and then disposed, never read. Getting a response
                    // is enough to count as connected.
                    using (client.OpenRead(ConfigurationManager.AppSettings["EnderecoVerificaInternet"]))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Kills every running process with the given name, waiting for each to exit, then starts
        /// one by that same name. If none was running, it only writes a message and starts nothing.
        /// </summary>
        private static void ReiniciarAplicacao(string processName)
        {
            Process[] runningProcesses = Process.GetProcessesByName(processName);

            if (runningProcesses.Length > 0)
            {
                foreach (Process process in runningProcesses)
                {
                    try
                    {
                        // A failure to kill one process is written out and the loop moves on, so
                        // the restart below still runs.
                        process.Kill();
                        process.WaitForExit();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Erro ao encerrar o processo: " + ex.Message);
                    }
                }

                // Aguarde um curto período antes de reiniciar
                System.Threading.Thread.Sleep(2000);

                try
                {
                    Process.Start(processName);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Erro ao iniciar o processo: " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("Aplicação não encontrada.");
            }
        }
        #endregion

        #region NotifyIcon
        /// <summary>
        /// Sets the tray icon's tooltip text. Does nothing if the icon has not been created.
        /// </summary>
        public void notificationAtualiza(string mensagem)
        {
            if (notification != null)
                notification.Text = mensagem;
        }
        #endregion

        #region ThreadStart
        public void StartThreadParticipantes()
        {
            // Configura o Manipulador de Eventos e o Tempo de Execução
            // A restart replaces the timer; the one it replaces stops ticking.
            timerParticipantes.Stop();
            timerParticipantes = new System.Windows.Forms.Timer();
            // 150000 ms, so participants are exported every two and a half minutes while the
            // synchronizer is started.
            timerParticipantes.Interval = 150000;
            timerParticipantes.Enabled = true;
            timerParticipantes.Tick += new EventHandler(TimerParticipantes_Tick);
            timerParticipantes.Start();
        }
        /// <summary>
        /// Builds a new timerPrincipal whose interval depends on the schedule mode. Any exception,
        /// for example from missing parametros, is swallowed, and the new timer is then left
        /// unstarted.
        /// </summary>
        public void StartThreadPrincipal()
        {
            // Configura o Manipulador de Eventos e o Tempo de Execução
            timerPrincipal = new System.Windows.Forms.Timer();
            try
            {
                if (this.parametros.Horario == (byte)Enumerador.Pdv.SincronizadorHorario.GradeDeHorario)
                {
                    // In grade mode the timer ticks every minute, and timer_Tick decides per tick
                    // whether the current minute is scheduled.
                    timerPrincipal.Interval = 60000;
                }
                else
                {
                    // The clamp writes into parametros itself, so a stored value below 10 minutes
                    // is raised to 10 for everything that reads it afterwards.
                    if (this.parametros.HorarioMinutos < 10)
                    { this.parametros.HorarioMinutos = 10; }

                    // Converts minutes to milliseconds. For example, 10 gives 600000 ms and 30
                    // gives 1800000 ms.
                    timerPrincipal.Interval = 60000 * this.parametros.HorarioMinutos;
                }

                timerPrincipal.Enabled = true;
                timerPrincipal.Tick += new EventHandler(timer_Tick);
                timerPrincipal.Start();
            }
            catch { }
        }
        #endregion

        #region Controles EventHandler
        /// <summary>
        /// Puts the window in running state: only Parar stays enabled. The disabled btnIniciar is
        /// what the menu handlers and IniciarSincronizador's finally block read as "started".
        /// </summary>
        private void HabilitaControles()
        {
            btnIniciar.Enabled = false;
            btnParar.Enabled = true;
            btnConfiguracoes.Enabled = false;
            btnExportarManual.Enabled = false;
            btnImportarManual.Enabled = false;
            btnAtualizar.Enabled = false;
            btnLog.Enabled = false;
            btnRabbit.Enabled = false;
        }
        #endregion

        #region Eventos Botoes
        private void btnParar_Click(object sender, EventArgs e)
        {
            PararSincronizador();
        }
        /// <summary>
        /// Reverses HabilitaControles and ends the running session. Re-enabling btnIniciar tells
        /// IniciarSincronizador's finally block not to restart.
        /// </summary>
        private void PararSincronizador()
        {
            // Only timerPrincipal and timerRabbit are stopped here. timerParticipantes keeps
            // ticking, but its handler returns at once because the flag below is cleared.
            timerPrincipal.Stop();
            btnIniciar.Enabled = true;
            btnParar.Enabled = false;
            btnConfiguracoes.Enabled = true;
            btnExportarManual.Enabled = true;
            btnImportarManual.Enabled = true;
            btnAtualizar.Enabled = true;
            btnLog.Enabled = true;
            btnRabbit.Enabled = true;
            Importando = false;
            timerRabbit.Stop();
            // Clearing this flag is what lets the consumer started in IniciarSincronizador finish.
            this._iniciadoSincronizado = false;

            lstConsole.Items.Add(string.Format("{0}    {1}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), "===SINCRONIZADOR PARADO==="));
            parametros.Iniciado = false;
            // Persists Iniciado = false so the stored state matches the stopped window.
            contextMain.SaveChangesBasic();
        }

        private void btnIniciar_Click(object sender, EventArgs e)
        {
            // Cleared first so the guard in IniciarSincronizador does not treat a leftover flag as
            // a session that is already running.
            _iniciadoSincronizado = false;
            IniciarSincronizador();
        }
        /// <summary>
        /// Async void entry point, called from the button and from itself on retry or restart.
        /// Exceptions in the main body are logged by the catch, and the finally block decides
        /// whether to run again.
        /// </summary>
        public async void IniciarSincronizador()
        {
            _internetOK = UtilService.VerificaInternet();

            // Without internet it logs, waits 20 s and calls itself. This repeats until a check
            // succeeds.
            if (!_internetOK)
            {
                lstConsole.Items.Add(string.Format("{0}  {1}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), "Verifique sua internet!"));
                // Awaited so the window still responds; the retry's own call carries on from here.
                await Task.Delay(20000);
                IniciarSincronizador();
                return;
            }

            // Stops a second concurrent start while a session is already running.
            if (_iniciadoSincronizado)
            {
                return;
            }

            _iniciadoSincronizado = true;

            // The token source only feeds ParallelOptions here. It is disposed in finally once the
            // consumer returns.
            var cts = new CancellationTokenSource();
            var po = new ParallelOptions();
            po.CancellationToken = cts.Token;
            po.MaxDegreeOfParallelism = System.Environment.ProcessorCount;

            try
            {
                HabilitaControles();

                lstConsole.Items.Add(string.Format("{0}    {1}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), "===SINCRONIZADOR INICIADO==="));
                // Both timers start before the consumer runs, so exports happen on their own
                // schedule alongside it.
                this.StartThreadPrincipal();
                this.StartThreadParticipantes();

                po.CancellationToken = cts.Token;
                po.MaxDegreeOfParallelism = System.Environment.ProcessorCount;

                // A one-element list makes Parallel.ForEach run its body exactly once, here on a
                // pool thread through Task.Run, so the UI thread is free while the consumer runs.
                var list = new List<byte>(new byte[] { 0 });
                parametros.Iniciado = true;
                // Persists Iniciado = true before the consumer starts.
                contextMain.SaveChangesBasic();
                await Task.Run(() =>
                {
                    return Parallel.ForEach(list, po, item =>
                    {
                        // The RabbitMQ consumer runs here until Parar clears _iniciadoSincronizado.
                        rabbit("INICIADO");
                    });
                });

                return;
            }
            catch (Exception ex)
            {
                // Parallel.ForEach wraps body exceptions in an AggregateException, so the message
                // logged here is that wrapper's message.
                criaLog(ex.Message, true);
                return;
            }
            finally
            {
                // Cleared before the 10 s wait, so timer ticks during the wait return early
                // instead of exporting.
                this._iniciadoSincronizado = false;
                cts.Dispose();
                // The consumer ended on its own while still started: start again after 10 s,
                // awaited so the window still responds. After Parar (Iniciar enabled again), also
                // during the wait, it stays stopped.
                if (!btnIniciar.Enabled)
                {
                    await Task.Delay(10000);
                    // The restart calls StartThreadPrincipal, which creates a new timerPrincipal.
                    // Stopping the current one first keeps two principal timers from ticking
                    // together.
                    timerPrincipal.Stop();
                    if (!btnIniciar.Enabled)
                        this.IniciarSincronizador();
                }
            }
        }
        #endregion

        #region ControleDeTempodeExecucao
        /// <summary>
        /// Every 150 s, exports participants on a pool thread. It skips the tick while an export is
        /// already flagged or the synchronizer is not started.
        /// </summary>
        private async void TimerParticipantes_Tick(object sender, EventArgs e)
        {
            var cts = new CancellationTokenSource();

            if (exportandoAgora)
                return;

            if (!this._iniciadoSincronizado)
            {
                return;
            }
            try
            {
                // The exporter gets the configured endpoint hash and the current token, and the
                // user is looked up by the configured e-mail. A missing user throws, and the catch
                // logs it as an error.
                SincronizadorExportar export = new SincronizadorExportar(parametros.EnderecoHash, token);
                Usuario usuarioLogado = ServiceContext.GetContext().Users.FirstOrDefault(x => x.Email == parametros.UsuarioEmail);
                if (usuarioLogado == null)
                    throw new Exception("Usuário Logado não encontrado");

                // The logExterno setting adds an entry to the NLog file log as well as the
                // console.
                if (logExterno)
                    Program.logger.Info("Exportação: Busca usuário logado");

                var po = new ParallelOptions();
                po.CancellationToken = cts.Token;
                po.MaxDegreeOfParallelism = System.Environment.ProcessorCount;

                var list = new List<byte>(new byte[] { 0 });
                await Task.Run(() =>
                {
                    return Parallel.ForEach(list, po, item =>
                    {
                        // Passes false as the third argument, the same form used on every tick.
                        this.ExportarParticipantes(export, usuarioLogado, false);

                        po.CancellationToken.ThrowIfCancellationRequested();
                    });
                });
                return;
            }
            catch (Exception ex)
            {
                criaLog(ex.Message, true);
                return;
            }
            finally
            {
                cts.Dispose();
            }
        }

        /// <summary>
        /// Each principal tick checks the restart time, then internet, then the schedule, and only
        /// then exports pending records.
        /// </summary>
        private async void timer_Tick(object sender, EventArgs e)
        {
            if (exportandoAgora)
                return;

            if (!this._iniciadoSincronizado)
            {
                return;
            }

            // Runs before the internet check, so a configured restart still happens while offline.
            VerificaReStart();

            if (!UtilService.VerificaInternet())
            {
                // No internet only skips this tick; the next tick tries again.
                criaLog(string.Format("Sem Internet às {0}", DateTime.Now.ToLocalTime()), true);
                return;
            }

            // With IntervaloManual every tick synchronizes. With GradeDeHorario the timer ticks each minute
            // and sincronizacaoAutomatica decides whether this tick runs.
            if ((this.parametros.Horario == (byte)Enumerador.Pdv.SincronizadorHorario.GradeDeHorario && this.sincronizacaoAutomatica()) || this.parametros.Horario == (byte)Enumerador.Pdv.SincronizadorHorario.IntervaloManual)
            {
                var cts = new CancellationTokenSource();
                var po = new ParallelOptions();
                po.CancellationToken = cts.Token;
                po.MaxDegreeOfParallelism = System.Environment.ProcessorCount;

                try
                {
                    // The same exporter and user lookup as the participants tick, but this path
                    // calls ExportarPendentes.
                    SincronizadorExportar export = new SincronizadorExportar(parametros.EnderecoHash, token);
                    Usuario usuarioLogado = ServiceContext.GetContext().Users.FirstOrDefault(x => x.Email == parametros.UsuarioEmail);
                    if (usuarioLogado == null)
                        throw new Exception("Usuário Logado não encontrado");

                    var list = new List<byte>(new byte[] { 0 });
                    await Task.Run(() =>
                    {
                        return Parallel.ForEach(list, po, item =>
                        {
                            this.ExportarPendentes(export, usuarioLogado);

                            po.CancellationToken.ThrowIfCancellationRequested();
                        });
                    });
                    return;
                }
                catch (Exception ex)
                {
                    criaLog(ex.Message, true);
                    return;
                }
                finally
                {
                    cts.Dispose();
                }
            }
        }

        /// <summary>
        /// Restarts the application when the current hour and minute equal Program.ReStartHora and
        /// ReStartMinuto. Both must be above zero, so an hour or minute of 0 turns the restart off.
        /// </summary>
        private void VerificaReStart()
        {
            if (Program.ReStartHora > 0 && Program.ReStartMinuto > 0)
            {
                // Matching needs a tick inside that exact minute. The one-minute grade timer meets
                // it once a day; with a longer manual interval it depends on when ticks land.
                if (DateTime.Now.Hour == Program.ReStartHora)
                {
                    if (DateTime.Now.Minute == Program.ReStartMinuto)
                    {
                        criaLog(string.Format("Sincronizador ReIniciado às {0}", DateTime.Now.ToLocalTime()), false);
                        // Application.Restart closes this instance and starts a new one. The log
                        // line is written first so the restart is recorded.
                        Application.Restart();
                    }
                }
            }
        }
        #endregion

        #region LOG_SINC_API
        /// <summary>
        /// Writes a success or error line. The record is stored through the repository only when
        /// estabelecimento is loaded; empresa is read in the same branch.
        /// </summary>
        public void criaLog(string mensagem, bool erro = false)
        {
            try
            {
                SincronizadorLog log = new SincronizadorLog();
                log.Mensagem = mensagem;
                if (erro == false)
                    log.Situacao = (byte)Enumerador.Pdv.SincronizadorLogSituacao.Ok;
                else
                    log.Situacao = (byte)Enumerador.Pdv.SincronizadorLogSituacao.Erro;

                if (estabelecimento != null)
                {
                    log.EstabelecimentoID = estabelecimento.ID;

                    log.EmpresaID = empresa.ID;

                    Geral.SincronizadorLogRepository.Salvar(log, new Usuario());
                }

                // Clears the console once it holds more than 40 lines, so it never grows past 41
                // entries.
                if (lstConsole.Items.Count > 40)
                {
                    lstConsole.Items.Clear();
                }

                if (erro == false)
                {
                    // The timestamp comes from log.Inclusao, the value held by the record, not
                    // from DateTime.Now.
                    lstConsole.Items.Add(string.Format("{0}    Sucesso  {1}", log.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"), log.Mensagem));
                }
                else
                {
                    lstConsole.Items.Add(string.Format("{0}    Erro     {1}", log.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"), log.Mensagem));
                }

                // Scrolls so the newest line is visible. For example, a 200 px box with 20 px
                // items shows 10 rows, so with 25 items TopIndex becomes 16.
                var visibleItems = lstConsole.ClientSize.Height / lstConsole.ItemHeight;
                lstConsole.TopIndex = Math.Max(lstConsole.Items.Count - visibleItems + 1, 0);


            }
            catch (Exception ex)
            {
                lstConsole.Items.Add(string.Format("{0}    Erro     {1}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), ex.Message));
                var visibleItems = lstConsole.ClientSize.Height / lstConsole.ItemHeight;
                lstConsole.TopIndex = Math.Max(lstConsole.Items.Count - visibleItems + 1, 0);
            }
        }
        /// <summary>
        /// Variant that takes an explicit situation and prints its enum name as the label. Unlike
        /// the bool overload it always reads empresa and estabelecimento, so if either is unset the
        /// catch prints the exception instead and nothing is saved.
        /// </summary>
        public void criaLog(string mensagem, Enumerador.Pdv.SincronizadorLogSituacao tipo)
        {
            try
            {
                var log = new SincronizadorLog();
                log.EmpresaID = empresa.ID;
                log.EstabelecimentoID = estabelecimento.ID;
                log.Mensagem = mensagem;
                log.Situacao = (byte)tipo;

                Geral.SincronizadorLogRepository.Salvar(log, new Usuario());

                if (lstConsole.Items.Count > 40)
                {
                    lstConsole.Items.Clear();
                }

                lstConsole.Items.Add(log.Inclusao.ToString("dd/MM/yyyy HH:mm:ss") + "    " + tipo.ToString() + "     " + log.Mensagem);
                var visibleItems = lstConsole.ClientSize.Height / lstConsole.ItemHeight;
                lstConsole.TopIndex = Math.Max(lstConsole.Items.Count - visibleItems + 1, 0);

            }
            catch (Exception ex)
            {
                lstConsole.Items.Add(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "    Erro     " + ex.Message);
                var visibleItems = lstConsole.ClientSize.Height / lstConsole.ItemHeight;
                lstConsole.TopIndex = Math.Max(lstConsole.Items.Count - visibleItems + 1, 0);
            }
        }
        #endregion

        #region EventosMenu
        private void sairToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void maximizarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clears IniciouAgora before showing and maximizing the window from the tray menu.
            this.IniciouAgora = false;
            this.Show();
            this.WindowState = FormWindowState.Maximized;
        }

        private void pararToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PararSincronizador();
        }

        /// <summary>
        /// Opens the settings dialog only while stopped, passing this form by reference. If the
        /// dialog set alterouUsuario, login is run again, and a failure shows a warning.
        /// </summary>
        private void menuItemConfiguracoes_Click(object sender, EventArgs e)
        {
            // btnIniciar.Enabled is true only when stopped, so every menu dialog below uses it as
            // its guard.
            if (btnIniciar.Enabled)
            {
                var principal = new Principal(new EntityContext());
                principal = this;
                this.alterouUsuario = false;
                FormConfiguracoes form = new FormConfiguracoes(ref principal);
                form.ShowDialog();
                if (alterouUsuario)
                {
                    if (!this.login())
                    {
                        MessageBox.Show("Acesso a API da LanroVia não foi conectada, por favor verifique a internet e tente novamente", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            else
            {
                MessageBox.Show("Sincronizado está em modo iniciado, pare para poder prosseguir", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menuItemAtualizarBancoDados_Click(object sender, EventArgs e)
        {
            if (btnIniciar.Enabled)
            {
                FormAtualizarBancoDados form = new FormAtualizarBancoDados();
                form.ShowDialog();
            }
            else
            {
                MessageBox.Show("Sincronizado está em modo iniciado, pare para poder prosseguir", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menuItemLogs_Click(object sender, EventArgs e)
        {
            if (btnIniciar.Enabled)
            {
                FormLogs form = new FormLogs();
                form.ShowDialog();
            }
            else
            {
                MessageBox.Show("Sincronizado está em modo iniciado, pare para poder prosseguir", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menuItemExportar_Click(object sender, EventArgs e)
        {
            if (btnIniciar.Enabled)
            {
                var principal = new Principal(new EntityContext());
                principal = this;
                // The flag is true only while the modal export dialog is open and is cleared when
                // it closes; the tick handlers read this same flag.
                _iniciadoSincronizado = true;
                FormExportar form = new FormExportar(empresa.ID, parametros.EnderecoHash, token, ref principal);
                form.ShowDialog();
                _iniciadoSincronizado = false;
            }
            else
            {
                MessageBox.Show("Sincronizado está em modo iniciado, pare para poder prosseguir", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menuItemImportar_Click(object sender, EventArgs e)
        {
            if (btnIniciar.Enabled)
            {
                var principal = new Principal(new EntityContext());
                principal = this;
                FormImportar form = new FormImportar(ref principal, caminhoServidor, token);
                form.ShowDialog();
            }
            else
            {
                MessageBox.Show("Sincronizado está em modo iniciado, pare para poder prosseguir", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menuItemAtualizarSincronizador_Click(object sender, EventArgs e)
        {
            if (btnIniciar.Enabled)
            {
                FormAtualizarAplicativo updt = new FormAtualizarAplicativo(Versao, this.CaminhoAplicativo);
                updt.ShowDialog();
            }
            else
            {
                MessageBox.Show("Sincronizado está em modo iniciado, pare para poder prosseguir", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion        

        #region Acesso Online
        private void pictureOffLine_MouseClick(object sender, MouseEventArgs e)
        {
            if (!login())
            {
                MessageBox.Show("Acesso a API da LanroVia não foi conectada, por favor verifique a internet e tente novamente", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        #endregion

        /// <summary>
        /// Opens the queue settings dialog only while stopped, after a password check. The settings
        /// come from the first PainelControle row and are used only when its automatic sync flag is
        /// true.
        /// </summary>
        private void menuItemRabbit_Click(object sender, EventArgs e)
        {
            if (btnIniciar.Enabled)
            {
                string input = Prompt.ShowDialog("Senha", "Confirmação");

                var anoRetorno = DateTime.Now.Year.ToString().Substring(2, 2);

                // The expected input is built from today's day, month and two-digit year, each
                // shifted by a fixed offset and joined as decimal text, so it changes daily and
                // must match exactly.
                string passwd = Convert.ToString(DateTime.Now.Day + 12) + Convert.ToString(DateTime.Now.Month + 14) + Convert.ToString(Convert.ToUInt32(anoRetorno) + 16).ToString();

                if (passwd != input)
                {
                    MessageBox.Show("Senha inválida", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                var painel = contextMain.PainelControle.FirstOrDefault();

                if (painel != null && painel.PainelControleMovimentacao != null && painel.PainelControleMovimentacao.CaixaSincronizacaoAutomatica == true)
                {
                    FormRabbit fr = new FormRabbit(painel.PainelControleMovimentacao.CaixaSincronizacaoRabbit, estabelecimentoGUID);
                    fr.ShowDialog();
                }
                else
                    MessageBox.Show("Rabbit não configurado", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
                MessageBox.Show("Sincronizado está em modo iniciado, pare para poder prosseguir", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void notification_DoubleClick(object Sender, EventArgs e)
        {
            // Show the form when the user double clicks on the notify icon.

            // Set the WindowState to normal if the form is minimized.
            this.IniciouAgora = false;
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Writes the selected console line to a new text file named with the time to the second in
        /// the application folder, then opens it with the shell. Two double-clicks within the same
        /// second append to the same file.
        /// </summary>
        private void lstConsole_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lstConsole.SelectedItem != null)
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + $"{DateTime.Now.ToString("ddMMyyyyHHmmss")}.txt";
                using (var sw = System.IO.File.AppendText(path))
                {
                    sw.WriteLine(lstConsole.SelectedItem.ToString());
                }
                Process.Start(path);
            }
        }

        private void btnXML_Click(object sender, EventArgs e)
        {
            if (btnIniciar.Enabled)
            {
                var principal = new Principal(new EntityContext());
                principal = this;
                FormXML form = new FormXML(ref principal, this.empresa, this.estabelecimento);
                form.ShowDialog();
            }
            else
            {
                MessageBox.Show("Sincronizado está em modo iniciado, pare para poder prosseguir", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Deserializes text that may contain stray quotes or be wrapped as an escaped string.
        /// TryDeserialize is repeated until a parse succeeds, and the parsed result is then
        /// returned.
        /// </summary>
        private T CleanJson<T>(string jsonData)
        {

            // Removing CRLF makes the reader's LinePosition, which TryDeserialize uses, an offset
            // into the whole text (lone LF characters are kept).
            var strNew = jsonData.Replace("\t", "").Replace("\r\n", "");
            var loop = true;
            do
            {
                try
                {
                    TryDeserialize<T>(ref strNew, ref loop);
                }
                catch (Exception)
                {
                    // Unwraps a string-encoded payload. For example, "{\"a\":1}" loses its
                    // backslashes to become "{"a":1}", and dropping the first and last character
                    // leaves {"a":1}.
                    strNew = strNew.Replace("\\", "");

                    strNew = strNew.Substring(1, strNew.Length - 1);
                    strNew = strNew.Substring(0, strNew.Length - 1);

                    // If this retry throws, the exception leaves CleanJson.
                    TryDeserialize<T>(ref strNew, ref loop);
                }

            }
            while (loop);


            return JsonConvert.DeserializeObject<T>(strNew);
        }

        /// <summary>
        /// Runs one deserialization attempt. On a reader error it swaps the quotes in the two
        /// characters before the reported position for apostrophes and leaves loop true so the
        /// caller tries again. A reader error with no quote there, and any other exception,
        /// reaches the caller's catch.
        /// </summary>
        private static void TryDeserialize<T>(ref string json, ref bool loop)
        {
            try
            {
                JsonConvert.DeserializeObject<T>(json);
                loop = false;
            }
            catch (JsonReaderException ex)
            {
                // For example, LinePosition 10 inspects characters 8 and 9 and rebuilds the text
                // around them. A position below 2 makes Substring throw, and that exception
                // reaches the caller's catch.
                var index = ex.LinePosition;
                var cash = json.Substring(index - 2, 2);
                if (!cash.Contains("\""))
                    throw;
                cash = cash.Replace("\"", "'");
                json = (json.Substring(0, index - 2)) + cash + (json.Substring(index));
            }
        }

        /// <summary>
        /// Disposes the designer-created components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
