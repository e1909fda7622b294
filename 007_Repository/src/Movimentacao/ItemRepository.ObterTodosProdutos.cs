/*
 * Reads a company's items for selling, export and mobile integration, either with raw SQL text
 * passed to Database.SqlQuery and mapped onto view models, or with LINQ over context.Item. Most
 * queries are limited to Tipo = 1 items of one EmpresaID; ObterTodosServicos reads Tipo = 2
 * instead. The establishment-aware queries use one rule in both SQL and LINQ: an item qualifies if
 * it has no ItemEstabelecimento rows at all, or has one for the given establishment. ListarCSV
 * builds its filter text step by step and runs each comma-separated id list through ApenasIds
 * before splicing it into the SQL. The methods share only the context field, and the two lookups
 * by code call ReloadContext before they query.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Models.Movimentacao;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class ItemRepository : GenericRepository<Item>
    {
        /// <summary>
        /// Returns one row per matching ItemPreco row. The inner join drops any item that has no
        /// price in price table precoId, so an item priced only in other tables does not appear.
        /// Rows are limited to the company and category, with Status 0, Ativo, DisponivelParaVenda
        /// and Tipo 1, exclude ProdutoTipo 4, and are sorted by Nome.
        /// </summary>
        public List<ItemTop20ViewModel> ObterTodosProdutosAtivosSemInsumoCategoria(int empresaId, int categoriaId, int precoId)
        {
            // string.Format puts empresaId, categoriaId and precoId into {0}, {1} and {2}.
            // SqlQuery maps result columns to properties by name, so the selected column names
            // must stay in step with ItemTop20ViewModel.
            string sql = string.Format(
                               "SELECT " +
	                                    "I.ID," +
                                        "I.Codigo," +
	                                    "I.Nome," +
                                        "I.Imagem," +
	                                    "I.QuantidadeFracionada," +
	                                    "IP.Preco," +
                                        "I.ProdutoTipo," +
                                        "I.GUID" +                        
                                    " FROM " +
	                                    "Movimentacao.Item I" +
	                                    " INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID" +
                                    " WHERE" +
	                                    " I.EmpresaID = {0}" +
                                        " AND I.Status = 0" +
	                                    " AND I.Ativo = 1" +
                                        " AND I.DisponivelParaVenda = 1" +
	                                    " AND I.CategoriaID = {1}" +
	                                    " AND I.Tipo = 1"+
	                                    " AND I.ProdutoTipo NOT IN (4)" +
	                                    " AND IP.Precoid = {2}" +
                                    " ORDER BY I.Nome", empresaId, categoriaId, precoId);
            // ToList runs the query at once, and the rows come back as view-model objects rather
            // than tracked Item entities.
            return context.Database.SqlQuery<ItemTop20ViewModel>(sql).ToList();
        }

        /// <summary>
        /// Same filters as the three-argument overload, plus PDVIndisponivel must be null or 0, and
        /// an establishment rule applied through two UNIONed branches. For example, with
        /// estabelecimento 3: an item with no ItemEstabelecimento rows comes from the first branch,
        /// an item linked to establishments 2 and 3 comes from the second, and an item linked only
        /// to 5 appears in neither.
        /// </summary>
        public List<ItemTop20ViewModel> ObterTodosProdutosAtivosSemInsumoCategoria(int empresaId, int categoriaId, int precoId, long estabelecimento)
        {
            // {0} is used both as the company filter and as the first argument of
            // fn_ConsultaEstoquePDV, and {3} is both the function's establishment argument and the
            // ItemEstabelecimento match. None of the function's columns are selected and it is
            // LEFT JOINed, so it cannot remove rows. Any repeated rows it causes are merged again
            // by UNION, which drops duplicate rows. The outer SELECT * lets ORDER BY Nome sort the
            // combined set.
            string sql = string.Format(
                  @"
            SELECT 
            * 
            FROM 
            (

                                    SELECT 
	                                    I.ID,
                                        I.Codigo,
	                                    I.Nome,
                                        I.Imagem,
	                                    I.QuantidadeFracionada,
	                                    IP.Preco,
                                        I.ProdutoTipo,
                                        I.GUID                                            
                                    FROM 
	                                    Movimentacao.Item I
	                                    INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
                                        LEFT JOIN [Estoque].[fn_ConsultaEstoquePDV]({0}, {3}, GETDATE(), 0, 0) Et ON I.ID = Et.ItemID
                                    WHERE
	                                    I.EmpresaID = {0}
                                        AND I.Status = 0
	                                    AND I.Ativo = 1
                                        AND I.DisponivelParaVenda = 1
                                        AND (I.PDVIndisponivel IS NULL OR I.PDVIndisponivel = 0)
	                                    AND I.CategoriaID = {1}
	                                    AND I.Tipo = 1
	                                    AND I.ProdutoTipo NOT IN (4)
	                                    AND IP.Precoid = {2}
			                            AND I.ID  NOT IN  (
				                            SELECT ITEMID FROM Movimentacao.ItemEstabelecimento
					                        WHERE
					                            ItemID = I.ID
			                        )

        UNION
                                    SELECT 
	                                    I.ID,
                                        I.Codigo,
	                                    I.Nome,
                                        I.Imagem,
	                                    I.QuantidadeFracionada,
	                                    IP.Preco,
                                        I.ProdutoTipo,
                                        I.GUID                                            
                                    FROM 
	                                    Movimentacao.Item I
	                                    INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
                                        LEFT JOIN [Estoque].[fn_ConsultaEstoquePDV]({0}, {3}, GETDATE(), 0, 0) Et ON I.ID = Et.ItemID
                                    WHERE
	                                    I.EmpresaID = {0}
                                        AND I.Status = 0
	                                    AND I.Ativo = 1
                                        AND I.DisponivelParaVenda = 1
                                        AND (I.PDVIndisponivel IS NULL OR I.PDVIndisponivel = 0)                                       
	                                    AND I.CategoriaID = {1}
	                                    AND I.Tipo = 1
	                                    AND I.ProdutoTipo NOT IN (4)
	                                    AND IP.Precoid = {2}
			                                    AND I.ID   IN  (
			                                    SELECT ITEMID FROM Movimentacao.ItemEstabelecimento ie
					                                    WHERE
					                                     ie.ItemID = I.ID
					                                     and 
					                                     ie.EstabelecimentoID = {3}
			                                    )
                                    ) as PRODUTOS
                                    ORDER BY Nome", empresaId, categoriaId, precoId, estabelecimento);
            // Rows are materialized as ItemTop20ViewModel, matched to properties by column name as
            // in the first overload.
            return context.Database.SqlQuery<ItemTop20ViewModel>(sql).ToList();
        }

        /// <summary>
        /// Lists the company's active Tipo 1 items with each GTIN, with no Status or
        /// DisponivelParaVenda filter. Both joins are LEFT, so an item without a GTIN still appears
        /// once with GTIN, Medida and MedidaID null, and ISNULL gives it a Fator of 1. An item with
        /// three ItemGTIN rows yields three rows.
        /// </summary>
        public List<ProdutoImportacaoMobileViewModel> ObterTodosProdutosAtivosIntegracaoMobile(int empresaId)
        {
            string sql = string.Format(
                                    "SELECT " +
                                        "I.id," +
                                        "I.Codigo," +
                                        "I.Nome," +
                                        "ig.Codigo GTIN, " +
                                        "M.Sigla Medida," +
                                        "M.ID MedidaID," +
                                        "ISNULL(IG.Fator,1) Fator " +
                                        "FROM " +
                                        "Movimentacao.Item I " +
                                        "LEFT JOIN Movimentacao.ItemGTIN  IG ON I.ID = IG.ITEMID " +
                                        "LEFT JOIN Movimentacao.Medida  M ON IG.MedidaID = M.ID " +
                                        "where " +
                                        "I.EmpresaID={0} " +
                                        "and " +
                                        "I.Ativo = 1 " +
                                        "and " +
                                        "I.Tipo = 1 " +
                                    "ORDER BY I.Nome", empresaId);
            // The aliases GTIN, Medida, MedidaID and Fator are the names SqlQuery matches to
            // ProdutoImportacaoMobileViewModel properties.
            return context.Database.SqlQuery<ProdutoImportacaoMobileViewModel>(sql).ToList();
        }
        /// <summary>
        /// Applies the same filters and GTIN joins as the one-argument overload, split by the
        /// establishment rule. The first branch takes items with no ItemEstabelecimento rows, and
        /// the second takes items linked to establishment {1}. Unlike the PDV query, it does not
        /// check PDVIndisponivel. UNION removes duplicate rows, and the outer query sorts the
        /// combined set by Nome.
        /// </summary>
        public List<ProdutoImportacaoMobileViewModel> ObterTodosProdutosAtivosIntegracaoMobile(int empresaId, long estabelecimento)
        {
            string sql = string.Format(
                                @"
                                SELECT 
                                * 
                                FROM 
                                (

                                        SELECT 
                                        I.id,
                                        I.Codigo,
                                        I.Nome,
                                        ig.Codigo GTIN, 
                                        M.Sigla Medida,
                                        M.ID MedidaID,
                                        ISNULL(IG.Fator,1) Fator 
                                        FROM 
                                        Movimentacao.Item I 
                                        LEFT JOIN Movimentacao.ItemGTIN  IG ON I.ID = IG.ITEMID
                                        LEFT JOIN Movimentacao.Medida  M ON IG.MedidaID = M.ID
                                        where 
                                        I.EmpresaID={0}
                                        and 
                                        I.Ativo = 1
                                        and
                                        I.Tipo = 1

			                            AND I.ID  NOT IN  (
				                                        SELECT ITEMID FROM Movimentacao.ItemEstabelecimento
					                            WHERE
						                                    ItemID = I.ID
			                            )
            UNION
                                        SELECT 
                                        I.id,
                                        I.Codigo,
                                        I.Nome,
                                        ig.Codigo GTIN, 
                                        M.Sigla Medida,
                                        M.ID MedidaID,
                                        ISNULL(IG.Fator,1) Fator 
                                        FROM 
                                        Movimentacao.Item I 
                                        LEFT JOIN Movimentacao.ItemGTIN  IG ON I.ID = IG.ITEMID
                                        LEFT JOIN Movimentacao.Medida  M ON IG.MedidaID = M.ID
                                        where 
                                        I.EmpresaID={0}
                                        and 
                                        I.Ativo = 1
                                        and
                                        I.Tipo = 1

			                            AND I.ID   IN  (
			               			        SELECT ITEMID FROM Movimentacao.ItemEstabelecimento ie
					                            WHERE
						                                ie.ItemID = I.ID
						                            AND 
						                                ie.EstabelecimentoID = {1} 
                                        )
                                    ) as produtos
                                    ORDER BY Nome", empresaId, estabelecimento);
            // Executes immediately; rows are mapped by column name as in the one-argument
            // overload.
            return context.Database.SqlQuery<ProdutoImportacaoMobileViewModel>(sql).ToList();
        }

        /// <summary>
        /// Each filter argument is optional. A marcaId or categoriaId of 0, or an empty ids list,
        /// adds no condition, so (0, 12, empty) returns every active Tipo 1 item in category 12.
        /// ids must not be null, because ids.Any() is called on it. Results come from AsNoTracking,
        /// so changes to them are not tracked by the context.
        /// </summary>
        public List<Item> ObterTodosProdutosAtivosPorMarcaPorCategoriaPorIds(int empresaID, long marcaId, long categoriaId, List<long> ids)
        {
            // The query stays an IQueryable while the optional Where clauses are added, and it
            // runs once as a single SQL statement at ToList.
            var query = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaID && w.Ativo && w.Tipo == 1);

            if (marcaId != 0)
            {
                query = query.Where(w => w.MarcaID != null && w.MarcaID.Value == marcaId);
            }
            if (categoriaId != 0)
            {
                query = query.Where(w => w.CategoriaID != null && w.CategoriaID.Value == categoriaId);
            }
            if (ids.Any())
            {
                // EF translates ids.Contains into an SQL IN list over the given values.
                query = query.Where(w => ids.Contains(w.ID));
            }
            return query.ToList();
        }

        /// <summary>
        /// Matches the name as a substring, with both sides lowered so the search ignores letter
        /// case. Only active, Status 0, Tipo 1 items of the company are searched.
        /// </summary>
        public IList<Item> ObterTodosProdutosAtivosQueContemNome(int empresaID, string nome)
        {
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.Tipo == 1 && x.Status == 0 && x.Nome.ToLower().Contains(nome.ToLower())).ToList();
        }

        /// <summary>
        /// Matches the code as a substring, without the lowering used in the name search, under the
        /// same active, Status 0 and Tipo 1 filters.
        /// </summary>
        public IList<Item> ObterTodosProdutosAtivosQueContemCodigo(int empresaID, string codigo)
        {
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.Tipo == 1 && x.Status == 0 && x.Codigo.Contains(codigo)).ToList();
        }

        /// <summary>
        /// Counts every Tipo 1 item of the company, whatever its Ativo or Status.
        /// </summary>
        public int ObterTodosProdutosQuantidade(int empresaID)
        {
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Tipo == 1).Count();
        }

        /// <summary>
        /// Requires Ativo but, unlike ObterTodosProdutosAtivos, puts no condition on Status.
        /// </summary>
        public int ObterTodosProdutosAtivosQuantidade(int empresaID)
        {
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.Tipo == 1).Count();
        }

        /// <summary>
        /// The OrderBy on Nome comes before Skip because LINQ to Entities needs an ordering to
        /// page. With skip 20 and take 10 it returns the 21st to 30th items by name.
        /// </summary>
        public IList<Item> ObterTodosProdutos(int empresaID, int skip, int take)
        {
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Tipo == 1).OrderBy(x => x.Nome).Skip(skip).Take(take).ToList();
        }

        public IList<Item> ObterTodosProdutosAtivos(int empresaID, int skip, int take)
        {
            // Pages active Status 0 items by name, with the same paging arithmetic as
            // ObterTodosProdutos.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.Tipo == 1 && x.Status == 0).OrderBy(x => x.Nome).Skip(skip).Take(take).ToList();
        }

        public IList<Item> ObterTodosProdutosAtivosAlterados(int empresaID, int skip, int take)
        {
            // Pages by Edicao descending, so skip 0 returns the most recently edited items first.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.Tipo == 1 && x.Status == 0).OrderByDescending(x => x.Edicao).Skip(skip).Take(take).ToList();
        }

        public Item ObterProdutoPorCodigo(string codigo, int empresaID)
        {
            // ReloadContext runs before the lookup. FirstOrDefault returns null when no item has
            // this code, and because there is no OrderBy, which of several items sharing the code
            // is returned is not fixed.
            context.ReloadContext();
            return context.Item.FirstOrDefault(x => x.EmpresaID == empresaID && x.Tipo == 1 && x.Codigo == codigo && x.Status == 0);
        }

        public Item ObterProdutoPorCodigoAtivoDisponivelParaVenda(string codigo, int empresaID)
        {
            // Same lookup as ObterProdutoPorCodigo, also requiring Ativo and DisponivelParaVenda,
            // and also reloading the context first.
            context.ReloadContext();
            return context.Item.FirstOrDefault(f => f.EmpresaID == empresaID && f.Tipo == 1 && f.Codigo == codigo && f.Status == 0 && f.Ativo && f.DisponivelParaVenda);
        }

        public List<Item> ObterProdutoDisponivelParaVendaCategoria(int empresaID, int categoriaId)
        {
            // A categoriaId of 0 returns every sellable item. Any other value also keeps items
            // whose CategoriaID is null, so categoriaId 5 returns category 5 items plus
            // uncategorized ones.
            return context.Item.Where(f => f.EmpresaID == empresaID && f.Tipo == 1 && f.Status == 0 && f.Ativo && f.DisponivelParaVenda && (categoriaId == 0 || (f.CategoriaID == null || f.CategoriaID.Value == categoriaId))).ToList();
        }

        public List<Item> ObterProdutosPorCategoriaSemComposicaoSemMontagem(int id, int empresaID, long estabelecimentoId)
        {
            // Matches CategoriaID to id and excludes ProdutoTipo 5 and 7. The ItemEstabelecimento
            // test is the same establishment rule as the SQL UNION queries: no links at all, or a
            // link to estabelecimentoId.
            return context.Item.Where(w => w.EmpresaID == empresaID && w.Status == 0 && w.Tipo == 1 && w.Ativo && w.CategoriaID != null && w.CategoriaID.Value == id && (w.ProdutoTipo != 5 && w.ProdutoTipo != 7) && (!w.ItemEstabelecimento.Any() || w.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).ToList();
        }

        public List<Item> ObterProdutosPorSubCategoriaSemComposicaoSemMontagem(int id, int empresaID, long estabelecimentoId)
        {
            // Same filters and establishment rule as the category version, keyed on
            // SubCategoriaID.
            return context.Item.Where(w => w.EmpresaID == empresaID && w.Status == 0 && w.Tipo == 1 && w.Ativo && w.SubCategoriaID != null && w.SubCategoriaID.Value == id && (w.ProdutoTipo != 5 && w.ProdutoTipo != 7) && (!w.ItemEstabelecimento.Any() || w.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).ToList();
        }

        public List<Item> ObterProdutosPorSecaoSemComposicaoSemMontagem(int id, int empresaID, long estabelecimentoId)
        {
            // Same filters and establishment rule as the category version, keyed on SecaoID.
            return context.Item.Where(w => w.EmpresaID == empresaID && w.Status == 0 && w.Tipo == 1 && w.Ativo && w.SecaoID != null && w.SecaoID.Value == id && (w.ProdutoTipo != 5 && w.ProdutoTipo != 7) && (!w.ItemEstabelecimento.Any() || w.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).ToList();
        }

        public IList<Item> ObterTodosProdutosSemInsumo(int empresaID)
        {
            // Excludes ProdutoTipo 4 but keeps inactive items, since there is no Ativo condition.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.ProdutoTipo != 4 && x.Status == 0 && x.Tipo == 1).ToList();
        }

        public IList<Item> ObterTodosProdutosSemInsumoAtivoDisponivelParaVenda(int empresaID)
        {
            // Adds Ativo and DisponivelParaVenda to the ProdutoTipo 4 exclusion.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.ProdutoTipo != 4 && x.Status == 0 && x.Tipo == 1 && x.Ativo && x.DisponivelParaVenda).ToList();
        }

        public IList<Models.Movimentacao.Item> ObterTodosServicos(int empresaID)
        {
            // Reads Tipo 2 items, with no Ativo or Status filter.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Tipo == 2).ToList();
        }

        public ItemCusto ObterCustoPorId(long id, int empresaId)
        {
            // The company is checked through the Item navigation, so a cost id that belongs to
            // another company's item returns null. The entity is not tracked.
            return context.ItemCusto.AsNoTracking().FirstOrDefault(f => f.ID == id && f.Item.EmpresaID == empresaId);
        }

        /// <summary>
        /// Builds the export query in stages. It starts with the fixed base filters, then adds two
        /// scalar conditions, then one IN clause for each non-null id list, and finally the
        /// grouping and ordering. A value of 10 turns a condition off: Opcao 1 yields "AND (1 = 10
        /// OR I.Ativo = 1)", while Opcao 10 makes the condition always true.
        /// </summary>
        public IList<ProdutoViewModel> ListarCSV(ProdutoCondicaoViewModel condicoes)
        {
            try
            {
                // The GROUP BY at the end merges items that share Nome, NCM code and tax group
                // into one row, and MAX picks the other columns. The NCM code is left-padded with
                // zeros to 8 characters, so 1234567 becomes 01234567, and a missing NCM becomes an
                // empty string.
                string sql = string.Format(@"
                        SELECT
	                        I.Nome Nome,
                            MAX(I.Codigo) Codigo,
                            --MAX(I.Ativo) Ativo,
                            MAX(ME.Sigla) Sigla,
                            MAX(ME.Nome) Medida,
                            MAX(I.CustoTotal) CustoTotal,
                            MAX(I.Rendimento) Rendimento,
                            ISNULL(REPLICATE('0', 8 - LEN(NCM.Codigo)) + RTrim(NCM.Codigo), '') NCM,
	                        ISNULL(G.Nome, '') GrupoTributacao
                        FROM
	                        Movimentacao.Item I
	                        LEFT JOIN Movimentacao.ItemPreco IP ON I.ID = IP.ItemID
	                        LEFT JOIN Movimentacao.Preco O ON IP.PrecoID = o.ID
	                        LEFT JOIN Movimentacao.ItemMedida IM ON I.ID = IM.ItemID AND IM.Principal = 1
	                        LEFT JOIN Movimentacao.Medida ME ON IM.MedidaID = ME.ID
                            LEFT JOIN Sped.NCM NCM ON I.NCMID = NCM.ID
                            LEFT JOIN Movimentacao.Categoria C ON I.CategoriaID = C.ID
                            LEFT JOIN Fiscal.GrupoTributacao G ON I.GrupoTributacaoID = G.ID
                        WHERE
	                        I.Tipo = 1
                            AND I.Status = 0
	                        AND I.EmpresaID = {0}
                        ", condicoes.EmpresaID);

                sql += string.Format(@"
                                AND ({0} = 10 OR I.Ativo = {1} )", condicoes.Opcao,condicoes.Opcao);
                // Disponibilidade works like Opcao: 10 disables the filter, and any other value is
                // compared to DisponivelParaVenda.
                sql += string.Format(@"
                                AND ({0} = 10 OR I.DisponivelParaVenda = {1})", condicoes.Disponibilidade, condicoes.Disponibilidade);

                // A null list adds nothing. Otherwise the cleaned list is placed twice, once as a
                // quoted string to test for the sentinel '10' and once inside IN. For example, "2,
                // x,3" becomes "AND ('2,3' = '10' OR I.ProdutoTipo IN (2,3))". A list that is just
                // "10" disables the filter, but "10,11" filters normally.
                if (condicoes.TipoIDs != null)
                {
                    sql += @"
        AND ('" + ApenasIds(condicoes.TipoIDs) + @"' = '10' OR I.ProdutoTipo IN (" + ApenasIds(condicoes.TipoIDs) + "))";
                }

                if (condicoes.CategoriaIDs != null)
                {
                    sql += @"
        AND ('" + ApenasIds(condicoes.CategoriaIDs) + @"' = '10' OR I.CategoriaID IN (" + ApenasIds(condicoes.CategoriaIDs) + "))";
                }

                if (condicoes.SubCategoriaIDs != null)
                {
                    sql += @"
        AND ('" + ApenasIds(condicoes.SubCategoriaIDs) + @"' = '10' OR I.SubCategoriaID IN (" + ApenasIds(condicoes.SubCategoriaIDs) + "))";
                }

                if (condicoes.MarcaIDs != null)
                {
                    sql += @"
        AND ('" + ApenasIds(condicoes.MarcaIDs) + @"' = '10' OR I.MarcaID IN (" + ApenasIds(condicoes.MarcaIDs) + "))";
                }

                if (condicoes.FabricanteIDs != null)
                {
                    sql += @"
        AND ('" + ApenasIds(condicoes.FabricanteIDs) + @"' = '10' OR I.FabricanteID IN (" + ApenasIds(condicoes.FabricanteIDs) + "))";
                }

                if (condicoes.SecaoIDs != null)
                {
                    sql += @"
        AND ('" + ApenasIds(condicoes.SecaoIDs) + @"' = '10' OR I.SecaoID IN (" + ApenasIds(condicoes.SecaoIDs) + "))";
                }

                if (condicoes.MedidaIDs != null)
                {
                    // Compares against the principal-measure join. An item with no principal
                    // ItemMedida has IM.MedidaID null, so it drops out whenever this filter is
                    // active.
                    sql += @"
        AND ('" + ApenasIds(condicoes.MedidaIDs) + @"' = '10' OR IM.MedidaID IN (" + ApenasIds(condicoes.MedidaIDs) + "))";
                }

                if (condicoes.GrupoTributacaoIDs != null)
                {
                    sql += @"
        AND ('" + ApenasIds(condicoes.GrupoTributacaoIDs) + @"' = '10' OR I.GrupoTributacaoID IN (" + ApenasIds(condicoes.GrupoTributacaoIDs) + "))";
                }

                // Codigo is not a grouping column, so the rows are sorted by the same
                // MAX(I.Codigo) value that the SELECT returns.
                sql += @"
GROUP BY I.Nome, NCM.Codigo, G.Nome
ORDER BY MAX(I.Codigo)";

                return context.Database.SqlQuery<ProdutoViewModel>(sql).ToList();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the message built by
                // InnerException.Exception. The caught exception is not attached as its
                // InnerException.
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Splits on commas, trims each piece and keeps only the pieces that long.TryParse accepts,
        /// then joins them with commas. For example " 5, abc ,  7" becomes "5,7". The trimmed text
        /// is kept as written rather than reformatted, so "007" stays "007" and "-3" is kept. ids
        /// must not be null.
        /// </summary>
        private static string ApenasIds(string ids)
        {
            return string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s =>
            {
                long valor;
                return long.TryParse(s, out valor);
            }));
        }
    }
}
