/*
 * Stores and retrieves tax rules for each company. A rule holds a regime, a type, an optional
 * operation, a tax group, a country, state and municipality, plus child lists of tax formulas, NCM
 * codes, NBS codes, products and establishments. Salvar validates a rule, checks the user's
 * permission, then inserts it or merges it into the stored copy, writing a JSON audit entry of
 * what changed inside one database transaction. Excluir marks a rule deleted and audits it, and
 * GetJson flattens rules for serialization. GetRegra picks the rule for an item by trying the most
 * specific match first and the most general last, and the static GetICMS copies an NFe ICMS group
 * into a view model.
 */
using Models;
using Models.Fiscal;
using Models.Seguranca;
using NFe.Utils;
using Repository.dbo;
using Repository.Movimentacao;
using Repository.Seguranca;
using System;
using System.Collections.Concurrent;
using System.Data.Entity;
using System.Linq;
using System.Text;
using ViewModels.Fiscal;

namespace Repository.Fiscal
{
    /// <summary>
    /// Repository for RegraTributacao built on GenericRepository, which supplies the shared
    /// context, ObterPorId and Novo. Methods here create helper repositories on that same context
    /// when they need related data.
    /// </summary>
    public class RegraTributacaoRepository : GenericRepository<RegraTributacao>
    {
        /// <summary>
        /// The context passed here is handed on to every helper repository built inside Salvar and
        /// Excluir. Their reads and writes therefore share one change tracker and, in Salvar, the
        /// one open transaction.
        /// </summary>
        public RegraTributacaoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns rules of one company whose Status is Normal, so soft-deleted rules from Excluir
        /// are left out. The result is an unexecuted IQueryable: callers can add filters, ordering
        /// or paging, and the database is only queried when it is enumerated.
        /// </summary>
        public IQueryable<RegraTributacao> ObterTodosAtivos(int empresaId)
        {
            return context.RegraTributacao.Where(w => w.EmpresaID == empresaId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal);
        }

        /// <summary>
        /// Inserts a new rule when regra.ID is 0 and otherwise updates the stored rule with that
        /// ID. Both paths write an audit entry listing the changes. Validation, the permission
        /// check, the data changes and the audit all run in one transaction, so any exception
        /// leaves nothing committed. The caller's regra is treated as input only: on edit its
        /// values are copied onto the stored instance and regra itself is never attached.
        /// </summary>
        public void Salvar(RegraTributacao regra, Usuario usuario)
        {
            // Everything up to scope.Commit() runs in this database transaction. If any step
            // throws, Commit is skipped and disposing the transaction rolls it back, which also
            // undoes audit rows already saved on this context.
            using (var scope = context.Database.BeginTransaction())
            {
                try
                {
                    // A rule must carry at least one formula, on insert and on edit alike. The
                    // check comes before any lookup or write, so a rule with an empty formula list
                    // fails at once with nothing touched.
                    if (regra.RegraTributacaoFormulaTributo.Count == 0)
                    {
                        throw new Exception("Obrigatório no mínimo uma fórmula");
                    }

                    // The company always comes from the logged-in user and overrides any EmpresaID
                    // the caller set. On edit the value is not copied to the stored entity, so a
                    // saved rule never changes company.
                    regra.EmpresaID = usuario.EmpresaID;

                    if (regra.OperacaoID.HasValue)
                    {
                        var operacaoRepositorio = new OperacaoRepository(context);
                        // The chosen operation must exist and belong to the user's company.
                        // Otherwise the save fails with "Operação não encontrada", which keeps a
                        // rule from pointing at another company's operation.
                        var operacao = operacaoRepositorio.ObterPorId(regra.OperacaoID.Value);

                        if(operacao == null || operacao.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Operação não encontrada");
                        }

                        if (regra.Tipo != (int)Enumerador.Fiscal.OperacaoTipo.Todos &&
                            operacao.Tipo != (int)Enumerador.Fiscal.OperacaoTipo.Todos &&
                            regra.Tipo != operacao.Tipo)
                        {
                            throw new Exception("Tipo da Regra Tributação é diferente do Tipo da Operação");
                        }

                        // The operation name is copied onto the rule so the audit property
                        // comparison further down can show names and not only IDs; on edit, the
                        // stored copy receives the same treatment.
                        regra.OperacaoNome = operacao.Nome;
                    }

                    // Helper repositories are created on this repository's context so their
                    // lookups take part in the open transaction. Only their ObterPorId methods,
                    // plus the audit helpers, are used below.
                    var autorizacaoRepositorio = new AutorizacaoRepository(context);
                    var auditoriaRepositorio = new AuditoriaRepository(context);
                    var grupoTributacaoRepositorio = new GrupoTributacaoRepository(context);
                    var formulaTributoRepositorio = new FormulaTributoRepository(context);
                    var ncmRepositorio = new Sped.NCMRepository(context);
                    var nbsRepositorio = new Sped.NBSRepository(context);
                    var itemRepositorio = new Movimentacao.ItemRepository(context);
                    var estabelecimentoRepoitorio = new dbo.EstabelecimentoRepository(context);

                    // Collects audit fields as JSON fragments, each followed by a comma. They are
                    // joined into one JSON array just before the audit record is written.
                    var strItem = new StringBuilder();
                    string controller = "Fiscal/RegraTributacao";

                    // An ID of 0 marks a rule that has never been saved, and only this path calls
                    // Novo. Any other ID goes to the edit path, which requires the rule to exist
                    // for the user's company.
                    if (regra.ID == 0)
                    {
                        // Permission is checked per action path. A user allowed to edit but not to
                        // create is stopped here, and on the edit path the "/Editar" path is
                        // checked instead.
                        if (!autorizacaoRepositorio.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/RegraTributacao/Novo"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The rule is added before the audit text is built. The audit below reads
                        // regra.ID after this call, so it records whatever key Novo leaves on the
                        // entity. If Novo throws, no audit entry is written.
                        this.Novo(regra, usuario);

                        // The tax group name is looked up only for the audit. If the group ID does
                        // not resolve, the name is left unset and the save still goes ahead.
                        if (regra.GrupoTributacaoID.HasValue)
                        {
                            var grupoTributacao = grupoTributacaoRepositorio.ObterPorId(regra.GrupoTributacaoID);
                            if (grupoTributacao != null)
                            {
                                regra.GrupoTributacaoNome = grupoTributacao.Nome;
                            }
                        }

                        // On insert every formula counts as added, so each one is logged with an
                        // empty previous value and its name as the new value. Formula IDs that do
                        // not resolve are skipped silently and produce no audit field. The NCM,
                        // NBS, product and establishment loops below follow the same pattern.
                        var countRegraTributacaoFormulaTributoNovo = regra.RegraTributacaoFormulaTributo.Count();
                        for (ushort i = 0; i < countRegraTributacaoFormulaTributoNovo; i++)
                        {
                            var regraTributacaoFormulaTributoNovo = regra.RegraTributacaoFormulaTributo.ElementAt(i);
                            var formulaNovo = formulaTributoRepositorio.ObterPorId(regraTributacaoFormulaTributoNovo.FormulaTributoID);
                            if (formulaNovo != null)
                            {
                                strItem.Append(auditoriaRepositorio.CriarCampoJson("Fórmula do Tributo (Adicionado)", "", formulaNovo.Nome));
                                strItem.Append(",");
                            }
                        }

                        // NCM links are logged as added using the NCM's CodigoNome, so the audit
                        // shows the code together with its name.
                        var countRegraTributacaoNCMNovo = regra.RegraTributacaoNCM.Count();
                        for (ushort i = 0; i < countRegraTributacaoNCMNovo; i++)
                        {
                            var regraTributacaoNCMNovo = regra.RegraTributacaoNCM.ElementAt(i);
                            var ncmNovo = ncmRepositorio.ObterPorId(regraTributacaoNCMNovo.NCMID);
                            if (ncmNovo != null)
                            {
                                strItem.Append(auditoriaRepositorio.CriarCampoJson("NCM (Adicionado)", "", ncmNovo.CodigoNome));
                                strItem.Append(",");
                            }
                        }

                        // NBS links are logged as added by CodigoNome. IDs that do not resolve are
                        // left out of the log.
                        var countRegraTributacaoNBSNovo = regra.RegraTributacaoNBS.Count();
                        for (ushort i = 0; i < countRegraTributacaoNBSNovo; i++)
                        {
                            var regraTributacaoNBSNovo = regra.RegraTributacaoNBS.ElementAt(i);
                            var nbsNovo = nbsRepositorio.ObterPorId(regraTributacaoNBSNovo.NBSID);
                            if (nbsNovo != null)
                            {
                                strItem.Append(auditoriaRepositorio.CriarCampoJson("NBS (Adicionado)", "", nbsNovo.CodigoNome));
                                strItem.Append(",");
                            }
                        }

                        // Product links are logged as added by the product's CodigoNome.
                        var countRegraTributacaoItemNovo = regra.RegraTributacaoItem.Count();
                        for (ushort i = 0; i < countRegraTributacaoItemNovo; i++)
                        {
                            var regraTributacaoItemNovo = regra.RegraTributacaoItem.ElementAt(i);
                            var itemNovo = itemRepositorio.ObterPorId(regraTributacaoItemNovo.ItemID);
                            if (itemNovo != null)
                            {
                                strItem.Append(auditoriaRepositorio.CriarCampoJson("Produto (Adicionado)", "", itemNovo.CodigoNome));
                                strItem.Append(",");
                            }
                        }

                        // Establishment links are logged as added by establishment name, not by a
                        // code.
                        var countRegraTributacaoEstabelecimentoNovo = regra.RegraTributacaoEstabelecimento.Count();
                        for (ushort i = 0; i < countRegraTributacaoEstabelecimentoNovo; i++)
                        {
                            var regraTributacaoEstabelecimentoNovo = regra.RegraTributacaoEstabelecimento.ElementAt(i);
                            var estabelecimentoNovo = estabelecimentoRepoitorio.ObterPorId(regraTributacaoEstabelecimentoNovo.EstabelecimentoID);
                            if (estabelecimentoNovo != null)
                            {
                                strItem.Append(auditoriaRepositorio.CriarCampoJson("Estabelecimento (Adicionado)", "", estabelecimentoNovo.Nome));
                                strItem.Append(",");
                            }
                        }

                        // Adds the rule's own property fields as an insertion record. This output
                        // is appended with no comma after it, so it can also be empty without
                        // leaving a gap. The trim below deals with a trailing comma from the child
                        // loops.
                        strItem.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson(regra, null, true));
                        var strItemTratado = strItem.ToString();

                        // An empty builder means there is nothing to log and no audit row is
                        // written. Otherwise stray commas at both ends are trimmed and the result
                        // is wrapped in brackets. For example, "{a},{b}," becomes "[{a},{b}]".
                        if (strItemTratado != string.Empty)
                        {
                            strItemTratado = "[" + strItemTratado.Trim(new[] { ',' }) + "]";
                            // The audit record is tied to the screen path and the rule ID and
                            // typed as an insertion. It is saved through the audit repository on
                            // the same context, inside the transaction.
                            var log = auditoriaRepositorio.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Inclusao, "Regra de Tributação", controller, controller, regra.ID.ToString(), strItemTratado, usuario);
                            auditoriaRepositorio.Salvar(log, usuario);
                        }
                    }
                    else
                    {
                        // Editing requires the separate "/Editar" permission. The check runs
                        // before the stored rule is read.
                        if (!autorizacaoRepositorio.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/RegraTributacao/Editar"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The stored rule is the baseline for both the audit comparison and the
                        // update. A missing rule, or one from another company, gets the same "not
                        // found" message, so the message does not reveal whether an ID exists in
                        // another company.
                        var regraAnterior = this.ObterPorId(regra.ID);

                        if (regraAnterior == null || regraAnterior.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Regra de Tributação não encontrada");
                        }

                        // Names are filled on the stored copy as well as on regra, so the property
                        // comparison compares names on both sides.
                        if (regraAnterior.GrupoTributacaoID.HasValue)
                        {
                            var grupoTributacao = grupoTributacaoRepositorio.ObterPorId(regraAnterior.GrupoTributacaoID);
                            if (grupoTributacao != null)
                            {
                                regraAnterior.GrupoTributacaoNome = grupoTributacao.Nome;
                            }
                        }

                        // The stored operation is resolved here only to obtain its name.
                        // Validation of the new operation was already done at the top of Salvar.
                        if (regraAnterior.OperacaoID.HasValue)
                        {
                            var operacaoRepositorio = new OperacaoRepository(context);
                            var operacao = operacaoRepositorio.ObterPorId(regraAnterior.OperacaoID);
                            if (operacao != null)
                            {
                                regraAnterior.OperacaoNome = operacao.Nome;
                            }
                        }

                        // The new tax group's name is resolved for the same audit comparison. An
                        // unresolved ID leaves GrupoTributacaoNome as the caller sent it.
                        if (regra.GrupoTributacaoID.HasValue)
                        {
                            var grupoTributacao = grupoTributacaoRepositorio.ObterPorId(regra.GrupoTributacaoID);
                            if (grupoTributacao != null)
                            {
                                regra.GrupoTributacaoNome = grupoTributacao.Nome;
                            }
                        }

                        // Child lists are compared by position, not by ID. Old element i is paired
                        // with new element i, and only the longer list's tail counts as added or
                        // removed. Example: old formulas [A,B,C] and new [A,C] log "B to C" for
                        // position 1 and "C removed" for position 2, even though only B was
                        // dropped. Pairs whose names are equal produce no entry.
                        var countRegraTributacaoFormulaTributoAnterior = regraAnterior.RegraTributacaoFormulaTributo.Count();
                        var countRegraTributacaoFormulaTributoNovo = regra.RegraTributacaoFormulaTributo.Count();
                        // The new list is longer, so positions up to the old count are compared
                        // and the extra new entries are logged as added.
                        if (countRegraTributacaoFormulaTributoAnterior < countRegraTributacaoFormulaTributoNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoFormulaTributoAnterior; i++)
                            {
                                var regraTributacaoFormulaTributoAnterior = regraAnterior.RegraTributacaoFormulaTributo.ElementAt(i);
                                var regraTributacaoFormulaTributoNovo = regra.RegraTributacaoFormulaTributo.ElementAt(i);

                                var formulaAnterior = formulaTributoRepositorio.ObterPorId(regraTributacaoFormulaTributoAnterior.FormulaTributoID);
                                var formulaNovo = formulaTributoRepositorio.ObterPorId(regraTributacaoFormulaTributoNovo.FormulaTributoID);
                                if (formulaAnterior != null && formulaNovo != null && !formulaAnterior.Nome.Equals(formulaNovo.Nome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Fórmula do Tributo", formulaAnterior.Nome, formulaNovo.Nome));
                                    strItem.Append(",");
                                }
                            }

                            // Positions from the old count up to the new count exist only in the
                            // new list, so each resolved formula there is logged with an empty
                            // previous value.
                            for (int i = countRegraTributacaoFormulaTributoAnterior; i < countRegraTributacaoFormulaTributoNovo; i++)
                            {
                                var regraTributacaoFormulaTributoNovo = regra.RegraTributacaoFormulaTributo.ElementAt(i);
                                var formulaNovo = formulaTributoRepositorio.ObterPorId(regraTributacaoFormulaTributoNovo.FormulaTributoID);

                                if (formulaNovo != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Fórmula do Tributo (Adicionado)", "", formulaNovo.Nome));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else if (countRegraTributacaoFormulaTributoAnterior > countRegraTributacaoFormulaTributoNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoFormulaTributoNovo; i++)
                            {
                                var regraTributacaoFormulaTributoAnterior = regraAnterior.RegraTributacaoFormulaTributo.ElementAt(i);
                                var regraTributacaoFormulaTributoNovo = regra.RegraTributacaoFormulaTributo.ElementAt(i);

                                var formulaAnterior = formulaTributoRepositorio.ObterPorId(regraTributacaoFormulaTributoAnterior.FormulaTributoID);
                                var formulaNovo = formulaTributoRepositorio.ObterPorId(regraTributacaoFormulaTributoNovo.FormulaTributoID);

                                if (formulaAnterior != null && formulaNovo != null && !formulaAnterior.Nome.Equals(formulaNovo.Nome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Fórmula do Tributo", formulaAnterior.Nome, formulaNovo.Nome));
                                    strItem.Append(",");
                                }
                            }

                            // Positions past the new count exist only in the stored rule. Each
                            // resolved formula there is logged with its name as the previous value
                            // and an empty current value.
                            for (int i = countRegraTributacaoFormulaTributoNovo; i < countRegraTributacaoFormulaTributoAnterior; i++)
                            {
                                var regraTributacaoFormulaTributoAnterior = regraAnterior.RegraTributacaoFormulaTributo.ElementAt(i);
                                var formulaAnterior = formulaTributoRepositorio.ObterPorId(regraTributacaoFormulaTributoAnterior.FormulaTributoID);

                                if (formulaAnterior != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Fórmula do Tributo (Removido)", formulaAnterior.Nome, ""));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < countRegraTributacaoFormulaTributoNovo; i++)
                            {
                                var regraTributacaoFormulaTributoAnterior = regraAnterior.RegraTributacaoFormulaTributo.ElementAt(i);
                                var regraTributacaoFormulaTributoNovo = regra.RegraTributacaoFormulaTributo.ElementAt(i);

                                var formulaAnterior = formulaTributoRepositorio.ObterPorId(regraTributacaoFormulaTributoAnterior.FormulaTributoID);
                                var formulaNovo = formulaTributoRepositorio.ObterPorId(regraTributacaoFormulaTributoNovo.FormulaTributoID);
                                if (formulaAnterior != null && formulaNovo != null && !formulaAnterior.Nome.Equals(formulaNovo.Nome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Fórmula do Tributo", formulaAnterior.Nome, formulaNovo.Nome));
                                    strItem.Append(",");
                                }
                            }
                        }

                        // NCM links use the same three-way positional diff. They are compared and
                        // logged by CodigoNome, so a link that points at a different NCM with an
                        // identical CodigoNome is not logged.
                        var countRegraTributacaoNCMAnterior = regraAnterior.RegraTributacaoNCM.Count();
                        var countRegraTributacaoNCMNovo = regra.RegraTributacaoNCM.Count();
                        if (countRegraTributacaoNCMAnterior < countRegraTributacaoNCMNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoNCMAnterior; i++)
                            {
                                var regraTributacaoNCMAnterior = regraAnterior.RegraTributacaoNCM.ElementAt(i);
                                var regraTributacaoNCMNovo = regra.RegraTributacaoNCM.ElementAt(i);

                                var ncmAnterior = ncmRepositorio.ObterPorId(regraTributacaoNCMAnterior.NCMID);
                                var ncmNovo = ncmRepositorio.ObterPorId(regraTributacaoNCMNovo.NCMID);
                                if (ncmAnterior != null && ncmNovo != null && !ncmAnterior.CodigoNome.Equals(ncmNovo.CodigoNome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NCM", ncmAnterior.CodigoNome, ncmNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }

                            for (int i = countRegraTributacaoNCMAnterior; i < countRegraTributacaoNCMNovo; i++)
                            {
                                var regraTributacaoNCMNovo = regra.RegraTributacaoNCM.ElementAt(i);
                                var ncmNovo = ncmRepositorio.ObterPorId(regraTributacaoNCMNovo.NCMID);
                                if (ncmNovo != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NCM (Adicionado)", "", ncmNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else if (countRegraTributacaoNCMAnterior > countRegraTributacaoNCMNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoNCMNovo; i++)
                            {
                                var regraTributacaoNCMAnterior = regraAnterior.RegraTributacaoNCM.ElementAt(i);
                                var regraTributacaoNCMNovo = regra.RegraTributacaoNCM.ElementAt(i);

                                var ncmAnterior = ncmRepositorio.ObterPorId(regraTributacaoNCMAnterior.NCMID);
                                var ncmNovo = ncmRepositorio.ObterPorId(regraTributacaoNCMNovo.NCMID);
                                if (ncmAnterior != null && ncmNovo != null && !ncmAnterior.CodigoNome.Equals(ncmNovo.CodigoNome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NCM", ncmAnterior.CodigoNome, ncmNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }

                            for (int i = countRegraTributacaoNCMNovo; i < countRegraTributacaoNCMAnterior; i++)
                            {
                                var regraTributacaoNCMAnterior = regraAnterior.RegraTributacaoNCM.ElementAt(i);
                                var ncmAnterior = ncmRepositorio.ObterPorId(regraTributacaoNCMAnterior.NCMID);
                                if (ncmAnterior != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NCM (Removido)", ncmAnterior.CodigoNome, ""));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < countRegraTributacaoNCMNovo; i++)
                            {
                                var regraTributacaoNCMAnterior = regraAnterior.RegraTributacaoNCM.ElementAt(i);
                                var regraTributacaoNCMNovo = regra.RegraTributacaoNCM.ElementAt(i);

                                var ncmAnterior = ncmRepositorio.ObterPorId(regraTributacaoNCMAnterior.NCMID);
                                var ncmNovo = ncmRepositorio.ObterPorId(regraTributacaoNCMNovo.NCMID);
                                if (ncmAnterior != null && ncmNovo != null && !ncmAnterior.CodigoNome.Equals(ncmNovo.CodigoNome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NCM", ncmAnterior.CodigoNome, ncmNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }
                        }

                        // NBS links follow the same positional diff and are compared by
                        // CodigoNome.
                        var countRegraTributacaoNBSAnterior = regraAnterior.RegraTributacaoNBS.Count();
                        var countRegraTributacaoNBSNovo = regra.RegraTributacaoNBS.Count();
                        if (countRegraTributacaoNBSAnterior < countRegraTributacaoNBSNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoNBSAnterior; i++)
                            {
                                var regraTributacaoNBSAnterior = regraAnterior.RegraTributacaoNBS.ElementAt(i);
                                var regraTributacaoNBSNovo = regra.RegraTributacaoNBS.ElementAt(i);

                                var nbsAnterior = nbsRepositorio.ObterPorId(regraTributacaoNBSAnterior.NBSID);
                                var nbsNovo = nbsRepositorio.ObterPorId(regraTributacaoNBSNovo.NBSID);
                                if (nbsAnterior != null && nbsNovo != null && !nbsAnterior.CodigoNome.Equals(nbsNovo.CodigoNome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NBS", nbsAnterior.CodigoNome, nbsNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }

                            for (int i = countRegraTributacaoNBSAnterior; i < countRegraTributacaoNBSNovo; i++)
                            {
                                var regraTributacaoNBSNovo = regra.RegraTributacaoNBS.ElementAt(i);
                                var nbsNovo = nbsRepositorio.ObterPorId(regraTributacaoNBSNovo.NBSID);
                                if (nbsNovo != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NBS (Adicionado)", "", nbsNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else if (countRegraTributacaoNBSAnterior > countRegraTributacaoNBSNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoNBSNovo; i++)
                            {
                                var regraTributacaoNBSAnterior = regraAnterior.RegraTributacaoNBS.ElementAt(i);
                                var regraTributacaoNBSNovo = regra.RegraTributacaoNBS.ElementAt(i);

                                var nbsAnterior = nbsRepositorio.ObterPorId(regraTributacaoNBSAnterior.NBSID);
                                var nbsNovo = nbsRepositorio.ObterPorId(regraTributacaoNBSNovo.NBSID);
                                if (nbsAnterior != null && nbsNovo != null && !nbsAnterior.CodigoNome.Equals(nbsNovo.CodigoNome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NBS", nbsAnterior.CodigoNome, nbsNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }

                            for (int i = countRegraTributacaoNBSNovo; i < countRegraTributacaoNBSAnterior; i++)
                            {
                                var regraTributacaoNBSAnterior = regraAnterior.RegraTributacaoNBS.ElementAt(i);
                                var nbsAnterior = nbsRepositorio.ObterPorId(regraTributacaoNBSAnterior.NBSID);
                                if (nbsAnterior != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NBS (Removido)", nbsAnterior.CodigoNome, ""));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < countRegraTributacaoNBSNovo; i++)
                            {
                                var regraTributacaoNBSAnterior = regraAnterior.RegraTributacaoNBS.ElementAt(i);
                                var regraTributacaoNBSNovo = regra.RegraTributacaoNBS.ElementAt(i);

                                var nbsAnterior = nbsRepositorio.ObterPorId(regraTributacaoNBSAnterior.NBSID);
                                var nbsNovo = nbsRepositorio.ObterPorId(regraTributacaoNBSNovo.NBSID);
                                if (nbsAnterior != null && nbsNovo != null && !nbsAnterior.CodigoNome.Equals(nbsNovo.CodigoNome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("NBS", nbsAnterior.CodigoNome, nbsNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }
                        }

                        // Product links follow the same positional diff and are compared by the
                        // product's CodigoNome.
                        var countRegraTributacaoItemAnterior = regraAnterior.RegraTributacaoItem.Count();
                        var countRegraTributacaoItemNovo = regra.RegraTributacaoItem.Count();
                        if (countRegraTributacaoItemAnterior < countRegraTributacaoItemNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoItemAnterior; i++)
                            {
                                var regraTributacaoItemAnterior = regraAnterior.RegraTributacaoItem.ElementAt(i);
                                var regraTributacaoItemNovo = regra.RegraTributacaoItem.ElementAt(i);

                                var itemAnterior = itemRepositorio.ObterPorId(regraTributacaoItemAnterior.ItemID);
                                var itemNovo = itemRepositorio.ObterPorId(regraTributacaoItemNovo.ItemID);
                                if (itemAnterior != null && itemNovo != null && !itemAnterior.CodigoNome.Equals(itemNovo.CodigoNome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Produto", itemAnterior.CodigoNome, itemNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }

                            for (int i = countRegraTributacaoItemAnterior; i < countRegraTributacaoItemNovo; i++)
                            {
                                var regraTributacaoItemNovo = regra.RegraTributacaoItem.ElementAt(i);
                                var itemNovo = itemRepositorio.ObterPorId(regraTributacaoItemNovo.ItemID);
                                if (itemNovo != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Produto (Adicionado)", "", itemNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else if (countRegraTributacaoItemAnterior > countRegraTributacaoItemNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoItemNovo; i++)
                            {
                                var regraTributacaoItemAnterior = regraAnterior.RegraTributacaoItem.ElementAt(i);
                                var regraTributacaoItemNovo = regra.RegraTributacaoItem.ElementAt(i);

                                var itemAnterior = itemRepositorio.ObterPorId(regraTributacaoItemAnterior.ItemID);
                                var itemNovo = itemRepositorio.ObterPorId(regraTributacaoItemNovo.ItemID);
                                if (itemAnterior != null && itemNovo != null && !itemAnterior.CodigoNome.Equals(itemNovo.CodigoNome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Produto", itemAnterior.CodigoNome, itemNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }

                            for (int i = countRegraTributacaoItemNovo; i < countRegraTributacaoItemAnterior; i++)
                            {
                                var regraTributacaoItemAnterior = regraAnterior.RegraTributacaoItem.ElementAt(i);
                                var itemAnterior = itemRepositorio.ObterPorId(regraTributacaoItemAnterior.ItemID);
                                if (itemAnterior != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Produto (Removido)", itemAnterior.CodigoNome, ""));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < countRegraTributacaoItemNovo; i++)
                            {
                                var regraTributacaoItemAnterior = regraAnterior.RegraTributacaoItem.ElementAt(i);
                                var regraTributacaoItemNovo = regra.RegraTributacaoItem.ElementAt(i);

                                var itemAnterior = itemRepositorio.ObterPorId(regraTributacaoItemAnterior.ItemID);
                                var itemNovo = itemRepositorio.ObterPorId(regraTributacaoItemNovo.ItemID);
                                if (itemAnterior != null && itemNovo != null && !itemAnterior.CodigoNome.Equals(itemNovo.CodigoNome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Produto", itemAnterior.CodigoNome, itemNovo.CodigoNome));
                                    strItem.Append(",");
                                }
                            }
                        }

                        // Establishment links follow the same positional diff but are compared and
                        // logged by Nome. Two distinct establishments with the same name count as
                        // unchanged.
                        var countRegraTributacaoEstabelecimentoAnterior = regraAnterior.RegraTributacaoEstabelecimento.Count();
                        var countRegraTributacaoEstabelecimentoNovo = regra.RegraTributacaoEstabelecimento.Count();
                        if (countRegraTributacaoEstabelecimentoAnterior < countRegraTributacaoEstabelecimentoNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoEstabelecimentoAnterior; i++)
                            {
                                var regraTributacaoEstabelecimentoAnterior = regraAnterior.RegraTributacaoEstabelecimento.ElementAt(i);
                                var regraTributacaoEstabelecimentoNovo = regra.RegraTributacaoEstabelecimento.ElementAt(i);

                                var estabelecimentoAnterior = estabelecimentoRepoitorio.ObterPorId(regraTributacaoEstabelecimentoAnterior.EstabelecimentoID);
                                var estabelecimentoNovo = estabelecimentoRepoitorio.ObterPorId(regraTributacaoEstabelecimentoNovo.EstabelecimentoID);
                                if (estabelecimentoAnterior != null && estabelecimentoNovo != null && !estabelecimentoAnterior.Nome.Equals(estabelecimentoNovo.Nome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Estabelecimento", estabelecimentoAnterior.Nome, estabelecimentoNovo.Nome));
                                    strItem.Append(",");
                                }
                            }

                            for (int i = countRegraTributacaoEstabelecimentoAnterior; i < countRegraTributacaoEstabelecimentoNovo; i++)
                            {
                                var regraTributacaoEstabelecimentoNovo = regra.RegraTributacaoEstabelecimento.ElementAt(i);
                                var estabelecimentoNovo = estabelecimentoRepoitorio.ObterPorId(regraTributacaoEstabelecimentoNovo.EstabelecimentoID);
                                if (estabelecimentoNovo != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Estabelecimento (Adicionado)", "", estabelecimentoNovo.Nome));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else if (countRegraTributacaoEstabelecimentoAnterior > countRegraTributacaoEstabelecimentoNovo)
                        {
                            for (ushort i = 0; i < countRegraTributacaoEstabelecimentoNovo; i++)
                            {
                                var regraTributacaoEstabelecimentoAnterior = regraAnterior.RegraTributacaoEstabelecimento.ElementAt(i);
                                var regraTributacaoEstabelecimentoNovo = regra.RegraTributacaoEstabelecimento.ElementAt(i);

                                var estabelecimentoAnterior = estabelecimentoRepoitorio.ObterPorId(regraTributacaoEstabelecimentoAnterior.EstabelecimentoID);
                                var estabelecimentoNovo = estabelecimentoRepoitorio.ObterPorId(regraTributacaoEstabelecimentoNovo.EstabelecimentoID);
                                if (estabelecimentoAnterior != null && estabelecimentoNovo != null && !estabelecimentoAnterior.Nome.Equals(estabelecimentoNovo.Nome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Estabelecimento", estabelecimentoAnterior.Nome, estabelecimentoNovo.Nome));
                                    strItem.Append(",");
                                }
                            }

                            for (int i = countRegraTributacaoEstabelecimentoNovo; i < countRegraTributacaoEstabelecimentoAnterior; i++)
                            {
                                var regraTributacaoEstabelecimentoAnterior = regraAnterior.RegraTributacaoEstabelecimento.ElementAt(i);
                                var estabelecimentoAnterior = estabelecimentoRepoitorio.ObterPorId(regraTributacaoEstabelecimentoAnterior.EstabelecimentoID);
                                if (estabelecimentoAnterior != null)
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Estabelecimento (Removido)", estabelecimentoAnterior.Nome, ""));
                                    strItem.Append(",");
                                }
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < countRegraTributacaoEstabelecimentoNovo; i++)
                            {
                                var regraTributacaoEstabelecimentoAnterior = regraAnterior.RegraTributacaoEstabelecimento.ElementAt(i);
                                var regraTributacaoEstabelecimentoNovo = regra.RegraTributacaoEstabelecimento.ElementAt(i);

                                var estabelecimentoAnterior = estabelecimentoRepoitorio.ObterPorId(regraTributacaoEstabelecimentoAnterior.EstabelecimentoID);
                                var estabelecimentoNovo = estabelecimentoRepoitorio.ObterPorId(regraTributacaoEstabelecimentoNovo.EstabelecimentoID);
                                if (estabelecimentoAnterior != null && estabelecimentoNovo != null && !estabelecimentoAnterior.Nome.Equals(estabelecimentoNovo.Nome))
                                {
                                    strItem.Append(auditoriaRepositorio.CriarCampoJson("Estabelecimento", estabelecimentoAnterior.Nome, estabelecimentoNovo.Nome));
                                    strItem.Append(",");
                                }
                            }
                        }

                        // The scalar property comparison must run before the assignments below.
                        // Once regraAnterior receives regra's values, the two would look identical
                        // and no change would be recorded.
                        strItem.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson(regraAnterior, regra, null));

                        // Changes are applied to the stored instance, not by attaching regra. Only
                        // the eight fields copied below can change; Status, EmpresaID and anything
                        // else keep their stored values whatever the caller sent.
                        var entity = regraAnterior;

                        entity.Nome = regra.Nome;
                        entity.GrupoTributacaoID = regra.GrupoTributacaoID;
                        entity.MunicipioID = regra.MunicipioID;
                        entity.OperacaoID = regra.OperacaoID;
                        entity.PaisID = regra.PaisID;
                        entity.Regime = regra.Regime;
                        entity.Tipo = regra.Tipo;
                        entity.UFID = regra.UFID;

                        // Stored formula links missing from the incoming list are removed, walking
                        // from last to first. If a removal also drops the row from entity's
                        // collection, counting down keeps the indices still to be visited valid.
                        var countFormula = entity.RegraTributacaoFormulaTributo.Count - 1;
                        for (int i = countFormula; i >= 0; i--)
                        {
                            // All() over an empty incoming list is true, so an empty list would
                            // remove every stored link. For formulas the check at the top of
                            // Salvar rules that out, but the NCM, NBS, establishment and product
                            // lists can be emptied this way. Example: stored IDs {10,11,12}
                            // against incoming {11,0} removes 10 and 12.
                            if (regra.RegraTributacaoFormulaTributo.All(x => x.ID != entity.RegraTributacaoFormulaTributo.ElementAt(i).ID))
                            {
                                context.RegraTributacaoFormulaTributo.Remove(entity.RegraTributacaoFormulaTributo.ElementAt(i));
                            }
                        }

                        foreach (var item in regra.RegraTributacaoFormulaTributo)
                        {
                            // Incoming rows with ID 0 become new links. Others are matched by ID
                            // to a stored link and have their target updated in place. An ID not
                            // present on the stored rule returns null here, the next line throws,
                            // and the catch rewraps the error before any commit.
                            var rft = item.ID == 0 ? new RegraTributacaoFormulaTributo() : entity.RegraTributacaoFormulaTributo.FirstOrDefault(x => x.ID == item.ID);
                            rft.FormulaTributoID = item.FormulaTributoID;
                            // The parent key is set explicitly on new and existing links alike, so
                            // new rows point at this rule even before any navigation fix-up.
                            rft.RegraTributacaoID = entity.ID;
                            if (item.ID == 0)
                            {
                                entity.RegraTributacaoFormulaTributo.Add(rft);
                            }
                        }

                        // NCM links are synchronised the same way: stored links missing from the
                        // incoming list are removed from the last index down.
                        var countNCM = entity.RegraTributacaoNCM.Count - 1;
                        for (int i = countNCM; i >= 0; i--)
                        {
                            if (regra.RegraTributacaoNCM.All(x => x.ID != entity.RegraTributacaoNCM.ElementAt(i).ID))
                            {
                                context.RegraTributacaoNCM.Remove(entity.RegraTributacaoNCM.ElementAt(i));
                            }
                        }

                        // Upserts the NCM links: ID 0 adds a new row, any other ID updates the
                        // matching stored row's NCMID.
                        foreach (var item in regra.RegraTributacaoNCM)
                        {
                            var rtn = item.ID == 0 ? new RegraTributacaoNCM() : entity.RegraTributacaoNCM.FirstOrDefault(x => x.ID == item.ID);
                            rtn.NCMID = item.NCMID;
                            rtn.RegraTributacaoID = entity.ID;
                            if (item.ID == 0)
                            {
                                entity.RegraTributacaoNCM.Add(rtn);
                            }
                        }

                        // NBS links use the same reverse-order removal of links missing from the
                        // incoming list.
                        var countNBS = entity.RegraTributacaoNBS.Count - 1;
                        for (int i = countNBS; i >= 0; i--)
                        {
                            if (regra.RegraTributacaoNBS.All(x => x.ID != entity.RegraTributacaoNBS.ElementAt(i).ID))
                            {
                                context.RegraTributacaoNBS.Remove(entity.RegraTributacaoNBS.ElementAt(i));
                            }
                        }

                        // Upserts NBS links by ID, with 0 meaning new, as for the other child
                        // lists.
                        foreach (var item in regra.RegraTributacaoNBS)
                        {
                            var rtn = item.ID == 0 ? new RegraTributacaoNBS() : entity.RegraTributacaoNBS.FirstOrDefault(x => x.ID == item.ID);
                            rtn.NBSID = item.NBSID;
                            rtn.RegraTributacaoID = entity.ID;
                            if (item.ID == 0)
                            {
                                entity.RegraTributacaoNBS.Add(rtn);
                            }
                        }

                        // Establishment links are removed when their ID is missing from the
                        // incoming list, iterating backwards.
                        var countEstabelecimento = entity.RegraTributacaoEstabelecimento.Count - 1;
                        for (int i = countEstabelecimento; i >= 0; i--)
                        {
                            if (regra.RegraTributacaoEstabelecimento.All(x => x.ID != entity.RegraTributacaoEstabelecimento.ElementAt(i).ID))
                            {
                                context.RegraTributacaoEstabelecimento.Remove(entity.RegraTributacaoEstabelecimento.ElementAt(i));
                            }
                        }

                        // Upserts establishment links. An empty incoming list leaves the rule with
                        // no establishments, and GetRegra then treats the rule as valid for any
                        // establishment.
                        foreach (var item in regra.RegraTributacaoEstabelecimento)
                        {
                            var rtn = item.ID == 0 ? new RegraTributacaoEstabelecimento() : entity.RegraTributacaoEstabelecimento.FirstOrDefault(x => x.ID == item.ID);
                            rtn.EstabelecimentoID = item.EstabelecimentoID;
                            rtn.RegraTributacaoID = entity.ID;
                            if (item.ID == 0)
                            {
                                entity.RegraTributacaoEstabelecimento.Add(rtn);
                            }
                        }


                        // Product links are synchronised last with the same removal pattern; the
                        // order among the child lists does not affect the outcome.
                        var countItem = entity.RegraTributacaoItem.Count - 1;
                        for (int i = countItem; i >= 0; i--)
                        {
                            if (regra.RegraTributacaoItem.All(x => x.ID != entity.RegraTributacaoItem.ElementAt(i).ID))
                            {
                                context.RegraTributacaoItem.Remove(entity.RegraTributacaoItem.ElementAt(i));
                            }
                        }

                        // Upserts product links by ID; new rows are attached through the parent's
                        // collection so they receive its key.
                        foreach (var item in regra.RegraTributacaoItem)
                        {
                            var rtn = item.ID == 0 ? new RegraTributacaoItem() : entity.RegraTributacaoItem.FirstOrDefault(x => x.ID == item.ID);
                            rtn.ItemID = item.ItemID;
                            rtn.RegraTributacaoID = entity.ID;
                            if (item.ID == 0)
                            {
                                entity.RegraTributacaoItem.Add(rtn);
                            }
                        }

                        // The edit is saved before the audit record is created, so a save failure
                        // writes no log. Both remain uncommitted until scope.Commit().
                        context.SaveChanges(usuario);

                        // Same array wrapping as on insert: with no collected differences, no edit
                        // audit row is written at all.
                        var strItemTratado = strItem.ToString();
                        if (strItemTratado != string.Empty)
                        {
                            strItemTratado = "[" + strItemTratado.Trim(new[] { ',' }) + "]";
                            var log = auditoriaRepositorio.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, "Regra de Tributação", controller, controller, regra.ID.ToString(), strItemTratado, usuario);
                            auditoriaRepositorio.Salvar(log, usuario);
                        }
                    }

                    // Commit is reached only when validation, the save and the audit have all
                    // succeeded. It makes the rule changes and the audit rows durable together.
                    scope.Commit();
                }
                catch (Exception ex)
                {
                    // The original exception is replaced by a plain Exception whose message is
                    // built by Infra.Resource.InnerException.Exception. Callers lose the original
                    // type, and with it the ability to tell validation failures from database
                    // errors except by message.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    // Disposing without a prior Commit rolls back the transaction; after a commit
                    // it only releases the transaction.
                    scope.Dispose();
                }
            }
        }

        /// <summary>
        /// Soft delete: the rule keeps its row and is only marked deleted, which hides it from
        /// ObterTodosAtivos and GetRegra. No transaction is opened here; the status change and the
        /// audit entry rely on the context saves alone.
        /// </summary>
        public override void Excluir(RegraTributacao regra, Usuario usuario)
        {
            try
            {
                // Sets the deleted status on the instance passed in. The change is only persisted
                // if that instance is tracked by this repository's context when the save below
                // runs.
                regra.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;

                string controller = "Fiscal/RegraTributacao";
                var auditoriaRepositorio = new AuditoriaRepository(context);
                // The audit payload is built by string concatenation and records the rule name as
                // the current value with an empty previous value, in the format of one field
                // entry.
                var log = auditoriaRepositorio.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Regra de Tributação", controller, controller, regra.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + regra.Nome + "'}]", usuario);
                auditoriaRepositorio.Salvar(log, usuario);

                // Saves the pending changes on the shared context, including the status change
                // made above.
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Projects rules into anonymous objects for serialization. Related entities are exposed by
        /// ID plus GUID; a missing group, operation, formula, establishment or product navigation
        /// becomes an empty GUID string instead of failing. NBS entries carry no GUID of the linked
        /// code, and NCM entries carry the NCM Codigo.
        /// </summary>
        public object GetJson(System.Collections.Generic.List<RegraTributacao> objetos)
        {
            // The Select is deferred. Navigation properties are read only when the result is
            // enumerated, usually during serialization, so the context that loaded the rules must
            // still be usable then.
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,

                i.InclusaoFormatado,
                i.EdicaoFormatado,

                i.EmpresaID,

                i.Nome,

                i.GrupoTributacaoID,
                GrupoTributacaoGUID = i.GrupoTributacao != null ? i.GrupoTributacao.GUID.ToString() : "",

                i.MunicipioID,

                i.OperacaoID,
                OperacaoGUID = i.Operacao != null ? i.Operacao.GUID.ToString() : "",

                i.PaisID,

                i.Regime,

                i.Tipo,

                i.UFID,

                RegraTributacaoFormulaTributo = i.RegraTributacaoFormulaTributo.Select(x => new
                {
                    x.ID,
                    x.GUID,
                    x.FormulaTributoID,
                    FormulaTributoGUID = x.FormulaTributo != null ? x.FormulaTributo.GUID.ToString() : ""
                }),

                RegraTributacaoEstabelecimento = i.RegraTributacaoEstabelecimento.Select(x => new
                {
                    x.ID,
                    x.GUID,
                    x.EstabelecimentoID,
                    EstabelecimentoGUID = x.Estabelecimento != null ? x.Estabelecimento.GUID.ToString() : ""
                }),

                RegraTributacaoItem = i.RegraTributacaoItem.Select(x => new
                {
                    x.ID,
                    x.GUID,
                    x.ItemID,
                    ItemGUID = x.Item != null ? x.Item.GUID.ToString() : ""
                }),

                RegraTributacaoNBS = i.RegraTributacaoNBS.Select(x => new
                {
                    x.ID,
                    x.GUID,
                    x.NBSID
                }),

                RegraTributacaoNCM = i.RegraTributacaoNCM.Select(x => new
                {
                    x.ID,
                    x.GUID,
                    x.NCM.Codigo,
                    x.NCMID
                })

            });
        }

        /// <summary>
        /// Chooses the rule to apply to one item. It first loads Normal-status rules of the company
        /// that match the regime, tax group and operation exactly and either have no establishments
        /// or include the given one. If none qualify, it falls back to every Normal rule of the
        /// company with that regime. The candidates are then tried against a fixed order of tests,
        /// from product down to operation only, and the first hit is returned. If nothing matches,
        /// it throws.
        /// </summary>
        public RegraTributacao GetRegra(ParametroFormulaViewModel parametro, Usuario usuario)
        {
            //Procurar pela correspondência QUASE exata
            var regras = this.context.RegraTributacao
                .AsNoTracking()
                .Include(i => i.RegraTributacaoItem)
                .Include(i => i.RegraTributacaoNCM)
                .Include(i => i.RegraTributacaoNBS)
                .Where(w => w.EmpresaID == parametro.EmpresaID && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal
                    && w.Regime == parametro.Regime
                    && w.GrupoTributacaoID == parametro.GrupoTributacaoID
                    && w.OperacaoID == parametro.OperacaoID
                    && (!w.RegraTributacaoEstabelecimento.Any() || w.RegraTributacaoEstabelecimento.Any(p => p.EstabelecimentoID == parametro.EstabelecimentoID))
                    ).ToList();

            //Caso não encontre, utiliza a regra Geral
            if (regras == null || regras.Count() == 0)
            {
                // General fallback: only company, status and regime constrain the list, so the
                // later tests that compare tax group or operation do the narrowing. Unlike the
                // first query, this one has no Include for the product, NCM and NBS lists.
                regras = this.context.RegraTributacao.AsNoTracking().Where(w => w.EmpresaID == parametro.EmpresaID && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal
                    && w.Regime == parametro.Regime).ToList();
            }

            RegraTributacao item = new RegraTributacao();
            item = regras.FirstOrDefault(x => x.Tipo == parametro.Tipo && x.RegraTributacaoItem.Any(p => p.ItemID == parametro.ItemID));
            if (item != null)
            {
                return item;
            }

            item = regras.FirstOrDefault(x => (x.Tipo == parametro.Tipo || x.Tipo == (int)Enumerador.Fiscal.OperacaoTipo.Todos)
                && x.RegraTributacaoNCM.Any(n => n.NCMID == parametro.NCMID));
            if (item != null)
            {
                return item;
            }

            item = regras.FirstOrDefault(x => (x.Tipo == parametro.Tipo || x.Tipo == (int)Enumerador.Fiscal.OperacaoTipo.Todos)
                && x.RegraTributacaoNBS.Any(n => n.NBSID == parametro.NBSID));
            if (item != null)
            {
                return item;
            }

            // Location matching only runs with a non-zero state and municipality. When the tax
            // group is also set, the rule must match type, group, operation, state and
            // municipality. When the group is 0, the next branch drops the group test.
            if (parametro.UFID != 0 && parametro.MunicipioID != 0 && parametro.GrupoTributacaoID != 0)
            {
                item = regras.FirstOrDefault(x => x.Tipo == parametro.Tipo
                    && x.GrupoTributacaoID == parametro.GrupoTributacaoID
                    && x.OperacaoID == parametro.OperacaoID
                    && x.UFID == parametro.UFID
                    && x.MunicipioID == parametro.MunicipioID
                    );
            }
            else if (parametro.UFID != 0 && parametro.MunicipioID != 0)
            {
                // Without a tax group, a municipality match needs type, state, municipality and
                // operation to agree.
                item = regras.FirstOrDefault(x => x.Tipo == parametro.Tipo
                    && x.UFID == parametro.UFID
                    && x.MunicipioID == parametro.MunicipioID
                    && x.OperacaoID == parametro.OperacaoID
                    );
            }
            // If neither location condition held, item is still null from the NBS step, and the
            // search continues at state level.
            if (item != null)
            {
                return item;
            }

            // State-level match: a non-zero state plus tax group requires type, group, operation
            // and state to agree. Example: UFID set and MunicipioID 0 skips the municipality step
            // and lands here.
            if (parametro.UFID != 0 && parametro.GrupoTributacaoID != 0)
            {
                item = regras.FirstOrDefault(x => x.Tipo == parametro.Tipo
                    && x.GrupoTributacaoID == parametro.GrupoTributacaoID
                    && x.OperacaoID == parametro.OperacaoID
                    && x.UFID == parametro.UFID);
            }
            else if (parametro.UFID != 0)
            {
                // A state with no tax group matches on type and state alone; the operation is not
                // compared at this step.
                item = regras.FirstOrDefault(x => x.Tipo == parametro.Tipo
                    && x.UFID == parametro.UFID);
            }
            if (item != null)
            {
                return item;
            }

            // Without location, a rule with the same type, tax group and operation is taken next.
            item = regras.FirstOrDefault(x => x.Tipo == parametro.Tipo
                && x.GrupoTributacaoID == parametro.GrupoTributacaoID
                && x.OperacaoID == parametro.OperacaoID);
            if (item != null)
            {
                return item;
            }

            // Then the operation is dropped, keeping only type and tax group.
            item = regras.FirstOrDefault(x => x.Tipo == parametro.Tipo
                && x.GrupoTributacaoID == parametro.GrupoTributacaoID);
            if (item != null)
            {
                return item;
            }

            item = regras.FirstOrDefault(x => x.Tipo == (int)Enumerador.Fiscal.OperacaoTipo.Todos
                && x.GrupoTributacaoID == parametro.GrupoTributacaoID);
            if (item != null && parametro.UFID != 0 && parametro.MunicipioID != 0)
            {
                return item;
            }

            item = regras.FirstOrDefault(x => (x.Tipo == parametro.Tipo || x.Tipo == (int)Enumerador.Fiscal.OperacaoTipo.Todos)
                && x.OperacaoID == parametro.OperacaoID);

            if (item == null)
            {
                throw new Exception("Não encontrado Regra Fiscal para o Item.");
            }

            return item;
        }

        /// <summary>
        /// Copies the values of an NFe ICMS group into IcmsViewModel. The branch is chosen by the
        /// exact runtime type, and each branch reads only the fields its class has. Nullable
        /// amounts become 0 when absent. A null input returns an empty view model.
        /// </summary>
        public static ViewModels.Movimentacao.IcmsViewModel GetICMS(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.ICMSBasico icmsBasico)
        {
            var l = new ViewModels.Movimentacao.IcmsViewModel();

            // A null group yields a fresh view model with defaults, not an exception, so callers
            // can pass an item's ICMS straight through.
            if (icmsBasico == null)
            {
                return l;
            }

            // GetType() equality matches the exact class only; a subclass of one of these types
            // falls through to the final else branch.
            if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS00))
            {
                // The origin enum is stored as its numeric value, and the CST enum is turned into
                // its text form by the library's Conversao helper.
                l.Origem = (byte)((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS00)icmsBasico).orig;
                l.CST = Conversao.CsticmsParaString(((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS00)icmsBasico).CST);
                l.BaseCalculo = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS00)icmsBasico).vBC;
                l.Valor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS00)icmsBasico).vICMS;
                l.Percentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS00)icmsBasico).pICMS;
                l.Percentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS00)icmsBasico).pICMS;
                l.FCPValor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS00)icmsBasico).vFCP.GetValueOrDefault();
                l.FCPPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS00)icmsBasico).pFCP.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10))
            {
                // This group carries both own ICMS and ST amounts, including MVA and FCP ST;
                // optional library values are read with GetValueOrDefault, so missing ones become
                // 0.
                l.Origem = (byte)((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).orig;
                l.CST = Conversao.CsticmsParaString(((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).CST);
                l.BaseCalculo = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).vBC;
                l.Valor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).vICMS;
                l.BaseCalculoST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).vBCST;
                l.ValorST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).vICMSST;
                l.Percentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).pICMS;
                l.PercentualST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).pICMSST;
                l.MvaSTPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).pMVAST.GetValueOrDefault();
                l.FCPValor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).vFCP.GetValueOrDefault();
                l.FCPPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).pFCP.GetValueOrDefault();
                l.FCPSTValor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).vFCPST.GetValueOrDefault();
                l.FCPSTPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS10)icmsBasico).pFCPST.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS20))
            {
                // This branch adds the relief amount from vICMSDeson to the usual base, value and
                // rate.
                l.Origem = (byte)((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS20)icmsBasico).orig;
                l.CST = Conversao.CsticmsParaString(((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS20)icmsBasico).CST);
                l.BaseCalculo = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS20)icmsBasico).vBC;
                l.Valor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS20)icmsBasico).vICMS;
                l.ValorDesoneracao = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS20)icmsBasico).vICMSDeson.GetValueOrDefault();
                l.Percentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS20)icmsBasico).pICMS;
                l.FCPValor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS20)icmsBasico).vFCP.GetValueOrDefault();
                l.FCPPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS20)icmsBasico).pFCP.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS30))
            {
                // Only ST fields are read here; own base and value stay at the view model
                // defaults.
                l.Origem = (byte)((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS30)icmsBasico).orig;
                l.CST = Conversao.CsticmsParaString(((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS30)icmsBasico).CST);
                l.BaseCalculoST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS30)icmsBasico).vBCST;
                l.ValorST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS30)icmsBasico).vICMSST;
                l.PercentualST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS30)icmsBasico).pICMSST;
                l.MvaSTPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS30)icmsBasico).pMVAST.GetValueOrDefault();
                l.FCPSTValor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS30)icmsBasico).vFCPST.GetValueOrDefault();
                l.FCPSTPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS30)icmsBasico).pFCPST.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS40))
            {
                // Only origin, CST and the relief amount are set; no base or rate fields are read.
                l.Origem = (byte)((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS40)icmsBasico).orig;
                l.CST = Conversao.CsticmsParaString(((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS40)icmsBasico).CST);
                l.ValorDesoneracao = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS40)icmsBasico).vICMSDeson.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51))
            {
                // Every amount in this class is nullable, so each one falls back to 0, including
                // the vICMSDif and vICMSOp values.
                l.Origem = (byte)((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51)icmsBasico).orig;
                l.CST = Conversao.CsticmsParaString(((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51)icmsBasico).CST);
                l.BaseCalculo = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51)icmsBasico).vBC.GetValueOrDefault();
                l.Valor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51)icmsBasico).vICMS.GetValueOrDefault();
                l.ValorDiferente = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51)icmsBasico).vICMSDif.GetValueOrDefault();
                l.ValorOperacao = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51)icmsBasico).vICMSOp.GetValueOrDefault();
                l.Percentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51)icmsBasico).pICMS.GetValueOrDefault();
                l.FCPValor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51)icmsBasico).vFCP.GetValueOrDefault();
                l.FCPPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS51)icmsBasico).pFCP.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS60))
            {
                // Only the retained ST base and value are copied, into their own STRetido fields,
                // separate from the regular ST fields.
                l.Origem = (byte)((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS60)icmsBasico).orig;
                l.CST = Conversao.CsticmsParaString(((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS60)icmsBasico).CST);
                l.BaseCalculoSTRetido = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS60)icmsBasico).vBCSTRet.GetValueOrDefault();
                l.ValorSTRetido = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS60)icmsBasico).vICMSSTRet.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70))
            {
                // Both own and ST amounts are copied, plus relief and both FCP pairs.
                l.Origem = (byte)((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).orig;
                l.CST = Conversao.CsticmsParaString(((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).CST);
                l.BaseCalculo = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).vBC;
                l.BaseCalculoST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).vBCST;
                l.Valor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).vICMS;
                l.ValorST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).vICMSST;
                l.ValorDesoneracao = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).vICMSDeson.GetValueOrDefault();
                l.Percentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).pICMS;
                l.PercentualST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).pICMSST;
                l.FCPValor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).vFCP.GetValueOrDefault();
                l.FCPPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).pFCP.GetValueOrDefault();
                l.FCPSTValor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).vFCPST.GetValueOrDefault();
                l.FCPSTPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS70)icmsBasico).pFCPST.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90))
            {
                // All amounts are optional here, and the base-reduction percentages for both own
                // and ST calculations are copied in addition.
                l.Origem = (byte)((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).orig;
                l.CST = Conversao.CsticmsParaString(((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).CST);
                l.BaseCalculo = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).vBC.GetValueOrDefault();
                l.BaseCalculoST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).vBCST.GetValueOrDefault();
                l.Valor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).vICMS.GetValueOrDefault();
                l.ValorST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).vICMSST.GetValueOrDefault();
                l.ValorDesoneracao = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).vICMSDeson.GetValueOrDefault();
                l.MvaSTPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).pMVAST.GetValueOrDefault();
                l.Percentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).pICMS.GetValueOrDefault();
                l.PercentualST = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).pICMSST.GetValueOrDefault();
                l.ReducaoBaseCalculoPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).pRedBC.GetValueOrDefault();
                l.ReducaoBaseCalculoSTPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).pRedBCST.GetValueOrDefault();
                l.FCPValor = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).vFCP.GetValueOrDefault();
                l.FCPPercentual = ((NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS90)icmsBasico).pFCP.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMSSN202))
            {
                // For this Simples Nacional group only origin and ST fields are set; CST is not
                // assigned and keeps the view model default.
                var _icmsComST = (NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMSSN202)icmsBasico;

                l.Origem = (byte)_icmsComST.orig;

                l.BaseCalculoST = _icmsComST.vBCST;
                l.ValorST = _icmsComST.vICMSST;
                l.MvaSTPercentual = _icmsComST.pMVAST.GetValueOrDefault();
                l.PercentualST = _icmsComST.pICMSST;
                l.ReducaoBaseCalculoSTPercentual = _icmsComST.pRedBCST.GetValueOrDefault();
                l.MvaSTPercentual = _icmsComST.pMVAST.GetValueOrDefault();
                l.FCPSTPercentual = _icmsComST.pFCPST.GetValueOrDefault();
                l.FCPSTValor = _icmsComST.vFCPST.GetValueOrDefault();
            }
            else if (icmsBasico.GetType() == typeof(NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMSSN900))
            {
                // Same mapping as the previous group, but every ST value is nullable and defaults
                // to 0; CST is likewise left unset.
                var _icmsComST = (NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMSSN900)icmsBasico;

                l.Origem = (byte)_icmsComST.orig;

                l.BaseCalculoST = _icmsComST.vBCST.GetValueOrDefault();
                l.ValorST = _icmsComST.vICMSST.GetValueOrDefault();
                l.MvaSTPercentual = _icmsComST.pMVAST.GetValueOrDefault();
                l.PercentualST = _icmsComST.pICMSST.GetValueOrDefault();
                l.ReducaoBaseCalculoSTPercentual = _icmsComST.pRedBCST.GetValueOrDefault();
                l.MvaSTPercentual = _icmsComST.pMVAST.GetValueOrDefault();
                l.FCPSTPercentual = _icmsComST.pFCPST.GetValueOrDefault();
                l.FCPSTValor = _icmsComST.vFCPST.GetValueOrDefault();

            }
            else
            {
                // Any other ICMS class returns only origin 0 and the CST text "000", with every
                // amount at its default.
                l.Origem = 0;
                l.CST = "000";
            }

            return l;
        }
    }
}
