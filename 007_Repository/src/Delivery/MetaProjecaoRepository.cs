/*
 * Reads and saves MetaProjecao models and compares their planned items with actual totals. Salvar
 * validates a model, checks the user's permission to create or edit it, and applies the model and
 * its items inside one transaction. The Por queries use raw parameterized SQL to total movement
 * rows with Situacao = 1 between two dates, per store, modality or day, and return
 * MetaProjecaoRetornoViewModel rows. The Calcula methods take rows of that same type as their
 * actuals, match them to planned items by date, weekday or month and by name, and build
 * MetaProjecaoResultadoViewModel rows with one sub-item per name. The daily and per-period ones
 * also project a linear month-end trend, while CalculaPlanoConta runs its own per-store queries;
 * the inherited context is the only state the members share.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using Enumerador.dbo;
using System.Data;
using Business.dbo;
using ViewModels.dbo;
using System.Data.OleDb;
using Models;
using Models.dbo;
using Enumerador;
using ViewModels;
using ViewModels.Componente;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Dapper;
using Repository.Seguranca;

namespace Repository.Delivery
{
    /// <summary>
    /// All members work through the inherited context, so the queries and saves here share its
    /// change tracking and, inside Salvar, its open transaction.
    /// </summary>
    public class MetaProjecaoRepository: GenericRepository<Models.dbo.MetaProjecao>
    {
        #region [ CONTRUTORES ]

        public MetaProjecaoRepository(EntitiesContext context) : base(context) { }

        #endregion

        #region Métodos

        /// <summary>
        /// Returns a deferred query rather than a list: the SQL runs only when the caller
        /// enumerates it, so the context must still be open at that point. Rows are limited to one
        /// empresa and sorted by name.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId)
        {
            return context.MetaProjecao.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public GenericSimpleResult Salvar(MetaProjecao metaProjecao, Models.Seguranca.Usuario usuario)
        {
            GenericSimpleResult GenericSimpleResult = new Infra.Resource.GenericSimpleResult();
            // Everything below runs in one database transaction. Each early return leaves the
            // using block without calling Commit, and disposing an uncommitted transaction rolls
            // it back, so a rejected request writes nothing.
            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    // Validation runs before any permission check or data change. If it fails, its
                    // message is returned and Success stays false.
                    var result = MetaProjecaoBusiness.ValidaCampos(metaProjecao);
                    if (!result.Success)
                    {
                        GenericSimpleResult.Message = result.Message;
                        return GenericSimpleResult;
                    }


                    // Item fields are cleared by group before saving. A plan-account model with
                    // SubGrupo 2 keeps no store on its items, which matches CalculaPlanoConta
                    // treating SubGrupo 2 as a single Geral pass. A Venda model keeps no plan
                    // account, and any other combination is saved as sent.
                    if (metaProjecao.Grupo == (byte)Enumerador.dbo.MetaProjecaoGrupo.PlanoConta && metaProjecao.SubGrupo == 2)
                    {
                        foreach (var item in metaProjecao.MetaProjecaoItem)
                        {
                            item.EstabelecimentoID = null;
                        }
                    }
                    else if (metaProjecao.Grupo == (byte)Enumerador.dbo.MetaProjecaoGrupo.Venda)
                    {
                        foreach (var item in metaProjecao.MetaProjecaoItem)
                        {
                            item.PlanoContaID = null;
                        }
                    }

                    // The permission route depends on the ID: 0 means a new record and checks the
                    // Novo route, and any other ID checks the Editar route.
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    if (metaProjecao.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/ModeloMetaProjecao/Novo"))
                        {
                            GenericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";
                            return GenericSimpleResult;
                        }

                        Novo(metaProjecao, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/ModeloMetaProjecao/Editar"))
                        {
                            GenericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";
                            return GenericSimpleResult;
                        }

                        // Edit path: the stored record is loaded and its scalar fields are
                        // overwritten from the incoming model, so the changes are tracked on the
                        // loaded entity rather than on the incoming one.
                        var modeloDb = ObterPorId(metaProjecao.ID);

                        modeloDb.Nome = metaProjecao.Nome;
                        modeloDb.Grupo = metaProjecao.Grupo;
                        modeloDb.SubGrupo = metaProjecao.SubGrupo;
                        modeloDb.Detalhe = metaProjecao.Detalhe;
                        modeloDb.Filtro = metaProjecao.Filtro;

                        // Remove todos os itens que não estão na lista
                        for (var i = modeloDb.MetaProjecaoItem.Count - 1; i >= 0; i--)
                        {
                            // The loop runs from the end so that, if removal also drops the entry
                            // from the navigation collection, the indices still to visit stay
                            // valid. Items are matched by ID, so an incoming item with ID 0 never
                            // keeps a stored item.
                            if (!metaProjecao.MetaProjecaoItem.Any((x) => x.ID == modeloDb.MetaProjecaoItem.ElementAt(i).ID))
                            {
                                context.MetaProjecaoItem.Remove(modeloDb.MetaProjecaoItem.ElementAt(i));
                            }
                        }

                        // Atualiza todos os itens
                        foreach (MetaProjecaoItem item in metaProjecao.MetaProjecaoItem)
                        {
                            // ID 0 creates a new item, and a non-zero ID is looked up among the
                            // stored items. An ID not found there gives null, so that incoming
                            // item is skipped without error.
                            MetaProjecaoItem im = item.ID == 0 ? new MetaProjecaoItem() : modeloDb.MetaProjecaoItem.FirstOrDefault(x => x.ID == item.ID);

                            if (im != null)
                            {
                                // The fields are copied onto the tracked item, so an existing item
                                // is updated in place and a new one gets the parent ID before it
                                // is added.
                                im.MetaProjecaoID = modeloDb.ID;
                                im.Data = item.Data ?? null;
                                im.EstabelecimentoID = item.EstabelecimentoID ?? null; 
                                im.PlanoContaID = item.PlanoContaID ?? null;
                                im.Tipo = item.Tipo;
                                im.Valor = item.Valor;
                                im.Modalidade = item.Modalidade;

                                // Only new items are added to the collection, because existing
                                // ones are already tracked.
                                if (item.ID == 0)
                                {
                                    modeloDb.MetaProjecaoItem.Add(im);
                                }
                            }
                        }
                        
                        // This SaveChanges runs only on the edit path, before the Commit shared by
                        // both paths.
                        context.SaveChanges(usuario);
                    }


                    trans.Commit();

                    GenericSimpleResult.Success = true;
                }
                catch (Exception ex)
                {
                    // Any exception ends here: Success stays false, the message comes from
                    // InnerException.Exception, and the transaction is disposed uncommitted.
                    GenericSimpleResult.Message = InnerException.Exception(ex);
                }
            }

            return GenericSimpleResult;
        }

        /// <summary>
        /// Totals movement rows with Situacao = 1 for the given stores between two dates, per store
        /// and, by default, per emission day. With porCompetencia true the day split is dropped, so
        /// each store gives one row whose Data is the start date, ordered by store name.
        /// </summary>
        public List<MetaProjecaoRetornoViewModel> PorEstabelecimentoDias(int empresaId, DateTime inicio, DateTime fim, IEnumerable<long> estabelecimentosId, bool porCompetencia = false)
        {
            // Start and end are sent as text bounds covering both whole days. The .997 ending is
            // the last fraction that the SQL Server datetime type holds before midnight, so
            // BETWEEN includes the whole end day.
            string dataInicio = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string dataFim = fim.ToString("MM/dd/yyyy 23:59:59.997");

            // Each store ID gets its own numbered parameter, and only the parameter names go into
            // the IN list, so IDs never enter the SQL text. Two IDs give IN
            // (@estabelecimento0,@estabelecimento1). An empty list gives IN (), which SQL Server
            // rejects, so at least one ID is required.
            var parametrosSql = new List<object> { new SqlParameter("@empresaId", empresaId), new SqlParameter("@dataInicio", dataInicio), new SqlParameter("@dataFim", dataFim) };
            var listaEstabelecimentos = estabelecimentosId.ToList();
            for (var i = 0; i < listaEstabelecimentos.Count; i++)
                parametrosSql.Add(new SqlParameter("@estabelecimento" + i, listaEstabelecimentos[i]));

            string estabelecimentos = string.Join(",", listaEstabelecimentos.Select((id, i) => "@estabelecimento" + i));

            string selectData = "";
            string groupByData = "";
            string orderBy = "";

            if (porCompetencia == false)
            {
                selectData = "CAST(M.Emissao AS DATE) Data,";
                groupByData = ", CAST(M.Emissao AS DATE)";
                orderBy = "CAST(M.Emissao AS DATE)";
            }
            else
            {
                selectData = "CAST(@dataInicio AS DATE) Data,";
                groupByData = "";
                orderBy = "E.Nome";
            }

            // The placeholders are filled in order: {0} is the parameter list, {1} the date
            // column, {2} the extra group-by and {3} the ordering. All four come from fixed
            // strings built above.
            var sql = String.Format(@"SELECT
                                        E.Nome,
                                        {1}
                                        SUM(M.Total) Total
                                    FROM
                                        Movimentacao.Movimento M
                                        INNER JOIN Estabelecimento E ON M.EstabelecimentoID = E.ID
                                    WHERE
                                        M.EmpresaID = @empresaId
                                        AND M.EstabelecimentoID IN ({0})
                                        AND M.Situacao = 1
                                        AND M.Emissao BETWEEN @dataInicio and @dataFim
                                    GROUP BY
                                        E.Nome {2}
                                    ORDER BY
                                        {3}", estabelecimentos, selectData, groupByData, orderBy);

            return context.Database.SqlQuery<MetaProjecaoRetornoViewModel>(sql, parametrosSql.ToArray()).ToList();
        }

        /// <summary>
        /// Runs the same store query as PorEstabelecimentoDias, but in the per-period form filtro
        /// decides what Total means and which extra columns come back.
        /// </summary>
        public List<MetaProjecaoRetornoViewModel> PorEstabelecimentoCompetencia(int empresaId, DateTime inicio, DateTime fim, IEnumerable<long> estabelecimentosId, bool porCompetencia = false, byte filtro = 0)
        {
            string dataInicio = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string dataFim = fim.ToString("MM/dd/yyyy 23:59:59.997");

            var parametrosSql = new List<object> { new SqlParameter("@empresaId", empresaId), new SqlParameter("@dataInicio", dataInicio), new SqlParameter("@dataFim", dataFim) };
            var listaEstabelecimentos = estabelecimentosId.ToList();
            for (var i = 0; i < listaEstabelecimentos.Count; i++)
                parametrosSql.Add(new SqlParameter("@estabelecimento" + i, listaEstabelecimentos[i]));

            string estabelecimentos = string.Join(",", listaEstabelecimentos.Select((id, i) => "@estabelecimento" + i));

            string selectData = "";
            string groupByData = "";
            string orderBy = "";

            string filtroMarketPlace = "";
            // A filtro of 1 adds a condition that keeps only rows with a MarketPlaceTipo. It
            // applies in both the daily and the per-period form.
            if (filtro == 1)
            {
                filtroMarketPlace = "AND M.MarketPlaceTipo IS NOT NULL";
            }

            if (porCompetencia == false)
            {
                selectData = "CAST(M.Emissao AS DATE) Data, SUM(M.Total) Total";
                groupByData = ", CAST(M.Emissao AS DATE)";
                orderBy = "CAST(M.Emissao AS DATE)";
            }
            else
            {
                // Faturamento and Marketplace sum the amount, and Atendimento counts rows cast to
                // MONEY. Ticket_Medio divides the sum by the count; each group holds at least one
                // row, so COUNT is never zero. Example: 3 rows summing 300 give Total 100,
                // TotalVenda 300 and TotalAtendimento 3.
                if (filtro == (int)Enumerador.dbo.MetaProjecaoFiltro.Faturamento
                    || filtro == (int)Enumerador.dbo.MetaProjecaoFiltro.Marketplace)
                    selectData = "CAST(@dataInicio AS DATE) Data, SUM(M.Total) Total, SUM(M.Total) TotalVenda";
                else if (filtro == (int)Enumerador.dbo.MetaProjecaoFiltro.Atendimento)
                    selectData = "CAST(@dataInicio AS DATE) Data, CAST(COUNT(M.ID) AS MONEY) Total, SUM(M.Total) TotalVenda";
                else if (filtro == (int)Enumerador.dbo.MetaProjecaoFiltro.Ticket_Medio)
                    selectData = "CAST(@dataInicio AS DATE) Data, SUM(M.Total) / COUNT(M.ID) Total, SUM(M.Total) TotalVenda, CAST(COUNT(M.ID) AS MONEY) TotalAtendimento";
                // In this form rows are grouped by store only, so each store yields one row
                // labelled with the start date.
                groupByData = "";
                orderBy = "E.Nome";
            }

            var sql = String.Format(@"SELECT
                                        E.Nome,
                                        {1}                                        
                                    FROM
                                        Movimentacao.Movimento M
                                        INNER JOIN Estabelecimento E ON M.EstabelecimentoID = E.ID
                                    WHERE
                                        M.EmpresaID = @empresaId
                                        AND M.EstabelecimentoID IN ({0})
                                        AND M.Situacao = 1
                                        AND M.Emissao BETWEEN @dataInicio and @dataFim
                                        {4}
                                    GROUP BY
                                        E.Nome {2}
                                    ORDER BY
                                        {3}", estabelecimentos, selectData, groupByData, orderBy, filtroMarketPlace);

            return context.Database.SqlQuery<MetaProjecaoRetornoViewModel>(sql, parametrosSql.ToArray()).ToList();
        }

        /// <summary>
        /// Totals movement rows per modality code and returns the code in the Tipo column, with no
        /// Data or Nome. It uses the same numbered-parameter IN list and date bounds as the store
        /// queries, so an empty modality list likewise gives IN ().
        /// </summary>
        public List<MetaProjecaoRetornoViewModel> PorModalidadeDias(int empresaId, DateTime inicio, DateTime fim, IEnumerable<byte> modalidadesId)
        {
            string dataInicio = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string dataFim = fim.ToString("MM/dd/yyyy 23:59:59.997");

            var parametrosSql = new List<object> { new SqlParameter("@empresaId", empresaId), new SqlParameter("@dataInicio", dataInicio), new SqlParameter("@dataFim", dataFim) };
            var listaModalidades = modalidadesId.ToList();
            for (var i = 0; i < listaModalidades.Count; i++)
                parametrosSql.Add(new SqlParameter("@modalidade" + i, listaModalidades[i]));

            string filterModalidade = string.Join(",", listaModalidades.Select((id, i) => "@modalidade" + i));

            var sql = String.Format(@"SELECT
                                        M.Modalidade Tipo,                                        
                                        SUM(M.Total) Total
                                    FROM
                                        Movimentacao.Movimento M                                        
                                    WHERE
                                        M.EmpresaID = @empresaId
                                        AND M.Modalidade IN ({0})
                                        AND M.Situacao = 1
                                        AND M.Emissao BETWEEN @dataInicio and @dataFim
                                    GROUP BY
                                        M.Modalidade", filterModalidade);

            return context.Database.SqlQuery<MetaProjecaoRetornoViewModel>(sql, parametrosSql.ToArray()).ToList();
        }

        /// <summary>
        /// Totals movement rows per emission day across the whole empresa, with no store or name
        /// column. Rows of this shape suit the SubGrupo 2 branch of
        /// CalculaEstabelecimentoModalidadeDias, which matches on date alone.
        /// </summary>
        public List<MetaProjecaoRetornoViewModel> PorGeralDias(int empresaId, DateTime inicio, DateTime fim)
        {
            string dataInicio = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string dataFim = fim.ToString("MM/dd/yyyy 23:59:59.997");

            var sql = @"SELECT  
                                        CAST(M.Emissao AS DATE) Data,
                                        SUM(M.Total) Total
                                    FROM
                                        Movimentacao.Movimento M                                        
                                    WHERE
                                        M.EmpresaID = @empresaId                                        
                                        AND M.Situacao = 1
                                        AND M.Emissao BETWEEN @dataInicio and @dataFim  
                                    GROUP BY
                                        CAST(M.Emissao AS DATE)";

            return context.Database.SqlQuery<MetaProjecaoRetornoViewModel>(sql, new SqlParameter("@empresaId", empresaId), new SqlParameter("@dataInicio", dataInicio), new SqlParameter("@dataFim", dataFim)).ToList();
        }

        /// <summary>
        /// Builds one result row per planned date, each holding one sub-item per name. SubGrupo of
        /// the first planned item picks the name: the store name (0), ModalidadeNome (1) or the
        /// fixed name Geral (2). The planned list must not be empty, each item needs Data, and for
        /// 0 each needs Estabelecimento loaded. Actuals matching date and name add to Realizado,
        /// and each name in parametros that is missing from a row then gets a sub-item with its
        /// planned value.
        /// </summary>
        public MetaProjecaoResultadoViewModel CalculaEstabelecimentoModalidadeDias(List<MetaProjecaoItem> planejados, List<MetaProjecaoRetornoViewModel> realizados, List<string> parametros)
        {
            var retornoViewModel = new MetaProjecaoResultadoViewModel();
            var subGrupo = planejados.FirstOrDefault().MetaProjecao.SubGrupo;

            // Set for each matched actual row, and for each store filled in below, to the days
            // left in the month of its planned date. It serves as the count of days still to
            // project.
            int qtdDias = 0;
            // Dates are processed in order so that, when a date is handled, the earlier dates are
            // already in Itens and can be summed into the running trend.
            foreach (var planejado in planejados.OrderBy(o => o.Data.Value))
            {
                // Several planned items can share a date, one per store or modality, and they all
                // go into the same result row.
                var item = retornoViewModel.Itens.FirstOrDefault(f => f.Data == planejado.Data.Value);

                if (item == null)
                    item = new MetaProjecaoResultadoItemViewModel();

                List<MetaProjecaoRetornoViewModel> _realizados = new List<MetaProjecaoRetornoViewModel>();

                string nomeCondicao = "";
                if (subGrupo == 0)
                {
                    nomeCondicao = planejado.Estabelecimento.Nome;
                    _realizados = realizados.Where(w => w.Data.Date == planejado.Data.Value && w.Nome == nomeCondicao).ToList();
                }
                else if (subGrupo == 1)
                {
                    nomeCondicao = planejado.ModalidadeNome;
                    _realizados = realizados.Where(w => w.Data.Date == planejado.Data.Value && w.Nome == nomeCondicao).ToList();
                }
                else if (subGrupo == 2)
                {
                    nomeCondicao = "Geral";
                    _realizados = realizados.Where(w => w.Data.Date == planejado.Data.Value).ToList();
                }

                var y = planejado.Data.Value.Year;
                var m = planejado.Data.Value.Month;

                var dia = DateTime.DaysInMonth(y, m);

                // Before the first match, qtdDias holds the full month length; each match below
                // overwrites it.
                if (qtdDias == 0)
                    qtdDias = dia;

                foreach (var realizado in _realizados)
                {
                    var sub = item.SubItens.FirstOrDefault(f => f.Nome == nomeCondicao);

                    if (sub == null)
                        sub = new MetaProjecaoResultadoSubItemViewModel();

                    sub.Planejado = planejado.Valor;
                    sub.Realizado += realizado.Total;
                    // Days left after the planned date. Example: the 10th of a 30-day month leaves
                    // 20.
                    qtdDias = dia - planejado.Data.Value.Day;

                    int month = DateTime.Now.Month;
                    int monthDoCadastro = planejado.Data.Value.Month;

                    int year = DateTime.Now.Year;
                    int yearDoCadastro = planejado.Data.Value.Year;

                    int diasUltimoMes = 0;
                    // If the planned month is the current month, only the days so far count, e.g.
                    // 10 on the 10th. Any other month uses its whole length. A 10-day count in a
                    // 30-day month scales the actuals by 3.
                    if (year == yearDoCadastro && month == monthDoCadastro)
                        diasUltimoMes = Convert.ToInt32(DateTime.Today.ToString("dd"));
                    else
                        diasUltimoMes = DateTime.DaysInMonth(yearDoCadastro, monthDoCadastro);

                    sub.TotalVenda = realizado.Total ;

                    // Linear month projection. With 3000 sold after 10 days of a 30-day month:
                    // 3000 / 10 * 30 = 9000, and against a plan of 10000, TendenciaPercentual =
                    // 90.00. Tendencia is replaced further down, so this value only feeds the
                    // percentage. A zero plan gives a percentage of 0.
                    sub.Tendencia = (sub.Realizado / diasUltimoMes) * (DateTime.DaysInMonth(planejado.Data.Value.Year, planejado.Data.Value.Month));
                    sub.TendenciaPercentual = sub.Planejado != 0 ? decimal.Round((sub.Tendencia / sub.Planejado * 100), 2) : 0;
                    // Applies the same linear scaling to TotalVenda, which holds only the total of
                    // the latest matched row.
                    sub.TendenciaFaturamento  = (  sub.TotalVenda / diasUltimoMes) * (DateTime.DaysInMonth(planejado.Data.Value.Year, planejado.Data.Value.Month));

                    decimal totalRealizados = 0;
                    // Adds this name's actuals of the earlier dates to the current row.
                    if(retornoViewModel.Itens != null && retornoViewModel.Itens.Count() > 0)
                        totalRealizados = retornoViewModel.Itens.Where(x => x.Data < planejado.Data.Value).Sum(x => x.SubItens.Where(s => s.Nome == nomeCondicao).Sum(s => s.Realizado)) + sub.Realizado;



                    if (retornoViewModel.Itens != null && retornoViewModel.Itens.Count() > 0)
                    {
                        // Running trend: the actuals so far are divided by the number of dates up
                        // to and including this one, multiplied by the days left, and added back.
                        // Example: three dates with 300 in total and 20 days left give 300 / 3 *
                        // 20 + 300 = 2300. The divisor counts every earlier row, whatever names it
                        // holds.
                        totalRealizados = (totalRealizados / (retornoViewModel.Itens.Count(x => x.Data < planejado.Data.Value) + 1) * qtdDias) + totalRealizados;
                    }
                    else
                    {
                        // When no row exists yet, the first date's actuals are taken as the daily
                        // rate. Example: 100 with 29 days left gives 100 * 29 + 100 = 3000.
                        totalRealizados = (sub.Realizado * qtdDias) + sub.Realizado;
                    }

                    sub.Tendencia = totalRealizados; 

                    // A new sub-item has no name yet. Naming it and adding it once makes later
                    // actuals for the same name add into this same sub-item.
                    if (String.IsNullOrEmpty(sub.Nome))
                    {
                        sub.Nome = nomeCondicao;
                        item.SubItens.Add(sub);
                    }
                }

                // A result row still holding DateTime.MinValue was created in this iteration. It
                // is dated and added once, even when no actuals matched, so every planned date
                // appears in the result.
                if (item.Data == DateTime.MinValue)
                {
                    item.Data = planejado.Data.Value;
                    retornoViewModel.Itens.Add(item);
                }
            }

            // Second pass: each name in parametros that got no actuals on a date is added with its
            // planned value, so each row lists the same names. If no planned item exists for that
            // date and name, pp is null and the access throws.
            foreach (var item in retornoViewModel.Itens)
            {
                foreach (var parametro in parametros)
                {
                    if (!item.SubItens.Any(a => a.Nome == parametro))
                    {
                        var n = new MetaProjecaoResultadoSubItemViewModel();
                        n.Nome = parametro;
                       
                        if (subGrupo == 0)
                        {
                            var pp = planejados.FirstOrDefault(f => f.Data.Value.Date == item.Data && f.Estabelecimento.Nome == parametro);
                            n.Planejado = pp.Valor;

                            // For stores, the fill-in trend uses the days left after this date,
                            // and it uses the planned date's day of month as the elapsed days.
                            qtdDias = DateTime.DaysInMonth(item.Data.Year, item.Data.Month) - item.Data.Day;

                            int diasUltimoMes = 0;
                            diasUltimoMes = Convert.ToInt32(pp.Data.Value.ToString("dd"));

                            decimal totalRealizados = 0;
                            totalRealizados = retornoViewModel.Itens.Where(x => x.Data < item.Data).Sum(x => x.SubItens.Where(s => s.Nome == parametro).Sum(s => s.Realizado)) + n.Realizado;

                            if (retornoViewModel.Itens != null && retornoViewModel.Itens.Count() > 0)
                            { 
                                // Example: 500 from earlier dates on the 5th of a 30-day month
                                // gives 500 / 5 * 25 + 500 = 3000. Modality and Geral fill-ins get
                                // only a planned value and no trend.
                                totalRealizados = (totalRealizados / diasUltimoMes * qtdDias) + totalRealizados;
                            }
                            else
                            { 
                                totalRealizados = (n.Realizado * qtdDias) + n.Realizado;
                            }

                            n.Tendencia = totalRealizados;
                        }
                        else if (subGrupo == 1)
                        {
                            var pp = planejados.FirstOrDefault(f => f.Data.Value.Date == item.Data && f.ModalidadeNome == parametro);
                            n.Planejado = pp.Valor;
                        }
                        else if (subGrupo == 2)
                        {
                            var pp = planejados.FirstOrDefault(f => f.Data.Value.Date == item.Data);
                            n.Planejado = pp.Valor;
                        }
                        item.SubItens.Add(n);
                    }
                }

                // Sub-items are sorted by name so that the same names line up across rows.
                item.SubItens = item.SubItens.OrderBy(o => o.Nome).ToList();
            }

            return retornoViewModel;
        }

        /// <summary>
        /// Weekday variant: each planned item carries a weekday in Tipo, and an actual counts
        /// toward it when its date's DayOfWeek cast to byte (Sunday 0 through Saturday 6) equals
        /// that value. All weeks in the range add up into one sub-item per name, and no trend is
        /// computed. Only SubGrupo 0 and 1 match any actuals.
        /// </summary>
        public MetaProjecaoResultadoViewModel CalculaEstabelecimentoModalidadeDiasSemana(List<MetaProjecaoItem> planejados, List<MetaProjecaoRetornoViewModel> realizados, List<string> parametros)
        {
            var retornoViewModel = new MetaProjecaoResultadoViewModel();
            var subGrupo = planejados.FirstOrDefault().MetaProjecao.SubGrupo;

            foreach (var planejado in planejados.OrderBy(o => o.Tipo))
            {
                var item = retornoViewModel.Itens.FirstOrDefault(f => f.Tipo == planejado.Tipo);

                if (item == null)
                {
                    item = new MetaProjecaoResultadoItemViewModel();
                    // Novo marks a row created in this iteration, so the row is added to Itens
                    // only once, after its actuals are summed.
                    item.Novo = true;
                }
                else
                {
                    item.Novo = false;
                }

                List<MetaProjecaoRetornoViewModel> _realizados = new List<MetaProjecaoRetornoViewModel>();

                string nomeCondicao = "";
                if (subGrupo == 0)
                {
                    nomeCondicao = planejado.Estabelecimento.Nome;
                    _realizados = realizados.Where(w => (byte)w.Data.DayOfWeek == planejado.Tipo && w.Nome == nomeCondicao).ToList();
                }
                else if (subGrupo == 1)
                {
                    nomeCondicao = planejado.ModalidadeNome;
                    _realizados = realizados.Where(w => (byte)w.Data.DayOfWeek == planejado.Tipo && w.Nome == nomeCondicao).ToList();
                }

                // Soma todos os dias da semana que aconteceram
                foreach (var realizado in _realizados)
                {
                    var sub = item.SubItens.FirstOrDefault(f => f.Nome == nomeCondicao);

                    if (sub == null)
                        sub = new MetaProjecaoResultadoSubItemViewModel();

                    sub.Planejado = planejado.Valor;
                    sub.Realizado += realizado.Total;

                    if (String.IsNullOrEmpty(sub.Nome))
                    {
                        sub.Nome = nomeCondicao;

                        item.SubItens.Add(sub);
                    }
                }

                if (item.Novo)
                {
                    item.Tipo = planejado.Tipo;
                    item.Nome = planejado.DiaSemana;
                    retornoViewModel.Itens.Add(item);
                }
            }

            foreach (var item in retornoViewModel.Itens)
            {
                foreach (var parametro in parametros)
                {
                    // A name with no actuals for a weekday gets a sub-item holding only the
                    // planned value. For SubGrupo 0 or 1 a missing planned item throws, and any
                    // other SubGrupo leaves Planejado at its default.
                    if (!item.SubItens.Any(a => a.Nome == parametro))
                    {
                        var n = new MetaProjecaoResultadoSubItemViewModel();
                        n.Nome = parametro;

                        if (subGrupo == 0)
                        {
                            var pp = planejados.FirstOrDefault(f => f.Tipo == item.Tipo && f.Estabelecimento.Nome == parametro);
                            n.Planejado = pp.Valor;
                        }
                        else if (subGrupo == 1)
                        {
                            var pp = planejados.FirstOrDefault(f => f.Tipo == item.Tipo && f.ModalidadeNome == parametro);
                            n.Planejado = pp.Valor;
                        }
                        item.SubItens.Add(n);
                    }
                }

                item.SubItens = item.SubItens.OrderBy(o => o.Nome).ToList();
            }

            return retornoViewModel;
        }

        /// <summary>
        /// Per-period variant: it reads the planned items from the model, groups the results by
        /// store name and gives each month label its own sub-item. Detalhe sets the label and
        /// Filtro decides how Tendencia is derived. A store row is added only once an actual
        /// matches it, so stores without actuals do not appear.
        /// </summary>
        public MetaProjecaoResultadoViewModel CalculaEstabelecimentoCompetencia(MetaProjecao metaProjecao, List<MetaProjecaoRetornoViewModel> realizados, List<string> parametros)
        {
            List<MetaProjecaoItem> planejados = metaProjecao.MetaProjecaoItem.ToList();
            var retornoViewModel = new MetaProjecaoResultadoViewModel();
            var subGrupo = planejados.FirstOrDefault().MetaProjecao.SubGrupo;

            foreach (var planejado in planejados.OrderBy(o => o.Tipo))
            {
                var item = retornoViewModel.Itens.FirstOrDefault(f => f.Nome == planejado.Estabelecimento.Nome);

                if (item == null)
                {
                    item = new MetaProjecaoResultadoItemViewModel();
                    item.Novo = true;
                }
                else
                {
                    item.Novo = false;
                }

                List<MetaProjecaoRetornoViewModel> _realizados = new List<MetaProjecaoRetornoViewModel>();

                string nomeCondicao = "";
                if (subGrupo == 0)
                {
                    nomeCondicao = planejado.Estabelecimento.Nome;

                    if(metaProjecao.Detalhe == (byte)Enumerador.dbo.MetaProjecaoDetalhar.MensalFiltroDia)
                    {
                        nomeCondicao = planejado.Data.Value.ToString("MM/yyyy");
                    }

                    // For stores, an actual counts when its Data falls in the same month and year
                    // as the planned date and its name equals the store name. The Detalhe switch
                    // above changes only nomeCondicao, not this match.
                    _realizados = realizados.Where(w => w.Data.ToString("MM/yyyy") == planejado.Data.Value.ToString("MM/yyyy") && w.Nome ==  planejado.Estabelecimento.Nome).ToList();
                }
                else if (subGrupo == 1)
                {
                    nomeCondicao = planejado.ModalidadeNome;
                    // For modalities the match is by weekday instead, as in the weekday variant.
                    _realizados = realizados.Where(w => (byte)w.Data.DayOfWeek == planejado.Tipo && w.Nome == nomeCondicao).ToList();
                }

                foreach (var realizado in _realizados)
                {
                    var nomeX = realizado.Nome;
                    var sub = item.SubItens.FirstOrDefault(f => f.Nome == nomeX);

                    if (sub == null)
                        sub = new MetaProjecaoResultadoSubItemViewModel();

                    sub.Planejado = planejado.Valor;
                    sub.Realizado += realizado.Total;

                    int month = DateTime.Now.Month;
                    int monthDoCadastro = planejado.Data.Value.Month;

                    int year = DateTime.Now.Year;
                    int yearDoCadastro = planejado.Data.Value.Year;

                    int diasUltimoMes = 0;
                    if (year == yearDoCadastro && month == monthDoCadastro)
                        diasUltimoMes = Convert.ToInt32(DateTime.Today.ToString("dd"));
                    else
                        diasUltimoMes = DateTime.DaysInMonth(yearDoCadastro, monthDoCadastro);

                    sub.TotalVenda = realizado.TotalVenda;

                    // Linear month projection, as in the daily variant: with 1000 so far on the
                    // 10th of a current 30-day month, the trend is 3000. Attendance and billing
                    // are scaled the same way.
                    sub.Tendencia = sub.Realizado / diasUltimoMes * DateTime.DaysInMonth(planejado.Data.Value.Year, planejado.Data.Value.Month);
                    sub.TendenciaPercentual = sub.Planejado != 0 ? decimal.Round((sub.Tendencia / sub.Planejado * 100), 2) : 0;
                    // Of the query forms above, only Ticket_Medio selects TotalAtendimento.
                    sub.TendenciaAtendimento = (realizado.TotalAtendimento / diasUltimoMes) * DateTime.DaysInMonth(planejado.Data.Value.Year, planejado.Data.Value.Month);
                    sub.TendenciaFaturamento = (realizado.TotalVenda / diasUltimoMes) * DateTime.DaysInMonth(planejado.Data.Value.Year, planejado.Data.Value.Month);

                    if (metaProjecao.Filtro == (byte)Enumerador.dbo.MetaProjecaoFiltro.Ticket_Medio)
                    {
                        // For Ticket_Medio, the trend is projected billing divided by projected
                        // attendance. Both use the same scale factor, so up to rounding this
                        // equals TotalVenda / TotalAtendimento of the matched row; 3000 over 30
                        // gives 100.
                        sub.Tendencia = sub.TendenciaFaturamento / sub.TendenciaAtendimento;
                    }

                    if (String.IsNullOrEmpty(sub.Nome))
                    {
                        // With MensalFiltroDia, the month label is followed by a space and the
                        // description of the model's Filtro.
                        if (metaProjecao.Detalhe == (byte)Enumerador.dbo.MetaProjecaoDetalhar.MensalFiltroDia)
                        {
                            sub.Nome = realizado.Data.ToString("MM/yyyy") + " " + GenericEnum<Enumerador.dbo.MetaProjecaoFiltro>.GetDescription((int)metaProjecao.Filtro);
                        }
                        else
                        {
                            sub.Nome = realizado.Data.ToString("MM/yyyy");
                        }

                        item.SubItens.Add(sub);
                    }

                    // The row is named after the actual's name and added on the first match only.
                    // Novo is then cleared so that later matches reuse the row.
                    if (item.Novo)
                    {
                        item.Tipo = planejado.Tipo;
                        item.Nome = nomeX;
                        item.Novo = false;
                        retornoViewModel.Itens.Add(item);
                    }
                }
            }

            return retornoViewModel;
        }

        /// <summary>
        /// Compares the planned value of each plan account with a result computed in the database,
        /// one query per store. SubGrupo 2 runs a single pass under id 0, named Geral, with no
        /// store filter. Otherwise each distinct EstabelecimentoID gets its own pass, so every
        /// planned item needs one. Results are merged by account code, and every pass uses the
        /// MetaProjecaoID of the first planned item.
        /// </summary>
        public MetaProjecaoResultadoViewModel CalculaPlanoConta(DateTime inicio, DateTime fim, List<MetaProjecaoItem> planejados, int empresaId)
        {
            MetaProjecaoResultadoViewModel retornoViewModel = new MetaProjecaoResultadoViewModel();
            var primeiro = planejados.FirstOrDefault();
            var subGrupo = planejados.FirstOrDefault().MetaProjecao.SubGrupo;

            List<long> estabelecimentoIds = new List<long>();

            if (subGrupo == 2)
            {
                estabelecimentoIds.Add(0);
            }
            else
            {
                estabelecimentoIds.AddRange(planejados.GroupBy(g => g.EstabelecimentoID.Value).Select(s => s.Key).ToList());
            }

            var dataInicio = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            var dataFim = fim.ToString("MM/dd/yyyy 23:59:59.997");

            // Faz tratamento para trazer cada estabelecimento de forma separada na consulta
            foreach (var estabelecimentoId in estabelecimentoIds)
            {
                // Id 0 sends an empty store text to the database functions and leaves out the
                // MetaProjecaoItem store condition. Any other id is sent as text and restricts the
                // items to that store.
                var estabelecimentoFiltro = estabelecimentoId == 0 ? "" : estabelecimentoId.ToString();
                var estabelecimentoFiltroMeta = estabelecimentoId == 0 ? "" : "AND MPI.EstabelecimentoID = @estabelecimentoId";

                var estabelecimentoNome = "Geral";

                if (estabelecimentoId > 0)
                {
                    // The store name comes from a planned item that has its store loaded. If none
                    // does, the sub-item keeps the name Geral.
                    var xxx = planejados.FirstOrDefault(f => f.Estabelecimento != null && f.EstabelecimentoID == estabelecimentoId);

                    if (xxx != null)
                    {
                        estabelecimentoNome = xxx.Estabelecimento.Nome;
                    }
                }

                // Non-analytic accounts (Analitica = 0) take their Resultado from
                // fn_PlanoContaResumo by code. Analytic accounts take X.Valor from
                // fn_PlanoContaValor, applied per row with a pattern made of the first 10 code
                // characters followed by %. OUTER APPLY keeps the account even when that function
                // returns no row.
                var sql = String.Format(@"SELECT
	                                        P.ID,	
	                                        P.Codigo,
	                                        P.Nome,	
	                                        MPI.Valor MetaProjecao,
	                                        CASE when P.Analitica = 0 then (select Valor from [Financeiro].[fn_PlanoContaResumo](@empresaId, 0, @dataInicio, @dataFim, @estabelecimento, 0, P.Codigo)) else X.Valor end Resultado
                                        FROM
	                                        MetaProjecaoItem MPI
	                                        INNER JOIN Financeiro.PlanoConta P ON P.ID = MPI.PlanoContaID
	                                        OUTER APPLY (select * from [Financeiro].[fn_PlanoContaValor](@empresaId, 0, @dataInicio, @dataFim, @estabelecimento, 0, 0, Substring(P.Codigo, 1, 10)+'%', P.ID)) X
                                        WHERE
	                                        P.EmpresaID = @empresaId
	                                        AND P.Status = 0
	                                        AND MPI.MetaProjecaoID = @metaProjecaoId
                                            {0}
                                        ORDER BY P.Codigo ", estabelecimentoFiltroMeta);

                var result = context.Database.SqlQuery<MetaProjecaoRetornoPlanoContaViewModel>(sql,
                    new SqlParameter("@empresaId", empresaId),
                    new SqlParameter("@dataInicio", dataInicio),
                    new SqlParameter("@dataFim", dataFim),
                    new SqlParameter("@estabelecimento", estabelecimentoFiltro),
                    new SqlParameter("@metaProjecaoId", primeiro.MetaProjecaoID),
                    new SqlParameter("@estabelecimentoId", estabelecimentoId)).ToList();

                foreach (var planejado in result)
                {
                    // Rows from each store pass are merged by account code, so an account planned
                    // for three stores ends up as one row with three sub-items.
                    var item = retornoViewModel.Itens.FirstOrDefault(f => f.Codigo == planejado.Codigo);

                    if (item == null)
                    {
                        item = new MetaProjecaoResultadoItemViewModel();
                    }

                    var sub = new MetaProjecaoResultadoSubItemViewModel();
                    sub.Nome = estabelecimentoNome;
                    sub.Planejado = planejado.MetaProjecao;
                    sub.Realizado = planejado.Resultado;
                    item.SubItens.Add(sub);

                    // An empty Nome marks a row created in this pass. It takes the account's code
                    // and name and is added once.
                    if (String.IsNullOrEmpty(item.Nome))
                    {
                        item.Codigo = planejado.Codigo;
                        item.Nome = planejado.Nome;
                        retornoViewModel.Itens.Add(item);
                    }
                }
            }

            return retornoViewModel;
        }

        #endregion
    }
}
