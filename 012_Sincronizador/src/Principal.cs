/*
 * Main synchronizer window. On load it ends any other running copy of itself and brings the local
 * database schema up to date. It then reads the single parameter record, asking for it when it is
 * absent, decodes the company, establishment and server address from it, registers this machine as
 * a device, and retries the API login every 30 seconds until it succeeds; after that it may start
 * syncing automatically. The login token, the decoded GUIDs and the parameter record are kept in
 * public fields for later sync work. Closing is refused while syncing is running, minimizing hides
 * the form to a tray icon, and a schedule check compares the current HH:mm with ten-minute flags.
 */
#region

using Infra.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Models;
using Models.Configuracao;
using Models.Movimentacao;
using Models.Pdv;
using Models.Seguranca;
using Newtonsoft.Json;
using NLog;
using Repository;
using ServiceStack;
using Sincronizador.Services;
using Sincronizador.Services.Pdv;
using Sincronizador.Views;
using ViewModels.Api;
using ViewModels.PDV;
using System;
using System.Configuration;
using System.Data.Entity;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Infra.Resource;

#endregion

namespace Sincronizador
{
    public partial class Principal : Form
    {
        #region Declaracoes e construtor
        private string msgErro =
          "ATENÇÃO, ENTRE EM CONTATO COM O SUPORTE !!! ";
        /// <summary>
        /// Win32 call that Load uses, after ending the other instances, to maximize this process's
        /// main window; nCmdShow takes a show-state code such as SW_SHOWMAXIMIZED.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Win32 show-state code meaning show the window maximized.
        /// </summary>
        private const int SW_SHOWMAXIMIZED = 3;

        /// <summary>
        /// Gives the instruction repository used by the schema update and the device repository
        /// used to register this machine in Load.
        /// </summary>
        protected readonly UnitOfWork Geral;
        /// <summary>
        /// Built over its own new EntitiesContext, so it does not share tracked entities with
        /// contextMain.
        /// </summary>
        public UserManager<Usuario> UserManager { get; private set; }

        /// <summary>
        /// Taken from the ContextApp given to the constructor; Load reads Parametro, Empresa,
        /// Estabelecimento and PainelControleGeral through it, so it must be set before the form
        /// loads.
        /// </summary>
        protected EntitiesContext contextMain;
        public ContextApp ServiceContext { get; set; }

        /// <summary>
        /// Relative endpoint paths on the server whose address is decoded into caminhoServidor.
        /// </summary>
        public const string servidorToken = "/token";
        public const string servidorApi = "/api/";

        /// <summary>
        /// FormClosing shows its "stop the synchronizer first" warning only while this counter is
        /// below 10; at 10 or more the close is still refused, but silently.
        /// </summary>
        public int MAX_ERROS_RABBITMQ = 0;
        /// <summary>
        /// Set in Load from the decoded parameter hashes; estabelecimentoGUID is later overwritten
        /// with the till's GUID when the parameter record has a FrenteCaixa.
        /// </summary>
        public string empresaGUID = "";
        public string estabelecimentoGUID = "";
        /// <summary>
        /// Base address decoded from the parameter record; login posts to "token" relative to it.
        /// </summary>
        public string caminhoServidor = "";
        /// <summary>
        /// Access token from the last successful login; empty until login returns true.
        /// </summary>
        public string token = "";
        /// <summary>
        /// The one parameter row, loaded with FrenteCaixa included; login and the schedule check
        /// dereference it, so both depend on Load having set it.
        /// </summary>
        public Parametro parametros = null;
        public Models.dbo.Empresa empresa = null;
        public Models.dbo.Estabelecimento estabelecimento = null;
        /// <summary>
        /// Tray icon created in the constructor; Resize makes it visible on minimize and hides it
        /// again on restore.
        /// </summary>
        public NotifyIcon notification = null;
        public bool Importando = false;
        public bool alterouUsuario = false;
        public bool _iniciadoSincronizado = false;

        public bool syncActiveParticipante = false;
        private bool _internetOK = false;
        private Guid dispositivoGuid;

        public bool apiTeste = false;
        /// <summary>
        /// When true, the next minimize skips the balloon tip and the next restore does not re-show
        /// the form; Resize sets it back to false on every minimize.
        /// </summary>
        public bool IniciouAgora = false;
        public bool exportandoAgora = false;

        public bool logExterno = true;
        /// <summary>
        /// WinForms timers raise Tick on the UI thread and start disabled, since Enabled defaults
        /// to false.
        /// </summary>
        public System.Windows.Forms.Timer timerPrincipal = new System.Windows.Forms.Timer();
        public System.Windows.Forms.Timer timerParticipantes = new System.Windows.Forms.Timer();
        public System.Windows.Forms.Timer timerRabbit = new System.Windows.Forms.Timer();

        private System.ComponentModel.IContainer components;
        private ContextMenuStrip ctxmenuTorritecSincronizador;
        private ToolStripMenuItem maximizarToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem pararToolStripMenuItem;
        private ToolStripMenuItem sairToolStripMenuItem;
        private Label label14;
        private ToolStrip toolStrip1;
        private ToolStripButton btnIniciar;
        private ToolStripButton btnParar;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnRabbit;
        private ToolStripButton btnLog;
        private ToolStripButton btnAtualizar;
        private ToolStripButton btnExportarManual;
        private ToolStripButton btnImportarManual;
        private ToolStripButton btnConfiguracoes;
        private Panel panel1;
        private ListBox lstConsole;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnStatusAtivo;
        private ToolStripButton btnStatusInativo;
        private ToolStripButton btnXML;

        /// <summary>
        /// Writes a key to the executable's own config file, adding it if absent or overwriting it
        /// if present, then saves and refreshes so that ConfigurationManager.AppSettings returns
        /// the new value without a restart.
        /// </summary>
        public void SaveSettings(string key, string value)
        {
            //verifying values
            var configFile = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
            var settings = configFile.AppSettings.Settings;
            // The settings indexer gives null for an unknown key instead of throwing, which is how
            // a new key is detected.
            if (settings[key] == null)
            {
                settings.Add(key, value);
            }
            else
            {
                settings[key].Value = value;
            }
            // Save the configuration file.
            configFile.Save(ConfigurationSaveMode.Modified);
            // Force a reload of a changed section.
            ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
        }

        /// <summary>
        /// Reads the UsarThread setting; a missing key counts as false, while a present value that
        /// is not "True" or "False" (case-insensitive) makes Convert.ToBoolean throw
        /// FormatException.
        /// </summary>
        public bool GetUsarThread()
        {
            var config = ConfigurationManager.AppSettings["UsarThread"];
            return config == null ? false : Convert.ToBoolean(ConfigurationManager.AppSettings["UsarThread"].ToString());
        }

        public void setUsarThread(bool usarThread)
        {
            // Interpolating a bool yields "True" or "False", the exact forms that GetUsarThread
            // parses back.
            SaveSettings("UsarThread", $"{usarThread}");
        }

        /// <summary>
        /// Built from the process's current working directory, not the executable's folder, so the
        /// result depends on how the program was launched; it always ends with a backslash.
        /// </summary>
        public string CaminhoAplicativoConexao
        {
            get
            {
                return Directory.GetCurrentDirectory() + @"\";
            }
        }

        public string CaminhoAplicativo
        {
            get
            {
                var caminho = CaminhoAplicativoConexao;
                // Removes every case-sensitive "SINCRONIZADOR\" segment, so
                // "C:\App\SINCRONIZADOR\" becomes "C:\App\"; a lowercase folder name is left
                // unchanged.
                caminho = caminho.Replace("SINCRONIZADOR\\", "");
                return caminho;
            }
        }
        public string Versao
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        /// <summary>
        /// A null ctx leaves ServiceContext and contextMain unset; Load reads contextMain, so the
        /// form only loads usefully with a real context.
        /// </summary>
        public Principal(ContextApp ctx)
        {
            if (ctx != null)
            {
                ServiceContext = ctx;
                contextMain = ctx.GetContext();
            }

            UserManager = new UserManager<Usuario>(
                new UserStore<Usuario>(new EntitiesContext()));
            Geral = new UnitOfWork();

            // Must run before the tray icon is wired, because it creates the context menu that is
            // assigned to the icon just below.
            InitializeComponent();
            notification = new NotifyIcon();
            notification.ContextMenuStrip = ctxmenuTorritecSincronizador;
            notification.DoubleClick += notification_DoubleClick;
        }
        #endregion

        #region código que não pode ser testado
        /// <summary>
        /// Startup sequence. The schema is updated before any table is read, parameters are
        /// required before anything is decoded, and login is retried until it succeeds. Any
        /// exception other than one whose message is "Acesso negado" is logged and triggers another
        /// schema update.
        /// </summary>
        private async void Principal_Load(object sender, EventArgs e)
        {
            try
            {
                ///Verificar se existe o sincronizador, se sim mata o sincronizador.
                try
                {
                    // Matches processes by this process's own name and ends every one except
                    // itself, so only the newest instance keeps running.
                    Process atual = Process.GetCurrentProcess();
                    Process[] processos = Process.GetProcessesByName(atual.ProcessName);
                    foreach (Process processo in processos)
                    {
                        if (processo.Id != atual.Id)
                            processo.Kill();
                    }

                    //apos matar all, aguarda 3 segundos antes de recriar a nova view
                    Thread.Sleep(3000);

                    // The 3-second sleep above blocks the UI thread; any failure while ending
                    // processes or maximizing is swallowed by the empty catch so startup
                    // continues.
                    ShowWindow(atual.MainWindowHandle, SW_SHOWMAXIMIZED);
                }
                catch (Exception)
                {

                }

                // Timestamp format is day/month/year with a 24-hour clock, the same format login
                // uses for its console lines.
                lstConsole.Items.Add(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "    ===SINCRONIZADOR ABERTO===");
                ///atualiza a base de dados
                atualizaBaseDados();

                // Only the first Parametro row is used; Include loads FrenteCaixa so the title and
                // GUID logic below can read it without a further query.
                parametros = contextMain.Parametro.Include(i => i.FrenteCaixa).FirstOrDefault();
                if (parametros == null)
                {
                    // The configuration dialog is modal, so the second read runs only after the
                    // user closes it, and picks up whatever row the dialog saved.
                    var form = new FormConfiguracao();
                    form.ShowDialog();
                    parametros = contextMain.Parametro.Include(x => x.FrenteCaixa).FirstOrDefault();

                    if (parametros == null)
                    {
                        // With still no parameters the application exits; the return stops the
                        // rest of Load from dereferencing the null record.
                        Application.Exit();
                        return;
                    }
                }

                // The three values are stored encoded in the parameter row and are decoded once
                // here into fields for later use.
                empresaGUID = Cryptography.Decodificar(parametros.EmpresaHash);
                estabelecimentoGUID = Cryptography.Decodificar(parametros.EstabelecimentoHash);

                caminhoServidor = Cryptography.Decodificar(parametros.EnderecoHash);

                // Guid.Parse throws FormatException if a decoded value is not a GUID; the outer
                // catch then logs it and reruns the schema update.
                var guidEmpresa = Guid.Parse(empresaGUID);
                var guidEstabelecimento = Guid.Parse(estabelecimentoGUID);

                // Either lookup yields null when no local row has the decoded GUID; the title and
                // device steps below run only when estabelecimento is found.
                empresa = contextMain.Empresa.FirstOrDefault(
                        x => x.GUID == guidEmpresa);

                estabelecimento = contextMain.Estabelecimento.FirstOrDefault(
                         x => x.GUID == guidEstabelecimento);

                // An empty PainelControleGeral table marks a first run: log in to obtain a token,
                // then open the import dialog with this form, the server address and that token.
                if (contextMain.PainelControleGeral.FirstOrDefault() == null)
                {
                    login();

                    var principal = new Principal(new EntityContext());
                    principal = this;
                    // The dialog receives this form through the ref variable, since principal is
                    // reassigned to this on the line above.
                    var form = new FormImportar(ref principal, caminhoServidor, token)
                    {
                        importarAoAbrir = false
                    };
                    form.ShowDialog();
                }

                // Turns off WinForms' check for control access from non-UI threads for the whole
                // application.
                Control.CheckForIllegalCrossThreadCalls = false;

                if (estabelecimento != null)
                {
                    // The title shows the company, the establishment and, when a till is
                    // configured, the till name, followed by the version.
                    if (parametros.FrenteCaixa != null)
                    {
                        Text = $"{Text} - Empresa: {empresa.Nome} / Estabelecimento: {estabelecimento.Nome} / Frente de Caixa: {parametros.FrenteCaixa.Nome}            === Versão: {Versao}";
                        // From here on estabelecimentoGUID holds the till's GUID instead of the
                        // decoded establishment GUID.
                        estabelecimentoGUID = parametros.FrenteCaixa.GUID.ToString();
                    }
                    else
                    {
                        Text = $"{Text} - Empresa: {empresa.Nome} / Estabelecimento: {estabelecimento.Nome}            === Versão: {Versao}";
                    }
                }

                // Second schema update after the import dialog, which may have filled tables on a
                // first run.
                atualizaBaseDados();

                // Processor, operating system and memory details sent with the device record
                // below.
                var processorInformation = Maquina.GetProcessorInformation();
                var osInformation = Maquina.GetOSInformation();
                var physicalMemory = Maquina.GetPhysicalMemory();

                if (estabelecimento != null)
                {
                    // Saves or updates this computer's device record with the version, hardware
                    // details and the establishment's ids; without an establishment,
                    // dispositivoGuid keeps its default empty Guid.
                    var dispositivo = Geral.DispositivoRepository.SalvarDadosSincronizadorComputadorLocal(
                        Versao, osInformation, processorInformation, physicalMemory, estabelecimento.EmpresaID, estabelecimento.ID, estabelecimento.Nome);

                    dispositivoGuid = dispositivo.GUID;
                }

                // This waits until login succeeds, retrying every 30 seconds. The wait is awaited,
                // so the form shows and responds (and can be closed) between attempts. Automatic
                // start is only checked after a successful login.
                while (true)
                {
                    if (login())
                    {
                        VerificaInicializacaoAutomatica();
                        break;
                    }
                    else
                    {
                        // The flag passed to criaLog here is false, unlike the login failures
                        // themselves, which pass true.
                        criaLog("Acesso a API da LanroVia não foi conectada, por favor verifique a internet e tente novamente", false);

                        await Task.Delay(30000);

                    }
                }
            }
            catch (Exception exception)
            {
                // Errors whose message is exactly "Acesso negado" are ignored; any other error is
                // logged with its inner exception text, and the schema update is run again.
                if (exception.Message != "Acesso negado")
                {
                    criaLog("Erro: " + Infra.Resource.InnerException.Exception(exception) +
                                exception.Message + "  Sua base de dados precisa ser atualizada, vamos atualizar agora..",
                                true);
                    atualizaBaseDados();
                }
            }
        }

        /// <summary>
        /// A start button that is enabled is read as synchronization being stopped: only then may
        /// the window close.
        /// </summary>
        private void Principal_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (btnIniciar.Enabled == true)
            {
                // Exiting alone may leave copies behind, so every process named "Sincronizador" is
                // then ended, which can include this one.
                Application.Exit();

                var procs =
                                Process.GetProcessesByName("Sincronizador");
                foreach (Process proc in procs)
                {
                    proc.Kill();
                }
                e.Cancel = false;
            }
            else
            {
                // While syncing the close is cancelled; the warning appears only while
                // MAX_ERROS_RABBITMQ is below 10, otherwise the close is refused silently.
                if (MAX_ERROS_RABBITMQ < 10)
                    MessageBox.Show($"O sincronizador esta iniciado, por gentileza pare o sincronizador", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Minimizing hides the form to the tray icon; returning to Normal brings it back. A
        /// maximized state takes neither branch.
        /// </summary>
        private void Principal_Resize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == WindowState)
            {
                // The balloon tip is skipped once when IniciouAgora is set, so a programmatic
                // minimize does not show it.
                if (!IniciouAgora)
                {
                    notification.Icon = Icon;
                    notification.Text = "Torritec Sincronizador";
                    notification.Visible = true;
                    notification.BalloonTipTitle = "Sincronizador";
                    notification.BalloonTipText = "Caso queira voltar para tela cheia, é só clicar aqui...";
                    notification.ShowBalloonTip(500);
                }
                // Reset before hiding, so the next user minimize shows the balloon again.
                IniciouAgora = false;
                Hide();
            }
            else if (!IniciouAgora && WindowState == FormWindowState.Normal)
            {
                // Hides the tray icon on restore, so only one of the window and the icon is
                // visible.
                notification.Visible = false;
                Show();
            }
        }
        #endregion

        #region atualizando banco de dados local
        /// <summary>
        /// Brings the local schema up to date using the scripts listed in AtualizacaoPDV. Errors
        /// are shown in a message box rather than thrown, so Load carries on after a failed update.
        /// </summary>
        private void atualizaBaseDados()
        {
            try
            {
                // With no instruction executed yet, versao stays 0, so every priority-0 item with
                // a version above 0 counts as pending.
                var ultimaIstrucaoExecutada = Geral.InstrucoesRepository.UltimaInstrucaoExecutada();
                var versao = 0;
                if (ultimaIstrucaoExecutada != null)
                    versao = ultimaIstrucaoExecutada.Versao;

                var atualizacoesRealizar = new AtualizacaoPDV();
                // Throws NullReferenceException if the config file has no "EntitiesContext" entry;
                // the catch below turns that into a message box.
                var connectionString = ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString;
                // Priority-1 scripts are handed over on every call, whatever the current version.
                // The repository receives versao so it can judge which ones still apply.
                var PRIORITARIOS = atualizacoesRealizar.itens.Where(p => p.Prioridade == 1);
                if (PRIORITARIOS.Any())
                {
                    Geral.InstrucoesRepository.ExecultaPrioridades(connectionString, PRIORITARIOS.ToList(), versao);
                    criaLog("Scripts prioritários executados", false);
                }
                var ultimoItem = atualizacoesRealizar.itens.LastOrDefault(x => x.Prioridade == 0);
                // The full update runs when there is no priority-0 item, or when the last one is
                // newer than the last executed version. For example, if versao is 40 and the last
                // priority-0 item is 42, it runs; if that item is also 40, it is skipped.
                // LastOrDefault takes the last item in list order, so the list must end with the
                // highest version.
                if (ultimoItem == null || ultimoItem.Versao > versao)
                {
                    Geral.InstrucoesRepository.AtualizaBanco(connectionString, atualizacoesRealizar.itens, versao);
                    criaLog("Base de dados atualizado com sucesso", false);
                }
            }
            catch (Exception excp)
            {
                // InnerException.Exception builds the text from the exception chain, so the
                // deepest cause is shown to the user.
                MessageBox.Show(Infra.Resource.InnerException.Exception(excp), "Atenção", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

        }
        #endregion

        #region verificando se tem inicializado automatico
        /// <summary>
        /// Runs after the first successful login, so automatic start always has a valid token; with
        /// IniciarAoAbrir false nothing happens.
        /// </summary>
        private void VerificaInicializacaoAutomatica()
        {
            if (parametros.IniciarAoAbrir)
            {
                IniciarSincronizador();
            }
        }
        #endregion

        #region loginAPI
        /// <summary>
        /// Requests an OAuth2 password-grant token and stores it in token. It returns true only
        /// when a non-empty access_token comes back; on failure or exception it shows the inactive
        /// status and returns false. Every call appends a user segment to the window title.
        /// </summary>
        private bool login()
        {
            try
            {
                var usuarioConvertido = "";
                var valid = false;
                // A stored value containing both markers is used exactly as stored, and the title
                // shows Default; any other value is decoded first.
                if (parametros.UsuarioSenha.Contains("DEFAULT_PASSWORD_MARKER_1") && parametros.UsuarioSenha.Contains("DEFAULT_PASSWORD_MARKER_2"))
                {
                    usuarioConvertido = parametros.UsuarioSenha;
                    valid = true;

                }
                else
                {
                    usuarioConvertido = Cryptography.Decodificar(parametros.UsuarioSenha);
                }
                // Form-style body with user name, password and grant_type=password, the fields the
                // password grant expects.
                var requestConsulta = $"username={parametros.UsuarioEmail}&password={usuarioConvertido}&grant_type=password";

                // Post is relative to caminhoServidor, so the request goes to that base address
                // plus "token".
                var client = new JsonServiceClient(caminhoServidor);
                // Acesso Token
                var retornoToken =
                    client.Post<string>("token", requestConsulta);

                // DeserializeObject returns null for a null or empty response body, and the null
                // check below covers that.
                var return_API = JsonConvert.DeserializeObject<AcessToken>(retornoToken);

                // A response without an access_token counts as a failed login even if the HTTP
                // call succeeded.
                if (return_API != null && !string.IsNullOrEmpty(return_API.access_token))
                {
                    token = return_API.access_token;
                    btnStatusAtivo.Visible = true;
                    btnStatusInativo.Visible = false;
                    // The title shows the configured e-mail, or "Default" when the stored value
                    // matched both markers.
                    if (!valid)
                    {
                        Text = $"{Text} Usuário: {parametros.UsuarioEmail} ===";
                    }
                    else
                    {
                        Text = $"{Text} Usuário: Default ===";
                    }
                    lstConsole.Items.Add(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "    Logado na API LanroVia com sucesso");

                    return true;
                }

                // Falls through to here when there is no token: the status buttons flip to
                // inactive and the response is logged with the flag set to true.
                btnStatusAtivo.Visible = false;
                btnStatusInativo.Visible = true;
                criaLog($"Login : return {return_API}  Server: {caminhoServidor}", true);
                Text = $"{Text} Usuário: Não conectado ===";
                return false;
            }
            catch (Exception exception)
            {
                // Network and HTTP errors from Post end here; the status is marked inactive
                // exactly as for an empty token, so callers just see false.
                btnStatusAtivo.Visible = false;
                btnStatusInativo.Visible = true;

                criaLog($"Login : {exception.Message} Server: {caminhoServidor}", true);

                Text = $"{Text} Usuário: Não conectado ===";
                return false;
            }
        }
        #endregion

        #region verifica sincronização automatica
        /// <summary>
        /// Returns true when the current HH:mm matches a ten-minute mark whose schedule flag is
        /// set, from 00:00 through 23:50. At 14:20 it is true only if Horario1420 is set, and it
        /// stays true for that whole minute, so a caller polling more than once a minute can get
        /// true several times. Times off a ten-minute mark, such as 14:25, always give false.
        /// </summary>
        private bool sincronizacaoAutomatica()
        {
            // HH is the 24-hour hour, so "14:20" and not "02:20" stands for the afternoon slot.
            var agora = DateTime.Now.ToString("HH:mm");
            if (parametros.Horario0000 && (agora == "00:00"))
                return true;

            if (parametros.Horario0010 && (agora == "00:10"))
                return true;

            if (parametros.Horario0020 && (agora == "00:20"))
                return true;

            if (parametros.Horario0030 && (agora == "00:30"))
                return true;

            if (parametros.Horario0040 && (agora == "00:40"))
                return true;

            if (parametros.Horario0050 && (agora == "00:50"))
                return true;

            if (parametros.Horario0100 && (agora == "01:00"))
                return true;

            if (parametros.Horario0110 && (agora == "01:10"))
                return true;

            if (parametros.Horario0120 && (agora == "01:20"))
                return true;

            if (parametros.Horario0130 && (agora == "01:30"))
                return true;

            if (parametros.Horario0140 && (agora == "01:40"))
                return true;

            if (parametros.Horario0150 && (agora == "01:50"))
                return true;

            if (parametros.Horario0200 && (agora == "02:00"))
                return true;

            if (parametros.Horario0210 && (agora == "02:10"))
                return true;

            if (parametros.Horario0220 && (agora == "02:20"))
                return true;

            if (parametros.Horario0230 && (agora == "02:30"))
                return true;

            if (parametros.Horario0240 && (agora == "02:40"))
                return true;

            if (parametros.Horario0250 && (agora == "02:50"))
                return true;

            if (parametros.Horario0300 && (agora == "03:00"))
                return true;

            if (parametros.Horario0310 && (agora == "03:10"))
                return true;

            if (parametros.Horario0320 && (agora == "03:20"))
                return true;

            if (parametros.Horario0330 && (agora == "03:30"))
                return true;

            if (parametros.Horario0340 && (agora == "03:40"))
                return true;

            if (parametros.Horario0350 && (agora == "03:50"))
                return true;

            if (parametros.Horario0400 && (agora == "04:00"))
                return true;

            if (parametros.Horario0410 && (agora == "04:10"))
                return true;

            if (parametros.Horario0420 && (agora == "04:20"))
                return true;

            if (parametros.Horario0430 && (agora == "04:30"))
                return true;

            if (parametros.Horario0440 && (agora == "04:40"))
                return true;

            if (parametros.Horario0450 && (agora == "04:50"))
                return true;

            if (parametros.Horario0500 && (agora == "05:00"))
                return true;

            if (parametros.Horario0510 && (agora == "05:10"))
                return true;

            if (parametros.Horario0520 && (agora == "05:20"))
                return true;

            if (parametros.Horario0530 && (agora == "05:30"))
                return true;

            if (parametros.Horario0540 && (agora == "05:40"))
                return true;

            if (parametros.Horario0550 && (agora == "05:50"))
                return true;

            if (parametros.Horario0600 && (agora == "06:00"))
                return true;

            if (parametros.Horario0610 && (agora == "06:10"))
                return true;

            if (parametros.Horario0620 && (agora == "06:20"))
                return true;

            if (parametros.Horario0630 && (agora == "06:30"))
                return true;

            if (parametros.Horario0640 && (agora == "06:40"))
                return true;

            if (parametros.Horario0650 && (agora == "06:50"))
                return true;

            if (parametros.Horario0700 && (agora == "07:00"))
                return true;

            if (parametros.Horario0710 && (agora == "07:10"))
                return true;

            if (parametros.Horario0720 && (agora == "07:20"))
                return true;

            if (parametros.Horario0730 && (agora == "07:30"))
                return true;

            if (parametros.Horario0740 && (agora == "07:40"))
                return true;

            if (parametros.Horario0750 && (agora == "07:50"))
                return true;

            if (parametros.Horario0800 && (agora == "08:00"))
                return true;

            if (parametros.Horario0810 && (agora == "08:10"))
                return true;

            if (parametros.Horario0820 && (agora == "08:20"))
                return true;

            if (parametros.Horario0830 && (agora == "08:30"))
                return true;

            if (parametros.Horario0840 && (agora == "08:40"))
                return true;

            if (parametros.Horario0850 && (agora == "08:50"))
                return true;

            if (parametros.Horario0900 && (agora == "09:00"))
                return true;

            if (parametros.Horario0910 && (agora == "09:10"))
                return true;

            if (parametros.Horario0920 && (agora == "09:20"))
                return true;

            if (parametros.Horario0930 && (agora == "09:30"))
                return true;

            if (parametros.Horario0940 && (agora == "09:40"))
                return true;

            if (parametros.Horario0950 && (agora == "09:50"))
                return true;

            if (parametros.Horario1000 && (agora == "10:00"))
                return true;

            if (parametros.Horario1010 && (agora == "10:10"))
                return true;

            if (parametros.Horario1020 && (agora == "10:20"))
                return true;

            if (parametros.Horario1030 && (agora == "10:30"))
                return true;

            if (parametros.Horario1040 && (agora == "10:40"))
                return true;

            if (parametros.Horario1050 && (agora == "10:50"))
                return true;

            if (parametros.Horario1100 && (agora == "11:00"))
                return true;

            if (parametros.Horario1110 && (agora == "11:10"))
                return true;

            if (parametros.Horario1120 && (agora == "11:20"))
                return true;

            if (parametros.Horario1130 && (agora == "11:30"))
                return true;

            if (parametros.Horario1140 && (agora == "11:40"))
                return true;

            if (parametros.Horario1150 && (agora == "11:50"))
                return true;

            if (parametros.Horario1200 && (agora == "12:00"))
                return true;

            if (parametros.Horario1210 && (agora == "12:10"))
                return true;

            if (parametros.Horario1220 && (agora == "12:20"))
                return true;

            if (parametros.Horario1230 && (agora == "12:30"))
                return true;

            if (parametros.Horario1240 && (agora == "12:40"))
                return true;

            if (parametros.Horario1250 && (agora == "12:50"))
                return true;

            if (parametros.Horario1300 && (agora == "13:00"))
                return true;

            if (parametros.Horario1310 && (agora == "13:10"))
                return true;

            if (parametros.Horario1320 && (agora == "13:20"))
                return true;

            if (parametros.Horario1330 && (agora == "13:30"))
                return true;

            if (parametros.Horario1340 && (agora == "13:40"))
                return true;

            if (parametros.Horario1350 && (agora == "13:50"))
                return true;

            if (parametros.Horario1400 && (agora == "14:00"))
                return true;

            if (parametros.Horario1410 && (agora == "14:10"))
                return true;

            if (parametros.Horario1420 && (agora == "14:20"))
                return true;

            if (parametros.Horario1430 && (agora == "14:30"))
                return true;

            if (parametros.Horario1440 && (agora == "14:40"))
                return true;

            if (parametros.Horario1450 && (agora == "14:50"))
                return true;

            if (parametros.Horario1500 && (agora == "15:00"))
                return true;

            if (parametros.Horario1510 && (agora == "15:10"))
                return true;

            if (parametros.Horario1520 && (agora == "15:20"))
                return true;

            if (parametros.Horario1530 && (agora == "15:30"))
                return true;

            if (parametros.Horario1540 && (agora == "15:40"))
                return true;

            if (parametros.Horario1550 && (agora == "15:50"))
                return true;

            if (parametros.Horario1600 && (agora == "16:00"))
                return true;

            if (parametros.Horario1610 && (agora == "16:10"))
                return true;

            if (parametros.Horario1620 && (agora == "16:20"))
                return true;

            if (parametros.Horario1630 && (agora == "16:30"))
                return true;

            if (parametros.Horario1640 && (agora == "16:40"))
                return true;

            if (parametros.Horario1650 && (agora == "16:50"))
                return true;

            if (parametros.Horario1700 && (agora == "17:00"))
                return true;

            if (parametros.Horario1710 && (agora == "17:10"))
                return true;

            if (parametros.Horario1720 && (agora == "17:20"))
                return true;

            if (parametros.Horario1730 && (agora == "17:30"))
                return true;

            if (parametros.Horario1740 && (agora == "17:40"))
                return true;

            if (parametros.Horario1750 && (agora == "17:50"))
                return true;

            if (parametros.Horario1800 && (agora == "18:00"))
                return true;

            if (parametros.Horario1810 && (agora == "18:10"))
                return true;

            if (parametros.Horario1820 && (agora == "18:20"))
                return true;

            if (parametros.Horario1830 && (agora == "18:30"))
                return true;

            if (parametros.Horario1840 && (agora == "18:40"))
                return true;

            if (parametros.Horario1850 && (agora == "18:50"))
                return true;

            if (parametros.Horario1900 && (agora == "19:00"))
                return true;

            if (parametros.Horario1910 && (agora == "19:10"))
                return true;

            if (parametros.Horario1920 && (agora == "19:20"))
                return true;

            if (parametros.Horario1930 && (agora == "19:30"))
                return true;

            if (parametros.Horario1940 && (agora == "19:40"))
                return true;

            if (parametros.Horario1950 && (agora == "19:50"))
                return true;

            if (parametros.Horario2000 && (agora == "20:00"))
                return true;

            if (parametros.Horario2010 && (agora == "20:10"))
                return true;

            if (parametros.Horario2020 && (agora == "20:20"))
                return true;

            if (parametros.Horario2030 && (agora == "20:30"))
                return true;

            if (parametros.Horario2040 && (agora == "20:40"))
                return true;

            if (parametros.Horario2050 && (agora == "20:50"))
                return true;

            if (parametros.Horario2100 && (agora == "21:00"))
                return true;

            if (parametros.Horario2110 && (agora == "21:10"))
                return true;

            if (parametros.Horario2120 && (agora == "21:20"))
                return true;

            if (parametros.Horario2130 && (agora == "21:30"))
                return true;

            if (parametros.Horario2140 && (agora == "21:40"))
                return true;

            if (parametros.Horario2150 && (agora == "21:50"))
                return true;

            if (parametros.Horario2200 && (agora == "22:00"))
                return true;

            if (parametros.Horario2210 && (agora == "22:10"))
                return true;

            if (parametros.Horario2220 && (agora == "22:20"))
                return true;

            if (parametros.Horario2230 && (agora == "22:30"))
                return true;

            if (parametros.Horario2240 && (agora == "22:40"))
                return true;

            if (parametros.Horario2250 && (agora == "22:50"))
                return true;

            if (parametros.Horario2300 && (agora == "23:00"))
                return true;

            if (parametros.Horario2310 && (agora == "23:10"))
                return true;

            if (parametros.Horario2320 && (agora == "23:20"))
                return true;

            if (parametros.Horario2330 && (agora == "23:30"))
                return true;

            if (parametros.Horario2340 && (agora == "23:40"))
                return true;

            if (parametros.Horario2350 && (agora == "23:50"))
                return true;

            // Reached when no flag is set for the current minute, or when the current minute is
            // not a ten-minute mark.
            return false;
        }
        #endregion
    }
}
