/*
 * Serves chart-of-accounts records (PlanoConta) for one company at a time through the shared
 * EntitiesContext. Most read methods combine the same filters: company, active status, the
 * Financeiro type, and optionally Receita or Despesa nature, analytic accounts only, or the PDV
 * and purchase flags. They return either entities or ComboBoxGrandeID items labelled "Codigo -
 * Nome". Salvar, Excluir and Recuperar change records and write an audit row through an
 * AuditoriaRepository built on the same context; Salvar also checks permissions with an
 * AutorizacaoRepository. Tree building follows PlanoContaOrigemID from parent to child, and the
 * DRE reports use raw SQL that rolls values of analytic accounts up into every account whose code
 * prefixes theirs.
 */
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Componente;
using System.Collections.Generic;
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Text;
using Infra.Resource;
using ViewModels.Financeiro;

namespace Repository.Financeiro
{
    /// <summary>
    /// Uses the inherited context, ObterTodos, ObterPorId and Novo, and overrides ValidarEntidade
    /// and Excluir. Every query here is scoped by an EmpresaID argument or by the user's EmpresaID,
    /// so callers must always pass the company.
    /// </summary>
    public class PlanoContaRepository : GenericRepository<PlanoConta>
    {
        /// <summary>
        /// The same context is passed to the base and later to the helper repositories created in
        /// Salvar, Excluir and Recuperar, so all of their changes go through one unit of work.
        /// </summary>
        public PlanoContaRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns a deferred query, so it runs only when enumerated and must be enumerated while
        /// the context is alive. AsNoTracking means the returned entities are not change-tracked,
        /// and the order is whatever the database returns.
        /// </summary>
        public IEnumerable<PlanoConta> ObterTodosFinanceiro(int empresaID)
        {
            return context.PlanoConta.AsNoTracking().Where(x => x.EmpresaID == empresaID && x.Status == Status.Ativo && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro);
        }

        /// <summary>
        /// Unlike ObterTodosFinanceiro, this query is tracked and sorted by Nome, and it includes
        /// synthetic as well as analytic revenue accounts.
        /// </summary>
        public IEnumerable<PlanoConta> ObterTodosFinanceiroReceitas(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Receita && x.Status == Status.Ativo).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Applies the same filters as ObterTodosFinanceiroReceitasAnalitico; the only difference
        /// is the explicit "== true" on Analitica.
        /// </summary>
        public IEnumerable<PlanoConta> ObterTodosFinanceiroReceitasContrapartida(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Receita && x.Status == Status.Ativo && x.Analitica == true).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Keeps only analytic accounts. Salvar refuses to turn an account synthetic while active
        /// Conta rows point to it, so these are the accounts that carry entries.
        /// </summary>
        public IEnumerable<PlanoConta> ObterTodosFinanceiroAnalitico(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Analitica).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// The label starts with Codigo, so ordering by nome is effectively a text sort on the
        /// code. For example, "1.10 - X" comes before "1.2 - Y" because '1' sorts before '2'. This
        /// is the only financial combo here that also fills codigo.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosFinanceiroAnaliticoComboBox(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Analitica).Select(s => new ComboBoxGrandeID()
            {
                id = s.ID,
                nome = s.Codigo + " - " + s.Nome,
                codigo = s.Codigo
            }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Returns the same rows as ObterTodosFinanceiroReceitasContrapartida.
        /// </summary>
        public IEnumerable<PlanoConta> ObterTodosFinanceiroReceitasAnalitico(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Receita && x.Analitica).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Narrows the analytic revenue accounts to those flagged ExibirNoPDV.
        /// </summary>
        public IEnumerable<PlanoConta> ObterTodosFinanceiroReceitasAnaliticoPDV(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Receita && x.Analitica && x.ExibirNoPDV).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Includes synthetic expense accounts; use the Analitico variants when only accounts that
        /// take entries are wanted.
        /// </summary>
        public IEnumerable<PlanoConta> ObterTodosFinanceiroDespesas(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Despesa).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Returns the same rows as ObterTodosFinanceiroDespesasAnalitico.
        /// </summary>
        public IEnumerable<PlanoConta> ObterTodosFinanceiroDespesasContrapartida(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Despesa && x.Analitica == true).OrderBy(o => o.Nome);
        }

        public IEnumerable<PlanoConta> ObterTodosFinanceiroDespesasAnalitico(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Despesa && x.Analitica).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// The expense counterpart of ObterTodosFinanceiroReceitasAnaliticoPDV.
        /// </summary>
        public IEnumerable<PlanoConta> ObterTodosFinanceiroDespesasAnaliticoPDV(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Despesa && x.Analitica && x.ExibirNoPDV).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Returns every active financial account of any nature as "Codigo - Nome", sorted by that
        /// label; codigo is not filled.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo).Select(s => new ComboBoxGrandeID()
            {
                id = s.ID,
                nome = s.Codigo + " - " + s.Nome
            }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Returns expense accounts of both kinds, analytic and synthetic.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosFinanceiroDespesasComboBox(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Despesa).Select(s => new ComboBoxGrandeID()
            {
                id = s.ID,
                nome = s.Codigo + " - " + s.Nome
            }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosFinanceiroDespesasAnaliticoComboBox(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Despesa && x.Analitica).Select(s => new ComboBoxGrandeID()
            {
                id = s.ID,
                nome = s.Codigo + " - " + s.Nome
            }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Narrows the analytic expense accounts to those flagged ExibirNaCompra.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosFinanceiroDespesasAnaliticoCompraComboBox(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Despesa && x.Analitica && x.ExibirNaCompra).Select(s => new ComboBoxGrandeID()
            {
                id = s.ID,
                nome = s.Codigo + " - " + s.Nome
            }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Returns revenue accounts of both kinds, analytic and synthetic.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosFinanceiroReceitasComboBox(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Receita).Select(s => new ComboBoxGrandeID()
            {
                id = s.ID,
                nome = s.Codigo + " - " + s.Nome
            }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosFinanceiroReceitasAnaliticoComboBox(int empresaID)
        {
            return context.PlanoConta.Where(x => x.EmpresaID == empresaID && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.Status == Status.Ativo && x.Natureza == (byte)Enumerador.Financeiro.PlanoContaNatureza.Receita && x.Analitica).Select(s => new ComboBoxGrandeID()
            {
                id = s.ID,
                nome = s.Codigo + " - " + s.Nome
            }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Returns a tracked entity, so changes made to it are saved by a later SaveChanges on the
        /// same context. It returns null when the ID belongs to another company, is not active or
        /// is not of the Financeiro type.
        /// </summary>
        public PlanoConta ObterPorIdFinanceiro(long id, int empresaID)
        {
            return context.PlanoConta.FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaID && x.Status == Status.Ativo && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro);
        }

        /// <summary>
        /// Matches the code exactly, but unlike most queries here it does not filter by Tipo, so
        /// accounts of any type can match.
        /// </summary>
        public PlanoConta ObterPorCodigoDetachado(int empresaID, string codigo, byte natureza)
        {
            return context.PlanoConta.AsNoTracking().FirstOrDefault(x => x.EmpresaID == empresaID && x.Codigo == codigo && x.Natureza == natureza && x.Status == Status.Ativo);
        }

        /// <summary>
        /// Contains is translated to a LIKE '%nome%' search, so a partial name matches. When
        /// several accounts match, which one FirstOrDefault returns is not fixed, because there is
        /// no ordering.
        /// </summary>
        public PlanoConta ObterPorNomeDetachado(int empresaID, string nome, byte natureza)
        {
            return context.PlanoConta.AsNoTracking().FirstOrDefault(x => x.EmpresaID == empresaID && x.Nome.Contains(nome) && x.Natureza == natureza && x.Status == Status.Ativo);
        }

        /// <summary>
        /// Same partial-name match as ObterPorNomeDetachado, but returns every match as a
        /// materialized list.
        /// </summary>
        public IList<PlanoConta> ObterPorNomeDetachadoTodos(int empresaID, string nome, byte natureza)
        {
            return context.PlanoConta.AsNoTracking().Where(x => x.EmpresaID == empresaID && x.Nome.Contains(nome) && x.Natureza == natureza && x.Status == Status.Ativo).ToList();
        }

        /// <summary>
        /// Builds a forest of TreeView nodes for one nature, with tags holding the account ID and
        /// text holding its Nome. Roots are accounts without PlanoContaOrigemID, and children are
        /// attached through PlanoContaOrigemID down to five levels. Accounts below the fifth level,
        /// and accounts whose parent is inactive or of another nature, do not appear.
        /// </summary>
        public List<TreeView> PreencherTreeView(byte natureza, int empresaID)
        {
            List<TreeView> nodes = new List<TreeView>();

            // The set is filtered only by nature and active status, not by Tipo, so non-financial
            // accounts of that nature can also appear.
            var query = ObterTodos(empresaID, false).Where(x => x.Natureza == natureza && x.Status == Status.Ativo);

            // A child whose PlanoContaOrigemID points to a missing or filtered-out parent is never
            // reached, because traversal starts only from these roots.
            foreach (var conta in query.Where(x => x.PlanoContaOrigemID == null))
            {
                var tagView = new TreeView();
                tagView.tags = conta.ID.ToString();
                tagView.text = conta.Nome;
                nodes.Add(tagView);

                // The nodes list is created only when a child exists, so leaf nodes keep their
                // nodes member as TreeView leaves it by default. Each level repeats this pattern.
                if (query.Any(x => x.PlanoContaOrigemID == conta.ID))
                {
                    tagView.nodes = new List<TreeView>();
                }

                foreach (var conta2 in query.Where(x => x.PlanoContaOrigemID == conta.ID))
                {

                    var tagView2 = new TreeView();
                    tagView2.tags = conta2.ID.ToString();
                    tagView2.text = conta2.Nome;
                    tagView.nodes.Add(tagView2);

                    if (query.Any(x => x.PlanoContaOrigemID == conta2.ID))
                    {
                        tagView2.nodes = new List<TreeView>();
                    }

                    foreach (var conta3 in query.Where(x => x.PlanoContaOrigemID == conta2.ID))
                    {

                        var tagView3 = new TreeView();
                        tagView3.tags = conta3.ID.ToString();
                        tagView3.text = conta3.Nome;
                        tagView2.nodes.Add(tagView3);

                        if (query.Any(x => x.PlanoContaOrigemID == conta3.ID))
                        {
                            tagView3.nodes = new List<TreeView>();
                        }

                        foreach (var conta4 in query.Where(x => x.PlanoContaOrigemID == conta3.ID))
                        {

                            var tagView4 = new TreeView();
                            tagView4.tags = conta4.ID.ToString();
                            tagView4.text = conta4.Nome;
                            tagView3.nodes.Add(tagView4);
                            if (query.Any(x => x.PlanoContaOrigemID == conta4.ID))
                            {
                                tagView4.nodes = new List<TreeView>();
                            }

                            // This is the deepest level built: fifth-level nodes get no nodes
                            // list, even if they have children.
                            foreach (var conta5 in query.Where(x => x.PlanoContaOrigemID == conta4.ID))
                            {

                                var tagView5 = new TreeView();
                                tagView5.tags = conta5.ID.ToString();
                                tagView5.text = conta5.Nome;
                                tagView4.nodes.Add(tagView5);
                            }

                        }
                    }
                }
            }


            return nodes;
        }

        /// <summary>
        /// Rejects an entity when another active account of the same company already has the same
        /// Codigo, whatever its Tipo. It throws a plain Exception carrying the message and returns
        /// nothing on success.
        /// </summary>
        public override void ValidarEntidade(PlanoConta entity)
        {
            PlanoConta planoConta = new PlanoConta();

            // ID 0 marks a new record: any active match is a conflict. For an existing record its
            // own row is excluded, so saving it unchanged passes.
            if (entity.ID == 0)
            {
                planoConta = context.PlanoConta.FirstOrDefault(x => x.Status == Status.Ativo && x.EmpresaID == entity.EmpresaID && x.Codigo == entity.Codigo);

                if (planoConta != null && planoConta.ID != 0)
                {
                    throw new Exception("Já existe plano de conta com este mesmo código");
                }
            }
            else
            {
                planoConta = context.PlanoConta.FirstOrDefault(x => x.Status == Status.Ativo && x.EmpresaID == entity.EmpresaID && x.Codigo == entity.Codigo && x.ID != entity.ID);

                if (planoConta != null && planoConta.ID != 0)
                {
                    throw new Exception("Já existe plano de conta com este mesmo código");
                }
            }
        }

        /// <summary>
        /// Returns the direct children of origemId within the company, of any Tipo. The list is
        /// materialized and untracked, and grandchildren are not included.
        /// </summary>
        public List<PlanoConta> ObterTodosFinanceiroPorOrigem(Int32 empresaId, Int64 origemId)
        {
            return context.PlanoConta.AsNoTracking().Where(w =>
                w.EmpresaID == empresaId &&
                w.Status == 0 &&
                w.PlanoContaOrigemID == origemId
            ).ToList();
        }

        /// <summary>
        /// Lists the company's accounts through raw SQL, ordered by Codigo as text. Nome is
        /// prefixed with one space per character of Codigo, so "1.1.02" (6 characters) gets 6
        /// spaces; deeper codes are longer and therefore show more indented. Columns map to
        /// PlanoContaViewModel by name.
        /// </summary>
        public List<PlanoContaViewModel> GetListagem(int empresaId)
        {
            var sql = $@"SELECT 
	                                        ID,	
	                                        Codigo, 
	                                        REPLICATE(' ', LEN(Codigo)) + Nome Nome,
	                                        Analitica,
	                                        PlanoContaOrigemID
                                        FROM
	                                        Financeiro.PlanoConta
                                        WHERE
                                             EmpresaID = {empresaId}
                                             AND Tipo = 1
                                             AND Status = 0
                                        ORDER BY Codigo";

            return context.Database.SqlQuery<PlanoContaViewModel>(sql).ToList();
        }

        /// <summary>
        /// This runs the duplicate-code check, the permission check, the save and the audit record
        /// in one transaction. Any failure, including a failed permission check, rolls everything
        /// back and is rethrown with the message InnerException produces. Unlike ValidarEntidade,
        /// the duplicate check here only looks at Enumerador.Financeiro.PlanoContaTipo.Financeiro.
        /// </summary>
        public void Salvar(PlanoConta planoConta, Usuario usuario, bool contrato = false)
        {
            // Every save made inside this block joins the transaction: Novo, the audit saves and
            // SaveChanges. Nothing becomes permanent until Commit.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                  
                    // The empty instance is immediately replaced by the query result, which is
                    // null when no conflict exists.
                    PlanoConta planoContaEx = new PlanoConta();

                    if (planoConta.ID == 0)
                    {
                        // This duplicate check counts only accounts of the Financeiro type. A new
                        // account therefore conflicts only with an active financial account of the
                        // same company and code.
                        planoContaEx = context.PlanoConta.AsNoTracking().FirstOrDefault(x => x.Status == Status.Ativo && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.EmpresaID == planoConta.EmpresaID && x.Codigo == planoConta.Codigo);

                        if (planoContaEx != null && planoContaEx.ID != 0)
                        {
                            throw new Exception("Já existe plano de conta com este mesmo código");
                        }
                    }
                    else
                    {
                        // When editing, the record's own row is excluded, so keeping its current
                        // code is allowed.
                        planoContaEx = context.PlanoConta.AsNoTracking().FirstOrDefault(x => x.Status == Status.Ativo && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.EmpresaID == planoConta.EmpresaID && x.Codigo == planoConta.Codigo && x.ID != planoConta.ID);

                        if (planoContaEx != null && planoContaEx.ID != 0)
                        {
                            throw new Exception("Já existe plano de conta com este mesmo código");
                        }
                    }

                    // Both helper repositories share this context, so their writes fall inside the
                    // open transaction and roll back with it.
                    var autorizacaoRepositorio = new AutorizacaoRepository(context);
                    var auditoriaRepositorio = new AuditoriaRepository(context);
                    StringBuilder alteracao = new StringBuilder();
                    // The same route string is passed as two separate arguments to CriarAuditoria
                    // in both branches.
                    string endereco = "/Financeiro/PlanoConta";

                    if (planoConta.ID == 0)
                    {
                        // Creation and editing are authorized separately, on "/Novo" and "/Editar"
                        // under the same route, for the user's permission group.
                        if (!autorizacaoRepositorio.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/PlanoConta/Novo"))
                        { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                        // Novo runs before the audit because the audit row records planoConta.ID,
                        // which is only meaningful once the new record has been stored.
                        Novo(planoConta, usuario);

                        // An empty result means there are no properties to record, so no audit row
                        // is written.
                        string incluir = auditoriaRepositorio.ValidarPropriedadesCriarCampoJson(planoConta);

                        if (incluir != string.Empty)
                        {
                            var auditoria = auditoriaRepositorio.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Inclusao, "Plano de Conta", endereco, endereco, planoConta.ID.ToString(), incluir, usuario);
                            auditoriaRepositorio.Salvar(auditoria, usuario);
                        }
                    }
                    else
                    {
                        if (!autorizacaoRepositorio.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/PlanoConta/Editar"))
                        { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                        // Only a direct self-reference is compared here: the origin ID against the
                        // account's own ID.
                        if (planoConta.PlanoContaOrigemID != null && planoConta.PlanoContaOrigemID.Value == planoConta.ID)
                        {
                            throw new Exception("Plano de conta origem e plano de conta atual não pode ser iguais!");
                        }

                        // A request for a synthetic account is refused while any active Conta of
                        // the user's company points to this account. The check runs whenever
                        // Analitica is false, including when the account was already synthetic.
                        if (!planoConta.Analitica)
                        {
                            var conta = context.Conta.AsNoTracking().FirstOrDefault(c => c.EmpresaID == usuario.EmpresaID && c.PlanoContaID == planoConta.ID && c.Status == Status.Ativo);
                            if (conta != null)
                            {
                                throw new Exception("Não é possivel editar plano de contas para Sintético, pois já existem lançamentos para o mesmo.");
                            }
                        }
                        // The stored entity is loaded tracked, and the diff is taken before any
                        // field is copied, so the audit holds old against new values.
                        var model = ObterPorId(planoConta.ID);
                        alteracao.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson(model, planoConta));
                        // Only the fields assigned below are copied onto the stored entity; any
                        // other property keeps its stored value.
                        model.Codigo = planoConta.Codigo;
                        model.Nome = planoConta.Nome;
                        // A value of 0 is treated like null for PessoaID, and the same rule is
                        // applied to PlanoContaOrigemID and PlanoContaContrapartidaID below.
                        model.PessoaID = planoConta.PessoaID == null || planoConta.PessoaID == 0 ? null : planoConta.PessoaID.Value;
                        if (planoConta.PlanoContaOrigemID != null)
                        {
                            // The origin's name is read only within the user's company. When no
                            // such origin is found, PlanoContaOrigemNome keeps its previous value.
                            PlanoConta planoContaOrigem = context.PlanoConta.AsNoTracking().FirstOrDefault(f => f.ID == planoConta.PlanoContaOrigemID.Value && f.EmpresaID == usuario.EmpresaID);
                            if (planoContaOrigem != null) {
                                model.PlanoContaOrigemNome = planoContaOrigem.Nome;
                            }

                        }
                        model.PlanoContaOrigemID = planoConta.PlanoContaOrigemID == null || planoConta.PlanoContaOrigemID == 0 ? null : planoConta.PlanoContaOrigemID.Value;
                        model.Analitica = planoConta.Analitica;
                        model.Natureza = planoConta.Natureza;
                        model.ExibirNoPDV = planoConta.ExibirNoPDV;
                        model.PlanoContaContrapartidaID = planoConta.PlanoContaContrapartidaID == null || planoConta.PlanoContaContrapartidaID == 0 ? null : planoConta.PlanoContaContrapartidaID.Value;
                        model.ContaContabil = planoConta.ContaContabil == null ? null : planoConta.ContaContabil;
                        // The edit is saved before the audit row is built; both still depend on
                        // the Commit that follows.
                        context.SaveChanges(usuario);

                        string editar = alteracao.ToString();
                        if (editar != string.Empty)
                        {
                            var auditoria = auditoriaRepositorio.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, "Plano de Conta", endereco, endereco, planoConta.ID.ToString(), editar, usuario);
                            auditoriaRepositorio.Salvar(auditoria, usuario);
                        }
                    }

                    // Reached only when the checks, the save and the audit all succeed, so a
                    // failed permission or audit leaves nothing stored.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Only the message text from InnerException.Exception is carried; the caught
                    // exception is not attached to the new one.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    // Disposing a DbContextTransaction that was not committed rolls it back, which
                    // is how every failure path undoes its writes.
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Performs a soft delete: the account gets Status Excluido instead of being removed. It
        /// refuses while active child accounts point to it, and unlike Salvar it makes no
        /// permission check.
        /// </summary>
        public override void Excluir(PlanoConta planoConta, Usuario usuario)
        {
            try
            {
                planoConta.Status = Status.Excluido;

                // Only direct, active children in the user's company block the delete; inactive
                // children do not.
                var planoContaFilhos = context.PlanoConta.AsNoTracking().Where(w => w.EmpresaID == usuario.EmpresaID && w.PlanoContaOrigemID != null && w.PlanoContaOrigemID.Value == planoConta.ID && w.Status == Status.Ativo);

                if (planoContaFilhos.Any())
                {
                    // The first child found throws, so the message names a single dependent
                    // account even when there are several.
                    foreach (var item in planoContaFilhos)
                    {
                        throw new Exception($"Plano de Conta: {item.Codigo} - {item.Nome}, depende desse plano de conta que está tentando excluir, exclua ele primeiro antes de prosseguir.");
                    }
                }
                
                string endereco = "/Financeiro/PlanoConta";
                var auditoriaRepositorio = new AuditoriaRepository(context);
                string excluir = auditoriaRepositorio.ValidarPropriedadesCriarCampoJson(planoConta, null, false, true);

                // When the audit helper returns an empty string, the delete still proceeds but
                // without an audit row.
                if (excluir != string.Empty)
                {
                    var auditoria = auditoriaRepositorio.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Plano de Conta", endereco, endereco, planoConta.ID.ToString(), excluir, usuario);
                    auditoriaRepositorio.Salvar(auditoria, usuario);
                }

                // Persists the pending changes on the shared context, including the Excluido
                // status and any audit changes not yet saved.
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Keeps only digits, commas and spaces, so a filter list can be placed inside an SQL IN
        /// (...) as plain numbers. Example: "1, 2;3x" becomes "1, 23": the ';' and 'x' are dropped.
        /// A null input returns null, and an input with none of these characters returns an empty
        /// string.
        /// </summary>
        private static string ListaNumerica(string valor)
        {
            if (valor == null)
                return null;

            return new string(valor.Where(ch => (ch >= '0' && ch <= '9') || ch == ',' || ch == ' ').ToArray());
        }

        /// <summary>
        /// Builds the standard DRE (result statement) with one row per active account of the
        /// company, synthetic ones included. Each row's value is the sum over every active analytic
        /// account whose code equals its own or extends it, and the query is assembled from WHERE
        /// fragments chosen by the filter. Valor and Valorpago are computed by the same expression.
        /// </summary>
        public List<DREViewModel> DREPadrao(DREFiltroViewModel dreFiltro, Int32 empresaId)
        {
            // Both filter lists are passed through ListaNumerica before being interpolated into IN
            // clauses.
            var situacao = ListaNumerica(dreFiltro.Situacao);
            var estabelecimentos = ListaNumerica(dreFiltro.Estabelecimentos);

            var wSituacao = "";
            // With no situation selected, accounts of every situation are included.
            if (!string.IsNullOrEmpty(situacao))
            {
                wSituacao = $"AND C.Situacao IN ({situacao})";
                if (wSituacao == "0,1")
                    wSituacao += " AND c.Situacao not in(2, 5)";
            }

            // The establishment filter applies to the rateio rows (cr), not to the Conta's own
            // establishment.
            var wRatesioEstabelecimento = "";
            if (!string.IsNullOrEmpty(estabelecimentos))
                wRatesioEstabelecimento = $"AND cr.EstabelecimentoID IN ({estabelecimentos})";

            // The time suffixes are appended to whatever GetInicioMMDDYYYY and GetFimMMDDYYYY
            // return; .997 is the last fraction SQL Server's datetime can hold within a second, so
            // the end bound covers the whole final second.
            var wData = "";
            if (dreFiltro.TipoPeriodo == (byte)DREFiltroViewModel.TipoPeriodoDRE.Pagamento)
                wData = $"AND cp.Data BETWEEN '{dreFiltro.GetInicioMMDDYYYY()}:00.000' AND '{dreFiltro.GetFimMMDDYYYY()}:59.997'";

            var wSitucaoPagamento = "";
            // Emissão filters on C.Emissao and Vencimento on C.Vencimento. Any TipoPeriodo value
            // other than these and Pagamento leaves wData empty, so no date filter applies.
            if (dreFiltro.TipoPeriodo != (byte)DREFiltroViewModel.TipoPeriodoDRE.Pagamento)
            {
                if (dreFiltro.TipoPeriodo == (byte)DREFiltroViewModel.TipoPeriodoDRE.Emissão)
                    wData = $"AND C.Emissao BETWEEN '{dreFiltro.GetInicioMMDDYYYY()}:00.000' AND '{dreFiltro.GetFimMMDDYYYY()}:59.997'";

                if (dreFiltro.TipoPeriodo == (byte)DREFiltroViewModel.TipoPeriodoDRE.Vencimento)
                    wData = $"AND C.Vencimento BETWEEN '{dreFiltro.GetInicioMMDDYYYY()}:00.000' AND '{dreFiltro.GetFimMMDDYYYY()}:59.997'";
            }
            else
            {
                wData = $"AND CP.Data BETWEEN '{dreFiltro.GetInicioMMDDYYYY()}:00.000' AND '{dreFiltro.GetFimMMDDYYYY()}:59.997'";
                // For payment periods only payments with Situacao 1 are counted, and the date
                // applies to the payment (CP.Data) rather than to the Conta.
                wSitucaoPagamento = "AND cp.Situacao = 1 AND (cp.Situacao = 1 OR c.Situacao = 1)";
            }

            var wEmpenho = "";
            // This adds rows from PlanoContaResultado to the per-account union. With no branch
            // selected, it applies no establishment filter. Its dates have no time suffix, unlike
            // the other date filters.
            if (dreFiltro.MostrarPlanoContaResultado)
            {
                var wEmpenhoEstabelecimento = string.IsNullOrEmpty(estabelecimentos) ? "" : $"AND Pr.EstabelecimentoID IN ({estabelecimentos})";
                wEmpenho = $@"
							        UNION ALL
							        SELECT 
								        Pr.Valor, Pr.PlanoContaID
	 							        FROM
								        Financeiro.PlanoContaResultado Pr
								        LEFT JOIN Financeiro.PlanoConta P ON pR.PlanoContaID = P.ID
							        WHERE
								        Pr.EmpresaID = {empresaId}
								        {wEmpenhoEstabelecimento}
								        AND Pr.Emissao BETWEEN '{dreFiltro.GetInicioMMDDYYYY()}' AND '{dreFiltro.GetFimMMDDYYYY()}'--Data
								        AND Pr.PlanoContaID = LA.ID
                        ";
            }

            var sql = $@"
                                    SELECT 
	                                    Substring(L.Codigo, 1, 1) Grupo
	                                    ,L.Codigo
	                                    ,REPLICATE(' ', LEN(L.Codigo)) + L.Nome Nome
	                                    ,L.Analitica
	                                    ,ISNULL(SUM(y.Valor ), 0) Valor
                                        ,L.Natureza
	                                    ,L.ID
	                                    ,CASE WHEN L.Analitica = 1 AND (SELECT tOP 1 PC.ID FROM Financeiro.PlanoConta PC WHERE PC.PlanoContaOrigemID = L.ID AND PC.Status = 0) > 0 THEN 1 ELSE 0 END PlanoContaErrado
                                        ,ISNULL(SUM(y.Valor ), 0) Valorpago
                                    FROM
	                                    Financeiro.PlanoConta L
                                        INNER JOIN Financeiro.PlanoConta LA ON (LA.Codigo = L.Codigo or LA.Codigo  like + l.codigo + '._%') AND LA.Status = 0 AND LA.Analitica = 1  AND LA.EmpresaID = {empresaId}
	                                    OUTER APPLY (
					                                    SELECT SUM(X.Valor) Valor, X.PlanoContaID
					                                    FROM (
							                                    SELECT 
								                                    CASE WHEN (SUM(CR.Valor) OVER(PARTITION BY CR.ID) <> SUM(CP.TotalPago) OVER(PARTITION BY CP.ID) AND C.RatearCustos = 0)
								                                    THEN 
									                                    CASE WHEN ({dreFiltro.TipoPeriodo} <> 1) THEN SUM(CR.Valor)  OVER(PARTITION BY CP.ID) /*+ C.Acrescimo - C.Desconto*/
									                                    ELSE SUM(CP.TotalPago) OVER(PARTITION BY CP.ID)
								                                    END ELSE CASE WHEN C.Total = SUM(CR.Valor) OVER(PARTITION BY CR.ID)  THEN SUM(CR.Valor) OVER(PARTITION BY CR.ID) ELSE SUM(CR.Valor) OVER(PARTITION BY CR.ID)  /*+ C.Acrescimo - C.Desconto*/ END END Valor, CR.PlanoContaID

	 							                                    FROM
								                                    Financeiro.Conta C
								                                    OUTER APPLY fn_getContaUltimoPagamentoAbertoOuPago_Data(C.ID, '{dreFiltro.GetInicioMMDDYYYY()}', '{dreFiltro.GetFimMMDDYYYY()}') CP
								                                    LEFT JOIN Financeiro.ContaRateio CR ON CR.ContaID = c.ID
								                                    LEFT JOIN Financeiro.PlanoConta P ON CR.PlanoContaID = P.ID
								                                    LEFT JOIN Financeiro.CentroResultado CE ON CR.CentroResultadoID = CE.ID
								                                    LEFT JOIN dbo.Pessoa PE ON PE.ID = C.PessoaID
								                                    LEFT JOIN dbo.Estabelecimento ES ON ES.ID = C.EstabelecimentoID
								                                    LEFT JOIN dbo.Estabelecimento ES_R ON ES_R.ID = CR.EstabelecimentoID
							                                    WHERE
								                                    C.EmpresaID = {empresaId}
								                                    AND C.Status = 0
								                                    AND (CP.ID IS NULL OR CP.Situacao NOT IN (2, 4))

								                                    {wSituacao}--Situacao
								                                    {wSitucaoPagamento}--Pagamento Situacao
								                                    {wData}--Data
								                                    {wRatesioEstabelecimento}
								                                    AND CR.PlanoContaID = LA.ID
	 							                                    {wEmpenho}     
				                                    )X
                                    GROUP BY x.PlanoContaID
	                                    ) Y
                                    WHERE
	                                    L.EmpresaID = {empresaId}
	                                    AND L.Status = 0
	                                    --AND ISNULL(Y.Valor,0) > 0
	                                    --AND ('0' = '0' OR L.Codigo LIKE '0%')
	                                    --AND ('1' = '0' OR L.Natureza = 1)
                                    GROUP BY L.Codigo, L.Nome, L.Analitica, L.Natureza, L.ID
                                    ORDER BY L.Natureza, L.Codigo, PATINDEX('%[0-9]%', REPLACE(L.Codigo, '.', ''))
                        ";
            // EF6 CommandTimeout is in seconds and is set on the shared context, so it stays in
            // effect for later commands run on that context.
            context.Database.CommandTimeout = 2000;
            return context.Database.SqlQuery<DREViewModel>(sql).ToList();
        }

        /// <summary>
        /// A DRE variant with fixed rules: Conta situations 0 and 1, dates by Vencimento, and
        /// establishments matched on the Conta's own EstabelecimentoID. It ignores the filter's
        /// Situacao, TipoPeriodo and MostrarPlanoContaResultado. Only analytic accounts with a
        /// positive total are returned, and names are not indented.
        /// </summary>
        public List<DREViewModel> DRESomenteAnalitico(DREFiltroViewModel dreFiltro, Int32 empresaId)
        {
            var estabelecimentos = ListaNumerica(dreFiltro.Estabelecimentos);

            var wEstabelecimento = "";
            if (!string.IsNullOrEmpty(estabelecimentos))
                wEstabelecimento = $"AND C.EstabelecimentoID IN ({estabelecimentos})";

            var sql = $@"
                                    SELECT 
	                                    Substring(L.Codigo, 1, 1) Grupo
	                                    ,L.Codigo
	                                    ,L.Nome Nome
	                                    ,L.Analitica
	                                    ,ISNULL(SUM(y.Valor ), 0) Valor
                                        ,L.Natureza
	                                    ,L.ID
	                                    ,CASE WHEN L.Analitica = 1 AND (SELECT tOP 1 PC.ID FROM Financeiro.PlanoConta PC WHERE PC.PlanoContaOrigemID = L.ID AND PC.Status = 0) > 0 THEN 1 ELSE 0 END PlanoContaErrado
                                        ,ISNULL(SUM(y.Valor ), 0) Valorpago
                                    FROM
	                                    Financeiro.PlanoConta L
                                        INNER JOIN Financeiro.PlanoConta LA ON (LA.Codigo = L.Codigo or LA.Codigo  like + l.codigo + '._%') AND LA.Status = 0 AND LA.Analitica = 1  AND LA.EmpresaID = {empresaId}
	                                    OUTER APPLY (
					                                    SELECT SUM(X.Valor) Valor, X.PlanoContaID
					                                    FROM (
							                                    SELECT 
								                                    CASE WHEN (SUM(CR.Valor) OVER(PARTITION BY CR.ID) <> SUM(CP.TotalPago) OVER(PARTITION BY CP.ID) AND C.RatearCustos = 0)
								                                    THEN 
									                                    CASE WHEN (2 <> 1) THEN SUM(CR.Valor)  OVER(PARTITION BY CP.ID) 
									                                    ELSE SUM(CP.TotalPago) OVER(PARTITION BY CP.ID)
								                                    END ELSE CASE WHEN C.Total = SUM(CR.Valor) OVER(PARTITION BY CR.ID)  THEN SUM(CR.Valor) OVER(PARTITION BY CR.ID) ELSE SUM(CR.Valor) OVER(PARTITION BY CR.ID)   END END Valor, CR.PlanoContaID
	 							                                    FROM
								                                    Financeiro.Conta C
								                                    OUTER APPLY fn_getContaUltimoPagamentoAbertoOuPago_Data(C.ID, '{dreFiltro.GetInicioMMDDYYYY()}', '{dreFiltro.GetFimMMDDYYYY()}') CP
								                                    LEFT JOIN Financeiro.ContaRateio CR ON CR.ContaID = c.ID
								                                    LEFT JOIN Financeiro.PlanoConta P ON CR.PlanoContaID = P.ID
								                                    LEFT JOIN Financeiro.CentroResultado CE ON CR.CentroResultadoID = CE.ID
								                                    LEFT JOIN dbo.Pessoa PE ON PE.ID = C.PessoaID
								                                    LEFT JOIN dbo.Estabelecimento ES ON ES.ID = C.EstabelecimentoID
								                                    LEFT JOIN dbo.Estabelecimento ES_R ON ES_R.ID = CR.EstabelecimentoID
							                                    WHERE
								                                    C.EmpresaID = {empresaId}
								                                    AND C.Status = 0
								                                    AND (CP.ID IS NULL OR CP.Situacao NOT IN (2, 4))
								                                    AND C.Situacao IN (0,1)								                                    
								                                    AND C.Vencimento BETWEEN '{dreFiltro.GetInicioMMDDYYYY()}:00.000' AND '{dreFiltro.GetFimMMDDYYYY()}:59.997'							                                    
								                                    AND CR.PlanoContaID = LA.ID
                                                                    {wEstabelecimento}
                                                                )X
                                                            GROUP BY x.PlanoContaID
	                                                            ) Y
                                                            WHERE
	                                                            L.EmpresaID = {empresaId}
	                                                            AND L.Status = 0
	                                                            AND ISNULL(Y.Valor,0) > 0
	                                                            AND (L.Analitica = 1)
                                                            GROUP BY L.Codigo, L.Nome, L.Analitica, L.Natureza, L.ID
                                                            ORDER BY L.Natureza, L.Codigo, PATINDEX('%[0-9]%', REPLACE(L.Codigo, '.', ''))
                        ";
            context.Database.CommandTimeout = 2000;
            return context.Database.SqlQuery<DREViewModel>(sql).ToList();
        }

        /// <summary>
        /// Projects each account to a positional tuple, so consumers depend on this exact order of
        /// fields. When PlanoContaOrigem or Pessoa is null, an empty string stands in for its GUID.
        /// The Select is returned unmaterialized and runs when enumerated.
        /// </summary>
        public object GetJson(List<PlanoConta> objetos)
        {
            return objetos.Select(i => new Tuple<long, Guid, string, string, string, short, string, bool, byte, bool, long?, string, byte, byte, long?, string>(
                    i.ID,
                    i.GUID,

                    i.Codigo,
                    i.InclusaoFormatado,
                    i.EdicaoFormatado,

                    i.Status,
                    i.Nome,
                    i.Analitica,
                    i.Natureza,
                    i.ExibirNoPDV,
                    i.PlanoContaOrigemID,
                    i.PlanoContaOrigem != null ? i.PlanoContaOrigem.GUID.ToString() : "",
                    i.Tipo,
                    i.QuantidadeContasMinimoMes,
                    i.PessoaID,
                    i.Pessoa != null ? i.Pessoa.GUID.ToString() : ""
                ));
        }

        /// <summary>
        /// Lists soft-deleted accounts of any Tipo, the candidates that Recuperar can restore.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosExcluidosToComboBox(int empresaId)
        {
            return context.PlanoConta.AsNoTracking().Where(w =>
                w.EmpresaID == empresaId &&
                w.Status == Status.Excluido
            ).Select(x => new ComboBoxGrandeID
            {
                id = x.ID,
                codigo = x.Codigo,
                nome = x.Nome
            }).OrderBy(x => x.nome);
        }

        /// <summary>
        /// Restores a soft-deleted account. Failures are reported through the returned
        /// GenericSimpleResult instead of being thrown: Success stays false and Message holds the
        /// reason.
        /// </summary>
        public GenericSimpleResult Recuperar(PlanoConta planoConta, Usuario usuario)
        {
            var retorno = new GenericSimpleResult();
            try
            {
                // A restore is refused when an active financial account of the same company
                // already uses the code, which keeps codes unique among active accounts.
                PlanoConta existente = context.PlanoConta.AsNoTracking().FirstOrDefault(x => x.Status == Status.Ativo && x.Tipo == (byte)Enumerador.Financeiro.PlanoContaTipo.Financeiro && x.EmpresaID == planoConta.EmpresaID && x.Codigo == planoConta.Codigo && x.ID != planoConta.ID);

                if (existente != null && existente.ID != 0)
                {
                    retorno.Message = "Já existe plano de conta com este mesmo código";
                    return retorno;
                }

                planoConta.Status = Status.Ativo;
                // The origin is cleared, so in PreencherTreeView the restored account appears as a
                // root, since roots are accounts without PlanoContaOrigemID.
                planoConta.PlanoContaOrigemID = null;
                planoConta.PlanoContaOrigemNome = "";

                //Grava Auditoria
                string endereco = "/Financeiro/PlanoConta";
                var auditoriaRepositorio = new AuditoriaRepository(context);
                // The audit text is built by hand, recording only Nome with an empty previous
                // value.
                var auditoria = auditoriaRepositorio.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, "Plano Conta", endereco, endereco, planoConta.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + planoConta.Nome + "'}]", usuario);
                auditoriaRepositorio.Salvar(auditoria, usuario);

                // The audit is saved before this call, and the status change is persisted by
                // SaveChangesBasic on the same context; no transaction wraps the two.
                context.SaveChangesBasic();

                retorno.Success = true;
            }
            catch (Exception ex)
            {
                // Success is set only after the save, so any exception leaves it false and returns
                // the message text instead.
                retorno.Message = InnerException.Exception(ex, false);
            }

            return retorno;
        }
    }
}
