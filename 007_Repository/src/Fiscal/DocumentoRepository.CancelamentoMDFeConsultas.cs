/*
 * Cancels and deletes MDF-e documents and runs the period, contingency and numbering queries over
 * fiscal documents, all through the inherited `context`. Cancellation and deletion open a database
 * transaction, check that the document belongs to the user's company and is in the required
 * situation, and write an audit record through an `AuditoriaRepository` built on the same context.
 * Because both share one context, their writes run inside the transaction that is then committed.
 * The read methods either filter `context.Documento` with LINQ or build raw SQL that is mapped
 * onto view models, each scoped by company and often by establishment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using Models.Fiscal;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Fiscal;
using Models;
using Infra;
using Models.Movimentacao;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Models.Fiscal.Documento>
    {
        /// <summary>
        /// Records a cancellation request and returns the document's GUID as text. Any thrown
        /// exception skips `Commit`, so no change is committed.
        /// </summary>
        public string CancelarMDFE(long id, string justificativa, Usuario usuario, string chaveCancelamento)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // A null or empty text fails here, and so does any justification of 14
                    // characters or fewer.
                    if (string.IsNullOrEmpty(justificativa) || justificativa.Length < 15)
                    {
                        throw new Exception("Informe no mínimo 15 caracteres");
                    }

                    // A missing document and one from another company fail with the same message,
                    // so a caller cannot tell the two apart.
                    var item = ObterPorId(id);
                    if (item == null || item.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Documento não encontrado");
                    }

                    // Only situation 4 passes; the error message calls it authorized.
                    if (item.Situacao != 4)
                    {
                        throw new Exception("Documento não está autorizado, por isso não é permitido cancelar");
                    }

                    // Only the justification and cancellation key are set on the entity here;
                    // `Situacao` keeps its value in this method.
                    item.CancelamentoJustificativa = justificativa;
                    item.ChaveCancelamento = chaveCancelamento;

                    // Built on this repository's context, so the audit insert joins the open
                    // transaction and is saved by the `SaveChanges` call below.
                    var serviceAuditoria = new AuditoriaRepository(context);

                    // Audit payload: a JSON-like list with single-quoted fields, one entry per
                    // field with an empty previous value and the current value. The total is
                    // formatted with "N", so separators follow the current culture.
                    var audotiria = serviceAuditoria.CriarAuditoria(2, "Manifesto Eletrônico de Documentos Fiscais (MDF-e)", "Fiscal/Documento", "Fiscal/DocumentoDFE", item.ID.ToString(),
                        "[" +
                        "{'campo': 'Emissão', 'anterior': '', 'atual': '" + item.Emissao.ToShortDateString() + "'}," +
                        "{'campo': 'Participante', 'anterior': '', 'atual': '" + item.PessoaNome + "'}," +
                        "{'campo': 'Modelo', 'anterior': '', 'atual': '" + item.Modelo + "'}," +
                        "{'campo': 'Chave', 'anterior': '', 'atual': '" + item.Chave + "'}," +
                        "{'campo': 'Natureza Operação', 'anterior': '', 'atual': '" + item.NaturezaOperacaoDescricao + "'}," +
                        "{'campo': 'Total Nota', 'anterior': '', 'atual': '" + item.TotalNota.ToString("N") + "'}," +
                        "{'campo': 'Situação', 'anterior': '', 'atual': 'Cancelado'}" +
                        "]", usuario);

                    serviceAuditoria.Salvar(audotiria, usuario);

                    // Persists the entity changes together with the pending audit record, before
                    // the transaction is committed.
                    context.SaveChanges(usuario);
                    transaction.Commit();
                    // The GUID is returned only after a successful commit.
                    return item.GUID.ToString();
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes a pending MDF-e after writing its audit record, inside one transaction;
        /// ownership is checked the same way as in cancellation.
        /// </summary>
        public void ExcluirMDFE(long id, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var item = ObterPorId(id);
                    if (item == null || item.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Documento não encontrado");
                    }

                    // Only situation 1 passes; the message calls it pending.
                    if (item.Situacao != 1)
                    {
                        throw new Exception("Documento não está pendente, por isso não é permitido excluir");
                    }

                    // Shares the context, so the audit record and the deletion are committed or
                    // discarded together.
                    var serviceAuditoria = new AuditoriaRepository(context);

                    // The audit payload here omits the key and the situation entry that the
                    // cancellation audit carries.
                    var audotiria = serviceAuditoria.CriarAuditoria(3, "Manifesto Eletrônico de Documentos Fiscais (MDF-e)", "Fiscal/Documento", "Fiscal/DocumentoMDFE", item.ID.ToString(),
                        "[" +
                        "{'campo': 'Emissão', 'anterior': '', 'atual': '" + item.Emissao.ToShortDateString() + "'}," +
                        "{'campo': 'Participante', 'anterior': '', 'atual': '" + item.PessoaNome + "'}," +
                        "{'campo': 'Modelo', 'anterior': '', 'atual': '" + item.Modelo + "'}," +
                        "{'campo': 'Natureza Operação', 'anterior': '', 'atual': '" + item.NaturezaOperacaoDescricao + "'}," +
                        "{'campo': 'Total Nota', 'anterior': '', 'atual': '" + item.TotalNota.ToString("N") + "'}" +
                        "]", usuario);

                    serviceAuditoria.Salvar(audotiria, usuario);

                    // `Excluir` runs after the audit is prepared, so both are covered by the
                    // `Commit` that follows.
                    this.Excluir(item, usuario);

                    transaction.Commit();
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the tracked documents of one establishment whose emission date falls on any day
        /// from `inicio` through `fim`, both inclusive.
        /// </summary>
        public List<Models.Fiscal.Documento> GetPeriodoPorEmissao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {

            // The times are dropped, which widens the range to whole days from the start of the
            // first day to the end of the last.
            DateTime dataInicio = inicio.Date;
            // End bound is 3 ms before the next midnight. For example, a `fim` at 15:00 on some
            // day becomes 23:59:59.997 of that same day, and the comparisons below are inclusive.
            DateTime datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Same day window as the establishment overload, but covering every establishment of the
        /// company.
        /// </summary>
        public List<Models.Fiscal.Documento> GetPeriodoPorEmissao(DateTime inicio, DateTime fim, int empresaId)
        {

            DateTime dataInicio = inicio.Date;
            DateTime datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            return context.Documento.Where(x => x.EmpresaID == empresaId && x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Raw SQL version for one establishment, mapped onto `DocumentoViewModel` and ordered by
        /// number and series.
        /// </summary>
        public List<DocumentoViewModel> GetPeriodoPorEmissaoProducaoSQL(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            //Converto a data no formato que o SQL entende.
            string dataInicio = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            // The fixed time-of-day texts bracket whole days, month first, matching the window of
            // the LINQ overloads.
            string datafim = fim.ToString("MM/dd/yyyy 23:59:59.997");

            // Ids and dates are formatted directly into the text, and the result columns are
            // mapped to view-model properties by name.
            string sql = string.Format(@"SELECT
                                        D.ID,
	                                    D.Emissao,
	                                    D.TotalNota,
	                                    D.Cancelamento,
	                                    D.Emissao,
	                                    D.PessoaNome,
	                                    D.Natureza,
	                                    D.Modelo,
	                                    D.Situacao,
	                                    D.NF
                                    FROM
	                                    Fiscal.Documento D
                                    WHERE
	                                    D.EmpresaID = {0}
	                                    AND D.EstabelecimentoID = {1}
	                                    AND D.Emissao BETWEEN '{2}' AND '{3}'	                                    
                                    ORDER BY D.NF, D.Serie", empresaId, estabelecimentoId, dataInicio, datafim);
            return context.Database.SqlQuery<DocumentoViewModel>(sql).ToList();
        }

        /// <summary>
        /// Builds a filtered listing from `filtros`, where zero, "0" or 10 in some fields means "no
        /// filter". Each active filter appends one AND clause to the WHERE.
        /// </summary>
        public List<DocumentoViewModel> GetPeriodoSQL(DocumentoFiltroViewModel filtros)
        {
            //Converto a data no formato que o SQL entende.
            string dataInicio = filtros.Inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string dataFim = filtros.Fim.ToString("MM/dd/yyyy 23:59:59.997");

            string filtroBuscarPor = "";
            var parametros = new List<object>();

            // `Tipo` 0 filters by emission date; any other value filters by the entry/exit date.
            if (filtros.Tipo == 0)
            {
                filtroBuscarPor = filtroBuscarPor + string.Format(" AND D.Emissao BETWEEN '{0}' AND '{1}'", dataInicio, dataFim);
            }
            else
            {
                filtroBuscarPor = filtroBuscarPor + string.Format(" AND D.EntradaSaida BETWEEN '{0}' AND '{1}'", dataInicio, dataFim);
            }

            // Documents whose environment is NULL always pass this filter, whatever
            // `filtros.Ambiente` holds.
            filtroBuscarPor += string.Format(" AND (D.Ambiente IS NULL OR D.Ambiente = {0})", filtros.Ambiente);

            // Situation 0 skips the filter; any other value must match exactly.
            if (filtros.Situacao != 0)
            {
                filtroBuscarPor += string.Format(" AND D.Situacao = {0}", filtros.Situacao);
            }

            // Only the text "0" skips the filter; a null `Modelo` is not "0".
            if (filtros.Modelo != "0")
            {
                filtroBuscarPor += " AND D.Modelo = @Modelo";
                // A null model is sent as an empty string, so it then matches only rows whose
                // model is empty.
                parametros.Add(new SqlParameter("@Modelo", filtros.Modelo ?? ""));
            }

            // Filters on the joined `Pessoa` code, not on the document's own participant name.
            if (!string.IsNullOrEmpty(filtros.PessoaCodigo))
            {
                filtroBuscarPor += " AND P.Codigo = @PessoaCodigo";
                parametros.Add(new SqlParameter("@PessoaCodigo", filtros.PessoaCodigo));
            }

            // Zero or negative numbers skip the filter.
            if (filtros.NF > 0)
            {
                filtroBuscarPor += string.Format(" AND D.NF = {0}", filtros.NF);
            }

            if (!string.IsNullOrEmpty(filtros.Serie))
            {
                filtroBuscarPor += " AND D.Serie = @Serie";
                parametros.Add(new SqlParameter("@Serie", filtros.Serie));
            }

            if (!string.IsNullOrEmpty(filtros.Chave))
            {
                filtroBuscarPor += " AND D.Chave = @Chave";
                parametros.Add(new SqlParameter("@Chave", filtros.Chave));
            }

            // 10 acts as "all" for `Natureza`; `TipoDocumento` below uses the same value and is
            // matched against the `TipoEmissao` column.
            if (filtros.Natureza != 10)
            {
                filtroBuscarPor += string.Format(" AND D.Natureza = {0}", filtros.Natureza);
            }

            // Example: `Tipo` 1, `Situacao` 4, `Modelo` "0", `NF` 0 and both of these at 10 yield
            // only the entry/exit BETWEEN, the environment clause and "AND D.Situacao = 4".
            if (filtros.TipoDocumento != 10)
            {
                filtroBuscarPor += string.Format(" AND D.TipoEmissao = {0}", filtros.TipoDocumento);
            }


            // The INNER JOIN drops documents with no matching `Pessoa` row. The assembled filter
            // text is placed right after the company and establishment conditions.
            string sql = string.Format(@"SELECT
	                                    D.ID,
	                                    D.Emissao,
	                                    D.Inclusao,
	                                    D.EntradaSaida,
	                                    p.Codigo PessoaCodigo,
	                                    P.Nome PessoaNome,
	                                    D.Serie,
	                                    D.TotalNota,
	                                    D.Cancelamento,
	                                    D.Emissao,
	                                    D.PessoaNome,
	                                    D.Natureza,
	                                    D.Modelo,
	                                    D.Situacao,
                                        D.Ambiente,
	                                    D.NF,
	                                    D.Chave,
	                                    D.ChaveCancelamento,
	                                    D.TipoEmissao,
	                                    D.Emitente
                                    FROM
	                                    Fiscal.Documento D
	                                    INNER JOIN Pessoa P ON d.PessoaID = P.ID
                                    WHERE
	                                    D.EmpresaID = {0}
	                                    AND D.EstabelecimentoID = {1}
	                                    {2}
	
                                    ORDER BY D.Inclusao, D.NF, D.Serie", filtros.EmpresaId, filtros.EstabelecimentoId, filtroBuscarPor);

            // The `SqlParameter` list carries the values for the @-named placeholders that were
            // added above.
            return context.Database.SqlQuery<DocumentoViewModel>(sql, parametros.ToArray()).ToList();
        }

        /// <summary>
        /// Same whole-day window as the emission overloads, applied to `EntradaSaida`.
        /// </summary>
        public List<Models.Fiscal.Documento> GetPeriodoPorEntradaSaida(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {

            DateTime dataInicio = inicio.Date;
            DateTime datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.EntradaSaida.CompareTo(dataInicio) >= 0 && x.EntradaSaida.CompareTo(datafim) <= 0).ToList();
        }

        public List<Models.Fiscal.Documento> GetPeriodoPorEntradaSaida(DateTime inicio, DateTime fim, int empresaId)
        {

            DateTime dataInicio = inicio.Date;
            DateTime datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EntradaSaida.CompareTo(dataInicio) >= 0 && x.EntradaSaida.CompareTo(datafim) <= 0).ToList();
        }
        /// <summary>
        /// Starts from the document–movement link table and returns the movements of company
        /// documents flagged as contingency and bound to `caixaId`.
        /// </summary>
        public List<Movimento> GetEmitidosContigencia(int empresaId, long caixaId)
        {
            // No `Distinct` is applied, so one movement appears once per qualifying document it is
            // linked to. A null `Contigencia` or null `CaixaID` excludes the row.
            return context.DocumentoMovimento.Where(x => x.Documento.EmpresaID == empresaId && (x.Documento.Contigencia != null && x.Documento.Contigencia.Value) && (x.Documento.CaixaID != null && x.Documento.CaixaID.Value == caixaId)).Select(s => s.Movimento).ToList();
        }

        /// <summary>
        /// Matches situations 6 or 2 for the given cash register; the contingency flag is not
        /// checked here.
        /// </summary>
        public List<Movimento> GetEmitidosContigenciaSemEstaAutorizado(int empresaId, long caixaId)
        {
            return context.DocumentoMovimento.Where(x => x.Documento.EmpresaID == empresaId && (x.Documento.Situacao == 6 || x.Documento.Situacao == 2) && (x.Documento.CaixaID != null && x.Documento.CaixaID.Value == caixaId)).Select(s => s.Movimento).ToList();

        }

        /// <summary>
        /// Without a cash-register id, any document that has a non-null `CaixaID` qualifies.
        /// </summary>
        public List<Movimento> GetEmitidosContigenciaSemEstaAutorizado(int empresaId)
        {
            return context.DocumentoMovimento.Where(x => x.Documento.EmpresaID == empresaId && (x.Documento.Situacao == 6 || x.Documento.Situacao == 2) && (x.Documento.CaixaID != null)).Select(s => s.Movimento).ToList();
        }

        /// <summary>
        /// Returns the numbers inside a range that no normal-emission document (`TipoEmissao` 0)
        /// uses for the model, series, establishment and period.
        /// </summary>
        public List<long> GetDocumentosEmitidosDuplicados(int empresaId, long estabelecimentoId, string modelo, string serie, DateTime inicio, DateTime fim)
        {
            // A recursive CTE counts by one from the function's result with last argument 1 up to,
            // and including, its result with last argument 2. The LEFT JOIN with `TT.NF IS NULL`
            // keeps only unused numbers, so bounds 5 and 9 with documents 5, 6 and 8 return 7 and
            // 9. `MAXRECURSION 0` removes SQL Server's default limit of 100 recursion levels.
            string sql = string.Format(@"WITH SEQ (ID) AS (    
                                           SELECT(select * from[Fiscal].[fn_SequenciaNF]({0}, {1}, '{2} 00:00:00.000', '{3} 23:59:59.997', @Modelo, @Serie, 1)) ID
                                           UNION ALL
                                           SELECT C.ID + 1 FROM SEQ C
                                           WHERE id < (select * from[Fiscal].[fn_SequenciaNF]({0}, {1}, '{2} 00:00:00.000', '{3} 23:59:59.997', @Modelo, @Serie, 2))
                                    )
                                    SELECT
                                        SEQ.ID
                                    FROM
                                        SEQ
                                        LEFT JOIN FIscal.Documento TT WITH(NOLOCK) ON SEQ.ID = TT.NF
                                        AND TT.EmpresaID = {0}
                                        AND TT.EstabelecimentoID = {1}
                                        AND TT.Emissao BETWEEN '{2} 00:00:00.000' AND '{3} 23:59:59.997'
                                        AND TT.Modelo = @Modelo
                                        AND TT.Serie = @Serie
                                        AND TT.TipoEmissao = 0
                                    WHERE
                                       SEQ.ID > 0
                                       AND TT.NF IS NULL
                                    GROUP BY
                                        SEQ.ID
                                    ORDER BY
                                        SEQ.ID
                                    OPTION(MAXRECURSION 0)", empresaId, estabelecimentoId, inicio.ToString("yyyy-MM-dd"), fim.ToString("yyyy-MM-dd"));
            // A null `modelo` is sent as `DBNull`, and since `=` never matches NULL, every number
            // in the range would come back. A null `serie` becomes an empty string.
            return context.Database.SqlQuery<long>(sql,
                new SqlParameter("@Modelo", (object)modelo ?? DBNull.Value),
                new SqlParameter("@Serie", serie ?? "")).ToList();
        }

        /// <summary>
        /// Gathers the authorized (situation 4) documents whose numbers are in `numeros`, with
        /// their items, plus payment totals per payment form summed across all of them. An empty
        /// list finds nothing and yields empty lists.
        /// </summary>
        public DFEDuplicidade GetDocumentosEmitidosDuplicados(int empresaId, long estabelecimentoId, string modelo, string serie, List<long> numeros)
        {
            var retorno = new DFEDuplicidade();

            //Buscar as notas.
            foreach (var nota in context.Documento.AsNoTracking().Include(i => i.DocumentoItem).Include(i => i.DocumentoFormaPagamento).Where(w => w.Serie == serie && w.Modelo == modelo && w.Situacao == 4 && numeros.Contains(w.NF.Value) && w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId).ToList())
            {

                // One result entry per document, in the order the query returns them; `NF.Value`
                // relies on the number being present, as the `numeros.Contains` filter already
                // requires.
                var notaRetorno = new DFEDuplicidadeNota();
                notaRetorno.NF = nota.NF.Value;
                notaRetorno.Emissao = nota.Emissao;
                notaRetorno.ID = nota.ID;
                notaRetorno.Total = nota.TotalNota;

                // The unit price is derived as total over quantity, for example 30 / 3 = 10. The
                // surcharge adds other expenses and freight.
                notaRetorno.Itens.AddRange(nota.DocumentoItem.Select(s => new DFEDuplicidadeNotaItem()
                {
                    ID = s.ID,
                    ItemID = s.ItemID,
                    ItemCodigo = s.Item.Codigo,
                    ItemNome = s.Item.Nome,
                    Preco = s.PrecoTotal / s.Quantidade,
                    Qde = s.Quantidade,
                    SubTotal = s.SubTotal,
                    Desconto = s.DescontoValor,
                    Acrescimo = s.OutrasDespesasValor + s.Frete,
                    PrecoTotal = s.PrecoTotal
                }));

                // Payments are grouped by form across all notes. If note A pays 10 and note B pays
                // 5 with form 3, the result holds one form-3 entry with a total of 15.
                foreach (var documentoPagamento in nota.DocumentoFormaPagamento)
                {
                    var pagamentos = retorno.Pagamentos.FirstOrDefault(f => f.FormaPagamentoID == documentoPagamento.FormaPagamentoID);
                    if (pagamentos == null)
                        pagamentos = new DFEDuplicidadePagamentos();

                    pagamentos.Total += documentoPagamento.Valor;

                    // A `FormaPagamentoID` of 0 marks an entry just created by this loop, so it is
                    // filled in and added to the list only once.
                    if (pagamentos.FormaPagamentoID == 0)
                    {
                        pagamentos.FormaPagamentoID = documentoPagamento.FormaPagamentoID;
                        pagamentos.FormaPagamento = documentoPagamento.FormaPagamento.Nome;
                        retorno.Pagamentos.Add(pagamentos);
                    }
                }

                retorno.Notas.Add(notaRetorno);
            }
            // The payment totals are sorted by form name only after every note has been added.
            retorno.Pagamentos = retorno.Pagamentos.OrderBy(o => o.FormaPagamento).ToList();
            return retorno;
        }

        /// <summary>
        /// Matches only the id and the company; the document's model is not checked.
        /// </summary>
        public Models.Fiscal.Documento ObterNFSePorId(long id, int empresaId)
        {
            return context.Documento.FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Restricts to documents whose operation has model "54", within the same whole-day
        /// emission window; documents without an operation are excluded.
        /// </summary>
        public List<Models.Fiscal.Documento> GetNFSePeriodoPorEmissao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            String nfse = "54";

            DateTime dataInicio = inicio.Date;
            DateTime datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Operacao != null && x.Operacao.Modelo == nfse && x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Same as the emission version but compares the inclusion date after `TruncateTime` drops
        /// its time part.
        /// </summary>
        public List<Models.Fiscal.Documento> GetNFSEePeriodoPorInclusao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)

        {
            String nfse = "54";

            DateTime dataInicio = inicio.Date;
            DateTime datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            // A truncated date is midnight, so testing `<= datafim` is the same as testing up to
            // and including `fim`'s day.
            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Operacao != null && x.Operacao.Modelo == nfse && DbFunctions.TruncateTime(x.Inclusao) >= dataInicio && DbFunctions.TruncateTime(x.Inclusao) <= datafim).ToList();
        }

        /// <summary>
        /// Same model-"54" filter, comparing the truncated entry/exit date with the day window.
        /// </summary>
        public List<Models.Fiscal.Documento> GetNFSePeriodoPorPrestacao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            String nfse = "54";

            DateTime dataInicio = inicio.Date;
            DateTime datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Operacao != null && x.Operacao.Modelo == nfse && DbFunctions.TruncateTime(x.EntradaSaida) >= dataInicio && DbFunctions.TruncateTime(x.EntradaSaida) <= datafim).ToList();
        }
    }
}
