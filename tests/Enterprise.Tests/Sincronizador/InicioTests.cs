using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ApiCentral;
using Enterprise.Tests.Services;
using Enterprise.Tests.TillDatabase;
using Infra.Security;
using Models;
using Sincronizador;
using Sincronizador.Services;
using Sincronizador.Views;
using Xunit;

namespace Enterprise.Tests.Sincronizador
{
    /// <summary>
    /// The program's start against the central API's stand-in (stubs/ApiCentral, hosted here on a free
    /// port with its shipped data): Principal's load on a database holding the first-run Parametro.
    /// </summary>
    [Collection("TillDatabase")]
    public class InicioTests : IDisposable
    {
        const string Senha = "s3nha";
        readonly CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
        readonly ServidorApi api;
        readonly string url;

        public InicioTests(EntitiesDatabase database)
        {
            // The till runs under pt-BR (the README's start command): the services parse dates with it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            url = "http://127.0.0.1:" + ApiFalsa.PortaLivre();
            api = new ServidorApi(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dados"), Senha, url);
        }

        public void Dispose()
        {
            api.Dispose();
            Thread.CurrentThread.CurrentCulture = cultura;
        }

        [Fact]
        public void Primeiro_inicio_loga_na_api_e_a_importacao_manual_traz_empresa_caixa_painel_e_produto()
        {
            var empresa = api.Registros("SincronizaEmpresa")[0];
            var guidEmpresa = (Guid)empresa["GUID"];
            // The first-run form's row, filled from the stand-in's printout.
            using (var ctx = new EntitiesContext())
            {
                ctx.Parametro.RemoveRange(ctx.Parametro.ToList());
                ctx.SaveChanges();
                FormConfiguracao.Salvar(ctx, Cryptography.Codificar(guidEmpresa.ToString()), Cryptography.Codificar((string)empresa["Estabelecimento"][0]["GUID"]),
                    Cryptography.Codificar(url), (string)api.Registros("SincronizaUsuario")[0]["Email"], Senha);
            }

            using (var principal = new Principal(new EntityContext()))
            using (var usuario = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // A first run opens FormImportar as a dialog: the user imports, then closes it.
                usuario.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<FormImportar>().FirstOrDefault();
                    if (form == null) return;
                    usuario.Stop();
                    PrincipalTests.Chamar(form, "Importar");
                    form.Close();
                };
                usuario.Start();
                // Load retries a failed login every 30 s without end: a broken login ends it here instead.
                var teste = Thread.CurrentThread;
                using (new System.Threading.Timer(_ => teste.Interrupt(), null, 300000, Timeout.Infinite))
                    PrincipalTests.Chamar(principal, "Principal_Load", null, EventArgs.Empty);

                Assert.Contains("Empresa: Mercado Exemplo / Estabelecimento: Loja Centro", principal.Text);
                var console = (ListBox)typeof(Principal).GetField("lstConsole", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(principal);
                Assert.Contains(console.Items.Cast<string>(), l => l.EndsWith("Logado na API LanroVia com sucesso"));
                Assert.Contains(console.Items.Cast<string>(), l => l.EndsWith("Importação manual concluída"));
            }

            using (var ctx = new EntitiesContext())
            {
                var local = ctx.Empresa.Single(x => x.GUID == guidEmpresa);
                Assert.Equal("Caixa 01", ctx.FrenteCaixa.Single(x => x.EmpresaID == local.ID).Nome);
                var painel = ctx.PainelControle.Single(x => x.EmpresaID == local.ID).PainelControleMovimentacao;
                Assert.True(painel.CaixaSincronizacaoAutomatica);
                Assert.Equal("amqp://guest:guest@127.0.0.1:5672/", painel.CaixaSincronizacaoRabbit);
                var produto = ctx.Item.Single(x => x.EmpresaID == local.ID);
                Assert.Equal("Arroz 5 kg", produto.Nome);
                Assert.Equal(24.90m, produto.ItemPreco.Single().Preco);
            }
        }

        [Fact]
        public void Estabelecimento_guardado_que_o_caixa_nao_tem_ainda_assim_loga_na_api()
        {
            using (var ctx = new EntitiesContext())
            {
                ctx.Parametro.RemoveRange(ctx.Parametro.ToList());
                ctx.SaveChanges();
                FormConfiguracao.Salvar(ctx, Cryptography.Codificar(((Guid)api.Registros("SincronizaEmpresa")[0]["GUID"]).ToString()), Cryptography.Codificar(Guid.NewGuid().ToString()),
                    Cryptography.Codificar(url), (string)api.Registros("SincronizaUsuario")[0]["Email"], Senha);
            }

            using (var principal = new Principal(new EntityContext()))
            using (var usuario = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // A first run opens FormImportar: the user closes it without importing.
                usuario.Tick += (s, e) => Application.OpenForms.OfType<FormImportar>().FirstOrDefault()?.Close();
                usuario.Start();
                var teste = Thread.CurrentThread;
                using (new System.Threading.Timer(_ => teste.Interrupt(), null, 300000, Timeout.Infinite))
                    PrincipalTests.Chamar(principal, "Principal_Load", null, EventArgs.Empty);

                var console = ((ListBox)typeof(Principal).GetField("lstConsole", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(principal)).Items.Cast<string>().ToList();
                Assert.DoesNotContain(console, l => l.Contains("Sua base de dados precisa ser atualizada"));
                Assert.Contains(console, l => l.EndsWith("Logado na API LanroVia com sucesso"));
            }
        }

        [Fact]
        public void Senha_errada_nao_loga_e_o_titulo_diz_nao_conectado()
        {
            using (var principal = new Principal(new EntityContext()))
            {
                principal.parametros = new global::Models.Pdv.Parametro { UsuarioEmail = (string)api.Registros("SincronizaUsuario")[0]["Email"], UsuarioSenha = Cryptography.Codificar("errada") };
                principal.caminhoServidor = url;

                Assert.False((bool)PrincipalTests.Chamar(principal, "login"));
                Assert.Equal("", principal.token);
                Assert.EndsWith("Usuário: Não conectado ===", principal.Text);
            }
        }
    }
}
