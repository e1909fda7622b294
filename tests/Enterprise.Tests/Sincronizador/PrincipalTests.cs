using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using AutoUpdaterDotNET;
using Newtonsoft.Json.Linq;
using Sincronizador;
using Xunit;

namespace Enterprise.Tests.Sincronizador
{
    /// <summary>
    /// Principal's rules that need no window. Under Mono a Form can't be built without a display
    /// (its constructor opens one), so Principal is taken without running its constructor: no
    /// controls, no database context. Load and Show are never called (Load kills every other
    /// process of the same name).
    /// </summary>
    public class PrincipalTests
    {
        static Principal SemJanela()
        {
            var principal = (Principal)FormatterServices.GetUninitializedObject(typeof(Principal));
            GC.SuppressFinalize(principal);
            return principal;
        }

        /// <summary>Runs a private method of a form (Principal's, FormImportar's) as the program's own events do.</summary>
        internal static object Chamar(object objeto, string metodo, params object[] argumentos)
        {
            try
            {
                return objeto.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(objeto, argumentos);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        [Fact]
        public void Reinicio_diario_so_na_hora_e_minuto_do_config()
        {
            // Program.Main puts RestartHour/RestartMinutes in these; the main timer's tick checks them.
            // A due restart logs first; without the console that log throws, which stops the test
            // before Application.Restart. At hour 0 or minute 0 the check is off, so only the first half runs.
            var principal = SemJanela();
            try
            {
                var agora = DateTime.Now;
                Program.ReStartHora = agora.Hour;
                Program.ReStartMinuto = agora.Minute % 59 + 1;
                Chamar(principal, "VerificaReStart");

                Program.ReStartMinuto = agora.Minute;
                if (agora.Hour > 0 && agora.Minute > 0 && DateTime.Now.Minute == agora.Minute)
                    Assert.Throws<NullReferenceException>(() => Chamar(principal, "VerificaReStart"));
            }
            finally
            {
                Program.ReStartHora = 0;
                Program.ReStartMinuto = 0;
            }
        }

        /// <summary>
        /// Without a display the timer's start fails (caught by StartThreadPrincipal), and its
        /// finalizer would throw the same error on Mono's finalizer thread and end the test host.
        /// </summary>
        static void IniciarTimer(Principal principal)
        {
            principal.StartThreadPrincipal();
            GC.SuppressFinalize(principal.timerPrincipal);
        }

        [Fact]
        public void Intervalo_do_timer_principal_segue_o_modo_de_horario()
        {
            var principal = SemJanela();

            principal.parametros = new global::Models.Pdv.Parametro { Horario = 0, HorarioMinutos = 30 };
            IniciarTimer(principal);
            Assert.Equal(60000, principal.timerPrincipal.Interval);

            principal.parametros = new global::Models.Pdv.Parametro { Horario = 1, HorarioMinutos = 15 };
            IniciarTimer(principal);
            Assert.Equal(15 * 60000, principal.timerPrincipal.Interval);

            principal.parametros = new global::Models.Pdv.Parametro { Horario = 1, HorarioMinutos = 7 };
            IniciarTimer(principal);
            Assert.Equal(10 * 60000, principal.timerPrincipal.Interval);
            Assert.Equal(10, principal.parametros.HorarioMinutos);
        }

        [Fact]
        public void Reinicio_para_o_timer_de_participantes_que_substitui()
        {
            // Each automatic restart runs StartThreadParticipantes again; the timer it replaces
            // must not keep exporting beside the new one.
            var principal = SemJanela();
            var anterior = principal.timerParticipantes = new Timer();
            anterior.Start();
            principal.StartThreadParticipantes();
            GC.SuppressFinalize(anterior);
            GC.SuppressFinalize(principal.timerParticipantes);
            principal.timerParticipantes.Stop();

            Assert.False(anterior.Enabled);
        }

        [Fact]
        public void CleanJson_desembrulha_mensagem_que_chega_como_texto_json()
        {
            var principal = SemJanela();
            var limpar = typeof(Principal).GetMethod("CleanJson", BindingFlags.Instance | BindingFlags.NonPublic)
                .MakeGenericMethod(typeof(List<Dictionary<string, int>>));

            var embrulhada = "\"[{\\\"ID\\\":5},\r\n\t{\\\"ID\\\":6}]\"";
            var lista = (List<Dictionary<string, int>>)limpar.Invoke(principal, new object[] { embrulhada });

            Assert.Equal(new[] { 5, 6 }, lista.Select(x => x["ID"]));
        }

        [Fact]
        public void CleanJson_troca_aspas_soltas_e_recusa_o_erro_que_nao_consegue_consertar()
        {
            var principal = SemJanela();
            var limpar = typeof(Principal).GetMethod("CleanJson", BindingFlags.Instance | BindingFlags.NonPublic)
                .MakeGenericMethod(typeof(List<Dictionary<string, string>>));

            var lista = (List<Dictionary<string, string>>)limpar.Invoke(principal, new object[] { "[{\"Nome\":\"Caneta \"Bic\" azul\"}]" });
            Assert.Equal("Caneta 'Bic' azul", lista[0]["Nome"]);

            // A structural error with no quote to swap reaches the caller instead of looping.
            var chamada = System.Threading.Tasks.Task.Run(() => limpar.Invoke(principal, new object[] { "[{\"ID\":\"5\"}}]" }));
            Assert.Throws<AggregateException>(() => chamada.Wait(5000));
        }

        [Fact]
        public void UpdateVersion_poe_a_versao_do_servidor_no_formato_do_atualizador()
        {
            Assert.Equal("2023.11.26.1", VersaoEntregue("26-11-2023-1"));
            Assert.Equal("2023.11.26", VersaoEntregue("26-11-2023"));
            Assert.Equal("2023.11.26.1", VersaoEntregue("2023.11.26.1"));
            // The download comes from the link the server sent, not from the description's url.
            VersaoEntregue("26-11-2023-2", "http://localhost/outra/Sincronizador.zip");
            Assert.Equal("http://localhost/outra/Sincronizador.zip", lida.DownloadURL);
            Assert.Equal("2023.11.26.2", lida.CurrentVersion);
        }

        [Fact]
        public void Texto_da_versao_mostra_a_versao_do_proprio_sincronizador()
        {
            var versao = typeof(Principal).Assembly.GetName().Version.ToString();
            Assert.Equal("Versão instalada: " + versao + Environment.NewLine + "Pasta: /opt/loja/",
                global::Sincronizador.Views.FormAtualizarAplicativo.TextoVersao(SemJanela().Versao, "/opt/loja/"));
        }

        static UpdateInfoEventArgs lida;

        /// <summary>The version in the description UpdateVersion hands to the updater; the update stops there (no download).</summary>
        static string VersaoEntregue(string versao, string link = "http://localhost/Sincronizador.zip")
        {
            string descricao = null;
            ParseUpdateInfoHandler ler = args =>
            {
                descricao = args.RemoteData;
                // Set by Program's own handler when an earlier call already subscribed it.
                lida = args.UpdateInfo;
                throw new OperationCanceledException();
            };
            var pastas = new[] { Application.StartupPath, Path.GetDirectoryName(Application.StartupPath) };
            var antes = pastas.SelectMany(Directory.GetFiles).ToList();
            AutoUpdater.ParseUpdateInfoEvent += ler;
            try
            {
                Assert.Throws<OperationCanceledException>(() => Program.UpdateVersion(link, versao));
            }
            finally
            {
                AutoUpdater.ParseUpdateInfoEvent -= ler;
                foreach (var novo in pastas.SelectMany(Directory.GetFiles).Except(antes).Where(f => f.EndsWith(".json")))
                    File.Delete(novo);
            }
            return (string)JObject.Parse(descricao)["version"];
        }
    }
}
