/*
 * Stores and reads each company's control-panel settings: one PainelControle row per company, with
 * sections for general, contract, financial, fiscal, management, manufacturing, movement and
 * timekeeping options. It also provides helpers built on those settings: client folder creation,
 * broker connection data, email template lookup, outgoing email and a flattened projection for
 * JSON. Salvar is the central path, and it runs inside one database transaction. It validates the
 * incoming sections, fills display names for referenced records on both the stored and incoming
 * copies, and diffs them into an audit JSON. It then either creates a new row with defaults or
 * copies selected fields onto the stored one and saves. GetModeloEmail and EnviarEmail read the
 * stored panel through ObterPorEmpresa, so they depend on the template IDs and email settings that
 * Salvar writes.
 */
using Infra.Security;
using Models.Configuracao;
using Models.dbo;
using Models.Seguranca;
using Repository.Crm;
using Repository.dbo;
using Repository.Estoque;
using Repository.Financeiro;
using Repository.Fiscal;
using Repository.Movimentacao;
using Repository.Seguranca;
using ViewModels.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Data.Entity;
using System.Data.SqlClient;
using Models;
using System.IO;
using Enumerador;
using Infra.Resource;

namespace Repository.Configuracao
{
    /// <summary>
    /// Repository for PainelControle built on GenericRepository, from which it inherits the context
    /// field used throughout and the Novo method called when a company has no panel yet. Apart from
    /// Salvar, no method here writes to the database; the others read rows, create folders, build
    /// text or send email.
    /// </summary>
    public class PainelControleRepository : GenericRepository<PainelControle>
    {
        /// <summary>
        /// The context is handed to the base repository, and every helper repository created in
        /// Salvar and GetModeloEmail receives this same instance, so they all share one unit of
        /// work and, inside Salvar, one open transaction.
        /// </summary>
        public PainelControleRepository(EntitiesContext context) : base(context)
        {
        }        

        /// <summary>
        /// Returns the path of pasta inside the company's folder, creating it when absent. When
        /// caminhoEmpresa is true and guid is non-empty, the company folder is made first through
        /// CriaPastaDefaultEmpresa. The path is built from guid whatever caminhoEmpresa says, so a
        /// caller passing false still gets a company-relative path. Example: guid "abc" and pasta
        /// "Notas" give the fixed client root followed by abc\Notas.
        /// </summary>
        public string CriaPastaCasoNaoExistaCaminhoEmpresa(string pasta, bool caminhoEmpresa = false, string guid = "")
        {
            // Skipped when guid is null or empty or the caller did not ask for the company folder;
            // Directory.CreateDirectory below also creates any missing parent folders, so the full
            // path is still made in that case.
            if (caminhoEmpresa && !string.IsNullOrEmpty(guid))
            {
                CriaPastaDefaultEmpresa(guid);
            }

            // Plain concatenation rather than Path.Combine, so separators in pasta are kept
            // exactly as given, and a null pasta adds nothing after the separator that follows
            // guid.
            string caminho = @"C:\LanroVia\Clientes\" + guid + "\\" + pasta;

            // The existence check guards the create call; Directory.CreateDirectory would also
            // accept an existing folder, and it throws IOException when a file already occupies
            // the path.
            if (!Directory.Exists(caminho))
            {
                Directory.CreateDirectory(caminho);
            }

            // The same string comes back whether the folder was created now or already existed, so
            // callers cannot tell the two cases apart.
            return caminho;
        }
        /// <summary>
        /// Creates caminho, including any missing parent folders, when it does not exist, and
        /// returns the same string so a caller can create and use a path in one expression. No root
        /// is prefixed, so a relative caminho resolves against the process working directory.
        /// </summary>
        public string CriaPastaCasoNaoExista(string caminho)
        {
            if (!Directory.Exists(caminho))
            {
                Directory.CreateDirectory(caminho);
            }

            return caminho;
        }
        /// <summary>
        /// Makes sure the company's folder directly under the fixed client root exists; the path is
        /// the root plus guid with no trailing separator, and separators inside guid would produce
        /// nested folders.
        /// </summary>
        public void CriaPastaDefaultEmpresa(string guid)
        {
            if (!Directory.Exists(@"C:\LanroVia\Clientes\" + guid))
            {
                Directory.CreateDirectory(@"C:\LanroVia\Clientes\" + guid);
            }
        }

        /// <summary>
        /// Returns the first PainelControle whose EmpresaID matches, or null when the company has
        /// none. No ordering is applied, so if several rows shared a company ID this query does not
        /// define which one wins. Sections are not eager-loaded here, although GetModeloEmail and
        /// EnviarEmail read them from the returned object.
        /// </summary>
        public PainelControle ObterPorEmpresa(int empresaId)
        {
            return context.PainelControle.FirstOrDefault(x => x.EmpresaID == empresaId);
        }
        /// <summary>
        /// Same lookup as ObterPorEmpresa, but PainelControleGeral is loaded in the same query, for
        /// callers that need the email, FTP and service-address settings that section holds.
        /// </summary>
        public PainelControle ObterPorEmpresaGeral(int empresaId)
        {
            return context.PainelControle.Include(i => i.PainelControleGeral).FirstOrDefault(x => x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Loads the panel with seven sections eager-loaded in one query: contract, financial,
        /// fiscal, general, management, manufacturing and movement. PainelControlePonto is not in
        /// the Include list, and Salvar creates it when it is null before writing to it. Salvar
        /// uses the result as the before-state for both the audit diff and the update.
        /// </summary>
        public PainelControle ObterPorEmpresaIncludes(int empresaId)
        {
            // Each Include adds a join to the same query, so the whole panel arrives in one round
            // trip; a section with no row comes back as null rather than failing the query.
            return context.PainelControle
            .Include(i => i.PainelControleContrato)
            .Include(i => i.PainelControleFinanceiro)
            .Include(i => i.PainelControleFiscal)
            .Include(i => i.PainelControleGeral)
            .Include(i => i.PainelControleGerencia)
            .Include(i => i.PainelControleManufatura)
            .Include(i => i.PainelControleMovimentacao)
            .FirstOrDefault(x => x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Validates and saves the control panel of the user's company inside one transaction.
        /// Order matters: incoming sections are checked first, then display names are filled on
        /// both copies, then the audit diff is taken while the stored object still holds its old
        /// values, and only afterwards are new values copied over and saved. A missing panel is
        /// created through Novo with defaults; an existing one is updated field by field. Any
        /// exception abandons the transaction and is rethrown as a plain Exception.
        /// </summary>
        public void Salvar(PainelControle painelControle, Usuario usuario)
        {
            // Cria uma trasação com o banco de dados                           
            using (var transaction = context.Database.BeginTransaction())
            {
                // Any throw inside this block, from a validation message to a failed lookup, skips
                // Commit, so nothing written through the context since BeginTransaction is kept
                // once the transaction is disposed.
                try
                {

                    // The stored panel is found by the user's EmpresaID, not by any ID carried on
                    // painelControle, and the update path writes only onto this found object.
                    PainelControle painelControleEncontrado = ObterPorEmpresaIncludes(usuario.EmpresaID);

                    // Validation runs before any write, and each group is checked only when its
                    // section was sent; a null PainelControleGeral skips the email and FTP checks
                    // entirely. Within a group the else-if chain reports just the first missing
                    // field, so a form missing both SMTP host and port gets only the SMTP message.
                    if(painelControle.PainelControleGeral != null){
                        // Email sending is validated only when EmailConfigurar is on: SMTP host,
                        // then port, then address must be non-empty. The password is not required,
                        // because the update path keeps the stored encrypted password when none is
                        // sent.
                        if (painelControle.PainelControleGeral.EmailConfigurar)
                        {
                            if (string.IsNullOrEmpty(painelControle.PainelControleGeral.EmailConfigurarSMTP))
                            {
                                throw new Exception("Configure o SMTP do Email");
                            }
                            else if (string.IsNullOrEmpty(painelControle.PainelControleGeral.EmailConfigurarPorta))
                            {
                                throw new Exception("Configure a Porta do Email");
                            }
                            else if (string.IsNullOrEmpty(painelControle.PainelControleGeral.EmailConfigurarEmail))
                            {
                                throw new Exception("Configure o Email");
                            }
                        }

                        // FTP follows the same pattern: with FTPConfigurar on, URL, port, user and
                        // password must all be non-empty, checked in that order. The password is
                        // required here, and the update path below always re-encrypts
                        // FTPConfigurarSenha from the incoming value instead of keeping the stored
                        // one.
                        if (painelControle.PainelControleGeral.FTPConfigurar)
                        {
                            if (string.IsNullOrEmpty(painelControle.PainelControleGeral.FTPConfigurarUrl))
                            {
                                throw new Exception("Configure a url do FPT");
                            }
                            else if (string.IsNullOrEmpty(painelControle.PainelControleGeral.FTPConfigurarPorta))
                            {
                                throw new Exception("Configure a Porta do FPT");

                            }
                            else if (string.IsNullOrEmpty(painelControle.PainelControleGeral.FTPConfigurarUsuario))
                            {
                                throw new Exception("Configure o Usuário do FTP");
                            }
                            else if (string.IsNullOrEmpty(painelControle.PainelControleGeral.FTPConfigurarSenha))
                            {
                                throw new Exception("Configure a senha do FTP");
                            }
                        }
                    }


                    // Movement checks. Each rule is independent and the first failing one throws.
                    // The section is optional for validation, but the name lookups further down
                    // read it without a null check when a stored panel exists.
                    if (painelControle.PainelControleMovimentacao != null)
                    {

                        // Automatic cash-register sync needs a server value in
                        // CaixaSincronizacaoRabbit; the flag alone is rejected.
                        if (painelControle.PainelControleMovimentacao.CaixaSincronizacaoAutomatica && string.IsNullOrEmpty(painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbit))
                        {
                            throw new Exception("Configure o servidor de sincronização do PDV/Caixa");
                        }

                        // The freight product is required only while
                        // EncomendaMarketPlaceProdutoFrete is on; with the switch off, the ID is
                        // not checked.
                        if (painelControle.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFrete)
                        {
                            // Null and 0 both count as no product chosen, the same null-or-zero
                            // test used for optional references throughout this method.
                            if (!painelControle.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteID.HasValue || painelControle.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteID.Value == 0)
                            {
                                throw new Exception("Produto do MarketPlace Frete não informado!");
                            }
                        }

                        // TabelaPrecoCasaDecimalQde must lie between 2 and 4 inclusive. Example: 1
                        // fails here, 5 fails at the next check, and 2, 3 or 4 pass. GetJson
                        // reports 2 when the section is missing, which matches this lower bound.
                        if (painelControle.PainelControleMovimentacao.TabelaPrecoCasaDecimalQde < 2)
                        {
                            throw new Exception("Casas decimais na tabela de preço não pode ser menor que duas casas decimais.");
                        }

                        if (painelControle.PainelControleMovimentacao.TabelaPrecoCasaDecimalQde > 4)
                        {
                            throw new Exception("Casas decimais na tabela de preço não pode ser maior que quatro casas decimais.");
                        }

                        // Scheduled price updates need both a target price table and a file name.
                        // AtualizarPrecoPrecoID is only tested for having a value, so 0 passes
                        // this check, unlike the product references above.
                        if (painelControle.PainelControleMovimentacao.AtualizarPreco)
                        {
                            if (!painelControle.PainelControleMovimentacao.AtualizarPrecoPrecoID.HasValue)
                            {
                                throw new Exception("Tabela de preço obrigatório na atualização de preço via FTP");
                            }
                            if (string.IsNullOrEmpty(painelControle.PainelControleMovimentacao.AtualizarPrecoNomeArquivo))
                            {
                                throw new Exception("Nome Arquivo obrigatório na atualização de preço via FTP");
                            }
                        }

                        // A table service charge needs the product that represents it; null and 0
                        // both fail.
                        if (painelControle.PainelControleMovimentacao.ComandaMesaTaxaServico)
                        {
                            if (!painelControle.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID.HasValue || painelControle.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID.Value == 0)
                            {
                                throw new Exception("Produto da taxa de serviço não informado!");
                            }
                        }
                    }

                    // Financial notification checks. A days-in-advance value is rejected only when
                    // present and equal to 0; null passes. The alert and email channels are
                    // nullable switches, and each one, when true, needs its recipient list (users
                    // or emails) to be non-empty.
                    if (painelControle.PainelControleFinanceiro != null)
                    {

                        //modelo email contas a pagar / contas a receber
                        if (painelControle.PainelControleFinanceiro.NotificarContasPagarVencer)
                        {
                            // Example: NotificarContasPagarVencer on with DiasAntecedencia 0
                            // throws; the same with DiasAntecedencia null is accepted and later
                            // saved as null by the copy on the update path.
                            if (painelControle.PainelControleFinanceiro.NotificarContasPagarVencerDiasAntecedencia.HasValue)
                            {
                                if (painelControle.PainelControleFinanceiro.NotificarContasPagarVencerDiasAntecedencia.Value == 0)
                                {
                                    throw new Exception("Digite os dias de antecedência da notificação das contas a pagar a vencer");
                                }
                            }

                            // HasValue guards the read of .Value; a null switch counts as off, so
                            // no recipient list is demanded for it.
                            if (painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorAlerta.HasValue)
                            {
                                if (painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorAlerta.Value && string.IsNullOrEmpty(painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorAlertaUsuarios))
                                {
                                    throw new Exception("Digite os usuários do alerta da notificação das contas a pagar a vencer");
                                }
                            }

                            if (painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorEmail.HasValue)
                            {
                                if (painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorEmail.Value && string.IsNullOrEmpty(painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorEmailEmails))
                                {
                                    throw new Exception("Digite os emails do alerta da notificação das contas a pagar a vencer");
                                }
                            }
                        }

                        // Receivables use the same three rules as payables: non-zero days when
                        // given, users when alerting, emails when emailing.
                        if (painelControle.PainelControleFinanceiro.NotificarContasReceberVencer)
                        {
                            if (painelControle.PainelControleFinanceiro.NotificarContasReceberVencerDiasAntecedencia.HasValue)
                            {
                                if (painelControle.PainelControleFinanceiro.NotificarContasReceberVencerDiasAntecedencia.Value == 0)
                                {
                                    throw new Exception("Digite os dias de antecedência da notificação das contas a receber a vencer");
                                }
                            }

                            if (painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorAlerta.HasValue)
                            {
                                if (painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorAlerta.Value && string.IsNullOrEmpty(painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorAlertaUsuarios))
                                {
                                    throw new Exception("Digite os usuários do alerta da notificação das contas a receber a vencer");
                                }
                            }

                            if (painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorEmail.HasValue)
                            {
                                if (painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorEmail.Value && string.IsNullOrEmpty(painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorEmailEmails))
                                {
                                    throw new Exception("Digite os emails do alerta da notificação das contas a receber a vencer");
                                }
                            }
                        }
                    }


                    // Every helper repository is built on this repository's context, so its reads
                    // go through the same connection inside the open transaction. The results of
                    // ObterPorId below are read without a null check.
                    AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                    ItemRepository itemRepository = new ItemRepository(context);
                    PessoaRepository pessoaRepository = new PessoaRepository(context);
                    PrecoRepository precoRepository = new PrecoRepository(context);
                    ModeloEmailRepository modeloEmailRepository = new ModeloEmailRepository(context);
                    PlanoContaRepository planoContaRepository = new PlanoContaRepository(context);
                    CentroResultadoRepository centroResultadoRepository = new CentroResultadoRepository(context);
                    NaturezaOperacaoRepository naturezaOperacaoRepository = new NaturezaOperacaoRepository(context);
                    FormaPagamentoRepository formaPagamentoRepository = new FormaPagamentoRepository(context);
                    SetorRepository setorRepository = new SetorRepository(context);
                    FluxoTrabalhoRepository fluxoTrabalhoRepository = new FluxoTrabalhoRepository(context);
                    ProcessoRepository processoRepository = new ProcessoRepository(context);
                    ComissaoRepository comissaoRepository = new ComissaoRepository(context);

                    // Collects one diff fragment per compared section. It stays empty on the
                    // new-record path, since no comparison is made there, and an empty builder
                    // means no audit entry later.
                    StringBuilder json = new StringBuilder();

                    // Display names are resolved only when a stored panel exists. Their role here
                    // is the audit diff: the *Nome and *Codigo properties are filled on both the
                    // stored and the incoming copy, so the comparison below looks at the same name
                    // fields on both sides.
                    if(painelControleEncontrado != null)
                    {
                        //caso seja null
                        if (painelControleEncontrado.PainelControleContrato == null)
                        {
                            painelControleEncontrado.PainelControleContrato = new PainelControleContrato();
                        }
                        if (painelControleEncontrado.PainelControleMovimentacao == null)
                        {
                            painelControleEncontrado.PainelControleMovimentacao = new PainelControleMovimentacao();
                        }
                        if (painelControleEncontrado.PainelControleFinanceiro == null)
                        {
                            painelControleEncontrado.PainelControleFinanceiro = new PainelControleFinanceiro();
                        }
                        if (painelControleEncontrado.PainelControleFiscal == null)
                        {
                            painelControleEncontrado.PainelControleFiscal = new PainelControleFiscal();
                        }
                        if (painelControleEncontrado.PainelControleManufatura == null)
                        {
                            painelControleEncontrado.PainelControleManufatura = new PainelControleManufatura();
                        }

                        // Each reference follows one pattern, first for the stored copy and then
                        // for the incoming one. When the ID is non-null and non-zero, the record
                        // is loaded and its Nome, CodigoNome or Descricao goes into the matching
                        // *Nome property. A null or zero ID leaves the name untouched.
                        if(painelControleEncontrado.PainelControleContrato.PropostaModeloEmailID != null && painelControleEncontrado.PainelControleContrato.PropostaModeloEmailID != 0)
                        {
                            var propostaModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleContrato.PropostaModeloEmailID);
                            painelControleEncontrado.PainelControleContrato.PropostaModeloEmailNome = propostaModeloEmail.Nome;
                        }

                        // Contract templates: the proposal and contract template IDs are resolved
                        // separately, so either can be set without the other.
                        if (painelControleEncontrado.PainelControleContrato.ContratoModeloEmailID != null && painelControleEncontrado.PainelControleContrato.ContratoModeloEmailID != 0)
                        {
                            var contratoModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleContrato.ContratoModeloEmailID);
                            painelControleEncontrado.PainelControleContrato.ContratoModeloEmailNome = contratoModeloEmail.Nome;
                        }

                        // From here on, the incoming sections are read without a null check. On
                        // this path, painelControle must therefore carry PainelControleContrato,
                        // PainelControleMovimentacao, PainelControleFinanceiro,
                        // PainelControleFiscal and PainelControleManufatura.
                        if (painelControle.PainelControleContrato.PropostaModeloEmailID != null && painelControle.PainelControleContrato.PropostaModeloEmailID != 0)
                        {
                            var propostaModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleContrato.PropostaModeloEmailID);
                            painelControle.PainelControleContrato.PropostaModeloEmailNome = propostaModeloEmail.Nome;
                        }

                        if (painelControle.PainelControleContrato.ContratoModeloEmailID != null && painelControle.PainelControleContrato.ContratoModeloEmailID != 0)
                        {
                            var contratoModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleContrato.ContratoModeloEmailID);
                            painelControle.PainelControleContrato.ContratoModeloEmailNome = contratoModeloEmail.Nome;
                        }

                        // Purchase order and purchase quotation templates are kept on the movement
                        // section, which is also where GetModeloEmail looks for them.
                        if (painelControleEncontrado.PainelControleMovimentacao.PedidoCompraModeloEmailID != null && painelControleEncontrado.PainelControleMovimentacao.PedidoCompraModeloEmailID != 0)
                        {
                            var pedidoCompraModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.PedidoCompraModeloEmailID);
                            painelControleEncontrado.PainelControleMovimentacao.PedidoCompraModeloEmailNome = pedidoCompraModeloEmail.Nome;
                        }

                        if (painelControleEncontrado.PainelControleMovimentacao.CotacaoCompraModeloEmailID != null && painelControleEncontrado.PainelControleMovimentacao.CotacaoCompraModeloEmailID != 0)
                        {
                            var cotacaoCompraModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.CotacaoCompraModeloEmailID);
                            painelControleEncontrado.PainelControleMovimentacao.CotacaoCompraModeloEmailNome = cotacaoCompraModeloEmail.Nome;
                        }

                        // These incoming-side lookups use the caller's IDs, so a newly chosen
                        // template already carries its name when the diff is taken.
                        if (painelControle.PainelControleMovimentacao.PedidoCompraModeloEmailID != null && painelControle.PainelControleMovimentacao.PedidoCompraModeloEmailID != 0)
                        {
                            var pedidoCompraModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.PedidoCompraModeloEmailID);
                            painelControle.PainelControleMovimentacao.PedidoCompraModeloEmailNome = pedidoCompraModeloEmail.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.CotacaoCompraModeloEmailID != null && painelControle.PainelControleMovimentacao.CotacaoCompraModeloEmailID != 0)
                        {
                            var cotacaoCompraModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.CotacaoCompraModeloEmailID);
                            painelControle.PainelControleMovimentacao.CotacaoCompraModeloEmailNome = cotacaoCompraModeloEmail.Nome;
                        }

                        //modelo email contas a pagar
                        if (painelControleEncontrado.PainelControleFinanceiro.ContaPagarModeloEmailID != null && painelControleEncontrado.PainelControleFinanceiro.ContaPagarModeloEmailID != 0)
                        {
                            // All template references go through the same ModeloEmail repository;
                            // the template's kind is not compared with the slot it fills, so any
                            // template ID stored here is looked up the same way.
                            var contaPagarModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleFinanceiro.ContaPagarModeloEmailID);
                            painelControleEncontrado.PainelControleFinanceiro.ContaPagarModeloEmailNome = contaPagarModeloEmail.Nome;
                        }

                        //modelo email conta a receber 
                        if (painelControleEncontrado.PainelControleFinanceiro.ContaReceberModeloEmailID != null && painelControleEncontrado.PainelControleFinanceiro.ContaReceberModeloEmailID != 0)
                        {
                            var contaReceberModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleFinanceiro.ContaReceberModeloEmailID);
                            painelControleEncontrado.PainelControleFinanceiro.ContaReceberModeloEmailNome = contaReceberModeloEmail.Nome;
                        }

                        //modelo email contas a pagar
                        if (painelControle.PainelControleFinanceiro.ContaPagarModeloEmailID != null && painelControle.PainelControleFinanceiro.ContaPagarModeloEmailID != 0)
                        {
                            // Incoming financial templates are named the same way as the stored
                            // ones, keeping both sides of the financial diff symmetric.
                            var contaPagarModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleFinanceiro.ContaPagarModeloEmailID);
                            painelControle.PainelControleFinanceiro.ContaPagarModeloEmailNome = contaPagarModeloEmail.Nome;
                        }

                        //modelo email conta a receber 
                        if (painelControle.PainelControleFinanceiro.ContaReceberModeloEmailID != null && painelControle.PainelControleFinanceiro.ContaReceberModeloEmailID != 0)
                        {
                            var contaReceberModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleFinanceiro.ContaReceberModeloEmailID);
                            painelControle.PainelControleFinanceiro.ContaReceberModeloEmailNome = contaReceberModeloEmail.Nome;
                        }

                        // The fiscal section has a single template reference, the one
                        // GetModeloEmail returns for the DFe type.
                        if (painelControleEncontrado.PainelControleFiscal.DFeModeloEmailID != null && painelControleEncontrado.PainelControleFiscal.DFeModeloEmailID != 0)
                        {
                            var dfeModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleFiscal.DFeModeloEmailID);
                            painelControleEncontrado.PainelControleFiscal.DFeModeloEmailNome = dfeModeloEmail.Nome;
                        }

                        if (painelControle.PainelControleFiscal.DFeModeloEmailID != null && painelControle.PainelControleFiscal.DFeModeloEmailID != 0)
                        {
                            var dfeModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleFiscal.DFeModeloEmailID);
                            painelControle.PainelControleFiscal.DFeModeloEmailNome = dfeModeloEmail.Nome;
                        }

                        //plano de contas perda recurso perda matéria prima ganho matéria prima
                        if (painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaRecursoID != null && painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaRecursoID != 0)
                        {
                            // Manufacturing references use CodigoNome from the chart-of-accounts
                            // record rather than Nome, as do the purchase and sale account and
                            // result-centre references further down.
                            var planoContaPerdaRecurso = planoContaRepository.ObterPorId(painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaRecursoID);
                            painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaRecursoNome = planoContaPerdaRecurso.CodigoNome;
                        }

                        if (painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID != null && painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID != 0)
                        {
                            var planoContaPerdaMateriaPrima = planoContaRepository.ObterPorId(painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID);
                            painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaMateriaPrimaNome = planoContaPerdaMateriaPrima.CodigoNome;
                        }

                        if (painelControleEncontrado.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID != null && painelControleEncontrado.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID != 0)
                        {
                            var planoContaGanhoMateriaPrima = planoContaRepository.ObterPorId(painelControleEncontrado.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID);
                            painelControleEncontrado.PainelControleManufatura.PlanoContaGanhoMateriaPrimaNome = planoContaGanhoMateriaPrima.CodigoNome;
                        }

                        //plano de contas perda recurso perda matéria prima ganho matéria prima
                        if (painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID != null && painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID != 0)
                        {
                            // Same three account references on the incoming side; each is looked
                            // up only when the caller sent a non-zero ID.
                            var planoContaPerdaRecurso = planoContaRepository.ObterPorId(painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID);
                            painelControle.PainelControleManufatura.PlanoContaPerdaRecursoNome = planoContaPerdaRecurso.CodigoNome;
                        }

                        if (painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID != null && painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID != 0)
                        {
                            var planoContaPerdaMateriaPrima = planoContaRepository.ObterPorId(painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID);
                            painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaNome = planoContaPerdaMateriaPrima.CodigoNome;
                        }

                        if (painelControle.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID != null && painelControle.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID != 0)
                        {
                            var planoContaGanhoMateriaPrima = planoContaRepository.ObterPorId(painelControle.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID);
                            painelControle.PainelControleManufatura.PlanoContaGanhoMateriaPrimaNome = planoContaGanhoMateriaPrima.CodigoNome;
                        }

                        //plano de contas e centro resultado compra
                        if (painelControleEncontrado.PainelControleMovimentacao.CompraPlanoContaID != null && painelControleEncontrado.PainelControleMovimentacao.CompraPlanoContaID != 0)
                        {
                            // Purchase and sale defaults each pair a chart-of-accounts entry with
                            // a result centre; the two IDs are resolved independently, so either
                            // may be set without the other.
                            var compraPlanoConta = planoContaRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.CompraPlanoContaID);
                            painelControleEncontrado.PainelControleMovimentacao.CompraPlanoContaNome = compraPlanoConta.CodigoNome;
                        }

                        if (painelControleEncontrado.PainelControleMovimentacao.CompraCentroResultadoID != null && painelControleEncontrado.PainelControleMovimentacao.CompraCentroResultadoID != 0)
                        {
                            // Result centres come from CentroResultadoRepository, while the
                            // account beside them comes from PlanoContaRepository, even though
                            // both store CodigoNome.
                            var compraCentroResultado = centroResultadoRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.CompraCentroResultadoID);
                            painelControleEncontrado.PainelControleMovimentacao.CompraCentroResultadoNome = compraCentroResultado.CodigoNome;
                        }

                        if (painelControle.PainelControleMovimentacao.CompraPlanoContaID != null && painelControle.PainelControleMovimentacao.CompraPlanoContaID != 0)
                        {
                            var compraPlanoConta = planoContaRepository.ObterPorId(painelControle.PainelControleMovimentacao.CompraPlanoContaID);
                            painelControle.PainelControleMovimentacao.CompraPlanoContaNome = compraPlanoConta.CodigoNome;
                        }

                        if (painelControle.PainelControleMovimentacao.CompraCentroResultadoID != null && painelControle.PainelControleMovimentacao.CompraCentroResultadoID != 0)
                        {
                            var compraCentroResultado = centroResultadoRepository.ObterPorId(painelControle.PainelControleMovimentacao.CompraCentroResultadoID);
                            painelControle.PainelControleMovimentacao.CompraCentroResultadoNome = compraCentroResultado.CodigoNome;
                        }


                        //plano de contas e centro resultado venda 
                        if (painelControleEncontrado.PainelControleMovimentacao.VendaPlanoContaID != null && painelControleEncontrado.PainelControleMovimentacao.VendaPlanoContaID != 0)
                        {
                            // Sale account and result centre mirror the purchase pair above, first
                            // for the stored copy and then for the incoming one.
                            var vendaPlanoConta = planoContaRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.VendaPlanoContaID);
                            painelControleEncontrado.PainelControleMovimentacao.VendaPlanoContaNome = vendaPlanoConta.CodigoNome;
                        }

                        if (painelControleEncontrado.PainelControleMovimentacao.VendaCentroResultadoID != null && painelControleEncontrado.PainelControleMovimentacao.VendaCentroResultadoID != 0)
                        {
                            var vendaCentroResultado = centroResultadoRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.VendaCentroResultadoID);
                            painelControleEncontrado.PainelControleMovimentacao.VendaCentroResultadoNome = vendaCentroResultado.CodigoNome;
                        }

                        if (painelControle.PainelControleMovimentacao.VendaPlanoContaID != null && painelControle.PainelControleMovimentacao.VendaPlanoContaID != 0)
                        {
                            var vendaPlanoConta = planoContaRepository.ObterPorId(painelControle.PainelControleMovimentacao.VendaPlanoContaID);
                            painelControle.PainelControleMovimentacao.VendaPlanoContaNome = vendaPlanoConta.CodigoNome;
                        }

                        if (painelControle.PainelControleMovimentacao.VendaCentroResultadoID != null && painelControle.PainelControleMovimentacao.VendaCentroResultadoID != 0)
                        {
                            var vendaCentroResultado = centroResultadoRepository.ObterPorId(painelControle.PainelControleMovimentacao.VendaCentroResultadoID);
                            painelControle.PainelControleMovimentacao.VendaCentroResultadoNome = vendaCentroResultado.CodigoNome;
                        }


                        //tabela preço venda 
                        if (painelControleEncontrado.PainelControleMovimentacao.VendaPrecoID != null && painelControleEncontrado.PainelControleMovimentacao.VendaPrecoID != 0)
                        {
                            // Price tables for sales and for service orders both go through
                            // PrecoRepository and store the table's Nome.
                            var vendaPreco = precoRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.VendaPrecoID);
                            painelControleEncontrado.PainelControleMovimentacao.VendaPrecoNome = vendaPreco.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.VendaPrecoID != null && painelControle.PainelControleMovimentacao.VendaPrecoID != 0)
                        {
                            var vendaPreco = precoRepository.ObterPorId(painelControle.PainelControleMovimentacao.VendaPrecoID);
                            painelControle.PainelControleMovimentacao.VendaPrecoNome = vendaPreco.Nome;
                        }


                        //setor padrão venda 
                        if (painelControleEncontrado.PainelControleMovimentacao.VendaSetorPadraoID != null && painelControleEncontrado.PainelControleMovimentacao.VendaSetorPadraoID != 0)
                        {
                            // The default sale sector is named from SetorRepository; on the
                            // new-record path the same ID is turned into null when it is 0.
                            var vendaSetor = setorRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.VendaSetorPadraoID);
                            painelControleEncontrado.PainelControleMovimentacao.VendaSetorPadraoNome = vendaSetor.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.VendaSetorPadraoID != null && painelControle.PainelControleMovimentacao.VendaSetorPadraoID != 0)
                        {
                            var vendaSetor = setorRepository.ObterPorId(painelControle.PainelControleMovimentacao.VendaSetorPadraoID);
                            painelControle.PainelControleMovimentacao.VendaSetorPadraoNome = vendaSetor.Nome;
                        }


                        //natureza operação venda 
                        if (painelControleEncontrado.PainelControleMovimentacao.VendaNaturezaOperacaoID != null && painelControleEncontrado.PainelControleMovimentacao.VendaNaturezaOperacaoID != 0)
                        {
                            // The operation nature is the only reference here whose label comes
                            // from Descricao rather than Nome or CodigoNome.
                            var vendaNaturezaOperacao = naturezaOperacaoRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.VendaNaturezaOperacaoID);
                            painelControleEncontrado.PainelControleMovimentacao.VendaNaturezaOperacaoNome = vendaNaturezaOperacao.Descricao;
                        }

                        if (painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoID != null && painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoID != 0)
                        {
                            var vendaNaturezaOperacao = naturezaOperacaoRepository.ObterPorId(painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoID);
                            painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoNome = vendaNaturezaOperacao.Descricao;
                        }


                        //modelo email venda
                        if (painelControleEncontrado.PainelControleMovimentacao.VendaModeloEmailID != null && painelControleEncontrado.PainelControleMovimentacao.VendaModeloEmailID != 0)
                        {
                            // Sale, quote and order templates are each kept on the movement
                            // section; GetModeloEmail reads the same three IDs when a message of
                            // that kind is built.
                            var vendaModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.VendaModeloEmailID);
                            painelControleEncontrado.PainelControleMovimentacao.VendaModeloEmailNome = vendaModeloEmail.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.VendaModeloEmailID != null && painelControle.PainelControleMovimentacao.VendaModeloEmailID != 0)
                        {
                            var vendaModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.VendaModeloEmailID);
                            painelControle.PainelControleMovimentacao.VendaModeloEmailNome = vendaModeloEmail.Nome;
                        }


                        //modelo email orçamento venda 
                        if (painelControleEncontrado.PainelControleMovimentacao.OrcamentoModeloEmailID != null && painelControleEncontrado.PainelControleMovimentacao.OrcamentoModeloEmailID != 0)
                        {
                            var orcamentoModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.OrcamentoModeloEmailID);
                            painelControleEncontrado.PainelControleMovimentacao.OrcamentoModeloEmailNome = orcamentoModeloEmail.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.OrcamentoModeloEmailID != null && painelControle.PainelControleMovimentacao.OrcamentoModeloEmailID != 0)
                        {
                            var orcamentoModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.OrcamentoModeloEmailID);
                            painelControle.PainelControleMovimentacao.OrcamentoModeloEmailNome = orcamentoModeloEmail.Nome;
                        }


                        //modelo email encomenda venda 
                        if (painelControleEncontrado.PainelControleMovimentacao.EncomendaModeloEmailID != null && painelControleEncontrado.PainelControleMovimentacao.EncomendaModeloEmailID != 0)
                        {
                            var encomendaModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.EncomendaModeloEmailID);
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaModeloEmailNome = encomendaModeloEmail.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.EncomendaModeloEmailID != null && painelControle.PainelControleMovimentacao.EncomendaModeloEmailID != 0)
                        {
                            var encomendaModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.EncomendaModeloEmailID);
                            painelControle.PainelControleMovimentacao.EncomendaModeloEmailNome = encomendaModeloEmail.Nome;
                        }


                        //forma pagamento encomenda MarketPlace 
                        if (painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID != null && painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID != 0)
                        {
                            // The marketplace default payment method is named from
                            // FormaPagamentoRepository; it is neither validated nor normalised
                            // anywhere in this method.
                            var encomendaMarketPlaceFormaPagamentoDefault = formaPagamentoRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID);
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultNome = encomendaMarketPlaceFormaPagamentoDefault.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID != null && painelControle.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID != 0)
                        {
                            var encomendaMarketPlaceFormaPagamentoDefault = formaPagamentoRepository.ObterPorId(painelControle.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID);
                            painelControle.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultNome = encomendaMarketPlaceFormaPagamentoDefault.Nome;
                        }


                        //vendedor encomenda 
                        if (painelControleEncontrado.PainelControleMovimentacao.EncomendaVendedorDefaultID != null && painelControleEncontrado.PainelControleMovimentacao.EncomendaVendedorDefaultID != 0)
                        {
                            // The default seller is a person record, loaded through
                            // PessoaRepository like the default customer and supplier further
                            // down.
                            var encomendaVendedorDefault = pessoaRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.EncomendaVendedorDefaultID);
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaVendedorDefaultNome = encomendaVendedorDefault.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.EncomendaVendedorDefaultID != null && painelControle.PainelControleMovimentacao.EncomendaVendedorDefaultID != 0)
                        {
                            var encomendaVendedorDefault = pessoaRepository.ObterPorId(painelControle.PainelControleMovimentacao.EncomendaVendedorDefaultID);
                            painelControle.PainelControleMovimentacao.EncomendaVendedorDefaultNome = encomendaVendedorDefault.Nome;
                        }


                        //tabela preço ordem de serviço 
                        if (painelControleEncontrado.PainelControleMovimentacao.OrdemServicoPrecoID != null && painelControleEncontrado.PainelControleMovimentacao.OrdemServicoPrecoID != 0)
                        {
                            // Service-order settings start here: price table, template, workflow,
                            // process and commission, each named with the same null-or-zero guard.
                            var ordemServicoPreco = precoRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.OrdemServicoPrecoID);
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoPrecoNome = ordemServicoPreco.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.OrdemServicoPrecoID != null && painelControle.PainelControleMovimentacao.OrdemServicoPrecoID != 0)
                        {
                            var ordemServicoPreco = precoRepository.ObterPorId(painelControle.PainelControleMovimentacao.OrdemServicoPrecoID);
                            painelControle.PainelControleMovimentacao.OrdemServicoPrecoNome = ordemServicoPreco.Nome;
                        }


                        //modelo email ordem de serviço 
                        if (painelControleEncontrado.PainelControleMovimentacao.OrdemServicoModeloEmailID != null && painelControleEncontrado.PainelControleMovimentacao.OrdemServicoModeloEmailID != 0)
                        {
                            var ordemServicoModeloEmail = modeloEmailRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.OrdemServicoModeloEmailID);
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoModeloEmailNome = ordemServicoModeloEmail.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailID != null && painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailID != 0)
                        {
                            var ordemServicoModeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailID);
                            painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailNome = ordemServicoModeloEmail.Nome;
                        }


                        //fluxo trabalho ordem de serviço 
                        if (painelControleEncontrado.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID != null && painelControleEncontrado.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID != 0)
                        {
                            // Workflow and process are separate references; one may be set without
                            // the other.
                            var ordemServicoFluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID);
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoNome = ordemServicoFluxoTrabalho.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID != null && painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID != 0)
                        {
                            var ordemServicoFluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID);
                            painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoNome = ordemServicoFluxoTrabalho.Nome;
                        }

                        //processo ordem de serviço 
                        if (painelControleEncontrado.PainelControleMovimentacao.OrdemServicoProcessoID != null && painelControleEncontrado.PainelControleMovimentacao.OrdemServicoProcessoID != 0)
                        {
                            var ordemServicoProcesso = processoRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.OrdemServicoProcessoID);
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoProcessoNome = ordemServicoProcesso.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.OrdemServicoProcessoID != null && painelControle.PainelControleMovimentacao.OrdemServicoProcessoID != 0)
                        {
                            var ordemServicoProcesso = processoRepository.ObterPorId(painelControle.PainelControleMovimentacao.OrdemServicoProcessoID);
                            painelControle.PainelControleMovimentacao.OrdemServicoProcessoNome = ordemServicoProcesso.Nome;
                        }

                        //comissão ordem de serviço 
                        if (painelControleEncontrado.PainelControleMovimentacao.OrdemServicoComissaoID != null && painelControleEncontrado.PainelControleMovimentacao.OrdemServicoComissaoID != 0)
                        {
                            // Commission names come from ComissaoRepository and feed only the
                            // diff.
                            var ordemServicoComissao = comissaoRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.OrdemServicoComissaoID);
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoComissaoNome = ordemServicoComissao.Nome;
                        }

                        if (painelControle.PainelControleMovimentacao.OrdemServicoComissaoID != null && painelControle.PainelControleMovimentacao.OrdemServicoComissaoID != 0)
                        {
                            var ordemServicoComissao = comissaoRepository.ObterPorId(painelControle.PainelControleMovimentacao.OrdemServicoComissaoID);
                            painelControle.PainelControleMovimentacao.OrdemServicoComissaoNome = ordemServicoComissao.Nome;
                        }



                        //cliente padrão 
                        if (painelControleEncontrado.PainelControleMovimentacao.VendaClientePadraoID != painelControle.PainelControleMovimentacao.VendaClientePadraoID)
                        {
                            // The lookup uses the stored ID, not the incoming one; the incoming
                            // copy keeps whatever code and name the caller sent.
                            var vendaClientePadrao = pessoaRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.VendaClientePadraoID);
                            // Unlike the supplier and product cases, the customer's code and name
                            // are overwritten only when the stored copy already has a value for
                            // them; a null field stays null.
                            if (painelControleEncontrado.PainelControleMovimentacao.VendaClientePadraoCodigo != null)
                            {
                                painelControleEncontrado.PainelControleMovimentacao.VendaClientePadraoCodigo = vendaClientePadrao.Codigo;
                            }
                            if (painelControleEncontrado.PainelControleMovimentacao.VendaClientePadraoNome != null)
                            {
                                painelControleEncontrado.PainelControleMovimentacao.VendaClientePadraoNome = vendaClientePadrao.Nome;
                            }
                        }
                        else
                        {
                            // IDs are equal here, so the stored copy takes the caller's code and
                            // name and the comparison sees no difference for this reference.
                            painelControleEncontrado.PainelControleMovimentacao.VendaClientePadraoCodigo = painelControle.PainelControleMovimentacao.VendaClientePadraoCodigo;
                            painelControleEncontrado.PainelControleMovimentacao.VendaClientePadraoNome = painelControle.PainelControleMovimentacao.VendaClientePadraoNome;
                        }

                        //forneceder padrão
                        if (painelControleEncontrado.PainelControleMovimentacao.CompraFornecedorPadraoID != painelControle.PainelControleMovimentacao.CompraFornecedorPadraoID)
                        {
                            var compraFornecedorPadrao = pessoaRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.CompraFornecedorPadraoID);
                            // Here the loaded person is null-checked, so a stored ID with no
                            // matching record leaves the old code and name in place.
                            if (compraFornecedorPadrao != null)
                            {
                                painelControleEncontrado.PainelControleMovimentacao.CompraFornecedorPadraoCodigo = compraFornecedorPadrao.Codigo;
                                painelControleEncontrado.PainelControleMovimentacao.CompraFornecedorPadraoNome = compraFornecedorPadrao.Nome;
                            }
                        }
                        else
                        {
                            painelControleEncontrado.PainelControleMovimentacao.CompraFornecedorPadraoCodigo = painelControle.PainelControleMovimentacao.CompraFornecedorPadraoCodigo;
                            painelControleEncontrado.PainelControleMovimentacao.CompraFornecedorPadraoNome = painelControle.PainelControleMovimentacao.CompraFornecedorPadraoNome;
                        }


                        // Same rule for the product that carries the table service charge, loaded
                        // through ItemRepository.
                        if (painelControleEncontrado.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID != painelControle.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID)
                        {
                            var comandaMesaTaxaServicoProduto = itemRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID);
                            if (comandaMesaTaxaServicoProduto != null)
                            {
                                painelControleEncontrado.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoCodigo = comandaMesaTaxaServicoProduto.Codigo;
                                painelControleEncontrado.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoNome = comandaMesaTaxaServicoProduto.Nome;
                            }
                        }
                        else
                        {
                            painelControleEncontrado.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoCodigo = painelControle.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoCodigo;
                            painelControleEncontrado.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoNome = painelControle.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoNome;
                        }

                        // And for the marketplace default product. The marketplace freight product
                        // validated above is not part of this refresh.
                        if (painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultID != painelControle.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultID)
                        {
                            var encomendaMarketPlaceProdutoDefault = itemRepository.ObterPorId(painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultID);
                            if (encomendaMarketPlaceProdutoDefault != null)
                            {
                                painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultCodigo = encomendaMarketPlaceProdutoDefault.Codigo;
                                painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultNome = encomendaMarketPlaceProdutoDefault.Nome;
                            }
                        }
                        else
                        {
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultCodigo = painelControle.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultCodigo;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultNome = painelControle.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultNome;
                        }


                        // Diffs are taken before any incoming value is copied onto
                        // painelControleEncontrado. Moving this block below the copy would compare
                        // the object with its own new values and record nothing.
                        // PainelControleGeral, PainelControlePonto and PainelControleGerencia get
                        // no empty default before this point, so the stored side of those three
                        // comparisons can be null.
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(painelControleEncontrado, painelControle));
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(painelControleEncontrado.PainelControleGeral, painelControle.PainelControleGeral));
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(painelControleEncontrado.PainelControleContrato, painelControle.PainelControleContrato));
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(painelControleEncontrado.PainelControlePonto, painelControle.PainelControlePonto));
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(painelControleEncontrado.PainelControleFinanceiro, painelControle.PainelControleFinanceiro));
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(painelControleEncontrado.PainelControleMovimentacao, painelControle.PainelControleMovimentacao));
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(painelControleEncontrado.PainelControleManufatura, painelControle.PainelControleManufatura));
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(painelControleEncontrado.PainelControleFiscal, painelControle.PainelControleFiscal));
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(painelControleEncontrado.PainelControleGerencia, painelControle.PainelControleGerencia));                        
                    
                    }

                    // New-record path: no stored panel exists, so the incoming object itself
                    // becomes the row. Service addresses and fiscal folders get fixed defaults
                    // that overwrite anything the caller sent. The listed optional references sent
                    // as 0 are turned into null, so they are stored as no reference rather than as
                    // key 0.
                    if (painelControleEncontrado == null)
                    {
                        ///Painel de controle geral
                        if (painelControle.PainelControleGeral == null)
                        {
                            // PainelControleGeral is created when missing because the four service
                            // addresses below are written unconditionally.
                            painelControle.PainelControleGeral = new PainelControleGeral();
                        }

                        // These defaults replace any values the caller sent. The ServicoACBR value
                        // set here differs from the one the update path fills in when that field
                        // is empty.
                        painelControle.PainelControleGeral.ServicoAPI = "http://app.lanrovia.example/api/";
                        painelControle.PainelControleGeral.ServicoACBR = "http://localhost:46401/datasnap/rest/TServerMethods1/";
                        painelControle.PainelControleGeral.SistemaUrl = "http://app.lanrovia.example/";
                        painelControle.PainelControleGeral.SistemaArquivo = "http://app.lanrovia.example/";

                        ///Painel de controle financeiro
                        if (painelControle.PainelControleFinanceiro != null)
                        {
                            // Only the two financial template IDs are normalised. The notification
                            // settings of a new financial section are saved as sent, after passing
                            // the validation above.
                            if (painelControle.PainelControleFinanceiro.ContaPagarModeloEmailID.HasValue)
                            {
                                if (painelControle.PainelControleFinanceiro.ContaPagarModeloEmailID.Value == 0)
                                {
                                    // Example: ContaPagarModeloEmailID 0 becomes null, while null
                                    // or 4 is kept as it is.
                                    painelControle.PainelControleFinanceiro.ContaPagarModeloEmailID = null;
                                }
                            }

                            if (painelControle.PainelControleFinanceiro.ContaReceberModeloEmailID.HasValue)
                            {
                                if (painelControle.PainelControleFinanceiro.ContaReceberModeloEmailID.Value == 0)
                                {
                                    painelControle.PainelControleFinanceiro.ContaReceberModeloEmailID = null;
                                }
                            }
                        }

                        ///Painel de controle fiscal
                        if (painelControle.PainelControleFiscal == null)
                        {
                            // The fiscal section is created when missing, because its storage
                            // paths are filled in below regardless of what the caller sent.
                            painelControle.PainelControleFiscal = new PainelControleFiscal();
                        }

                        // Fixed storage folders for electronic fiscal documents: one service root
                        // plus a subfolder per document kind. The update path writes the same
                        // values, but only into fields that are empty.
                        painelControle.PainelControleFiscal.PathSalvar = @"E:\LanroVia\Clientes\ServicosDFE\";
                        painelControle.PainelControleFiscal.PathSchemas = @"E:\LanroVia\Clientes\ServicosDFE\Schemas";
                        painelControle.PainelControleFiscal.ArquivosPathNFe = @"E:\LanroVia\Clientes\ServicosDFE\";
                        painelControle.PainelControleFiscal.ArquivosPathCan = @"E:\LanroVia\Clientes\ServicosDFE\Can\";
                        painelControle.PainelControleFiscal.ArquivosPathInu = @"E:\LanroVia\Clientes\ServicosDFE\Inutilizar\";
                        painelControle.PainelControleFiscal.ArquivosPathDPEC = @"E:\LanroVia\Clientes\ServicosDFE\DPEC\";
                        painelControle.PainelControleFiscal.ArquivosPathCCe = @"E:\LanroVia\Clientes\ServicosDFE\CCe\";
                        painelControle.PainelControleFiscal.ArquivosPathEvento = @"E:\LanroVia\Clientes\ServicosDFE\Evento\";

                        // Same 0-to-null rule for the fiscal template; together the two conditions
                        // mean the ID has a value and that value is 0.
                        if (painelControle.PainelControleFiscal.DFeModeloEmailID != null && painelControle.PainelControleFiscal.DFeModeloEmailID == 0)
                        {
                            painelControle.PainelControleFiscal.DFeModeloEmailID = null;
                        }

                        ///Painel de controle Movimentacao
                        if (painelControle.PainelControleMovimentacao != null)
                        {
                            // Each movement reference listed below is normalised the same way: 0
                            // becomes null, while a real ID or null is kept. Others in the
                            // section, such as VendaCentroResultadoID, EncomendaVendedorDefaultID,
                            // PedidoCompraModeloEmailID, CotacaoCompraModeloEmailID and the
                            // marketplace IDs, are saved as sent.
                            if (painelControle.PainelControleMovimentacao.VendaClientePadraoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.VendaClientePadraoID.Value == 0)
                                {
                                    // Example: VendaClientePadraoID 0 becomes null, 15 stays 15,
                                    // and null stays null.
                                    painelControle.PainelControleMovimentacao.VendaClientePadraoID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.VendaPlanoContaID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.VendaPlanoContaID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.VendaPlanoContaID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.VendaPrecoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.VendaPrecoID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.VendaPrecoID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.VendaSetorPadraoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.VendaSetorPadraoID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.VendaSetorPadraoID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.VendaModeloEmailID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.VendaModeloEmailID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.VendaModeloEmailID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoID = null;
                                }
                            }

                            // Purchase defaults (supplier, account, result centre) get the same
                            // treatment as the sale defaults above.
                            if (painelControle.PainelControleMovimentacao.CompraFornecedorPadraoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.CompraFornecedorPadraoID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.CompraFornecedorPadraoID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.CompraPlanoContaID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.CompraPlanoContaID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.CompraPlanoContaID = null;
                                }
                            }
                            if (painelControle.PainelControleMovimentacao.CompraCentroResultadoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.CompraCentroResultadoID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.CompraCentroResultadoID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.OrcamentoModeloEmailID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.OrcamentoModeloEmailID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.OrcamentoModeloEmailID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.EncomendaModeloEmailID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.EncomendaModeloEmailID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.EncomendaModeloEmailID = null;
                                }
                            }


                            // Service-order references are normalised last; a zero price table,
                            // template, commission, workflow or process becomes null.
                            if (painelControle.PainelControleMovimentacao.OrdemServicoPrecoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.OrdemServicoPrecoID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.OrdemServicoPrecoID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.OrdemServicoComissaoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.OrdemServicoComissaoID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.OrdemServicoComissaoID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID = null;
                                }
                            }

                            if (painelControle.PainelControleMovimentacao.OrdemServicoProcessoID.HasValue)
                            {
                                if (painelControle.PainelControleMovimentacao.OrdemServicoProcessoID.Value == 0)
                                {
                                    painelControle.PainelControleMovimentacao.OrdemServicoProcessoID = null;
                                }
                            }
                        }


                        // PainelControleGerencia must be present on a new panel, since it is read
                        // here without a null check. Taken together, the if/else turns 0 into null
                        // and keeps any other value. FluxoTrabalhoLeadID gets no such treatment.
                        if (painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID != null && painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID != 0)
                        {
                            painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID = painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID;
                        }
                        else
                        {
                            painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID = null;
                        }

                        // Hands the prepared object and the user to the base repository's Novo.
                        // SaveChanges and the audit entry further down belong only to the update
                        // path, so for a new panel the only work done before Commit is whatever
                        // Novo does.
                        Novo(painelControle, usuario);

                    }
                    else
                    {
                        // Update path: the stored panel is changed field by field from the
                        // incoming one. Only the properties assigned below are taken over, so any
                        // other property the caller changed is ignored. A section sent as null
                        // leaves the stored section as it was, apart from being created empty when
                        // absent; PainelControlePonto is the exception and must be sent.
                        if (painelControleEncontrado.PainelControleGeral == null)
                        {
                            // Created when missing so the copy below has a target; if the caller
                            // sent no general section, the new object stays empty.
                            painelControleEncontrado.PainelControleGeral = new PainelControleGeral();
                        }

                        ///Painel de controle geral
                        if (painelControle.PainelControleGeral != null)
                        {
                            // Participant registration rules are copied as sent, with no checks.
                            painelControleEncontrado.PainelControleGeral.ParticipanteDocumentacao = painelControle.PainelControleGeral.ParticipanteDocumentacao;
                            painelControleEncontrado.PainelControleGeral.ParticipanteEndereco = painelControle.PainelControleGeral.ParticipanteEndereco;
                            painelControleEncontrado.PainelControleGeral.ParticipanteEnderecoBairroObrigatorio = painelControle.PainelControleGeral.ParticipanteEnderecoBairroObrigatorio;
                            painelControleEncontrado.PainelControleGeral.ParticipanteEnderecoCepObrigatorio = painelControle.PainelControleGeral.ParticipanteEnderecoCepObrigatorio;
                            painelControleEncontrado.PainelControleGeral.ParticipanteContatoCelular = painelControle.PainelControleGeral.ParticipanteContatoCelular;
                            painelControleEncontrado.PainelControleGeral.ParticipanteContatoEmail = painelControle.PainelControleGeral.ParticipanteContatoEmail;
                            painelControleEncontrado.PainelControleGeral.ParticipanteContatoTelefone = painelControle.PainelControleGeral.ParticipanteContatoTelefone;
                            painelControleEncontrado.PainelControleGeral.ParticipanteBloquearCodigo = painelControle.PainelControleGeral.ParticipanteBloquearCodigo;

                            // Service addresses are never taken from the caller on update. They
                            // are filled with defaults only when the stored value is empty, so
                            // values already stored are kept on every save.
                            if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleGeral.ServicoAPI))
                            {
                                painelControleEncontrado.PainelControleGeral.ServicoAPI = "http://app.lanrovia.example/api/";
                            }
                            if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleGeral.ServicoACBR))
                            {
                                painelControleEncontrado.PainelControleGeral.ServicoACBR = "http://app.lanrovia.example:46400/datasnap/rest/TServerMethods1/";
                            }

                            if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleGeral.SistemaUrl))
                            {
                                painelControleEncontrado.PainelControleGeral.SistemaUrl = "http://app.lanrovia.example/";
                            }

                            if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleGeral.SistemaArquivo))
                            {
                                painelControleEncontrado.PainelControleGeral.SistemaArquivo = "http://app.lanrovia.example/";
                            }

                            // Email: when enabled, address, port, SMTP host and SSL are copied.
                            // The password is encrypted with Cryptography.Criptografar and stored
                            // only when the caller sent a non-empty one, so a blank password on
                            // the form keeps the stored encrypted one. When disabled, address,
                            // port, host and password are blanked, while EmailConfigurarSSL keeps
                            // its previous value.
                            painelControleEncontrado.PainelControleGeral.EmailConfigurar = painelControle.PainelControleGeral.EmailConfigurar;
                            if (painelControleEncontrado.PainelControleGeral.EmailConfigurar)
                            {
                                painelControleEncontrado.PainelControleGeral.EmailConfigurarEmail = painelControle.PainelControleGeral.EmailConfigurarEmail;
                                painelControleEncontrado.PainelControleGeral.EmailConfigurarPorta = painelControle.PainelControleGeral.EmailConfigurarPorta;
                                painelControleEncontrado.PainelControleGeral.EmailConfigurarSMTP = painelControle.PainelControleGeral.EmailConfigurarSMTP;
                                painelControleEncontrado.PainelControleGeral.EmailConfigurarSSL = painelControle.PainelControleGeral.EmailConfigurarSSL;
                                if (!string.IsNullOrEmpty(painelControle.PainelControleGeral.EmailConfigurarSenha))
                                {
                                    painelControleEncontrado.PainelControleGeral.EmailConfigurarSenha = Cryptography.Criptografar(painelControle.PainelControleGeral.EmailConfigurarSenha);
                                }
                            }
                            else
                            {
                                // Blanked with empty strings rather than null, so later reads such
                                // as EnviarEmail only reach these fields when EmailConfigurar is
                                // true.
                                painelControleEncontrado.PainelControleGeral.EmailConfigurarEmail = "";
                                painelControleEncontrado.PainelControleGeral.EmailConfigurarPorta = "";
                                painelControleEncontrado.PainelControleGeral.EmailConfigurarSMTP = "";
                                painelControleEncontrado.PainelControleGeral.EmailConfigurarSenha = "";
                            }

                            // FTP: unlike email, the password is always replaced with the
                            // encryption of whatever was sent, and validation above requires it
                            // whenever FTPConfigurar is on. When disabled, all four fields are
                            // blanked.
                            painelControleEncontrado.PainelControleGeral.FTPConfigurar = painelControle.PainelControleGeral.FTPConfigurar;
                            if (painelControleEncontrado.PainelControleGeral.FTPConfigurar)
                            {
                                painelControleEncontrado.PainelControleGeral.FTPConfigurarPorta = painelControle.PainelControleGeral.FTPConfigurarPorta;
                                painelControleEncontrado.PainelControleGeral.FTPConfigurarUrl = painelControle.PainelControleGeral.FTPConfigurarUrl;
                                painelControleEncontrado.PainelControleGeral.FTPConfigurarUsuario = painelControle.PainelControleGeral.FTPConfigurarUsuario;
                                painelControleEncontrado.PainelControleGeral.FTPConfigurarSenha = Cryptography.Criptografar(painelControle.PainelControleGeral.FTPConfigurarSenha);
                            }
                            else
                            {
                                painelControleEncontrado.PainelControleGeral.FTPConfigurarPorta = "";
                                painelControleEncontrado.PainelControleGeral.FTPConfigurarUrl = "";
                                painelControleEncontrado.PainelControleGeral.FTPConfigurarUsuario = "";
                                painelControleEncontrado.PainelControleGeral.FTPConfigurarSenha = "";
                            }

                            // RelatorioExibirLogo is copied only when a general section was sent,
                            // like the rest of this block.
                            painelControleEncontrado.PainelControleGeral.RelatorioExibirLogo = painelControle.PainelControleGeral.RelatorioExibirLogo;
                        }

                        //caso seja null
                        if (painelControleEncontrado.PainelControleContrato == null)
                        {
                            painelControleEncontrado.PainelControleContrato = new PainelControleContrato();
                        }

                        // Contract settings, including both template IDs, are copied as sent.
                        // Nullable values pass through unchanged, null included, so clearing a
                        // field on the form clears it in storage. A template ID of 0 is stored as
                        // 0 on this path rather than turned into null.
                        if (painelControle.PainelControleContrato != null)
                        {
                            painelControleEncontrado.PainelControleContrato.IntegradoComFinanceiro = painelControle.PainelControleContrato.IntegradoComFinanceiro;
                            painelControleEncontrado.PainelControleContrato.TrabalhaComAditivo = painelControle.PainelControleContrato.TrabalhaComAditivo;
                            painelControleEncontrado.PainelControleContrato.PropostaModeloEmailID = painelControle.PainelControleContrato.PropostaModeloEmailID;
                            painelControleEncontrado.PainelControleContrato.ContratoModeloEmailID = painelControle.PainelControleContrato.ContratoModeloEmailID;

                            painelControleEncontrado.PainelControleContrato.NotificarContratoVencer = painelControle.PainelControleContrato.NotificarContratoVencer;
                            // The contract expiry notification channels are not validated above,
                            // so their user and email lists may be empty even when the matching
                            // switch is on.
                            painelControleEncontrado.PainelControleContrato.NotificarContratoVencerDiasAntecedencia = painelControle.PainelControleContrato.NotificarContratoVencerDiasAntecedencia ?? null;
                            painelControleEncontrado.PainelControleContrato.NotificarContratoVencerPorAlerta = painelControle.PainelControleContrato.NotificarContratoVencerPorAlerta ?? null;
                            painelControleEncontrado.PainelControleContrato.NotificarContratoVencerPorEmail = painelControle.PainelControleContrato.NotificarContratoVencerPorEmail ?? null;
                            painelControleEncontrado.PainelControleContrato.NotificarContratoVencerPorAlertaUsuarios = painelControle.PainelControleContrato.NotificarContratoVencerPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleContrato.NotificarContratoVencerPorEmailEmails = painelControle.PainelControleContrato.NotificarContratoVencerPorEmailEmails;
                        }

                        //caso seja null
                        if (painelControleEncontrado.PainelControleFinanceiro == null)
                        {
                            painelControleEncontrado.PainelControleFinanceiro = new PainelControleFinanceiro();
                        }

                        // Financial settings are copied as a whole: template IDs, due-date and
                        // issue-date day rules, and every notification channel. Each nullable
                        // value is written unchanged, so a null from the caller overwrites a
                        // stored value.
                        if (painelControle.PainelControleFinanceiro != null)
                        {
                            painelControleEncontrado.PainelControleFinanceiro.ContaPagarModeloEmailID = painelControle.PainelControleFinanceiro.ContaPagarModeloEmailID ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.ContaPagarDiasVencimento = painelControle.PainelControleFinanceiro.ContaPagarDiasVencimento ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.ContaPagarDiasVencimentoDias = painelControle.PainelControleFinanceiro.ContaPagarDiasVencimentoDias ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.ContaPagarDiasEmissao = painelControle.PainelControleFinanceiro.ContaPagarDiasEmissao ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.ContaPagarDiasEmissaoDias = painelControle.PainelControleFinanceiro.ContaPagarDiasEmissaoDias ?? null;

                            painelControleEncontrado.PainelControleFinanceiro.ContaReceberModeloEmailID = painelControle.PainelControleFinanceiro.ContaReceberModeloEmailID ?? null;

                            // These are the payable and receivable settings checked during
                            // validation; the values stored here are those that passed.
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencer = painelControle.PainelControleFinanceiro.NotificarContasPagarVencer;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencerDiasAntecedencia = painelControle.PainelControleFinanceiro.NotificarContasPagarVencerDiasAntecedencia ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencerPorAlerta = painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorAlerta ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencerPorEmail = painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorEmail ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencerPorAlertaUsuarios = painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencerPorEmailEmails = painelControle.PainelControleFinanceiro.NotificarContasPagarVencerPorEmailEmails;

                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencer = painelControle.PainelControleFinanceiro.NotificarContasReceberVencer;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencerDiasAntecedencia = painelControle.PainelControleFinanceiro.NotificarContasReceberVencerDiasAntecedencia ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencerPorAlerta = painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorAlerta ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencerPorEmail = painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorEmail ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencerPorAlertaUsuarios = painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencerPorEmailEmails = painelControle.PainelControleFinanceiro.NotificarContasReceberVencerPorEmailEmails;

                            // Overdue payables and receivables have no days-in-advance setting,
                            // only a flag plus alert and email channels. They are not validated
                            // above, so their recipient lists may be empty.
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencido = painelControle.PainelControleFinanceiro.NotificarContasPagarVencido;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencidoPorAlerta = painelControle.PainelControleFinanceiro.NotificarContasPagarVencidoPorAlerta ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencidoPorEmail = painelControle.PainelControleFinanceiro.NotificarContasPagarVencidoPorEmail ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencidoPorAlertaUsuarios = painelControle.PainelControleFinanceiro.NotificarContasPagarVencidoPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencidoPorEmailEmails = painelControle.PainelControleFinanceiro.NotificarContasPagarVencidoPorEmailEmails;

                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencido = painelControle.PainelControleFinanceiro.NotificarContasReceberVencido;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencidoPorAlerta = painelControle.PainelControleFinanceiro.NotificarContasReceberVencidoPorAlerta ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencidoPorEmail = painelControle.PainelControleFinanceiro.NotificarContasReceberVencidoPorEmail ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencidoPorAlertaUsuarios = painelControle.PainelControleFinanceiro.NotificarContasReceberVencidoPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencidoPorEmailEmails = painelControle.PainelControleFinanceiro.NotificarContasReceberVencidoPorEmailEmails;

                            // The open-cash-register notification uses the same flag, alert and
                            // email layout as the overdue notifications, also without validation.
                            painelControleEncontrado.PainelControleFinanceiro.NotificarCaixaAberto = painelControle.PainelControleFinanceiro.NotificarCaixaAberto;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarCaixaAbertoPorAlerta = painelControle.PainelControleFinanceiro.NotificarCaixaAbertoPorAlerta ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarCaixaAbertoPorEmail = painelControle.PainelControleFinanceiro.NotificarCaixaAbertoPorEmail ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarCaixaAbertoPorAlertaUsuarios = painelControle.PainelControleFinanceiro.NotificarCaixaAbertoPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarCaixaAbertoPorEmailEmails = painelControle.PainelControleFinanceiro.NotificarCaixaAbertoPorEmailEmails;

                            // Automatic generation of fixed receivables and payables, and the
                            // reconciliation fee option, are plain booleans copied as sent.
                            painelControleEncontrado.PainelControleFinanceiro.GerarContaReceberFixoAutomatico = painelControle.PainelControleFinanceiro.GerarContaReceberFixoAutomatico;
                            painelControleEncontrado.PainelControleFinanceiro.GerarContaPagarFixoAutomatico = painelControle.PainelControleFinanceiro.GerarContaPagarFixoAutomatico;

                            painelControleEncontrado.PainelControleFinanceiro.ConciliacaoFinanceiraNaoGerarContaTaxa = painelControle.PainelControleFinanceiro.ConciliacaoFinanceiraNaoGerarContaTaxa;

                            // Same-day due notifications use a phone list instead of users and
                            // emails; these fields are not validated above either.
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencerDoDia = painelControle.PainelControleFinanceiro.NotificarContasReceberVencerDoDia;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencerDoDiaPorWhatsapp = painelControle.PainelControleFinanceiro.NotificarContasReceberVencerDoDiaPorWhatsapp ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasReceberVencerDoDiaPorWhatsappTelefones = painelControle.PainelControleFinanceiro.NotificarContasReceberVencerDoDiaPorWhatsappTelefones;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencerDoDia = painelControle.PainelControleFinanceiro.NotificarContasPagarVencerDoDia;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencerDoDiaPorWhatsapp = painelControle.PainelControleFinanceiro.NotificarContasPagarVencerDoDiaPorWhatsapp ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.NotificarContasPagarVencerDoDiaPorWhatsappTelefones = painelControle.PainelControleFinanceiro.NotificarContasPagarVencerDoDiaPorWhatsappTelefones;

                            // Reversal and cancellation date options; EstornoDataIgualPagamento is
                            // nullable, and null is stored as null.
                            painelControleEncontrado.PainelControleFinanceiro.EstornoDataIgualPagamento = painelControle.PainelControleFinanceiro.EstornoDataIgualPagamento ?? null;
                            painelControleEncontrado.PainelControleFinanceiro.CancelamentoDataIgualAutorizado = painelControle.PainelControleFinanceiro.CancelamentoDataIgualAutorizado;
                            painelControleEncontrado.PainelControleFinanceiro.ContasReceberNaoEstornarDeUmaVenda = painelControle.PainelControleFinanceiro.ContasReceberNaoEstornarDeUmaVenda;
                        }

                        //caso seja null
                        if (painelControleEncontrado.PainelControleFiscal == null)
                        {
                            // Created when missing so that the path defaults below always have a
                            // target, even if the caller sent no fiscal section.
                            painelControleEncontrado.PainelControleFiscal = new PainelControleFiscal();
                        }

                        // Fiscal folder paths are filled only when empty. A path already set for
                        // this company is kept on every save, while a blank one is reset to the
                        // default folder for its document kind.
                        if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleFiscal.PathSalvar))
                        {
                            painelControleEncontrado.PainelControleFiscal.PathSalvar = @"E:\LanroVia\Clientes\ServicosDFE\";
                        }
                        if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleFiscal.PathSchemas))
                        {
                            painelControleEncontrado.PainelControleFiscal.PathSchemas = @"E:\LanroVia\Clientes\ServicosDFE\Schemas";
                        }
                        if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleFiscal.ArquivosPathNFe))
                        {
                            painelControleEncontrado.PainelControleFiscal.ArquivosPathNFe = @"E:\LanroVia\Clientes\ServicosDFE\";
                        }
                        if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleFiscal.ArquivosPathCan))
                        {
                            painelControleEncontrado.PainelControleFiscal.ArquivosPathCan = @"E:\LanroVia\Clientes\ServicosDFE\Can\";
                        }
                        if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleFiscal.ArquivosPathInu))
                        {
                            painelControleEncontrado.PainelControleFiscal.ArquivosPathInu = @"E:\LanroVia\Clientes\ServicosDFE\Inutilizar\";
                        }
                        if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleFiscal.ArquivosPathDPEC))
                        {
                            painelControleEncontrado.PainelControleFiscal.ArquivosPathDPEC = @"E:\LanroVia\Clientes\ServicosDFE\DPEC\";
                        }
                        if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleFiscal.ArquivosPathCCe))
                        {
                            painelControleEncontrado.PainelControleFiscal.ArquivosPathCCe = @"E:\LanroVia\Clientes\ServicosDFE\CCe\";
                        }
                        if (string.IsNullOrEmpty(painelControleEncontrado.PainelControleFiscal.ArquivosPathEvento))
                        {
                            painelControleEncontrado.PainelControleFiscal.ArquivosPathEvento = @"E:\LanroVia\Clientes\ServicosDFE\Evento\";
                        }

                        // Fiscal options from the caller: the template ID, certificate expiry and
                        // document notifications, and the three product-registration requirements.
                        if (painelControle.PainelControleFiscal != null)
                        {
                            painelControleEncontrado.PainelControleFiscal.DFeModeloEmailID = painelControle.PainelControleFiscal.DFeModeloEmailID ?? null;

                            // Certificate expiry settings mirror the financial notifications in
                            // shape but are not validated above, so a 0 days-in-advance value is
                            // accepted here.
                            painelControleEncontrado.PainelControleFiscal.NotificarCertificaoVencer = painelControle.PainelControleFiscal.NotificarCertificaoVencer;
                            painelControleEncontrado.PainelControleFiscal.NotificarCertificaoVencerDiasAntecedencia = painelControle.PainelControleFiscal.NotificarCertificaoVencerDiasAntecedencia ?? null;
                            painelControleEncontrado.PainelControleFiscal.NotificarCertificaoVencerPorAlerta = painelControle.PainelControleFiscal.NotificarCertificaoVencerPorAlerta ?? null;
                            painelControleEncontrado.PainelControleFiscal.NotificarCertificaoVencerPorEmail = painelControle.PainelControleFiscal.NotificarCertificaoVencerPorEmail ?? null;
                            painelControleEncontrado.PainelControleFiscal.NotificarCertificaoVencerPorAlertaUsuarios = painelControle.PainelControleFiscal.NotificarCertificaoVencerPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleFiscal.NotificarCertificaoVencerPorEmailEmails = painelControle.PainelControleFiscal.NotificarCertificaoVencerPorEmailEmails;

                            painelControleEncontrado.PainelControleFiscal.NotificarDFeCanceladas = painelControle.PainelControleFiscal.NotificarDFeCanceladas;
                            painelControleEncontrado.PainelControleFiscal.NotificarDFeCanceladasPorAlerta = painelControle.PainelControleFiscal.NotificarDFeCanceladasPorAlerta ?? null;
                            painelControleEncontrado.PainelControleFiscal.NotificarDFeCanceladasPorEmail = painelControle.PainelControleFiscal.NotificarDFeCanceladasPorEmail ?? null;
                            painelControleEncontrado.PainelControleFiscal.NotificarDFeCanceladasPorAlertaUsuarios = painelControle.PainelControleFiscal.NotificarDFeCanceladasPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleFiscal.NotificarDFeCanceladasPorEmailEmails = painelControle.PainelControleFiscal.NotificarDFeCanceladasPorEmailEmails;

                            painelControleEncontrado.PainelControleFiscal.NotificarDFeAutorizadas = painelControle.PainelControleFiscal.NotificarDFeAutorizadas;
                            painelControleEncontrado.PainelControleFiscal.NotificarDFeAutorizadasPorAlerta = painelControle.PainelControleFiscal.NotificarDFeAutorizadasPorAlerta ?? null;
                            painelControleEncontrado.PainelControleFiscal.NotificarDFeAutorizadasPorEmail = painelControle.PainelControleFiscal.NotificarDFeAutorizadasPorEmail ?? null;
                            painelControleEncontrado.PainelControleFiscal.NotificarDFeAutorizadasPorAlertaUsuarios = painelControle.PainelControleFiscal.NotificarDFeAutorizadasPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleFiscal.NotificarDFeAutorizadasPorEmailEmails = painelControle.PainelControleFiscal.NotificarDFeAutorizadasPorEmailEmails;

                            // The three product requirements are plain booleans and overwrite the
                            // stored ones on every save that includes a fiscal section.
                            painelControleEncontrado.PainelControleFiscal.ProdutoCESTObrigatorio = painelControle.PainelControleFiscal.ProdutoCESTObrigatorio;
                            painelControleEncontrado.PainelControleFiscal.ProdutoGrupoTributacaoObrigatorio = painelControle.PainelControleFiscal.ProdutoGrupoTributacaoObrigatorio;
                            painelControleEncontrado.PainelControleFiscal.ProdutoNCMObrigatorio = painelControle.PainelControleFiscal.ProdutoNCMObrigatorio;
                        }

                        //caso seja null
                        if (painelControleEncontrado.PainelControleGerencia == null)
                        {
                            // Created when missing so the workflow IDs below can be assigned even
                            // on a panel saved before this section existed.
                            painelControleEncontrado.PainelControleGerencia = new PainelControleGerencia();
                        }

                        // Management: licence days, licence quantity and the two chart-of-accounts
                        // IDs are copied as sent. The two workflow IDs are replaced only when the
                        // caller sends a non-zero value. Example: a stored FluxoTrabalhoLeadID of
                        // 7 with incoming 0 or null stays 7, while incoming 9 makes it 9. So this
                        // method cannot clear these two references.
                        if (painelControle.PainelControleGerencia != null)
                        {
                            painelControleEncontrado.PainelControleGerencia.LicencaTemporariaDias = painelControle.PainelControleGerencia.LicencaTemporariaDias;
                            painelControleEncontrado.PainelControleGerencia.LicencaTemporariaQuantidade = painelControle.PainelControleGerencia.LicencaTemporariaQuantidade;
                            painelControleEncontrado.PainelControleGerencia.LicencaPlanoContaID = painelControle.PainelControleGerencia.LicencaPlanoContaID ?? null;
                            painelControleEncontrado.PainelControleGerencia.MensalidadePlanoContaID = painelControle.PainelControleGerencia.MensalidadePlanoContaID ?? null;

                            if (painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID != null && painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID != 0)
                            {
                                painelControleEncontrado.PainelControleGerencia.FluxoTrabalhoOcorrenciaID = painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID;
                            }

                            if (painelControle.PainelControleGerencia.FluxoTrabalhoLeadID != null && painelControle.PainelControleGerencia.FluxoTrabalhoLeadID != 0)
                            {
                                painelControleEncontrado.PainelControleGerencia.FluxoTrabalhoLeadID = painelControle.PainelControleGerencia.FluxoTrabalhoLeadID;
                            }
                        }

                        //caso seja null
                        if (painelControleEncontrado.PainelControleManufatura == null)
                        {
                            // Created when missing so the manufacturing copy below has a target.
                            painelControleEncontrado.PainelControleManufatura = new PainelControleManufatura();
                        }

                        // Manufacturing settings are copied as sent, including the three
                        // chart-of-accounts IDs whose names were looked up before the diff.
                        if (painelControle.PainelControleManufatura != null)
                        {
                            painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID = painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID ?? null;
                            painelControleEncontrado.PainelControleManufatura.PlanoContaPerdaRecursoID = painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID ?? null;
                            painelControleEncontrado.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID = painelControle.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID ?? null;
                            painelControleEncontrado.PainelControleManufatura.IniciarEmProducao = painelControle.PainelControleManufatura.IniciarEmProducao;
                            painelControleEncontrado.PainelControleManufatura.LoteModelo = painelControle.PainelControleManufatura.LoteModelo;
                            painelControleEncontrado.PainelControleManufatura.Modelo = painelControle.PainelControleManufatura.Modelo;
                            painelControleEncontrado.PainelControleManufatura.SelecionarLoteEmVendaWeb = painelControle.PainelControleManufatura.SelecionarLoteEmVendaWeb;
                            // The production-order decimal places are copied without a range
                            // check; only the price-table decimal places are bounded in this
                            // method.
                            painelControleEncontrado.PainelControleManufatura.CasaDecimalQdeOrdemProducao = painelControle.PainelControleManufatura.CasaDecimalQdeOrdemProducao;
                            painelControleEncontrado.PainelControleManufatura.NaoMostrarReceitaTelaProducao = painelControle.PainelControleManufatura.NaoMostrarReceitaTelaProducao;
                            painelControleEncontrado.PainelControleManufatura.AlterarSetorEntrada = painelControle.PainelControleManufatura.AlterarSetorEntrada;
                            painelControleEncontrado.PainelControleManufatura.AlterarSetorSaida = painelControle.PainelControleManufatura.AlterarSetorSaida;
                            painelControleEncontrado.PainelControleManufatura.EditarAposIniciar = painelControle.PainelControleManufatura.EditarAposIniciar;
                            painelControleEncontrado.PainelControleManufatura.VisualizarModoPreparoNaOP = painelControle.PainelControleManufatura.VisualizarModoPreparoNaOP ?? null;
                        }

                        //caso seja null
                        if (painelControleEncontrado.PainelControleMovimentacao == null)
                        {
                            painelControleEncontrado.PainelControleMovimentacao = new PainelControleMovimentacao();
                        }

                        // Movement section, the largest block. The groups below cover the cash
                        // register, sales, purchases, templates and orders, service orders,
                        // notifications, transfers and stock, scheduled price updates, call
                        // centre, decimal places and service charge.
                        if (painelControle.PainelControleMovimentacao != null)
                        {

                            painelControleEncontrado.PainelControleMovimentacao.CaixaMostrarValoresFechamentoCaixa = painelControle.PainelControleMovimentacao.CaixaMostrarValoresFechamentoCaixa;
                            // CaixaValorMinimoDocumento and the sync fields are copied without
                            // further checks; the sync server requirement was enforced during
                            // validation.
                            painelControleEncontrado.PainelControleMovimentacao.CaixaOperacaoID = painelControle.PainelControleMovimentacao.CaixaOperacaoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaValorMinimoDocumento = painelControle.PainelControleMovimentacao.CaixaValorMinimoDocumento;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaSincronizacaoAutomatica = painelControle.PainelControleMovimentacao.CaixaSincronizacaoAutomatica;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaSincronizacaoRabbit = painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbit;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor = painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaFechamentoNaoImprimirConferencia = painelControle.PainelControleMovimentacao.CaixaFechamentoNaoImprimirConferencia;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaMostrarTotaisCaixa = painelControle.PainelControleMovimentacao.CaixaMostrarTotaisCaixa;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaWebSoDaBaixaEmDinheiro = painelControle.PainelControleMovimentacao.CaixaWebSoDaBaixaEmDinheiro;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaEstornarVendasConferencia = painelControle.PainelControleMovimentacao.CaixaEstornarVendasConferencia;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaMostrarTotaisTEF = painelControle.PainelControleMovimentacao.CaixaMostrarTotaisTEF;
                            // Nullable cash-register options such as CaixaSolicitarCPF and
                            // CaixaDaBaixaCartao are stored as sent, null included, while GetJson
                            // reports a null CaixaSolicitarCPF as false.
                            painelControleEncontrado.PainelControleMovimentacao.CaixaSolicitarCPF = painelControle.PainelControleMovimentacao.CaixaSolicitarCPF ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaDaBaixaCartao = painelControle.PainelControleMovimentacao.CaixaDaBaixaCartao ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaDaBaixaCarteiraDigital = painelControle.PainelControleMovimentacao.CaixaDaBaixaCarteiraDigital;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaCriarSuprimentoDoSaldoInicialEmDinheiro = painelControle.PainelControleMovimentacao.CaixaCriarSuprimentoDoSaldoInicialEmDinheiro ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaFechamentoManual = painelControle.PainelControleMovimentacao.CaixaFechamentoManual;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaPermitirRecalcular = painelControle.PainelControleMovimentacao.CaixaPermitirRecalcular ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CaixaEstornarPagamentoOutroCaixa = painelControle.PainelControleMovimentacao.CaixaEstornarPagamentoOutroCaixa ?? null;

                            painelControleEncontrado.PainelControleMovimentacao.EtiquetaProduto = painelControle.PainelControleMovimentacao.EtiquetaProduto;
                            painelControleEncontrado.PainelControleMovimentacao.VendaComEstoqueNegativo = painelControle.PainelControleMovimentacao.VendaComEstoqueNegativo;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaPorDistancia = painelControle.PainelControleMovimentacao.EncomendaPorDistancia;

                            // Sale defaults are copied as sent, so IDs of 0 are stored as 0 on
                            // update, unlike the new-record path, which turns them into null.
                            painelControleEncontrado.PainelControleMovimentacao.VendaClientePadraoID = painelControle.PainelControleMovimentacao.VendaClientePadraoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.VendaPlanoContaID = painelControle.PainelControleMovimentacao.VendaPlanoContaID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.VendaCentroResultadoID = painelControle.PainelControleMovimentacao.VendaCentroResultadoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.VendaPrecoID = painelControle.PainelControleMovimentacao.VendaPrecoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.VendaSetorPadraoID = painelControle.PainelControleMovimentacao.VendaSetorPadraoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.VendaModeloEmailID = painelControle.PainelControleMovimentacao.VendaModeloEmailID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.VendaNaturezaOperacaoID = painelControle.PainelControleMovimentacao.VendaNaturezaOperacaoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.VendaSequencialDiario = painelControle.PainelControleMovimentacao.VendaSequencialDiario;
                            painelControleEncontrado.PainelControleMovimentacao.VendaProdutoComPrecoZero = painelControle.PainelControleMovimentacao.VendaProdutoComPrecoZero;
                            painelControleEncontrado.PainelControleMovimentacao.VendaExibirSenhaImpressao = painelControle.PainelControleMovimentacao.VendaExibirSenhaImpressao;
                            painelControleEncontrado.PainelControleMovimentacao.VendaPedirVendedor = painelControle.PainelControleMovimentacao.VendaPedirVendedor;
                            painelControleEncontrado.PainelControleMovimentacao.VendaEditarVendedor = painelControle.PainelControleMovimentacao.VendaEditarVendedor;
                            painelControleEncontrado.PainelControleMovimentacao.VendaValidarPagamentoComTotalEmAberto = painelControle.PainelControleMovimentacao.VendaValidarPagamentoComTotalEmAberto;
                            painelControleEncontrado.PainelControleMovimentacao.VendaEmissaoFechamento = painelControle.PainelControleMovimentacao.VendaEmissaoFechamento;
                            painelControleEncontrado.PainelControleMovimentacao.VendaPerguntarImprimirContaAssinada = painelControle.PainelControleMovimentacao.VendaPerguntarImprimirContaAssinada;
                            painelControleEncontrado.PainelControleMovimentacao.VendaNaoImprimirTEF = painelControle.PainelControleMovimentacao.VendaNaoImprimirTEF;
                            // A null VendaNaoSalvarHistorico is stored as false;
                            // CompraNaoSalvarHistorico a few lines down keeps null as sent.
                            painelControleEncontrado.PainelControleMovimentacao.VendaNaoSalvarHistorico = painelControle.PainelControleMovimentacao.VendaNaoSalvarHistorico ?? false;

                            // Default supplier and purchase accounting defaults. Only the
                            // supplier's ID is copied here; its code and name were handled before
                            // the diff.
                            painelControleEncontrado.PainelControleMovimentacao.CompraFornecedorPadraoID = painelControle.PainelControleMovimentacao.CompraFornecedorPadraoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CompraPlanoContaID = painelControle.PainelControleMovimentacao.CompraPlanoContaID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CompraCentroResultadoID = painelControle.PainelControleMovimentacao.CompraCentroResultadoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CompraValidarUnidadeMedidaNoXML = painelControle.PainelControleMovimentacao.CompraValidarUnidadeMedidaNoXML;
                            painelControleEncontrado.PainelControleMovimentacao.CompraValidarProdutoCodigoFornecedorXML = painelControle.PainelControleMovimentacao.CompraValidarProdutoCodigoFornecedorXML;
                            painelControleEncontrado.PainelControleMovimentacao.CompraPedidoCompra = painelControle.PainelControleMovimentacao.CompraPedidoCompra;
                            painelControleEncontrado.PainelControleMovimentacao.CompraPedidoCompraValidaItens = painelControle.PainelControleMovimentacao.CompraPedidoCompraValidaItens;
                            painelControleEncontrado.PainelControleMovimentacao.CompraNaoSalvarHistorico = painelControle.PainelControleMovimentacao.CompraNaoSalvarHistorico ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CompraNaoUtilizarPlanoContaDefault = painelControle.PainelControleMovimentacao.CompraNaoUtilizarPlanoContaDefault ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CompraDiasVencimento = painelControle.PainelControleMovimentacao.CompraDiasVencimento ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CompraDiasVencimentoDias = painelControle.PainelControleMovimentacao.CompraDiasVencimentoDias ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CompraDiasEmissao = painelControle.PainelControleMovimentacao.CompraDiasEmissao ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CompraDiasEmissaoDias = painelControle.PainelControleMovimentacao.CompraDiasEmissaoDias ?? null;

                            // Purchase order, quotation, quote and order template IDs read by
                            // GetModeloEmail are set here; a 0 stays 0 on this path.
                            painelControleEncontrado.PainelControleMovimentacao.PedidoCompraModeloEmailID = painelControle.PainelControleMovimentacao.PedidoCompraModeloEmailID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.CotacaoCompraModeloEmailID = painelControle.PainelControleMovimentacao.CotacaoCompraModeloEmailID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.OrcamentoModeloEmailID = painelControle.PainelControleMovimentacao.OrcamentoModeloEmailID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.OrcamentoSequencialDiario = painelControle.PainelControleMovimentacao.OrcamentoSequencialDiario;

                            painelControleEncontrado.PainelControleMovimentacao.EncomendaModeloEmailID = painelControle.PainelControleMovimentacao.EncomendaModeloEmailID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaSeguirStatus = painelControle.PainelControleMovimentacao.EncomendaSeguirStatus;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaSequencialDiario = painelControle.PainelControleMovimentacao.EncomendaSequencialDiario;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaBairroPorEstabelecimento = painelControle.PainelControleMovimentacao.EncomendaBairroPorEstabelecimento;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaExibirSenhaImpressao = painelControle.PainelControleMovimentacao.EncomendaExibirSenhaImpressao;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaImportarEmAberto = painelControle.PainelControleMovimentacao.EncomendaImportarEmAberto;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaIniciarEmProducao = painelControle.PainelControleMovimentacao.EncomendaIniciarEmProducao;
                            // Marketplace references are copied as sent, 0 included. Only the
                            // freight product was validated above, and only while
                            // EncomendaMarketPlaceProdutoFrete is on.
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultID = painelControle.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefaultID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID = painelControle.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefaultID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFrete = painelControle.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFrete;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteID = painelControle.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaNaoImprimirEmProducaoExclusao = painelControle.PainelControleMovimentacao.EncomendaNaoImprimirEmProducaoExclusao;
                            painelControleEncontrado.PainelControleMovimentacao.EncomendaVendedorDefaultID = painelControle.PainelControleMovimentacao.EncomendaVendedorDefaultID ?? null;

                            // Service-order defaults; the names looked up earlier for these IDs
                            // are not copied, only the IDs themselves.
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoPrecoID = painelControle.PainelControleMovimentacao.OrdemServicoPrecoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoModeloEmailID = painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoObrigrarMinimoUmObjeto = painelControle.PainelControleMovimentacao.OrdemServicoObrigrarMinimoUmObjeto;
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoIntegrarCRM = painelControle.PainelControleMovimentacao.OrdemServicoIntegrarCRM;
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoKanbanProcesso = painelControle.PainelControleMovimentacao.OrdemServicoKanbanProcesso;
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoComissaoID = painelControle.PainelControleMovimentacao.OrdemServicoComissaoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID = painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoProcessoID = painelControle.PainelControleMovimentacao.OrdemServicoProcessoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.OrdemServicoSequencialDiario = painelControle.PainelControleMovimentacao.OrdemServicoSequencialDiario;

                            // Stock-out, open-sale and purchase-request notifications follow the
                            // same pattern: a flag, nullable alert and email switches, then
                            // free-text recipient lists. None of these is validated above.
                            painelControleEncontrado.PainelControleMovimentacao.NotificarProdutoSemEstoque = painelControle.PainelControleMovimentacao.NotificarProdutoSemEstoque;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarProdutoSemEstoquePorAlerta = painelControle.PainelControleMovimentacao.NotificarProdutoSemEstoquePorAlerta ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarProdutoSemEstoquePorEmail = painelControle.PainelControleMovimentacao.NotificarProdutoSemEstoquePorEmail ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarProdutoSemEstoquePorAlertaUsuarios = painelControle.PainelControleMovimentacao.NotificarProdutoSemEstoquePorAlertaUsuarios;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarProdutoSemEstoquePorEmail = painelControle.PainelControleMovimentacao.NotificarProdutoSemEstoquePorEmail ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarProdutoSemEstoquePorEmailEmails = painelControle.PainelControleMovimentacao.NotificarProdutoSemEstoquePorEmailEmails;

                            painelControleEncontrado.PainelControleMovimentacao.NotificarVendaAberta = painelControle.PainelControleMovimentacao.NotificarVendaAberta;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarVendaAbertaPorAlerta = painelControle.PainelControleMovimentacao.NotificarVendaAbertaPorAlerta ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarVendaAbertaPorEmail = painelControle.PainelControleMovimentacao.NotificarVendaAbertaPorEmail ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarVendaAbertaPorAlertaUsuarios = painelControle.PainelControleMovimentacao.NotificarVendaAbertaPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarVendaAbertaPorEmailEmails = painelControle.PainelControleMovimentacao.NotificarVendaAbertaPorEmailEmails;

                            // The option to create purchase requests for items out of stock is
                            // paired with a nullable switch that is stored as sent.
                            painelControleEncontrado.PainelControleMovimentacao.CriarSolicitacaoCompraProdutoSemEstoque = painelControle.PainelControleMovimentacao.CriarSolicitacaoCompraProdutoSemEstoque;
                            painelControleEncontrado.PainelControleMovimentacao.CriarSolicitacaoCompraProdutoSemEstoqueUtilizarOpcaoEstoqueMinimo = painelControle.PainelControleMovimentacao.CriarSolicitacaoCompraProdutoSemEstoqueUtilizarOpcaoEstoqueMinimo ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.ProducaoExibirCodigoProduto = painelControle.PainelControleMovimentacao.ProducaoExibirCodigoProduto;

                            painelControleEncontrado.PainelControleMovimentacao.NotificarSolicitacaoCompra = painelControle.PainelControleMovimentacao.NotificarSolicitacaoCompra;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarSolicitacaoCompraDiasAposCriacao = painelControle.PainelControleMovimentacao.NotificarSolicitacaoCompraDiasAposCriacao ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarSolicitacaoCompraPorAlerta = painelControle.PainelControleMovimentacao.NotificarSolicitacaoCompraPorAlerta ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarSolicitacaoCompraPorEmail = painelControle.PainelControleMovimentacao.NotificarSolicitacaoCompraPorEmail ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarSolicitacaoCompraPorAlertaUsuarios = painelControle.PainelControleMovimentacao.NotificarSolicitacaoCompraPorAlertaUsuarios;
                            painelControleEncontrado.PainelControleMovimentacao.NotificarSolicitacaoCompraPorEmailEmails = painelControle.PainelControleMovimentacao.NotificarSolicitacaoCompraPorEmailEmails;

                            // Thermal and separate production printing options are copied as sent.
                            painelControleEncontrado.PainelControleMovimentacao.ImpressaoTermicaProducao = painelControle.PainelControleMovimentacao.ImpressaoTermicaProducao;
                            painelControleEncontrado.PainelControleMovimentacao.ImpressaoProducaoSeparado = painelControle.PainelControleMovimentacao.ImpressaoProducaoSeparado;

                            // Already checked to lie between 2 and 4, so after an update through
                            // this method the stored value stays in that range.
                            painelControleEncontrado.PainelControleMovimentacao.TabelaPrecoCasaDecimalQde = painelControle.PainelControleMovimentacao.TabelaPrecoCasaDecimalQde;

                            // Return and exchange settings and the reason prompts for cancellation
                            // and reversal are copied without checks.
                            painelControleEncontrado.PainelControleMovimentacao.TrocaDevolucaoValorPor = painelControle.PainelControleMovimentacao.TrocaDevolucaoValorPor;
                            painelControleEncontrado.PainelControleMovimentacao.TrocaDevolucaoMudarFormaPagamento = painelControle.PainelControleMovimentacao.TrocaDevolucaoMudarFormaPagamento;
                            painelControleEncontrado.PainelControleMovimentacao.PedirMotivoMovimentoCancelar = painelControle.PainelControleMovimentacao.PedirMotivoMovimentoCancelar;
                            painelControleEncontrado.PainelControleMovimentacao.PedirMotivoMovimentoEstorno = painelControle.PainelControleMovimentacao.PedirMotivoMovimentoEstorno;
                            // A null blocking limit is stored as 0, so GetJson later reports 0
                            // instead of falling back to its own default.
                            painelControleEncontrado.PainelControleMovimentacao.VendaPDVBloquearValorAcima = painelControle.PainelControleMovimentacao.VendaPDVBloquearValorAcima ?? 0;

                            // The integration flag is copied first because the branch below reads
                            // it from the stored object, not from the caller's.
                            painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWeb = painelControle.PainelControleMovimentacao.IntegrarSistemaComIPOSWeb ?? null;

                            // When the integration is on, its connection, type, quote, sale and
                            // call-centre settings are taken from the caller, and
                            // IntegrarSistemaComIPOSWebEncomenda is set to true whatever was sent.
                            // When it is off or null, all six related fields are cleared to null,
                            // so switching it off and on again means entering them anew.
                            if(painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWeb != null && painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWeb.Value)
                            {
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebRabbit = painelControle.PainelControleMovimentacao.IntegrarSistemaComIPOSWebRabbit;
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebTipo = painelControle.PainelControleMovimentacao.IntegrarSistemaComIPOSWebTipo ?? null;

                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebOrcamento = painelControle.PainelControleMovimentacao.IntegrarSistemaComIPOSWebOrcamento ?? null;
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebVenda = painelControle.PainelControleMovimentacao.IntegrarSistemaComIPOSWebVenda ?? null;
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebEncomenda = true;

                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebCallCenterTipo = painelControle.PainelControleMovimentacao.IntegrarSistemaComIPOSWebCallCenterTipo ?? null;
                            }
                            else
                            {
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebRabbit = null;
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebTipo = null;
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebOrcamento = null;
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebVenda = null;
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebEncomenda = null;
                                painelControleEncontrado.PainelControleMovimentacao.IntegrarSistemaComIPOSWebCallCenterTipo = null;
                            }

                            // Transfer options are nullable and stored as sent; a null keeps
                            // meaning not set rather than false.
                            painelControleEncontrado.PainelControleMovimentacao.TransferenciaEstoqueZero = painelControle.PainelControleMovimentacao.TransferenciaEstoqueZero ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.TransferenciaEstoqueObrigarTabelaPreco = painelControle.PainelControleMovimentacao.TransferenciaEstoqueObrigarTabelaPreco ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.TransferenciaEstoqueGerarPendencias = painelControle.PainelControleMovimentacao.TransferenciaEstoqueGerarPendencias ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.TransferenciaEstoqueEstoqueVirtual = painelControle.PainelControleMovimentacao.TransferenciaEstoqueEstoqueVirtual ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.TransferenciaEstoqueBaixaEstoqueNaAutorizacao = painelControle.PainelControleMovimentacao.TransferenciaEstoqueBaixaEstoqueNaAutorizacao ?? null;

                            // EstoqueTipo is copied directly, and GetJson reports 0 for it only
                            // when the whole movement section is missing.
                            painelControleEncontrado.PainelControleMovimentacao.EstoqueTipo = painelControle.PainelControleMovimentacao.EstoqueTipo;
                            painelControleEncontrado.PainelControleMovimentacao.EstoquePortalFornecedorEnviarNotificacao = painelControle.PainelControleMovimentacao.EstoquePortalFornecedorEnviarNotificacao ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.EstoquePortalFornecedorEnviarNotificacaoNumeros = painelControle.PainelControleMovimentacao.EstoquePortalFornecedorEnviarNotificacaoNumeros;
                            painelControleEncontrado.PainelControleMovimentacao.TransferenciaEstoqueExibirPreco = painelControle.PainelControleMovimentacao.TransferenciaEstoqueExibirPreco ?? null;

                            // Scheduled price update: a flag, file name, target price table, user
                            // list and one switch per weekday. The table and file name were
                            // required above whenever AtualizarPreco is on.
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPreco = painelControle.PainelControleMovimentacao.AtualizarPreco;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoDomingo = painelControle.PainelControleMovimentacao.AtualizarPrecoDomingo;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoNomeArquivo = painelControle.PainelControleMovimentacao.AtualizarPrecoNomeArquivo;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoPrecoID = painelControle.PainelControleMovimentacao.AtualizarPrecoPrecoID ?? null;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoQuartaFeira = painelControle.PainelControleMovimentacao.AtualizarPrecoQuartaFeira;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoQuintaFeira = painelControle.PainelControleMovimentacao.AtualizarPrecoQuintaFeira;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoSabado = painelControle.PainelControleMovimentacao.AtualizarPrecoSabado;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoSegundaFeira = painelControle.PainelControleMovimentacao.AtualizarPrecoSegundaFeira;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoSextaFeira = painelControle.PainelControleMovimentacao.AtualizarPrecoSextaFeira;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoTercaFeira = painelControle.PainelControleMovimentacao.AtualizarPrecoTercaFeira;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarPrecoUsuarios = painelControle.PainelControleMovimentacao.AtualizarPrecoUsuarios;

                            // Call-centre options. CallCenterEditarPedido and
                            // CallCenterCancelarPedido store false when the caller sends null; the
                            // rest are copied as sent.
                            painelControleEncontrado.PainelControleMovimentacao.CallCenterDeliverySelecionarLoja = painelControle.PainelControleMovimentacao.CallCenterDeliverySelecionarLoja;
                            painelControleEncontrado.PainelControleMovimentacao.CallCenterImprimir = painelControle.PainelControleMovimentacao.CallCenterImprimir;
                            painelControleEncontrado.PainelControleMovimentacao.CallCenterMostrarEstoque = painelControle.PainelControleMovimentacao.CallCenterMostrarEstoque;
                            painelControleEncontrado.PainelControleMovimentacao.CallCenterFormaEnvio = painelControle.PainelControleMovimentacao.CallCenterFormaEnvio;
                            painelControleEncontrado.PainelControleMovimentacao.CallCenterEditarPedido = painelControle.PainelControleMovimentacao.CallCenterEditarPedido ?? false;
                            painelControleEncontrado.PainelControleMovimentacao.CallCenterCancelarPedido = painelControle.PainelControleMovimentacao.CallCenterCancelarPedido ?? false;
                            painelControleEncontrado.PainelControleMovimentacao.FecharEncomendaDoPdvNaWeb = painelControle.PainelControleMovimentacao.FecharEncomendaDoPdvNaWeb;

                            // Decimal places for the other quantity fields are copied without
                            // range checks; only TabelaPrecoCasaDecimalQde is bounded.
                            painelControleEncontrado.PainelControleMovimentacao.CasaDecimalQdeProdutoComposicao = painelControle.PainelControleMovimentacao.CasaDecimalQdeProdutoComposicao;
                            painelControleEncontrado.PainelControleMovimentacao.CasaDecimalQdeAcertoAjuste = painelControle.PainelControleMovimentacao.CasaDecimalQdeAcertoAjuste;
                            painelControleEncontrado.PainelControleMovimentacao.CasaDecimalQdeBalanco = painelControle.PainelControleMovimentacao.CasaDecimalQdeBalanco;
                            painelControleEncontrado.PainelControleMovimentacao.CasaDecimalQdeTransferenciaEstoque = painelControle.PainelControleMovimentacao.CasaDecimalQdeTransferenciaEstoque;
                            painelControleEncontrado.PainelControleMovimentacao.CasaDecimalQdeColetagem = painelControle.PainelControleMovimentacao.CasaDecimalQdeColetagem;
                            painelControleEncontrado.PainelControleMovimentacao.CasaDecimalQdeProdutoCusto = painelControle.PainelControleMovimentacao.CasaDecimalQdeProdutoCusto;
                            painelControleEncontrado.PainelControleMovimentacao.CasaDecimalQdeVenda = painelControle.PainelControleMovimentacao.CasaDecimalQdeVenda;
                            painelControleEncontrado.PainelControleMovimentacao.CasaDecimalQdeEncomenda = painelControle.PainelControleMovimentacao.CasaDecimalQdeEncomenda;

                            // The service-charge switch and its product were checked together
                            // above: with the switch on, the product ID here is non-zero.
                            painelControleEncontrado.PainelControleMovimentacao.ComandaMesaTaxaServico = painelControle.PainelControleMovimentacao.ComandaMesaTaxaServico;

                            painelControleEncontrado.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID = painelControle.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID ?? null;

                            // Barcode reader use during collection is a plain option copied as
                            // sent.
                            painelControleEncontrado.PainelControleMovimentacao.ColetagemLeitorCodigoBarras = painelControle.PainelControleMovimentacao.ColetagemLeitorCodigoBarras;

                            // These three nullable options store false when the caller sends null,
                            // unlike most nullable movement options, which keep null.
                            painelControleEncontrado.PainelControleMovimentacao.CustoPorEstabelecimento = painelControle.PainelControleMovimentacao.CustoPorEstabelecimento ?? false;
                            painelControleEncontrado.PainelControleMovimentacao.AtualizarCustoProdutoProducao = painelControle.PainelControleMovimentacao.AtualizarCustoProdutoProducao ?? false;
                            painelControleEncontrado.PainelControleMovimentacao.EstornarVendaComCaixaFechado = painelControle.PainelControleMovimentacao.EstornarVendaComCaixaFechado ?? false;
                        }

                        //caso seja null
                        if (painelControleEncontrado.PainelControlePonto == null)
                        {
                            // PainelControlePonto is not in ObterPorEmpresaIncludes, and it is
                            // created here when null. The incoming PainelControlePonto is read
                            // without a null check, so it must always be sent.
                            painelControleEncontrado.PainelControlePonto = new PainelControlePonto();
                        }

                        painelControleEncontrado.PainelControlePonto.Solicitar = painelControle.PainelControlePonto.Solicitar;
                        painelControleEncontrado.PainelControlePonto.Modelo = painelControle.PainelControlePonto.Modelo;

                        // Null notification settings become false, type 0 and an empty description
                        // on the stored copy.
                        painelControleEncontrado.PainelControlePonto.EnviarPontoBatido = painelControle.PainelControlePonto.EnviarPontoBatido ?? false;
                        painelControleEncontrado.PainelControlePonto.EnviarPontoBatidoTipo = painelControle.PainelControlePonto.EnviarPontoBatidoTipo ?? (byte)0;
                        painelControleEncontrado.PainelControlePonto.EnviarPontoBatidoDescricao = painelControle.PainelControlePonto.EnviarPontoBatidoDescricao ?? "";

                        // This check runs after the copy but before SaveChanges, so a throw here
                        // still discards the update. It tests the incoming description, not the
                        // stored one just set to "". Example: EnviarPontoBatido true, type 0 and
                        // no description throws the first message; type 1 throws the second; any
                        // other type is accepted. A null type was stored as 0 just above, so it
                        // gets the first message.
                        if (painelControleEncontrado.PainelControlePonto.EnviarPontoBatido != null && painelControleEncontrado.PainelControlePonto.EnviarPontoBatido.Value && string.IsNullOrEmpty(painelControle.PainelControlePonto.EnviarPontoBatidoDescricao))
                        {
                            if (painelControleEncontrado.PainelControlePonto.EnviarPontoBatidoTipo != null && painelControleEncontrado.PainelControlePonto.EnviarPontoBatidoTipo.Value == 0)
                            {
                                throw new Exception("Configure o discord da batida de ponto");
                            }
                            else if (painelControleEncontrado.PainelControlePonto.EnviarPontoBatidoTipo != null && painelControleEncontrado.PainelControlePonto.EnviarPontoBatidoTipo.Value == 1)
                            {
                                throw new Exception("Configure o whatsapp da batida de ponto");
                            }
                        }

                        // Persists everything tracked on the context, the stored panel and any
                        // sections created above, through the SaveChanges overload that takes the
                        // user. The transaction still has to be committed below for the rows to be
                        // kept.
                        context.SaveChanges(usuario);

                        var txt_Json = json.ToString();

                        // An empty diff means no section compared as changed, and then no audit
                        // entry is written.
                        if (txt_Json != string.Empty)
                        {
                            // Fragments are joined into one JSON array: trailing commas are
                            // trimmed and brackets added. Example: if the builder holds
                            // "{a},{b},", the result is "[{a},{b}]".
                            txt_Json = "[" + txt_Json.TrimEnd(new char[] { ',' }) + "]";

                            // The audit entry records an edit of the panel screen under
                            // painelControle.ID, the ID sent by the caller rather than read from
                            // the stored row, and carries the JSON array.
                            var auditoria = auditoriaRepository.CriarAuditoria((byte) Enumerador.Seguranca.AuditoriaTipo.Edicao, "Painel de Controle", "/Configuracao/PainelControle", "/Configuracao/PainelControle", painelControle.ID.ToString(), txt_Json, usuario);

                            //Salva os dados na entidade e gera o log
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }

                    } 

                    // Reached only when every step above succeeded. It covers the update, the
                    // audit entry and, on the new-record path, whatever Novo wrote through the
                    // context.
                    transaction.Commit();

                }
                catch (Exception exception)
                {
                    // Wraps any failure in a new Exception whose message comes from
                    // Infra.Resource.InnerException.Exception. Callers get the message text but
                    // not the original exception type or stack trace.
                    throw new Exception(Infra.Resource.InnerException.Exception(exception));
                }
                finally
                {
                    // On failure the transaction is disposed without a commit, and Entity
                    // Framework rolls back an uncommitted transaction when it is disposed. The
                    // enclosing using disposes it again on exit.
                    transaction.Dispose();
                }
            }
        }


        /// <summary>
        /// Sends a test message using the given email settings, with the sender address as the only
        /// recipient. The password is passed as received, not decrypted, so the caller supplies it
        /// in plain form; EnviarEmail, by contrast, decrypts stored passwords. The port string goes
        /// through Convert.ToInt32: a non-numeric value throws FormatException, and null gives 0.
        /// </summary>
        public void TesteEmail(PainelControleGeral email)
        {

            ConfiguracaoEmail configuracaoEmail = new ConfiguracaoEmail(email.EmailConfigurarEmail, email.EmailConfigurarSenha, "Teste de Configuração - IxneLor", "Teste de Configuração de Email", email.EmailConfigurarSMTP, Convert.ToInt32(email.EmailConfigurarPorta), email.EmailConfigurarSSL, true, 100000, false);

            EmailBuilder mensagem = new EmailBuilder(configuracaoEmail);
            // The recipient is the configured address itself, with an empty display name.
            mensagem.AdicionarDestinatario(email.EmailConfigurarEmail, "");

            // Any exception raised while sending reaches the caller unchanged; nothing here
            // catches it.
            mensagem.Enviar(null);
        }

        /// <summary>
        /// Builds connection data for the company's message-broker account from the Empresa row.
        /// The result holds an AMQP URL, user, password and virtual host derived from the company's
        /// GUID and Nome, plus Nome and the inclusion and edit dates. The server host is fixed in
        /// the script. Returns null when no Empresa row has the given ID.
        /// </summary>
        public RabbitDadosViewModel GetDadosRabbitSQL(int empresaID)
        {
            // The SQL reads the GUID's 36-character text, 8-4-4-4-12 groups joined by hyphens.
            // SUBSTRING counts from 1, so start 0 with length 9 yields the first 8 characters, and
            // start 26 runs to the end, covering positions 26 to 36 (11 characters). User: those 8
            // plus 11 characters, 19 in all. Password: the 4-character groups at positions 10, 15
            // and 20, 12 in all. The virtual host is Nome lower-cased with spaces as underscores;
            // CONVERT to varchar with no length keeps at most 30 characters.
            var sql = @"
                               declare 
                                @server varchar(255)
                              
                               set @server='203.0.113.10'

                               Select 
                                   'amqp://'
                                   +SUBSTRING(convert(nvarchar(50), GUID),0,9)+SUBSTRING(convert(nvarchar(50), GUID),26,37)
                                   +':'
                                   +SUBSTRING(convert(nvarchar(50), GUID),10,4) +SUBSTRING(convert(nvarchar(50), GUID),15,4) +SUBSTRING(convert(nvarchar(50), GUID),20,4)
                                   +'@'+@server+'/'
                                   + (convert(varchar, LOWER(REPLACE(Nome,' ','_'))) COLLATE SQL_Latin1_General_Cp1251_CS_AS) Url,
                                   SUBSTRING(convert(nvarchar(50), GUID),0,9)+SUBSTRING(convert(nvarchar(50), GUID),26,37) Usuario,
                                   SUBSTRING(convert(nvarchar(50), GUID),10,4) +SUBSTRING(convert(nvarchar(50), GUID),15,4) +SUBSTRING(convert(nvarchar(50), GUID),20,4) Senha,
                                   (convert(varchar, LOWER(REPLACE(Nome,' ','_'))) COLLATE SQL_Latin1_General_Cp1251_CS_AS) vhost,
                                   Nome,
                                   inclusao,
                                   Edicao                                   
                               from 
                                Empresa 
                               where 
                                ID = @empresaID";

            // The company ID travels as a SqlParameter instead of being joined into the script.
            // ToList runs the query, and FirstOrDefault then returns the single row or null.
            return context.Database.SqlQuery<RabbitDadosViewModel>(sql, new SqlParameter("@empresaID", empresaID)).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Returns the HTML body of the template configured for the given type, reading the
        /// template ID from the section that owns it. The movement section covers sale, quote,
        /// service order, purchase order, purchase quotation and order; contract covers contract
        /// and proposal; financial covers payables and receivables; fiscal covers DFe. A
        /// type-specific message is thrown when the section, ID or template is missing. A tipo
        /// matching none of these eleven types returns an empty string.
        /// </summary>
        public string GetModeloEmail(byte tipo, Usuario usuario)
        {
            string corpoHTML = "";

            // A company with no panel at all gets one generic message rather than a type-specific
            // one.
            var painelControle = ObterPorEmpresa(usuario.EmpresaID);
            if (painelControle == null)
            {
                throw new Exception("Modelo não encontrado, Por favor configure o modelo de email no painel de controle");
            }

            // Built on the same context, so the template is read in whatever unit of work the
            // caller is in.
            var modeloEmailRepository = new ModeloEmailRepository(context);

            // Each branch checks two things: the section and ID must exist, with a null ID meaning
            // not configured, and the template row must exist. An ID of 0 has a value, so it
            // passes the first check and goes on to the lookup.
            if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.Venda)
            {
                if (painelControle.PainelControleMovimentacao == null || !painelControle.PainelControleMovimentacao.VendaModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email de venda não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.VendaModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email de venda não configurado, Por favor configure o modelo de email no painel de controle");
                }

                // Conteudo is returned as stored; no placeholders are filled in here.
                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.Orcamento)
            {
                if (painelControle.PainelControleMovimentacao == null || !painelControle.PainelControleMovimentacao.OrcamentoModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email de orçamento não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.OrcamentoModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email de orçamento não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.OrdemServico)
            {
                if (painelControle.PainelControleMovimentacao == null || !painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email de ordem de serviço não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.OrdemServicoModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email de ordem de serviço não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.PedidoCompra)
            {
                if (painelControle.PainelControleMovimentacao == null || !painelControle.PainelControleMovimentacao.PedidoCompraModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email de pedido de compra não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.PedidoCompraModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email de pedido de compra não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.CotacaoCompra)
            {
                if (painelControle.PainelControleMovimentacao == null || !painelControle.PainelControleMovimentacao.CotacaoCompraModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email de cotação de compra não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.CotacaoCompraModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email de cotação de compra não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.Encomenda)
            {
                if (painelControle.PainelControleMovimentacao == null || !painelControle.PainelControleMovimentacao.EncomendaModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email da encomenda não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleMovimentacao.EncomendaModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email da encomenda não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.Contrato)
            {
                // Contract and proposal templates live on the contract section, so a company
                // without that section fails here even if its movement section is configured.
                if (painelControle.PainelControleContrato == null || !painelControle.PainelControleContrato.ContratoModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email do contrato não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleContrato.ContratoModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email do contrato não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.Proposta)
            {
                if (painelControle.PainelControleContrato == null || !painelControle.PainelControleContrato.PropostaModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email da proposta não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleContrato.PropostaModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email da proposta não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.Contas_a_Pagar)
            {
                // Payable and receivable templates come from the financial section.
                if (painelControle.PainelControleFinanceiro == null || !painelControle.PainelControleFinanceiro.ContaPagarModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email da Conta a pagar não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleFinanceiro.ContaPagarModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email da Conta a pagar não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.Contas_a_Receber)
            {
                if (painelControle.PainelControleFinanceiro == null || !painelControle.PainelControleFinanceiro.ContaReceberModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email da Conta a receber não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleFinanceiro.ContaReceberModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email da Conta a receber não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }
            else if (tipo == (byte)Enumerador.Email.ModeloEmailTipo.DFe)
            {
                // The DFe template comes from the fiscal section, the same ID Salvar names under
                // DFeModeloEmailNome.
                if (painelControle.PainelControleFiscal == null || !painelControle.PainelControleFiscal.DFeModeloEmailID.HasValue)
                {
                    throw new Exception("Modelo de email da DF-e não configurado, Por favor configure o modelo de email no painel de controle");
                }

                var modeloEmail = modeloEmailRepository.ObterPorId(painelControle.PainelControleFiscal.DFeModeloEmailID.Value);
                if (modeloEmail == null)
                {
                    throw new Exception("Modelo de email da DF-e não configurado, Por favor configure o modelo de email no painel de controle");
                }

                corpoHTML = modeloEmail.Conteudo;
            }

            // Empty only when tipo matched no branch or when the chosen template's Conteudo was
            // itself empty; a null Conteudo comes back as null.
            return corpoHTML;
        }

        /// <summary>
        /// Builds an HTML signature from the establishment: the name in bold, then the complete
        /// CNPJ and the full address, then one line per contact phone, each ending in a &lt;br
        /// /&gt; break. Example: a name, CNPJ, address and two contacts give five lines. A null
        /// value leaves an empty line, because String.Format writes nothing for a null argument.
        /// </summary>
        public string GetAssinaturaEmail(Models.dbo.Estabelecimento estabelecimento)
        {
            string assinaturaModelo = "";
            assinaturaModelo += String.Format("<b>{0}</b><br />", estabelecimento.Nome);
            assinaturaModelo += String.Format("{0}<br />", estabelecimento.CNPJCompleto);
            assinaturaModelo += String.Format("{0}<br />", estabelecimento.EnderecoCompleto);

            // Contacts appear in the order the EstabelecimentoContato collection yields them; the
            // collection must not be null.
            foreach (var contato in estabelecimento.EstabelecimentoContato)
            {
                assinaturaModelo += String.Format("{0}<br />", contato.Telefone);
            }

            return assinaturaModelo;
        }

        /// <summary>
        /// Sends conteudo to one recipient, with the sender's establishment signature appended
        /// after three line breaks. The sending account is chosen in order: the establishment's own
        /// settings when its EmailConfigurar is true, then the company panel's general settings
        /// when enabled, and otherwise a fixed notification account. Stored passwords are decrypted
        /// with Cryptography.Descriptografar before use. Each path in anexos is attached in order;
        /// null means no attachments.
        /// </summary>
        public void EnviarEmail(string emailDestinario, string assunto, string conteudo, Usuario usuario, List<string> anexos = null)
        {
            // Read before the branch below and used only when the establishment has no email
            // settings of its own.
            var painelControle = ObterPorEmpresa(usuario.EmpresaID);

            // The signature reads usuario.Estabelecimento, so the user must have an establishment
            // loaded; the same object supplies the first choice of email settings.
            conteudo += "<br /><br /><br />";
            conteudo += this.GetAssinaturaEmail(usuario.Estabelecimento);

            // Starting value with empty settings; every branch of the if/else below replaces it
            // before sending.
            ConfiguracaoEmail configuracao = new ConfiguracaoEmail("", "", "", "", "", 1, true, false, 100000, true);

            // EmailConfigurar is nullable on the establishment, and null counts as off; a null SSL
            // flag counts as false.
            if (usuario.Estabelecimento.EmailConfigurar.HasValue && usuario.Estabelecimento.EmailConfigurar.Value)
            {
                var ssl = usuario.Estabelecimento.EmailConfigurarSSL.HasValue ? usuario.Estabelecimento.EmailConfigurarSSL.Value : false;

                // The stored port string goes through Convert.ToInt32, so a non-numeric port
                // throws FormatException before anything is sent.
                configuracao = new ConfiguracaoEmail(usuario.Estabelecimento.EmailConfigurarEmail, Cryptography.Descriptografar(usuario.Estabelecimento.EmailConfigurarSenha), assunto, conteudo, usuario.Estabelecimento.EmailConfigurarSMTP, Convert.ToInt32(usuario.Estabelecimento.EmailConfigurarPorta), ssl, true, 100000, false);
            }
            else if (painelControle != null)
            {
                // Panel settings are used only when the general section is loaded and
                // EmailConfigurar is on; otherwise the same fixed account as for a company with no
                // panel is used.
                if (painelControle.PainelControleGeral != null && painelControle.PainelControleGeral.EmailConfigurar)
                {
                    configuracao = new ConfiguracaoEmail(painelControle.PainelControleGeral.EmailConfigurarEmail, Cryptography.Descriptografar(painelControle.PainelControleGeral.EmailConfigurarSenha), assunto, conteudo, painelControle.PainelControleGeral.EmailConfigurarSMTP, Convert.ToInt32(painelControle.PainelControleGeral.EmailConfigurarPorta), painelControle.PainelControleGeral.EmailConfigurarSSL, true, 100000, false);
                }
                else
                {
                    configuracao = new ConfiguracaoEmail("notificacao@lanrovia.example", "SENHA_SMTP_AQUI", assunto, conteudo, "smtp.hostinger.com.br", 465, true, true, 100000, false);
                }
            }
            else
            {
                configuracao = new ConfiguracaoEmail("notificacao@lanrovia.example", "SENHA_SMTP_AQUI", assunto, conteudo, "smtp.hostinger.com.br", 465, true, true, 100000, false);
            }

            // The builder receives the full configuration, subject and body included, and the
            // recipient is added with an empty display name.
            EmailBuilder mensagem = new EmailBuilder(configuracao);
            mensagem.AdicionarDestinatario(emailDestinario, "");

            // A null list skips attachments. Each path is handed to AdicionarAnexo as it is, so a
            // path that cannot be read is a problem for that call, not this loop.
            if (anexos != null)
            {
                foreach (string anexo in anexos)
                {
                    mensagem.AdicionarAnexo(anexo);
                }
            }

            // Any exception from sending reaches the caller; nothing here retries or logs.
            mensagem.Enviar(null);
        }

        /// <summary>
        /// Projects panels into anonymous objects for JSON output. Every section read first checks
        /// for null and falls back to false, 0 or an empty string. The exception is
        /// TabelaPrecoCasaDecimalQde, which falls back to 2, the lowest value Salvar accepts.
        /// Related records appear as GUID text next to their numeric IDs, and several movement
        /// fields are repeated at the top level and inside PainelControleMovimentacao.
        /// </summary>
        public Object GetJson(List<PainelControle> objetos)
        {
            // Select is deferred. The projection, and any navigation it reads such as
            // CaixaOperacao or VendaClientePadrao, runs only when the result is enumerated, for
            // example during serialisation. A null objetos list throws ArgumentNullException at
            // this call, not later.
            return objetos.Select(i => new
            {
                ID = i.ID,
                GUID = i.GUID,
                Inclusao = i.InclusaoFormatado,
                Edicao = i.EdicaoFormatado,

                ParticipanteDocumentacao = i.PainelControleGeral != null ? i.PainelControleGeral.ParticipanteDocumentacao : false,
                ParticipanteEndereco = i.PainelControleGeral != null ? i.PainelControleGeral.ParticipanteEndereco : false,

                CaixaMostrarValoresFechamentoCaixa = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaMostrarValoresFechamentoCaixa : false,
                CaixaOperacaoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.CaixaOperacaoID != null ? i.PainelControleMovimentacao.CaixaOperacaoID.Value : 0,
                CaixaOperacao = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.CaixaOperacao != null ? i.PainelControleMovimentacao.CaixaOperacao.GUID.ToString() : "",
                CaixaValorMinimoDocumento = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaValorMinimoDocumento : 0,
                CaixaSincronizacaoAutomatica = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaSincronizacaoAutomatica : false,
                CaixaSincronizacaoRabbit = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaSincronizacaoRabbit : "",
                CaixaFechamentoNaoImprimirConferencia = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaFechamentoNaoImprimirConferencia : false,
                VendaComEstoqueNegativo = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.VendaComEstoqueNegativo : false,
                VendaClientePadraoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaClientePadraoID != null ? i.PainelControleMovimentacao.VendaClientePadraoID.Value : 0,
                VendaClientePadrao = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaClientePadrao != null ? i.PainelControleMovimentacao.VendaClientePadrao.GUID.ToString() : "",
                VendaSetorPadraoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaSetorPadraoID != null ? i.PainelControleMovimentacao.VendaSetorPadraoID.Value : 0,
                VendaSetorPadrao = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaSetorPadrao != null ? i.PainelControleMovimentacao.VendaSetorPadrao.GUID.ToString() : "",
                VendaPlanoContaID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaPlanoContaID != null ? i.PainelControleMovimentacao.VendaPlanoContaID.Value : 0,
                VendaPlanoConta = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaPlanoConta != null ? i.PainelControleMovimentacao.VendaPlanoConta.GUID.ToString() : "",
                VendaPrecoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaPrecoID != null ? i.PainelControleMovimentacao.VendaPrecoID.Value : 0,
                VendaPreco = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaPreco != null ? i.PainelControleMovimentacao.VendaPreco.GUID.ToString() : "",
                VendaModeloEmailID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaModeloEmailID != null ? i.PainelControleMovimentacao.VendaModeloEmailID.Value : 0,
                VendaModeloEmail = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaModeloEmail != null ? i.PainelControleMovimentacao.VendaModeloEmail.GUID.ToString() : "",
                VendaNaturezaOperacaoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaNaturezaOperacaoID != null ? i.PainelControleMovimentacao.VendaNaturezaOperacaoID.Value : 0,
                VendaNaturezaOperacao = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaNaturezaOperacao != null ? i.PainelControleMovimentacao.VendaNaturezaOperacao.GUID.ToString() : "",

                PainelControleGeral = new
                {
                    GUID = i.PainelControleGeral != null ? i.PainelControleGeral.GUID.ToString() : "",
                    ParticipanteDocumentacao = i.PainelControleGeral != null && i.PainelControleGeral.ParticipanteDocumentacao,
                    ParticipanteEndereco = i.PainelControleGeral != null && i.PainelControleGeral.ParticipanteEndereco,
                    ParticipanteContatoCelular = i.PainelControleGeral != null && i.PainelControleGeral.ParticipanteContatoCelular,
                    ParticipanteContatoEmail = i.PainelControleGeral != null && i.PainelControleGeral.ParticipanteContatoEmail,
                    ParticipanteContatoTelefone = i.PainelControleGeral != null && i.PainelControleGeral.ParticipanteContatoTelefone,
                    EmailConfigurar = i.PainelControleGeral != null && i.PainelControleGeral.EmailConfigurar,
                    EmailConfigurarSMTP = i.PainelControleGeral != null ? i.PainelControleGeral.EmailConfigurarSMTP : "",
                    EmailConfigurarPorta = i.PainelControleGeral != null ? i.PainelControleGeral.EmailConfigurarPorta : "",
                    EmailConfigurarEmail = i.PainelControleGeral != null ? i.PainelControleGeral.EmailConfigurarEmail : ""
                },

                PainelControleContrato = new
                {
                    GUID = i.PainelControleContrato != null ? i.PainelControleContrato.GUID.ToString() : "",
                    IntegradoComFinanceiro = i.PainelControleContrato != null && i.PainelControleContrato.IntegradoComFinanceiro,
                    TrabalhaComAditivo = i.PainelControleContrato != null && i.PainelControleContrato.TrabalhaComAditivo,
                    ContratoModeloEmailID = i.PainelControleContrato != null && i.PainelControleContrato.ContratoModeloEmailID != null ? i.PainelControleContrato.ContratoModeloEmailID.Value : 0,
                    PropostaModeloEmailID = i.PainelControleContrato != null && i.PainelControleContrato.PropostaModeloEmailID != null ? i.PainelControleContrato.PropostaModeloEmailID.Value : 0
                },

                PainelControleFinanceiro = new
                {
                    GUID = i.PainelControleFinanceiro != null ? i.PainelControleFinanceiro.GUID.ToString() : "",
                    ContaPagarModeloEmailID = i.PainelControleFinanceiro != null && i.PainelControleFinanceiro.ContaPagarModeloEmailID != null ? i.PainelControleFinanceiro.ContaPagarModeloEmailID.Value : 0,
                    ContaReceberModeloEmailID = i.PainelControleFinanceiro != null && i.PainelControleFinanceiro.ContaReceberModeloEmailID != null ? i.PainelControleFinanceiro.ContaReceberModeloEmailID.Value : 0
                },

                PainelControleFiscal = new
                {
                    GUID = i.PainelControleFiscal != null ? i.PainelControleFiscal.GUID.ToString() : "",
                    DFeModeloEmailID = i.PainelControleFiscal != null && i.PainelControleFiscal.DFeModeloEmailID != null ? i.PainelControleFiscal.DFeModeloEmailID.Value : 0
                },

                PainelControleMovimentacao = new
                {
                    GUID = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.GUID.ToString() : "",
                    CaixaMostrarValoresFechamentoCaixa = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaMostrarValoresFechamentoCaixa : false,
                    CaixaOperacaoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.CaixaOperacaoID != null ? i.PainelControleMovimentacao.CaixaOperacaoID.Value : 0,
                    CaixaOperacao = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.CaixaOperacao != null ? i.PainelControleMovimentacao.CaixaOperacao.GUID.ToString() : "",
                    CaixaValorMinimoDocumento = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaValorMinimoDocumento : 0,
                    CaixaMostrarTotaisCaixa = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaMostrarTotaisCaixa : false,
                    CaixaSincronizacaoAutomatica = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaSincronizacaoAutomatica : false,
                    CaixaSincronizacaoRabbit = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaSincronizacaoRabbit : "",
                    CaixaSincronizacaoRabbitPor = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor : 0,
                    CaixaEstornarVendasConferencia = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaEstornarVendasConferencia : false,
                    CaixaFechamentoNaoImprimirConferencia = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaFechamentoNaoImprimirConferencia : false,
                    CaixaWebSoDaBaixaEmDinheiro = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaWebSoDaBaixaEmDinheiro : false,                
                    CaixaMostrarTotaisTEF = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.CaixaMostrarTotaisTEF : false,
                    CaixaSolicitarCPF = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.CaixaSolicitarCPF != null ? i.PainelControleMovimentacao.CaixaSolicitarCPF.Value : false,
                    CaixaEstornarPagamentoOutroCaixa = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.CaixaEstornarPagamentoOutroCaixa != null ? i.PainelControleMovimentacao.CaixaEstornarPagamentoOutroCaixa.Value : false,
                    EtiquetaProduto = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EtiquetaProduto : 0,
                    EstoqueTipo = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EstoqueTipo : 0,
                    CompraFornecedorPadraoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.CompraFornecedorPadraoID != null ? i.PainelControleMovimentacao.CompraFornecedorPadraoID.Value : 0,
                    CompraPlanoContaID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.CompraPlanoContaID != null ? i.PainelControleMovimentacao.CompraPlanoContaID.Value : 0,
                    CompraCentroResultadoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.CompraCentroResultadoID != null ? i.PainelControleMovimentacao.CompraCentroResultadoID.Value : 0,
                    VendaComEstoqueNegativo = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.VendaComEstoqueNegativo : false,
                    VendaClientePadraoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaClientePadraoID != null ? i.PainelControleMovimentacao.VendaClientePadraoID.Value : 0,
                    VendaClientePadrao = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaClientePadrao != null ? i.PainelControleMovimentacao.VendaClientePadrao.GUID.ToString() : "",
                    VendaSetorPadraoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaSetorPadraoID != null ? i.PainelControleMovimentacao.VendaSetorPadraoID.Value : 0,
                    VendaSetorPadrao = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaSetorPadrao != null ? i.PainelControleMovimentacao.VendaSetorPadrao.GUID.ToString() : "",
                    VendaPlanoContaID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaPlanoContaID != null ? i.PainelControleMovimentacao.VendaPlanoContaID.Value : 0,
                    VendaPlanoConta = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaPlanoConta != null ? i.PainelControleMovimentacao.VendaPlanoConta.GUID.ToString() : "",
                    VendaPrecoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaPrecoID != null ? i.PainelControleMovimentacao.VendaPrecoID.Value : 0,
                    VendaPreco = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaPreco != null ? i.PainelControleMovimentacao.VendaPreco.GUID.ToString() : "",
                    VendaModeloEmailID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaModeloEmailID != null ? i.PainelControleMovimentacao.VendaModeloEmailID.Value : 0,
                    VendaModeloEmail = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaModeloEmail != null ? i.PainelControleMovimentacao.VendaModeloEmail.GUID.ToString() : "",
                    VendaNaturezaOperacaoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaNaturezaOperacaoID != null ? i.PainelControleMovimentacao.VendaNaturezaOperacaoID.Value : 0,
                    VendaNaturezaOperacao = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaNaturezaOperacao != null ? i.PainelControleMovimentacao.VendaNaturezaOperacao.GUID.ToString() : "",
                    VendaSequencialDiario = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.VendaSequencialDiario : false,
                    VendaProdutoComPrecoZero = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.VendaProdutoComPrecoZero : false,
                    VendaExibirSenhaImpressao = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.VendaExibirSenhaImpressao : false,
                    VendaEmissaoFechamento = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.VendaEmissaoFechamento : false,
                    VendaPerguntarImprimirContaAssinada = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.VendaPerguntarImprimirContaAssinada : false,
                    VendaEditarVendedor = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.VendaEditarVendedor : false,
                    VendaNaoImprimirTEF = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.VendaNaoImprimirTEF : false,
                    OrcamentoModeloEmailID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.OrcamentoModeloEmailID != null ? i.PainelControleMovimentacao.OrcamentoModeloEmailID.Value : 0,
                    OrcamentoModeloEmail = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.OrcamentoModeloEmail != null ? i.PainelControleMovimentacao.OrcamentoModeloEmail.GUID.ToString() : "",
                    OrcamentoSequencialDiario = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.OrcamentoSequencialDiario : false,
                    EncomendaModeloEmailID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.EncomendaModeloEmailID != null ? i.PainelControleMovimentacao.EncomendaModeloEmailID.Value : 0,
                    EncomendaSequencialDiario = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EncomendaSequencialDiario : false,
                    EncomendaBairroPorEstabelecimento = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EncomendaBairroPorEstabelecimento : false,
                    EncomendaExibirSenhaImpressao = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EncomendaExibirSenhaImpressao : false,
                    EncomendaImportarEmAberto = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EncomendaImportarEmAberto : false,
                    EncomendaIniciarEmProducao = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EncomendaIniciarEmProducao : false,
                    EncomendaNaoImprimirEmProducaoExclusao = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EncomendaNaoImprimirEmProducaoExclusao : false,
                    EncomendaVendedorDefault = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.EncomendaVendedorDefault != null ? i.PainelControleMovimentacao.EncomendaVendedorDefault.GUID.ToString() : "",
                    EncomendaMarketPlaceProdutoFrete = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFrete : false,
                    EncomendaMarketPlaceProdutoDefault = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefault != null ? i.PainelControleMovimentacao.EncomendaMarketPlaceProdutoDefault.GUID.ToString() : "",
                    EncomendaMarketPlaceProdutoFreteObjeto = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteObjeto != null ? i.PainelControleMovimentacao.EncomendaMarketPlaceProdutoFreteObjeto.GUID.ToString() : "",
                    EncomendaMarketPlaceFormaPagamentoDefault = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefault != null ? i.PainelControleMovimentacao.EncomendaMarketPlaceFormaPagamentoDefault.GUID.ToString() : "",
                    EncomendaPorDistancia = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.EncomendaPorDistancia : false,
                    OrdemServicoPrecoID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.OrdemServicoPrecoID != null ? i.PainelControleMovimentacao.OrdemServicoPrecoID.Value : 0,
                    OrdemServicoModeloEmailID = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.OrdemServicoModeloEmailID != null ? i.PainelControleMovimentacao.OrdemServicoModeloEmailID.Value : 0,
                    OrdemServicoSequencialDiario = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.OrdemServicoSequencialDiario : false,
                    VersaoMobile = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VersaoMobile != null ? i.PainelControleMovimentacao.VersaoMobile : false,
                    ProducaoExibirCodigoProduto = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.ProducaoExibirCodigoProduto : false,
                    IntegrarSistemaComIPOSWeb = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.IntegrarSistemaComIPOSWeb != null ? i.PainelControleMovimentacao.IntegrarSistemaComIPOSWeb : false,
                    IntegrarSistemaComIPOSWebEncomenda = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.IntegrarSistemaComIPOSWebEncomenda != null ? i.PainelControleMovimentacao.IntegrarSistemaComIPOSWebEncomenda : false,
                    IntegrarSistemaComIPOSWebOrcamento = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.IntegrarSistemaComIPOSWebOrcamento != null ? i.PainelControleMovimentacao.IntegrarSistemaComIPOSWebOrcamento : false,
                    IntegrarSistemaComIPOSWebVenda = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.IntegrarSistemaComIPOSWebVenda != null ? i.PainelControleMovimentacao.IntegrarSistemaComIPOSWebVenda : false,
                    IntegrarSistemaComIPOSWebRabbit = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.IntegrarSistemaComIPOSWebRabbit : "",
                    IntegrarSistemaComIPOSWebTipo = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.IntegrarSistemaComIPOSWebTipo != null ? i.PainelControleMovimentacao.IntegrarSistemaComIPOSWebTipo : 0,
                    ImpressaoTermicaProducao = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.ImpressaoTermicaProducao : 0,
                    ImpressaoProducaoSeparado = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.ImpressaoProducaoSeparado : false,
                    TabelaPrecoCasaDecimalQde = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.TabelaPrecoCasaDecimalQde : 2,
                    TrocaDevolucaoValorPor = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.TrocaDevolucaoValorPor != null ? i.PainelControleMovimentacao.TrocaDevolucaoValorPor.Value : (byte)0,
                    TrocaDevolucaoMudarFormaPagamento = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.TrocaDevolucaoMudarFormaPagamento : false,
                    PedirMotivoMovimentoCancelar = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.PedirMotivoMovimentoCancelar : false,
                    PedirMotivoMovimentoEstorno = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.PedirMotivoMovimentoEstorno : false,
                    VendaPDVBloquearValorAcima = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.VendaPDVBloquearValorAcima != null ? i.PainelControleMovimentacao.VendaPDVBloquearValorAcima.Value : 0,
                    ComandaMesaTaxaServico = i.PainelControleMovimentacao != null ? i.PainelControleMovimentacao.ComandaMesaTaxaServico : false,
                    ComandaMesaTaxaServicoProduto = i.PainelControleMovimentacao != null && i.PainelControleMovimentacao.ComandaMesaTaxaServicoProduto != null ? i.PainelControleMovimentacao.ComandaMesaTaxaServicoProduto.GUID.ToString() : ""
                }
            });
        }
    }
}
