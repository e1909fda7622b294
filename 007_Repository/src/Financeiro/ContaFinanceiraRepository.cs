/*
 * Reads and writes financial accounts (ContaFinanceira) and their child links to establishments,
 * users and collecting agents, through the EF context inherited from GenericRepository. The
 * account queries all filter by company and Status == 0. They differ in whether they drop inactive
 * or PDV cash accounts, whether they restrict by linked establishments or users, and whether they
 * return entities or id/name pairs for combo boxes. Salvar runs inside one database transaction:
 * it prepares agent tokens, checks the create or edit permission route, builds an audit diff while
 * the stored entity still holds its old values, then copies the edit onto the tracked entity,
 * saves and writes the audit record. Excluir sets a status and writes an audit entry, and GetJson
 * shapes loaded accounts into anonymous objects for serialization.
 */
using Dapper;
using Infra;
using Infra.Resource;
using Infra.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using Repository.dbo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Transactions;
using ViewModels.Componente;

namespace Repository.Financeiro
{
    /// <summary>
    /// Every query and the save path use the inherited context, and the helper repositories created
    /// in Salvar are built over that same context, so they share one change tracker.
    /// </summary>
    public class ContaFinanceiraRepository : GenericRepository<ContaFinanceira>
    {
        /// <summary>
        /// The context is handed to the base class and later reused when Salvar creates its helper
        /// repositories.
        /// </summary>
        public ContaFinanceiraRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns the company's active, non-PDV accounts with Status 0, ordered by name; an
        /// unknown company ID yields an empty list rather than an error.
        /// </summary>
        public IList<ContaFinanceira> ObterTodosAtivos(int empresaID)
        {
            // These four conditions (company, Ativo, not ContaCaixaPDV, Status == 0) form the base
            // filter that most methods below repeat, so changing what counts as an available
            // account means updating each copy.
            var objetos = context.ContaFinanceira
                .Where(w => w.EmpresaID == empresaID && w.Ativo && !w.ContaCaixaPDV && w.Status == 0)
                .OrderBy(o => o.Nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Loads every establishment link whose ContaFinanceiraID is in the given list, with no
        /// check on company, Ativo or Status; an empty list gives an empty result because Contains
        /// is false for every row.
        /// </summary>
        public IList<ContaFinanceiraEstabelecimento> ObterTodosEstabelecimentosAtivos(List<int> contasfinanceiras)
        {
            var objetos = context.ContaFinanceiraEstabelecimento
                .Where(w => contasfinanceiras.Contains(w.ContaFinanceiraID))
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Uses the same filter as ObterTodosAtivosComboBox narrowed to one ID, so the result is
        /// that account as an id/name pair, or empty when the account is inactive, a PDV cash
        /// account, not Status 0, or owned by another company.
        /// </summary>
        public IList<ComboBoxMedioID> ObterTodosAtivosComboBoxPorID(int empresaID, int contaID)
        {
            // Projecting to ComboBoxMedioID inside the query means only ID and Nome are read from
            // the database; ordering is applied to the projected name.
            var objetos = context.ContaFinanceira
                .Where(w => w.ID == contaID && w.EmpresaID == empresaID && w.Ativo && !w.ContaCaixaPDV && w.Status == 0)
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                })
                .OrderBy(o => o.nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Returns id/name pairs for all accounts passing the base filter, for filling a selection
        /// list.
        /// </summary>
        public IList<ComboBoxMedioID> ObterTodosAtivosComboBox(int empresaID)
        {
            var objetos = context.ContaFinanceira
                .Where(w => w.EmpresaID == empresaID && w.Ativo && !w.ContaCaixaPDV && w.Status == 0)
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                })
                .OrderBy(o => o.nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Adds an establishment restriction: an account with no establishment links counts as open
        /// to all, otherwise at least one link must name an establishment in estabelecimentosId.
        /// Example: an account linked to establishments 3 and 7 is returned for the list {7, 9} and
        /// dropped for {9}, while an account with no links is returned for both.
        /// </summary>
        public IList<ContaFinanceira> ObterTodosAtivosPorEstabelecimento(int empresaID, List<long> estabelecimentosId)
        {

            // Without the !Any() branch, accounts with no establishment links would never match;
            // with an empty estabelecimentosId, only those unlinked accounts are returned.
            var objetos = context.ContaFinanceira
                .Where(w => w.EmpresaID == empresaID && w.Ativo && !w.ContaCaixaPDV && w.Status == 0 && (!w.ContaFinanceiraEstabelecimento.Any() || w.ContaFinanceiraEstabelecimento.Any(a => estabelecimentosId.Contains(a.EstabelecimentoID))))
                .OrderBy(o => o.Nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Combo-box form of ObterTodosAtivosPorEstabelecimento, with the same open-when-unlinked
        /// rule and the same result for an empty list.
        /// </summary>
        public IList<ComboBoxMedioID> ObterTodosAtivosPorEstabelecimentoComboBox(int empresaID, List<long> estabelecimentosId)
        {

            var objetos = context.ContaFinanceira
                .Where(w => w.EmpresaID == empresaID && w.Ativo && !w.ContaCaixaPDV && w.Status == 0 && (!w.ContaFinanceiraEstabelecimento.Any() || w.ContaFinanceiraEstabelecimento.Any(a => estabelecimentosId.Contains(a.EstabelecimentoID))))
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                })
                .OrderBy(o => o.nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Unlike the other lists, this one does not test Ativo, so inactive accounts are returned
        /// too; only PDV cash accounts and rows whose Status is not 0 are left out.
        /// </summary>
        public IList<ContaFinanceira> ObterTodosSemCaixasPDV(int empresaID)
        {
            var objetos = context.ContaFinanceira
                .Where(w => w.EmpresaID == empresaID && !w.ContaCaixaPDV && w.Status == 0)
                .OrderBy(o => o.Nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Applies two independent open-when-empty rules for the given user. The account must have
        /// no user links or one for usuario.Id, and it must have no establishment links or one for
        /// usuario.EstabelecimentoID. Example: an account restricted to users A and B, with no
        /// establishment links, is returned for A at any establishment and never for user C.
        /// </summary>
        public IList<ContaFinanceira> ObterTodosAtivosComEstabelecimentoUsuarioAutorizados(Usuario usuario)
        {
            var objetos = context.ContaFinanceira
                .Where(w => w.EmpresaID == usuario.EmpresaID && w.Ativo && !w.ContaCaixaPDV && w.Status == 0 && (!w.ContaFinanceiraUsuario.Any() || w.ContaFinanceiraUsuario.Any(y=> y.UsuarioID == usuario.Id)) && (!w.ContaFinanceiraEstabelecimento.Any() || w.ContaFinanceiraEstabelecimento.Any(y => y.EstabelecimentoID == usuario.EstabelecimentoID)))
                .OrderBy(o => o.Nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Combo-box form of the method above with the same user and establishment rules;
        /// AsNoTracking marks the query as read-only for the change tracker.
        /// </summary>
        public IList<ComboBoxMedioID> ObterTodosAtivosComEstabelecimentoUsuarioAutorizadosComboBox(Usuario usuario)
        {
            var objetos = context.ContaFinanceira.AsNoTracking()
               .Where(w => w.EmpresaID == usuario.EmpresaID && w.Ativo && !w.ContaCaixaPDV && w.Status == 0 && (!w.ContaFinanceiraUsuario.Any() || w.ContaFinanceiraUsuario.Any(y =>
               y.UsuarioID == usuario.Id)) && (!w.ContaFinanceiraEstabelecimento.Any()
               || w.ContaFinanceiraEstabelecimento.Any(y => y.EstabelecimentoID == usuario.EstabelecimentoID)))
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                })
                .OrderBy(o => o.nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Like ObterTodosAtivosComEstabelecimentoUsuarioAutorizados, but matches establishment
        /// links against a caller-supplied list instead of the user's own EstabelecimentoID. An
        /// empty list therefore leaves only accounts without establishment links.
        /// </summary>
        public IList<ContaFinanceira> ObterTodosAtivosComEstabelecimentosUsuarioAutorizados(Usuario usuario, IEnumerable<long> estabelecimentosId)
        {
            var objetos = context.ContaFinanceira
                .Where(w => w.EmpresaID == usuario.EmpresaID && w.Ativo && !w.ContaCaixaPDV && w.Status == 0 && (!w.ContaFinanceiraUsuario.Any() || w.ContaFinanceiraUsuario.Any(y =>
                y.UsuarioID == usuario.Id)) && (!w.ContaFinanceiraEstabelecimento.Any()
                || w.ContaFinanceiraEstabelecimento.Any(y => estabelecimentosId.Contains(y.EstabelecimentoID))))
                .OrderBy(o => o.Nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Combo-box form of the list-based variant, with the same user rule and open-when-unlinked
        /// establishment rule.
        /// </summary>
        public IList<ComboBoxMedioID> ObterTodosAtivosComEstabelecimentosUsuarioAutorizadosComboBox(Usuario usuario, IEnumerable<long> estabelecimentosId)
        {
            var objetos = context.ContaFinanceira.AsNoTracking()
               .Where(w => w.EmpresaID == usuario.EmpresaID && w.Ativo && !w.ContaCaixaPDV && w.Status == 0 && (!w.ContaFinanceiraUsuario.Any() || w.ContaFinanceiraUsuario.Any(y =>
               y.UsuarioID == usuario.Id)) && (!w.ContaFinanceiraEstabelecimento.Any()
               || w.ContaFinanceiraEstabelecimento.Any(y => estabelecimentosId.Contains(y.EstabelecimentoID))))
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                })
                .OrderBy(o => o.nome)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// The condition (!ContaCaixaPDV || ID == id) admits all non-PDV accounts plus the one
        /// account whose ID equals id, even when it is a PDV cash account. Example: with id = 12,
        /// PDV account 12 is included and PDV account 13 is not. Only user links are checked here,
        /// not establishment links, and the result is not ordered.
        /// </summary>
        public IList<ContaFinanceira> ObterTodosAtivosComContaFinanceiraPDV(Usuario usuario, int id)
        {
            var objetos = context.ContaFinanceira
                .Where(w => w.EmpresaID == usuario.EmpresaID && w.Ativo && (!w.ContaCaixaPDV || w.ID == id) && w.Status == 0 && (!w.ContaFinanceiraUsuario.Any() || w.ContaFinanceiraUsuario.Any(y =>
                y.UsuarioID == usuario.Id)))
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Returns the query itself without ToList, so it runs only when the caller enumerates it.
        /// The context must still be alive then, and each enumeration queries the database again.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosAtivosComContaFinanceiraPDVComboBox(Usuario usuario, int id)
        {
            var objetos = context.ContaFinanceira.AsNoTracking()
                .Where(w => w.EmpresaID == usuario.EmpresaID && w.Ativo && (!w.ContaCaixaPDV || w.ID == id)
                && w.Status == 0 && (!w.ContaFinanceiraUsuario.Any() || w.ContaFinanceiraUsuario.Any(y =>
                y.UsuarioID == usuario.Id)))
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                })
                .OrderBy(o => o.nome);

            return objetos;
        }

        /// <summary>
        /// Returns the company's active, Status 0 bank accounts. ContaCaixaPDV is not tested, so a
        /// PDV account flagged ContaBancaria is included, and there is no ordering.
        /// </summary>
        public IList<ContaFinanceira> ObterTodosContaBancaria(int empresaID)
        {
            var objetos = context.ContaFinanceira
                .Where(w => w.EmpresaID == empresaID && w.ContaBancaria && w.Ativo && w.Status == 0)
                .ToList();

            return objetos;
        }

        /// <summary>
        /// Creates or updates an account, together with its establishment, user and
        /// collecting-agent children, inside one transaction. ID == 0 selects the create path and
        /// any other value the edit path; each path first checks the caller's permission group
        /// against its route and throws if denied. Any exception is caught and rethrown, and Commit
        /// is reached only after the chosen path finishes.
        /// </summary>
        public void Salvar(ContaFinanceira contaFinanceira, Usuario usuario)
        {
            // Commit sits at the very end of the try block, so a failure in token handling,
            // permission checks, saving or auditing leaves the transaction uncommitted.
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The audit repository is built on the same context, so its reads and writes
                    // fall inside this transaction.
                    AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                    // Collects audit JSON fragments from either path; they are joined into one
                    // array just before the audit record is created.
                    StringBuilder StringBuilder = new StringBuilder();

                    // Route string passed as both path arguments to CriarAuditoria in both
                    // branches.
                    string caminhoPersonalizado = "Financeiro/ContaFinanceira";

                    // Agents are prepared before the permission check, so both the create and edit
                    // paths see the same values. Only agents whose Modelo is the ItauAPI model are
                    // touched.
                    if (contaFinanceira.ContaFinanceiraAgenteCobrador.Any())
                    {
                        foreach (var item in contaFinanceira.ContaFinanceiraAgenteCobrador)
                        {
                            if (item.Modelo == (byte)Enumerador.Financeiro.AgenteCobradorModelo.ItauAPI)
                            {
                                // That model requires a token; an empty one aborts the whole save
                                // through the catch below.
                                if (string.IsNullOrEmpty(item.Token))
                                {
                                    throw new Exception("Preencha o token do agente cobrador");
                                }
                                // For this model, Carteira and CedenteNome are forced to "0"
                                // regardless of what the caller sent.
                                item.Carteira = "0";
                                item.CedenteNome = "0";
                                // Encodes the token only for a new agent, or when it differs from
                                // the value stored for that ID. A token sent back unchanged is
                                // already in its stored form and is not encoded a second time; a
                                // changed token is encoded once. The lookup reads only the Token
                                // column.
                                if (item.ID == 0 || context.ContaFinanceiraAgenteCobrador.Where(x => x.ID == item.ID).Select(x => x.Token).FirstOrDefault() != item.Token)
                                {
                                    item.Token = Cryptography.Codificar(item.Token);
                                }
                            }
                        }
                    }

                    // Autorizar alteração
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    // ID 0 marks a new account; the edit path requires every other ID to exist for
                    // the user's company and throws otherwise.
                    if (contaFinanceira.ID == 0)
                    {
                        // The route string is the permission key checked against the user's
                        // GrupoPermissaoID; a false result falls to the else branch and throws.
                        if (autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ContaFinanceira/Novo"))
                        {
                            // Tratamento de dados
                            Novo(contaFinanceira, usuario);

                            // Criar conferencia caso seja uma conta não caixa
                            if (!contaFinanceira.ContaCaixaPDV && contaFinanceira.SaldoInicial > 0)
                            {
                                // Reached only for a non-PDV account whose SaldoInicial is above
                                // zero; a zero or negative opening balance creates no conference
                                // entry.
                                ConferenciaRepository conferenciaRepository = new ConferenciaRepository(context);
                                // Uses contaFinanceira.ID as read after Novo has run, passes the
                                // opening balance as the amount with the label "Saldo Inicial",
                                // and stamps the entry with the current local time.
                                var conferencia = conferenciaRepository.CarregarDados(contaFinanceira.ID, 0, contaFinanceira.SaldoInicial, 0, "Saldo Inicial", usuario, DateTime.Now);
                                // Adding to the context only stages the entry; it is written on
                                // the next save of this context.
                                context.Conferencia.Add(conferencia);
                            }


                            // The first audit fragment describes the new account itself;
                            // child-link fragments follow it in the same array.
                            StringBuilder.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson<ContaFinanceira>(contaFinanceira));

                            EstabelecimentoRepository estabelecimentoRepository = new EstabelecimentoRepository(context);
                            // UsuarioRepository is given a UserStore built over this same context,
                            // so user lookups share it with everything else here.
                            UsuarioRepository usuarioRepository = new UsuarioRepository(new UserStore<Usuario>(context));
                            //Salvando Estabelecimento
                            int contEstabelecimentoPedido = 0;
                            // Each establishment link gets EstabelecimentoNome filled in before it
                            // is audited, so the log shows a name as well as an ID.
                            contEstabelecimentoPedido = contaFinanceira.ContaFinanceiraEstabelecimento.Count();
                            for (UInt16 i = 0; i < contEstabelecimentoPedido; i++)
                            {
                                // Fragments are appended in collection order, so the audit array
                                // lists links in the order the caller supplied them.
                                var obj = contaFinanceira.ContaFinanceiraEstabelecimento.ElementAt(i);

                                var estabelecimento = estabelecimentoRepository.ObterPorId(obj.EstabelecimentoID);

                                obj.EstabelecimentoNome = estabelecimento.Nome;

                                StringBuilder.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson<ContaFinanceiraEstabelecimento>(obj));
                            }

                            //Salvando Usuario
                            contEstabelecimentoPedido = contaFinanceira.ContaFinanceiraUsuario.Count();
                            // The count variable is reused for user links, which follow the same
                            // pattern: UsuarioNome is taken from UsuarioLogado of the user looked
                            // up within the caller's company.
                            for (UInt16 i = 0; i < contEstabelecimentoPedido; i++)
                            {
                                var obj = contaFinanceira.ContaFinanceiraUsuario.ElementAt(i);

                                var _usuario = usuarioRepository.ObterPorId(obj.UsuarioID, usuario.EmpresaID);

                                obj.UsuarioNome = _usuario.UsuarioLogado;

                                StringBuilder.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson<ContaFinanceiraUsuario>(obj));
                            }

                            string strdadosAuditar = StringBuilder.ToString();
                            if (strdadosAuditar != string.Empty)
                            {
                                // Trailing commas are trimmed and the fragments wrapped in
                                // brackets, so "{a},{b}," becomes "[{a},{b}]". When nothing was
                                // appended the string stays empty and no audit record is written.
                                strdadosAuditar = "[" + strdadosAuditar.TrimEnd(',') + "]";

                                // The record has type Inclusao and is keyed by the account ID as a
                                // string.
                                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Inclusao, "Conta Financeira", caminhoPersonalizado, caminhoPersonalizado, contaFinanceira.ID.ToString(), strdadosAuditar, usuario);
                                auditoriaRepository.Salvar(auditoria, usuario);
                            }
                        }
                        else
                        {
                            // Thrown inside the try, so the caller receives it only after the
                            // catch below rewraps it.
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                    }
                    else
                    {
                        // Besides the route permission, the stored row must exist and belong to
                        // the user's company, so an ID from another company is rejected with the
                        // same message as a missing permission.
                        if (autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ContaFinanceira/Editar"))
                        {
                            // entity is the tracked stored account and contaFinanceira is the
                            // incoming edit. Every audit comparison below must run before entity
                            // is overwritten, or the diff would compare the new values with
                            // themselves.
                            var entity = ObterPorId(contaFinanceira.ID);
                            if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Atenção: Você não tem autorização para esta ação");
                            }
                            EstabelecimentoRepository estabelecimentoRepository = new EstabelecimentoRepository(context);
                            UsuarioRepository usuarioRepository = new UsuarioRepository(new UserStore<Usuario>(context));
                            // Compares the scalar properties of the stored and incoming account
                            // into the first audit fragment.
                            StringBuilder.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entity, contaFinanceira));

                            int tamEstabelecimentoEntity = 0;
                            // Child links are compared by position, not by ID. Shared indexes are
                            // compared, extra incoming items are logged as Adicionado, and extra
                            // stored items as Removido. Example: stored [5, 8], incoming [5, 9,
                            // 11]: index 0 logs nothing, index 1 logs 8 changed to 9, and index 2
                            // logs 11 as added.
                            tamEstabelecimentoEntity = entity.ContaFinanceiraEstabelecimento.Count();

                            int tamEstabelecimentoEdit = 0;
                            tamEstabelecimentoEdit = contaFinanceira.ContaFinanceiraEstabelecimento.Count();

                            //Verificando se houve atualização de itens
                            if (tamEstabelecimentoEntity < tamEstabelecimentoEdit)
                            {
                                // Covers only the positions both sides share; positions beyond the
                                // stored count are handled by the next loop.
                                for (int i = 0; i < tamEstabelecimentoEntity; i++)
                                {
                                    var objEntity = entity.ContaFinanceiraEstabelecimento.ElementAt(i);
                                    var objContaFinanceira = contaFinanceira.ContaFinanceiraEstabelecimento.ElementAt(i);

                                    //Colocando apelido  da pessoa para visualuzar no log
                                    if (objEntity.EstabelecimentoID != objContaFinanceira.EstabelecimentoID)
                                    {
                                        // Names are looked up for both sides only when the
                                        // establishment IDs differ, so matching positions add no
                                        // fragment and cost no lookups.
                                        var estabelecimento = estabelecimentoRepository.ObterPorId(objEntity.EstabelecimentoID);
                                        objEntity.EstabelecimentoNome = estabelecimento.Nome;
                                        estabelecimento = estabelecimentoRepository.ObterPorId(objContaFinanceira.EstabelecimentoID);
                                        objContaFinanceira.EstabelecimentoNome = estabelecimento.Nome;

                                        StringBuilder.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson<ContaFinanceiraEstabelecimento>(objEntity, objContaFinanceira));
                                    }
                                }

                                // Items past the stored count exist only in the edit and are
                                // logged as Adicionado.
                                for (int i = tamEstabelecimentoEntity; i < tamEstabelecimentoEdit; i++)
                                {
                                    var objContaFinanceira = contaFinanceira.ContaFinanceiraEstabelecimento.ElementAt(i);
                                    var estabelecimento = estabelecimentoRepository.ObterPorId(objContaFinanceira.EstabelecimentoID);
                                    objContaFinanceira.EstabelecimentoNome = estabelecimento.Nome;

                                    StringBuilder.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson<ContaFinanceiraEstabelecimento>(objContaFinanceira, "Adicionado"));
                                }
                            }
                            else if (tamEstabelecimentoEntity > tamEstabelecimentoEdit)
                            {
                                // Here the stored side is longer; the shared positions are
                                // compared exactly as above.
                                for (int i = 0; i < tamEstabelecimentoEdit; i++)
                                {
                                    var objEntity = entity.ContaFinanceiraEstabelecimento.ElementAt(i);
                                    var objContaFinanceira = contaFinanceira.ContaFinanceiraEstabelecimento.ElementAt(i);

                                    //Colocando apelido  da pessoa para visualuzar no log
                                    if (objEntity.EstabelecimentoID != objContaFinanceira.EstabelecimentoID)
                                    {
                                        var estabelecimento = estabelecimentoRepository.ObterPorId(objEntity.EstabelecimentoID);
                                        objEntity.EstabelecimentoNome = estabelecimento.Nome;
                                        estabelecimento = estabelecimentoRepository.ObterPorId(objContaFinanceira.EstabelecimentoID);
                                        objContaFinanceira.EstabelecimentoNome = estabelecimento.Nome;
                                        StringBuilder.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson<ContaFinanceiraEstabelecimento>(objEntity, objContaFinanceira));
                                    }

                                }

                                // Items past the incoming count exist only on the stored entity,
                                // so they are read from entity and logged as Removido, with false
                                // passed as the extra argument.
                                for (int i = tamEstabelecimentoEdit; i < tamEstabelecimentoEntity; i++)
                                {
                                    var objContaFinanceira = entity.ContaFinanceiraEstabelecimento.ElementAt(i);

                                    var estabelecimento = estabelecimentoRepository.ObterPorId(objContaFinanceira.EstabelecimentoID);
                                    objContaFinanceira.EstabelecimentoNome = estabelecimento.Nome;
                                    StringBuilder.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson<ContaFinanceiraEstabelecimento>(objContaFinanceira, "Removido", false));
                                }
                            }
                            else
                            {
                                // With equal counts only the positional comparison runs, so the
                                // same establishments in a new order are logged as changes at each
                                // moved position.
                                for (int i = 0; i < tamEstabelecimentoEdit; i++)
                                {
                                    var objEntity = entity.ContaFinanceiraEstabelecimento.ElementAt(i);
                                    var objContaFinanceira = contaFinanceira.ContaFinanceiraEstabelecimento.ElementAt(i);

                                    //Colocando apelido  da pessoa para visualuzar no log
                                    if (objEntity.EstabelecimentoID != objContaFinanceira.EstabelecimentoID)
                                    {
                                        var estabelecimento = estabelecimentoRepository.ObterPorId(objEntity.EstabelecimentoID);
                                        objEntity.EstabelecimentoNome = estabelecimento.Nome;
                                        estabelecimento = estabelecimentoRepository.ObterPorId(objContaFinanceira.EstabelecimentoID);
                                        objContaFinanceira.EstabelecimentoNome = estabelecimento.Nome;
                                        StringBuilder.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson<ContaFinanceiraEstabelecimento>(objEntity, objContaFinanceira));
                                    }
                                }
                            }

                            // The same two count variables are reused for user links, which go
                            // through an identical three-branch positional comparison.
                            tamEstabelecimentoEntity = entity.ContaFinanceiraUsuario.Count();
                            tamEstabelecimentoEdit = contaFinanceira.ContaFinanceiraUsuario.Count();

                            //Verificando se houve atualização de itens
                            if (tamEstabelecimentoEntity < tamEstabelecimentoEdit)
                            {
                                for (UInt16 i = 0; i < tamEstabelecimentoEntity; i++)
                                {
                                    var objEntity = entity.ContaFinanceiraUsuario.ElementAt(i);
                                    var objContaFinanceira = contaFinanceira.ContaFinanceiraUsuario.ElementAt(i);

                                    //Colocando apelido  da pessoa para visualuzar no log
                                    if (objEntity.UsuarioID != objContaFinanceira.UsuarioID)
                                    {
                                        // User lookups are scoped to the caller's EmpresaID, and
                                        // the name logged is UsuarioLogado.
                                        var _usuario = usuarioRepository.ObterPorId(objEntity.UsuarioID, usuario.EmpresaID);
                                        objEntity.UsuarioNome = _usuario.UsuarioLogado;
                                        _usuario = usuarioRepository.ObterPorId(objContaFinanceira.UsuarioID, usuario.EmpresaID);
                                        objContaFinanceira.UsuarioNome = _usuario.UsuarioLogado;

                                        StringBuilder.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson<ContaFinanceiraUsuario>(objEntity, objContaFinanceira));
                                    }
                                }

                                // Incoming user links beyond the stored count are logged as
                                // Adicionado.
                                for (int i = tamEstabelecimentoEntity; i < tamEstabelecimentoEdit; i++)
                                {
                                    var objContaFinanceira = contaFinanceira.ContaFinanceiraUsuario.ElementAt(i);
                                    var _usuario = usuarioRepository.ObterPorId(objContaFinanceira.UsuarioID, usuario.EmpresaID);
                                    objContaFinanceira.UsuarioNome = _usuario.UsuarioLogado;

                                    StringBuilder.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson<ContaFinanceiraUsuario>(objContaFinanceira, "Adicionado"));
                                }
                            }
                            else if (tamEstabelecimentoEntity > tamEstabelecimentoEdit)
                            {
                                for (UInt16 i = 0; i < tamEstabelecimentoEdit; i++)
                                {
                                    var objEntity = entity.ContaFinanceiraUsuario.ElementAt(i);
                                    var objContaFinanceira = contaFinanceira.ContaFinanceiraUsuario.ElementAt(i);

                                    //Colocando apelido  da pessoa para visualuzar no log
                                    if (objEntity.UsuarioID != objContaFinanceira.UsuarioID)
                                    {
                                        var _usuario = usuarioRepository.ObterPorId(objEntity.UsuarioID, usuario.EmpresaID);
                                        objEntity.UsuarioNome = _usuario.UsuarioLogado;
                                        _usuario = usuarioRepository.ObterPorId(objContaFinanceira.UsuarioID, usuario.EmpresaID);
                                        objContaFinanceira.UsuarioNome = _usuario.UsuarioLogado;
                                        StringBuilder.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson<ContaFinanceiraUsuario>(objEntity, objContaFinanceira));
                                    }

                                }

                                // Stored user links beyond the incoming count are read from entity
                                // and logged as Removido.
                                for (int i = tamEstabelecimentoEdit; i < tamEstabelecimentoEntity; i++)
                                {
                                    var objContaFinanceira = entity.ContaFinanceiraUsuario.ElementAt(i);

                                    var _usuario = usuarioRepository.ObterPorId(objContaFinanceira.UsuarioID, usuario.EmpresaID);
                                    objContaFinanceira.UsuarioNome = _usuario.UsuarioLogado;
                                    StringBuilder.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson<ContaFinanceiraUsuario>(objContaFinanceira, "Removido", false));
                                }
                            }
                            else
                            {
                                // Equal counts: only position-by-position differences are logged.
                                for (UInt16 i = 0; i < tamEstabelecimentoEdit; i++)
                                {
                                    var objEntity = entity.ContaFinanceiraUsuario.ElementAt(i);
                                    var objContaFinanceira = contaFinanceira.ContaFinanceiraUsuario.ElementAt(i);

                                    //Colocando apelido  da pessoa para visualuzar no log
                                    if (objEntity.UsuarioID != objContaFinanceira.UsuarioID)
                                    {
                                        var _usuario = usuarioRepository.ObterPorId(objEntity.UsuarioID, usuario.EmpresaID);
                                        objEntity.UsuarioNome = _usuario.UsuarioLogado;
                                        _usuario = usuarioRepository.ObterPorId(objContaFinanceira.UsuarioID, usuario.EmpresaID);
                                        objContaFinanceira.UsuarioNome = _usuario.UsuarioLogado;
                                        StringBuilder.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson<ContaFinanceiraUsuario>(objEntity, objContaFinanceira));
                                    }
                                }
                            }

                            // From here the incoming values are copied onto the tracked entity,
                            // after all comparisons are done. Only the listed fields are copied;
                            // other properties of the stored account keep their values.
                            entity.Ativo = contaFinanceira.Ativo;
                            entity.Nome = contaFinanceira.Nome;
                            entity.ContaBancaria = contaFinanceira.ContaBancaria;
                            entity.ContaCaixaPDV = contaFinanceira.ContaCaixaPDV;
                            entity.ContaContabil = contaFinanceira.ContaContabil;

                            // Bank details and agents are kept only for a bank account that is not
                            // a PDV cash account; in every other case the else branch blanks the
                            // text fields and deletes the agents.
                            if (entity.ContaBancaria && !entity.ContaCaixaPDV)
                            {
                                entity.BancoID = contaFinanceira.BancoID;
                                entity.ContaBancariaAgencia = contaFinanceira.ContaBancariaAgencia;
                                entity.ContaBancariaAgenciaDV = contaFinanceira.ContaBancariaAgenciaDV;
                                entity.ContaBancariaConta = contaFinanceira.ContaBancariaConta;
                                entity.ContaBancariaContaDV = contaFinanceira.ContaBancariaContaDV;
                                entity.ContaBancariaGerente = contaFinanceira.ContaBancariaGerente;
                                entity.ContaBancariaOperacao = contaFinanceira.ContaBancariaOperacao;
                                entity.ContaBancariaTelefone = contaFinanceira.ContaBancariaTelefone;
                                entity.ContaBancariaTipo = contaFinanceira.ContaBancariaTipo;
                                entity.Boleto = contaFinanceira.Boleto;

                                // With Boleto on, stored agents missing from the incoming set are
                                // marked Status 1 rather than deleted. Then each incoming agent
                                // either updates its stored match or, when its ID is 0, is added.
                                if (entity.Boleto)
                                {
                                    // Walks the stored agents from the end; the All check is true
                                    // when no incoming agent carries that stored agent's ID.
                                    for (int i = entity.ContaFinanceiraAgenteCobrador.Count - 1; i >= 0; i--)
                                    {
                                        if (contaFinanceira.ContaFinanceiraAgenteCobrador.All(x => x.ID != entity.ContaFinanceiraAgenteCobrador.ElementAt(i).ID))
                                        {
                                            entity.ContaFinanceiraAgenteCobrador.ElementAt(i).Status = 1;
                                        }
                                    }

                                    foreach (var item in contaFinanceira.ContaFinanceiraAgenteCobrador)
                                    {
                                        // For a non-zero ID that is not among the entity's agents,
                                        // FirstOrDefault returns null and the next assignment
                                        // throws, ending the save through the catch.
                                        var novo = item.ID == 0 ? new ContaFinanceiraAgenteCobrador() : entity.ContaFinanceiraAgenteCobrador.FirstOrDefault(x => x.ID == item.ID);

                                        novo.ContaFinanceiraID = item.ContaFinanceiraID;
                                        novo.Aceite = item.Aceite;
                                        novo.Ativo = item.Ativo;
                                        novo.Carteira = item.Carteira;
                                        novo.Cedente = item.Cedente;
                                        novo.CedenteCNPJ = item.CedenteCNPJ;
                                        novo.CedenteNome = item.CedenteNome;
                                        novo.Convenio = item.Convenio;
                                        novo.CustoEmissao = item.CustoEmissao;
                                        novo.Especie = item.Especie;
                                        novo.Instrucoes = item.Instrucoes;
                                        novo.NossoNumero = item.NossoNumero;
                                        novo.LocalPagamento = item.LocalPagamento;
                                        novo.Modelo = item.Modelo;
                                        novo.Tipo = item.Tipo ?? null;
                                        // This is the token prepared at the start of Salvar, so an
                                        // ItauAPI token that was new or changed is already encoded
                                        // here.
                                        novo.Token = item.Token;

                                        // Only new agents are added; existing ones are tracked and
                                        // updated in place.
                                        if (item.ID == 0)
                                        {
                                            entity.ContaFinanceiraAgenteCobrador.Add(novo);
                                        }
                                    }
                                }
                                else
                                {
                                    // With Boleto off, every stored agent is kept in the database
                                    // but marked Status 1.
                                    for (int i = entity.ContaFinanceiraAgenteCobrador.Count - 1; i >= 0; i--)
                                    {
                                        entity.ContaFinanceiraAgenteCobrador.ElementAt(i).Status = 1;
                                    }
                                }
                            }
                            else
                            {
                                // Applies when the account is not a bank account or is a PDV cash
                                // account: the text fields are blanked and ContaBancariaTipo is
                                // set to null.
                                entity.ContaBancariaAgencia = "";
                                entity.ContaBancariaAgenciaDV = "";
                                entity.ContaBancariaConta = "";
                                entity.ContaBancariaContaDV = "";
                                entity.ContaBancariaGerente = "";
                                entity.ContaBancariaOperacao = "";
                                entity.ContaBancariaTelefone = "";
                                entity.ContaBancariaTipo = null;
                                // Agents are removed through the context set, which deletes them
                                // on save, unlike the Status 1 marking above. Walking from the end
                                // keeps lower indexes valid if a removal also shrinks the
                                // navigation collection.
                                for (int i = entity.ContaFinanceiraAgenteCobrador.Count - 1; i >= 0; i--)
                                {
                                    context.ContaFinanceiraAgenteCobrador.Remove(entity.ContaFinanceiraAgenteCobrador.ElementAt(i));
                                }
                            }
                            // Establishment links are synced by ID: stored links whose ID is
                            // absent from the incoming set are deleted, then incoming links update
                            // or add. Example: stored IDs {1, 2} and incoming {2, 0}: link 1 is
                            // deleted, link 2 is updated, and the ID 0 item is added.
                            for (int i = entity.ContaFinanceiraEstabelecimento.Count - 1; i >= 0; i--)
                            {
                                if (contaFinanceira.ContaFinanceiraEstabelecimento.All(x => x.ID != entity.ContaFinanceiraEstabelecimento.ElementAt(i).ID))
                                {
                                    context.ContaFinanceiraEstabelecimento.Remove(entity.ContaFinanceiraEstabelecimento.ElementAt(i));
                                }
                            }

                            foreach (var item in contaFinanceira.ContaFinanceiraEstabelecimento)
                            {
                                // As with agents, a non-zero incoming ID must already belong to
                                // this entity, or the null result makes the next line throw.
                                var novo = item.ID == 0 ? new ContaFinanceiraEstabelecimento() : entity.ContaFinanceiraEstabelecimento.FirstOrDefault(x => x.ID == item.ID);

                                novo.ContaFinanceiraID = item.ContaFinanceiraID;
                                novo.EstabelecimentoID = item.EstabelecimentoID;
                                if (item.ID == 0)
                                {
                                    entity.ContaFinanceiraEstabelecimento.Add(novo);
                                }
                            }

                            // User links follow the same ID-based sync: stored links missing from
                            // the edit are deleted, then incoming links update or add.
                            for (int i = entity.ContaFinanceiraUsuario.Count - 1; i >= 0; i--)
                            {
                                if (contaFinanceira.ContaFinanceiraUsuario.All(x => x.ID != entity.ContaFinanceiraUsuario.ElementAt(i).ID))
                                {
                                    context.ContaFinanceiraUsuario.Remove(entity.ContaFinanceiraUsuario.ElementAt(i));
                                }
                            }

                            foreach (var item in contaFinanceira.ContaFinanceiraUsuario)
                            {
                                var novo = item.ID == 0 ? new ContaFinanceiraUsuario() : entity.ContaFinanceiraUsuario.FirstOrDefault(x => x.ID == item.ID);

                                novo.ContaFinanceiraID = item.ContaFinanceiraID;
                                novo.UsuarioID = item.UsuarioID;
                                if (item.ID == 0)
                                {
                                    entity.ContaFinanceiraUsuario.Add(novo);
                                }
                            }

                            // One save for every change in the edit path; the audit record is
                            // created only after this succeeds, so a failed save produces no
                            // Edicao audit.
                            context.SaveChanges(usuario);

                            string strdadosAuditar = StringBuilder.ToString();
                            if (strdadosAuditar != string.Empty)
                            {
                                // Same bracket wrapping as the create path, with trailing commas
                                // trimmed first.
                                strdadosAuditar = "[" + strdadosAuditar.TrimEnd(',') + "]";

                                // The record has type Edicao and is keyed by the account ID.
                                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, "Conta Financeira", caminhoPersonalizado, caminhoPersonalizado, contaFinanceira.ID.ToString(), strdadosAuditar, usuario);
                                auditoriaRepository.Salvar(auditoria, usuario);
                            }
                        }
                        else
                        {
                            // Same message as the ownership check, so a caller cannot tell a
                            // missing permission from a foreign account.
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                    }

                    // Confirmar transação
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // Every failure, including validation and permission messages, is rethrown as
                    // a plain Exception whose message comes from InnerException.Exception; the
                    // original is not attached as InnerException.
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Soft delete: sets the passed model's Status to Excluido, records an Exclusao audit, and
        /// saves. No transaction or permission check is made here.
        /// </summary>
        public override void Excluir(ContaFinanceira model, Usuario usuario)
        {
            try
            {
                //Preenchendo model de exclusão
                model.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;


                string caminhoPersonalizado = "Financeiro/ContaFinanceira";
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                // The audit payload is a one-element JSON array built by string concatenation,
                // with an empty anterior and the account Nome as atual.
                var Auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Conta Financeira", caminhoPersonalizado, caminhoPersonalizado, model.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(Auditoria, usuario);
                // Saves with SaveChangesBasic, not the SaveChanges(usuario) overload used by
                // Salvar.
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                // Errors are rewrapped the same way as in Salvar.
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Shapes each account into an anonymous object with nested arrays of agents, establishment
        /// links and user links. The collections and the Banco and Estabelecimento navigations are
        /// read from the objects passed in.
        /// </summary>
        public object GetJson(List<ContaFinanceira> objetos)
        {
            // boleto holds the bank's Codigo, or an empty string when Banco is null. Agent Token
            // values are exposed as stored, so ItauAPI tokens appear in encoded form, and
            // usuarioGUID carries UsuarioID itself.
            var json = objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                dataInclusao = i.InclusaoFormatado,
                dataEdicao = i.EdicaoFormatado,
                i.EmpresaID,
                i.Nome,
                i.Ativo,
                i.BancoID,
                boleto = i.Banco != null ? i.Banco.Codigo : "",
                i.ContaBancaria,
                i.ContaBancariaAgencia,
                i.ContaBancariaAgenciaDV,
                i.ContaBancariaConta,
                i.ContaBancariaContaDV,
                i.ContaBancariaGerente,
                i.ContaBancariaOperacao,
                i.ContaBancariaTelefone,
                i.ContaBancariaTipo,
                i.ContaCaixaPDV,
                i.Status,
                boletos = i.ContaFinanceiraAgenteCobrador.Select(x => new
                {
                    x.GUID,
                    x.Aceite,
                    x.Ativo,
                    x.Carteira,
                    x.Cedente,
                    x.CedenteCNPJ,
                    x.CedenteNome,
                    x.Convenio,
                    x.CustoEmissao,
                    x.Instrucoes,
                    x.LocalPagamento,
                    x.Especie,
                    x.Modelo,
                    x.Tipo,
                    x.Token
                }),
                estabelecimentos = i.ContaFinanceiraEstabelecimento.Select(x => new
                {
                    x.GUID,
                    estabelecimentoGUID = x.Estabelecimento.GUID.ToString()
                }),
                usuarios = i.ContaFinanceiraUsuario.Select(x => new
                {
                    x.GUID,
                    usuarioGUID = x.UsuarioID
                })

            });

            // The projection is returned unevaluated and typed as object, so the navigation reads
            // happen when a serializer enumerates it, and the context must still be usable then.
            return json;
        }
    }
}
