/*
 * Maintains tax formulas per company and applies them to document and movement items. Saving runs
 * inside one database transaction: it validates the formula, sets the company and establishment
 * from the user, then either inserts through Novo or copies the posted fields onto the stored
 * entity and reconciles its CFOP rows according to the tax type. Each insert, edit and soft delete
 * writes an audit record built from JSON fragments. To calculate taxes, call GetFormulaViewModel
 * first to build the lookup parameter from the item, the person's address and the user's
 * establishment. Then pass that parameter to an AplicarRegra overload, which fetches the matching
 * RegraTributacao and fills in base, rate and value for each tax.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using ViewModels.Fiscal;
using Repository.dbo;
using Repository.Seguranca;
using Repository.Sped;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Transactions;
using Models.dbo;
using System.Data.Entity.Infrastructure;
using Models.Sped;
using Enumerador.Fiscal;

namespace Repository.Fiscal
{
    public class FormulaTributoRepository : GenericRepository<FormulaTributo>
    {
        /// <summary>
        /// The context passed in is also given to every repository this class creates inside its
        /// methods, so their reads and writes use the same context and, in Salvar, the same
        /// transaction.
        /// </summary>
        public FormulaTributoRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Status 0 counts as active, and Excluir sets Status to 1. The result stays an IQueryable,
        /// so callers can add filters before the query runs.
        /// </summary>
        public IQueryable<FormulaTributo> ObterTodosAtivos(int empresaId)
        {
            return context.FormulaTributo.Where(w => w.EmpresaID == empresaId && w.Status == 0);
        }

        /// <summary>
        /// An ICMS formula is returned only when its Regime equals the given regime. Formulas for
        /// other taxes are returned whatever their Regime. For example, with regime 1, an ICMS
        /// formula with Regime 1 and a PIS formula with any Regime are included, but an ICMS
        /// formula with Regime 2 is not.
        /// </summary>
        public List<FormulaTributo> ObterTodosPorRegime(int empresaId, byte regime)
        {
            return context.FormulaTributo.Where(x => (x.Tributo.Tipo == (byte)TributoTipo.ICMS && (byte?)x.Regime == regime || x.Tributo.Tipo != (byte)TributoTipo.ICMS) && x.EmpresaID == empresaId && x.Status == 0).ToList();
        }

        /// <summary>
        /// A formula with ID 0 is inserted and any other ID is updated. The data changes and the
        /// audit record are committed together at the end. Any exception, including the validation
        /// messages below, prevents the commit and is rethrown as a new Exception.
        /// </summary>
        public void Salvar(FormulaTributo formulaTributo, Usuario usuario)
        {
            using (var dbContext = context.Database.BeginTransaction())
            {
                try
                {
                    // ISS, IR, INSS and CSLL formulas get the first SituacaoTributaria row, so the
                    // required-field check below passes for them without user input.
                    if (formulaTributo.TipoTributo == (byte)TributoTipo.ISS || formulaTributo.TipoTributo == (byte)TributoTipo.IR || formulaTributo.TipoTributo == (byte)TributoTipo.INSS || formulaTributo.TipoTributo == (byte)TributoTipo.CSLL)
                    {
                        formulaTributo.SituacaoTributariaID = context.SituacaoTributaria.FirstOrDefault().ID;
                    }
                    // This check runs after the automatic fill above, so in practice it only
                    // rejects the other tax types when their situation was left at 0.
                    if (formulaTributo.SituacaoTributariaID == 0)
                        throw new Exception("Campo Substituição Tributária Obrigatório");
                    if (formulaTributo.TributoID == 0)
                        throw new Exception("Campo Tributo Obrigatório");

                    // Ownership always comes from the logged-in user and overwrites whatever
                    // values were posted.
                    formulaTributo.EstabelecimentoID = usuario.EstabelecimentoID;
                    formulaTributo.EmpresaID = usuario.EmpresaID;

                    // An ICMS formula keeps a posted Regime and otherwise takes the
                    // establishment's regime. Every other tax type has Regime and Origem cleared.
                    if (formulaTributo.TipoTributo == (byte)TributoTipo.ICMS)
                    {
                        if (!formulaTributo.Regime.HasValue)
                        {
                            formulaTributo.Regime = usuario.Estabelecimento.Regime;
                        }                      
                    }
                    else
                    {
                        formulaTributo.Regime = null;
                        formulaTributo.Origem = null;
                    }

                    var autorizacao = new AutorizacaoRepository(context);
                    var auditoriaRepository = new AuditoriaRepository(context);
                    var tributoRepository = new TributoRepository(context);
                    var situcaoTributariaRepository = new SituacaoTributariaRepository(context);
                    // Collects the comma-separated JSON fragments returned by the audit helpers.
                    // They are wrapped in brackets before the audit record is created.
                    var objetoJson = new StringBuilder();
                    var path = "Fiscal/FormulaTributo";
                    if (formulaTributo.ID == 0)
                    {                       
                        // The permission path starts with a slash, while the audit path stored
                        // below does not.
                        if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/FormulaTributo/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The audit entry below uses formulaTributo.ID as its key, so it records
                        // whatever ID the object holds once Novo returns.
                        Novo(formulaTributo, usuario);

                        // The tax name and the situation's CodigoNome are set on the object before
                        // it is handed to the audit JSON builder, so those values are present on
                        // it.
                        var tribtoForInsert = tributoRepository.ObterPorId(formulaTributo.TributoID);
                        if (tribtoForInsert != null)
                            formulaTributo.TributoNome = tribtoForInsert.Nome;

                        var situacaoTributariaForInsert = situcaoTributariaRepository.ObterPorId(formulaTributo.SituacaoTributariaID);
                        if (situacaoTributariaForInsert != null)
                            formulaTributo.SituacaoTributariaNome = situacaoTributariaForInsert.CodigoNome;

                        objetoJson.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(formulaTributo));
                        var objetoNovo = objetoJson.ToString();
                        // An empty fragment list means no audit row is written. Trim removes only
                        // the leading and trailing commas, so "a,b," becomes "[a,b]".
                        if (objetoNovo != String.Empty)
                        {
                            objetoNovo = "[" + objetoNovo.Trim(new char[] { ',' }) + "]";
                            var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Inclusao, "Fórmula de Tributo", path, path, formulaTributo.ID.ToString(), objetoNovo, usuario);
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }
                    else 
                    {
                        if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/FormulaTributo/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // A formula that belongs to another company is reported the same way as
                        // one that does not exist.
                        var entity = ObterPorId(formulaTributo.ID);
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Fórmula de Tributo não encontrada");

                        // The names for the stored tax and situation are read from the entity's
                        // current IDs, before its fields are overwritten further down, so the
                        // comparison sees the old names next to the new ones.
                        var tribto = tributoRepository.ObterPorId(entity.TributoID);
                        if (tribto != null)
                            entity.TributoNome = tribto.Nome;

                        var situacaoTributaria = situcaoTributariaRepository.ObterPorId(entity.SituacaoTributariaID);
                        if (situacaoTributaria != null)
                            entity.SituacaoTributariaNome = situacaoTributaria.CodigoNome;

                        // The posted object gets the names for its own IDs, so both sides passed
                        // to the comparison carry names.
                        tribto = tributoRepository.ObterPorId(formulaTributo.TributoID);
                        if (tribto != null)
                            formulaTributo.TributoNome = tribto.Nome;

                        situacaoTributaria = situcaoTributariaRepository.ObterPorId(formulaTributo.SituacaoTributariaID);
                        if (situacaoTributaria != null)
                            formulaTributo.SituacaoTributariaNome = situacaoTributaria.CodigoNome;

                        // The comparison has to run before the posted values are copied onto the
                        // entity. After that copy, both objects would hold the same values.
                        objetoJson.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entity, formulaTributo));

                        // The tax is looked up from the posted TributoID within the user's
                        // company. Its Tipo, not formulaTributo.TipoTributo, decides which CFOP
                        // handling below applies.
                        var tributoEGF = context.Tributo.FirstOrDefault(x => x.ID == formulaTributo.TributoID && x.EmpresaID == usuario.EmpresaID) ?? throw new Exception("Tributo não encontrado");

                        // Only these fields are copied. ID, EmpresaID, EstabelecimentoID and
                        // Status stay as they are stored.
                        entity.Nome = formulaTributo.Nome;
                        entity.TributoID = formulaTributo.TributoID;
                        entity.Regime = formulaTributo.Regime;
                        entity.SituacaoTributariaID = formulaTributo.SituacaoTributariaID;
                        entity.Aliquota = formulaTributo.Aliquota;
                        entity.Tipo = formulaTributo.Tipo;
                        entity.ReducaoBase = formulaTributo.ReducaoBase;
                        entity.STAliquota = formulaTributo.STAliquota;
                        entity.STMVA = formulaTributo.STMVA;
                        entity.STModalidade = formulaTributo.STModalidade;
                        entity.STReducaoBase = formulaTributo.STReducaoBase;
                        entity.Regime = formulaTributo.Regime;
                        if (tributoEGF.Tipo == (byte)TributoTipo.ICMS)
                        {
                            entity.Origem = formulaTributo.Origem ?? null;
                            entity.Modalidade = formulaTributo.Modalidade;
                            entity.STSomarIPIBase = formulaTributo.STSomarIPIBase;
                            entity.MotivoDesoneracaoICMS = formulaTributo.MotivoDesoneracaoICMS;

                            // The loop walks backwards so that removing a row does not shift the
                            // positions still to be visited. Stored CFOP rows whose ID is missing
                            // from the posted list are removed. For example, with stored IDs {5,
                            // 7} and posted IDs {7, 0}, row 5 is removed, row 7 is updated and a
                            // new row is added.
                            for (int i = entity.FormulaTributoCFOP.Count - 1; i >= 0; --i)
                            {
                                if (formulaTributo.FormulaTributoCFOP.All(x => x.ID != entity.FormulaTributoCFOP.ElementAt(i).ID))
                                    context.FormulaTributoCFOP.Remove(entity.FormulaTributoCFOP.ElementAt(i));
                            }

                            foreach (var subItem in formulaTributo.FormulaTributoCFOP)
                            {
                                // A posted ID of 0 creates a new row. A nonzero ID that is not
                                // found among the entity's rows gives null and is skipped.
                                var tributoCFOP = subItem.ID == 0 ? new FormulaTributoCFOP() : entity.FormulaTributoCFOP.FirstOrDefault(x => x.ID == subItem.ID);
                                if (tributoCFOP != null)
                                {
                                    tributoCFOP.FormulaTributoID = entity.ID;
                                    tributoCFOP.CFOPID = subItem.CFOPID;
                                    tributoCFOP.Principal = subItem.Principal;
                                    // Only new rows are added to the collection. Existing rows are
                                    // changed in place.
                                    if (subItem.ID == 0)
                                        entity.FormulaTributoCFOP.Add(tributoCFOP);
                                }
                            }
                        }
                        else if (tributoEGF.Tipo == (byte)TributoTipo.PISSaida || tributoEGF.Tipo == (byte)TributoTipo.COFINSSaida)
                        {
                            // A null exclusion flag is stored as false. PIS and COFINS formulas
                            // keep no CFOP rows, so every one is removed.
                            entity.ExcluirICMSPisCofins = formulaTributo.ExcluirICMSPisCofins ?? false;
                            entity.Origem = null;
                            for (int i = entity.FormulaTributoCFOP.Count - 1; i >= 0; --i)
                            {
                                context.FormulaTributoCFOP.Remove(entity.FormulaTributoCFOP.ElementAt(i));
                            }
                        }
                        else //Remove tudo...
                        {
                            // Every other tax type loses Origem and all of its CFOP rows.
                            entity.Origem = null;
                            for (int i = entity.FormulaTributoCFOP.Count - 1; i >= 0; --i)
                            {
                                context.FormulaTributoCFOP.Remove(entity.FormulaTributoCFOP.ElementAt(i));
                            }
                        }

                        // The entity changes are saved before the audit record. Both become
                        // permanent only when the transaction commits.
                        context.SaveChanges(usuario);

                        var objetoEditar = objetoJson.ToString();
                        if (objetoEditar != String.Empty)
                        {
                            objetoEditar = "[" + objetoEditar.Trim(new char[] { ',' }) + "]";
                            var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, "Fórmula de Tributo", path, path, formulaTributo.ID.ToString(), objetoEditar, usuario);
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }

                    // The commit is reached only when no exception was thrown. Otherwise the
                    // transaction is disposed without committing.
                    dbContext.Commit();
                }
                catch (Exception ex)
                {
                    // The message comes from InnerException.Exception, so callers receive a plain
                    // Exception whatever the original type was.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    dbContext.Dispose();
                }
            }
        }

        /// <summary>
        /// Soft delete: Status 1 hides the formula from ObterTodosAtivos. The audit JSON records
        /// the name as the current value with an empty previous value. SaveChangesBasic is then
        /// called on the shared context, with no explicit transaction.
        /// </summary>
        public override void Excluir(FormulaTributo formulaTributo, Usuario usuario)
        {
            try
            {
                formulaTributo.Status = 1;
                var path = "Fiscal/FormulaTributo";
                var repositoryAuditoria = new AuditoriaRepository(context);
                var auditoria = repositoryAuditoria.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Fórmula de Tributo", path, path, formulaTributo.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + formulaTributo.Nome + "'}]", usuario);
                repositoryAuditoria.Salvar(auditoria, usuario);
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// The Select is deferred, so the projection, including the navigation reads for
        /// Estabelecimento, Tributo and FormulaTributoCFOP, runs when the result is enumerated, for
        /// example during serialization. A missing Estabelecimento or Tributo produces an empty
        /// GUID string instead of an exception.
        /// </summary>
        public object GetJson(List<FormulaTributo> objetos)
        {
            var registros = objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.Nome,
                i.EmpresaID,
                i.EstabelecimentoID,
                EstabelecimentoGUID = i.Estabelecimento != null ? i.Estabelecimento.GUID.ToString() : "",
                TributoID = i.TributoID,
                TributoGUID = i.Tributo != null ? i.Tributo.GUID.ToString() : "",
                i.Regime,
                i.SituacaoTributariaID,
                i.Aliquota,
                i.Tipo,
                i.ReducaoBase,
                i.STTipo,
                i.STAliquota,
                i.STMVA,
                i.STModalidade,
                i.STReducaoBase,
                i.Origem,
                i.Modalidade,
                i.STSomarIPIBase,
                i.MotivoDesoneracaoICMS,
                FormulaTributoCFOP = i.FormulaTributoCFOP.Select(x => new
                {
                    x.GUID,
                    x.FormulaTributoID,
                    x.CFOPID,
                    x.Principal
                })
            });
            return registros;
        }

        /// <summary>
        /// Builds the lookup key that RegraTributacaoRepository.GetRegra uses to choose a taxation
        /// rule for an item sold to or bought from a person under an operation.
        /// </summary>
        public ParametroFormulaViewModel GetFormulaViewModel(Item item, Pessoa pessoa, Operacao operacao, Usuario usuario)
        {
            PessoaRepository pessoaRepository = new PessoaRepository(context);

            var pessoaEnderecoPrincipal = pessoaRepository.ObterEnderecoPrincipalOuOutro(pessoa);

            // When ObterEnderecoPrincipalOuOutro returns null, the person's first address is used
            // if there is one.
            if (pessoaEnderecoPrincipal == null && pessoa.PessoaEndereco.FirstOrDefault() != null)
            {
                pessoaEnderecoPrincipal = pessoa.PessoaEndereco.FirstOrDefault();
            }

            // Missing item IDs (group, NBS, NCM) become 0, and MunicipioID is 0 when the person
            // has no address.
            var parametro = new ParametroFormulaViewModel
            {
                Regime = usuario.Estabelecimento.Regime,
                GrupoTributacaoID = item.GrupoTributacaoID ?? 0,
                ItemID = item.ID,
                MunicipioID = pessoaEnderecoPrincipal != null ? pessoaEnderecoPrincipal.MunicipioID : 0,
                NBSID = item.NBSID ?? 0,
                NCMID = item.NCMID ?? 0,
                OperacaoID = operacao.ID,
                PaisID = 1058,
                Tipo = operacao.Tipo,
            };

            // UFID is set only when an address was found. It is read from the loaded Municipio, or
            // from a Municipio queried without change tracking when that navigation is not loaded.
            if (pessoaEnderecoPrincipal != null)
            {
                if (pessoaEnderecoPrincipal.Municipio != null)
                    parametro.UFID = pessoaEnderecoPrincipal.Municipio.UFID;
                else
                {
                    var municipio = context.Municipio.AsNoTracking().FirstOrDefault(p => p.ID == pessoaEnderecoPrincipal.MunicipioID);
                    parametro.UFID = municipio.UFID;
                }
            }

            parametro.EmpresaID = usuario.EmpresaID;
            parametro.EstabelecimentoID = usuario.EstabelecimentoID;

            // The establishment's UF follows the same pattern as the person's. A municipality that
            // cannot be found raises an error naming the establishment.
            if (usuario.Estabelecimento != null)
            {
                if (usuario.Estabelecimento.Municipio != null)
                    parametro.EstabelecimentoUFID = usuario.Estabelecimento.Municipio.UFID;
                else
                {
                    var municipio = context.Municipio.AsNoTracking().FirstOrDefault(p => p.ID == usuario.Estabelecimento.MunicipioID);
                    if (municipio == null)
                        throw new Exception("Município do estabelecimento " + usuario.Estabelecimento.Nome + " não informado.");

                    parametro.EstabelecimentoUFID = municipio.UFID;
                }
            }

            return parametro;
        }

        /// <summary>
        /// The item is passed by ref and changed in place. Its tax rows are created from the rule's
        /// formulas if it has none, and each row is then recalculated from the first formula whose
        /// tax type matches.
        /// </summary>
        public void AplicarRegra(ParametroFormulaViewModel parametro, Usuario usuario, ref DocumentoItem item)
        {
            //Apenas para melhoria de performance
            const Decimal cemPorCento = 100;
            const Decimal um = 1;

            // GetRegra chooses the taxation rule for the parameter, and every calculation below
            // depends on its formula links.
            var regraTributacao = new RegraTributacaoRepository(context).GetRegra(parametro, usuario);

            // When the rule arrives without formula links, they are loaded without change
            // tracking.
            if (!regraTributacao.RegraTributacaoFormulaTributo.Any())
            {
                regraTributacao.RegraTributacaoFormulaTributo = context.RegraTributacaoFormulaTributo.AsNoTracking().Where(f => f.RegraTributacaoID == regraTributacao.ID).ToList();
            }

            item.RegraTributacaoID = regraTributacao.ID;
            item.RegraTributacao = regraTributacao;

            // Tax rows are created only when the item has none. An item that already has rows
            // keeps the same set and only has their values recalculated.
            if (item.DocumentoItemTributo.Count == 0)
            {
                foreach (var formulaTributo in regraTributacao.RegraTributacaoFormulaTributo)
                {
                    // Missing formula and tax navigations are loaded here, because the tax type
                    // comes from them.
                    if (formulaTributo.FormulaTributo == null)
                    {
                        formulaTributo.FormulaTributo = context.FormulaTributo.AsNoTracking().FirstOrDefault(f => f.ID == formulaTributo.FormulaTributoID);
                    }

                    if (formulaTributo.FormulaTributo.Tributo == null)
                    {
                        formulaTributo.FormulaTributo.Tributo = context.Tributo.AsNoTracking().FirstOrDefault(f => f.ID == formulaTributo.FormulaTributo.TributoID);
                    }


                    var itemTributo = new DocumentoItemTributo
                    {
                        TributoID = formulaTributo.FormulaTributo.TributoID,
                        TributoTipo = formulaTributo.FormulaTributo.Tributo.Tipo,
                        ExcluirICMSPisCofins = formulaTributo.FormulaTributo.ExcluirICMSPisCofins ?? false
                    };

                    item.DocumentoItemTributo.Add(itemTributo);
                }
            }

            // Holds the ICMS value calculated in the ICMS case so that later PIS and COFINS rows
            // in this same loop can subtract it. It stays 0 if the ICMS row comes after them or
            // has no rate.
            var valorIPIdeEntrada = 0m;
            foreach (var itemTributo in item.DocumentoItemTributo)
            {
                // Formulas are matched by tax type, and the first match wins. A row with no
                // matching formula is left unchanged.
                var formulaTributo = regraTributacao.RegraTributacaoFormulaTributo.FirstOrDefault(x => x.FormulaTributo.Tributo.Tipo == itemTributo.TributoTipo);
                if (formulaTributo != null)
                {
                    // The situation is loaded when missing, because the ICMS, IPI, PIS and COFINS
                    // cases read its Codigo.
                    if (formulaTributo.FormulaTributo.SituacaoTributaria == null)
                    {
                        formulaTributo.FormulaTributo.SituacaoTributaria = context.SituacaoTributaria.AsNoTracking().FirstOrDefault(f => f.ID == formulaTributo.FormulaTributo.SituacaoTributariaID);
                    }
                    switch ((TributoTipo)itemTributo.TributoTipo)
                    {
                        case TributoTipo.ICMS:
                            itemTributo.CST = formulaTributo.FormulaTributo.SituacaoTributaria.Codigo;
                            itemTributo.Origem = formulaTributo.FormulaTributo.Origem;
                            itemTributo.Modalidade = formulaTributo.FormulaTributo.Modalidade;
                            itemTributo.Aliquota = formulaTributo.FormulaTributo.Aliquota;
                            itemTributo.FormulaTributoID = formulaTributo.FormulaTributo.ID;

                            // Example: PrecoTotal 1000, ReducaoBase 20 and Aliquota 18 give a
                            // reduction of 200.00, a base of 800.00 and a value of 144.00.
                            if (itemTributo.Aliquota > 0)
                            {
                                itemTributo.BaseCalculo = item.PrecoTotal;

                                itemTributo.ReducaoBase = formulaTributo.FormulaTributo.ReducaoBase;
                                if (itemTributo.ReducaoBase > 0)
                                {
                                    var totalReducao = Math.Round(itemTributo.BaseCalculo * (formulaTributo.FormulaTributo.ReducaoBase / 100), 2);
                                    itemTributo.BaseCalculo = Math.Round(itemTributo.BaseCalculo - totalReducao, 2);
                                }

                                valorIPIdeEntrada = Math.Round((itemTributo.BaseCalculo * itemTributo.Aliquota / cemPorCento).Value, 2);
                                itemTributo.Valor = valorIPIdeEntrada;
                            }
                            else
                            {
                                itemTributo.BaseCalculo = 0;
                                itemTributo.Valor = 0;
                            }

                            // This runs only when the formula has an ST rate. Otherwise the ST
                            // base and value are cleared below.
                            if (formulaTributo.FormulaTributo.STAliquota > 0)
                            {
                                itemTributo.STModalidade = formulaTributo.FormulaTributo.STModalidade;
                                itemTributo.STAliquota = formulaTributo.FormulaTributo.STAliquota;
                                itemTributo.STMVA = formulaTributo.FormulaTributo.STMVA;
                                itemTributo.STReducaoBase = formulaTributo.FormulaTributo.STReducaoBase;
                                // The ST base is the total price raised by the MVA percentage and
                                // is not rounded. For example, 1000 with STMVA 40 gives 1400.
                                itemTributo.STBaseCalculo = item.PrecoTotal * (um + (itemTributo.STMVA / cemPorCento));

                                // When ValorPautaFiscal × Quantidade, rounded to 2 places, is
                                // larger than the MVA base, it replaces that base.
                                if (item.ValorPautaFiscal > 0) //Se houver pauta fiscal, usará o maior valor..
                                {
                                    if (itemTributo.STBaseCalculo < Math.Round(item.ValorPautaFiscal * item.Quantidade, 2))
                                        itemTributo.STBaseCalculo = Math.Round(item.ValorPautaFiscal * item.Quantidade, 2);
                                }

                                // ST is the ST rate applied to the ST base minus the ICMS value
                                // already calculated. For example, 1400 × 18% = 252, and 252 − 144
                                // = 108.00.
                                itemTributo.ValorST = Math.Round(((itemTributo.STBaseCalculo * itemTributo.STAliquota) / cemPorCento).Value - itemTributo.Valor, 2);
                            }
                            else
                            {
                                itemTributo.STBaseCalculo = 0;
                                itemTributo.ValorST = 0;
                            }

                            //Pega o 1º CFOP Principal de tributos resultantes da tributação...
                            if (formulaTributo.FormulaTributo.FormulaTributoCFOP.Count == 0)
                            {
                                formulaTributo.FormulaTributo.FormulaTributoCFOP = context.FormulaTributoCFOP.Where(w => w.FormulaTributoID == formulaTributo.FormulaTributo.ID).ToList();
                            }

                            // The desoneration reason is copied only when it is greater than 0. A
                            // value of null or 0 leaves the row's reason as it was.
                            if (formulaTributo.FormulaTributo.MotivoDesoneracaoICMS.HasValue)
                            {
                                var motivoDesoneracaoICMS = formulaTributo.FormulaTributo.MotivoDesoneracaoICMS ?? 0;
                                if (motivoDesoneracaoICMS > 0)
                                {
                                    itemTributo.MotivoDesoneracaoICMS = formulaTributo.FormulaTributo.MotivoDesoneracaoICMS;
                                }
                            }

                            // The first CFOP marked Principal becomes the item's CFOP. Without
                            // one, the item keeps its current CFOP.
                            var cfopPrincipal = formulaTributo.FormulaTributo.FormulaTributoCFOP.FirstOrDefault(x => x.Principal);
                            if (cfopPrincipal != null)
                            {
                                item.CFOPID = cfopPrincipal.CFOPID;
                            }
                            break;

                        // Unlike the ICMS case, a zero rate here leaves BaseCalculo and Valor as
                        // they were.
                        case TributoTipo.IPISaida:
                            itemTributo.CST = formulaTributo.FormulaTributo.SituacaoTributaria.Codigo;
                            itemTributo.Tipo = formulaTributo.FormulaTributo.Tipo;
                            itemTributo.Aliquota = formulaTributo.FormulaTributo.Aliquota;
                            if (itemTributo.Aliquota > 0)
                            {
                                itemTributo.BaseCalculo = item.PrecoTotal;
                                itemTributo.Valor = Math.Round((itemTributo.BaseCalculo * itemTributo.Aliquota / cemPorCento).Value, 2);
                            }
                            break;

                        case TributoTipo.PISSaida:
                            itemTributo.CST = formulaTributo.FormulaTributo.SituacaoTributaria.Codigo;
                            itemTributo.Tipo = formulaTributo.FormulaTributo.Tipo;
                            itemTributo.Aliquota = formulaTributo.FormulaTributo.Aliquota;
                            if (itemTributo.Aliquota > 0)
                            {
                                // With the exclusion flag set, the ICMS value from earlier in the
                                // loop is subtracted from the base. For example, 1000 − 144 = 856,
                                // and at 1.65% the value is 14.124, rounded to 14.12.
                                if (itemTributo.ExcluirICMSPisCofins ?? false)//Campo marcado na fórmula tributo...
                                {
                                    itemTributo.BaseCalculo = item.PrecoTotal - valorIPIdeEntrada;
                                }
                                else
                                {
                                    itemTributo.BaseCalculo = item.PrecoTotal;
                                }
                                itemTributo.Valor = Math.Round((itemTributo.BaseCalculo * itemTributo.Aliquota / cemPorCento).Value, 2);
                            }
                            break;

                        case TributoTipo.COFINSSaida:
                            itemTributo.CST = formulaTributo.FormulaTributo.SituacaoTributaria.Codigo;
                            itemTributo.Tipo = formulaTributo.FormulaTributo.Tipo;
                            itemTributo.Aliquota = formulaTributo.FormulaTributo.Aliquota;
                            if (itemTributo.Aliquota > 0)
                            {
                                // Uses the same exclusion rule as PIS: the base is reduced by the
                                // ICMS value calculated earlier in the loop.
                                if (itemTributo.ExcluirICMSPisCofins ?? false)//Campo marcado na fórmula tributo...
                                {
                                    itemTributo.BaseCalculo = item.PrecoTotal - valorIPIdeEntrada;
                                }
                                else
                                {
                                    itemTributo.BaseCalculo = item.PrecoTotal;
                                }
                                itemTributo.Valor = Math.Round((itemTributo.BaseCalculo * itemTributo.Aliquota / cemPorCento).Value, 2);
                            }
                            break;

                        // ISS, IR, INSS and CSLL take their rate from the formula but no situation
                        // code, so CST is set to "" and Modalidade to 0.
                        case TributoTipo.ISS:
                            itemTributo.Tipo = formulaTributo.FormulaTributo.Tipo;
                            itemTributo.Aliquota = formulaTributo.FormulaTributo.Aliquota;
                            if (itemTributo.Aliquota > 0)
                            {
                                itemTributo.BaseCalculo = item.PrecoTotal;
                                itemTributo.Valor = Math.Round((itemTributo.BaseCalculo * itemTributo.Aliquota / cemPorCento).Value, 2);
                            }
                            itemTributo.Modalidade = 0;
                            itemTributo.CST = "";
                            break;

                        case TributoTipo.IR:
                            itemTributo.Tipo = formulaTributo.FormulaTributo.Tipo;
                            itemTributo.Aliquota = formulaTributo.FormulaTributo.Aliquota;
                            if (itemTributo.Aliquota > 0)
                            {
                                itemTributo.BaseCalculo = item.PrecoTotal;
                                itemTributo.Valor = Math.Round((itemTributo.BaseCalculo * itemTributo.Aliquota / cemPorCento).Value, 2);
                            }
                            itemTributo.Modalidade = 0;
                            itemTributo.CST = "";
                            break;

                        case TributoTipo.INSS:
                            itemTributo.Tipo = formulaTributo.FormulaTributo.Tipo;
                            itemTributo.Aliquota = formulaTributo.FormulaTributo.Aliquota;
                            if (itemTributo.Aliquota > 0)
                            {
                                itemTributo.BaseCalculo = item.PrecoTotal;
                                itemTributo.Valor = Math.Round((itemTributo.BaseCalculo * itemTributo.Aliquota / cemPorCento).Value, 2);
                            }
                            itemTributo.Modalidade = 0;
                            itemTributo.CST = "";
                            break;

                        case TributoTipo.CSLL:
                            itemTributo.Tipo = formulaTributo.FormulaTributo.Tipo;
                            itemTributo.Aliquota = formulaTributo.FormulaTributo.Aliquota;
                            if (itemTributo.Aliquota > 0)
                            {
                                itemTributo.BaseCalculo = item.PrecoTotal;
                                itemTributo.Valor = Math.Round((itemTributo.BaseCalculo * itemTributo.Aliquota / cemPorCento).Value, 2);
                            }
                            itemTributo.Modalidade = 0;
                            itemTributo.CST = "";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the results straight into the movement item's ICMS, IPI, PIS and COFINS fields
        /// instead of creating tax rows. Any other tax type is ignored. The compra flag changes how
        /// rates, bases and CFOPs are chosen.
        /// </summary>
        public void AplicarRegra(ParametroFormulaViewModel parametro, Usuario usuario, ref MovimentoItem item, bool compra = false)
        {
            var regraTributacao = new RegraTributacaoRepository(context).GetRegra(parametro, usuario);

            foreach (var formulaTributo in regraTributacao.RegraTributacaoFormulaTributo)
            {
                // This finds the first link with the same tax type as the current one. When two
                // links share a tax type, the first link's formula is applied both times.
                var itemTributo = regraTributacao.RegraTributacaoFormulaTributo.FirstOrDefault(x => x.FormulaTributo.Tributo.Tipo == formulaTributo.FormulaTributo.Tributo.Tipo);
                if (itemTributo != null)
                {
                    switch ((TributoTipo)formulaTributo.FormulaTributo.Tributo.Tipo)
                    {
                        case TributoTipo.ICMS:
                            item.ICMSCST = itemTributo.FormulaTributo.SituacaoTributaria.Codigo;

                            // On a sale the rate is always replaced, but the base and value are
                            // filled only when ICMSBC is still 0, so a base that was already set
                            // is kept.
                            if (!compra)
                            {
                                item.ICMSAliquota = itemTributo.FormulaTributo.Aliquota;
                                if (item.ICMSAliquota > 0 && item.ICMSBC == 0)
                                {
                                    item.ICMSBC = item.ValorTotal;
                                    item.ICMSValor = Math.Round(item.ICMSBC * item.ICMSAliquota / 100, 2);
                                }
                            }
                            else {
                                // On a purchase, a zero rate clears the rate, base and value.
                                // Otherwise the base is recalculated from ValorTotal: for example,
                                // 500 at 12 gives 60.00.
                                if (itemTributo.FormulaTributo.Aliquota == 0)
                                {
                                    item.ICMSAliquota = 0;
                                    item.ICMSBC = 0;
                                    item.ICMSValor = 0;
                                }
                                else
                                {
                                    item.ICMSAliquota = itemTributo.FormulaTributo.Aliquota;
                                    item.ICMSBC = item.ValorTotal;
                                    item.ICMSValor = Math.Round(item.ICMSBC * item.ICMSAliquota / 100, 2);
                                }
                            }

                            FormulaTributoCFOP tributoCFOP = null;
                            if (compra)
                            {
                                //Quando uma entrada for [Dentro do Estado, será usado o CFOP Principal] ..caso seja [fora do estado, o CFOP não será o principal, será a primeira opção..]
                                //pois os cfops de entrada são: principal = regularizar icms, e secundário = compra para deposito.(cfop normal)
                                if (parametro.UFID == parametro.EstabelecimentoUFID)
                                {
                                    // The CFOP code and name are read through the CFOP navigation
                                    // of the chosen row. When no row matches, the item keeps its
                                    // current CFOP.
                                    tributoCFOP = itemTributo.FormulaTributo.FormulaTributoCFOP.FirstOrDefault(x => x.Principal);
                                    if (tributoCFOP != null)
                                    {
                                        item.CFOPID = tributoCFOP.CFOPID;
                                        item.CFOPCodigo = tributoCFOP.CFOP.Codigo;
                                        item.CFOPNome = tributoCFOP.CFOP.Nome;
                                    }
                                }
                                else
                                {
                                    tributoCFOP = itemTributo.FormulaTributo.FormulaTributoCFOP.FirstOrDefault(x => !x.Principal);
                                    if (tributoCFOP != null)
                                    {
                                        item.CFOPID = tributoCFOP.CFOPID;
                                        item.CFOPCodigo = tributoCFOP.CFOP.Codigo;
                                        item.CFOPNome = tributoCFOP.CFOP.Nome;
                                    }
                                }
                            }
                            else
                            {
                                // On a sale, the first principal CFOP is used whatever the UFs
                                // are.
                                tributoCFOP = itemTributo.FormulaTributo.FormulaTributoCFOP.FirstOrDefault(x => x.Principal);
                                if (tributoCFOP != null)
                                {
                                    item.CFOPID = tributoCFOP.CFOPID;
                                    item.CFOPCodigo = tributoCFOP.CFOP.Codigo;
                                    item.CFOPNome = tributoCFOP.CFOP.Nome;
                                }
                            }
                            break;

                        case TributoTipo.IPISaida:
                            // The CST is set for both sales and purchases. The rate and amounts
                            // are set only on a sale, and only while IPIValor is still 0.
                            item.IPICST = itemTributo.FormulaTributo.SituacaoTributaria.Codigo;
                            if (!compra)
                            {
                                item.IPIAliquota = itemTributo.FormulaTributo.Aliquota;
                                if (item.IPIAliquota > 0 && item.IPIValor == 0)
                                {
                                    item.IPIBC = item.ValorTotal;
                                    item.IPIValor = Math.Round(item.IPIBC * item.IPIAliquota / 100, 2);
                                }
                            }
                            break;

                        case TributoTipo.PISSaida:
                            // On a purchase only the PIS CST is set. On a sale an existing PISBC
                            // is kept, the same as for ICMS.
                            item.PISCST = itemTributo.FormulaTributo.SituacaoTributaria.Codigo;
                            if (!compra)
                            {
                                item.PISAliquota = itemTributo.FormulaTributo.Aliquota;
                                if (item.PISAliquota > 0 && item.PISBC == 0)
                                {
                                    item.PISBC = item.ValorTotal;
                                    item.PISValor = Math.Round(item.PISBC * item.PISAliquota / 100, 2);
                                }
                            }
                            break;

                        case TributoTipo.COFINSSaida:
                            // Follows the PIS rule: on a purchase only the CST is set, and on a
                            // sale the base and value are filled only while COFINSBC is 0.
                            item.COFINSCST = itemTributo.FormulaTributo.SituacaoTributaria.Codigo;
                            if (!compra)
                            {
                                item.COFINSAliquota = itemTributo.FormulaTributo.Aliquota;
                                if (item.COFINSAliquota > 0 && item.COFINSBC == 0)
                                {
                                    item.COFINSBC = item.ValorTotal;
                                    item.COFINSValor = Math.Round(item.COFINSBC * item.COFINSAliquota / 100, 2);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A null ID returns an empty list without querying. Otherwise the CFOP entities linked to
        /// the formula are returned.
        /// </summary>
        public List<CFOP> ObterCFOPs(int? formulaTributoId)
        {
            if (!formulaTributoId.HasValue)
                return new List<CFOP>();

            return context.FormulaTributoCFOP.Where(x => x.FormulaTributoID == formulaTributoId.Value).Select(x => x.CFOP).ToList();
        }
    }
}
