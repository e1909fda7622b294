/*
 * Runs a fixed list of import steps one after another on the UI thread, each with a fresh local
 * database context, and writes a timestamped line per step to the list box. Passos yields the
 * steps lazily as name and action pairs, and Importar consumes them. It counts failures without
 * stopping and stops early only when Principal still has no company or establishment after a step.
 * The first step also loads those two into Principal, and the later steps read them from there
 * when they run. A summary goes to the list and to Principal's log at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Models;
using Models.Aeb;
using Models.Configuracao;
using Models.Delivery;
using Models.dbo;
using Models.Estoque;
using Models.Evento;
using Models.Financeiro;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Pdv;
using Models.Ponto;
using Models.Seguranca;
using ServiceImport.Aeb;
using ServiceImport.Cadastro;
using ServiceImport.Configuracao;
using ServiceImport.Estoque;
using ServiceImport.Evento;
using ServiceImport.Financeiro;
using ServiceImport.Fiscal;
using ServiceImport.Movimentacao;
using ServiceImport.Seguranca;

namespace Sincronizador.Views
{
    /// <summary>
    /// Brings the company's registers from the central server into the local database: every
    /// import service is called with an empty list, which makes it fetch everything. Used on first
    /// run (Principal opens it with importarAoAbrir false) and from the Importar button.
    /// </summary>
    public partial class FormImportar : Form
    {
        /// <summary>When true the import starts as soon as the window is shown.</summary>
        public bool importarAoAbrir = true;
        /// <summary>
        /// Shared with the caller, so a company and establishment set here stay visible to
        /// Principal after the window closes.
        /// </summary>
        private readonly Principal principal;
        /// <summary>
        /// The server address and token are passed unchanged to every import service constructor in
        /// Passos.
        /// </summary>
        private readonly string caminhoServidor;
        private readonly string token;

        public FormImportar(ref Principal principal, string caminhoServidor, string token)
        {
            InitializeComponent();
            this.principal = principal;
            this.caminhoServidor = caminhoServidor;
            this.token = token;
        }

        /// <summary>
        /// Shown fires after the window is first painted, so the list is visible before the
        /// blocking import starts.
        /// </summary>
        private void FormImportar_Shown(object sender, EventArgs e)
        {
            if (importarAoAbrir)
                Importar();
        }

        private void btnImportar_Click(object sender, EventArgs e)
        {
            Importar();
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Steps run on the UI thread, so the window only updates at the DoEvents call and at each
        /// Log call between steps.
        /// </summary>
        private void Importar()
        {
            btnImportar.Enabled = false;
            // Both buttons stay disabled for the whole run, so a click handled during DoEvents
            // cannot start a second import or close the form midway.
            btnFechar.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            var erros = 0;
            try
            {
                // Passos is an iterator, so each step is produced just before it runs, and leaving
                // the loop with break stops the remaining steps from being created.
                foreach (var (nome, importar) in Passos())
                {
                    try
                    {
                        // Each step gets its own context, disposed right after it, so changes one
                        // step leaves in its context are not seen by the next step through that
                        // context.
                        using (var ctx = principal.ServiceContext.GetContext())
                        {
                            importar(ctx);
                        }
                        Log($"Importado: {nome}");
                    }
                    catch (Exception ex)
                    {
                        // A failed step is counted and logged, and the loop goes on to the next
                        // step unless the check below stops it.
                        erros++;
                        Log($"Erro em {nome}: {Infra.Resource.InnerException.Exception(ex, false)}");
                    }

                    // Registers that follow need the company and establishment found by the first step.
                    if (principal.empresa == null || principal.estabelecimento == null)
                    {
                        // On a fresh database where the Empresa step throws, erros becomes 1 from
                        // the catch and 2 from here, so the summary reads "com 2 erro(s)". If
                        // Principal already had both values, a failing first step does not stop
                        // the run.
                        Log("Empresa ou estabelecimento não encontrado no servidor, importação interrompida");
                        erros++;
                        break;
                    }
                    // Processes pending window messages between steps so the new list lines are
                    // drawn.
                    Application.DoEvents();
                }
            }
            finally
            {
                // The finally block restores the cursor and buttons even if enumerating the steps
                // throws.
                Cursor.Current = Cursors.Default;
                btnImportar.Enabled = true;
                btnFechar.Enabled = true;
            }
            Log(erros == 0 ? "Importação concluída" : $"Importação concluída com {erros} erro(s)");
            // The second argument is true whenever any step failed or the run was stopped,
            // matching how errors are sent to criaLog elsewhere.
            principal.criaLog(erros == 0 ? "Importação manual concluída" : $"Importação manual com {erros} erro(s)", erros != 0);
        }

        private void Log(string mensagem)
        {
            // The timestamp uses day/month/year and a 24-hour clock, followed by four spaces and
            // the message.
            lstLog.Items.Add($"{DateTime.Now:dd/MM/yyyy HH:mm:ss}    {mensagem}");
            // Scrolls so the newest line is at the top of the visible area, which keeps the latest
            // step in view as lines pile up.
            lstLog.TopIndex = lstLog.Items.Count - 1;
        }

        /// <summary>
        /// After the companies arrive, Principal's company and establishment are read from the local
        /// database by the GUIDs of its parameters, for a first run that had none.
        /// </summary>
        private void CarregaEmpresa(EntitiesContext ctx)
        {
            // Guid.Parse throws on text that is not a GUID; the exception then surfaces as a
            // failure of the Empresa step, and the company check in Importar stops the run.
            var guidEmpresa = Guid.Parse(principal.empresaGUID);
            // Unlike the company GUID, which Principal holds as text, the establishment GUID is
            // taken from the stored hash after Cryptography.Decodificar.
            var guidEstabelecimento = Guid.Parse(Infra.Security.Cryptography.Decodificar(principal.parametros.EstabelecimentoHash));
            // The ?? operator keeps a value Principal already has; only a null company or
            // establishment is filled from the database, and it stays null if no row has that
            // GUID.
            principal.empresa = principal.empresa ?? ctx.Empresa.FirstOrDefault(x => x.GUID == guidEmpresa);
            principal.estabelecimento = principal.estabelecimento ?? ctx.Estabelecimento.FirstOrDefault(x => x.GUID == guidEstabelecimento);
        }

        /// <summary>Principal's company, read when each step runs: on a fresh database the first step finds it.</summary>
        private Empresa empresa => principal.empresa;

        /// <summary>
        /// Each step is a display name paired with an action that receives the step's context. The
        /// yield order is the import order, and a step that reads what an earlier one wrote relies
        /// on it, as Usuários does with the establishment found by the first step.
        /// </summary>
        private IEnumerable<(string, Action<EntitiesContext>)> Passos()
        {
            // The company GUID is read once, when enumeration starts, and captured by every
            // lambda. By contrast, empresa and principal.estabelecimento are read only when each
            // action runs.
            var guid = principal.empresaGUID;
            // Turns a zero or negative configured quantity into 1, so the value passed to the
            // product and participant services is at least 1: ProdutoQuantidade 0 gives 1, 200
            // gives 200.
            int Lote(short quantidade) => quantidade > 0 ? quantidade : 1;

            // The companies are synced before CarregaEmpresa runs, so on a first run the company
            // and establishment rows exist locally when they are looked up.
            yield return ("Empresa", ctx => { new EmpresaServico(ctx, caminhoServidor, guid, token).Sincroniza(new List<Empresa>()); CarregaEmpresa(ctx); });
            yield return ("Painel de Controle", ctx => new PainelControleServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<PainelControle>()));
            yield return ("Grupos de permissão", ctx => new GrupoPermissaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<GrupoPermissao>()));
            // Besides the company, this step needs the establishment's ID. It is safe to read here
            // only because Importar stops after any step that leaves the establishment null.
            yield return ("Usuários", ctx => new UsuarioServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Usuario>(), principal.estabelecimento.ID));
            yield return ("Permissões", ctx => new PermissaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Autorizacao>()));
            yield return ("Cargos", ctx => new CargoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Cargo>()));
            yield return ("Departamentos", ctx => new DepartamentoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Departamento>()));
            yield return ("Equipe", ctx => new EquipeServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Equipe>()));
            yield return ("Horário", ctx => new HorarioServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Horario>()));
            yield return ("Impressoras", ctx => new ImpressoraServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Impressora>()));
            yield return ("Modelo de Email", ctx => new ModeloEmailServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<ModeloEmail>()));
            yield return ("Mensageria", ctx => new MensageriaServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Mensageria>()));
            yield return ("Dispositivos", ctx => new DispositivoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Dispositivo>()));
            yield return ("Frente de Caixa", ctx => new FrenteCaixaServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<FrenteCaixa>()));
            yield return ("Tributos", ctx => new TributoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Tributo>()));
            yield return ("Fórmulas de Tributo", ctx => new FormulaTributoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<FormulaTributo>()));
            yield return ("Grupos de Tributação", ctx => new GrupoTributacaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<GrupoTributacao>()));
            yield return ("Naturezas de Operação", ctx => new NaturezaOperacaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<NaturezaOperacao>()));
            yield return ("Operações", ctx => new OperacaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Operacao>()));
            yield return ("Regras de Tributação", ctx => new RegraTributacaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<RegraTributacao>()));
            yield return ("Informações Adicionais", ctx => new InformacaoAdicionalServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<InformacaoAdicional>()));
            yield return ("Equipamentos CF-e", ctx => new EquipamentoCFeServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<EquipamentoCFe>()));
            yield return ("Equipamentos POS", ctx => new EquipamentoPOSServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<EquipamentoPOS>()));
            yield return ("Plano de Contas", ctx => new PlanoContaServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<PlanoConta>()));
            yield return ("Centros de Resultado", ctx => new CentroResultadoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<CentroResultado>()));
            yield return ("Contas Financeiras", ctx => new ContaFinanceiraServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<ContaFinanceira>()));
            yield return ("Formas de Pagamento", ctx => new FormaPagamentoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<FormaPagamento>()));
            yield return ("Condições de Pagamento", ctx => new CondicaoPagamentoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<CondicaoPagamento>()));
            yield return ("Descontos e Encargos", ctx => new DescontoEncargoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<DescontoEncargo>()));
            // This step calls SincronizaSecundaria instead of Sincroniza. It follows the same
            // empty-list pattern as the other steps.
            yield return ("Comissões", ctx => new ComissaoServico(ctx, caminhoServidor, guid, token).SincronizaSecundaria(empresa, new List<Comissao>()));
            yield return ("Seções", ctx => new SecaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Secao>()));
            yield return ("Categorias", ctx => new CategoriaServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Categoria>()));
            yield return ("Sub-Categorias", ctx => new SubCategoriaServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<SubCategoria>()));
            yield return ("Medidas", ctx => new MedidaServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Medida>()));
            yield return ("Cores", ctx => new CorServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Cor>()));
            yield return ("Tamanhos", ctx => new TamanhoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Tamanho>()));
            yield return ("Grades", ctx => new GradeServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Grade>()));
            yield return ("Marcas", ctx => new MarcaServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Marca>()));
            yield return ("Fabricantes", ctx => new FabricanteServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Fabricante>()));
            yield return ("Taras", ctx => new TaraServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Tara>()));
            yield return ("Setores", ctx => new SetorServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Setor>()));
            // The product service also receives the quantity from the parameters, passed through
            // Lote.
            yield return ("Produtos", ctx => new ProdutoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Item>(), Lote(principal.parametros.ProdutoQuantidade)));
            yield return ("Preços", ctx => new PrecoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Preco>()));
            yield return ("Promoções", ctx => new PromocaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Promocao>()));
            yield return ("Regras de Promoção", ctx => new RegraPromocaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<RegraPromocao>()));
            yield return ("Regras de Desconto", ctx => new RegraDescontoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<RegraDesconto>()));
            yield return ("MarketPlaces", ctx => new MarketPlaceServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<MarketPlace>()));
            yield return ("Formas de Pagamento de MarketPlace", ctx => new MarketPlaceFormaPagamentoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<MarketPlaceFormaPagamento>()));
            yield return ("Bairros por Estabelecimento", ctx => new BairroEstabelecimentoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<BairroEstabelecimento>()));
            yield return ("Taxas de Entrega por Distância", ctx => new TaxaEntregaDistanciaServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<TaxaEntregaDistancia>()));
            yield return ("Menu", ctx => new MenuMovimentacaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<MenuMovimentacao>()));
            yield return ("Menu por Estabelecimento", ctx => new MenuEstabelecimentoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<MenuEstabelecimento>()));
            yield return ("Motivos de Movimento", ctx => new MovimentoMotivoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<MovimentoMotivo>()));
            yield return ("Motivos de Troca/Devolução", ctx => new TrocaDevolucaoMotivoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<TrocaDevolucaoMotivo>()));
            yield return ("Ambientes", ctx => new AmbienteServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Ambiente>()));
            yield return ("Tipos de Atendimento", ctx => new AtendimentoTipoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<AtendimentoTipo>()));
            yield return ("Atendimentos", ctx => new AtendimentoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<AtendimentoAeb>()));
            yield return ("Observações", ctx => new ObservacaoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Observacao>()));
            yield return ("Eventos", ctx => new EventoServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Evento>()));
            // The three participant steps each build their own ParticipanteServico on their own
            // context, importing situations, then groups, then the participants themselves.
            yield return ("Situações de Participantes", ctx => new ParticipanteServico(ctx, caminhoServidor, guid, token).SincronizaPessoaSituacao(empresa, new List<PessoaSituacao>()));
            yield return ("Grupos de Participantes", ctx => new ParticipanteServico(ctx, caminhoServidor, guid, token).SincronizaPessoaGrupo(empresa, new List<PessoaGrupo>()));
            // Like Produtos, participants get a configured quantity through Lote, so a
            // ParticipanteQuantidade of 0 is sent as 1.
            yield return ("Participantes", ctx => new ParticipanteServico(ctx, caminhoServidor, guid, token).Sincroniza(empresa, new List<Pessoa>(), Lote(principal.parametros.ParticipanteQuantidade)));
        }
    }
}
