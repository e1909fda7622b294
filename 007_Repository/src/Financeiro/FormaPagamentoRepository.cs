/*
 * Reads, saves and soft-deletes payment methods (FormaPagamento). Most reads filter by company,
 * the Ativo and Venda flags and Status 0, and, when an establishment id is passed, by the
 * FormaPagamentoEstabelecimento link rows; they then sort by name and return either entities or
 * id/name pairs for combo boxes. Salvar checks the method according to its Tipo and checks
 * permissions. It then inserts or updates the method, its payment-condition links and its
 * establishment links inside one database transaction, and writes an audit record built from
 * JSON-like fragments. SalvarSimples is a smaller insert or update that throws on failure, Excluir
 * sets Status to Excluido and writes an audit entry, and GetJson shapes entities into anonymous
 * objects for the client.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Seguranca;
using Repository.dbo;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using ViewModels.Componente;
using Enumerador.Financeiro;
using Enumerador.Seguranca;

namespace Repository.Financeiro
{
    /// <summary>
    /// Every query runs against the context inherited from GenericRepository. The repositories
    /// created inside Salvar get that same context, so their reads and writes use the connection
    /// and transaction opened there.
    /// </summary>
    public class FormaPagamentoRepository : GenericRepository<FormaPagamento>
    {
        /// <summary>
        /// The context passed in is kept by the base class and used by every method here and by the
        /// helper repositories built from it.
        /// </summary>
        public FormaPagamentoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns an IQueryable that has not run yet, so the caller can add filters or paging
        /// before it executes. Unlike the Ativos methods it keeps inactive methods; it only
        /// requires Status 0 and the company.
        /// </summary>
        public IQueryable<FormaPagamento> ObterTodosPorEmpresa(int empresaId)
        {
            return context.FormaPagamento.Where(w => w.EmpresaID == empresaId && w.Status == 0).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// AsNoTracking returns an entity the context does not track, so edits made to it are not
        /// picked up by a later SaveChanges. The result is null when no row has the id.
        /// </summary>
        public FormaPagamento ObterPorIdDetachado(int id)
        {
            return context.FormaPagamento.AsNoTracking().FirstOrDefault(x => x.ID == id);
        }


        /// <summary>
        /// Loads the FormaPagamentoCondicaoPagamento links and each linked CondicaoPagamento in the
        /// same query, so callers can read condition names without more round trips. The entity is
        /// untracked, and the result is null for an unknown id.
        /// </summary>
        public FormaPagamento ObterPorIdDetachadoComIncludes(int id)
        {
            return context.FormaPagamento.Include(i => i.FormaPagamentoCondicaoPagamento).Include(i => i.FormaPagamentoCondicaoPagamento.Select(s => s.CondicaoPagamento)).AsNoTracking().FirstOrDefault(x => x.ID == id);
        }

        /// <summary>
        /// Materialized list of the company's methods that have Ativo set and Status 0, ordered by
        /// Nome, with the entities tracked by the context.
        /// </summary>
        public List<FormaPagamento> ObterTodosAtivos(Int32 empresaId)
        {
            return context.FormaPagamento.Where(w => w.Ativo && w.EmpresaID == empresaId && w.Status == 0).OrderBy(o => o.Nome).ToList();
        }

        /// <summary>
        /// Loads every establishment link whose FormaPagamentoID is in the given list, with no
        /// Ativo or Status filter. The list becomes an SQL IN clause, so an empty list returns no
        /// rows.
        /// </summary>
        public List<FormaPagamentoEstabelecimento> ObterTodosEstabelecimentosAtivos(List<int> formapagamentos)
        {
            return context.FormaPagamentoEstabelecimento.Where(s => formapagamentos.Contains(s.FormaPagamentoID)).ToList();
        }

        /// <summary>
        /// Combo-box projection of the company's active methods. id2 carries the method's own
        /// EstabelecimentoID, and a null column becomes 0; for example, a method with no
        /// establishment yields id2 = 0. Sorting happens on the projected nome.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosAtivosComboBox(Int32 empresaId)
        {
            return context.FormaPagamento.Where(w => w.Ativo && w.EmpresaID == empresaId && w.Status == 0)
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome,
                    id2 = s.EstabelecimentoID ?? 0
                }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// A method is offered to an establishment when it has no FormaPagamentoEstabelecimento
        /// rows at all, or when one of its rows names that establishment. Example: a method linked
        /// to establishments 3 and 5 is included for estabelecimentoId 5 and left out for 4, while
        /// a method with no links is included for both.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosAtivosPorEstabelecimentoComboBox(Int32 empresaId, long estabelecimentoId)
        {
            return context.FormaPagamento.Where(w => w.Ativo && w.EmpresaID == empresaId && w.Status == 0 && (w.FormaPagamentoEstabelecimento.Count == 0 || w.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// Same filter as ObterTodosAtivosComboBox, but methods with the TEF flag set are left out
        /// and id2 is not filled.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosAtivosSemTEFComboBox(Int32 empresaId)
        {
            return context.FormaPagamento.Where(w => w.Ativo && w.EmpresaID == empresaId && w.Status == 0 && w.TEF == false)
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// Combines the TEF exclusion with the establishment rule of
        /// ObterTodosAtivosPorEstabelecimentoComboBox, so a TEF method is dropped even when it is
        /// linked to the establishment.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosAtivosPorEstabelecimentoSemTEFComboBox(Int32 empresaId, long estabelecimentoId)
        {
            return context.FormaPagamento.Where(w => w.Ativo && w.EmpresaID == empresaId && w.Status == 0 && w.TEF == false && (w.FormaPagamentoEstabelecimento.Count == 0 || w.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// Entity version of the establishment rule: active, Status 0, same company, and either no
        /// establishment links or a link to estabelecimentoId. The entities are tracked.
        /// </summary>
        public List<FormaPagamento> ObterTodosAtivos(Int32 empresaId, long estabelecimentoId)
        {
            return context.FormaPagamento.Where(w => w.Ativo && w.EmpresaID == empresaId && w.Status == 0 && (w.FormaPagamentoEstabelecimento.Count == 0 || w.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).OrderBy(o => o.Nome).ToList();
        }

        /// <summary>
        /// Adds the Venda flag to the active filter and returns tracked entities for the whole
        /// company, whatever their establishment links.
        /// </summary>
        public List<FormaPagamento> ObterTodosAtivosVendas(Int32 empresaId)
        {
            return context.FormaPagamento.Where(w => w.Ativo && w.EmpresaID == empresaId && w.Venda && w.Status == 0).OrderBy(o => o.Nome).ToList();
        }

        /// <summary>
        /// Venda combo box restricted by the establishment rule. Filtering and sorting run in SQL,
        /// and only id and nome are returned.
        /// </summary>
        public List<ComboBoxMedioID> ObterTodosAtivosVendasComboBox(Int32 empresaId, long estabelecimentoId)
        {
            return context.FormaPagamento.AsNoTracking().Where(w => w.Ativo && w.EmpresaID == empresaId && w.Venda && w.Status == 0 && (w.FormaPagamentoEstabelecimento.Count == 0 || w.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// Company-wide Venda combo box without the establishment rule. The overload is chosen only
        /// by argument count, so a caller that passes an establishment id gets the filtered version
        /// above.
        /// </summary>
        public List<ComboBoxMedioID> ObterTodosAtivosVendasComboBox(Int32 empresaId)
        {
            return context.FormaPagamento.AsNoTracking().Where(w => w.Ativo && w.EmpresaID == empresaId && w.Venda && w.Status == 0)
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// Venda combo box for an establishment that also drops TEF methods and any method whose
        /// Tipo is 7, on top of the establishment rule.
        /// </summary>
        public List<ComboBoxMedioID> ObterTodosAtivosVendasSemTEFSemCarteiraDigitalComboBox(Int32 empresaId, long estabelecimentoId)
        {
            return context.FormaPagamento.AsNoTracking().Where(w => w.Ativo && w.EmpresaID == empresaId && w.Venda && w.Status == 0 && !w.TEF && w.Tipo != 7 && (w.FormaPagamentoEstabelecimento.Count == 0 || w.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// Tracked-entity counterpart of ObterTodosAtivosVendasComboBox(empresaId,
        /// estabelecimentoId), with the same filter and ordering.
        /// </summary>
        public List<FormaPagamento> ObterTodosAtivosVendas(Int32 empresaId, long estabelecimentoId)
        {
            return context.FormaPagamento.Where(w => w.Ativo && w.EmpresaID == empresaId && w.Venda && w.Status == 0 && (w.FormaPagamentoEstabelecimento.Count == 0 || w.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).OrderBy(o => o.Nome).ToList();
        }

        /// <summary>
        /// Untracked Venda list for the whole company. The entities can be read or serialized, but
        /// edits to them are not saved through this context.
        /// </summary>
        public List<FormaPagamento> ObterTodosAtivosVendasAsNoTracking(Int32 empresaId)
        {
            return context.FormaPagamento
                .AsNoTracking()
                .Where(x => x.Ativo && x.EmpresaID == empresaId && x.Venda && x.Status == 0)
                .OrderBy(x => x.Nome)
                .ToList();
        }

        /// <summary>
        /// Untracked Venda list for one establishment, using the same rule: a method with no
        /// establishment links is offered to every establishment.
        /// </summary>
        public List<FormaPagamento> ObterTodosAtivosVendasAsNoTracking(Int32 empresaId, long estabelecimentoId)
        {
            return context.FormaPagamento
                .AsNoTracking()
                .Where(x => x.Ativo && x.EmpresaID == empresaId && x.Venda && x.Status == 0 && (x.FormaPagamentoEstabelecimento.Count == 0 || x.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .OrderBy(x => x.Nome)
                .ToList();
        }

        /// <summary>
        /// Same as the untracked establishment Venda list but skips Tipo ValeCredito, so that type
        /// never appears in the result even when linked to the establishment.
        /// </summary>
        public List<FormaPagamento> ObterTodosAtivosVendasAsNoTrackingSemValeCredito(Int32 empresaId, long estabelecimentoId)
        {
            return context.FormaPagamento
                .AsNoTracking()
                .Where(x => x.Ativo && x.EmpresaID == empresaId && x.Venda && x.Status == 0 && x.Tipo != (byte)FormaPagamentoTipo.ValeCredito && (x.FormaPagamentoEstabelecimento.Count == 0 || x.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .OrderBy(x => x.Nome)
                .ToList();
        }

        /// <summary>
        /// Returns all boleto methods of the company with no Ativo or Status filter, so rows of any
        /// Status come back.
        /// </summary>
        public List<FormaPagamento> ObterTodosTipoBoleto(Int32 empresaId)
        {
            return context.FormaPagamento.Where(x => x.Tipo == (byte)FormaPagamentoTipo.Boleto && x.EmpresaID == empresaId).ToList();
        }

        /// <summary>
        /// Card and ticket methods of the company of any Status and Ativo value. The parentheses
        /// keep the company filter applied to both Tipo values.
        /// </summary>
        public List<FormaPagamento> ObterTodosTipoCartaoTicket(Int32 empresaId)
        {
            return context.FormaPagamento.Where(x => (x.Tipo == (byte)FormaPagamentoTipo.Cartao || x.Tipo == (byte)FormaPagamentoTipo.Ticket) && x.EmpresaID == empresaId).ToList();
        }

        /// <summary>
        /// Four Tipo values at once (card, ticket, boleto, digital wallet) for the company, again
        /// with no Status or Ativo filter.
        /// </summary>
        public List<FormaPagamento> ObterTodosTipoCartaoTicketBoletoCarteiraDigital(int empresaId)
        {
            return context.FormaPagamento.Where(x => (x.EmpresaID == empresaId) && (x.Tipo == (byte)FormaPagamentoTipo.Cartao || x.Tipo == (byte)FormaPagamentoTipo.Ticket || x.Tipo == (byte)FormaPagamentoTipo.Boleto || x.Tipo == (byte)FormaPagamentoTipo.CarteiraDigital)).ToList();
        }

        /// <summary>
        /// Every cashback method of the company, of any Status and Ativo value.
        /// </summary>
        public List<FormaPagamento> ObterTodosTipoCashbackFidelidade(int empresaId)
        {
            return context.FormaPagamento.Where(x => x.Tipo == (byte)FormaPagamentoTipo.CashbackFidelidade && x.EmpresaID == empresaId).ToList();
        }

        /// <summary>
        /// Returns a single row despite the plural name: the first cashback method of the company
        /// whose Operadora equals the given byte, or null. The null check keeps rows without
        /// Operadora from matching.
        /// </summary>
        public FormaPagamento ObterTodosTipoCashbackFidelidade(int empresaId, byte operadora)
        {
            return context.FormaPagamento.FirstOrDefault(f => f.Tipo == (byte)FormaPagamentoTipo.CashbackFidelidade && f.EmpresaID == empresaId && f.Operadora != null && f.Operadora.Value == operadora);
        }
        
        /// <summary>
        /// Cash methods with Status 0. Salvar and SalvarSimples call this before an insert so that
        /// a company has at most one such method with Status 0.
        /// </summary>
        public List<FormaPagamento> ObterTodosTipoDinheiro(int empresaId)
        {
            return context.FormaPagamento.Where(w => w.EmpresaID == empresaId && w.Tipo == (byte)FormaPagamentoTipo.Dinheiro && w.Status == 0).ToList();
        }

        /// <summary>
        /// First cash method of the company of any Status, or null. No order is applied, so when
        /// several rows match, which one comes first is up to the database.
        /// </summary>
        public FormaPagamento ObterTipoDinheiro(Int32 empresaId)
        {
            return context.FormaPagamento.FirstOrDefault(x => x.Tipo == (byte)FormaPagamentoTipo.Dinheiro && x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Looks up the method by a raw Tipo byte instead of the enum and returns the first match
        /// or null.
        /// </summary>
        public FormaPagamento ObterPorEspecie(Int32 empresaId, byte especiePagamento)
        {
            return context.FormaPagamento.FirstOrDefault(x => x.Tipo == especiePagamento && x.EmpresaID == empresaId);
        }


        /// <summary>
        /// Online-sales combo box: active Venda methods with Status 0 for the establishment whose
        /// Tipo is 7 and whose Fintech is one of the two enum values listed, sorted by name.
        /// </summary>
        public List<ComboBoxMedioID> ObterTodosAtivosVendasOnlineComboBox(Int32 empresaId, long estabelecimentoId)
        {
            return context.FormaPagamento.AsNoTracking().Where(w => 
            w.EmpresaID == empresaId && 
            w.Ativo && w.Venda && 
            w.Status == 0 && 
            w.Tipo == 7 && 
            ( w.Fintech.Value == (byte)Fintech.Stone || w.Fintech.Value == (byte)Fintech.Cielo) && 
            (w.FormaPagamentoEstabelecimento.Count == 0 || 
                w.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome).ToList();
                
        }

        /// <summary>
        /// Checks and saves a method and returns a result instead of throwing. Each failed check
        /// sets Message and returns before anything is written, and Success is set to true only
        /// after the commit.
        /// </summary>
        public GenericSimpleResult Salvar(FormaPagamento formaPagamento, Usuario usuario)
        {
            // The transaction covers the checks, the insert or update, the link rows and the audit
            // record. Leaving the block without reaching Commit, by an early return or an
            // exception, disposes the transaction uncommitted and rolls the work back.
            using (var transaction = context.Database.BeginTransaction())
            {
                GenericSimpleResult result = new GenericSimpleResult();
                try
                {
                    // Because && binds tighter than ||, this reads (card with OperacaoTipo 1) or
                    // boleto or cheque or crediário. So a cheque with any OperacaoTipo enters, and
                    // a card with OperacaoTipo 2 does not. The same test later decides whether
                    // conditions are synced on edit.
                    if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Cartao && (formaPagamento.OperacaoTipo == 1) || formaPagamento.Tipo == (byte)FormaPagamentoTipo.Boleto || formaPagamento.Tipo == (byte)FormaPagamentoTipo.Cheque || formaPagamento.Tipo == (byte)FormaPagamentoTipo.Crediario)
                    {
                        // Payment conditions are demanded only for methods used in sales; a
                        // non-Venda method of these types may have none.
                        if (formaPagamento.Venda)
                        {
                            if (!formaPagamento.FormaPagamentoCondicaoPagamento.Any())
                            {
                                result.Message = "Obrigatório no minimo uma condição de pagamento";
                                return result;
                            }
                            else
                            {
                                // Groups the conditions by CondicaoPagamentoID and flags any group
                                // that has a second member. For IDs 4, 4 and 9 the group for 4
                                // holds two entries, so the save stops. Items of every Status are
                                // counted here.
                                var condicaoPagamentoDuplicada = formaPagamento.FormaPagamentoCondicaoPagamento.GroupBy(x => new { x.CondicaoPagamentoID }).Where(x => x.Skip(1).Any()).Count() > 0;
                                if (condicaoPagamentoDuplicada)
                                {
                                    result.Message = "Condição de Pagamento duplicada";
                                    return result;
                                }
                            }
                        }
                    }

                    // A card must name an administrator (PessoaID) that exists and belongs to the
                    // user's company. A person from another company gets the same not-found
                    // message as a missing one.
                    if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Cartao)
                    {
                        if (formaPagamento.PessoaID == null)
                        {
                            result.Message = "Campo Administradora Obrigatório";
                            return result;
                        }
                        else
                        {
                            // Built on the shared context, so the lookup runs on the same
                            // connection and inside the open transaction.
                            PessoaRepository pessoaRepository = new PessoaRepository(context);
                            var administradora = pessoaRepository.ObterPorId(formaPagamento.PessoaID);
                            if (administradora == null || administradora.EmpresaID != usuario.EmpresaID)
                            {
                                result.Message = "Administradora não encontrada";
                                return result;
                            }
                        }
                    }
                    else if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Boleto) //Boleto
                    {
                        // A boleto linked to a financial account does not need an administrator.
                        // In that branch a given administrator and the account must belong to the
                        // user's company.
                        if (formaPagamento.ContaFinanceiraID != null)
                        {
                            // A boleto tied to a financial account is always stored with TEF off,
                            // whatever the request said.
                            formaPagamento.TEF = false;
                            ContaFinanceiraRepository contaFinanceiraRepository = new ContaFinanceiraRepository(context);
                            var contaFinanceira = contaFinanceiraRepository.ObterPorId(formaPagamento.ContaFinanceiraID);

                            PessoaRepository pessoaRepository = new PessoaRepository(context);
                            var administradora = pessoaRepository.ObterPorId(formaPagamento.PessoaID);
                            // In this branch the administrator is checked only when PessoaID is
                            // set, so a boleto with an account and no PessoaID passes.
                            if (formaPagamento.PessoaID != null && (administradora == null || administradora.EmpresaID != usuario.EmpresaID))
                            {
                                result.Message = "Administradora não encontrada";
                                return result;
                            }
                            // A ContaFinanceiraID that finds no row is not rejected; only an
                            // account owned by another company stops the save.
                            if (contaFinanceira != null && contaFinanceira.EmpresaID != usuario.EmpresaID)
                            {
                                result.Message = "Conta Financeira não encontrada";
                                return result;
                            }
                            if (contaFinanceira != null)
                            {
                                // Copies the account name, and the collecting agent's CedenteNome
                                // when one is found, onto the incoming method. On edit these names
                                // are copied to the stored entity further down.
                                formaPagamento.ContaFinanceiraNome = contaFinanceira.Nome;

                                if (formaPagamento.ContaFinanceiraAgenteCobradorID != null)
                                {
                                    ContaFinanceiraAgenteCobradorRepository contaFinanceiraAgenteCobradorRepository = new ContaFinanceiraAgenteCobradorRepository(context);
                                    // The agent is looked up only when an account was found. An
                                    // agent id with no matching row leaves the name unset.
                                    var contaFinanceiraAgenteCobrador = contaFinanceiraAgenteCobradorRepository.ObterPorId(formaPagamento.ContaFinanceiraAgenteCobradorID.Value);
                                    if (contaFinanceiraAgenteCobrador != null)
                                    {
                                        formaPagamento.ContaFinanceiraAgenteCobradorNome = contaFinanceiraAgenteCobrador.CedenteNome;
                                    }
                                }
                            }
                        }
                        else if (formaPagamento.PessoaID == null)
                        {
                            // Without an account, a boleto needs an administrator from the user's
                            // company, the same rule as for cards.
                            result.Message = "Campo Administradora Obrigatório";
                            return result;
                        }
                        else
                        {
                            PessoaRepository pessoaRepository = new PessoaRepository(context);
                            var administradora = pessoaRepository.ObterPorId(formaPagamento.PessoaID);
                            if (administradora == null || administradora.EmpresaID != usuario.EmpresaID)
                            {
                                result.Message = "Administradora não encontrada";
                                return result;
                            }
                        }
                    }
                    else if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.CarteiraDigital)
                    {
                        // A digital wallet needs OperacaoTipo, then a ContaFinanceiraID that is
                        // neither null nor 0, then an administrator from the user's company,
                        // checked in that order. The first missing field decides the message.
                        if (formaPagamento.OperacaoTipo == null)
                        {
                            result.Message = "Campo Carteira Digital Obrigatório";
                            return result;
                        }
                        else
                        {

                            if (formaPagamento.ContaFinanceiraID == null || formaPagamento.ContaFinanceiraID == 0)
                            {
                                result.Message = "Campo Conta Financeira Obrigatório";
                                return result;
                            }
                            else if (formaPagamento.PessoaID == null)
                            {
                                result.Message = "Campo Administradora Obrigatório";
                                return result;
                            }

                            PessoaRepository pessoaRepository = new PessoaRepository(context);
                            var administradora = pessoaRepository.ObterPorId(formaPagamento.PessoaID);
                            if (administradora == null || administradora.EmpresaID != usuario.EmpresaID)
                            {
                                result.Message = "Administradora não encontrada";
                                return result;
                            }

                            // PIX always turns TEF off and requires a Chave. The Operadora and
                            // Fintech rules below do not apply to it.
                            if (formaPagamento.Modelo == (byte)FormaPagamentoModelo.PIX)
                            {
                                formaPagamento.TEF = false;

                                if (string.IsNullOrEmpty(formaPagamento.Chave))
                                {
                                    result.Message = "Campo Chave Obrigatório";
                                    return result;
                                }
                            }
                            else if (formaPagamento.Modelo == (byte)FormaPagamentoModelo.InternetBanking)
                            {
                                // For InternetBanking the checks run in sequence. The Fintech
                                // value tested here requires Operadora. The Operadora value tested
                                // in the next two checks requires both ClientID and ClientSecret.
                                // Any Operadora except the value named in the Chave check requires
                                // Chave, and that same value turns TEF on.
                                if (formaPagamento.Fintech == (byte)Fintech.Stone)
                                {
                                    if(formaPagamento.Operadora == null)
                                    {
                                        result.Message = "Campo Operadora Obrigatório";
                                        return result;
                                    }
                                }

                                if (formaPagamento.Operadora == (byte)Enumerador.Financeiro.ConciliacaoFinanceiraConciliador.Stone && string.IsNullOrEmpty(formaPagamento.ClientID))
                                {
                                    result.Message = "Campo Client ID Obrigatório";
                                    return result;
                                }

                                if (formaPagamento.Operadora == (byte)Enumerador.Financeiro.ConciliacaoFinanceiraConciliador.Stone && string.IsNullOrEmpty(formaPagamento.ClientSecret))
                                {
                                    result.Message = "Campo Client Secret Obrigatório";
                                    return result;
                                }

                                // A null Operadora is not equal to the excluded value, so a null
                                // Operadora also requires Chave. Example: Operadora null with an
                                // empty Chave returns the Chave message.
                                if (formaPagamento.Operadora != (byte)Enumerador.Financeiro.ConciliacaoFinanceiraConciliador.Cielo && (string.IsNullOrEmpty(formaPagamento.Chave)))
                                {
                                    result.Message = "Campo Chave Obrigatório";
                                    return result;
                                }

                                if (formaPagamento.Operadora == (byte)Enumerador.Financeiro.ConciliacaoFinanceiraConciliador.Cielo)
                                {
                                    // Turning TEF on here has effects later: on insert it switches
                                    // Modelo to Terminal, and on edit it also forces EditarParcela
                                    // off.
                                    formaPagamento.TEF = true;
                                }
                            }
                        }
                    }

                    // This is a separate if rather than another else-if, but Tipo holds one value,
                    // so only one of these blocks applies. A ticket is always stored with TEF off
                    // and needs an administrator from the user's company.
                    if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Ticket) //Ticket
                    {
                        formaPagamento.TEF = false;

                        if (formaPagamento.PessoaID == null)
                        {
                            result.Message = "Campo Administradora Obrigatório";
                            return result;
                        }
                        else
                        {
                            PessoaRepository pessoaRepository = new PessoaRepository(context);
                            var administradora = pessoaRepository.ObterPorId(formaPagamento.PessoaID);
                            if (administradora == null || administradora.EmpresaID != usuario.EmpresaID)
                            {
                                result.Message = "Administradora não encontrada";
                                return result;
                            }
                        }
                    }

                    // These types never allow editing installments, whatever the client sent. On
                    // edit the value is copied to the stored row below unless TEF overrides it.
                    if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Dinheiro || formaPagamento.Tipo == (byte)FormaPagamentoTipo.CarteiraDigital || formaPagamento.Tipo == (byte)FormaPagamentoTipo.CashbackFidelidade || formaPagamento.Tipo == (byte)FormaPagamentoTipo.Ticket || formaPagamento.Tipo == (byte)FormaPagamentoTipo.ValeCredito)
                    {
                        formaPagamento.EditarParcela = false;
                    }

                    // Both repositories share the context. auditoria collects the JSON fragments
                    // that become a single audit record at the end of either branch.
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                    StringBuilder auditoria = new StringBuilder();

                    // Passed as both route arguments of the audit records written by either
                    // branch.
                    string rota = "Financeiro/FormaPagamento";
                    
                    // ID 0 means a new method; any other value is treated as an edit of an
                    // existing row, which must exist and belong to the user's company.
                    if (formaPagamento.ID == 0)
                    {
                        // Permission is checked against the insert route for the user's permission
                        // group; the edit branch checks the edit route instead.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/FormaPagamento/Novo", ""))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        // Only one non-deleted cash method may exist per company when creating. On
                        // edit the check below applies the same rule.
                        if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Dinheiro)
                        {
                            var formaPagamentos = ObterTodosTipoDinheiro(usuario.EmpresaID);
                            if (formaPagamentos != null && formaPagamentos.Any())
                            {
                                result.Message = "Já existe uma forma de pagamento do tipo Dinheiro";
                                return result;
                            }
                        }

                        // ClientID, ClientSecret and Chave each pass through Codificar before the
                        // insert; empty values are left as they are.
                        if (!string.IsNullOrEmpty(formaPagamento.ClientID))
                        {
                            formaPagamento.ClientID = Infra.Security.Cryptography.Codificar(formaPagamento.ClientID);
                        }

                        if (!string.IsNullOrEmpty(formaPagamento.ClientSecret))
                        {
                            formaPagamento.ClientSecret = Infra.Security.Cryptography.Codificar(formaPagamento.ClientSecret);
                        }

                        if (!string.IsNullOrEmpty(formaPagamento.Chave))
                        {
                            formaPagamento.Chave = Infra.Security.Cryptography.Codificar(formaPagamento.Chave);
                        }

                        // A TEF method always gets Modelo Terminal, overriding the model the
                        // client picked.
                        if (formaPagamento.TEF == true)
                        {
                            formaPagamento.Modelo = (byte)FormaPagamentoModelo.Terminal;
                        }

                        // Novo comes from the base repository. The audit record below reads
                        // formaPagamento.ID after this call to identify the record.
                        Novo(formaPagamento,usuario);

                        // Fills AdministradoraNome from the person's ApelidoOuNome before the
                        // method's audit fragment is built at the end of this branch.
                        if (formaPagamento.PessoaID != null)
                        {
                            PessoaRepository pessoaRepository = new PessoaRepository(context);
                            var pessoa = pessoaRepository.ObterPorId(formaPagamento.PessoaID);
                            if (pessoa != null) formaPagamento.AdministradoraNome = pessoa.ApelidoOuNome;
                        }

                        // Each condition gets its CondicaoPagamentoNome looked up and is logged as
                        // 'Adicionado'. A condition id with no row is logged without a name.
                        int ContarCondicoesPagamento = formaPagamento.FormaPagamentoCondicaoPagamento.Count();
                        CondicaoPagamentoRepository condicaoPagamentoRepository = new CondicaoPagamentoRepository(context);

                        for (UInt16 i = 0; i < ContarCondicoesPagamento; i++)
                        {
                            FormaPagamentoCondicaoPagamento psNovo = formaPagamento.FormaPagamentoCondicaoPagamento.ElementAt(i);

                            var condicaoPagamento = condicaoPagamentoRepository.ObterPorId(psNovo.CondicaoPagamentoID);
                            if (condicaoPagamento != null)
                            {
                                psNovo.CondicaoPagamentoNome = condicaoPagamento.Nome;
                            }

                            auditoria.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(psNovo, "Adicionado"));
                        }

                        // The method's own fragment is appended after the fragments of its
                        // conditions.
                        auditoria.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(formaPagamento, null));

                        string auditoriaAlterarPropriedade = auditoria.ToString();

                        // An audit record is written only when at least one fragment was produced.
                        if (auditoriaAlterarPropriedade != string.Empty)
                        {

                            // Trim(',') strips commas at both ends of the joined fragments, and
                            // the brackets wrap them into a list; for example '{a},{b},' becomes
                            // '[{a},{b}]'.
                            auditoriaAlterarPropriedade = "[" + auditoriaAlterarPropriedade.Trim(',') + "]";
                            var auditor = auditoriaRepository.CriarAuditoria((byte)AuditoriaTipo.Inclusao, "Forma Pagamento", rota, rota, (formaPagamento.ID).ToString(), auditoriaAlterarPropriedade, usuario);
                            auditoriaRepository.Salvar(auditor,usuario);
                        }
                    }
                    else
                    {
                        // An edit needs permission on the edit route of the user's permission
                        // group.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/FormaPagamento/Editar", ""))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Dinheiro)
                        {
                            // Excludes the method being edited. Only non-deleted cash methods
                            // block changing another method to cash.
                            if (context.FormaPagamento.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.ID != formaPagamento.ID && f.Tipo == (byte)FormaPagamentoTipo.Dinheiro && f.Status == 0) != null)
                            {
                                result.Message = "Já existe uma forma de pagamento do tipo Dinheiro";
                                return result;
                            }
                        }

                        // ObterPorId returns the tracked stored row, and the changes made to
                        // entity below are what SaveChanges writes. A row belonging to another
                        // company is reported as not found.
                        FormaPagamento entity = ObterPorId(formaPagamento.ID);
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        {
                            result.Message = "Forma de pagamento não encontrada";
                            return result;
                        }
                        // The stored and the incoming method each get AdministradoraNome from
                        // their own PessoaID, so a changed administrator shows both old and new
                        // names in the comparison below.
                        if (entity.PessoaID != null)
                        {
                            PessoaRepository pessoaRepository = new PessoaRepository(context);
                            var pessoa = pessoaRepository.ObterPorId(entity.PessoaID);
                            if (pessoa != null) entity.AdministradoraNome = pessoa.ApelidoOuNome;
                        } 
                        if (formaPagamento.PessoaID != null)
                        {
                            PessoaRepository pessoaRepository = new PessoaRepository(context);
                            var pessoa = pessoaRepository.ObterPorId(formaPagamento.PessoaID);
                            if (pessoa != null) formaPagamento.AdministradoraNome = pessoa.ApelidoOuNome;
                        }

                        // Counts only Ativo conditions on each side. The branches below pair old
                        // and new items by their position in the collections (ElementAt), not by
                        // ID. Example: old 2, new 3 compares positions 0 and 1 and logs position 2
                        // as 'Adicionado'; old 3, new 1 compares position 0 and logs positions 1
                        // and 2 as 'Removido'.
                        int ContarCondicoesPagamentoOld = entity.FormaPagamentoCondicaoPagamento.Count(c => c.Status == (byte)Status.Ativo);
                        int ContarCondicoesPagamentoNew = formaPagamento.FormaPagamentoCondicaoPagamento.Count(c=>c.Status == (byte)Status.Ativo);

                        CondicaoPagamentoRepository condicaoPagamentoRepository = new CondicaoPagamentoRepository(context);

                        if (ContarCondicoesPagamentoOld < ContarCondicoesPagamentoNew)
                        {
                            // Names are looked up for both items of each pair before
                            // ComparaPropriedadesCriarCampoJson receives the old item and then the
                            // new one.
                            for (UInt16 i = 0; i < ContarCondicoesPagamentoOld; i++)
                            {
                                FormaPagamentoCondicaoPagamento psOld = entity.FormaPagamentoCondicaoPagamento.ElementAt(i);
                                FormaPagamentoCondicaoPagamento psNew = formaPagamento.FormaPagamentoCondicaoPagamento.ElementAt(i);

                                var condicaoPagamento = condicaoPagamentoRepository.ObterPorId(psOld.CondicaoPagamentoID);
                                if (condicaoPagamento != null)
                                {
                                    psOld.CondicaoPagamentoNome = condicaoPagamento.Nome;
                                }

                                condicaoPagamento = condicaoPagamentoRepository.ObterPorId(psNew.CondicaoPagamentoID);
                                if (condicaoPagamento != null)
                                {
                                    psNew.CondicaoPagamentoNome = condicaoPagamento.Nome;
                                }

                                auditoria.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(psOld, psNew));
                            }

                            // Items past the old count exist only in the request and are logged as
                            // added.
                            for (int i = ContarCondicoesPagamentoOld; i < ContarCondicoesPagamentoNew; i++)
                            {
                                FormaPagamentoCondicaoPagamento psNew = formaPagamento.FormaPagamentoCondicaoPagamento.ElementAt(i);
                                var condicaoPagamento = condicaoPagamentoRepository.ObterPorId(psNew.CondicaoPagamentoID);
                                if (condicaoPagamento != null)
                                {
                                    psNew.CondicaoPagamentoNome = condicaoPagamento.Nome;
                                }

                                auditoria.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(psNew, "Adicionado"));

                            }
                        }
                        else if (ContarCondicoesPagamentoOld > ContarCondicoesPagamentoNew)
                        {
                            for (UInt16 i = 0; i < ContarCondicoesPagamentoNew; i++)
                            {
                                FormaPagamentoCondicaoPagamento psOld = entity.FormaPagamentoCondicaoPagamento.ElementAt(i);
                                FormaPagamentoCondicaoPagamento psNew = formaPagamento.FormaPagamentoCondicaoPagamento.ElementAt(i);

                                var condicaoPagamento = condicaoPagamentoRepository.ObterPorId(psOld.CondicaoPagamentoID);
                                if (condicaoPagamento != null)
                                {
                                    psOld.CondicaoPagamentoNome = condicaoPagamento.Nome;
                                }

                                condicaoPagamento = condicaoPagamentoRepository.ObterPorId(psNew.CondicaoPagamentoID);
                                if (condicaoPagamento != null)
                                {
                                    psNew.CondicaoPagamentoNome = condicaoPagamento.Nome;
                                }

                                auditoria.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(psOld, psNew));

                            }

                            // Items past the new count exist only in the stored row and are logged
                            // as 'Removido'.
                            for (int i = ContarCondicoesPagamentoNew; i < ContarCondicoesPagamentoOld; i++)
                            {
                                FormaPagamentoCondicaoPagamento psOld = entity.FormaPagamentoCondicaoPagamento.ElementAt(i);

                                var condicaoPagamento = condicaoPagamentoRepository.ObterPorId(psOld.CondicaoPagamentoID);
                                if (condicaoPagamento != null)
                                {
                                    psOld.CondicaoPagamentoNome = condicaoPagamento.Nome;
                                }

                                auditoria.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(psOld, "Removido", false));

                            }


                        }
                        else
                        {
                            // With equal counts every position is compared as a pair, and nothing
                            // is logged as added or removed.
                            for (UInt16 i = 0; i < ContarCondicoesPagamentoOld; i++)
                            {
                                FormaPagamentoCondicaoPagamento psOld = entity.FormaPagamentoCondicaoPagamento.ElementAt(i);
                                FormaPagamentoCondicaoPagamento psNew = formaPagamento.FormaPagamentoCondicaoPagamento.ElementAt(i);

                                var condicaoPagamento = condicaoPagamentoRepository.ObterPorId(psOld.CondicaoPagamentoID);
                                if (condicaoPagamento != null)
                                {
                                    psOld.CondicaoPagamentoNome = condicaoPagamento.Nome;
                                }

                                condicaoPagamento = condicaoPagamentoRepository.ObterPorId(psNew.CondicaoPagamentoID);
                                if (condicaoPagamento != null)
                                {
                                    psNew.CondicaoPagamentoNome = condicaoPagamento.Nome;
                                }

                                auditoria.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(psOld, psNew));

                            }
                        }

                        // Compares the whole stored row with the incoming one before any field is
                        // copied. After the assignments below both would hold the same values and
                        // no change would be logged.
                        auditoria.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entity, formaPagamento));


                        entity.Ativo = formaPagamento.Ativo;
                        entity.Venda = formaPagamento.Venda;

                        // TEF drives two fields: when it is on, EditarParcela is forced false and
                        // Modelo becomes Terminal; when it is off, both come from the request.
                        entity.TEF = formaPagamento.TEF;
                        if (entity.TEF) entity.EditarParcela = false;
                        else entity.EditarParcela = formaPagamento.EditarParcela;

                        if (entity.TEF) entity.Modelo = (byte)FormaPagamentoModelo.Terminal;
                        else entity.Modelo = formaPagamento.Modelo;

                        entity.Codigo = formaPagamento.Codigo;
                        entity.Nome = formaPagamento.Nome;
                        entity.Imagem = formaPagamento.Imagem;
                        entity.Tipo = formaPagamento.Tipo;
                        entity.CartaoTaxa = formaPagamento.CartaoTaxa;
                        entity.CredenciadoraCartao = formaPagamento.CredenciadoraCartao;
                        entity.OperacaoTipo = formaPagamento.OperacaoTipo;

                        // PessoaID is kept only for card, ticket, boleto and digital wallet. For
                        // any other Tipo the administrator link is cleared even if one was sent.
                        if ((formaPagamento.Tipo == (byte)FormaPagamentoTipo.Cartao || formaPagamento.Tipo == (byte)FormaPagamentoTipo.Ticket || formaPagamento.Tipo == (byte)FormaPagamentoTipo.Boleto || formaPagamento.Tipo == (byte)FormaPagamentoTipo.CarteiraDigital) && formaPagamento.PessoaID != null)
                        {
                            entity.PessoaID = formaPagamento.PessoaID.Value;
                        }
                        else entity.PessoaID = null;

                        // ContaFinanceiraNome is blanked when no account is set, and the
                        // collecting agent id and name are cleared with it. With an account, a
                        // missing agent id leaves an empty agent name.
                        entity.ContaFinanceiraID = formaPagamento.ContaFinanceiraID;
                        entity.ContaFinanceiraNome = formaPagamento.ContaFinanceiraID != null ? formaPagamento.ContaFinanceiraNome : "";

                        if (formaPagamento.ContaFinanceiraID == null)
                        {
                            entity.ContaFinanceiraAgenteCobradorID = null;
                            entity.ContaFinanceiraAgenteCobradorNome = null;
                        }
                        else
                        {
                            entity.ContaFinanceiraAgenteCobradorNome = formaPagamento.ContaFinanceiraAgenteCobradorID != null ? formaPagamento.ContaFinanceiraAgenteCobradorNome : "";
                            entity.ContaFinanceiraAgenteCobradorID = formaPagamento.ContaFinanceiraAgenteCobradorID;
                        }

                        // These counts are taken before the condition sync below. When the number
                        // of active conditions changes, the change is written to usuario's audit
                        // fields before SaveChanges(usuario) receives that user. For example,
                        // going from 2 to 3 gives 'Condições de Pagamento|2 registro(s)|3
                        // registro(s)'. The finally block clears some of these fields.
                        int ContarCondicoesPagamentoNew1 = formaPagamento.FormaPagamentoCondicaoPagamento.Count(c => c.Status == (byte)Status.Ativo);
                        int ContarCondicoesPagamentoOld1 = entity.FormaPagamentoCondicaoPagamento.Count(c => c.Status == (byte)Status.Ativo);

                        if (ContarCondicoesPagamentoOld1 != ContarCondicoesPagamentoNew1)
                        {
                            usuario.Auditoria = string.Format("Condições de Pagamento|{0} registro(s)|{1} registro(s)", ContarCondicoesPagamentoOld1, ContarCondicoesPagamentoNew1);
                            usuario.Entidade = "FormaPagamento";
                            usuario.RegistroID = entity.ID.ToString();
                            usuario.Tela = "Forma Pagamento";
                            usuario.Rota = "/Financeiro/FormaPagamento";
                        }

                        entity.Dias = formaPagamento.Dias;
                        // For non-TEF methods this copies the incoming Modelo again.
                        if (!entity.TEF) entity.Modelo = formaPagamento.Modelo;
                        // Operadora and Fintech are copied exactly as sent, including null.
                        entity.Operadora = formaPagamento.Operadora;
                        entity.Fintech = formaPagamento.Fintech;

                        // On edit, an empty credential clears the stored one to an empty string,
                        // and any non-empty value passes through Codificar again. So the request
                        // decides the stored value; leaving a field out does not keep the old one.
                        if (!string.IsNullOrEmpty(formaPagamento.ClientID))
                        {
                            entity.ClientID = Infra.Security.Cryptography.Codificar(formaPagamento.ClientID);
                        }
                        else
                        {
                            entity.ClientID = "";
                        }

                        if (!string.IsNullOrEmpty(formaPagamento.ClientSecret))
                        {
                            entity.ClientSecret = Infra.Security.Cryptography.Codificar(formaPagamento.ClientSecret);
                        }
                        else
                        {
                            entity.ClientSecret = "";
                        }

                        if (!string.IsNullOrEmpty(formaPagamento.Chave))
                        {
                            entity.Chave = Infra.Security.Cryptography.Codificar(formaPagamento.Chave);
                        }
                        else
                        {
                            entity.Chave = "";
                        }

                        // Same condition as the check at the top. For these types the conditions
                        // are synced: stored rows whose ID is missing from the request get Status
                        // Excluido, request items with ID 0 become new rows, and existing ones
                        // have their CondicaoPagamentoID updated.
                        if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Cartao && (formaPagamento.OperacaoTipo == 1) || formaPagamento.Tipo == (byte)FormaPagamentoTipo.Boleto || formaPagamento.Tipo == (byte)FormaPagamentoTipo.Cheque || formaPagamento.Tipo == (byte)FormaPagamentoTipo.Crediario)
                        {

                            // Walks from the end. Stored rows are only marked Excluido here, never
                            // removed from the collection.
                            for (int i = entity.FormaPagamentoCondicaoPagamento.Count - 1; i >= 0; i--)
                            {
                                if (!formaPagamento.FormaPagamentoCondicaoPagamento.Any(x => x.ID == entity.FormaPagamentoCondicaoPagamento.ElementAt(i).ID))
                                {
                                    entity.FormaPagamentoCondicaoPagamento.ElementAt(i).Status = (byte)Status.Excluido;
                                }
                            }
                            foreach (FormaPagamentoCondicaoPagamento item in formaPagamento.FormaPagamentoCondicaoPagamento)
                            {
                                // For ID 0 a new link row is created with only CondicaoPagamentoID
                                // set and then added to the entity's collection.
                                var itemUPD = item.ID == 0 ? new FormaPagamentoCondicaoPagamento() : entity.FormaPagamentoCondicaoPagamento.FirstOrDefault(x => x.ID == item.ID);
                                itemUPD.CondicaoPagamentoID = item.CondicaoPagamentoID;

                                if (item.ID == 0)
                                {
                                    entity.FormaPagamentoCondicaoPagamento.Add(itemUPD);
                                }
                            }
                        }
                        else
                        {
                            // Other types take PagamentoImediato from the request and have every
                            // condition link marked Excluido, whatever the request carried.
                            entity.PagamentoImediato = formaPagamento.PagamentoImediato ?? null;

                            for (int i = entity.FormaPagamentoCondicaoPagamento.Count - 1; i >= 0; i--)
                            {
                                entity.FormaPagamentoCondicaoPagamento.ElementAt(i).Status = (byte)Status.Excluido;
                            }
                        }

                        // Establishment links missing from the request are removed from the
                        // context rather than marked. Counting down keeps the lower indexes still
                        // to be visited valid if a removal shrinks the collection.
                        for (int i = entity.FormaPagamentoEstabelecimento.Count - 1; i >= 0; i--)
                        {
                            if (!formaPagamento.FormaPagamentoEstabelecimento.Any(x => x.ID == entity.FormaPagamentoEstabelecimento.ElementAt(i).ID))
                            {
                                context.FormaPagamentoEstabelecimento.Remove(entity.FormaPagamentoEstabelecimento.ElementAt(i));
                            }
                        }

                        foreach (var item in formaPagamento.FormaPagamentoEstabelecimento)
                        {
                            // ID 0 creates a new link. An ID not found among the stored links
                            // gives null and is skipped by the check below.
                            var itemUPD = item.ID == 0 ? new FormaPagamentoEstabelecimento() : entity.FormaPagamentoEstabelecimento.FirstOrDefault(x => x.ID == item.ID);
                            if (itemUPD != null)
                            {
                                itemUPD.FormaPagamentoID = formaPagamento.ID;
                                itemUPD.EstabelecimentoID = item.EstabelecimentoID;

                                if (item.ID == 0)
                                {
                                    entity.FormaPagamentoEstabelecimento.Add(itemUPD);
                                }
                            }
                        }

                        // One SaveChanges writes the entity fields, the condition changes and the
                        // establishment changes together, and receives usuario with the audit
                        // fields set above.
                        context.SaveChanges(usuario);

                        // The edit audit uses type Edicao. It is saved after the entity changes
                        // but still inside the transaction, so both are committed together.
                        string auditoriaAlterarPropriedade = auditoria.ToString();
                        if (auditoriaAlterarPropriedade != string.Empty)
                        {
                            auditoriaAlterarPropriedade = "[" + auditoriaAlterarPropriedade.Trim(',') + "]";
                            var auditor = auditoriaRepository.CriarAuditoria((byte)AuditoriaTipo.Edicao, "Forma Pagamento", rota, rota, (formaPagamento.ID).ToString(), auditoriaAlterarPropriedade, usuario);
                            auditoriaRepository.Salvar(auditor,usuario);
                        }
                    }

                    // Both branches reach this point; only here do the insert or update and the
                    // audit record become permanent.
                    transaction.Commit();
                    result.Success = true;
                }
                catch (Exception e)
                {
                    // Any exception is turned into a Message. Commit was not reached, so the
                    // transaction is disposed uncommitted.
                    result.Message = Infra.Resource.InnerException.Exception(e);
                }
                finally
                {
                    // The finally block also runs on early returns, so usuario's Auditoria,
                    // Entidade and RegistroID are blanked after every call.
                    transaction.Dispose();
                    usuario.Auditoria = string.Empty;
                    usuario.Entidade = string.Empty;
                    usuario.RegistroID = string.Empty;
                }

                return result;
            }
        }

        /// <summary>
        /// Lighter save that throws instead of returning a message. Permissions use the /Fiscal
        /// routes, inserts enforce the single cash method and take EmpresaID from the user, and
        /// edits copy only Ativo, Nome and Tipo. No audit record is written.
        /// </summary>
        public void SalvarSimples(FormaPagamento formaPagamento, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    if (formaPagamento.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/FormaPagamento/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Dinheiro)
                        {
                            var formaPagamentos = ObterTodosTipoDinheiro(usuario.EmpresaID);
                            if (formaPagamentos != null && formaPagamentos.Any())
                                throw new Exception("Já existe uma forma de pagamento do tipo Dinheiro");
                        }
                        // EmpresaID always comes from the logged-in user and never from the
                        // request.
                        formaPagamento.EmpresaID = usuario.EmpresaID;
                        Novo(formaPagamento,usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/FormaPagamento/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        FormaPagamento entity = ObterPorId(formaPagamento.ID);
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Forma de pagamento não encontrada");
                        entity.Ativo = formaPagamento.Ativo;
                        entity.Nome = formaPagamento.Nome;
                        entity.Tipo = formaPagamento.Tipo;
                    }

                    // Both branches share one Save and one Commit. A throw before them leaves the
                    // transaction uncommitted when it is disposed.
                    context.Save();
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // Rethrows with the original stack intact, and the finally block still
                    // disposes the transaction.
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Soft delete: the row is not removed. Its Status becomes Excluido, an Exclusao audit
        /// entry with the method's name is saved, and SaveChangesBasic writes the change.
        /// </summary>
        public override void Excluir(FormaPagamento formaPagamento, Usuario usuario)
        {
            try
            {
                formaPagamento.Status = (byte)Status.Excluido;

                string rota = "Financeiro/FormaPagamento";
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                // The audit detail is a hand-built string that holds the method name as 'atual'
                // with an empty 'anterior'.
                var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Forma Pagamento", rota, rota, formaPagamento.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + formaPagamento.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                context.SaveChangesBasic();
            }
            catch (Exception e)
            {
                // Wraps any failure in a new Exception that carries the text from
                // InnerException.Exception, so the original exception type and stack are not kept.
                throw new Exception(Infra.Resource.InnerException.Exception(e));
            }
        }

        /// <summary>
        /// Projects the entities into anonymous objects for serialization. Select over a List runs
        /// lazily, so the navigation properties are read only when the result is enumerated, and
        /// the context must still be usable at that point.
        /// </summary>
        public object GetJson(List<FormaPagamento> objetos, string empresaGuid)
        {
            // An empty Imagem or 'produtodefault.png' yields the built-in base64 image; any other
            // name is converted by ImageToBase64 with empresaGuid. Related GUIDs become strings,
            // or empty strings when the navigation is null. CondicaoPagamentoVendaAuxiliar is true
            // when any condition link exists, of any Status. ClientID, ClientSecret and Chave are
            // returned as stored.
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Status,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.EmpresaID,
                i.Codigo,
                i.Nome,
                i.Ativo,
                Imagem = string.IsNullOrEmpty(i.Imagem) || i.Imagem == "produtodefault.png"? "iVBORw0KGgoAAAANSUhEUgAAAQQAAADCCAMAAACYEEwlAAAARVBMVEX////W1tampqajo6Pb29vT09Ph4eH8/Pzw8PDZ2dne3t74+Pi2trbo6OjQ0ND5+fnm5ubBwcGsrKzKysqvr6++vr61tbW9JYJMAAANT0lEQVR4nO1daYOrKgytVQSlLl1m/v9Pfa6tJGFRAe28e77duTOKh+SQhO1y+Yd/OBj8g6ObEh9cSlG1ZZ6VWTEgK8s8b4WQzdFNiwHORZVnCavrBKP/KctaIf+wXXBZ5QljjPj8JeqasSyv/iITsiotHw+pSErxl3joXKDzgFUcTOgM4ujG+4HsGNiMzjPE1/PAq2yTCSg8lOLoz9gDmW/zAsRDVn3r2CkyahzcSEPSfiENvKPAixV80H6bOIjSjyMswYqvokEUvq1g5qH9ltBB5v60AKJOqm+ggVdhjGAGK84/YArHyGhIIbr0cUIx/MyRh/zcA0XT2j+k+42izCvRJ87NXE5oGtn9oEswCycazmwMorBwwLq0qOpTZZ1j846MNkssosLq8xqDxQy6PMBxjGs6Imwp9zlHS2nMEliWi1W91+feBoNgdRvqQ3ZAmBhIynUMjJDm7Ks8nUu0hl7LNlcFuGhN1J5LH7mhbLSzQNRUBhrOxEKjVbE69yBgQhtBsPMIg9T2VOlJw7UhGMv9vGA3BC0HvRp6ewevNCEIy04hjzoOPMf4PKdtoS5OkFHRQyMLkPTKkjSGE7BA54wsCxLQ6RLUgz1C0M2qAr1OE5Vmh9oCqQeBzGBERdasjlRH0g4CB/WSDBqOswVJ9AoLHsU1OcECKwO/VQdOjo0RUtyKePFRURNVBIrjnJQU1aHE2Ag6eInTFEF1wAHZlKaMFKlDJJFMFNGLTZpgOZotNJgFlkQeIqSh5BOJBcIjIoujae0NiyRRhEdEFUdqqD6DR9QRZUGTMRzPAosXOXL7NFGkMQJ1RixXpDJaXPaJFC/gMSqSQ0j85gbVO1icVUbIMVkW47UXjvVIXjiKnSJFTThujVKARvMAdR+vcjxgRGGB4zJLBIfAYjRRjyuAUViQSKUjZNXI/sp5VEKrdOJMjWBZCG4KWBU/r0QeEWfAQnJUhH4jNL7ld2JdYFWEPS0cdkvo4ha0PXVEIiZIYiw2Q9YZOG6EWgz975gxAqlRUFNAQwP6xEPGCA4r0EFNARgCVcY4RB1h+FwHNAUUqhPvwrGjloVGVG2WZWW7f18HNMCApgAVgQxL3GJHLpL77+N6TdP0er0+bs99i7eRnwYzBfgmXVSCy05Vo/aMYLfr8PUzOi4ed8NEtigT84IPyHywShtcRKVN2CzqKO4TA+kb479+dWFO/ehZMgWgrh20G+DDDLUsHEF/WJD3yQbS133Gz2P60YP0sOf0vyYWoPkFCtlhoGSyOIKF0dZ5cp0pWP5985z94gd7s5j/72aQuwZaXxhpBBGz0eB06sjvsxI8wMdOvU0ZQ6n7GwUgWg0zSsI1apYSjiZeSOZefcLHv94imYD/Kt4Savow2L4g0ggrizamNeqYTN4A28hv70+FBGVOlgBVIcSsHKiqMVLIq+Q5CN3QWKLuOPx4HApg7MB/PkNmersv8fv+j+kHT3K4BKFciFwSWBtRMGmSxzzijV2m8YihY9Ma/vXbHZSxcx4/wc+vN/x+OBMQoMIEvQH1RftadOXDVHcs+l95gQcUy9jJjvR6R/IP4hj//gBrzEh2cjUCHG2hRHWoav7g9Ka0MX+s4uCKHnBBdQX/mVtjcbgWdGQ6KjkRQfc/7tUxfTyzctwGViY/6+xgYgHaApAt7+MD8Aa4LEeijpxtwaQLpN+vYAEOsyCcY77jJYs3PPFX6NSxXo6UOwHska8cxVcCKC/0BmwIV5s6JsRfrAUyBZtw7QNYxo1Ki2S/6mzBHwsP0EwwO+a59g6eDodgwhsGFqzquBMptEggCn4nhdXeRJOtN833zCxo8ojdLKDgG5DgN1KwPPxX20qjOmZ7WUihSQKj8xopgGQdhrxaS9Cr4yite3UBWQJY8etVGYGvoSxaT8I1fWnU8cPCxjCBIsHW0D0AuoiszEDCO2qCJIxPqdo2L56g7LqdBDgv6VMZQdUGBSEmErTquHyMbJ+PLZEzTmFUp/OpjKAb0aONJGjVUQ25ePlaTQMmQZ368VpTAM1HMbmZBIs6Ll6z1howCWpU53PhVKO2Hc9xWUhwZkHcV1YVLCT4HB6kbeCxkdCxMLiQURcG1KtYwCSA/vIYOIPqHbYxKwmzLqC1ZqjyUa5hAZMAij8eN44Km9rYSdDGC5iFXSRcgpEAwoRNJEwsEJk1fNyKlIIgQX2+xzEShAn4wS4kuLOgyUkdSVBcNxgJRBXXiYS3OkISIAvNrysLBAltKBJssZIrCbfpcbaRsvJHgrdoCSgusRTGjYR3SdAaL7iGCwQJVhE/loRPRdAaNQlvJHgLGSEJ+DfcLOHzodzmEY7zEF9HQvqz/AuLOsK5nD9DghrCauqOE8ga/h8gQV1c0BA7hpa/4OYPX0fCL9BTszq6pRDfRkJ6R3+Fd+58WBDWBx5MwqYhMmXoscSJbW8W5Mv6xLgkACnfSAKxcASPlG8WuHYqYx0J/uprPsJmeiUmWsXxbrVb/BUvbPaSQGmWo2rV8eQk+LQEvUdsJSFYPaGlWrmWBE3NU6eObCsJql35I8FLeU27og5vO3ZmIWZ5zUOhFS9c/EATOzqwYC20elzmvb/kDvMnteEadbSzQJTc1XVFHkvuoJhfrp586QFXbxpZGD3COgkRc/IFTMNhR3PKIg3BG3EcwcjCahLUwrjX8wvAqmE04e1Egl4U9COlxRaIWelwE7K7puZnwDQSsABJqB10AZNQhgoT9i3S+LTYuOyco3NZmN0W8CINm83uwI7lOosW/xrfofWINSSEXK6zfeGW0mRLm3TqaFgQhRZuqQ31u6QVGCp0Ncd5h4c5dEH7vidd0LOASAi5hA/ojfNiTthmXF1SgE+JsURNcRdzWpb1OpJgdQhciTezAEmA2z78LuuFOwkAxa4kXK+WjavEiUEmj4AkAEnwvMAb7CSAQYg7CcYNz5e1LEASAm99AXYKHu9OwvVqaRmOFwwsABICb/qwbP9ZQwLaAAuA8wh91ARIgLu5fW//MW8EW0MCuSd8+v7hsbrZWoIFQILZXD3A6G6rSLimD/LUAd6+0l+aBV28oJIAz1Dwf5gLPHdO+Qzn9TUfGuB1ODL7uaZdaN0/F3kE0+iCSkLwzaHmnZfrLGFo/vW2uAdDZPfHdJzGq6FY0KijUsKOsE0YLqJXKivu680WH9B99evn/nz+/C53PKRDBQqfgErqgrIHCm5WC3GAgunogGo9B28m4E6HaaWfU/VVyUsjHB1gPESCO02fuhKjUUdsC8okL2xfmGMZTceJOE2VrGQBOgTWBWXdB6h+BTqKD563pRwMs3Z8MLMwVqaROoKRUjEEeLBMoDuBYFCqmIK4+mWh/wRLxU1NzGH+GerEN3jYlDJIiy17mAwsDB5hGiPUjdJQETxn0YsXwY5R9Ff8+DSGURfw/VezR6QPNQWBHRTutFpgcvC2mfb+AKeh7ME0UsIenmZrn6ruoTv6wp1FaD2KUFZl5gvFEA02+MYj6vsgVyFPpXQ4lNI3dBG0gpiHUuIzkmOcPaoZKZe/AoeRsOdXQ6EKf1C0vgb9AZrUDmkItiOLA4G40kP5SiRVeO2AX6BMP8aRxGZdQHM2wW9mMx1jHg666usAdDJueOtE/hflmhVd7Hg55EB7HDZGObufS83cFHGVcYzboNCNL92IFePAdloXjrnkgsrzZRyPoHThoOtOCG0MfqHCCHzzkkCjY6SLb+Aa6oGFKHdQESMlMo5o188TUp1HYQGrI2pIvNvh8LVokW4vtbEQ8Vo06tQkFuNKD/qyzGUrot6biXvkwCtDP4h7jyxxaWasm2wNt/PFvlGYuJoukkfwQnNza/TrU+mLdCPFKRqPiH+RLn17aOhEfgQRL/SIFSEoIEio48Rr6I6+JGqEsASckRptMnx/8DNds665Vzk0Cw3lh3AKJCIEbk3nEmHlUeJkMolU2dGAvGecZQFlGt9fO7wxyl2tOmguVw4lUhKXUI62gx5kzyR1mDG7qmnOD7WDHqQuJCxA5RFPUY+vKg7nQKMLvZ/6HSaIuyin9xzsCyM0usCS3J9PcEEOCodr4gd0vNDDFw2CFsQDYyQMXPufUfugQWcFp+LgQh2++kYJVzGvQ0MlCjMHh+RMWnBcgf4gqzabg4BrkRSci4OLbqiceqwzhw36JStjXbU8iSQuITODMXQqnq/jQVY5nlVYIHCKshlUsWnJA3P1i0a0GbM87HSuMEMv43PT66SshOS6GVzOG9kRkJhsaqAzP6ErzGgsxjB8QZIUZV4JIWTT8AlN9/FCVHlmqCUvcFozGCHMsyMKF0lRvBctzj9ywZnNYASn80pvYBEKeB4gc03G64OCJM7khgcIQwD5P6Hg0id9pbOHu1NQ7LuFPD64s0I649soGCCsSyr+PAU9pDnydUYXap5+VDSgqXTlEHcGkvwrBkUjZLVDHViRi2/1AxVcbLSHP8PAhMZcG0Co6201iLODDyWC2hZOsrrLufMqyirZY8B5nyrSVHQ/rDsPaMUf/v4lmj5vLvMyKwZkZVnm3deLfTXZ7wT/4Oim/MM/DPgPXeGpmiPwNl8AAAAASUVORK5CYII=" : Infra.Resource.Imagem.ImageToBase64(empresaGuid, i.Imagem),
                i.OperacaoTipo,
                i.OperacaoTipoNome,
                i.PagamentoImediato,
                i.CartaoTaxa,
                i.CredenciadoraCartao,
                ContaFinanceiraGUID = i.ContaFinanceira != null ? i.ContaFinanceira.GUID.ToString() : "",
                ContaFinanceiraAgenteCobradorGUID = i.ContaFinanceiraAgenteCobrador != null ? i.ContaFinanceiraAgenteCobrador.GUID.ToString() : "",
                EstabelecimentoGUID = i.Estabelecimento != null ? i.Estabelecimento.GUID.ToString() : "",
                PessoaGUID = i.Pessoa != null ? i.Pessoa.GUID.ToString() : "",
                i.Tipo,
                i.TipoNome,
                i.Venda,
                i.TEF,
                i.EditarParcela,
                CondicaoPagamentoVendaAuxiliar = i.FormaPagamentoCondicaoPagamento.Any(),
                i.Modelo,
                i.Operadora,
                i.Fintech,
                i.ClientID,
                i.ClientSecret,
                i.Chave,
                i.Dias,
                FormaPagamentoCondicaoPagamento = i.FormaPagamentoCondicaoPagamento.Select(x => new
                {
                    x.ID,
                    x.FormaPagamentoID,
                    x.GUID,
                    x.CondicaoPagamentoID,
                    x.CondicaoPagamento.Nome,
                    x.Status,
                    CondicaoPagamentoGUID = x.CondicaoPagamento.GUID.ToString(),
                    x.CondicaoPagamento.GerarCustoComoPagoDespesa,
                    x.CondicaoPagamento.CustoAoMes,
                    CondicaoPagamentoParcela = x.CondicaoPagamento.CondicaoPagamentoParcela.Select(y => new
                    {
                        y.ID,
                        y.CondicaoPagamentoID,
                        y.GUID,
                        y.Parametro,
                        y.Tipo,
                        y.TipoNome,
                        y.NumeroDias
                    })
                }),
                FormaPagamentoEstabelecimento = i.FormaPagamentoEstabelecimento.Select(x => new
                {
                    x.ID,
                    x.FormaPagamentoID,
                    x.GUID,
                    x.EstabelecimentoID,
                    Estabelecimento = x.Estabelecimento.GUID.ToString()
                })
            });
        }
    }
}
