/*
 * Stores, searches and drives production orders through the EF context inherited from
 * GenericRepository. The search methods build raw SQL text from a filter view model and map the
 * columns by name onto view models. Salvar creates or edits an order inside a database transaction
 * and numbers new orders according to the company's PainelControle. The status methods move
 * Situacao between Planejado, SeparacaoMateriaPrima, EmProducao, Pausado, Cancelado, Finalizado
 * and Estornado, and add a history line for each step. Cancelar, Finalizar and Estornar also post
 * stock movements and ledger entries, commit, and then send the order's stock rows to the cash
 * registers when the panel enables it.
 */
using Models;
using Models.Configuracao;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using System.Data.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using ViewModels.Manufatura;
using Models.Manufatura;
using Models.Estoque;
using Models.Seguranca;
using Repository.dbo;
using ViewModels.Estoque;
using System.Transactions;
using Repository.Financeiro;
using Repository.Configuracao;
using Repository.Movimentacao;
using ViewModels.Financeiro;
using Repository.Seguranca;
using Feature.Business.Manufatura;
using ViewModels.Configuracao;

namespace Repository.Manufatura
{
    /// <summary>
    /// Keeps no state of its own beyond the inherited context. Each repository created inside a
    /// method here receives that same context. Those created before a commit therefore fall under
    /// the transaction opened by Salvar, Cancelar, BaixaEstoqueManual, Finalizar or Estornar.
    /// Entities tracked by one call stay tracked for later calls that share the context.
    /// </summary>
    public class OrdemProducaoRepository : GenericRepository<OrdemProducao>
    {
        /// <summary>
        /// The base class keeps the context passed here, and the queries below run through it.
        /// </summary>
        public OrdemProducaoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Counts the company's orders and adds one, so a company with 41 orders gets 42. The count
        /// ignores the Numero column and the establishment, so it reflects how many rows exist for
        /// the company, not the highest number issued. Salvar turns the result into text for new
        /// orders under sequential numbering, or when the company has no manufacturing panel.
        /// </summary>
        public int GetUltimoNumero(int empresaId)
        {
            return context.OrdemProducao.AsNoTracking().Where(c => c.EmpresaID == empresaId).Count() + 1;
        }

        /// <summary>
        /// Counts order item rows, not orders, whose item carries the given IdentificadorLote
        /// within the company, and adds one. Example: three existing item rows for identifier X
        /// give 4. An order holding two items with that identifier therefore advances later counts
        /// by two once it is stored.
        /// </summary>
        public int GetUltimoNumeroPorProdutoIdentificacao(int empresaId, string identificacao)
        {
            return context.OrdemProducaoItem.AsNoTracking().Where(c => c.OrdemProducao.EmpresaID == empresaId && c.Item.IdentificadorLote == identificacao).Count() + 1;
        }

        /// <summary>
        /// Returns one row per order of the user's company and establishment that matches the
        /// period and the optional filters. The WHERE text is built in pieces: the period clause
        /// comes first, then each optional condition with a leading AND. The whole string is placed
        /// after the fixed company and establishment conditions.
        /// </summary>
        public List<OrdemProducaoViewModel> Pesquisa(OrdemProducaoFiltroViewModel filtros, Usuario usuario)
        {
            // Convert.ToDateTime parses the filter text with the current culture. Both bounds are
            // then written month first with explicit times, so the start day is covered from
            // midnight and the end day up to its last moment. The .997 ending stays inside the end
            // day for a SQL Server datetime column, which stores fractions in steps of about three
            // milliseconds and would round .999 up to the following midnight.
            var inicio = Convert.ToDateTime(filtros.Inicio).ToString("MM/dd/yyyy 00:00:00.000");
            var fim = Convert.ToDateTime(filtros.Fim).ToString("MM/dd/yyyy 23:59:59.997");

            var filtro = "";

            // TipoPeriodo chooses the date column for the range: 0 Emissao, 1 Inclusao, 2 Inicio,
            // 3 PrevisaoConclusao, 4 Conclusao. Every condition appended after this begins with
            // AND, so the finished WHERE is well formed only when one of these five values
            // supplied the period clause.
            if (filtros.TipoPeriodo == 0)
                filtro = $" OP.Emissao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 1)
                filtro = $" OP.Inclusao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 2)
                filtro = $" OP.Inicio BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 3)
                filtro = $" OP.PrevisaoConclusao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 4)
                filtro = $" OP.Conclusao BETWEEN '{inicio}' AND '{fim}' ";


            // NumeroPedido is the only free-text filter, and it goes through SQLInjection.GetValor
            // before it is concatenated. The area, priority, situation and type filters are
            // numbers and are appended directly.
            if (!string.IsNullOrEmpty(filtros.NumeroPedido))
            {
                filtro += " AND OP.NumeroPedido = " + Infra.Security.SQLInjection.GetValor(filtros.NumeroPedido);
            }

            // Area and priority filter only for positive ids; 0 or less means any.
            if (filtros.AreaId > 0)
            {
                filtro += " AND OP.ManufaturaAreaID = " + filtros.AreaId;
            }

            if (filtros.PrioridadeId > 0)
            {
                filtro += " AND OP.ManufaturaPrioridadeID = " + filtros.PrioridadeId;
            }

            // For Situacao and Tipo, the value 10 means no filter; any other value, 0 included,
            // adds an equality condition. Example: Situacao 10 with Tipo 0 returns orders in every
            // situation, but only of type 0.
            if (filtros.Situacao != 10)
            {
                filtro += " AND OP.Situacao = " + filtros.Situacao;
            }

            if (filtros.Tipo != 10)
            {
                filtro += " AND OP.Tipo = " + filtros.Tipo;
            }

            // The INNER JOINs leave out orders that lack an area, a priority or a responsible
            // person (ColaboradorID). The LEFT JOIN keeps orders without a customer and returns
            // PessoaNome as NULL. Aliases such as AreaNome, PrioridadeNome and ResponsavelApelido
            // are how the columns reach OrdemProducaoViewModel, so renaming one on either side
            // drops that value.
            string query = string.Format(@"SELECT
	                                    OP.ID, OP.Tipo, OP.Inclusao, OP.Emissao, OP.PrevisaoConclusao,
	                                    OP.Inicio, OP.Conclusao, OP.Situacao, OP.Numero,
	                                    MA.Nome AreaNome, MP.Nome PrioridadeNome,
	                                    P.Nome PessoaNome, OP.Observacao,
	                                    OP.NumeroPedido,
                                        R.Nome ResponsavelNome, R.Apelido ResponsavelApelido
                                    FROM
	                                    Manufatura.OrdemProducao OP
	                                    INNER JOIN Manufatura.ManufaturaArea MA ON OP.ManufaturaAreaID = MA.ID
	                                    INNER JOIN Manufatura.ManufaturaPrioridade MP ON OP.ManufaturaPrioridadeID = MP.ID
	                                    LEFT JOIN Pessoa P ON OP.PessoaID = P.ID 
                                        INNER JOIN Pessoa R ON OP.ColaboradorID = R.ID 
                                    WHERE
	                                    OP.EmpresaID = {0} AND OP.EstabelecimentoID = {1} AND {2}", usuario.EmpresaID, usuario.EstabelecimentoID, filtro);
            // SqlQuery runs the text as given and fills the view model by column name. ToList
            // executes it here, so the caller receives a materialised list and no open query.
            return context.Database.SqlQuery<OrdemProducaoViewModel>(query).ToList();
        }


        /// <summary>
        /// Returns one row per order item, with planned quantity and item data, for orders in the
        /// period. Unlike Pesquisa, only the company condition scopes the query, so items from
        /// every establishment of the company are returned. Customer and responsible person come
        /// through LEFT JOINs and may be NULL.
        /// </summary>
        public List<OrdemProducaoProdutoViewModel> PesquisaProduto(OrdemProducaoFiltroViewModel filtros, Usuario usuario)
        {
            // Uses the same day bounds as Pesquisa: inclusive from midnight of the start day to
            // .997 of the end day.
            var inicio = Convert.ToDateTime(filtros.Inicio).ToString("MM/dd/yyyy 00:00:00.000");
            var fim = Convert.ToDateTime(filtros.Fim).ToString("MM/dd/yyyy 23:59:59.997");

            var filtro = "";

            // The period column is chosen as in Pesquisa. The AND clauses below rely on one of
            // these five values having set it.
            if (filtros.TipoPeriodo == 0)
                filtro = $" OP.Emissao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 1)
                filtro = $" OP.Inclusao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 2)
                filtro = $" OP.Inicio BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 3)
                filtro = $" OP.PrevisaoConclusao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 4)
                filtro = $" OP.Conclusao BETWEEN '{inicio}' AND '{fim}' ";


            if (!string.IsNullOrEmpty(filtros.NumeroPedido))
            {
                filtro += " AND OP.NumeroPedido = " + Infra.Security.SQLInjection.GetValor(filtros.NumeroPedido);
            }

            if (filtros.AreaId > 0)
            {
                filtro += " AND OP.ManufaturaAreaID = " + filtros.AreaId;
            }

            if (filtros.PrioridadeId > 0)
            {
                filtro += " AND OP.ManufaturaPrioridadeID = " + filtros.PrioridadeId;
            }

            if (filtros.Situacao > 10)
            {
                filtro += " AND OP.Situacao = " + filtros.Situacao;
            }

            // Tipo follows Pesquisa: 10 means any type.
            if (filtros.Tipo != 10)
            {
                filtro += " AND OP.Tipo = " + filtros.Tipo;
            }

            // The query starts from OrdemProducaoItem, so an order with three items yields three
            // rows, each repeating the order's dates, number and names.
            string query = string.Format(@"SELECT
	                                    OP.Emissao, OP.PrevisaoConclusao,
	                                    OP.Inicio, OP.Conclusao, OP.Situacao, 
                                        OPI.QdePlanejada, I.Codigo, I.Nome, I.QuantidadeFracionada,
                                        OP.Numero, OP.NumeroPedido , P.Nome PessoaNome, C.Nome ColaboradorNome
                                    FROM
                                        Manufatura.OrdemProducaoItem OPI
	                                    INNER JOIN Manufatura.OrdemProducao OP ON OPI.OrdemProducaoID = OP.ID
	                                    INNER JOIN Movimentacao.Item I ON OPI.ItemID = I.ID	   
                                        LEFT JOIN dbo.Pessoa C ON OP.ColaboradorID = C.ID
                                        LEFT JOIN dbo.Pessoa P ON OP.PessoaID = P.ID
                                    WHERE
	                                    OP.EmpresaID = {0} AND {1}", usuario.EmpresaID, filtro);
            return context.Database.SqlQuery<OrdemProducaoProdutoViewModel>(query).ToList();
        }

        /// <summary>
        /// Summarises finished production by item. Completed and planned quantities are summed per
        /// item code, name, fraction flag and conclusion value, then ordered by conclusion and item
        /// name. Only the company condition scopes it, and the request's Situacao, Tipo and
        /// NumeroPedido are not used here.
        /// </summary>
        public List<OrdemProducaoProdutoViewModel> PesquisaMapaProducao(OrdemProducaoFiltroViewModel filtros, Usuario usuario)
        {
            var inicio = Convert.ToDateTime(filtros.Inicio).ToString("MM/dd/yyyy 00:00:00.000");
            var fim = Convert.ToDateTime(filtros.Fim).ToString("MM/dd/yyyy 23:59:59.997");

            var filtro = "";

            if (filtros.TipoPeriodo == 0)
                filtro = $" OP.Emissao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 1)
                filtro = $" OP.Inclusao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 2)
                filtro = $" OP.Inicio BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 3)
                filtro = $" OP.PrevisaoConclusao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 4)
                filtro = $" OP.Conclusao BETWEEN '{inicio}' AND '{fim}' ";

            // The situation is fixed to Finalizado, so the map counts only finished orders
            // whatever the request asks for.
            filtro += $" AND OP.Situacao = " + Convert.ToInt32(Enumerador.Manufatura.OrdemProducaoSituacao.Finalizado);

            if (filtros.AreaId > 0)
            {
                filtro += " AND OP.ManufaturaAreaID = " + filtros.AreaId;
            }

            if (filtros.PrioridadeId > 0)
            {
                filtro += " AND OP.ManufaturaPrioridadeID = " + filtros.PrioridadeId;
            }

            // CategoriaId filters the joined item table; zero or a negative value keeps every
            // category.
            if (filtros.CategoriaId > 0)
            {
                filtro += " AND I.CategoriaID = " + filtros.CategoriaId;
            }

            // Grouping includes OP.Conclusao, which carries both date and time, so two orders of
            // the same item finished at different moments stay on separate rows. Example: orders
            // concluding 10 and 5 units of one item at the same instant give a single row with
            // QdeConcluida 15. If they conclude a minute apart, they give two rows of 10 and 5.
            string query = string.Format(@"SELECT
	                                    I.Codigo, I.Nome, 
	                                    I.QuantidadeFracionada,
	                                    SUM(OPI.QdeConcluida) QdeConcluida,
                                        SUM(OPI.QdePlanejada) QdePlanejada,
                                        OP.Conclusao
                                    FROM
                                        Manufatura.OrdemProducaoItem OPI
	                                    INNER JOIN Manufatura.OrdemProducao OP ON OPI.OrdemProducaoID = OP.ID
	                                    INNER JOIN Movimentacao.Item I ON OPI.ItemID = I.ID	 
                                    WHERE
	                                    OP.EmpresaID = {0} AND {1} 
                                    GROUP BY 
                                        I.Codigo, I.Nome, I.QuantidadeFracionada, OP.Conclusao
                                    ORDER BY
                                        OP.Conclusao, I.Nome", usuario.EmpresaID, filtro);
            return context.Database.SqlQuery<OrdemProducaoProdutoViewModel>(query).ToList();
        }


        /// <summary>
        /// Lists orders of the user's company and establishment whose Inclusao falls in the range.
        /// A null Situacao returns every situation. Area and responsible person come from INNER
        /// JOINs, so orders missing either are left out.
        /// </summary>
        public List<OrdemProducaoProdutoViewModel.DashbordOrdemProducaoViewModel> GetDashboardSQL(DateTime Inicio, DateTime Fim, Usuario usuario, byte? Situacao = null)
        {
            // Only the date part of Inicio and Fim is used, because the bounds are rebuilt to
            // cover whole days.
            var inicio = Inicio.ToString("MM/dd/yyyy 00:00:00.000");
            var fim = Fim.ToString("MM/dd/yyyy 23:59:59.997");

            var filtro = String.Format(@" OP.Inclusao BETWEEN '{0}' AND '{1}' ", inicio, fim);
            if (Situacao.HasValue)
            {
                // The byte is concatenated as a number. Without a value, the clause stays the
                // inclusion range alone.
                filtro += " AND OP.Situacao = " + Situacao;
            }

            string query = string.Format(@"SELECT
                                            OP.ID, OP.Inclusao, OP.Emissao, OP.Numero,
                                            MA.ID AreaID, MA.Nome AreaNome, OP.ColaboradorID ResponsavelID,
                                            R.Nome ResponsavelNome, R.Apelido ResponsavelApelido
                                        FROM
	                                        Manufatura.OrdemProducao OP
	                                        INNER JOIN Manufatura.ManufaturaArea MA ON OP.ManufaturaAreaID = MA.ID
                                            INNER JOIN Pessoa R ON OP.ColaboradorID = R.ID
                                        WHERE
	                                    OP.EmpresaID = {0} AND OP.EstabelecimentoID = {1} AND {2}", usuario.EmpresaID, usuario.EstabelecimentoID, filtro);
            return context.Database.SqlQuery<OrdemProducaoProdutoViewModel.DashbordOrdemProducaoViewModel>(query).ToList();
        }

        /// <summary>
        /// Returns at most ten item rows, with planned and completed quantities, from orders in
        /// situation 3 of the user's company and establishment whose Inclusao is in the range. TOP
        /// counts joined item rows, so an order with four items fills four of the ten places. ORDER
        /// BY OP.ID DESC takes rows from the highest order ids first.
        /// </summary>
        public List<OrdemProducaoProdutoViewModel.DashbordOrdemProducaoViewModel> GetDashboardTabelaItensSQL(DateTime Inicio, DateTime Fim, Usuario usuario)
        {
            var inicio = Inicio.ToString("MM/dd/yyyy 00:00:00.000");
            var fim = Fim.ToString("MM/dd/yyyy 23:59:59.997");

            // This filter starts with AND because it follows the establishment condition directly
            // in the WHERE. In the other searches the period clause comes first.
            var filtro = String.Format(@" AND OP.Situacao = '{0}' ", 3);
            filtro += String.Format(@" AND OP.Inclusao BETWEEN '{0}' AND '{1}'", inicio, fim);

            string query = string.Format(@"SELECT TOP 10
	                                    OP.Inclusao, OP.Emissao, OP.Numero,
	                                    I.Codigo ItemCodigo, I.Nome ItemNome, OPI.QdePlanejada, OPI.QdeConcluida
                                        FROM
	                                        Manufatura.OrdemProducao OP
	                                        INNER JOIN Manufatura.OrdemProducaoItem OPI ON OP.ID = OPI.OrdemProducaoID
	                                        INNER JOIN Movimentacao.Item I ON OPI.ItemID = I.ID
                                        WHERE
	                                    OP.EmpresaID = {0} AND OP.EstabelecimentoID = {1} {2} ORDER BY OP.ID DESC", usuario.EmpresaID, usuario.EstabelecimentoID, filtro);
            return context.Database.SqlQuery<OrdemProducaoProdutoViewModel.DashbordOrdemProducaoViewModel>(query).ToList();
        }

        /// <summary>
        /// Creates an order when model.ID is 0 and otherwise updates the stored one, inside a
        /// database transaction. Success becomes true only after the commit. Failed validation,
        /// missing permission, a foreign company, a refused edit and caught exceptions all come
        /// back as Message with Success false. Every early return leaves the transaction
        /// uncommitted, so disposing it at the end of the using rolls back anything written.
        /// </summary>
        public GenericSimpleResult Salvar(OrdemProducao model, Usuario usuario)
        {
           GenericSimpleResult retorno = new GenericSimpleResult();

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The production model starts as Normal and takes the panel's Modelo when the
                    // company has a manufacturing panel. ValidaDadosParaSalvar receives that value
                    // together with the order, and its result decides whether saving continues.
                    var modelo = (byte)Enumerador.Manufatura.OrdemProducaoModelo.Normal;

                    // The company's panel and its manufacturing section are read once. They then
                    // drive the numbering scheme, whether new orders start in production, and
                    // whether started orders may still be edited.
                    var painel = context.PainelControle.Include(i => i.PainelControleManufatura).Where(f => f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                    if(painel != null && painel.PainelControleManufatura != null)
                    {
                        modelo = painel.PainelControleManufatura.Modelo;
                    }

                    GenericSimpleResult result = OrdemProducaoBusiness.ValidaDadosParaSalvar(model, modelo);

                    if (!result.Success)
                    {
                        retorno.Message = result.Message;
                        return retorno;
                    }

                    // Date and time arrive as separate strings and are joined with a space before
                    // Convert.ToDateTime parses them with the current culture. These assignments
                    // must happen before the edit branch, whose history messages print
                    // model.Emissao, model.Inicio and model.PrevisaoConclusao as the new values.
                    model.Emissao = Convert.ToDateTime(model.EmissaoData + " " + model.EmissaoHora);
                    model.Inicio = Convert.ToDateTime(model.InicioData + " " + model.InicioHora);
                    model.PrevisaoConclusao = Convert.ToDateTime(model.PrevisaoConclusaoData + " " + model.PrevisaoConclusaoHora);

                    // Permission is checked per branch against a route string with the user's
                    // permission group: Novo for creation and Editar for changes.
                    var repositoryAutorizacao = new Repository.Seguranca.AutorizacaoRepository(context);

                    // Audit values are filled only when unset, so a GUID or timestamps already on
                    // the model are kept.
                    if (model.GUID == Guid.Empty)
                        model.GUID = Guid.NewGuid();
                    if (model.Inclusao == DateTime.MinValue)
                        model.Inclusao = DateTime.Now;
                    if (model.Edicao == DateTime.MinValue)
                        model.Edicao = DateTime.Now;

                    if (model.ID == 0)
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/OrdemProducao/Novo", ""))
                        {
                            retorno.Message = "Atenção: Você não tem autorização para esta ação";
                            return retorno;
                        }

                        // New orders take their company and establishment from the user, whatever
                        // the model carried.
                        model.EmpresaID = usuario.EmpresaID;
                        model.EstabelecimentoID = usuario.EstabelecimentoID;

                        // Numbering of new orders: with no panel, no manufacturing section or the
                        // sequential mode, the number is the company's order count plus one. The
                        // other modes build it from the clock or from identifiers at save time. A
                        // LoteModelo value not handled below leaves Numero as the model supplied
                        // it.
                        if (painel == null || painel.PainelControleManufatura == null ||  painel.PainelControleManufatura.LoteModelo == (byte)Enumerador.Manufatura.OrdemProducaoLote.Sequencial)
                        {
                            model.Numero = GetUltimoNumero(model.EmpresaID).ToString();
                        }
                        else if (painel != null && painel.PainelControleManufatura != null)
                        {
                            // The responsible person's Codigo is followed by the eight digits
                            // ddMMyyyy. If no Pessoa matches ColaboradorID, the projection is
                            // null, the interpolation throws, and the catch returns the message.
                            if (painel.PainelControleManufatura.LoteModelo == (byte)Enumerador.Manufatura.OrdemProducaoLote.CodigoResponsavelDiaMesAno)
                            {
                                var identificacaoColaborador = context.Pessoa.Select(s => new { id = s.ID, identificacao = s.Codigo }).Where(f => f.id == model.ColaboradorID).FirstOrDefault();
                                model.Numero = $"{identificacaoColaborador.identificacao}{DateTime.Now.ToString("ddMMyyyy")}";
                            }
                            else if (painel.PainelControleManufatura.LoteModelo == (byte)Enumerador.Manufatura.OrdemProducaoLote.DiaMesAno)
                            {
                                // Eight digits of day, month and year, taken from the server
                                // clock.
                                model.Numero = DateTime.Now.ToString("ddMMyyyy");
                            }
                            else if (painel.PainelControleManufatura.LoteModelo == (byte)Enumerador.Manufatura.OrdemProducaoLote.HoraDiaMesAno)
                            {
                                // Two hour digits in 24-hour form come before day, month and year,
                                // ten digits in all.
                                model.Numero = DateTime.Now.ToString("HHddMMyyyy");
                            }
                            else if (painel.PainelControleManufatura.LoteModelo == (byte)Enumerador.Manufatura.OrdemProducaoLote.HoraMinutoDiaMesAno)
                            {
                                // Hour and minute come before day, month and year, twelve digits
                                // in all.
                                model.Numero = DateTime.Now.ToString("HHmmddMMyyyy");
                            }
                            else if (painel.PainelControleManufatura.LoteModelo == (byte)Enumerador.Manufatura.OrdemProducaoLote.IdentificadorProdutoSequencialAno)
                            {
                                // Numbering by product identifier uses the first item. Its
                                // IdentificadorLote, the count from
                                // GetUltimoNumeroPorProdutoIdentificacao and the current year are
                                // joined by hyphens. Example: identifier AB with four earlier item
                                // rows gives AB-5- followed by the four-digit year. An order
                                // without items leaves primeiroItem null, and the call ends in the
                                // catch.
                                var primeiroItem = model.OrdemProducaoItem.FirstOrDefault();

                                var primeiroItemEntity = primeiroItem.Item;

                                // A model built from submitted data may lack the Item navigation,
                                // so the item is loaded by ItemID within the user's company.
                                if (primeiroItemEntity == null)
                                {
                                    primeiroItemEntity = context.Item
                                        .Where(f => f.ID == primeiroItem.ItemID && f.EmpresaID == usuario.EmpresaID)
                                        .FirstOrDefault();
                                }

                                var numero = GetUltimoNumeroPorProdutoIdentificacao(model.EmpresaID, primeiroItemEntity.IdentificadorLote);

                                model.Numero = $"{primeiroItemEntity.IdentificadorLote}-{numero}-{DateTime.Now.Year}";
                            }
                        }

                        // With IniciarEmProducao set, new orders begin in EmProducao with a
                        // history line; otherwise they begin as Planejado. The history line is
                        // added to the order's own collection and is stored with it, so it needs
                        // no OrdemProducaoID.
                        if (painel != null && painel.PainelControleManufatura != null && painel.PainelControleManufatura.IniciarEmProducao)
                        {
                            model.Situacao = (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao;

                            OrdemProducaoHistorico ordemProducaoHistorico = new OrdemProducaoHistorico();
                            // PessoaID.Value throws when the user has no linked person, and the
                            // catch turns that into the returned message.
                            ordemProducaoHistorico.PessoaID = usuario.PessoaID.Value;
                            ordemProducaoHistorico.Inclusao = DateTime.Now;
                            ordemProducaoHistorico.Edicao = DateTime.Now;
                            ordemProducaoHistorico.GUID = Guid.NewGuid();
                            ordemProducaoHistorico.Descricao = "Iniciado a produção";
                            model.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                        }
                        else
                        {
                            model.Situacao = (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Planejado;
                        }


                        // The history, item, raw-material and resource rows of a new order receive
                        // the same audit defaults as the order before it is stored.
                        foreach (var item in model.OrdemProducaoHistorico)
                        {
                            if (item.GUID == Guid.Empty)
                                item.GUID = Guid.NewGuid();
                            if (item.Inclusao == DateTime.MinValue)
                                item.Inclusao = DateTime.Now;
                            if (item.Edicao == DateTime.MinValue)
                                item.Edicao = DateTime.Now;
                        }

                        foreach (var item in model.OrdemProducaoItem)
                        {
                            if (item.GUID == Guid.Empty)
                                item.GUID = Guid.NewGuid();
                            if (item.Inclusao == DateTime.MinValue)
                                item.Inclusao = DateTime.Now;
                            if (item.Edicao == DateTime.MinValue)
                                item.Edicao = DateTime.Now;
                        }

                        foreach (var item in model.OrdemProducaoMateriaPrima)
                        {
                            if (item.GUID == Guid.Empty)
                                item.GUID = Guid.NewGuid();
                            if (item.Inclusao == DateTime.MinValue)
                                item.Inclusao = DateTime.Now;
                            if (item.Edicao == DateTime.MinValue)
                                item.Edicao = DateTime.Now;
                        }

                        foreach (var item in model.OrdemProducaoRecurso)
                        {
                            if (item.GUID == Guid.Empty)
                                item.GUID = Guid.NewGuid();
                            if (item.Inclusao == DateTime.MinValue)
                                item.Inclusao = DateTime.Now;
                            if (item.Edicao == DateTime.MinValue)
                                item.Edicao = DateTime.Now;
                        }

                        // Novo, inherited from the base repository, receives the prepared model.
                        // The commit after both branches ends the transaction.
                        Novo(model, usuario);
                    }
                    else
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/OrdemProducao/Editar", ""))
                        {
                            retorno.Message = "Atenção: Você não tem autorização para esta ação";
                            return retorno;
                        }

                        // ObterPorId comes from the base class. A stored order that belongs to
                        // another company is reported as not found.
                        OrdemProducao entity = ObterPorId(model.ID);

                        if (entity.EmpresaID != usuario.EmpresaID)
                        {
                            retorno.Message = "Registro não encontrado";
                            return retorno;
                        }

                        // A stored order can be edited while it is Planejado. In any other
                        // situation it can be edited only when the manufacturing panel has
                        // EditarAposIniciar set.
                        if (entity.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Planejado)
                        {
                            if(painel == null || painel.PainelControleManufatura == null || painel.PainelControleManufatura.EditarAposIniciar == false)
                            {
                                retorno.Message = "Só pode editar caso a situação esteja planejado";
                                return retorno;
                            }
                        }

                        // Only the header fields below are copied. Numero, Situacao, EmpresaID,
                        // GUID and Inclusao of the stored order keep their values.
                        entity.EstabelecimentoID = model.EstabelecimentoID;
                        entity.Tipo = model.Tipo;
                        entity.CustoTotal = model.CustoTotal;
                        entity.CustoTotalProduto = model.CustoTotalProduto;
                        entity.CustoTotalRecurso = model.CustoTotalRecurso;

                        // Change detection compares text. The stored value is formatted with the
                        // current culture's short date and as HH:mm, then compared with the
                        // submitted strings. On a difference, a history line with old and new
                        // values in dd/MM/yyyy HH:mm is added. Only then is the field overwritten,
                        // so the old value in the message is still the stored one.
                        if (entity.Emissao.ToShortDateString() != model.EmissaoData || entity.Emissao.ToString("HH:mm") != model.EmissaoHora)
                        {
                            entity.OrdemProducaoHistorico.Add(CriaHistorico(string.Format("Emissão foi alterado de {0} para {1}", entity.Emissao.ToString("dd/MM/yyyy HH:mm"), model.Emissao.ToString("dd/MM/yyyy HH:mm")), usuario));
                        }
                        entity.Emissao = model.Emissao;

                        // Inicio uses the same text comparison and history line.
                        if (entity.Inicio.ToShortDateString() != model.InicioData || entity.Inicio.ToString("HH:mm") != model.InicioHora)
                        {
                            entity.OrdemProducaoHistorico.Add(CriaHistorico(string.Format("Inicio foi alterado de {0} para {1}", entity.Inicio.ToString("dd/MM/yyyy HH:mm"), model.Inicio.ToString("dd/MM/yyyy HH:mm")), usuario));
                        }
                        entity.Inicio = model.Inicio;

                        // The expected conclusion follows the same pattern.
                        if (entity.PrevisaoConclusao.ToShortDateString() != model.PrevisaoConclusaoData || entity.PrevisaoConclusao.ToString("HH:mm") != model.PrevisaoConclusaoHora)
                        {
                            entity.OrdemProducaoHistorico.Add(CriaHistorico(string.Format("Previsão Conclusão foi alterado de {0} para {1}", entity.PrevisaoConclusao.ToString("dd/MM/yyyy HH:mm"), model.PrevisaoConclusao.ToString("dd/MM/yyyy HH:mm")), usuario));
                        }
                        entity.PrevisaoConclusao = model.PrevisaoConclusao;

                        entity.ManufaturaAreaID = model.ManufaturaAreaID;
                        entity.ManufaturaPrioridadeID = model.ManufaturaPrioridadeID;
                        entity.NumeroPedido = model.NumeroPedido;

                        entity.Observacao = model.Observacao;

                        entity.PessoaID = model.PessoaID;
                        entity.ColaboradorID = model.ColaboradorID;

                        // Item rows absent from the model are removed first. The loop runs
                        // backwards by index, so if a removal shrinks the collection, the indexes
                        // still to visit keep pointing at unvisited elements. Model rows with ID 0
                        // match no stored row, so they never keep one alive.
                        for (int i = entity.OrdemProducaoItem.Count - 1; i >= 0; i--)
                        {
                            if (model.OrdemProducaoItem.All(x => x.ID != entity.OrdemProducaoItem.ElementAt(i).ID))
                            {
                                context.OrdemProducaoItem.Remove(entity.OrdemProducaoItem.ElementAt(i));
                            }
                        }

                        foreach (var item in model.OrdemProducaoItem)
                        {
                            // ID 0 creates a row. A nonzero ID that is not among the stored rows
                            // gives null, and the submitted row is ignored without error.
                            OrdemProducaoItem ordemProducaoItem = item.ID == 0 ? new OrdemProducaoItem() : entity.OrdemProducaoItem.Where(x => x.ID == item.ID).FirstOrDefault();

                            if (ordemProducaoItem != null)
                            {
                                if (ordemProducaoItem.GUID == Guid.Empty)
                                    ordemProducaoItem.GUID = Guid.NewGuid();

                                if (ordemProducaoItem.Inclusao == DateTime.MinValue)
                                    ordemProducaoItem.Inclusao = DateTime.Now;

                                if (ordemProducaoItem.Edicao == DateTime.MinValue)
                                    ordemProducaoItem.Edicao = DateTime.Now;

                                // New rows get the order id here. They are attached to the
                                // collection only after all their fields are set, at the end of
                                // this block.
                                ordemProducaoItem.OrdemProducaoID = entity.ID;
                                ordemProducaoItem.ItemID = item.ItemID;
                                ordemProducaoItem.SetorID = item.SetorID;
                                ordemProducaoItem.MedidaID = item.MedidaID;
                                ordemProducaoItem.Rendimento = item.Rendimento;

                                // A change of planned quantity is logged only for rows that
                                // already existed, comparing the stored value before the
                                // assignment below. Example: stored 100 and submitted 120 log a
                                // change from 100 to 120, each shown with the N format. The item
                                // name is read without tracking and limited to the user's company.
                                if (item.ID != 0 && ordemProducaoItem.QdePlanejada != item.QdePlanejada)
                                {
                                    var itemToString = context.Item
                                        .AsNoTracking()
                                        .Where(f => f.ID == item.ItemID && f.EmpresaID == usuario.EmpresaID)
                                        .FirstOrDefault();

                                    var historico = $"Quantidade planejada do produto {itemToString.Nome} mudou de {ordemProducaoItem.QdePlanejada.ToString("N")} para {item.QdePlanejada.ToString("N")}";
                                    entity.OrdemProducaoHistorico.Add(CriaHistorico(historico, usuario));
                                }

                                ordemProducaoItem.QdePlanejada = item.QdePlanejada;
                                ordemProducaoItem.Custo = item.Custo;

                                if (item.ID == 0)
                                {
                                    entity.OrdemProducaoItem.Add(ordemProducaoItem);
                                }
                            }                            
                        }

                        // Raw materials are synchronised in the same two steps: remove rows absent
                        // from the model, then update or add.
                        for (int i = entity.OrdemProducaoMateriaPrima.Count - 1; i >= 0; i--)
                        {
                            if (model.OrdemProducaoMateriaPrima.All(x => x.ID != entity.OrdemProducaoMateriaPrima.ElementAt(i).ID))
                            {
                                context.OrdemProducaoMateriaPrima.Remove(entity.OrdemProducaoMateriaPrima.ElementAt(i));
                            }
                        }

                        foreach (var item in model.OrdemProducaoMateriaPrima)
                        {
                            OrdemProducaoMateriaPrima ordemProducaoMateriaPrima = item.ID == 0 ? new OrdemProducaoMateriaPrima() : entity.OrdemProducaoMateriaPrima.Where(x => x.ID == item.ID).FirstOrDefault();

                            if (ordemProducaoMateriaPrima != null)
                            {
                                if (ordemProducaoMateriaPrima.GUID == Guid.Empty)
                                    ordemProducaoMateriaPrima.GUID = Guid.NewGuid();

                                if (ordemProducaoMateriaPrima.Inclusao == DateTime.MinValue)
                                    ordemProducaoMateriaPrima.Inclusao = DateTime.Now;

                                if (ordemProducaoMateriaPrima.Edicao == DateTime.MinValue)
                                    ordemProducaoMateriaPrima.Edicao = DateTime.Now;

                                ordemProducaoMateriaPrima.OrdemProducaoID = entity.ID;
                                ordemProducaoMateriaPrima.ItemID = item.ItemID;
                                ordemProducaoMateriaPrima.SetorID = item.SetorID;
                                ordemProducaoMateriaPrima.MedidaID = item.MedidaID;
                                ordemProducaoMateriaPrima.QdeRendimento = item.QdeRendimento;

                                // Unlike the item loop, this check has no ID condition. A newly
                                // added row therefore logs a change from the value a fresh
                                // instance holds to the submitted quantity.
                                if (ordemProducaoMateriaPrima.QdePlanejada != item.QdePlanejada)
                                {
                                    var itemToString = context.Item
                                        .AsNoTracking()
                                        .Where(f => f.ID == item.ItemID && f.EmpresaID == usuario.EmpresaID)
                                        .FirstOrDefault();

                                    var historico = $"Quantidade da matéria prima {itemToString.Nome} mudou de {ordemProducaoMateriaPrima.QdePlanejada.ToString("N")} para {item.QdePlanejada.ToString("N")}";
                                    entity.OrdemProducaoHistorico.Add(CriaHistorico(historico, usuario));
                                }
                                ordemProducaoMateriaPrima.QdePlanejada = item.QdePlanejada;
                                ordemProducaoMateriaPrima.Tipo = item.Tipo;
                                ordemProducaoMateriaPrima.Custo = item.Custo;


                                if (item.ID == 0)
                                {
                                    entity.OrdemProducaoMateriaPrima.Add(ordemProducaoMateriaPrima);
                                }
                            }                            
                        }

                        // Resources follow the same remove-then-upsert pattern.
                        for (int i = entity.OrdemProducaoRecurso.Count - 1; i >= 0; i--)
                        {
                            if (model.OrdemProducaoRecurso.All(x => x.ID != entity.OrdemProducaoRecurso.ElementAt(i).ID))
                            {
                                context.OrdemProducaoRecurso.Remove(entity.OrdemProducaoRecurso.ElementAt(i));
                            }
                        }

                        foreach (var item in model.OrdemProducaoRecurso)
                        {
                            OrdemProducaoRecurso ordemProducaoRecurso = item.ID == 0 ? new OrdemProducaoRecurso() : entity.OrdemProducaoRecurso.Where(x => x.ID == item.ID).FirstOrDefault();

                            if (ordemProducaoRecurso != null)
                            {
                                if (ordemProducaoRecurso.GUID == Guid.Empty)
                                    ordemProducaoRecurso.GUID = Guid.NewGuid();

                                if (ordemProducaoRecurso.Inclusao == DateTime.MinValue)
                                    ordemProducaoRecurso.Inclusao = DateTime.Now;

                                if (ordemProducaoRecurso.Edicao == DateTime.MinValue)
                                    ordemProducaoRecurso.Edicao = DateTime.Now;

                                ordemProducaoRecurso.OrdemProducaoID = entity.ID;
                                ordemProducaoRecurso.RecursoProducaoID = item.RecursoProducaoID;

                                // The logged change here is the resource quantity Qde, with the
                                // name read from RecursoProducao within the user's company.
                                if (ordemProducaoRecurso.Qde != item.Qde)
                                {
                                    var recursoToString = context.RecursoProducao
                                        .AsNoTracking()
                                        .Where(f => f.ID == item.RecursoProducaoID && f.EmpresaID == usuario.EmpresaID)
                                        .FirstOrDefault();

                                    var historico = $"Quantidade do recurso {recursoToString.Nome} mudou de {ordemProducaoRecurso.Qde.ToString("N")} para {item.Qde.ToString("N")}";
                                    entity.OrdemProducaoHistorico.Add(CriaHistorico(historico, usuario));
                                }
                                ordemProducaoRecurso.Qde = item.Qde;
                                ordemProducaoRecurso.Custo = item.Custo;
                                ordemProducaoRecurso.CustoTotal = item.CustoTotal;

                                if (item.ID == 0)
                                {
                                    entity.OrdemProducaoRecurso.Add(ordemProducaoRecurso);
                                }
                            }                            
                        }

                        // Only the edit branch saves at this point. The 300-second timeout is set
                        // on the context's Database and stays in effect for later commands on the
                        // same context.
                        context.Database.CommandTimeout = 300;
                        context.SaveChangesBasic();
                    }

                    // Both branches reach this line; before it, nothing written in the call is
                    // committed.
                    transaction.Commit();
                    retorno.Success = true;
                    return retorno;
                }
                catch (Exception ex)
                {
                    // InnerException.Exception converts the caught exception into the returned
                    // message. With no commit, disposing the transaction rolls the work back.
                    retorno.Message = Infra.Resource.InnerException.Exception(ex);
                    return retorno;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }


        /// <summary>
        /// Builds a history line stamped with the user's person id, the current time and a fresh
        /// GUID. OrdemProducaoID is left unset: callers either add the line to an order's
        /// collection or set the id themselves before adding it to the context. PessoaID must have
        /// a value, or .Value throws.
        /// </summary>
        public OrdemProducaoHistorico CriaHistorico(string descricao, Usuario usuario)
        {
            OrdemProducaoHistorico ordemProducaoHistorico = new OrdemProducaoHistorico();
            ordemProducaoHistorico.PessoaID = usuario.PessoaID.Value;
            ordemProducaoHistorico.Inclusao = DateTime.Now;
            ordemProducaoHistorico.Edicao = DateTime.Now;
            ordemProducaoHistorico.GUID = Guid.NewGuid();
            ordemProducaoHistorico.Descricao = descricao;
            return ordemProducaoHistorico;
        }


        /// <summary>
        /// Starts production of an order of the user's company that is Planejado or in
        /// SeparacaoMateriaPrima, adds a history line and saves immediately. No transaction is
        /// opened; both changes go to a single SaveChangesBasic call.
        /// </summary>
        public GenericSimpleResult EmProducao(int id, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {
                // The order is looked up by id and company, so an id from another company reads as
                // not found.
                OrdemProducao ordemProducao = context.OrdemProducao.Where(f => f.ID == id && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                if (ordemProducao == null)
                {
                    retorno.Message = "Ordem de produção não encontrado";
                    return retorno;
                }

                // Production may start from Planejado or SeparacaoMateriaPrima; every other
                // situation is refused with the same message.
                if (ordemProducao.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Planejado && ordemProducao.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.SeparacaoMateriaPrima)
                {
                    retorno.Message = "Ordem de produção não se encontra em planejamento";
                    return retorno;
                }

                ordemProducao.Situacao = (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao;

                OrdemProducaoHistorico ordemProducaoHistorico = new OrdemProducaoHistorico();
                ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                ordemProducaoHistorico.PessoaID = usuario.PessoaID.Value;
                ordemProducaoHistorico.Inclusao = DateTime.Now;
                ordemProducaoHistorico.Edicao = DateTime.Now;
                ordemProducaoHistorico.GUID = Guid.NewGuid();
                ordemProducaoHistorico.Descricao = "Iniciado a produção";
                context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                context.SaveChangesBasic();
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(ex);
            }

            return retorno;
        }

        /// <summary>
        /// Applies increments to the raw materials and resources of an order in production and
        /// recalculates its costs. The submitted Qde and QdeDigitadaDiminuida are amounts added to
        /// the stored QdeAdicionada and QdeDiminuida, not new totals. Submitted rows whose ID is
        /// not among the order's rows are skipped.
        /// </summary>
        public GenericSimpleResult SalvarAjuste(OrdemProducaoViewModel model, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {
                OrdemProducao ordemProducao = context.OrdemProducao.Where(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                if (ordemProducao == null)
                {
                    retorno.Message = "Ordem de produção não encontrado";
                    return retorno;
                }

                // Adjustments are accepted only while the order is EmProducao.
                if (ordemProducao.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao)
                {
                    retorno.Message = "Ordem de produção não se encontra em produção";
                    return retorno;
                }

                if (model.OrdemProducaoMateriaPrimaViewModel.Where(w => w.Qde > 0 || w.QdeDigitadaDiminuida > 0).Any())
                {
                    foreach (var modelItem in model.OrdemProducaoMateriaPrimaViewModel.Where(w => w.Qde > 0 || w.QdeDigitadaDiminuida > 0))
                    {
                        OrdemProducaoMateriaPrima ordemProducaoMateriaPrima = ordemProducao.OrdemProducaoMateriaPrima.Where(f => f.ID == modelItem.ID).FirstOrDefault();

                        if (ordemProducaoMateriaPrima != null)
                        {
                            // The stored counters change before the check, and planned + added -
                            // reduced may not fall below zero. Example: planned 10, with 2 added
                            // earlier, reduced now by 13 gives -1, and the method returns the
                            // message without saving.
                            ordemProducaoMateriaPrima.QdeAdicionada = ordemProducaoMateriaPrima.QdeAdicionada + modelItem.Qde;
                            ordemProducaoMateriaPrima.QdeDiminuida = ordemProducaoMateriaPrima.QdeDiminuida + modelItem.QdeDigitadaDiminuida;

                            var resultado = ordemProducaoMateriaPrima.QdePlanejada + ordemProducaoMateriaPrima.QdeAdicionada - ordemProducaoMateriaPrima.QdeDiminuida;

                            if (resultado < 0)
                            {
                                retorno.Message = string.Format("Produto {0} não pode ficar negativo {1} na matéria prima", modelItem.ItemNome, resultado.ToString("N"));
                                return retorno;
                            }

                            // An increase and a decrease produce separate history lines, so one
                            // submitted row can log both.
                            if (modelItem.Qde > 0)
                            {
                                var historico = string.Format("Adicionando {0} na matéria prima {1}", modelItem.Qde.ToString("N"), modelItem.ItemNome);
                                OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                                ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                                context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                            }

                            if (modelItem.QdeDigitadaDiminuida > 0)
                            {
                                var historico = string.Format("Diminuindo {0} na matéria prima {1}", modelItem.QdeDigitadaDiminuida.ToString("N"), modelItem.ItemNome);
                                OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                                ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                                context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                            }

                            // Product cost is recomputed as the sum over all materials of
                            // (planned + added - reduced) * cost. Example row: (10 + 2
                            // - 1) * 3.00 = 33.00.
                            ordemProducao.CustoTotalProduto = ordemProducao.OrdemProducaoMateriaPrima.Sum(s => (s.QdePlanejada + s.QdeAdicionada - s.QdeDiminuida) * s.Custo);
                        }
                    }
                }

                // Resources only take additions here. The recalculated CustoTotalRecurso counts
                // base plus added quantity for every resource row. For example, 3 units plus 1
                // added at 20.00 contribute 80.00.
                if (model.OrdemProducaoRecursoViewModel.Where(w => w.Qde > 0).Any())
                {
                    foreach (var modelItem in model.OrdemProducaoRecursoViewModel.Where(w => w.Qde > 0))
                    {
                        OrdemProducaoRecurso ordemProducaoRecurso = ordemProducao.OrdemProducaoRecurso.Where(f => f.ID == modelItem.ID).FirstOrDefault();

                        if (ordemProducaoRecurso != null)
                        {
                            ordemProducaoRecurso.QdeAdicionada = ordemProducaoRecurso.QdeAdicionada + modelItem.Qde;

                            // The added amount is shown through Monetario.ToIntRoundUp, not with
                            // the N format used for materials.
                            var historico = string.Format("Adicionando {0} no recurso {1}", Monetario.ToIntRoundUp(modelItem.Qde), modelItem.RecursoNome);
                            OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                            ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                            context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);

                            // The same applies to resources: the value is the sum over all rows.
                            ordemProducao.CustoTotalRecurso = ordemProducao.OrdemProducaoRecurso.Sum(s => (s.Qde + s.QdeAdicionada) * s.Custo);
                        }
                    }
                }

                // CustoTotal is recomputed as product plus resource totals whenever the method
                // gets past its checks, even when no row changed.
                ordemProducao.CustoTotal = ordemProducao.CustoTotalProduto + ordemProducao.CustoTotalRecurso;

                context.SaveChangesBasic();
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(ex);
            }

            return retorno;
        }

        /// <summary>
        /// Pauses an order: only EmProducao may become Pausado. A history line is added and the
        /// change is saved at once, without a transaction.
        /// </summary>
        public GenericSimpleResult Pausar(int id, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {
                OrdemProducao ordemProducao = context.OrdemProducao.Where(f => f.ID == id && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                if (ordemProducao == null)
                {
                    retorno.Message = "Ordem de produção não encontrado";
                    return retorno;
                }

                if (ordemProducao.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao)
                {
                    retorno.Message = "Ordem de produção não se encontra em produção";
                    return retorno;
                }

                ordemProducao.Situacao = (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Pausado;

                OrdemProducaoHistorico ordemProducaoHistorico = new OrdemProducaoHistorico();
                ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                ordemProducaoHistorico.PessoaID = usuario.PessoaID.Value;
                ordemProducaoHistorico.Inclusao = DateTime.Now;
                ordemProducaoHistorico.Edicao = DateTime.Now;
                ordemProducaoHistorico.GUID = Guid.NewGuid();
                ordemProducaoHistorico.Descricao = "Pausado a produção";
                context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                context.SaveChangesBasic();
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(ex);
            }

            return retorno;
        }

        /// <summary>
        /// Resumes a paused order: only Pausado returns to EmProducao, with a history line.
        /// </summary>
        public GenericSimpleResult Continuar(int id, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {
                OrdemProducao ordemProducao = context.OrdemProducao.Where(f => f.ID == id && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                if (ordemProducao == null)
                {
                    retorno.Message = "Ordem de produção não encontrado";
                    return retorno;
                }

                if (ordemProducao.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Pausado)
                {
                    retorno.Message = "Ordem de produção não se encontra pausado";
                    return retorno;
                }

                ordemProducao.Situacao = (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao;

                OrdemProducaoHistorico ordemProducaoHistorico = new OrdemProducaoHistorico();
                ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                ordemProducaoHistorico.PessoaID = usuario.PessoaID.Value;
                ordemProducaoHistorico.Inclusao = DateTime.Now;
                ordemProducaoHistorico.Edicao = DateTime.Now;
                ordemProducaoHistorico.GUID = Guid.NewGuid();
                ordemProducaoHistorico.Descricao = "Retornou a produção";
                context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                context.SaveChangesBasic();
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(ex);
            }

            return retorno;
        }

        /// <summary>
        /// Moves the order to SeparacaoMateriaPrima from any situation other than Finalizado and
        /// Cancelado, so orders that are planned, in production, paused or Estornado are accepted
        /// too. EmProducao later accepts SeparacaoMateriaPrima as a starting point.
        /// </summary>
        public GenericSimpleResult SepararMateriaPrima(int id, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {
                OrdemProducao ordemProducao = context.OrdemProducao.Where(f => f.ID == id && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                if (ordemProducao == null)
                {
                    retorno.Message = "Ordem de produção não encontrado";
                    return retorno;
                }

                if (ordemProducao.Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Finalizado)
                {
                    retorno.Message = "Ordem de produção se encontra finalizado";
                    return retorno;
                }

                if (ordemProducao.Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Cancelado)
                {
                    retorno.Message = "Ordem de produção se encontra cancelado";
                    return retorno;
                }

                ordemProducao.Situacao = (byte)Enumerador.Manufatura.OrdemProducaoSituacao.SeparacaoMateriaPrima;

                OrdemProducaoHistorico ordemProducaoHistorico = new OrdemProducaoHistorico();
                ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                ordemProducaoHistorico.PessoaID = usuario.PessoaID.Value;
                ordemProducaoHistorico.Inclusao = DateTime.Now;
                ordemProducaoHistorico.Edicao = DateTime.Now;
                ordemProducaoHistorico.GUID = Guid.NewGuid();
                ordemProducaoHistorico.Descricao = "Separação da Matéria Prima";
                context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                context.SaveChangesBasic();
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(ex);
            }

            return retorno;
        }

        /// <summary>
        /// Cancels an order in production and posts the raw-material and resource losses given in
        /// the model, all in one transaction. The order's earlier stock entries are marked
        /// cancelled, then loss movements and ledger entries are written. After the commit, the
        /// order's stock rows are sent to the cash registers when the panel enables it.
        /// </summary>
        public GenericSimpleResult Cancelar(OrdemProducaoViewModel model, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    OrdemProducao ordemProducao = context.OrdemProducao.Where(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                    if (ordemProducao == null)
                    {
                        retorno.Message = "Ordem de produção não encontrado";
                        return retorno;
                    }

                    if (ordemProducao.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao)
                    {
                        retorno.Message = "Ordem de produção não se encontra em produção";
                        return retorno;
                    }

                    // A cancellation reason is required; MotivoId 0 is refused before any stock
                    // changes.
                    if (model.MotivoId == 0)
                    {
                        retorno.Message = "Selecione o motivo do cancelamento";
                        return retorno;
                    }

                    // Every stock entry already linked to the order is marked Cancelado before new
                    // movements are written.
                    foreach(var grp in context.Estoque.Where(w => w.EmpresaID == ordemProducao.EmpresaID && w.OrdemProducaoID == ordemProducao.ID).ToList())
                    {
                        grp.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Cancelado;
                    }

                    // AAEP is one parameter object reused for every movement in the loop. The
                    // fields set here stay fixed, while sector, quantity, measure and row id are
                    // replaced for each raw material.
                    EstoqueRepository estoqueRepository = new EstoqueRepository(context);
                    AtualizaEstoqueParametroViewModel AAEP = new AtualizaEstoqueParametroViewModel();
                    AAEP.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                    AAEP.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Saida;
                    AAEP.Tipo = Convert.ToByte(Enumerador.Estoque.EstoqueTipo.OrdemProducao);
                    AAEP.OrdemProducaoId = ordemProducao.ID;
                    AAEP.EstabelecimentoId = ordemProducao.EstabelecimentoID;

                    // The movement date is the stored conclusion when there is one, otherwise the
                    // current time. It may not lie in the future.
                    if (ordemProducao.Conclusao.HasValue)
                    {
                        AAEP.Emissao = Convert.ToDateTime(ordemProducao.Conclusao.ToString() + " " + ordemProducao.ConclusaoHora);
                    }
                    else
                    {
                        AAEP.Emissao = DateTime.Now;
                    }

                    if(AAEP.Emissao > DateTime.Now)
                    {
                        retorno.Message = "Campo Conclusão não pode ser maior que a data atual";
                        return retorno;
                    }

                    var painelControle = context.PainelControle.AsNoTracking().Where(f => f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                    foreach (var item in model.OrdemProducaoMateriaPrimaViewModel.Where(w => w.Qde > 0))
                    {
                        OrdemProducaoMateriaPrima ordemProducaoMateriaPrima = ordemProducao.OrdemProducaoMateriaPrima.Where(f => f.ID == item.ID).FirstOrDefault();

                        if (ordemProducaoMateriaPrima == null)
                        {
                            retorno.Message = "Matéria prima não encontrado";
                            return retorno;
                        }

                        // A raw-material loss account must be configured. The check sits inside
                        // the loop, so it runs only when at least one loss row is submitted and
                        // found.
                        if (painelControle.PainelControleManufatura == null || painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID == null || painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value == 0)
                        {
                            retorno.Message = "Configure o plano de conta de perda de matéria prima no painel de controle";
                            return retorno;
                        }

                        ordemProducaoMateriaPrima.QdePerda = item.Qde;

                        AtualizaEstoqueProdutoParametroViewModel AAEPProduto = new AtualizaEstoqueProdutoParametroViewModel();
                        AAEPProduto.EstabelecimentoId = ordemProducao.EstabelecimentoID;
                        AAEPProduto.SetorId = ordemProducaoMateriaPrima.SetorID;
                        AAEPProduto.NovoRegistro = true;

                        // QdeBaixada is what manual deductions already took from stock, and the
                        // gap between it and the reported loss corrects the product balance. More
                        // deducted than lost returns the surplus as an entry; less deducted takes
                        // the remainder as an exit; equal amounts change nothing. Example:
                        // deducted 5 and lost 3 enters 2; deducted 2 and lost 6 takes out 4.
                        if (ordemProducaoMateriaPrima.QdeBaixada > item.Qde)
                        {
                            var novoItem = ordemProducaoMateriaPrima.QdeBaixada - item.Qde;

                            AAEPProduto.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Entrada;
                            AAEPProduto.QtdeNovo = novoItem;
                            var resultProduto = estoqueRepository.AtualizaEstoqueProduto(AAEPProduto, ordemProducaoMateriaPrima.Item);

                            if (!resultProduto.Success)
                            {
                                retorno.Message = resultProduto.Message;
                                return retorno;
                            }
                        }
                        else if (item.Qde > ordemProducaoMateriaPrima.QdeBaixada)
                        {
                            var novoItem = item.Qde - ordemProducaoMateriaPrima.QdeBaixada;
                            AAEPProduto.Natureza = AAEP.Natureza;
                            AAEPProduto.QtdeNovo = novoItem;
                            var resultProduto = estoqueRepository.AtualizaEstoqueProduto(AAEPProduto, ordemProducaoMateriaPrima.Item);

                            if (!resultProduto.Success)
                            {
                                retorno.Message = resultProduto.Message;
                                return retorno;
                            }
                        }

                        // A stock exit of the full loss quantity is then written. It uses the
                        // item's principal measure when one exists, factor 1, and a link to this
                        // raw-material row.
                        AAEP.SetorId = ordemProducaoMateriaPrima.SetorID;
                        AAEP.Qtde = item.Qde;

                        ItemMedida medida = ordemProducaoMateriaPrima.Item.ItemMedida.Where(f => f.Principal).FirstOrDefault();

                        if (medida != null)
                            AAEP.MedidaId = medida.MedidaID;

                        AAEP.Fator = 1;
                        AAEP.OrdemProducaoMateriaPrimaId = ordemProducaoMateriaPrima.ID;


                        // AtualizaEstoque also receives the user; a failure returns its message
                        // before any ledger entry is made for the row.
                        var result = estoqueRepository.AtualizaEstoque(AAEP, ordemProducaoMateriaPrima.Item, usuario);

                        if (!result.Success)
                        {
                            retorno.Message = result.Message;
                            return retorno;
                        }

                        // Only Produzir orders post the raw-material loss as an expense, valued at
                        // the item's current CustoTotal times the lost quantity. Example: 4 units
                        // at 2.50 give 10.00.
                        if (ordemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Produzir)
                        {
                            PlanoContaResultado planoContaResultado = new PlanoContaResultado();
                            planoContaResultado.GUID = Guid.NewGuid();
                            planoContaResultado.Inclusao = DateTime.Now;
                            planoContaResultado.Edicao = DateTime.Now;
                            planoContaResultado.Emissao = DateTime.Now;
                            planoContaResultado.EmpresaID = usuario.EmpresaID;
                            planoContaResultado.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                            planoContaResultado.PlanoContaID = painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value;
                            planoContaResultado.Tipo = (byte)Enumerador.Financeiro.PlanoContaResultadoTipo.Despesa;
                            planoContaResultado.Valor = ordemProducaoMateriaPrima.Item.CustoTotal * item.Qde;
                            context.PlanoContaResultado.Add(planoContaResultado);
                        }

                        var historico = string.Format("Perda produto {0} com quantidade {1}", item.ItemNome, item.Qde.ToString("N"));
                        OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                        ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                        context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                    }

                    // Resource losses post to the resource-loss account as industrial cost for
                    // every order type, valued at the row's CustoTotal times the lost quantity.
                    // Example: 3 units at 15.00 give 45.00.
                    foreach (var item in model.OrdemProducaoRecursoViewModel.Where(w => w.Qde > 0))
                    {
                        OrdemProducaoRecurso ordemProducaoRecurso = ordemProducao.OrdemProducaoRecurso.Where(f => f.ID == item.ID).FirstOrDefault();

                        if (ordemProducaoRecurso == null)
                        {
                            retorno.Message = "Recurso não encontrado";
                            return retorno;
                        }

                        ordemProducaoRecurso.QdePerda = item.Qde;

                        if (painelControle.PainelControleManufatura == null || painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID == null || painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID.Value == 0)
                        {
                            retorno.Message = "Configure o plano de conta de perda de recurso no painel de controle";
                            return retorno;
                        }

                        PlanoContaResultado planoContaResultado = new PlanoContaResultado();
                        planoContaResultado.GUID = Guid.NewGuid();
                        planoContaResultado.Inclusao = DateTime.Now;
                        planoContaResultado.Edicao = DateTime.Now;
                        planoContaResultado.Emissao = DateTime.Now;
                        planoContaResultado.EmpresaID = usuario.EmpresaID;
                        planoContaResultado.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                        planoContaResultado.PlanoContaID = painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID.Value;
                        planoContaResultado.Tipo = (byte)Enumerador.Financeiro.PlanoContaResultadoTipo.CustoIndustria;
                        planoContaResultado.Valor = ordemProducaoRecurso.CustoTotal * item.Qde;
                        context.PlanoContaResultado.Add(planoContaResultado);

                        var historico = string.Format("Perda no recurso {0} com quantidade {1}", item.RecursoNome, item.Qde.ToString("N"));
                        OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                        ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                        context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);

                    }

                    // The status change goes into the same save as the movements, ledger entries
                    // and history, followed by the commit.
                    ordemProducao.Situacao = (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Cancelado;

                    context.SaveChangesBasic();
                    transaction.Commit();

                    // AtualizaEstoque runs after the commit and collects every stock row of the
                    // order, including cancelled ones with their Situacao. A message is sent only
                    // when rows were found and the movement panel enables automatic cash
                    // synchronisation. An exception from here on still reaches the catch and
                    // returns Success false, although the cancellation is already committed.
                    var atualizacaoEstoque = AtualizaEstoque(ordemProducao);

                    if (atualizacaoEstoque.Result.Any() && painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.CaixaSincronizacaoAutomatica)
                    {
                        List<RabbitPorViewModel> estabelecimentosDestino = new List<RabbitPorViewModel>();

                        #region Buscando lista de caixas da empresa

                        // Destinations are either the establishments returned by EmpresaRepository
                        // or the desktop cash registers returned by FrenteCaixaRepository,
                        // depending on CaixaSincronizacaoRabbitPor. The establishment list is
                        // reduced to GUID and name.
                        if (painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor == (byte)Enumerador.Configuracao.CaixaSincronizacaoRabbitPor.Estabelecimento)
                        {
                            EmpresaRepository empresaRepository = new EmpresaRepository(context);

                            estabelecimentosDestino = empresaRepository.ObterTodosEstabelecimentosRabbit(usuario.EmpresaID)
                                .Select(s => new RabbitPorViewModel()
                                {
                                    GUID = s.GUID,
                                    Nome = s.Nome,
                                })
                                .ToList();
                        }
                        else
                        {
                            FrenteCaixaRepository frenteCaixaRepository = new FrenteCaixaRepository(context);

                            estabelecimentosDestino = frenteCaixaRepository.ObterTodosDesktopEmpresaParaMensageiro(usuario.EmpresaID);
                        }
                        #endregion

                        ItemRepository itemRepository = new ItemRepository(context);

                        // ItemRepository builds the payload from the stock rows, and it is sent
                        // under the produtoatualizarestoque operation name, tagged with the
                        // order's GUID.
                        var data = itemRepository.GetJsonAtualizaEstoque(atualizacaoEstoque.Result);

                        MensageiroRepository mensageiroRepository = new MensageiroRepository(context);

                        mensageiroRepository.Enviar(
                                data,
                                painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbit,
                                estabelecimentosDestino,
                                nameof(Enumerador.Configuracao.OperacaoMensageiroEnum.produtoatualizarestoque),
                                usuario,
                                false,
                                ordemProducao.GUID
                            );
                    }

                    retorno.Success = true;
                    return retorno;
                }
                catch (Exception ex)
                {
                    retorno.Message = Infra.Resource.InnerException.Exception(ex);
                    return retorno;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }


        /// <summary>
        /// Deducts raw material from stock during production and adds the amount to QdeBaixada,
        /// which Cancelar, Estornar and Finalizar later weigh against their own quantities. All
        /// rows are handled in one transaction, so a refused row rolls back the rows before it.
        /// </summary>
        public GenericSimpleResult BaixaEstoqueManual(OrdemProducaoViewModel model, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    OrdemProducao ordemProducao = context.OrdemProducao.Where(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                    if (ordemProducao == null)
                    {
                        retorno.Message = "Ordem de produção não encontrado";
                        return retorno;
                    }

                    // Manual deductions are allowed only while the order is EmProducao.
                    if (ordemProducao.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao)
                    {
                        retorno.Message = "Ordem de produção não se encontra em produção";
                        return retorno;
                    }

                    // At least one row with a positive Qde is required; other rows are ignored.
                    if (!model.OrdemProducaoMateriaPrimaViewModel.Where(a => a.Qde > 0).Any())
                    {
                        retorno.Message = "Nenhuma matéria prima foi colocado estoque a baixar";
                        return retorno;
                    }

                    EstoqueRepository estoqueRepository = new EstoqueRepository(context);
                    AtualizaEstoqueParametroViewModel AAEP = new AtualizaEstoqueParametroViewModel();
                    AAEP.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                    AAEP.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Saida;
                    AAEP.Tipo = Convert.ToByte(Enumerador.Estoque.EstoqueTipo.OrdemProducao);
                    AAEP.OrdemProducaoId = ordemProducao.ID;
                    AAEP.EstabelecimentoId = ordemProducao.EstabelecimentoID;

                    AAEP.Emissao = DateTime.Now;

                    if (AAEP.Emissao > DateTime.Now)
                    {
                        retorno.Message = "Campo Conclusão não pode ser maior que a data atual";
                        return retorno;
                    }

                    // One product-balance parameter object serves all rows; its sector, nature and
                    // quantity are reset for each.
                    AtualizaEstoqueProdutoParametroViewModel AAEPProduto = new AtualizaEstoqueProdutoParametroViewModel();
                    AAEPProduto.EstabelecimentoId = ordemProducao.EstabelecimentoID;
                    AAEPProduto.NovoRegistro = true;                    

                    foreach (var item in model.OrdemProducaoMateriaPrimaViewModel.Where(w => w.Qde > 0))
                    {
                        OrdemProducaoMateriaPrima ordemProducaoMateriaPrima = ordemProducao.OrdemProducaoMateriaPrima.Where(f => f.ID == item.ID).FirstOrDefault();

                        if (ordemProducaoMateriaPrima == null)
                        {
                            retorno.Message = "Matéria prima não encontrado";
                            return retorno;
                        }

                        // The running deducted total may not exceed QdeTotal. Example: 4 already
                        // deducted plus 3 now makes 7, which is refused when QdeTotal is 6.
                        ordemProducaoMateriaPrima.QdeBaixada = ordemProducaoMateriaPrima.QdeBaixada + item.Qde;

                        if (ordemProducaoMateriaPrima.QdeBaixada > ordemProducaoMateriaPrima.QdeTotal)
                        {
                            retorno.Message = string.Format("Produto: {0}, quantidade baixar {1} maior que a quantidade total {2}", item.ItemNome, ordemProducaoMateriaPrima.QdeBaixada.ToString("N"), ordemProducaoMateriaPrima.QdeTotal.ToString("N"));
                            return retorno;
                        }

                        // Each row writes an exit on the product balance and a stock movement,
                        // both for this call's quantity only.
                        AAEPProduto.SetorId = ordemProducaoMateriaPrima.SetorID;
                        AAEPProduto.Natureza = AAEP.Natureza;
                        AAEPProduto.QtdeNovo = item.Qde;
                        var resultProduto = estoqueRepository.AtualizaEstoqueProduto(AAEPProduto, ordemProducaoMateriaPrima.Item);

                        if (!resultProduto.Success)
                        {
                            retorno.Message = resultProduto.Message;
                            return retorno;
                        }

                        AAEP.SetorId = ordemProducaoMateriaPrima.SetorID;
                        AAEP.Qtde = item.Qde;

                        ItemMedida medida = ordemProducaoMateriaPrima.Item.ItemMedida.Where(f => f.Principal).FirstOrDefault();

                        if (medida != null)
                            AAEP.MedidaId = medida.MedidaID;

                        AAEP.Fator = 1;
                        AAEP.OrdemProducaoMateriaPrimaId = ordemProducaoMateriaPrima.ID;

                        // The stock movement carries this raw-material row's id, its principal
                        // measure when one is found, and factor 1.
                        var result = estoqueRepository.AtualizaEstoque(AAEP, ordemProducaoMateriaPrima.Item, usuario);

                        if (!result.Success)
                        {
                            retorno.Message = result.Message;
                            return retorno;
                        }

                        var historico = string.Format("Baixa de estoque manual no produto {0} e quantidade {1}", item.ItemNome, item.Qde.ToString("N"));
                        OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                        ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                        context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                    }

                    context.SaveChangesBasic();
                    transaction.Commit();

                    retorno.Success = true;
                    return retorno;
                }
                catch (Exception ex)
                {
                    retorno.Message = Infra.Resource.InnerException.Exception(ex);
                    return retorno;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }


        /// <summary>
        /// Completes an order in production in one transaction. It records the conclusion, enters
        /// finished goods, takes consumed material out of stock, posts losses and gains, and
        /// recalculates item costs and expiry dates. It then commits and synchronises stock like
        /// Cancelar. Produzir and Beneficiar take mirrored paths: for Beneficiar, the raw-material
        /// rows enter stock and the item rows leave it.
        /// </summary>
        public GenericSimpleResult Finalizar(OrdemProducaoViewModel model, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    OrdemProducao ordemProducao = context.OrdemProducao.Where(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
 
                    if (ordemProducao == null)
                    {
                        retorno.Message = "Ordem de produção não encontrada";
                        return retorno;
                    }

                    if (ordemProducao.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao)
                    {
                        retorno.Message = "Ordem de produção não se encontra em produção";
                        return retorno;
                    }

                    // A conclusion date is required; the date and time strings are joined and
                    // parsed with the current culture.
                    if (string.IsNullOrEmpty(model.ConclusaoData))
                    {
                        retorno.Message = "Campo Conclusão Obrigatório";
                        return retorno;
                    }

                    // Conclusion and status are set before the movements because the expiry
                    // calculation below reads Conclusao.Value.
                    ordemProducao.Conclusao = Convert.ToDateTime(model.ConclusaoData + " " + model.ConclusaoHora);
                    ordemProducao.Situacao = (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Finalizado;

                    // Earlier stock entries of the order, manual deductions included, are marked
                    // Cancelado before new movements are written.
                    var estoqueGrp = context.Estoque.Where(w => w.OrdemProducaoID == ordemProducao.ID && w.EmpresaID == ordemProducao.EmpresaID).ToList();

                    foreach (var grp in estoqueGrp)
                    {
                        grp.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Cancelado;
                    }

                    ItemRepository repositoryItem = new ItemRepository(context);

                    EstoqueRepository estoqueRepository = new EstoqueRepository(context);
                    AtualizaEstoqueParametroViewModel AAEP = new AtualizaEstoqueParametroViewModel();
                    AAEP.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                    // AAEP starts as an entry for what the order produces and is switched to an
                    // exit further down. Its date is the conclusion, which may not be in the
                    // future.
                    AAEP.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Entrada;
                    AAEP.Tipo = Convert.ToByte(Enumerador.Estoque.EstoqueTipo.OrdemProducao);
                    AAEP.OrdemProducaoId = ordemProducao.ID;
                    AAEP.OrdemProducaoGuid = ordemProducao.GUID;
                    AAEP.EstabelecimentoId = ordemProducao.EstabelecimentoID;
                    AAEP.Emissao = Convert.ToDateTime(model.ConclusaoData + " " + model.ConclusaoHora);
                    if (AAEP.Emissao > DateTime.Now)
                    {
                        retorno.Message = "Campo Conclusão não pode ser maior que a data atual";
                        return retorno;
                    }

                    var painelControle = context.PainelControle
                        .AsNoTracking()
                        .Include(i => i.PainelControleManufatura)
                        .Include(i => i.PainelControleMovimentacao)
                        .Where(f => f.EmpresaID == usuario.EmpresaID)
                        .FirstOrDefault();

                    // Finalisation refuses to run without a manufacturing panel, whose Modelo and
                    // accounts drive the rest of the method.
                    if(painelControle == null || painelControle.PainelControleManufatura == null)
                    {
                        retorno.Message = "Painel de Controle não configurado";
                        return retorno;
                    }

                    // In the Normal model, the submitted consumption is stored as new raw-material
                    // rows, each with its final quantity and cost. Produzir reads them from the
                    // Finalizar list; other types read them from the main raw-material list. A
                    // line without an item, without a sector or with zero quantity refuses the
                    // whole call.
                    if(painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.Normal)
                    {
                        if (ordemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Produzir)
                        {
                            if (!model.OrdemProducaoMateriaPrimaFinalizarViewModel.Any())
                            {
                                retorno.Message = "Obrigatório no mínimo uma matéria prima";
                                return retorno;
                            }

                            foreach (var modelItem in model.OrdemProducaoMateriaPrimaFinalizarViewModel)
                            {
                                if (modelItem.ItemID == 0)
                                {
                                    retorno.Message = "Produto não configurado";
                                    return retorno;
                                }

                                if (modelItem.SetorID == 0)
                                {
                                    retorno.Message = "Setor não configurado";
                                    return retorno;
                                }

                                if (modelItem.Qde == 0)
                                {
                                    retorno.Message = "Quantidade não pode ser igual a zero";
                                    return retorno;
                                }

                                var ordemProducaoMateriaPrima = new OrdemProducaoMateriaPrima()
                                {
                                    GUID = Guid.NewGuid(),
                                    Inclusao = DateTime.Now,
                                    Edicao = DateTime.Now,
                                    OrdemProducaoID = ordemProducao.ID,
                                    ItemID = modelItem.ItemID,
                                    SetorID = modelItem.SetorID,
                                    MedidaID = null,
                                    QdeFinalizada = modelItem.Qde,
                                    Custo = modelItem.Custo
                                };

                                ordemProducao.OrdemProducaoMateriaPrima.Add(ordemProducaoMateriaPrima);
                            }
                        }
                        else
                        {
                            if (!model.OrdemProducaoMateriaPrimaViewModel.Any())
                            {
                                retorno.Message = "Obrigatório no mínimo um produto acabado";
                                return retorno;
                            }

                            foreach (var modelItem in model.OrdemProducaoMateriaPrimaViewModel)
                            {
                                if (modelItem.ItemID == 0)
                                {
                                    retorno.Message = "Produto não configurado";
                                    return retorno;
                                }

                                if (modelItem.SetorID == 0)
                                {
                                    retorno.Message = "Setor não configurado";
                                    return retorno;
                                }

                                if (modelItem.Qde == 0)
                                {
                                    retorno.Message = "Quantidade não pode ser igual a zero";
                                    return retorno;
                                }

                                var ordemProducaoMateriaPrima = new OrdemProducaoMateriaPrima()
                                {
                                    GUID = Guid.NewGuid(),
                                    Inclusao = DateTime.Now,
                                    Edicao = DateTime.Now,
                                    OrdemProducaoID = ordemProducao.ID,
                                    ItemID = modelItem.ItemID,
                                    SetorID = modelItem.SetorID,
                                    MedidaID = null,
                                    QdeFinalizada = modelItem.Qde,
                                    Custo = modelItem.Custo
                                };

                                ordemProducao.OrdemProducaoMateriaPrima.Add(ordemProducaoMateriaPrima);
                            }
                        }
                    }


                    AtualizaEstoqueProdutoParametroViewModel AAEPProduto = new AtualizaEstoqueProdutoParametroViewModel();
                    AAEPProduto.EstabelecimentoId = ordemProducao.EstabelecimentoID;
                    AAEPProduto.NovoRegistro = true;

                    // The main list is matched by row ID. For Produzir it is matched against item
                    // rows, where each line carries the finished quantity; for Beneficiar it is
                    // matched against raw-material rows. Other order types pass through this loop
                    // without effect.
                    foreach (var item in model.OrdemProducaoMateriaPrimaViewModel)
                    {
                        if (ordemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Produzir)
                        {
                            OrdemProducaoItem ordemProducaoItem = ordemProducao.OrdemProducaoItem.Where(f => f.ID == item.ID).FirstOrDefault();

                            if (ordemProducaoItem == null)
                            {
                                retorno.Message = "Produto não encontrado";
                                return retorno;
                            }

                            // A finished quantity below plan posts the shortfall as an expense on
                            // the loss account. Above plan, the excess goes to the gain account as
                            // cost. Either case needs its account configured. Example: planned 100
                            // and finished 95 record a loss of 5, valued at CustoTotal times 5.
                            if (item.Qde < ordemProducaoItem.QdePlanejada)
                            {
                                if(painelControle == null || painelControle.PainelControleManufatura == null || !painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.HasValue || painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value == 0)
                                {
                                    retorno.Message = "Configure o plano de conta de perda de matéria prima no painel de controle";
                                    return retorno;
                                }

                                var novoItem = ordemProducaoItem.QdePlanejada - item.Qde;

                                // Fractional items show four decimals; others go through
                                // Monetario.ToIntRoundUp.
                                var quantidade = ordemProducaoItem.Item.QuantidadeFracionada ? novoItem.ToString("N4") : Monetario.ToIntRoundUp(novoItem).ToString();

                                var historico = string.Format("Perda produto {0} com quantidade {1}", item.ItemNome, quantidade);
                                OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                                ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                                context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);

                                PlanoContaResultado planoContaResultado = new PlanoContaResultado();
                                planoContaResultado.GUID = Guid.NewGuid();
                                planoContaResultado.Inclusao = DateTime.Now;
                                planoContaResultado.Edicao = DateTime.Now;
                                planoContaResultado.Emissao = DateTime.Now;
                                planoContaResultado.EmpresaID = usuario.EmpresaID;
                                planoContaResultado.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                                planoContaResultado.PlanoContaID = painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value;
                                planoContaResultado.Tipo = (byte)Enumerador.Financeiro.PlanoContaResultadoTipo.Despesa;
                                // The loss is valued at the item's current CustoTotal: 5 short at
                                // 3.00 gives 15.00.
                                planoContaResultado.Valor = ordemProducaoItem.Item.CustoTotal * novoItem;
                                context.PlanoContaResultado.Add(planoContaResultado);

                                ordemProducaoItem.QdePerda = novoItem;
                            }
                            else if (item.Qde > ordemProducaoItem.QdePlanejada)
                            {
                                if (painelControle == null || painelControle.PainelControleManufatura == null || !painelControle.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID.HasValue || painelControle.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID.Value == 0)
                                {
                                    retorno.Message = "Configure o plano de conta de ganho de matéria prima no painel de controle";
                                    return retorno;
                                }

                                var novoItem = item.Qde - ordemProducaoItem.QdePlanejada;

                                var quantidade = ordemProducaoItem.Item.QuantidadeFracionada ? novoItem.ToString("N4") : Monetario.ToIntRoundUp(novoItem).ToString();

                                var historico = string.Format("Ganho produto {0} com quantidade {1}", item.ItemNome, quantidade);
                                OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                                ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                                context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);

                                PlanoContaResultado planoContaResultado = new PlanoContaResultado();
                                planoContaResultado.GUID = Guid.NewGuid();
                                planoContaResultado.Inclusao = DateTime.Now;
                                planoContaResultado.Edicao = DateTime.Now;
                                planoContaResultado.Emissao = DateTime.Now;
                                planoContaResultado.EmpresaID = usuario.EmpresaID;
                                planoContaResultado.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                                planoContaResultado.PlanoContaID = painelControle.PainelControleManufatura.PlanoContaGanhoMateriaPrimaID.Value;
                                planoContaResultado.Tipo = (byte)Enumerador.Financeiro.PlanoContaResultadoTipo.Custo;
                                planoContaResultado.Valor = ordemProducaoItem.Item.CustoTotal * novoItem;
                                context.PlanoContaResultado.Add(planoContaResultado);
                            }

                            AAEPProduto.SetorId = ordemProducaoItem.SetorID;
                            AAEPProduto.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Entrada;
                            // The full finished quantity enters stock. QdeRecusada is planned
                            // minus finished and turns negative on a gain: planned 100 and
                            // finished 110 give -10.
                            AAEPProduto.QtdeNovo = item.Qde;
                            ordemProducaoItem.QdeConcluida = item.Qde;
                            ordemProducaoItem.QdeRecusada = ordemProducaoItem.QdePlanejada - item.Qde;

                            var itemParamAtualizarEstoqueProduto = ordemProducaoItem.Item;

                            // When the Item navigation is missing, a detached copy is read within
                            // the company for the stock call.
                            if (itemParamAtualizarEstoqueProduto == null)
                            {
                                itemParamAtualizarEstoqueProduto = context.Item
                                .AsNoTracking()
                                .Where(f => f.ID == ordemProducaoItem.ItemID && f.EmpresaID == usuario.EmpresaID)
                                .FirstOrDefault();
                            }

                            // The product-balance entry uses the row's sector; a failure stops the
                            // whole finalisation uncommitted.
                            var resultProduto = estoqueRepository.AtualizaEstoqueProduto(AAEPProduto, itemParamAtualizarEstoqueProduto);

                            if (!resultProduto.Success)
                            {
                                retorno.Message = resultProduto.Message;
                                return retorno;
                            }

                            AAEP.SetorId = ordemProducaoItem.SetorID;
                            AAEP.Qtde = item.Qde;

                            ItemMedida medida = ordemProducaoItem.Item.ItemMedida.Where(f => f.Principal).FirstOrDefault();

                            if (medida != null)
                                AAEP.MedidaId = medida.MedidaID;

                            AAEP.Fator = 1;
                            AAEP.OrdemProducaoItemId = ordemProducaoItem.ID;
                            AAEP.OrdemProducaoItemGuid = ordemProducaoItem.GUID;

                            // The movement is tied to the order through the id and GUID set on
                            // AAEP earlier, and to this item row through its own id and GUID.
                            var result = estoqueRepository.AtualizaEstoque(AAEP, ordemProducaoItem.Item, usuario);

                            if (!result.Success)
                            {
                                retorno.Message = result.Message;
                                return retorno;
                            }

                            var qtdeFinalizada = ordemProducaoItem.Item.QuantidadeFracionada ? item.Qde.ToString("N4") : Monetario.ToIntRoundUp(item.Qde).ToString();

                            var historico2 = string.Format("Finalizado produto {0} com quantidade {1}", ordemProducaoItem.Item.Nome, qtdeFinalizada);
                            OrdemProducaoHistorico ordemProducaoHistorico2 = CriaHistorico(historico2, usuario);
                            ordemProducaoHistorico2.OrdemProducaoID = ordemProducao.ID;
                            context.OrdemProducaoHistorico.Add(ordemProducaoHistorico2);
                        }
                        else if (ordemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Beneficiar)
                        {
                            // For Beneficiar, the line matches a raw-material row, which receives
                            // the entry. QdeRecusada is planned minus finished, and QdePerda is
                            // set only on a shortfall.
                            OrdemProducaoMateriaPrima ordemProducaoMateriaPrima = ordemProducao.OrdemProducaoMateriaPrima.Where(f => f.ID == item.ID).FirstOrDefault();

                            if(ordemProducaoMateriaPrima == null)
                            {
                                retorno.Message = "Produto não encontrado";
                                return retorno;
                            }

                            AAEPProduto.SetorId = ordemProducaoMateriaPrima.SetorID;
                            AAEPProduto.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Entrada;
                            AAEPProduto.QtdeNovo = item.Qde;
                            ordemProducaoMateriaPrima.QdeRecusada = ordemProducaoMateriaPrima.QdePlanejada - item.Qde;
                            ordemProducaoMateriaPrima.QdeFinalizada = item.Qde;

                            if(item.Qde < ordemProducaoMateriaPrima.QdePlanejada)
                            {
                                var novoItem = ordemProducaoMateriaPrima.QdePlanejada - item.Qde;
                                ordemProducaoMateriaPrima.QdePerda = novoItem;
                            }

                            var itemParamAtualizarEstoqueProduto = ordemProducaoMateriaPrima.Item;

                            if (itemParamAtualizarEstoqueProduto == null)
                            {
                                itemParamAtualizarEstoqueProduto = context.Item
                                .AsNoTracking()
                                .Where(f => f.ID == ordemProducaoMateriaPrima.ItemID && f.EmpresaID == usuario.EmpresaID)
                                .FirstOrDefault();
                            }

                            var resultProduto = estoqueRepository.AtualizaEstoqueProduto(AAEPProduto, itemParamAtualizarEstoqueProduto);

                            if (!resultProduto.Success)
                            {
                                retorno.Message = resultProduto.Message;
                                return retorno;
                            }

                            AAEP.SetorId = ordemProducaoMateriaPrima.SetorID;
                            AAEP.Qtde = item.Qde;

                            ItemMedida medida = itemParamAtualizarEstoqueProduto.ItemMedida.Where(f => f.Principal).FirstOrDefault();

                            if (medida != null)
                                AAEP.MedidaId = medida.MedidaID;

                            AAEP.Fator = 1;
                            AAEP.OrdemProducaoMateriaPrimaId = ordemProducaoMateriaPrima.ID;

                            var result = estoqueRepository.AtualizaEstoque(AAEP, itemParamAtualizarEstoqueProduto, usuario);

                            if (!result.Success)
                            {
                                retorno.Message = result.Message;
                                return retorno;
                            }

                            var qtdeFinalizada = itemParamAtualizarEstoqueProduto.QuantidadeFracionada ? item.Qde.ToString("N4") : Monetario.ToIntRoundUp(item.Qde).ToString();

                            var historico2 = string.Format("Finalizado matéria prima {0} com quantidade {1}", itemParamAtualizarEstoqueProduto.Nome, qtdeFinalizada);
                            OrdemProducaoHistorico ordemProducaoHistorico2 = CriaHistorico(historico2, usuario);
                            ordemProducaoHistorico2.OrdemProducaoID = ordemProducao.ID;
                            context.OrdemProducaoHistorico.Add(ordemProducaoHistorico2);
                        }
                    }

                    // From here, AAEP describes exits: consumed raw material for Produzir and
                    // product rows for Beneficiar.
                    AAEP.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Saida;

                   if(ordemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Produzir)
                    {
                        // Covers every raw-material row, including those added above in the Normal
                        // model. The submitted line is found by row ID. When none matches, as with
                        // added rows whose ID is still 0, the row's ItemID is compared with the
                        // submitted IDs.
                        foreach (var ordemMaterialPrima in ordemProducao.OrdemProducaoMateriaPrima)
                        {
                            var itemViewModel = model.OrdemProducaoMateriaPrimaFinalizarViewModel.Where(f => f.ID == ordemMaterialPrima.ID).FirstOrDefault();

                            if(itemViewModel == null)
                            {
                                itemViewModel = model.OrdemProducaoMateriaPrimaFinalizarViewModel.Where(f => f.ID == ordemMaterialPrima.ItemID).FirstOrDefault();
                            }

                            // QdeFinalizada is taken from the submitted line, replacing any value
                            // set earlier on the Normal-model rows.
                            ordemMaterialPrima.QdeFinalizada = itemViewModel.Qde;

                            // Manual deductions may not exceed the final consumption, and only the
                            // part not yet deducted leaves stock now. Example: final 10 and
                            // deducted 4 move 6.
                            if(ordemMaterialPrima.QdeBaixada > 0 && ordemMaterialPrima.QdeBaixada > ordemMaterialPrima.QdeFinalizada)
                            {
                                retorno.Message = $"Quantidade baixada {ordemMaterialPrima.QdeBaixada.ToString("N4")} da matéria prima {ordemMaterialPrima.Item.Nome} não pode ser maior que a finalizada {itemViewModel.Qde.ToString("N4")}";
                                return retorno;
                            }

                            var itemMovimentar = ordemMaterialPrima.QdeFinalizada - ordemMaterialPrima.QdeBaixada;

                            AAEPProduto.SetorId = ordemMaterialPrima.SetorID;
                            AAEPProduto.Natureza = AAEP.Natureza;
                            AAEPProduto.QtdeNovo = itemMovimentar;

                            var itemParamAtualizarEstoqueProduto = ordemMaterialPrima.Item;

                            if (itemParamAtualizarEstoqueProduto == null)
                            {
                                itemParamAtualizarEstoqueProduto = context.Item
                                .AsNoTracking()
                                .Where(f => f.ID == ordemMaterialPrima.ItemID && f.EmpresaID == usuario.EmpresaID)
                                .FirstOrDefault();
                            }

                            var resultProduto = estoqueRepository.AtualizaEstoqueProduto(AAEPProduto, itemParamAtualizarEstoqueProduto);

                            if (!resultProduto.Success)
                            {
                                retorno.Message = resultProduto.Message;
                                return retorno;
                            }

                            AAEP.SetorId = ordemMaterialPrima.SetorID;
                            AAEP.Qtde = itemMovimentar;

                            ItemMedida medida = itemParamAtualizarEstoqueProduto.ItemMedida.Where(f => f.Principal).FirstOrDefault();

                            if (medida != null)
                                AAEP.MedidaId = medida.MedidaID;

                            AAEP.Fator = 1;
                            AAEP.OrdemProducaoMateriaPrimaId = ordemMaterialPrima.ID;
                            var result = estoqueRepository.AtualizaEstoque(AAEP, itemParamAtualizarEstoqueProduto, usuario);

                            if (!result.Success)
                            {
                                retorno.Message = result.Message;
                                return retorno;
                            }

                            var qtdeFinalizada = itemParamAtualizarEstoqueProduto.QuantidadeFracionada ? itemMovimentar.ToString("N4") : Monetario.ToIntRoundUp(itemMovimentar).ToString();

                            var historico2 = string.Format("Finalizado matéria prima {0} com quantidade {1}", itemParamAtualizarEstoqueProduto.Nome, qtdeFinalizada);
                            OrdemProducaoHistorico ordemProducaoHistorico2 = CriaHistorico(historico2, usuario);
                            ordemProducaoHistorico2.OrdemProducaoID = ordemProducao.ID;
                            context.OrdemProducaoHistorico.Add(ordemProducaoHistorico2);

                            // A final consumption below plan records the gap as QdePerda; no
                            // ledger entry is made for it here.
                            if(ordemMaterialPrima.QdeFinalizada < ordemMaterialPrima.QdePlanejada)
                            {
                                var novoItem = ordemMaterialPrima.QdePlanejada - ordemMaterialPrima.QdeFinalizada;
                                ordemMaterialPrima.QdePerda = novoItem;
                            }
                        }

                        // Product cost becomes final quantity times unit cost, summed over all
                        // rows. For example, 6 × 2.00 + 3 × 1.50 = 16.50. CustoTotal then adds the
                        // resource total.
                        ordemProducao.CustoTotalProduto = ordemProducao.OrdemProducaoMateriaPrima.Sum(s => s.QdeFinalizada * s.Custo);
                        ordemProducao.CustoTotal = ordemProducao.CustoTotalProduto + ordemProducao.CustoTotalRecurso;
                    }
                    else if (ordemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Beneficiar)
                    {
                        foreach (var ordemProducaoItem in ordemProducao.OrdemProducaoItem)
                        {
                            // For Beneficiar, the product rows leave stock: the concluded quantity
                            // is planned plus added, and only what was not yet deducted moves.
                            // Example: planned 50, added 5 and deducted 20 move 35.
                            ordemProducaoItem.QdeConcluida = ordemProducaoItem.QdePlanejada + ordemProducaoItem.QdeAdicionada;

                            var itemMovimentar = ordemProducaoItem.QdeConcluida - ordemProducaoItem.QdeBaixada;

                            AAEPProduto.SetorId = ordemProducaoItem.SetorID;
                            AAEPProduto.Natureza = AAEP.Natureza;
                            AAEPProduto.QtdeNovo = itemMovimentar;

                            var itemParamAtualizarEstoqueProduto = ordemProducaoItem.Item;

                            if (itemParamAtualizarEstoqueProduto == null)
                            {
                                itemParamAtualizarEstoqueProduto = context.Item
                                .AsNoTracking()
                                .Where(f => f.ID == ordemProducaoItem.ItemID && f.EmpresaID == usuario.EmpresaID)
                                .FirstOrDefault();
                            }

                            var resultProduto = estoqueRepository.AtualizaEstoqueProduto(AAEPProduto, itemParamAtualizarEstoqueProduto);

                            if (!resultProduto.Success)
                            {
                                retorno.Message = resultProduto.Message;
                                return retorno;
                            }

                            AAEP.SetorId = ordemProducaoItem.SetorID;
                            AAEP.Qtde = itemMovimentar;

                            ItemMedida medida = itemParamAtualizarEstoqueProduto.ItemMedida.Where(f => f.Principal).FirstOrDefault();

                            if (medida != null)
                                AAEP.MedidaId = medida.MedidaID;

                            AAEP.Fator = 1;
                            AAEP.OrdemProducaoItemId = ordemProducaoItem.ID;
                            var result = estoqueRepository.AtualizaEstoque(AAEP, itemParamAtualizarEstoqueProduto, usuario);

                            if (!result.Success)
                            {
                                retorno.Message = result.Message;
                                return retorno;
                            }

                            var qtdeFinalizada = itemParamAtualizarEstoqueProduto.QuantidadeFracionada ? itemMovimentar.ToString("N4") : Monetario.ToIntRoundUp(itemMovimentar).ToString();

                            var historico2 = string.Format("Finalizado produto {0} com quantidade {1}", itemParamAtualizarEstoqueProduto.Nome, qtdeFinalizada);
                            OrdemProducaoHistorico ordemProducaoHistorico2 = CriaHistorico(historico2, usuario);
                            ordemProducaoHistorico2.OrdemProducaoID = ordemProducao.ID;
                            context.OrdemProducaoHistorico.Add(ordemProducaoHistorico2);
                        }
                    }

                    foreach (var ordemProducaoRecurso in ordemProducao.OrdemProducaoRecurso)
                    {
                        // A resource's final quantity is its base plus additions: 8 with 2 added
                        // gives 10.
                        ordemProducaoRecurso.QdeFinalizada = ordemProducaoRecurso.QdeAdicionada + ordemProducaoRecurso.Qde;
                    }

                    foreach (var ordemProducaoItem in ordemProducao.OrdemProducaoItem)
                    {
                        var item = ordemProducaoItem.Item;

                        if (item == null)
                        {
                            item = context.Item
                                .AsNoTracking()
                                .Where(f => f.ID == ordemProducaoItem.ItemID && f.EmpresaID == usuario.EmpresaID)
                                .FirstOrDefault();
                        }

                        // Expiry is set only when both Validade and ValidadeTipo exist, counted
                        // from the conclusion set above. Example: 30 in Dias gives the conclusion
                        // plus 30 days. For months and years, the value is cast to a whole number.
                        if (item.Validade.HasValue)
                        {
                            if (item.ValidadeTipo.HasValue)
                            {
                                if (item.ValidadeTipo.Value == (byte)Enumerador.Movimentacao.ValidadeTipo.Dias)
                                {
                                    ordemProducaoItem.Validade = ordemProducao.Conclusao.Value.AddDays(item.Validade.Value);
                                }
                                else if (item.ValidadeTipo.Value == (byte)Enumerador.Movimentacao.ValidadeTipo.Meses)
                                {
                                    ordemProducaoItem.Validade = ordemProducao.Conclusao.Value.AddMonths((int)item.Validade.Value);
                                }
                                else if (item.ValidadeTipo.Value == (byte)Enumerador.Movimentacao.ValidadeTipo.Anos)
                                {
                                    ordemProducaoItem.Validade = ordemProducao.Conclusao.Value.AddYears((int)item.Validade.Value);
                                }
                            }
                        }
                    }


                    if(ordemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Produzir)
                    {
                        // Produzir cost allocation. quantidadeItem is the planned total in other
                        // models and the completed total under PorProducao or
                        // RatearPerdaGanhoEntreOsProdutos. custoUnitario spreads CustoTotal over
                        // that quantity and stays 0 when either is zero. Example: CustoTotal 1000
                        // over 80 completed gives 12.50.
                        var quantidadePlanejada = ordemProducao.OrdemProducaoItem.Sum(s => s.QdePlanejada);

                        var quantidadeItem = quantidadePlanejada;
                        if(painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.PorProducao || painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.RatearPerdaGanhoEntreOsProdutos)
                        {
                            quantidadeItem = ordemProducao.OrdemProducaoItem.Sum(s => s.QdeConcluida);
                        }

                        var custoUnitario = ordemProducao.CustoTotal > 0 && quantidadeItem > 0 ? ordemProducao.CustoTotal / quantidadeItem : 0;

                        // Only item rows that produced something receive a new cost.
                        foreach (var ordemProducaoItem in ordemProducao.OrdemProducaoItem.Where(w => w.QdeConcluida > 0))
                        {
                            var item = ordemProducaoItem.Item;

                            if (item == null)
                            {
                                // This fallback item is read with tracking and supplies the
                                // composition used in the cost formulas below.
                                item = context.Item.Where(f => f.ID == ordemProducaoItem.ItemID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                            }

                            var rendimento = ordemProducaoItem.Rendimento;

                            // A zero yield is treated as 1, so the composition cost is never
                            // divided by zero.
                            if (rendimento == 0)
                                rendimento = 1;

                            // The per-row quantity follows the same model rule as quantidadeItem.
                            var qtdePlanejada = ordemProducaoItem.QdePlanejada;
                            if (painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.PorProducao || painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.RatearPerdaGanhoEntreOsProdutos)
                            {
                                qtdePlanejada = ordemProducaoItem.QdeConcluida;
                            }

                            #region Gravando Valor do item e registrando log

                            //tem que pegar o custo total da ordem de produção e dividir pela quantidade da ordem de produção para dar o custo total de cada item da ordem de produção

                            decimal custoItem;

                            if(ordemProducao.OrdemProducaoItem.Count() == 1)
                            {
                                custoItem = ordemProducao.CustoTotal;
                            }
                            else
                            {
                                //custo de cada item
                                custoItem = (item.ItemComposicao.Sum(s => s.CustoTotal) / rendimento) * ordemProducaoItem.QdePlanejada;
                            }
                            
                            //divide o recurso igualmente em cada item da ordem de produção
                            var custoRecurso = (ordemProducao.CustoTotalRecurso / quantidadeItem) * qtdePlanejada;

                            // The unit cost divides by the per-row quantity and rounds to two
                            // places. Single item: CustoTotal 500 over 100 units gives 5.00.
                            // Several items: composition 2.00 × 50 planned = 100.00, plus a
                            // resource share of 60 / 150 × 50 = 20.00, over 50 units, gives 2.40.
                            decimal custoTotal;

                            if (ordemProducao.OrdemProducaoItem.Count() == 1)
                            {
                                custoTotal = Decimal.Round(custoItem / qtdePlanejada, 2);
                            }
                            else
                            {
                                custoTotal = Decimal.Round((custoItem + custoRecurso) / qtdePlanejada, 2);
                            }

                            decimal custoEsperado;

                            // The expected cost adds the resource share to the composition cost,
                            // divides by yield and rounds. Example: 2.00 + 20.00 with yield 1
                            // gives 22.00. With per-establishment costs, each component
                            // contributes the CustoTotal of its last ItemCusto for this
                            // establishment, loaded through ItemRepository.
                            if (painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.CustoPorEstabelecimento.GetValueOrDefault())
                            {
                                custoEsperado = Decimal.Round((item.ItemComposicao.Sum(s => repositoryItem.ObterPorIdDetachadoComIncludesComposicao(s.ProdutoID).ItemCusto.LastOrDefault(custo => custo.EstabelecimentoID == ordemProducao.EstabelecimentoID).CustoTotal) + custoRecurso) / rendimento, 2);
                            }
                            else
                            {
                                custoEsperado = Decimal.Round((item.ItemComposicao.Sum(s => s.CustoTotal) + custoRecurso) / rendimento, 2);
                            }

                            ordemProducaoItem.CustoEsperado = custoEsperado;

                            // The cost history row records the item's previous CustoTotal, so it
                            // is built before the item's cost fields are overwritten below.
                            // Estornar finds these rows by OrdemProducaoID to restore the earlier
                            // costs.
                            ItemCusto infoCusto = new ItemCusto();
                            infoCusto.GUID = Guid.NewGuid();
                            infoCusto.Inclusao = DateTime.Now;
                            infoCusto.Edicao = DateTime.Now;
                            infoCusto.ItemID = ordemProducaoItem.ItemID;
                            infoCusto.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                            infoCusto.OrdemProducaoID = ordemProducao.ID;
                            infoCusto.CustoAnterior = ordemProducaoItem.Item.CustoTotal;
                            infoCusto.Valor = custoTotal;
                            infoCusto.CustoCompra = custoTotal;
                            infoCusto.CustoTotal = custoTotal;
                            infoCusto.CustoEsperado = custoEsperado;
                            infoCusto.SetorID = ordemProducaoItem.SetorID;
                            context.ItemCusto.Add(infoCusto);

                            // The item master, the order row and the history row all receive the
                            // same unit and expected cost.
                            ordemProducaoItem.Item.Custo = custoTotal;
                            ordemProducaoItem.Item.CustoCompra = custoTotal;
                            ordemProducaoItem.Item.CustoTotal = custoTotal;
                            ordemProducaoItem.Item.CustoEsperado = custoEsperado;

                            ordemProducaoItem.Custo = custoTotal;
                            ordemProducaoItem.CustoEsperado = custoEsperado;

                            // AtualizaCustos receives the new unit cost; a failure returns its
                            // message uncommitted.
                            var resultItemCusto = repositoryItem.AtualizaCustos(ordemProducaoItem.ItemID, custoTotal);

                            if (!resultItemCusto.Success)
                            {
                                retorno.Message = resultItemCusto.Message;
                                return retorno;
                            }
                            #endregion
                        }

                        // This is custoUnitario times the gap between planned and used quantity.
                        // In models where both totals are the planned sum, the gap is 0. Example
                        // under PorProducao: 12.50 × (100 - 80) = 250.00. A negative gap, from
                        // completing more than planned, posts nothing.
                        decimal custoPerda = (custoUnitario / 1000m) * ((quantidadePlanejada - quantidadeItem) * 1000m);

                        if (custoPerda > 0)
                        {
                            var historico = string.Format("Perda na produção de R$ {0}", custoPerda.ToString("N"));
                            OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                            ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                            context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);

                            // The expense entry is made only under PorProducao or
                            // RatearPerdaGanhoEntreOsProdutos, the only models where the gap can
                            // be non-zero. The account check afterwards refuses the call when no
                            // loss account is configured.
                            if (painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.PorProducao || painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.RatearPerdaGanhoEntreOsProdutos)
                            {
                                PlanoContaResultado planoContaResultado = new PlanoContaResultado();
                                planoContaResultado.GUID = Guid.NewGuid();
                                planoContaResultado.Inclusao = DateTime.Now;
                                planoContaResultado.Edicao = DateTime.Now;
                                planoContaResultado.Emissao = DateTime.Now;
                                planoContaResultado.EmpresaID = usuario.EmpresaID;
                                planoContaResultado.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                                planoContaResultado.PlanoContaID = painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value;
                                planoContaResultado.Tipo = (byte)Enumerador.Financeiro.PlanoContaResultadoTipo.Despesa;
                                planoContaResultado.Valor = custoPerda;
                                context.PlanoContaResultado.Add(planoContaResultado);
                            }

                            if (painelControle == null || painelControle.PainelControleManufatura == null || !painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.HasValue || painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value == 0)
                            {
                                retorno.Message = "Configure o plano de conta de perda de matéria prima no painel de controle";
                                return retorno;
                            }
                        }
                    }

                    // Beneficiar cost allocation. Despite its name, quantidadePlanejada holds the
                    // sum of the product items' current CustoTotal. quantidadeItem is the
                    // completed quantity of non-Apara items. Under PorProducao or
                    // RatearPerdaGanhoEntreOsProdutosProducao, it is replaced by the planned total
                    // of all items.
                    if (ordemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Beneficiar)
                    {
                        var quantidadePlanejada = ordemProducao.OrdemProducaoItem.Sum(s => s.Item.CustoTotal);
                        var quantidadeItem = ordemProducao.OrdemProducaoItem.Where(w => !w.Item.Apara).Sum(s => s.QdeConcluida);

                        if(painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.PorProducao || painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.RatearPerdaGanhoEntreOsProdutosProducao)
                        {
                            quantidadeItem = ordemProducao.OrdemProducaoItem.Sum(s => s.QdePlanejada);
                        }

                        // Raw-material weight sums final quantity times PesoBruto for non-Apara
                        // rows, or the plain quantity when PesoBruto is 0. pesoProduto is the
                        // product quantity minus that weight.
                        var quantidadeMateriaPrima = ordemProducao.OrdemProducaoMateriaPrima.Where(w => !w.Item.Apara).Sum(s => s.Item.PesoBruto != 0 ? s.QdeFinalizada * s.Item.PesoBruto : s.QdeFinalizada);
                        var pesoProduto = quantidadeItem - quantidadeMateriaPrima;

                        #region Valor do beneficiamento

                        // The 1000 factors cancel. With weight above zero, the loss is cost sum ×
                        // quantity / weight × difference: 2 × 100 / 80 × 20 = 50. With weight 0,
                        // the division is skipped.
                        decimal custoPerda = (quantidadePlanejada * quantidadeItem / 1000m) * (pesoProduto * 1000m);
                        if(quantidadeMateriaPrima > 0)
                        {
                            custoPerda = (quantidadePlanejada * quantidadeItem / 1000m) / quantidadeMateriaPrima * (pesoProduto * 1000m);
                        }

                        decimal custoTotalRestante = 0;
                        var perdaLancada = false;

                        foreach (var item in ordemProducao.OrdemProducaoMateriaPrima)
                        {
                            // Only non-Apara raw materials with a final quantity are priced.
                            if(item.QdeFinalizada != 0 && !item.Item.Apara)
                            {
                                var itemParamItemCusto = item.Item;

                                if(itemParamItemCusto == null)
                                {
                                    itemParamItemCusto = context.Item.Where(f => f.ID == item.ItemID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                                }

                                // A zero PesoBruto is overwritten with 1 on the item itself, so
                                // the cost becomes the cost sum alone.
                                if(itemParamItemCusto.PesoBruto == 0)
                                {
                                    itemParamItemCusto.PesoBruto = 1;
                                }

                                // The base cost is the cost sum times the row's weight: 2 × 0.5 =
                                // 1.00. Under PorProducao or the Producao rateio model, the loss
                                // per product unit is added first: (2 + 50 / 100) × 0.5 = 1.25.
                                var custoTotalRestanteItem = (quantidadePlanejada / 1000m) * (itemParamItemCusto.PesoBruto * 1000m);
                                var custoTotalFinal = custoTotalRestanteItem;

                                if(painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.PorProducao || painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.RatearPerdaGanhoEntreOsProdutosProducao)
                                {
                                    custoTotalFinal = ((quantidadePlanejada + (custoPerda / quantidadeItem)) / 1000m) * (itemParamItemCusto.PesoBruto * 1000m);
                                }

                                if(custoTotalFinal > 0)
                                {
                                    custoTotalRestante = custoTotalRestante + custoTotalFinal;

                                    // A new cost is stored only when it differs from the item's
                                    // CustoTotal rounded to two places. CustoEsperado keeps the
                                    // base value, without the loss share.
                                    if (decimal.Round(itemParamItemCusto.CustoTotal, 2) != custoTotalFinal)
                                    {
                                        ItemCusto infoCusto = new ItemCusto();
                                        infoCusto.GUID = Guid.NewGuid();
                                        infoCusto.Inclusao = DateTime.Now;
                                        infoCusto.Edicao = DateTime.Now;
                                        infoCusto.ItemID = item.ItemID;
                                        infoCusto.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                                        infoCusto.OrdemProducaoID = ordemProducao.ID;
                                        infoCusto.CustoAnterior = itemParamItemCusto.CustoTotal;
                                        infoCusto.Valor = custoTotalFinal;
                                        infoCusto.CustoCompra = custoTotalFinal;
                                        infoCusto.CustoTotal = custoTotalFinal;
                                        infoCusto.CustoEsperado = custoTotalRestanteItem;
                                        infoCusto.Quantidade = item.QdeFinalizada;
                                        infoCusto.SetorID = item.SetorID;
                                        if(item.MedidaID.HasValue)
                                            infoCusto.MedidaID = item.MedidaID.Value;
                                        context.ItemCusto.Add(infoCusto);

                                        itemParamItemCusto.Custo = custoTotalFinal;
                                        itemParamItemCusto.CustoCompra = custoTotalFinal;
                                        itemParamItemCusto.CustoTotal = custoTotalFinal;
                                        itemParamItemCusto.CustoEsperado = custoTotalRestanteItem;
                                        item.Custo = custoTotalFinal;
                                        item.CustoEsperado = custoTotalRestanteItem;

                                        var resultItemCusto = repositoryItem.AtualizaCustos(item.ItemID, custoTotalFinal);

                                        if (!resultItemCusto.Success)
                                        {
                                            retorno.Message = resultItemCusto.Message;
                                            return retorno;
                                        }
                                    }
                                }

                                // This sits inside the material loop, but only the first qualifying
                                // material adds the history line and ledger entry for custoPerda.
                                if(custoPerda > 0 && !perdaLancada)
                                {
                                    perdaLancada = true;
                                    var historico = string.Format("Perda no beneficiamento de R$ {0}", custoPerda.ToString("N"));
                                    OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                                    ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                                    context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);

                                    if (painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.PorProducao || painelControle.PainelControleManufatura.Modelo == (byte)Enumerador.Manufatura.OrdemProducaoModelo.RatearPerdaGanhoEntreOsProdutosProducao)
                                    {
                                        PlanoContaResultado planoContaResultado = new PlanoContaResultado();
                                        planoContaResultado.GUID = Guid.NewGuid();
                                        planoContaResultado.Inclusao = DateTime.Now;
                                        planoContaResultado.Edicao = DateTime.Now;
                                        planoContaResultado.Emissao = DateTime.Now;
                                        planoContaResultado.EmpresaID = usuario.EmpresaID;
                                        planoContaResultado.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                                        planoContaResultado.PlanoContaID = painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value;
                                        planoContaResultado.Tipo = (byte)Enumerador.Financeiro.PlanoContaResultadoTipo.Despesa;
                                        planoContaResultado.Valor = custoPerda;
                                        context.PlanoContaResultado.Add(planoContaResultado);
                                    }

                                    if (painelControle == null || painelControle.PainelControleManufatura == null || !painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.HasValue || painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value == 0)
                                    {
                                        retorno.Message = "Configure o plano de conta de perda de matéria prima no painel de controle";
                                        return retorno;
                                    }
                                }
                            }                            
                        }
                        #endregion
                    }

                    // When the stored note is non-empty and the request changes it, a history line
                    // keeps the old text before the new note replaces it. An empty stored note is
                    // replaced without a history line.
                    if (!string.IsNullOrEmpty(ordemProducao.Observacao) && ordemProducao.Observacao != model.Observacao)
                    {
                        OrdemProducaoHistorico ordemProducaoHistorico2 = CriaHistorico("Observação alterada: " + ordemProducao.Observacao, usuario);
                        ordemProducaoHistorico2.OrdemProducaoID = ordemProducao.ID;
                        context.OrdemProducaoHistorico.Add(ordemProducaoHistorico2);
                    }

                    ordemProducao.Observacao = model.Observacao;

                    // One save and one commit cover status, movements, costs, ledger entries and
                    // history. Synchronisation follows as in Cancelar, except that the panel's
                    // GerenciadorFila is passed where Cancelar and Estornar pass false.
                    context.SaveChangesBasic();
                    transaction.Commit();

                    var atualizacaoEstoque = AtualizaEstoque(ordemProducao);

                    if (atualizacaoEstoque.Result.Any() && painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.CaixaSincronizacaoAutomatica)
                    {
                        List<RabbitPorViewModel> estabelecimentosDestino = new List<RabbitPorViewModel>();

                        #region Buscando lista de caixas da empresa

                        if (painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor == (byte)Enumerador.Configuracao.CaixaSincronizacaoRabbitPor.Estabelecimento)
                        {
                            EmpresaRepository empresaRepository = new EmpresaRepository(context);

                            estabelecimentosDestino = empresaRepository.ObterTodosEstabelecimentosRabbit(usuario.EmpresaID)
                                .Select(s => new RabbitPorViewModel()
                                {
                                    GUID = s.GUID,
                                    Nome = s.Nome,
                                })
                                .ToList();
                        }
                        else
                        {
                            FrenteCaixaRepository frenteCaixaRepository = new FrenteCaixaRepository(context);

                            estabelecimentosDestino = frenteCaixaRepository.ObterTodosDesktopEmpresaParaMensageiro(usuario.EmpresaID);
                        }
                        #endregion

                        var data = repositoryItem.GetJsonAtualizaEstoque(atualizacaoEstoque.Result);

                        MensageiroRepository mensageiroRepository = new MensageiroRepository(context);

                        mensageiroRepository.Enviar(
                                data,
                                painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbit,
                                estabelecimentosDestino,
                                nameof(Enumerador.Configuracao.OperacaoMensageiroEnum.produtoatualizarestoque),
                                usuario,
                                painelControle.PainelControleMovimentacao.GerenciadorFila,
                                ordemProducao.GUID
                            );
                    }

                    retorno.Success = true;
                    return retorno;
                }
                catch (Exception ex)
                {
                    retorno.Message = Infra.Resource.InnerException.Exception(ex);
                    return retorno;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Sums, over the given order items, the composition quantity of one component product,
        /// taking the first matching composition line of each item. Example: two items listing
        /// product 7 at 0.5 and 1.5 give 2.0; items without it add nothing. Each Item and its
        /// ItemComposicao must be reachable.
        /// </summary>
        private decimal QuantidadeDentroDaComposicao(List<OrdemProducaoItem> itens, long itemDentroComposicao)
        {
            var itemComposicao = 0m;

            foreach (var item in itens)
            {
                var itemComp = item.Item.ItemComposicao.Where(f => f.ProdutoID== itemDentroComposicao).FirstOrDefault();

                if(itemComp != null)
                {
                    itemComposicao = itemComposicao + itemComp.Qtde;
                }
            }

            return itemComposicao;
        }

        /// <summary>
        /// Reverses a finished order in one transaction. Its stock entries are cancelled, reported
        /// losses are posted as in Cancelar, the status becomes Estornado, and item costs set by
        /// this order are rolled back. Stock is synchronised after the commit.
        /// </summary>
        public GenericSimpleResult Estornar(OrdemProducaoViewModel model, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            ItemRepository repositoryItem = new ItemRepository(context);

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    OrdemProducao ordemProducao = context.OrdemProducao.Where(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                    if (ordemProducao == null)
                    {
                        retorno.Message = "Ordem de produção não encontrado";
                        return retorno;
                    }

                    // Only a Finalizado order can be reversed.
                    if (ordemProducao.Situacao != (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Finalizado)
                    {
                        retorno.Message = "Ordem de produção não se encontra finalizado";
                        return retorno;
                    }

                    // Marks cancelled every stock entry linked to the order, including those
                    // Finalizar wrote. The loss movements below are written afresh.
                    var estoqueGrp = context.Estoque.Where(w => w.EmpresaID == ordemProducao.EmpresaID && w.OrdemProducaoID == ordemProducao.ID).ToList();

                    foreach (var grp in estoqueGrp)
                    {
                        grp.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Cancelado;
                    }

                    EstoqueRepository estoqueRepository = new EstoqueRepository(context);

                    AtualizaEstoqueParametroViewModel AAEP = new AtualizaEstoqueParametroViewModel();
                    AAEP.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                    AAEP.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Saida;
                    AAEP.Tipo = Convert.ToByte(Enumerador.Estoque.EstoqueTipo.OrdemProducao);
                    AAEP.OrdemProducaoId = ordemProducao.ID;
                    AAEP.EstabelecimentoId = ordemProducao.EstabelecimentoID;

                    // The movement date follows Cancelar: the stored conclusion when present,
                    // otherwise now, and never in the future.
                    if (ordemProducao.Conclusao.HasValue)
                    {
                        AAEP.Emissao = Convert.ToDateTime(ordemProducao.Conclusao.ToString() + " " + ordemProducao.ConclusaoHora);
                    }
                    else
                    {
                        AAEP.Emissao = DateTime.Now;
                    }

                    if (AAEP.Emissao > DateTime.Now)
                    {
                        retorno.Message = "Campo Conclusão não pode ser maior que a data atual";
                        return retorno;
                    }

                    var painelControle = context.PainelControle.AsNoTracking().Where(f => f.EmpresaID == usuario.EmpresaID).FirstOrDefault();

                    #region saida estoque materia prima
                    // Loss handling matches Cancelar: a balance correction against QdeBaixada, a
                    // full-loss exit movement, an expense for Produzir orders and a history line.
                    foreach (var item in model.OrdemProducaoMateriaPrimaViewModel.Where(w => w.Qde > 0))
                    {
                        OrdemProducaoMateriaPrima ordemProducaoMateriaPrima = ordemProducao.OrdemProducaoMateriaPrima.Where(f => f.ID == item.ID).FirstOrDefault();

                        if (ordemProducaoMateriaPrima == null)
                        {
                            retorno.Message = "Matéria prima não encontrado";
                            return retorno;
                        }

                        if (painelControle.PainelControleManufatura == null || painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID == null || painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value == 0)
                        {
                            retorno.Message = "Configure o plano de conta de perda de matéria prima no painel de controle";
                            return retorno;
                        }

                        ordemProducaoMateriaPrima.QdePerda = item.Qde;

                        AtualizaEstoqueProdutoParametroViewModel AAEPProduto = new AtualizaEstoqueProdutoParametroViewModel();
                        AAEPProduto.EstabelecimentoId = ordemProducao.EstabelecimentoID;
                        AAEPProduto.SetorId = ordemProducaoMateriaPrima.SetorID;
                        AAEPProduto.NovoRegistro = true;

                        if (ordemProducaoMateriaPrima.QdeBaixada > item.Qde)
                        {
                            var novoItem = ordemProducaoMateriaPrima.QdeBaixada - item.Qde;

                            AAEPProduto.Natureza = (short)Enumerador.Movimentacao.MovimentoNatureza.Entrada;
                            AAEPProduto.QtdeNovo = novoItem;
                            var resultProduto = estoqueRepository.AtualizaEstoqueProduto(AAEPProduto, ordemProducaoMateriaPrima.Item);

                            if (!resultProduto.Success)
                            {
                                retorno.Message = resultProduto.Message;
                                return retorno;
                            }
                        }
                        else if (item.Qde > ordemProducaoMateriaPrima.QdeBaixada)
                        {
                            var novoItem = item.Qde - ordemProducaoMateriaPrima.QdeBaixada;
                            AAEPProduto.Natureza = AAEP.Natureza;
                            AAEPProduto.QtdeNovo = novoItem;
                            var resultProduto = estoqueRepository.AtualizaEstoqueProduto(AAEPProduto, ordemProducaoMateriaPrima.Item);

                            if (!resultProduto.Success)
                            {
                                retorno.Message = resultProduto.Message;
                                return retorno;
                            }
                        }

                        AAEP.SetorId = ordemProducaoMateriaPrima.SetorID;
                        AAEP.Qtde = item.Qde;

                        ItemMedida medida = ordemProducaoMateriaPrima.Item.ItemMedida.Where(f => f.Principal).FirstOrDefault();

                        if (medida != null)
                            AAEP.MedidaId = medida.MedidaID;

                        AAEP.Fator = 1;
                        AAEP.OrdemProducaoMateriaPrimaId = ordemProducaoMateriaPrima.ID;


                        var result = estoqueRepository.AtualizaEstoque(AAEP, ordemProducaoMateriaPrima.Item, usuario);

                        if (!result.Success)
                        {
                            retorno.Message = result.Message;
                            return retorno;
                        }

                        if (ordemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Produzir)
                        {
                            PlanoContaResultado planoContaResultado = new PlanoContaResultado();
                            planoContaResultado.GUID = Guid.NewGuid();
                            planoContaResultado.Inclusao = DateTime.Now;
                            planoContaResultado.Edicao = DateTime.Now;
                            planoContaResultado.Emissao = DateTime.Now;
                            planoContaResultado.EmpresaID = usuario.EmpresaID;
                            planoContaResultado.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                            planoContaResultado.PlanoContaID = painelControle.PainelControleManufatura.PlanoContaPerdaMateriaPrimaID.Value;
                            planoContaResultado.Tipo = (byte)Enumerador.Financeiro.PlanoContaResultadoTipo.Despesa;
                            planoContaResultado.Valor = ordemProducaoMateriaPrima.Item.CustoTotal * item.Qde;
                            context.PlanoContaResultado.Add(planoContaResultado);
                        }

                        var historico = string.Format("Perda produto {0} com quantidade {1}", item.ItemNome, item.Qde.ToString("N"));
                        OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                        ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                        context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);
                    }
                    #endregion

                    #region lançar dinheiro no financeiro referente a perda do recurso no estornar
                    // Resource losses likewise post industrial cost on the resource-loss account.
                    foreach (var item in model.OrdemProducaoRecursoViewModel.Where(w => w.Qde > 0))
                    {
                        OrdemProducaoRecurso ordemProducaoRecurso = ordemProducao.OrdemProducaoRecurso.Where(f => f.ID == item.ID).FirstOrDefault();

                        if (ordemProducaoRecurso == null)
                        {
                            retorno.Message = "Recurso não encontrado";
                            return retorno;
                        }

                        ordemProducaoRecurso.QdePerda = item.Qde;

                        if (painelControle.PainelControleManufatura == null || painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID == null || painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID.Value == 0)
                        {
                            retorno.Message = "Configure o plano de conta de perda de recurso no painel de controle";
                            return retorno;
                        }

                        PlanoContaResultado planoContaResultado = new PlanoContaResultado();
                        planoContaResultado.GUID = Guid.NewGuid();
                        planoContaResultado.Inclusao = DateTime.Now;
                        planoContaResultado.Edicao = DateTime.Now;
                        planoContaResultado.Emissao = DateTime.Now;
                        planoContaResultado.EmpresaID = usuario.EmpresaID;
                        planoContaResultado.EstabelecimentoID = ordemProducao.EstabelecimentoID;
                        planoContaResultado.PlanoContaID = painelControle.PainelControleManufatura.PlanoContaPerdaRecursoID.Value;
                        planoContaResultado.Tipo = (byte)Enumerador.Financeiro.PlanoContaResultadoTipo.CustoIndustria;
                        planoContaResultado.Valor = ordemProducaoRecurso.CustoTotal * item.Qde;
                        context.PlanoContaResultado.Add(planoContaResultado);

                        var historico = string.Format("Perda no recurso {0} com quantidade {1}", item.RecursoNome, item.Qde.ToString("N"));
                        OrdemProducaoHistorico ordemProducaoHistorico = CriaHistorico(historico, usuario);
                        ordemProducaoHistorico.OrdemProducaoID = ordemProducao.ID;
                        context.OrdemProducaoHistorico.Add(ordemProducaoHistorico);

                    }
                    #endregion

                    ordemProducao.Situacao = (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Estornado;

                    // Cost rollback: each cost history row created by this order sends its item
                    // back to its latest other cost row by Inclusao, and the row is then deleted.
                    // Example: an earlier row of 3.00 and this order's row of 4.00 restore 3.00.
                    // With no other row, every cost field is zeroed.
                    var custosItens = context.ItemCusto.Where(f => f.OrdemProducaoID == ordemProducao.ID);

                    foreach(var itemCusto in custosItens)
                    {
                        var item = context.Item.Where(f => f.ID == itemCusto.ItemID).FirstOrDefault();

                        var custo = item.ItemCusto.OrderByDescending(x => x.Inclusao).Where(x => x.ID != itemCusto.ID).FirstOrDefault();

                        if(custo != null)
                        {
                            item.Custo = custo.Valor;
                            item.CustoCompra = custo.CustoCompra;
                            item.CustoFrete = custo.CustoFrete;
                            item.CustoICMS = custo.CustoICMS;
                            item.CustoIPI = custo.CustoIPI;
                            item.CustoSeguro = custo.CustoSeguro;

                            // A stored CustoTotal of 0 falls back to Valor.
                            if(custo.CustoTotal != 0)
                            {
                                item.CustoTotal = custo.CustoTotal;
                            }
                            else
                            {
                                item.CustoTotal = custo.Valor;
                            }
                        }
                        else
                        {
                            item.Custo = 0;
                            item.CustoCompra = 0;
                            item.CustoFrete = 0;
                            item.CustoICMS = 0;
                            item.CustoIPI = 0;
                            item.CustoSeguro = 0;
                            item.CustoTotal = 0;
                        }

                        // AtualizaCustos receives the restored total; a failure returns its
                        // message uncommitted.
                        var resultItemCusto = repositoryItem.AtualizaCustos(item.ID, item.CustoTotal);

                        if (!resultItemCusto.Success)
                        {
                            retorno.Message = resultItemCusto.Message;
                            return retorno;
                        }

                        // The order's cost row is removed after the item has been restored from
                        // the other rows.
                        context.ItemCusto.Remove(itemCusto);
                    }


                    context.SaveChangesBasic();
                    transaction.Commit();

                    // Collected after the commit, as in Cancelar and Finalizar.
                    var atualizacaoEstoque = AtualizaEstoque(ordemProducao);

                    if (atualizacaoEstoque.Result.Any() && painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.CaixaSincronizacaoAutomatica)
                    {
                        List<RabbitPorViewModel> estabelecimentosDestino = new List<RabbitPorViewModel>();

                        #region Buscando lista de caixas da empresa

                        if (painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor == (byte)Enumerador.Configuracao.CaixaSincronizacaoRabbitPor.Estabelecimento)
                        {
                            EmpresaRepository empresaRepository = new EmpresaRepository(context);

                            estabelecimentosDestino = empresaRepository.ObterTodosEstabelecimentosRabbit(usuario.EmpresaID)
                                .Select(s => new RabbitPorViewModel()
                                {
                                    GUID = s.GUID,
                                    Nome = s.Nome,
                                })
                                .ToList();
                        }
                        else
                        {
                            FrenteCaixaRepository frenteCaixaRepository = new FrenteCaixaRepository(context);

                            estabelecimentosDestino = frenteCaixaRepository.ObterTodosDesktopEmpresaParaMensageiro(usuario.EmpresaID);
                        }
                        #endregion

                        var data = repositoryItem.GetJsonAtualizaEstoque(atualizacaoEstoque.Result);

                        MensageiroRepository mensageiroRepository = new MensageiroRepository(context);

                        mensageiroRepository.Enviar(
                                data,
                                painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbit,
                                estabelecimentosDestino,
                                nameof(Enumerador.Configuracao.OperacaoMensageiroEnum.produtoatualizarestoque),
                                usuario,
                                false,
                                ordemProducao.GUID
                            );
                    }

                    retorno.Success = true;
                    return retorno;
                }
                catch (Exception ex)
                {
                    retorno.Message = Infra.Resource.InnerException.Exception(ex);
                    return retorno;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns item rows of Produzir orders in the user's company where the user is the
        /// responsible person and the order is Planejado, EmProducao or Pausado. PessoaID must have
        /// a value.
        /// </summary>
        public List<OrdemProducaoItem> ObterPorResponsavelIniciadaOuPendenteOuPausado(Usuario usuario)
        {
            return context.OrdemProducaoItem.Where(w => w.OrdemProducao.EmpresaID == usuario.EmpresaID
               && w.OrdemProducao.ColaboradorID == usuario.PessoaID.Value
               && w.OrdemProducao.Tipo == (byte)Enumerador.Manufatura.ProducaoTipo.Produzir
               && (
               w.OrdemProducao.Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao
               || w.OrdemProducao.Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Pausado
               || w.OrdemProducao.Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Planejado)).ToList();
        }

        /// <summary>
        /// Maps every stock row linked to the order, whatever its Situacao, to the flat view model
        /// used for cash synchronisation, with GUIDs as text and dates formatted. Result is created
        /// before the try, so callers can test Result.Any() even when loading fails; Success then
        /// stays false and Message holds the error.
        /// </summary>
        public GenericResult<List<AtualizarEstoqueViewModel>> AtualizaEstoque(OrdemProducao model)
        {
            var result = new GenericResult<List<AtualizarEstoqueViewModel>>();
            result.Result = new List<AtualizarEstoqueViewModel>();
            try
            { 
                // Item and Setor are included because their GUIDs are read for every row.
                var estoque = context.Estoque
                    .Include(i => i.Item)
                    .Include(i => i.Setor)
                    .Where(e => e.OrdemProducaoID == model.ID && e.EmpresaID == model.EmpresaID).ToList();

                foreach (var item in estoque)
                {
                    AtualizarEstoqueViewModel estoqueViewModel = new AtualizarEstoqueViewModel();
                    estoqueViewModel.Guid = item.GUID;
                    estoqueViewModel.Situacao = item.Situacao;
                    estoqueViewModel.Natureza = item.Natureza;
                    // The establishment GUID comes from the order passed in, and each stock row's
                    // Tipo must have a value.
                    estoqueViewModel.ItemGuid = item.Item.GUID.ToString();
                    estoqueViewModel.Quantidade = item.Qde;
                    estoqueViewModel.Fator = item.Fator;
                    estoqueViewModel.Emissao = item.Emissao.ToString("dd/MM/yyyy HH:mm");
                    estoqueViewModel.EstabelecimentoGuid = model.Estabelecimento.GUID.ToString();
                    estoqueViewModel.SetorGuid = item.Setor.GUID.ToString();
                    estoqueViewModel.Tipo = item.Tipo.Value;

                    // The optional GUIDs and the expiry are filled only when present; otherwise
                    // the view-model fields stay at their defaults.
                    if (item.TransacaoGUID.HasValue)
                        estoqueViewModel.TransacaoGuid = item.TransacaoGUID.Value.ToString();

                    if (item.TransacaoPaiGUID.HasValue)
                        estoqueViewModel.TransacaoPaiGuid = item.TransacaoPaiGUID.Value.ToString();

                    estoqueViewModel.Lote = item.Lote;
                    estoqueViewModel.Fabricacao = item.Fabricacao;
                    estoqueViewModel.Serie = item.Serie;
                    if (item.Vencimento.HasValue)
                    {
                        estoqueViewModel.DataVencimento = item.Vencimento.Value.ToShortDateString();
                    }

                    result.Result.Add(estoqueViewModel);
                }

                result.Success = true;

            }
            catch (Exception err)
            {
                result.Message = Infra.Resource.InnerException.Exception(err);
            }

            return result;
        }

        /// <summary>
        /// Production agenda: one row per order item with item, sector, area and responsible
        /// person, for the user's company and establishment. The filters repeat Pesquisa, including
        /// 10 meaning any Situacao or Tipo. All joins are INNER, so items without a sector, area or
        /// responsible person are left out.
        /// </summary>
        public List<AgendaProducaoViewModel> PesquisaAgendaProducao(AgendaProducaoFiltroViewModel filtros, Usuario usuario)
        {
            var inicio = Convert.ToDateTime(filtros.Inicio).ToString("MM/dd/yyyy 00:00:00.000");
            var fim = Convert.ToDateTime(filtros.Fim).ToString("MM/dd/yyyy 23:59:59.997");

            var filtro = "";

            if (filtros.TipoPeriodo == 0)
                filtro = $" OP.Emissao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 1)
                filtro = $" OP.Inclusao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 2)
                filtro = $" OP.Inicio BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 3)
                filtro = $" OP.PrevisaoConclusao BETWEEN '{inicio}' AND '{fim}' ";
            else if (filtros.TipoPeriodo == 4)
                filtro = $" OP.Conclusao BETWEEN '{inicio}' AND '{fim}' ";


            if (!string.IsNullOrEmpty(filtros.NumeroPedido))
            {
                filtro += " AND OP.NumeroPedido = " + Infra.Security.SQLInjection.GetValor(filtros.NumeroPedido);
            }

            if (filtros.AreaId > 0)
            {
                filtro += " AND OP.ManufaturaAreaID = " + filtros.AreaId;
            }

            if (filtros.PrioridadeId > 0)
            {
                filtro += " AND OP.ManufaturaPrioridadeID = " + filtros.PrioridadeId;
            }

            if (filtros.Situacao != 10)
            {
                filtro += " AND OP.Situacao = " + filtros.Situacao;
            }

            if (filtros.Tipo != 10)
            {
                filtro += " AND OP.Tipo = " + filtros.Tipo;
            }

            // Column aliases such as OrdemProducaoItemID, ItemNome and Setor are what map the
            // columns onto AgendaProducaoViewModel.
            string query = string.Format(@"SELECT 
                                        OI.ID OrdemProducaoItemID,
	                                    OP.Emissao,
	                                    OP.PrevisaoConclusao,
	                                    OP.Inicio,
	                                    OP.Conclusao,
	                                    OP.Numero,
	                                    I.Codigo ItemCodigo,
	                                    I.Nome ItemNome,
	                                    i.QuantidadeFracionada,
	                                    OI.QdePlanejada,
	                                    OI.QdeConcluida,
	                                    S.Nome Setor,
	                                    OP.Situacao,
	                                    P.Nome PessoaNome,
	                                    P.Apelido PessoaApelido,
                                        OI.Validade,
                                        A.Nome Area
                                    FROM
	                                    Manufatura.OrdemProducaoItem OI
	                                    INNER JOIN Manufatura.OrdemProducao OP ON OI.OrdemProducaoID = OP.ID
                                        INNER JOIN Manufatura.ManufaturaArea A ON OP.ManufaturaAreaID = A.ID
	                                    INNER JOIN Movimentacao.Item I ON OI.ItemID = I.ID
	                                    INNER JOIN Estoque.Setor S ON OI.SetorID = S.ID
	                                    INNER JOIN Pessoa P ON OP.ColaboradorID = P.ID
                                    WHERE
	                                    OP.EmpresaID = {0} AND OP.EstabelecimentoID = {1} AND {2}", usuario.EmpresaID, usuario.EstabelecimentoID, filtro);
            return context.Database.SqlQuery<AgendaProducaoViewModel>(query).ToList();
        }
    }
}
