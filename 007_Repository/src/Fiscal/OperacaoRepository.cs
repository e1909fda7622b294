/*
 * Reads and saves fiscal operation records (Operacao) for one company. Every query filters on
 * EmpresaID, and many also require that the given user appear in the operation's OperacaoUsuario
 * links. The query methods narrow by Tipo, Modelo and Ativo and return either entities or id/name
 * pairs for combo boxes. Salvar runs inside a database transaction: it checks required fields and
 * the caller's permission, then either creates the record or copies the incoming values onto the
 * stored one and reconciles its user links, and in both cases writes an audit entry built from
 * JSON fragments. Excluir deletes through the base class and audits the removal, and GetJson
 * flattens a list into short-keyed objects.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using Models;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using ViewModels.Componente;

namespace Repository.Fiscal
{
    /// <summary>
    /// Extends GenericRepository&lt;Operacao&gt;, which supplies the context field and the
    /// ObterPorId, Novo and base Excluir methods called below.
    /// </summary>
    public class OperacaoRepository : GenericRepository<Operacao>
    {
        public OperacaoRepository(EntitiesContext context) : base(context) { }
        /// <summary>
        /// Eager-loads OperacaoUsuario so the links are available without further queries. Returns
        /// null when the ID does not exist or belongs to another company, because both conditions
        /// sit in the same filter.
        /// </summary>
        public Operacao ObterPorIdIncludes(int id, int empresaId)
        {
            return context.Operacao.Include(x => x.OperacaoUsuario).FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }
        public List<Operacao> ObterTodosComPermissaoUsuario(int empresaId, string usuarioId)
        {
            // Any on the navigation collection becomes an existence check in SQL, so an operation
            // is returned once however many links the user has. Operations with no links are never
            // returned.
            return context.Operacao.Where(x => x.EmpresaID == empresaId && x.OperacaoUsuario.Any(y => y.UsuarioID == usuarioId)).ToList();
        }
        public List<Operacao> ObterTodosDFeComPermissaoUsuarioAtivo(int empresaId, string usuarioId)
        {
            // Unlike the MDFe variant below, this method also requires Ativo. Modelo is compared
            // as text, so values must match the stored string exactly.
            return context.Operacao.Where(x => x.EmpresaID == empresaId && (x.Modelo == "55" || x.Modelo == "65") && x.Ativo && x.OperacaoUsuario.Any(y => y.UsuarioID == usuarioId)).ToList();
        }
        public List<Operacao> ObterTodosMDFeComPermissaoUsuario(int empresaId, string usuarioId)
        {
            return context.Operacao.Where(x => x.EmpresaID == empresaId && x.Modelo == "58" && x.OperacaoUsuario.Any(y => y.UsuarioID == usuarioId)).ToList();
        }
        public List<Operacao> ObterVendas(int empresaId)
        {
            // Tipo 2 and 3 count as sales here, and Tipo 1 and 3 as purchases in the compra
            // methods, so an operation with Tipo 3 appears in both lists. No user filter is
            // applied.
            return context.Operacao.Where(x => (x.Tipo == 2 || x.Tipo == 3) && x.EmpresaID == empresaId).ToList();
        }
        public List<Operacao> ObterVendasComPermissaoUsuario(int empresaId, string usuarioId)
        {
            return context.Operacao.Where(x => (x.Tipo == 2 || x.Tipo == 3) && x.EmpresaID == empresaId && x.OperacaoUsuario.Any(y => y.UsuarioID == usuarioId)).ToList();
        }
        public List<Operacao> ObterComprasComPermissaoUsuarioAtivos(int empresaId, string usuarioId)
        {
            return context.Operacao.Where(x => (x.Tipo == 1 || x.Tipo == 3) && x.EmpresaID == empresaId && x.Ativo && x.OperacaoUsuario.Any(y => y.UsuarioID == usuarioId)).ToList();
        }
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // The result is an unexecuted query that runs against context only when enumerated, so
            // the caller must enumerate it while the context is still alive. Only active
            // operations are listed here; the compra and venda combo methods below do not filter
            // on Ativo.
            return context.Operacao.Where(w => w.EmpresaID == empresaId && w.Ativo == true).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }
        public IEnumerable<ComboBoxMedioID> ObterTodosCompraComboBox(int empresaId)
        {
            return context.Operacao.Where(w => w.EmpresaID == empresaId && (w.Tipo == 1 || w.Tipo == 3)).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }
        public IEnumerable<ComboBoxMedioID> ObterTodosVendaComboBox(int empresaId)
        {
            return context.Operacao.Where(w => w.EmpresaID == empresaId && (w.Tipo == 2 || w.Tipo == 3)).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }
        public List<Operacao> ObterNFSEComPermissaoUsuario(int empresaId, string usuarioId)
        {
            // Requires Tipo 2 as well as the Modelo value, so a Tipo 3 operation with the same
            // Modelo is excluded.
            return context.Operacao.Where(x => x.Tipo == 2 && x.Modelo == "54" && x.EmpresaID == empresaId && x.OperacaoUsuario.Any(y => y.UsuarioID == usuarioId)).ToList();
        }
        public List<Operacao> ObterTodosPorEmpresaSaidaAtivos(int empresaId, string usuarioId)
        {
            // AsNoTracking returns detached entities, so changes made to them are not saved by a
            // later SaveChanges on this context. The list is sorted by Nome inside the query.
            return context.Operacao.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Tipo == 2 && x.Ativo && x.OperacaoUsuario.Any(y => y.UsuarioID == usuarioId)).OrderBy(o => o.Nome).ToList();
        }
        public List<ComboBoxGrandeID> ObterTodosPorEmpresaSaidaComboBox(int empresaId, string usuarioId)
        {
            return context.Operacao.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Tipo == 2 && x.OperacaoUsuario.Any(y => y.UsuarioID == usuarioId)).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome).ToList();
        }
        public List<ComboBoxGrandeID> ObterTodosPorEmpresaComboBox(int empresaId)
        {
            // Returns every operation of the company, active or not, with no user filter.
            return context.Operacao.AsNoTracking().Where(x => x.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome).ToList();
        }
        /// <summary>
        /// Creates the operation when ID is 0 and otherwise updates the stored one; movimentacao
        /// only switches which permission route is checked. Every failure, including the validation
        /// and permission checks, is caught below and rethrown as a plain Exception whose message
        /// comes from Infra.Resource.InnerException.Exception. Callers therefore lose the original
        /// exception type.
        /// </summary>
        public void Salvar(Operacao operacao, Usuario usuario, bool movimentacao = false)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Both checks run before any repository is built or any query is issued.
                    if (operacao.PrecoID == 0) throw new Exception("Campo Preço Obrigatório");
                    if (!operacao.OperacaoUsuario.Any()) throw new Exception("É obrigatório no mínimo um usuário com autorização");
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    var audicaoRepository = new AuditoriaRepository(context);
                    var usuarioRepository = new UsuarioRepository(new UserStore<Usuario>(context));
                    var precoRepository = new PrecoRepository(context);
                    // Collects the audit fragments returned by the AuditoriaRepository helpers.
                    // Later the code trims commas from both ends and wraps the text in brackets to
                    // form the audit array.
                    StringBuilder json = new StringBuilder();
                    string url = "Fiscal/Operacao";
                    if (operacao.ID == 0)
                    {
                        bool permissao = false;
                        if (!movimentacao)
                            permissao = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/Operacao/Novo");
                        else
                            permissao = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Operacao/Novo");
                        if (!permissao)
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Novo runs before the audit is built, so the audit uses operacao.ID as it
                        // stands after Novo.
                        Novo(operacao, usuario);
                        var preco = precoRepository.ObterPorId(operacao.PrecoID);
                        // PrecoNome is filled so the price's name, not just its ID, appears in the
                        // audit JSON.
                        operacao.PrecoNome = preco.Nome;
                        json.Append(audicaoRepository.ValidarPropriedadesCriarCampoJson(operacao));
                        // i holds the count once, and t walks the links in collection order. Each
                        // link gets the linked user's UsuarioLogado as UsuarioNome before it is
                        // logged as Adicionado.
                        for (int i = operacao.OperacaoUsuario.Count(), t = 0; t < i; t++)
                        {
                            var operacaoUsuario = operacao.OperacaoUsuario.ElementAt(t);
                            var usuarioOperacao = usuarioRepository.ObterPorId(operacaoUsuario.UsuarioID, usuario.EmpresaID);
                            operacaoUsuario.UsuarioNome = usuarioOperacao.UsuarioLogado;
                            json.Append(audicaoRepository.ValidarPropriedadesCriarCampoJson(operacaoUsuario, "Adicionado"));
                        }
                        var jsonRetorno = json.ToString();
                        // When no fragment was produced, no audit row is written. Audit type 1 is
                        // used for creation here, 2 for edits and 3 for deletes.
                        if (jsonRetorno != string.Empty)
                        {
                            jsonRetorno = "[" + jsonRetorno.Trim(',') + "]";
                            var auditoria = audicaoRepository.CriarAuditoria(1, "Operação Fiscal", url, url, operacao.ID.ToString(), jsonRetorno, usuario);
                            audicaoRepository.Salvar(auditoria, usuario);
                        }
                    }
                    else
                    {
                        bool permissao = false;
                        if (!movimentacao)
                            permissao = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/Operacao/Editar");
                        else
                            permissao = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Operacao/Editar");

                        if (!permissao)
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // tempContext is the stored, tracked entity. It is first compared with the
                        // incoming object for the audit and then receives the incoming values, so
                        // the update goes through change tracking rather than by attaching
                        // operacao.
                        var tempContext = ObterPorId(operacao.ID);

                        // Both sides need PrecoNome so the comparison shows price names. When the
                        // price changed, each side looks up its own price, and a price that is not
                        // found gives an empty name.
                        if (tempContext.PrecoID == operacao.PrecoID)
                        {
                            Preco preco = precoRepository.ObterPorId(operacao.PrecoID);
                            operacao.PrecoNome = preco?.Nome ?? string.Empty;
                            tempContext.PrecoNome = preco?.Nome ?? string.Empty;
                        }
                        else
                        {
                            var _preco = precoRepository.ObterPorId(tempContext.PrecoID);
                            tempContext.PrecoNome =_preco?.Nome ?? string.Empty;
                            _preco = precoRepository.ObterPorId(operacao.PrecoID);
                            operacao.PrecoNome = _preco?.Nome ?? string.Empty;
                        }
                        
                        json.Append(audicaoRepository.ComparaPropriedadesCriarCampoJson(tempContext, operacao));
                        // User links are compared by position, not by ID, so the result depends on
                        // the order of both collections. Example: stored [A, B] and incoming [A,
                        // C, D] give counts 2 and 3; index 0 matches and logs nothing, index 1
                        // logs B compared with C, and index 2 logs D as Adicionado.
                        int contextUsuarios = tempContext.OperacaoUsuario.Count();
                        int userUsuarios = operacao.OperacaoUsuario.Count();
                        if (contextUsuarios < userUsuarios)
                        {
                            for (ushort j = 0; j < contextUsuarios; j++)
                            {
                                var userOperUsuario = tempContext.OperacaoUsuario.ElementAt(j);
                                var user = operacao.OperacaoUsuario.ElementAt(j);
                                if (userOperUsuario.UsuarioID != user.UsuarioID)
                                {
                                    var tempContextUsuario = usuarioRepository.ObterPorId(userOperUsuario.UsuarioID, usuario.EmpresaID);
                                    userOperUsuario.UsuarioNome = tempContextUsuario.UsuarioLogado;
                                    var outroContextUsuario = usuarioRepository.ObterPorId(user.UsuarioID, usuario.EmpresaID);
                                    user.UsuarioNome = outroContextUsuario.UsuarioLogado;
                                    json.Append(audicaoRepository.ComparaPropriedadesCriarCampoJson(userOperUsuario, user));
                                }
                            }
                            for (int j = contextUsuarios; j < userUsuarios; j++)
                            {
                                var userOperUsuario = operacao.OperacaoUsuario.ElementAt(j);
                                var tempContextUsuario = usuarioRepository.ObterPorId(userOperUsuario.UsuarioID, usuario.EmpresaID);
                                userOperUsuario.UsuarioNome = tempContextUsuario.UsuarioLogado;
                                json.Append(audicaoRepository.ValidarPropriedadesCriarCampoJson(userOperUsuario, "Adicionado", true));
                            }
                        }
                        else if (contextUsuarios > userUsuarios)
                        {
                            for (ushort j = 0; j < userUsuarios; j++)
                            {
                                var userOperUsuario = tempContext.OperacaoUsuario.ElementAt(j);
                                var user = operacao.OperacaoUsuario.ElementAt(j);
                                if (userOperUsuario.UsuarioID != user.UsuarioID)
                                {
                                    var tempContextUsuario = usuarioRepository.ObterPorId(userOperUsuario.UsuarioID, usuario.EmpresaID);
                                    userOperUsuario.UsuarioNome = tempContextUsuario.UsuarioLogado;
                                    var outroContextUsuario = usuarioRepository.ObterPorId(user.UsuarioID, usuario.EmpresaID);
                                    user.UsuarioNome = outroContextUsuario.UsuarioLogado;
                                    json.Append(audicaoRepository.ComparaPropriedadesCriarCampoJson(userOperUsuario, user));
                                }
                            }
                            for (int j = userUsuarios; j < contextUsuarios; j++)
                            {
                                var userOperUsuario = tempContext.OperacaoUsuario.ElementAt(j);
                                var tempContextUsuario = usuarioRepository.ObterPorId(userOperUsuario.UsuarioID, usuario.EmpresaID);
                                userOperUsuario.UsuarioNome = tempContextUsuario.UsuarioLogado;
                                json.Append(audicaoRepository.ValidarPropriedadesCriarCampoJson(userOperUsuario, "Removido", false));
                            }
                        }
                        else
                        {
                            for (ushort j = 0; j < userUsuarios; j++)
                            {
                                var userOperUsuario = tempContext.OperacaoUsuario.ElementAt(j);
                                var user = operacao.OperacaoUsuario.ElementAt(j);
                                if (userOperUsuario.UsuarioID != user.UsuarioID)
                                {
                                    var tempContextUsuario = usuarioRepository.ObterPorId(userOperUsuario.UsuarioID, usuario.EmpresaID);
                                    userOperUsuario.UsuarioNome = tempContextUsuario.UsuarioLogado;
                                    var outroContextUsuario = usuarioRepository.ObterPorId(user.UsuarioID, usuario.EmpresaID);
                                    user.UsuarioNome = outroContextUsuario.UsuarioLogado;
                                    json.Append(audicaoRepository.ComparaPropriedadesCriarCampoJson(userOperUsuario, user));
                                }
                            }
                        }

                        // Copies the editable fields onto the tracked entity; fields not listed
                        // here keep their stored values.
                        tempContext.Ativo = operacao.Ativo;
                        tempContext.Nome = operacao.Nome;
                        tempContext.Tipo = operacao.Tipo;
                        tempContext.Modelo = operacao.Modelo;
                        tempContext.PrecoID = operacao.PrecoID;
                        tempContext.AtualizaEstoque = operacao.AtualizaEstoque;
                        tempContext.Caixa = operacao.Caixa;
                        tempContext.GeraFinanceiro = operacao.GeraFinanceiro;
                        tempContext.DescontoTotal = operacao.DescontoTotal;
                        tempContext.EncargoTotal = operacao.EncargoTotal;
                        tempContext.FreteTotal = operacao.FreteTotal;
                        tempContext.VenderSemEstoque = operacao.VenderSemEstoque;
                        tempContext.Acobertamento = operacao.Acobertamento;
                        // A null AdicionalPercentual is stored as 0.
                        tempContext.AdicionalPercentual = operacao.AdicionalPercentual ?? 0;
                        tempContext.ERPVendaAtualizaEstoque = operacao.ERPVendaAtualizaEstoque;
                        tempContext.ERPVendaGeraComissao = operacao.ERPVendaGeraComissao;
                        tempContext.ERPVendaGeraFinanceiro = operacao.ERPVendaGeraFinanceiro;
                        tempContext.NaoInformarPagamento = operacao.NaoInformarPagamento;
                        tempContext.NaturezaOperacaoID = operacao.NaturezaOperacaoID ?? null;
                        tempContext.AtualizarPrecoVenda = operacao.AtualizarPrecoVenda;
                        tempContext.ERPCompraAtualizaEstoque = operacao.ERPCompraAtualizaEstoque;
                        tempContext.Mensagem = operacao.Mensagem;
                        // Deletes stored links whose ID is absent from the incoming list. The loop
                        // walks backwards so that, if removal also drops the item from the
                        // navigation collection, the positions still to visit do not shift.
                        for (int i = tempContext.OperacaoUsuario.Count() - 1; i >= 0; --i)
                            if (operacao.OperacaoUsuario.All(x => x.ID != tempContext.OperacaoUsuario.ElementAt(i).ID)) context.OperacaoUsuario.Remove(tempContext.OperacaoUsuario.ElementAt(i));

                        foreach (var item in operacao.OperacaoUsuario)
                        {
                            // Incoming links with ID 0 become new rows. A link with a nonzero ID
                            // updates the stored link with that ID; if no stored link has that ID,
                            // the lookup returns null and the link is skipped.
                            var conOperacaoUsuario = item.ID == 0 ? new OperacaoUsuario() : tempContext.OperacaoUsuario.FirstOrDefault(x => x.ID == item.ID);
                            if (conOperacaoUsuario != null)
                            {
                                conOperacaoUsuario.OperacaoID = tempContext.ID;
                                conOperacaoUsuario.UsuarioID = item.UsuarioID;
                                if (item.ID == 0)
                                    tempContext.OperacaoUsuario.Add(conOperacaoUsuario);
                            }
                        }
                        // Persists the edit before the audit row is written. Both run through the
                        // same context and therefore inside the open transaction.
                        context.SaveChanges(usuario);
                        var jsonRetorno = json.ToString();
                        if (jsonRetorno != string.Empty)
                        {
                            jsonRetorno = "[" + jsonRetorno.Trim(',') + "]";
                            var auditoria = audicaoRepository.CriarAuditoria(2, "Operação Fiscal", url, url, operacao.ID.ToString(), jsonRetorno, usuario);
                            audicaoRepository.Salvar(auditoria, usuario);
                        }
                    }
                    // Commits only after the audit has been saved, so the writes made through
                    // context in this method succeed or fail together.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    // Disposing a transaction that was never committed rolls it back, so a failure
                    // anywhere in the try undoes the uncommitted work.
                    transaction.Dispose();
                }
            }
        }
        /// <summary>
        /// Deletes first and audits afterwards, and no transaction is opened here. The audit is
        /// built from the operacao object passed in, with audit type 3, and is skipped when the
        /// helper returns an empty string. Errors are rethrown as a plain Exception, as in Salvar.
        /// </summary>
        public override void Excluir(Operacao operacao, Usuario usuario)
        {
            try
            {
                base.Excluir(operacao, usuario);

                string url = "Fiscal/Operacao";
                var audicaoRepository = new AuditoriaRepository(context);
                var jsonRetorno = audicaoRepository.ValidarPropriedadesCriarCampoJson(operacao, null, false, true);
                if (jsonRetorno != string.Empty)
                {
                    var auditoria = audicaoRepository.CriarAuditoria(3, "Operação Fiscal", url, url, operacao.ID.ToString(), jsonRetorno, usuario);
                    audicaoRepository.Salvar(auditoria, usuario);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }
        /// <summary>
        /// Projects each operation into an anonymous object with short keys, with its user links
        /// nested under usam. Select is lazy, so navigation properties are read only when the
        /// result is enumerated, for example during serialization. Preco must be loaded or loadable
        /// at that point, because a null Preco throws NullReferenceException at i.Preco.GUID.
        /// </summary>
        public object GetJson(List<Operacao> objetos)
        {
            return objetos.Select(i => new
            {
                idc = i.ID,
                idg = i.GUID,
                ic = i.InclusaoFormatado,
                ei = i.EdicaoFormatado,
                at = i.Ativo,
                nm = i.Nome,
                tp = i.Tipo,
                md = i.Modelo,
                pc = i.PrecoID,
                pg = i.Preco.GUID.ToString(),
                ae = i.AtualizaEstoque,
                ca = i.Caixa,
                gf = i.GeraFinanceiro,
                dt = i.DescontoTotal,
                et = i.EncargoTotal,
                ft = i.FreteTotal,
                vse = i.VenderSemEstoque,
                aco = i.Acobertamento,
                nip = i.NaoInformarPagamento,
                usam = i.OperacaoUsuario.Select(x => new
                {
                    id = x.ID,
                    ud = x.GUID,
                    us = x.UsuarioID
                })
            });
        }
    }
}
