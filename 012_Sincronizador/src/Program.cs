/*
 * Starts the Windows Forms application. It reads log, restart-time and SQL Server service settings
 * from the app config, may start a stopped Windows service through net.exe, and then runs the
 * Principal form with a new EntityContext. UpdateVersion drives a forced AutoUpdater.NET update:
 * it stores the download link, reformats the version, writes an update-info JSON file beside the
 * executable and passes that file's path to AutoUpdater. The library's parse event goes to
 * AutoUpdaterOnParseUpdateInfoEvent, which rebuilds the update info from that JSON but takes the
 * download URL from linkDownload.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Configuration;
using Sincronizador.Services;
using AutoUpdaterDotNET;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using NLog;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;

namespace Sincronizador
{
    internal static class Program
    {
        public static Logger logger = LogManager.GetCurrentClassLogger();
        public static bool ShowLog = false;
        public static int ReStartHora = 0;
        public static int ReStartMinuto = 0;
        /// <summary>
        /// Set by UpdateVersion before AutoUpdater.Start and read by the parse handler as the real
        /// download URL.
        /// </summary>
        public static string linkDownload = "";
        public const int QUANTIDADE_EXPORTAR = 100;

        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MostrarLogs();

            // If a key is absent, its field keeps the default of 0.
            if (ConfigurationManager.AppSettings["RestartHour"] != null)
            {
                ReStartHora = Convert.ToInt32(ConfigurationManager.AppSettings["RestartHour"].ToString());
            }
            if (ConfigurationManager.AppSettings["RestartMinutes"] != null)
            {
                ReStartMinuto = Convert.ToInt32(ConfigurationManager.AppSettings["RestartMinutes"].ToString());
            }
            // The service is started only when ServicoSqlServer parses as true, a name is
            // configured and a service with that exact name is found stopped.
            if ((ConfigurationManager.AppSettings["ServicoSqlServer"] != null && Convert.ToBoolean(ConfigurationManager.AppSettings["ServicoSqlServer"].ToString())))
            {
                var nomeServico = ConfigurationManager.AppSettings["ServicoSqlServerNome"] != null ? ConfigurationManager.AppSettings["ServicoSqlServerNome"].ToString() : "";
                if (!string.IsNullOrEmpty(nomeServico))
                {
                    var servico = ServiceController.GetServices().FirstOrDefault(w => w.ServiceName == nomeServico);
                    if (servico != null && servico.Status == ServiceControllerStatus.Stopped)
                    {
                        Process proc = new Process();
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        startInfo.FileName = "net.exe";
                        // Quotes are stripped from the name so it stays a single quoted argument
                        // to net start.
                        startInfo.Arguments = "start \"" + nomeServico.Replace("\"", "") + "\"";
                        // The runas verb asks Windows to run net.exe elevated, since starting a
                        // service normally needs administrator rights.
                        startInfo.Verb = "runas";
                        proc.StartInfo = startInfo;
                        proc.Start();

                        // Gives the service two seconds before the main form and its EntityContext
                        // are created; the service status is not checked again.
                        Thread.Sleep(2000);
                    }

                }
            }

            Application.Run(new Principal(new EntityContext()));
        }

        public static void UpdateVersion(string link, string versao)
        {
            //Será usado para fazer o update com base no link raiz do servidor
            linkDownload = link;

            AutoUpdater.ParseUpdateInfoEvent += AutoUpdaterOnParseUpdateInfoEvent;
            AutoUpdater.Mandatory = true;
            AutoUpdater.UpdateMode = AutoUpdaterDotNET.Mode.ForcedDownload;

            // Turns a dash-separated day-month-year version into the dotted year-first form, e.g.
            // "26-11-2023-1" becomes "2023.11.26.1"; with fewer than three parts the string is
            // used unchanged.
            var versoes = versao.Split('-');

            if (versoes.Length > 2)
            {
                //Colocar a versão no formato que a biblioteca espera
                //2023.11.26.1
                versao = versoes[2] + "." + versoes[1] + "." + versoes[0];
                if (versoes.Length > 3) { versao = versao + "." + versoes[3]; }
            }
            StringBuilder json = new StringBuilder();

            // Single-quoted JSON is accepted by Newtonsoft, which parses this text in the event
            // handler.
            json.AppendLine("{");
            json.AppendLine("'version': '" + versao + "',");
            json.AppendLine("'url': 'https://www.updates.example/Versoes/Sincronizador/Sincronizador.zip',");
            json.AppendLine("'changelog': 'https://github.com/ravibpatel/AutoUpdater.NET/releases',");
            json.AppendLine("'mandatory': {");
            json.AppendLine("     'value': true,");
            json.AppendLine("     'minVersion': '2021.7.1.0',");
            json.AppendLine("     'mode': 1");
            json.AppendLine("   },");
            json.AppendLine("'checksum': {");
            json.AppendLine("     'value': 'E5F59E50FC91A9E52634FFCB11F32BD37FE0E2F1',");
            json.AppendLine("     'hashingAlgorithm': 'SHA1'");
            json.AppendLine("   }");
            json.AppendLine("}");

            // The timestamp in the name makes each call write a new file rather than overwrite an
            // earlier one.
            string datahora = DateTime.Now.ToString("dd-MM-yyyy-hh-mm-ss");
            string caminho = Application.StartupPath + "\\" + datahora + ".json";
            using (StreamWriter writer = new StreamWriter(caminho))
            {
                writer.WriteLine(json.ToString());
            }

            // AutoUpdater reads this local file as its remote data and raises ParseUpdateInfoEvent
            // with its contents.
            AutoUpdater.Start(caminho);
        }

        private static void AutoUpdaterOnParseUpdateInfoEvent(ParseUpdateInfoEventArgs args)
        {
            dynamic json = JsonConvert.DeserializeObject(args.RemoteData);
            // DownloadURL comes from linkDownload, so the 'url' entry in the JSON is not used.
            args.UpdateInfo = new UpdateInfoEventArgs
            {
                CurrentVersion = json.version,
                ChangelogURL = json.changelog,
                DownloadURL = linkDownload,
                Mandatory = new Mandatory
                {
                    Value = json.mandatory.value,
                    UpdateMode = json.mandatory.mode,
                    MinimumVersion = json.mandatory.minVersion
                }
            };
        }

        private static void MostrarLogs()
        {
            try
            {
                // A value that is not "true" or "false" makes Convert.ToBoolean throw, and the
                // catch leaves logging off.
                if (ConfigurationManager.AppSettings["ShowLog"] != null)
                {
                    ShowLog = Convert.ToBoolean(ConfigurationManager.AppSettings["ShowLog"].ToString());
                }
            }
            catch
            {
                ShowLog = false;
            }
        }




    }
}
