/*
 * Reads and writes device records (Dispositivo) through an Entity Framework context. It offers
 * company-scoped queries, a validating insert/update in Salvar, narrow updates that running
 * machines report, soft delete with recovery, and a flat projection for serialisation. Salvar is
 * the main write path. It normalises and checks the incoming device by type and feature flags,
 * checks permission and license counts for new devices, and for existing ones copies fields onto
 * the stored entity and reconciles six child collections. All of that runs inside one database
 * transaction. The machine-report methods update version and hardware data and set Sincronizar,
 * and several one-field setters swallow every exception. The queries return deferred sequences
 * over the shared context, so they run only when enumerated.
 */
using Models;
using Models.Configuracao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using Infra;
using Infra.Resource;
using ViewModels.Componente;
using System.Data.SqlClient;
using Repository.Seguranca;
using Models.Financeiro;
using Repository.Gerencia;
using Models.Gerencia;
using System.Data.Entity;
using Infra.Security;
using ViewModels.Configuracao;

namespace Repository.Configuracao
{
    /// <summary>
    /// Takes the context field and the ObterPorId and Novo helpers from
    /// GenericRepository&lt;Dispositivo&gt;. Every method here shares that one context, so devices
    /// read without AsNoTracking stay tracked and are written by the next save on it.
    /// </summary>
    public class DispositivoRepository : GenericRepository<Dispositivo>
    {
        /// <summary>
        /// The context is handed to the base class, which exposes it as the context field used by
        /// every method below.
        /// </summary>
        public DispositivoRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Active devices (Status.Ativo) of one company, sorted by Nome. AsNoTracking means edits
        /// made to the returned objects are not picked up by a later save on this context.
        /// </summary>
        public IEnumerable<Dispositivo> GetPorEmpresa(int empresaId)
        {
            return context.Dispositivo.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Status == Status.Ativo).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Active devices of the company that have APIHospedar set. There is no OrderBy, so the
        /// order is whatever the database returns. Results are untracked.
        /// </summary>
        public IEnumerable<Dispositivo> GetPorEmpresaAPI(int empresaId)
        {
            return context.Dispositivo.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.APIHospedar && w.Status == Status.Ativo);
        }

        /// <summary>
        /// Filters on the Ativo flag rather than Status, and only on the exact type given.
        /// Identificacao must be empty or "1"; Salvar writes "1" on insert and on deactivation. So
        /// rows whose identification was replaced by SalvarDispositivo, or by a Salvar call with
        /// validaAutorizacoes false, are left out. Results are tracked.
        /// </summary>
        public IEnumerable<Dispositivo> GetPorEmpresaPorEstabelecimentoAtivoSemMaquina(int empresaId, long estabelecimentoId, byte tipo)
        {
            return context.Dispositivo.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.Ativo && (w.Identificacao == "" || w.Identificacao == "1") && w.Tipo == tipo).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Every device of the establishment whatever its Status or Ativo flag, including
        /// soft-deleted ones, sorted by name. Results are tracked.
        /// </summary>
        public IEnumerable<Dispositivo> GetPorEmpresaPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.Dispositivo.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Active (Status.Ativo) devices of the company with the given type byte, sorted by name
        /// and untracked.
        /// </summary>
        public IEnumerable<Dispositivo> GetPorEmpresaPorTipo(int empresaId, byte tipo)
        {
            return context.Dispositivo.AsNoTracking().Where(f => f.EmpresaID == empresaId && f.Status == Status.Ativo && f.Tipo == tipo).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Returns the first device with the Ativo flag set for this establishment and type, or
        /// null when none match. There is no OrderBy, so with several matches which row comes back
        /// is not fixed by this code.
        /// </summary>
        public Dispositivo GetPorEmpresaPorEstabelecimentoTipo(int empresaId, long estabelecimentoId, byte tipo)
        {
            return context.Dispositivo.FirstOrDefault(f => f.EmpresaID == empresaId && f.EstabelecimentoID == estabelecimentoId && f.Ativo && f.Tipo == tipo);
        }

        /// <summary>
        /// Finds one device by establishment, type, identification and computer name, with no Ativo
        /// or Status filter. Returns null when nothing matches.
        /// </summary>
        public Dispositivo GetPorIdentificacaoNomeComputadorNome(int empresaId, long estabelecimentoId, string identificacao, string computadorNome, byte tipo)
        {
            // The lookup compares against the encoded form of the identification, so callers pass
            // the plain value and it is encoded here before the query.
            identificacao = Cryptography.Codificar(identificacao);

            return context.Dispositivo.FirstOrDefault(f => f.EmpresaID == empresaId && f.EstabelecimentoID == estabelecimentoId && f.Tipo == tipo && f.Identificacao == identificacao && f.ComputadorNome == computadorNome);            
        }

        /// <summary>
        /// ImpressaoTipo 2 is the print mode for which Salvar requires ImpressoraLX300Caminho.
        /// There is no status filter, so inactive and deleted devices with that mode are included
        /// too.
        /// </summary>
        public IEnumerable<Dispositivo> ObterTodosComImpressoraLX300(int empresaId, long estabelecimentoId)
        {
            return context.Dispositivo.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.ImpressaoTipo == 2);
        }

        /// <summary>
        /// Builds combo-box entries for every device of the company, including inactive and
        /// soft-deleted ones, sorted by the projected name.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterComboBox(int empresaId)
        {
            return context.Dispositivo.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID()
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Inserts when dispositivo.ID is 0 and updates otherwise. validacoesLicencas turns off the
        /// license count on insert. validaAutorizacoes turns off the permission checks, and on
        /// update it also lets Identificacao and VersaoAtual come from the input and sets
        /// Sincronizar. validaInformacoes turns off the front-cash uniqueness check. The
        /// normalising steps write to the passed object, so it may be changed even when the call
        /// throws.
        /// </summary>
        public void Salvar(Dispositivo dispositivo, Usuario usuario, bool validacoesLicencas = true, bool validaAutorizacoes = true, bool validaInformacoes = true)
        {
            // Both branches run inside this transaction. It is committed only after every check
            // and save succeeds, so an exception leaves it uncommitted and disposal rolls it back.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    #region Validacoes
                    // Checks run top to bottom and the first failing one throws. A caller with
                    // several bad fields sees only the first message.
                    if (string.IsNullOrEmpty(dispositivo.Nome))
                        throw new Exception("Campo Nome Obrigatório");

                    if (dispositivo.EstabelecimentoID == 0)
                        throw new Exception("Campo Estabelecimento Obrigatório");

                    // A device may not name itself as its DFe device; the ID and DispositivoDFeID
                    // are compared before any save.
                    if (dispositivo.DispositivoDFeID == dispositivo.ID)
                        throw new Exception("Dispositivo DFe não pode ser o mesmo que o Dispositivo");

                    // Tipo 0 means no type was chosen. Each known type then gets its own rules.
                    // Types with no branch here, such as FrenteCaixaMobile or IStock, go straight
                    // on to the shared rules below.
                    if (dispositivo.Tipo == 0)
                        throw new Exception("Campo Tipo Obrigatório");
                    else if(dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.ApiIntegracao)
                    {
                        if (string.IsNullOrEmpty(dispositivo.APIEndereco))
                            throw new Exception("Endereço da API Obrigatório");

                        // An API integration device never keeps a front cash or pre-sale mode.
                        // Because PreVenda is cleared here, the shared pre-sale rule further down
                        // has nothing left to do for this type.
                        dispositivo.FrenteCaixaID = null;
                        dispositivo.PreVenda = false;

                        // A printer is demanded only when ConferenciaAposIntegrar is on; a null or
                        // 0 ImpressoraID both count as missing.
                        if (dispositivo.ConferenciaAposIntegrar && (!dispositivo.ImpressoraID.HasValue || dispositivo.ImpressoraID.Value == 0))
                            throw new Exception("Campo Impressora Obrigatório");

                        // Automatic sale finishing needs a target device; null and 0 both fail the
                        // check.
                        if (dispositivo.FinalizarVendaAutomatico && (!dispositivo.FinalizarVendaAutomaticoDispositivoID.HasValue || dispositivo.FinalizarVendaAutomaticoDispositivoID.Value == 0))
                            throw new Exception("Campo Dispositivo automático Obrigatório");
                    }
                    else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.PDV)
                    {
                        // With API on, the name and path are required. With it off they are
                        // blanked, so values left from an earlier setup are not copied onto the
                        // stored entity during an update.
                        if (dispositivo.API)
                        {
                            if (string.IsNullOrEmpty(dispositivo.APINome))
                                throw new Exception("Nome do API Obrigatório");

                            if (string.IsNullOrEmpty(dispositivo.APICaminho))
                                throw new Exception("Caminho do API Obrigatório");
                        }
                        else
                        {
                            dispositivo.APINome = "";
                            dispositivo.APICaminho = "";
                        }

                        // A PDV that hosts the API needs an address. One that neither hosts nor
                        // uses pre-sale keeps APIEndereco and EquipamentoCFeID untouched. A
                        // non-hosting pre-sale PDV has both cleared.
                        if (dispositivo.APIHospedar)
                        {
                            if (string.IsNullOrEmpty(dispositivo.APIEndereco))
                                throw new Exception("Endereço da API Obrigatório");
                        }
                        else
                        {                            
                            if (dispositivo.PreVenda)
                            {
                                dispositivo.APIEndereco = "";
                                dispositivo.EquipamentoCFeID = null;
                            }
                        }

                        // A display that is turned on must have an address; an empty string fails
                        // the same as null.
                        if (dispositivo.Display && string.IsNullOrEmpty(dispositivo.DisplayEndereco))
                            throw new Exception("Digite o endereço do Display");

                        // Null is treated the same as false and needs nothing. True requires both
                        // a front cash and a destination account. These checks run before the
                        // shared pre-sale rule further down clears FrenteCaixaID.
                        if (dispositivo.UtilizarParaRecebimentoOnline != null)
                        {
                            if (dispositivo.UtilizarParaRecebimentoOnline.Value)
                            {
                                if (dispositivo.FrenteCaixaID == null)
                                    throw new Exception("Para recebimento online, esse dispositivo precisa ter um frente de caixa");

                                if (dispositivo.ContaFinanceiroDestinoID == null)
                                    throw new Exception("Para recebimento online, esse dispositivo ter uma conta financeira destino");
                            }
                        }
                    }
                    else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.Balanca)
                    {
                        // A scale device needs an API address, a weighed product (null or 0 both
                        // count as missing), the Balanca flag on and a BalancaModelo chosen.
                        if (string.IsNullOrEmpty(dispositivo.APIEndereco))
                            throw new Exception("Endereço da API Obrigatório");

                        if (dispositivo.ProdutoID == null || dispositivo.ProdutoID.Value == 0)
                            throw new Exception("Produto Peso Obrigatório");

                        // Only Modelo 1 requires a printer. Any other model value drops
                        // ImpressoraID, so a printer left from a previous model is not kept.
                        if (dispositivo.Modelo == 1)
                        {
                            if (!dispositivo.ImpressoraID.HasValue || dispositivo.ImpressoraID.Value == 0)
                                throw new Exception("Impressora Obrigatório");
                        }
                        else
                        {
                            dispositivo.ImpressoraID = null;
                        }

                        if (!dispositivo.Balanca)
                            throw new Exception("Configuração da Balança Obrigatório");

                        if (dispositivo.BalancaModelo == null)
                            throw new Exception("Modelo da Balança Obrigatório");

                    }
                    else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.SelfCheckout)
                    {
                        // Self-checkout needs an address, a front cash, a destination account and
                        // a password, each with null or 0 treated as missing.
                        if (string.IsNullOrEmpty(dispositivo.APIEndereco))
                            throw new Exception("Endereço da API Obrigatório");

                        if (!dispositivo.FrenteCaixaID.HasValue || dispositivo.FrenteCaixaID.Value == 0)
                            throw new Exception("Frente de caixa Obrigatório");

                        if (!dispositivo.ContaFinanceiroDestinoID.HasValue || dispositivo.ContaFinanceiroDestinoID.Value == 0)
                            throw new Exception("Conta Financeira Destino Obrigatório");

                        if (string.IsNullOrEmpty(dispositivo.Senha))
                            throw new Exception("Senha Obrigatório");

                        // At least one of card or cash must be accepted; AceitaPix alone does not
                        // meet this rule.
                        if (!dispositivo.AceitaCartao && !dispositivo.AceitaDinheiro)
                            throw new Exception("Selecione Aceita Cartão ou Dinheiro, pelo menos uma opção é obrigatória");
                    }

                    // Runs for every type after the type rules: a pre-sale device never keeps a
                    // front cash. This also means pre-sale devices skip the front-cash uniqueness
                    // check below, since FrenteCaixaID is null by then.
                    if (dispositivo.PreVenda)
                        dispositivo.FrenteCaixaID = null;

                    // PDV devices are always saved with Local off, whatever the input says.
                    if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.PDV)
                        dispositivo.Local = false;

                    // Each optional feature below follows one pattern. When the flag is on, its
                    // fields are required; when it is off, they are blanked so a stale name or
                    // path is not stored.
                    if (dispositivo.VerificaServicoSQLServer)
                    {
                        if (string.IsNullOrEmpty(dispositivo.VerificaServicoSQLServerNome))
                            throw new Exception("Serviço SQL Server Obrigatório");
                    }
                    else
                        dispositivo.VerificaServicoSQLServerNome = "";

                    // The sync tool needs both a name and a path when enabled; both are emptied
                    // when it is off.
                    if (dispositivo.Sincronizador)
                    {
                        if (string.IsNullOrEmpty(dispositivo.SincronizadorNome))
                            throw new Exception("Nome do Sincronizador Obrigatório");

                        if (string.IsNullOrEmpty(dispositivo.SincronizadorCaminho))
                            throw new Exception("Caminho do Sincronizador Obrigatório");
                    }
                    else
                    {
                        dispositivo.SincronizadorNome = "";
                        dispositivo.SincronizadorCaminho = "";
                    }

                    // The integrator needs only a path; it is emptied when the flag is off.
                    if (dispositivo.Integrador)
                    {
                        if (string.IsNullOrEmpty(dispositivo.IntegradorCaminho))
                            throw new Exception("Caminho do Integrador Obrigatório");
                    }
                    else
                        dispositivo.IntegradorCaminho = "";

                    // When simple production is off the printer reference is set to null, so the
                    // stored device drops it on update.
                    if (dispositivo.ProducaoSimples)
                    {
                        // An unset printer is rejected. Null and 0 both count as missing.
                        if (!dispositivo.ProducaoSimplesImpressoraID.HasValue || dispositivo.ProducaoSimplesImpressoraID.Value == 0)
                            throw new Exception("Impressora Produção Obrigatório");
                    }
                    else
                        dispositivo.ProducaoSimplesImpressoraID = null;

                    // ImpressaoTipo 1 turns off the three print prompts and clears the LX300 path.
                    // ImpressaoTipo 2 requires that path. Any other value only clears the path.
                    if (dispositivo.ImpressaoTipo == 1)
                    {
                        dispositivo.ImprimirAposCriarUmaVendaAberta = false;
                        dispositivo.PerguntarSeQuerImprimir = false;
                        dispositivo.VisualizarAntesDeImprimir = false;
                        dispositivo.ImpressoraLX300Caminho = "";
                    }
                    else if (dispositivo.ImpressaoTipo == 2)
                    {
                        if (string.IsNullOrEmpty(dispositivo.ImpressoraLX300Caminho))
                            throw new Exception("Configure a impressora LX300");
                    }
                    else
                        dispositivo.ImpressoraLX300Caminho = "";

                    // Turned off when validaInformacoes is false, which lets callers save several
                    // devices sharing one front cash.
                    if (validaInformacoes)
                    {
                        // The front cash must be unique within the user's company, checked against
                        // every other device whatever its status. Example: saving device 7 with
                        // FrenteCaixaID 3 while device 5 also holds 3 throws. Device 7's own
                        // stored row is skipped by the ID test. The company comes from usuario,
                        // not from the device.
                        if (dispositivo.FrenteCaixaID.HasValue && dispositivo.FrenteCaixaID.Value != 0)
                        {
                            if (context.Dispositivo.AsNoTracking().FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.ID != dispositivo.ID && f.FrenteCaixaID != null && f.FrenteCaixaID.Value == dispositivo.FrenteCaixaID.Value) != null)
                                throw new Exception("Já existe dispositivo cadastrado com esse frente de caixa");
                        }
                    }
                    #endregion

                    // One AutorizacaoRepository on the same context serves both the insert and the
                    // update permission checks.
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    // An ID of 0 marks a new device; any other ID is loaded and updated through
                    // ObterPorId.
                    if (dispositivo.ID == 0)
                    {
                        // Permission is checked by route string against the user's permission
                        // group. The insert route differs from the edit route used in the update
                        // branch.
                        if (validaAutorizacoes)
                        {
                            //Verificar se usuario tem autorizacao
                            if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Dispositivo/Novo"))
                                throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The password is encoded only when one was given; an empty or null
                        // password is stored as it arrived.
                        if (!string.IsNullOrEmpty(dispositivo.Senha))
                            dispositivo.Senha = Cryptography.Codificar(dispositivo.Senha);

                        // Counts the company's devices of this type with the Ativo flag, whatever
                        // their Status, then adds one for the device being created and compares
                        // with the licensed amount. Example: with 2 active PDVs and
                        // GetPDVDesktopQtde returning 2, the count becomes 3 and 3 > 2 throws. A
                        // license of 3 lets the insert through.
                        if (validacoesLicencas)
                        {
                            int quantidadePosDispositivo = context.Dispositivo.AsNoTracking().Count(f => f.Ativo && f.EmpresaID == usuario.EmpresaID && f.Tipo == dispositivo.Tipo);

                            LicencaRepository licencaRepository = new LicencaRepository(context);

                            // Stays 0 for any type without a branch below. With license checks on,
                            // a new device of such a type is always refused, because 1 > 0.
                            var quantidadeLicencaAtivaAtual = 0;
                            if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.PDV)
                            {
                                quantidadeLicencaAtivaAtual = licencaRepository.GetPDVDesktopQtde(usuario.EmpresaID);
                            }
                            else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.FrenteCaixaMobile)
                            {
                                quantidadeLicencaAtivaAtual = licencaRepository.GetPDVMobileQtde(usuario.EmpresaID);
                            }
                            else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.Balanca)
                            {
                                quantidadeLicencaAtivaAtual = licencaRepository.GetPDVBalancaQtde(usuario.EmpresaID);
                            }
                            else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.ApiIntegracao)
                            {
                                quantidadeLicencaAtivaAtual = licencaRepository.GetPDVIntegradorQtde(usuario.EmpresaID);
                            }
                            else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.SelfCheckout)
                            {
                                quantidadeLicencaAtivaAtual = licencaRepository.GetPDVAutoAtendimentoQtde(usuario.EmpresaID);
                            }
                            else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.IStock)
                            {
                                quantidadeLicencaAtivaAtual = licencaRepository.GetIStockQtde(usuario.EmpresaID);
                            }
                            else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.SincronizadorNuvem)
                            {
                                // The two cloud types get a fixed limit of 100 instead of a
                                // license lookup.
                                quantidadeLicencaAtivaAtual = 100;
                            }
                            else if (dispositivo.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.APINuvem)
                            {
                                quantidadeLicencaAtivaAtual = 100;
                            }

                            quantidadePosDispositivo = quantidadePosDispositivo + 1;

                            // The message shows the count including the device being added, next
                            // to the licensed quantity.
                            if (quantidadePosDispositivo > quantidadeLicencaAtivaAtual)
                                throw new Exception(string.Format("Quantidade de licenças ativas {0} é maior que a quantidade de licenças desta empresa {1}", quantidadePosDispositivo, quantidadeLicencaAtivaAtual));
                        }

                        //INSERIR
                        dispositivo.EmpresaID = usuario.EmpresaID;
                        // A new device always starts with Identificacao "1", whatever was sent,
                        // and its company is taken from the user just above rather than from the
                        // input.
                        dispositivo.Identificacao = "1";
                        // Novo comes from the base class and receives the user too. This branch
                        // makes no SaveChanges call of its own before the commit below.
                        Novo(dispositivo, usuario);
                    }
                    else
                    {
                        // Editing uses its own permission route, checked only when
                        // validaAutorizacoes is true.
                        if (validaAutorizacoes)
                        {
                            //Verificar se usuario tem autorizacao
                            if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Dispositivo/Editar"))
                                throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        //ATUALIZAR
                        var entity = ObterPorId(dispositivo.ID);
                        // Copies fields one by one onto the stored entity instead of attaching the
                        // input. Any field not listed keeps its stored value, including EmpresaID,
                        // GUID, SO, CPU, Memoria, UltimoMovimento, the update-pending flags and
                        // the PDV filter fields.
                        entity.Nome = dispositivo.Nome;
                        entity.Apelido = dispositivo.Apelido;
                        entity.APIEndereco = dispositivo.APIEndereco;
                        entity.APIHospedar = dispositivo.APIHospedar;
                        entity.APIVersao = dispositivo.APIVersao;
                        entity.Ativo = dispositivo.Ativo;
                        entity.Balanca = dispositivo.Balanca;
                        entity.Tipo = dispositivo.Tipo;
                        entity.BalancaLerPeso = dispositivo.BalancaLerPeso;
                        entity.BalancaBitsDados = dispositivo.BalancaBitsDados ?? null;
                        entity.BalancaModelo = dispositivo.BalancaModelo ?? null;
                        entity.BalancaParidade = dispositivo.BalancaParidade ?? null;
                        entity.BalancaPortaSerial = dispositivo.BalancaPortaSerial ?? null;
                        entity.BalancaBitsParada = dispositivo.BalancaBitsParada ?? null;
                        entity.BalancaBitsPorSegundo = dispositivo.BalancaBitsPorSegundo ?? null;
                        entity.ComputadorNome = dispositivo.ComputadorNome;
                        entity.DispositivoDFeID = dispositivo.DispositivoDFeID ?? null;
                        entity.EquipamentoCFeID = dispositivo.EquipamentoCFeID ?? null;
                        entity.EstabelecimentoID = dispositivo.EstabelecimentoID;
                        entity.ExportarParaNuvem = dispositivo.ExportarParaNuvem;
                        entity.ExportarParaNuvemConfirmar = dispositivo.ExportarParaNuvemConfirmar;
                        entity.FrenteCaixaID = dispositivo.FrenteCaixaID ?? null;
                        entity.ImpressaoTipo = dispositivo.ImpressaoTipo;
                        entity.ImpressoraLX300Caminho = dispositivo.ImpressoraLX300Caminho;
                        entity.ImpressoraID = dispositivo.ImpressoraID ?? null;
                        entity.ImprimirAposCriarUmaVendaAberta = dispositivo.ImprimirAposCriarUmaVendaAberta;
                        entity.Integrador = dispositivo.Integrador;
                        entity.IntegradorCaminho = dispositivo.IntegradorCaminho;
                        entity.Local = dispositivo.Local;
                        entity.PerguntarSeQuerImprimir = dispositivo.PerguntarSeQuerImprimir;
                        entity.PreVenda = dispositivo.PreVenda;
                        entity.Sincronizador = dispositivo.Sincronizador;
                        entity.SincronizadorNome = dispositivo.SincronizadorNome;
                        entity.SincronizadorCaminho = dispositivo.SincronizadorCaminho;
                        entity.SincronizacaoAutomatica = dispositivo.SincronizacaoAutomatica;
                        entity.VerificaServicoSQLServer = dispositivo.VerificaServicoSQLServer;
                        entity.VerificaServicoSQLServerNome = dispositivo.VerificaServicoSQLServerNome;
                        entity.VisualizarAntesDeImprimir = dispositivo.VisualizarAntesDeImprimir;
                        entity.ProducaoSimples = dispositivo.ProducaoSimples;
                        entity.ProducaoSimplesImpressoraID = dispositivo.ProducaoSimplesImpressoraID ?? null;
                        entity.ContaFinanceiroDestinoID = dispositivo.ContaFinanceiroDestinoID ?? null;
                        entity.Banner = dispositivo.Banner;
                        entity.API = dispositivo.API;
                        entity.APINome = dispositivo.APINome;
                        entity.APICaminho = dispositivo.APICaminho;
                        entity.APIVersao = dispositivo.APIVersao;
                        entity.VendaMostrarCampoObservacao = dispositivo.VendaMostrarCampoObservacao;
                        entity.ConferenciaAposIntegrar = dispositivo.ConferenciaAposIntegrar;
                        entity.Modelo = dispositivo.Modelo;
                        entity.ProdutoID = dispositivo.ProdutoID;
                        entity.Tara = dispositivo.Tara;
                        entity.TouchExibirFoto = dispositivo.TouchExibirFoto;
                        entity.TouchExibirAte = dispositivo.TouchExibirAte;
                        entity.TouchExibirAteQtde = dispositivo.TouchExibirAteQtde;
                        entity.TouchTamanho = dispositivo.TouchTamanho;
                        entity.TouchAltura = dispositivo.TouchAltura;
                        entity.TouchFonte = dispositivo.TouchFonte;
                        // If the incoming password equals the stored value it is left alone, so a
                        // client that echoes back the stored encoded password changes nothing. Any
                        // other value is treated as new plain text and encoded.
                        if (entity.Senha != dispositivo.Senha)
                            entity.Senha = Cryptography.Codificar(dispositivo.Senha);
                        entity.AceitaCartao = dispositivo.AceitaCartao;
                        entity.AceitaDinheiro = dispositivo.AceitaDinheiro;
                        entity.AceitaPix = dispositivo.AceitaPix;
                        entity.Tema = dispositivo.Tema;
                        entity.OpcaoVouLevar = dispositivo.OpcaoVouLevar;
                        entity.Observacao = dispositivo.Observacao;
                        entity.ComandaMesaSegundoAtualizar = dispositivo.ComandaMesaSegundoAtualizar;
                        entity.EncomendaSegundoAtualizar = dispositivo.EncomendaSegundoAtualizar;
                        entity.AcompanharLogMarketPlace = dispositivo.AcompanharLogMarketPlace;
                        entity.BloquearFechamentoCaixaComanda = dispositivo.BloquearFechamentoCaixaComanda;
                        entity.BloquearFechamentoCaixaContingencia = dispositivo.BloquearFechamentoCaixaContingencia;
                        entity.BloquearFechamentoCaixaEncomenda = dispositivo.BloquearFechamentoCaixaEncomenda;
                        entity.BloquearFechamentoCaixaMesa = dispositivo.BloquearFechamentoCaixaMesa;
                        entity.BloquearFechamentoCaixaVenda = dispositivo.BloquearFechamentoCaixaVenda;
                        entity.SetorID = dispositivo.SetorID;
                        entity.SelecionarImpressora = dispositivo.SelecionarImpressora;
                        entity.ImpressaoDFeLocal = dispositivo.ImpressaoDFeLocal;
                        entity.Display = dispositivo.Display;
                        entity.DisplayEndereco = dispositivo.DisplayEndereco;
                        entity.EscolherFormaEnvio = dispositivo.EscolherFormaEnvio;
                        entity.PesquisaProdutoDescricao = dispositivo.PesquisaProdutoDescricao;
                        entity.OrientacaoTela = dispositivo.OrientacaoTela;
                        entity.VisualizarCategorias = dispositivo.VisualizarCategorias;
                        entity.Equipamento = dispositivo.Equipamento;
                        entity.EmitirCupomNaSaidaDoEntregador = dispositivo.EmitirCupomNaSaidaDoEntregador;
                        entity.NaoMostrarEstoque = dispositivo.NaoMostrarEstoque;
                        entity.ImprimirProducaoLocal = dispositivo.ImprimirProducaoLocal;
                        // A null UtilizarParaRecebimentoOnline is stored as false.
                        entity.UtilizarParaRecebimentoOnline = dispositivo.UtilizarParaRecebimentoOnline.GetValueOrDefault();

                        // Only calls that skip permission checks may set Identificacao and
                        // VersaoAtual from the input and flag the device with Sincronizar.
                        // Interactive edits leave these three as stored.
                        if (!validaAutorizacoes)
                            entity.Identificacao = dispositivo.Identificacao;

                        if (!validaAutorizacoes)
                            entity.VersaoAtual = dispositivo.VersaoAtual;

                        if (!validaAutorizacoes)
                            entity.Sincronizar = true;

                        // Deactivating a device resets Identificacao to "1" and empties
                        // ComputadorNome. This runs after the copy above, so it overrides an
                        // identification sent in the same call.
                        if (!dispositivo.Ativo)
                        {
                            entity.Identificacao = "1";
                            entity.ComputadorNome = "";
                        }

                        // A price reference of 0 is treated like null and stored as null, so an
                        // unselected value from a form never becomes a reference to ID 0.
                        if (dispositivo.ComandaPrecoID != null && dispositivo.ComandaPrecoID.Value != 0)
                            entity.ComandaPrecoID = dispositivo.ComandaPrecoID.Value;
                        else
                            entity.ComandaPrecoID = null;

                        if (dispositivo.EncomendaPrecoID != null && dispositivo.EncomendaPrecoID.Value != 0)
                            entity.EncomendaPrecoID = dispositivo.EncomendaPrecoID.Value;
                        else
                            entity.EncomendaPrecoID = null;

                        if (dispositivo.MesaPrecoID != null && dispositivo.MesaPrecoID.Value != 0)
                            entity.MesaPrecoID = dispositivo.MesaPrecoID.Value;
                        else
                            entity.MesaPrecoID = null;


                        // The automatic finishing settings are copied as sent; the target device
                        // check happened in the ApiIntegracao validation above.
                        entity.FinalizarVendaAutomatico = dispositivo.FinalizarVendaAutomatico;
                        entity.FinalizarVendaAutomaticoAbrirCaixa = dispositivo.FinalizarVendaAutomaticoAbrirCaixa;
                        entity.FinalizarVendaAutomaticoFecharCaixa = dispositivo.FinalizarVendaAutomaticoFecharCaixa;
                        entity.FinalizarVendaAutomaticoDispositivoID = dispositivo.FinalizarVendaAutomaticoDispositivoID ?? null;


                        #region Categoria
                        // Each child collection is reconciled in two passes. First, stored
                        // children whose ID is missing from the incoming list are removed, walking
                        // from the end so removals do not shift items not yet visited. Then
                        // incoming items with ID 0 are added as new, known IDs are updated, and
                        // unknown non-zero IDs are ignored. Example: stored {4, 5} and incoming
                        // {5, 0} deletes 4, updates 5 and adds one.
                        for (int i = entity.DispositivoCategoria.Count() - 1; i >= 0; i--)
                        {
                            if (dispositivo.DispositivoCategoria.All(x => x.ID != entity.DispositivoCategoria.ElementAt(i).ID))
                                context.DispositivoCategoria.Remove(entity.DispositivoCategoria.ElementAt(i));
                        }

                        foreach (var item in dispositivo.DispositivoCategoria)
                        {
                            // A non-zero ID that is not in the stored collection yields null and
                            // is skipped, so it is neither created nor updated.
                            var categoria = item.ID == 0 ? new DispositivoCategoria() : entity.DispositivoCategoria.FirstOrDefault(x => x.ID == item.ID);
                            if (categoria != null)
                            {
                                categoria.CategoriaID = item.CategoriaID;
                                categoria.Sequencia = item.Sequencia;
                                if (item.ID == 0)
                                    entity.DispositivoCategoria.Add(categoria);
                            }
                        }
                        #endregion

                        #region Forma de pagamento
                        // Payment methods carry only FormaPagamentoID, so updating an existing
                        // entry just repoints it.
                        for (int i = entity.DispositivoFormaPagamento.Count() - 1; i >= 0; i--)
                        {
                            if (dispositivo.DispositivoFormaPagamento.All(x => x.ID != entity.DispositivoFormaPagamento.ElementAt(i).ID))
                                context.DispositivoFormaPagamento.Remove(entity.DispositivoFormaPagamento.ElementAt(i));
                        }

                        foreach (var item in dispositivo.DispositivoFormaPagamento)
                        {
                            var pagamento = item.ID == 0 ? new DispositivoFormaPagamento() : entity.DispositivoFormaPagamento.FirstOrDefault(x => x.ID == item.ID);
                            if (pagamento != null)
                            {
                                pagamento.FormaPagamentoID = item.FormaPagamentoID;
                                if (item.ID == 0)
                                    entity.DispositivoFormaPagamento.Add(pagamento);
                            }
                        }
                        #endregion

                        #region MarketPlace
                        // Marketplace links carry only MarketPlaceID; the same remove-then-upsert
                        // passes apply.
                        for (int i = entity.DispositivoMarketPlace.Count() - 1; i >= 0; i--)
                        {
                            if (dispositivo.DispositivoMarketPlace.All(x => x.ID != entity.DispositivoMarketPlace.ElementAt(i).ID))
                                context.DispositivoMarketPlace.Remove(entity.DispositivoMarketPlace.ElementAt(i));
                        }

                        foreach (var item in dispositivo.DispositivoMarketPlace)
                        {
                            var marketPlace = item.ID == 0 ? new DispositivoMarketPlace() : entity.DispositivoMarketPlace.FirstOrDefault(x => x.ID == item.ID);
                            if (marketPlace != null)
                            {
                                marketPlace.MarketPlaceID = item.MarketPlaceID;
                                if (item.ID == 0)
                                    entity.DispositivoMarketPlace.Add(marketPlace);
                            }
                        }
                        #endregion

                        #region Item liberar mensagem RX
                        // Product entries hold only ItemID; an incoming entry whose ID is not
                        // stored is ignored, as in the other collections.
                        for (int i = entity.DispositivoProduto.Count() - 1; i >= 0; i--)
                        {
                            if (dispositivo.DispositivoProduto.All(x => x.ID != entity.DispositivoProduto.ElementAt(i).ID))
                                context.DispositivoProduto.Remove(entity.DispositivoProduto.ElementAt(i));
                        }

                        foreach (var item in dispositivo.DispositivoProduto)
                        {
                            var itemSelecionado = item.ID == 0 ? new DispositivoProduto() : entity.DispositivoProduto.FirstOrDefault(x => x.ID == item.ID);
                            if (itemSelecionado != null)
                            {
                                itemSelecionado.ItemID = item.ItemID;
                                if (item.ID == 0)
                                    entity.DispositivoProduto.Add(itemSelecionado);
                            }
                        }
                        #endregion

                        #region Parametrizacao
                        // Parameter rows copy four references; the ambience, commission and price
                        // references may be null.
                        for (int i = entity.DispositivoParametro.Count() - 1; i >= 0; i--)
                        {
                            if (dispositivo.DispositivoParametro.All(x => x.ID != entity.DispositivoParametro.ElementAt(i).ID))
                                context.DispositivoParametro.Remove(entity.DispositivoParametro.ElementAt(i));
                        }

                        foreach (var item in dispositivo.DispositivoParametro)
                        {
                            var parametro = item.ID == 0 ? new DispositivoParametro() : entity.DispositivoParametro.FirstOrDefault(x => x.ID == item.ID);
                            if (parametro != null)
                            {
                                parametro.AmbienteID = item.AmbienteID ?? null;
                                parametro.AtendimentoTipoID = item.AtendimentoTipoID;
                                parametro.ComissaoID = item.ComissaoID ?? null;
                                parametro.PrecoID = item.PrecoID ?? null;
                                if (item.ID == 0)
                                    entity.DispositivoParametro.Add(parametro);
                            }
                        }
                        #endregion

                        #region ImpressoraMarketPlace
                        // Each marketplace printer row pairs a printer with a MarketPlaceTipo, and
                        // both are overwritten on update.
                        for (int i = entity.DispositivoImpressoraMarketPlace.Count() - 1; i >= 0; i--)
                        {
                            if (dispositivo.DispositivoImpressoraMarketPlace.All(x => x.ID != entity.DispositivoImpressoraMarketPlace.ElementAt(i).ID))
                                context.DispositivoImpressoraMarketPlace.Remove(entity.DispositivoImpressoraMarketPlace.ElementAt(i));
                        }

                        foreach (var item in dispositivo.DispositivoImpressoraMarketPlace)
                        {
                            var impressoraMarketPlace = item.ID == 0 ? new DispositivoImpressoraMarketPlace() : entity.DispositivoImpressoraMarketPlace.FirstOrDefault(x => x.ID == item.ID);
                            if (impressoraMarketPlace != null)
                            {
                                impressoraMarketPlace.ImpressoraID = item.ImpressoraID;
                                impressoraMarketPlace.MarketPlaceTipo = item.MarketPlaceTipo;
                                if (item.ID == 0)
                                    entity.DispositivoImpressoraMarketPlace.Add(impressoraMarketPlace);
                            }
                        }
                        #endregion


                        // One save writes the copied fields and all collection changes together,
                        // passing the user. The transaction is still open here and is committed
                        // just below.
                        context.SaveChanges(usuario);
                    }

                    // Reached only when no check or save threw, for inserts and updates alike.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    //rollback ocorreu um erro 
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    // Disposing a transaction that was never committed rolls it back, which covers
                    // every path that threw before Commit.
                    transaction.Dispose(); //dispose ou rollback
                }
            }
        }

        /// <summary>
        /// Records what a running machine reports: version, operating system, CPU and memory. It
        /// also flags the device with Sincronizar and stamps Edicao with the local time. There is
        /// no validation or permission check, and every other field is left unchanged.
        /// </summary>
        public void SalvarDadosComputadorLocal(Dispositivo dispositivo, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Loaded through the base class by ID; nothing else about the device is
                    // checked before the fields are overwritten.
                    var entity = ObterPorId(dispositivo.ID);
                    entity.VersaoAtual = dispositivo.VersaoAtual;
                    entity.SO = dispositivo.SO;
                    entity.CPU = dispositivo.CPU;
                    entity.Memoria = dispositivo.Memoria;
                    entity.Sincronizar = true;
                    entity.Edicao = DateTime.Now;
                    // Saved with SaveChangesBasic inside the transaction, which is committed just
                    // after.
                    context.SaveChangesBasic();

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    //rollback ocorreu um erro 
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose(); //dispose ou rollback
                }
            }
        }

        /// <summary>
        /// Keeps a single sync device per establishment, found by type and EstabelecimentoID only.
        /// empresaId and estabelecimentoNome are used only when no such device exists and one is
        /// built. Returns the entity in either case.
        /// </summary>
        public Dispositivo SalvarDadosSincronizadorComputadorLocal(string versao, string so, string cpu, string memoria, int empresaId, long estabelecimentoId, string estabelecimentoNome)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var entity = context.Dispositivo.FirstOrDefault(f => f.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.SincronizadorNuvem && f.EstabelecimentoID == estabelecimentoId);
                    if (entity == null)
                    {
                        entity = new Dispositivo();
                        entity.Ativo = true;
                        entity.Inclusao = DateTime.Now;
                        entity.Edicao = DateTime.Now;
                        entity.GUID = Guid.NewGuid();
                        entity.EmpresaID = empresaId;
                        entity.EstabelecimentoID = estabelecimentoId;
                        // The generated name is "Sincronizador - " followed by the establishment
                        // name passed in.
                        entity.Nome = "Sincronizador - " + estabelecimentoNome;
                        entity.Tipo = (byte)Enumerador.Configuracao.TipoDispositivo.SincronizadorNuvem;
                        entity.Identificacao = "Sincronizador";
                    }

                    // When the reported version matches the stored one, only Edicao is stamped and
                    // saved. OS, CPU and memory are not rewritten and Sincronizar is not set.
                    if (entity.VersaoAtual == versao)
                    {
                        entity.Edicao = DateTime.Now;
                        context.SaveChangesBasic();
                        transaction.Commit();
                        return entity;
                    }
                    else
                    {
                        // A new version rewrites the hardware data and sets Sincronizar so the
                        // change is picked up for syncing.
                        entity.VersaoAtual = versao;
                        entity.SO = so;
                        entity.CPU = cpu;
                        entity.Memoria = memoria;
                        entity.Sincronizar = true;

                        // A device built above has ID 0 and is added to the context here, in the
                        // changed-version path only.
                        if (entity.ID == 0)
                            context.Dispositivo.Add(entity);

                        context.SaveChangesBasic();

                        transaction.Commit();
                        return entity;

                    }
                }
                catch (Exception ex)
                {
                    //rollback ocorreu um erro 
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose(); //dispose ou rollback
                }
            }
        }

        /// <summary>
        /// Looks up the first APINuvem device by type alone, with no company or establishment
        /// filter. empresaId and estabelecimentoId only fill a device created when none exists.
        /// Returns nothing, unlike the sync variant.
        /// </summary>
        public void SalvarDadosWebAPIComputadorLocal(string versao, string so, string cpu, string memoria, int empresaId, long estabelecimentoId)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var entity = context.Dispositivo.FirstOrDefault(f => f.Tipo == (byte)Enumerador.Configuracao.TipoDispositivo.APINuvem);
                    if (entity == null)
                    {
                        entity = new Dispositivo();
                        entity.Inclusao = DateTime.Now;
                        entity.Edicao = DateTime.Now;
                        entity.GUID = Guid.NewGuid();
                        entity.EmpresaID = empresaId;
                        entity.EstabelecimentoID = estabelecimentoId;
                        entity.Nome = "WebAPI";
                        entity.Tipo = (byte)Enumerador.Configuracao.TipoDispositivo.APINuvem;
                        entity.Identificacao = "WebAPI";
                    }

                    // On an unchanged version the device is only stamped and renamed back to
                    // "WebAPI", so a name edited elsewhere is reset on each call.
                    if (entity.VersaoAtual == versao)
                    {
                        entity.Edicao = DateTime.Now;
                        entity.Nome = "WebAPI";
                        context.SaveChangesBasic();
                        transaction.Commit();
                    }
                    else
                    {
                        // A new version rewrites the hardware data, sets Sincronizar, and adds a
                        // newly built device before saving.
                        entity.VersaoAtual = versao;
                        entity.SO = so;
                        entity.CPU = cpu;
                        entity.Memoria = memoria;
                        entity.Sincronizar = true;

                        if (entity.ID == 0)
                            context.Dispositivo.Add(entity);

                        context.SaveChangesBasic();

                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    //rollback ocorreu um erro 
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose(); //dispose ou rollback
                }
            }
        }

        /// <summary>
        /// Binds a machine to an existing device by writing the version, computer name and
        /// identification it sends, and sets Sincronizar. The values are stored exactly as
        /// received.
        /// </summary>
        public void SalvarDispositivo(Dispositivo dispositivo, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var entity = ObterPorId(dispositivo.ID);
                    entity.VersaoAtual = dispositivo.VersaoAtual;
                    entity.ComputadorNome = dispositivo.ComputadorNome;
                    entity.Identificacao = dispositivo.Identificacao;
                    entity.Sincronizar = true;
                    context.SaveChangesBasic();

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    //rollback ocorreu um erro 
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose(); //dispose ou rollback
                }
            }
        }

        /// <summary>
        /// Stamps Edicao with the local time. Any failure, including a missing device, is
        /// swallowed, so the caller cannot tell whether it was saved.
        /// </summary>
        public void SalvarCampoEdicao(int id)
        {
            try
            {
                var entity = ObterPorId(id);
                entity.Edicao = DateTime.Now;
                context.SaveChangesBasic();
            }
            catch(Exception)
            {
                // nao informar para cliente como no Login
            }
        }

        /// <summary>
        /// Clears the pending-update flag and its link after a machine has updated. Errors are
        /// swallowed like the other one-field setters.
        /// </summary>
        public void SalvarAtualizacao(int id)
        {
            try
            {
                var entity = ObterPorId(id);
                entity.AtualizarVersao = false;
                entity.AtualizarVersaoLink = string.Empty;
                context.SaveChangesBasic();
            }
            catch (Exception)
            {
                // nao informar para cliente como no Login
            }
        }

        /// <summary>
        /// Stores a PDV's chosen filters for orders, comandas and tables. An unknown ID does
        /// nothing. Unlike the nearby setters there is no try/catch and no transaction, so save
        /// errors reach the caller.
        /// </summary>
        public void SalvarFiltroPDV(Dispositivo dispositivo)
        {
            var entity = context.Dispositivo.FirstOrDefault(f => f.ID == dispositivo.ID);
            if (entity != null)
            {
                entity.EncomendaCancelado = dispositivo.EncomendaCancelado;
                entity.EncomendaEmProducao = dispositivo.EncomendaEmProducao;
                entity.EncomendaEntregue = dispositivo.EncomendaEntregue;
                entity.EncomendaFinalizado = dispositivo.EncomendaFinalizado;
                entity.EncomendaPedidoPronto = dispositivo.EncomendaPedidoPronto;
                entity.EncomendaPendentes = dispositivo.EncomendaPendentes;
                entity.EncomendaSaiuParaEntrega = dispositivo.EncomendaSaiuParaEntrega;
                entity.EncomendaOrdernar = dispositivo.EncomendaOrdernar;
                entity.EncomendaMarketPlace = dispositivo.EncomendaMarketPlace;
                // Nullable references such as EncomendaMarketPlaceID and the ambience IDs are
                // copied as given, including null.
                entity.EncomendaMarketPlaceID = dispositivo.EncomendaMarketPlaceID ?? null;
                entity.EncomendaAparencia = dispositivo.EncomendaAparencia;
                entity.ComandaAmbienteID = dispositivo.ComandaAmbienteID ?? null;
                entity.ComandaAberto = dispositivo.ComandaAberto;
                entity.ComandaOcupado = dispositivo.ComandaOcupado;
                entity.MesaAmbienteID = dispositivo.MesaAmbienteID ?? null;
                entity.MesaAberto = dispositivo.MesaAberto;
                entity.MesaBloqueado = dispositivo.MesaBloqueado;
                entity.MesaOcupado = dispositivo.MesaOcupado;
                entity.MesaReservado = dispositivo.MesaReservado;
                // Uses the parameterless SaveChanges rather than SaveChangesBasic or the user
                // overload used in Salvar.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Stores the last movement text as given; failures are swallowed.
        /// </summary>
        public void SalvarUltimaVenda(int id, string ultimoMovimento)
        {
            try
            {
                var entity = ObterPorId(id);
                entity.UltimoMovimento = ultimoMovimento;
                context.SaveChangesBasic();
            }
            catch (Exception)
            {
                // nao informar para cliente como no Login
            }
        }

        /// <summary>
        /// Keeps the last product-description search value for the device; failures are swallowed.
        /// </summary>
        public void SalvarProdutoDescricao(int id, string descricao)
        {
            try
            {
                var entity = ObterPorId(id);
                entity.PesquisaProdutoDescricaoValor = descricao;
                context.SaveChangesBasic();
            }
            catch (Exception)
            {
                // nao informar para cliente como no Login
            }
        }

        /// <summary>
        /// Soft delete: the row stays, with Status Excluido and Ativo false. Because the Ativo flag
        /// is cleared, the device no longer counts toward the license total in Salvar. The audit
        /// entry is handed to AuditoriaRepository.Salvar before the device change is saved.
        /// </summary>
        public override void Excluir(Dispositivo model, Usuario usuario)
        {
            try
            {
                model.Status = Status.Excluido;
                model.Ativo = false;

                var url = "Configuracao/Dispositivo";

                var auditoriaRepository = new AuditoriaRepository(context);
                // The audit detail is a JSON-like string built by concatenation, with an empty
                // previous value and the device name as the current value.
                var auditoria = auditoriaRepository.CriarAuditoria((int)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Dispositivo", url, url, model.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                // Errors are rethrown as a new Exception carrying the text that
                // InnerException.Exception returns for the caught one.
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Lists the company's soft-deleted devices, sorted by name and untracked, as candidates
        /// for Recuperar.
        /// </summary>
        public IEnumerable<Dispositivo> ObterTodosExcluidos(int empresaId)
        {
            return context.Dispositivo.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Status == Status.Excluido).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Restores Status to Ativo and writes a Recuperacao audit entry. The Ativo flag is not
        /// touched, so a device deleted through Excluir comes back with Ativo false. It stays out
        /// of license counts and Ativo-based queries until it is edited.
        /// </summary>
        public void Recuperar(Dispositivo item, Usuario usuario)
        {
            try
            {
                item.Status = Status.Ativo;

                var url = "Configuracao/Dispositivo";

                var auditoriaRepository = new AuditoriaRepository(context);
                var auditoria = auditoriaRepository.CriarAuditoria((int)Enumerador.Seguranca.AuditoriaTipo.Recuperacao, "Dispositivo", url, url, item.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + item.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Flattens devices for serialisation, replacing most related entities by their GUID string
        /// or "" when the reference is null. The banner falls back to Imagem.DEFAULT when it is
        /// empty, equals "produtodefault.png", or no empresaGuid is given. Otherwise it is loaded
        /// through ImageToBase64 for that company.
        /// </summary>
        public object GetJson(List<Dispositivo> objetos, string empresaGuid = "")
        {
            // The Select is deferred, so related entities are read only when the result is
            // enumerated. Estabelecimento is used without a null check, and Setor is read whenever
            // SetorID has a value, so both must be reachable by then. Senha is passed through in
            // its stored form.
            return objetos.Select(i => new
            {
                id = i.ID,
                guid = i.GUID,
                identificacao = i.Identificacao,
                nome = i.Nome,
                apelido = i.Apelido,
                apiEndereco = i.APIEndereco,
                apiHospedar = i.APIHospedar,
                apiVersao = i.APIVersao,
                ativo = i.Ativo,
                balanca = i.Balanca,
                balancaBitsDados = i.BalancaBitsDados,
                balancaModelo = i.BalancaModelo,
                balancaParidade = i.BalancaParidade,
                balancaPortaSerial = i.BalancaPortaSerial,
                balancaBitsParada = i.BalancaBitsParada,
                balancaBitsPorSegundo = i.BalancaBitsPorSegundo,
                balancaLerPeso = i.BalancaLerPeso,
                computadorNome = i.ComputadorNome,
                so = i.SO,
                cpu = i.CPU,
                memoria = i.Memoria,
                dfeGUID = i.DispositivoDFe != null ? i.DispositivoDFe.GUID.ToString() : "",
                impressoraGUID = i.Impressora != null ? i.Impressora.GUID.ToString() : "",
                frenteCaixaGUID = i.FrenteCaixa != null ? i.FrenteCaixa.GUID.ToString() : "",
                frenteCaixaID = i.FrenteCaixaID,
                impressoraID = i.ImpressoraID,
                equipamentoCFeGUID = i.EquipamentoCFe != null ? i.EquipamentoCFe.GUID.ToString() : "",
                estabelecimentoGUID = i.Estabelecimento.GUID.ToString(),
                exportarParaNuvem = i.ExportarParaNuvem,
                exportarParaNuvemConfirmar = i.ExportarParaNuvemConfirmar,
                impressaoTipo = i.ImpressaoTipo,
                impressoraLX300Caminho = i.ImpressoraLX300Caminho,
                imprimirAposCriarUmaVendaAberta = i.ImprimirAposCriarUmaVendaAberta,
                integrador = i.Integrador,
                integradorCaminho = i.IntegradorCaminho,
                local = i.Local,
                perguntarSeQuerImprimir = i.PerguntarSeQuerImprimir,
                preVenda = i.PreVenda,
                sincronizacaoAutomatica = i.SincronizacaoAutomatica,
                sincronizador = i.Sincronizador,
                sincronizadorNome = i.SincronizadorNome,
                sincronizadorCaminho = i.SincronizadorCaminho,
                tipo = i.Tipo,
                verificaServicoSQLServer = i.VerificaServicoSQLServer,
                verificaServicoSQLServerNome = i.VerificaServicoSQLServerNome,
                visualizarAntesDeImprimir = i.VisualizarAntesDeImprimir,                
                producaoSimples = i.ProducaoSimples,
                producaoSimplesImpressoraGUID = i.ProducaoSimplesImpressora != null ? i.ProducaoSimplesImpressora.GUID.ToString() : "",
                contaFinanceiraGUID = i.ContaFinanceira != null ? i.ContaFinanceira.GUID.ToString() : "",
                banner = string.IsNullOrEmpty(i.Banner) || i.Banner == "produtodefault.png" || String.IsNullOrEmpty(empresaGuid) ? Infra.Resource.Imagem.DEFAULT : Infra.Resource.Imagem.ImageToBase64(empresaGuid, i.Banner, (byte)TipoImagem.Estabelecimento),
                api = i.API,
                apiNome = i.APINome,
                apiCaminho = i.APICaminho,
                versaoAtual = i.VersaoAtual,
                vendaMostrarCampoObservacao = i.VendaMostrarCampoObservacao,
                conferenciaAposIntegrar = i.ConferenciaAposIntegrar,
                modelo = i.Modelo,
                produtoID = i.ProdutoID,
                tara = i.Tara,
                touchExibirFoto = i.TouchExibirFoto,
                touchExibirAte = i.TouchExibirAte,
                touchExibirAteQtde = i.TouchExibirAteQtde,
                touchTamanho = i.TouchTamanho,
                touchAltura = i.TouchAltura,
                touchFonte = i.TouchFonte,
                senha = i.Senha,
                aceitaCartao = i.AceitaCartao,
                aceitaDinheiro = i.AceitaDinheiro,
                aceitaPix = i.AceitaPix,
                tema = i.Tema,
                opcaoVouLevar = i.OpcaoVouLevar,
                observacao = i.Observacao,
                encomendaSegundoAtualizar = i.EncomendaSegundoAtualizar,
                comandaMesaSegundoAtualizar = i.ComandaMesaSegundoAtualizar,
                acompanharLogMarketPlace = i.AcompanharLogMarketPlace,
                bloquearFechamentoCaixaComanda = i.BloquearFechamentoCaixaComanda,
                bloquearFechamentoCaixaContingencia = i.BloquearFechamentoCaixaContingencia,
                bloquearFechamentoCaixaEncomenda = i.BloquearFechamentoCaixaEncomenda,
                bloquearFechamentoCaixaMesa = i.BloquearFechamentoCaixaMesa,
                bloquearFechamentoCaixaVenda = i.BloquearFechamentoCaixaVenda,
                naoMostrarEstoque = i.NaoMostrarEstoque,
                imprimirProducaoLocal = i.ImprimirProducaoLocal,
                comandaPrecoGUID = i.ComandaPreco != null ? i.ComandaPreco.GUID.ToString() : "",
                encomendaPrecoGUID = i.EncomendaPreco != null ? i.EncomendaPreco.GUID.ToString() : "",
                mesaPrecoGUID = i.MesaPreco != null ? i.MesaPreco.GUID.ToString() : "",
                setorGUID = i.SetorID.HasValue ? i.Setor.GUID.ToString() : "",
                selecionarImpressora = i.SelecionarImpressora,
                impressaoDFeLocal = i.ImpressaoDFeLocal,
                display = i.Display,
                displayEndereco = i.DisplayEndereco,
                escolherFormaEnvio = i.EscolherFormaEnvio,
                pesquisaProdutoDescricao = i.PesquisaProdutoDescricao,
                orientacaoTela = i.OrientacaoTela,
                visualizarCategorias = i.VisualizarCategorias,
                equipamento = i.Equipamento,
                emitirCupomNaSaidaDoEntregador = i.EmitirCupomNaSaidaDoEntregador,
                finalizarVendaAutomatico = i.FinalizarVendaAutomatico,
                finalizarVendaAutomaticoAbrirCaixa = i.FinalizarVendaAutomaticoAbrirCaixa,
                finalizarVendaAutomaticoFecharCaixa = i.FinalizarVendaAutomaticoFecharCaixa,
                finalizarVendaAutomaticoDispositivoGUID = i.FinalizarVendaAutomaticoDispositivo != null ? i.FinalizarVendaAutomaticoDispositivo.GUID.ToString() : "",                
                utilizarParaRecebimentoOnline = i.UtilizarParaRecebimentoOnline.GetValueOrDefault(),
                estabelecimento = new
                {
                    id = i.ID,
                    nome = i.Estabelecimento.Nome,
                    pedirVendedor = i.Estabelecimento.PedirVendedor,
                    pedirLocalizacaoComanda = i.Estabelecimento.PedirLocalizacaoComanda,
                    pedirLocalizacaoMesa = i.Estabelecimento.PedirLocalizacaoMesa,
                    mesaObrigarInformarQtdePessoas = i.Estabelecimento.MesaObrigarInformarQtdePessoas,
                    mesaObrigarInformarQtdePessoasPorInformacoes = i.Estabelecimento.MesaObrigarInformarQtdePessoasPorInformacoes,
                    pedirClienteMesa = i.Estabelecimento.PedirClienteMesa,
                    pedirClienteComanda = i.Estabelecimento.PedirClienteComanda
                },
                dispositivoCategoria = i.DispositivoCategoria.Select(s => new
                {
                    guid = s.GUID,
                    categoriaGUID = s.Categoria != null ? s.Categoria.GUID.ToString() : "",
                    nome = s.Categoria != null ? s.Categoria.Nome.ToString() : "",
                    id = s.Categoria != null ? s.Categoria.ID : 0,
                }),
                dispositivoFormaPagamento = i.DispositivoFormaPagamento.Select(s => new
                {
                    guid = s.GUID,
                    formaPagamentoGUID = s.FormaPagamento != null ? s.FormaPagamento.GUID.ToString() : "",
                }),
                dispositivoImpressoraMarketPlace = i.DispositivoImpressoraMarketPlace.Select(s => new
                {
                    guid = s.GUID,
                    impressoraGUID = s.Impressora != null ? s.Impressora.GUID.ToString() : "",
                    marketPlaceTipo = s.MarketPlaceTipo
                }),
                dispositivoMarketPlace = i.DispositivoMarketPlace.Select(s => new
                {
                    guid = s.GUID,
                    marketPlaceGUID = s.MarketPlace != null ? s.MarketPlace.GUID.ToString() : "",
                }),
                dispositivoProduto = i.DispositivoProduto.Select(s => new
                {
                    guid = s.GUID,
                    itemId = s.ItemID,
                    itemNome = s.Item != null ? s.Item.Nome : "",
                    itemGUID = s.Item != null ? s.Item.GUID.ToString() : "",
                }),
                dispositivoParametro = i.DispositivoParametro.Select(s => new
                {
                    guid = s.GUID,
                    atendimentoTipoGUID = s.AtendimentoTipo != null ? s.AtendimentoTipo.GUID.ToString() : "",
                    ambienteGUID = s.Ambiente != null ? s.Ambiente.GUID.ToString() : "",
                    precoGUID = s.Preco != null ? s.Preco.GUID.ToString() : "",
                    comissaoGUID = s.Comissao != null ? s.Comissao.GUID.ToString() : ""
                })
            });
        }

        /// <summary>
        /// Resolves the API address for DFe work. If the device hosts the API, its own address is
        /// returned. Otherwise the address of its DFe device is returned when that device hosts.
        /// Null input, no DFe link or a non-hosting DFe device all return "".
        /// </summary>
        public string GetDFECaminhoAPI(Dispositivo dispositivo)
        {
            if (dispositivo != null)
            {
                if (dispositivo.APIHospedar)
                {
                    return dispositivo.APIEndereco;
                }
                else
                {
                    // Uses the navigation property when it is already loaded and only queries by
                    // DispositivoDFeID when it is not.
                    var dispositivoDFe = dispositivo.DispositivoDFe;
                    if (dispositivo.DispositivoDFeID != null && dispositivoDFe == null)
                    {
                        // The fallback read is untracked, so the DFe device it returns is not
                        // attached to the context.
                        dispositivoDFe = context.Dispositivo.AsNoTracking().FirstOrDefault(f => f.ID == dispositivo.DispositivoDFeID.Value);
                    }

                    // Example: device B does not host and points to device A, which hosts at
                    // address X, so X is returned. If A did not host, the result would be "".
                    if (dispositivoDFe != null && dispositivoDFe.APIHospedar)
                    {
                        return dispositivoDFe.APIEndereco;
                    }
                }
            }

            return "";
        }
    }
}
