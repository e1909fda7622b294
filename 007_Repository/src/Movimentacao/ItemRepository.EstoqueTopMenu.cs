/*
 * Builds item listings for sales, catalogue and menu screens by running raw SQL on the
 * Movimentacao schema through the inherited context and mapping the rows onto view models. The two
 * ranking queries count sales movement lines over the last thirty days. The catalogue queries list
 * active, sellable items under one price table, narrowed by category, by name or code, and by
 * establishment through ItemEstabelecimento. The menu queries build optional category and item id
 * conditions into the WHERE clause, and one method projects stock update view models into
 * anonymous objects. Apart from the context, the methods share no state, so they can be called in
 * any order.
 */
using Models.Movimentacao;
using System.Collections.Generic;
using ViewModels.Movimentacao;
using System.Linq;
using System.Data.Entity.Validation;
using ViewModels.Delivery;
using ViewModels.Estoque;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Repository.Movimentacao
{
    public partial class ItemRepository : GenericRepository<Item>
    {
        /// <summary>
        /// Returns a lazy LINQ projection typed as object: Select is deferred, so the list is read
        /// only when the caller enumerates the result, and changes made to the list before then
        /// show up in it. A null list makes Select throw ArgumentNullException.
        /// </summary>
        public object GetJsonAtualizaEstoque(List<AtualizarEstoqueViewModel> objetos)
        {
            // Each anonymous object takes its member names from the listed properties, so
            // serialising it exposes only these eighteen fields of the view model.
            return objetos.Select(i => new
            {
                i.Guid,
                i.EstabelecimentoGuid,
                i.ItemGuid,
                i.Natureza,
                i.Quantidade,
                i.Fator,
                i.SetorGuid,
                i.Situacao,
                i.Emissao,
                i.Lote,
                i.Fabricacao,
                i.Serie,
                i.DataVencimento,
                i.LinhaGuid,
                i.ColunaGuid,
                i.Tipo,
                i.TransacaoGuid,
                i.TransacaoPaiGuid
            });
        }

        /// <summary>
        /// Ranks up to 20 items by how many movement-item rows they have in movements with Natureza
        /// = -1 over the last 30 days, for one company and establishment. Only items that are
        /// active, have Status 0, are available for sale and are not flagged PDVIndisponivel are
        /// counted, and only when they have a price row under precoId.
        /// </summary>
        public List<ItemTop20ViewModel> Top20(int empresaId, long estabelecimentoId, int precoId)
        {
            // Both bounds are formatted as yyyyMMdd below, so they lose their time of day; where
            // Emissao holds a time, the window runs from midnight 30 days ago to midnight at the
            // start of today.
            var DataInicio = DateTime.Now.AddDays(-30);
            var DataFim = DateTime.Now;
            // The ItemPreco join is part of the counted rows, so MAX(IP.Preco) collapses an item's
            // price rows into one value. COUNT(*) orders the results, and grouping on I.ID with
            // its other columns keeps one row per item.
            var sql = string.Format(@"SELECT 
	                                    TOP 20
	                                    I.ID,
	                                    I.Nome,
                                        I.Imagem,
                                        I.Codigo,
	                                    I.QuantidadeFracionada,
                                        I.ProdutoTipo,
                                        I.ImprimirProdutoMontagemSeparado,
                                        I.GUID,
	                                    MAX(IP.Preco) Preco,
	                                    COUNT(*)
                                    FROM 
	                                    Movimentacao.Movimento M
	                                    INNER JOIN Movimentacao.MovimentoItem MI ON M.ID = MI.MovimentoID
	                                    INNER JOIN Movimentacao.Item I ON I.ID = MI.ItemID 
	                                    INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
                                    WHERE
	                                    M.EmpresaID = {0}
	                                    AND EstabelecimentoID = {1}
                                        AND I.Ativo = 1
                                        AND I.Status = 0  
                                        AND I.DisponivelParaVenda = 1
                                        AND (I.PDVIndisponivel IS NULL OR I.PDVIndisponivel = 0)
	                                    AND IP.Precoid = {2}
	                                    AND M.Natureza = -1
	                                    AND M.Emissao BETWEEN '{3}' AND '{4}'
                                    GROUP BY I.ID, I.Nome, I.Imagem, I.Codigo, I.QuantidadeFracionada, I.ProdutoTipo, I.ImprimirProdutoMontagemSeparado, I.GUID
                                    ORDER BY COUNT(*) DESC", empresaId, estabelecimentoId, precoId, DataInicio.ToString("yyyyMMdd"), DataFim.ToString("yyyyMMdd"));
            // SqlQuery maps columns to ItemTop20ViewModel properties by name, and ToList runs the
            // query at once, so no database work is left pending after the method returns.
            return context.Database.SqlQuery<ItemTop20ViewModel>(sql).ToList();
        }

        /// <summary>
        /// Uses the same 30-day ranking as Top20 but returns fewer columns. ProdutoTipo,
        /// ImprimirProdutoMontagemSeparado and GUID are not selected, so those properties keep
        /// their default values. No condition is placed on Imagem; the image column is only
        /// returned.
        /// </summary>
        public List<ItemTop20ViewModel> Top20ComImagem(int empresaId, long estabelecimentoId, int precoId)
        {
            // The window is the same as in Top20: midnight 30 days ago through midnight today,
            // once the bounds are formatted as yyyyMMdd.
            var DataInicio = DateTime.Now.AddDays(-30);
            var DataFim = DateTime.Now;
            // The GROUP BY column set matches the selected item columns, and I.ID keeps one row
            // per item even when two items share a name or code.
            var sql = string.Format(@"SELECT 
	                                    TOP 20
	                                    I.ID,
                                        I.Codigo,
	                                    I.Nome,
	                                    I.QuantidadeFracionada,
                                        I.Imagem,
	                                    MAX(IP.Preco) Preco,
	                                    COUNT(*)
                                    FROM 
	                                    Movimentacao.Movimento M
	                                    INNER JOIN Movimentacao.MovimentoItem MI ON M.ID = MI.MovimentoID
	                                    INNER JOIN Movimentacao.Item I ON I.ID = MI.ItemID 
	                                    INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
                                    WHERE
	                                    M.EmpresaID = {0}
	                                    AND EstabelecimentoID = {1}
                                        AND I.Ativo = 1
                                         AND I.Status = 0  
                                        AND I.DisponivelParaVenda = 1
                                        AND (I.PDVIndisponivel IS NULL OR I.PDVIndisponivel = 0)
	                                    AND IP.Precoid = {2}
	                                    AND M.Natureza = -1
	                                    AND M.Emissao BETWEEN '{3}' AND '{4}'
                                    GROUP BY I.ID, I.Codigo, I.Nome, I.QuantidadeFracionada, I.Imagem
                                    ORDER BY COUNT(*) DESC", empresaId, estabelecimentoId, precoId, DataInicio.ToString("yyyyMMdd"), DataFim.ToString("yyyyMMdd"));
            return context.Database.SqlQuery<ItemTop20ViewModel>(sql).ToList();
        }

        /// <summary>
        /// Lists a company's active, sellable items of Tipo 1, leaving out ProdutoTipo 4, priced
        /// under precoId and whose name contains NomeProduto, ordered by name. A categoriaId of 0
        /// turns off the category filter. This overload applies no establishment filter and no
        /// PDVIndisponivel check.
        /// </summary>
        public List<ItemTop20ViewModel> ObterTodosProdutosAtivosSemInsumoCategoria(int empresaId, int categoriaId, int precoId, string NomeProduto)
        {
            // The category test shows the zero rule: with categoriaId 0 it reads "0 = 0 OR
            // I.CategoriaID = 0", which is true for every row; with 7 it reads "7 = 0 OR
            // I.CategoriaID = 7", which keeps only category 7. An item gets one row per matching
            // ItemPreco row.
            var sql = string.Format(@"SELECT 
	                                    I.ID,
                                        I.Codigo,
	                                    I.Nome,
	                                    I.QuantidadeFracionada,
	                                    IP.Preco,
                                        I.Imagem,
                                        I.CategoriaID,
                                        I.ProdutoTipo,
                                        I.GUID
                                    FROM 
	                                    Movimentacao.Item I
	                                    INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
                                    WHERE
	                                    I.EmpresaID = {0}
	                                    AND I.Ativo = 1
                                        AND I.Status = 0  
	                                    AND I.DisponivelParaVenda = 1                                       
	                                    AND ({1} = 0 OR I.CategoriaID = {1})
	                                    AND I.Tipo = 1
	                                    AND I.ProdutoTipo NOT IN (4)
	                                    AND IP.Precoid = {2}
                                        AND I.NOME LIKE '%' + @NomeProduto + '%'

                                    ORDER BY I.Nome", empresaId, categoriaId, precoId);
            // The name goes in as a SQL parameter rather than being formatted into the text. Null
            // becomes an empty string, so the pattern is '%%' and matches every non-null Nome.
            return context.Database.SqlQuery<ItemTop20ViewModel>(sql, new SqlParameter("@NomeProduto", NomeProduto ?? string.Empty)).ToList();
        }

        /// <summary>
        /// Works like the three-argument-plus-name overload, but also checks PDVIndisponivel,
        /// returns ImprimirProdutoMontagemSeparado and limits items by establishment. It returns
        /// the union of items that have no ItemEstabelecimento row at all and items that have a row
        /// for the given establishment.
        /// </summary>
        public List<ItemTop20ViewModel> ObterTodosProdutosAtivosSemInsumoCategoria(int empresaId, int categoriaId, int precoId, string NomeProduto, long estabelecimento)
        {
            // Example: item A has no ItemEstabelecimento rows and comes from the first branch.
            // Item B is linked to establishments 3 and 5; when 5 is requested it comes from the
            // second branch. Item C is linked only to 3, so neither branch returns it. UNION drops
            // identical rows, and the ORDER BY sits on the outer SELECT so it sorts the combined
            // set.
            var sql = string.Format(@"
            SELECT * FROM 
            (
                SELECT 
	                                                I.ID,
                                                    I.Codigo,
	                                                I.Nome,
	                                                I.QuantidadeFracionada,
                                                    I.ImprimirProdutoMontagemSeparado,
	                                                IP.Preco,
                                                    I.Imagem,
                                                    I.CategoriaID,
                                                    I.ProdutoTipo,
                                                    I.GUID
                                                FROM 
	                                                Movimentacao.Item I
	                                                INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
                                                WHERE
	                                                I.EmpresaID = {0}
	                                                AND I.Ativo = 1
                                                    AND I.Status = 0  
                                                    AND I.DisponivelParaVenda = 1
                                                    AND (I.PDVIndisponivel IS NULL OR I.PDVIndisponivel = 0)
	                                                AND ({1} = 0 OR I.CategoriaID = {1})
	                                                AND I.Tipo = 1
	                                                AND I.ProdutoTipo NOT IN (4)
	                                                AND IP.Precoid = {2}
                                                    AND I.NOME LIKE '%' + @NomeProduto + '%'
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
	                                                I.QuantidadeFracionada,
                                                    I.ImprimirProdutoMontagemSeparado,
	                                                IP.Preco,
                                                    I.Imagem,
                                                    I.CategoriaID,
                                                    I.ProdutoTipo,
                                                    I.GUID
                                                FROM 
	                                                Movimentacao.Item I
	                                                INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
                                                WHERE
	                                                I.EmpresaID = {0}
	                                                AND I.Ativo = 1
                                                    AND I.Status = 0  
                                                    AND I.DisponivelParaVenda = 1
                                                    AND (I.PDVIndisponivel IS NULL OR I.PDVIndisponivel = 0)
	                                                AND ({1} = 0 OR I.CategoriaID = {1})
	                                                AND I.Tipo = 1
	                                                AND I.ProdutoTipo NOT IN (4)
	                                                AND IP.Precoid = {2}
                                                    AND I.NOME LIKE '%' + @NomeProduto + '%'
			                                        AND I.ID   IN  (
			                                        SELECT ITEMID FROM Movimentacao.ItemEstabelecimento ie
				                                        WHERE
				                                         ie.ItemID = I.ID
				                                         and 
				                                         ie.EstabelecimentoID = {3} )
                ) as PRODUTOS
                ORDER BY Nome", empresaId, categoriaId, precoId, estabelecimento);
            // Only the name is sent as a parameter; the ids and the establishment are already
            // formatted into the SQL text.
            return context.Database.SqlQuery<ItemTop20ViewModel>(sql, new SqlParameter("@NomeProduto", NomeProduto ?? string.Empty)).ToList();
        }

        /// <summary>
        /// Works like the name overload with establishment, but matches one exact Codigo instead of
        /// a partial name. CategoriaID is not selected here, so that property of the results keeps
        /// its default value.
        /// </summary>
        public List<ItemTop20ViewModel> ObterTodosProdutosAtivosSemInsumoCategoria(int empresaId, int categoriaId, int precoId, int codigo, long estabelecimento)
        {
            // The code is formatted inside quotes, so 123 becomes I.Codigo = '123' and is compared
            // as text. The two branches split items with no ItemEstabelecimento rows from items
            // linked to the given establishment, in the same way as the name overload.
            var sql = string.Format(@"
            SELECT * FROM 
            (


                                    SELECT 
	                                    I.ID,
                                        I.Codigo,
	                                    I.Nome,
                                        I.Imagem,
	                                    I.QuantidadeFracionada,
                                        I.ImprimirProdutoMontagemSeparado,
	                                    IP.Preco,
                                        I.ProdutoTipo,
                                        I.GUID
                                    FROM 
	                                    Movimentacao.Item I
	                                    INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
                                    WHERE
	                                    I.EmpresaID = {0}
	                                    AND I.Ativo = 1   
                                        AND I.Status = 0    
                                        AND I.DisponivelParaVenda = 1
                                        AND (I.PDVIndisponivel IS NULL OR I.PDVIndisponivel = 0)
	                                    AND ({1} = 0 OR I.CategoriaID = {1})
	                                    AND I.Tipo = 1
	                                    AND I.ProdutoTipo NOT IN (4)
	                                    AND IP.Precoid = {2}
                                        AND  I.Codigo = '{3}'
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
                                        I.ImprimirProdutoMontagemSeparado,
	                                    IP.Preco,
                                        I.ProdutoTipo,
                                        I.GUID
                                    FROM 
	                                    Movimentacao.Item I
	                                    INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
                                    WHERE
	                                    I.EmpresaID = {0}
	                                    AND I.Ativo = 1   
                                        AND I.Status = 0    
                                        AND I.DisponivelParaVenda = 1
                                        AND (I.PDVIndisponivel IS NULL OR I.PDVIndisponivel = 0)
	                                    AND ({1} = 0 OR I.CategoriaID = {1})
	                                    AND I.Tipo = 1
	                                    AND I.ProdutoTipo NOT IN (4)
	                                    AND IP.Precoid = {2}
                                        AND  I.Codigo = '{3}'
                                           AND I.ID   IN  (
			                                                            SELECT ITEMID FROM Movimentacao.ItemEstabelecimento ie
				                                                            WHERE
				                                                             ie.ItemID = I.ID
				                                                             and 
				                                                             ie.EstabelecimentoID = {4} )
                                    ) as PRODUTOS
                                    ORDER BY Nome", empresaId, categoriaId, precoId, codigo, estabelecimento);
            // The query has no parameters, because every value, the code included, is already part
            // of the SQL text.
            return context.Database.SqlQuery<ItemTop20ViewModel>(sql).ToList();
        }

        /// <summary>
        /// Lists active, sellable items of a company priced under precoId, joined to their category
        /// for menu display. Empty categoriaIds and itemIds add no condition, so when both are
        /// empty the whole priced catalogue comes back. Null lists make Any() throw
        /// ArgumentNullException.
        /// </summary>
        public List<ConfiguracaoDeliveryProdutoViewModel> ObterProdutosPeloMenu(int empresaId, int precoId, List<int> categoriaIds, List<long> itemIds)
        {
            // TextoCategorias collects both the category condition and the item condition, and
            // each one starts with AND so it can follow the fixed WHERE clause.
            var TextoCategorias = " ";
            var orderby = " ";
            string sql;
            // ORDER BY I.Nome is added only when categories are given; without it the query has no
            // ORDER BY and the row order is not defined.
            if (categoriaIds.Any() == true)
            {
                				// Example: categoriaIds [2, 5] produce " AND I.CategoriaID IN
                				// (2,5)".
                				string strCategoriaIds = string.Join(",", categoriaIds);
                TextoCategorias += @" AND I.CategoriaID IN ("+strCategoriaIds+")";
                orderby = @" ORDER BY I.Nome";
            }

			// Both conditions are joined with AND, so with categoriaIds [2] and itemIds [10, 11]
			// only items 10 and 11 that also belong to category 2 come back.
			if (itemIds.Any() == true)
            {
                string strItemsIds = string.Join(",", itemIds);
                TextoCategorias += " AND I.ID IN ("+ strItemsIds +")";
            }

            // The LEFT JOIN keeps items that have no category. For those, CategoriaID becomes 0
            // and CategoriaGUID is a fresh NEWID() on each row, so uncategorised items don't share
            // a GUID. APartirDe is returned under the alias APartirDePreco to match the view
            // model.
            sql = string.Format(@"SELECT                                             
	                                        I.GUID,
	                                        I.Nome,
                                            I.Descricao,
                                            I.ProdutoTipo,
	                                        Ip.Preco,
	                                        C.Nome Categoria,
                                            coalesce(C.ID,CAST(0 AS BIGINT)) CategoriaID,
                                            C.Imagem CategoriaImagem,
                                            coalesce(C.GUID, NEWID()) CategoriaGUID,
	                                        I.Imagem,
                                            I.APartirDe APartirDePreco
                                        FROM
	                                        Movimentacao.Item I	
	                                        INNER JOIN Movimentacao.ItemPreco IP ON I.ID = IP.ItemID
	                                        LEFT JOIN Movimentacao.Categoria C ON I.CategoriaID = C.ID
                                        WHERE  
	                                        I.EmpresaID = {0} 
                                            AND I.Ativo = 1 
                                            AND I.Status = 0  
                                            AND I.DisponivelParaVenda = 1
                                            AND I.Status = 0
	                                        AND IP.PrecoID = {1}
                                            {2}
                                    {3}", empresaId, precoId, TextoCategorias, orderby);
            // SqlQuery maps columns by name onto ConfiguracaoDeliveryProdutoViewModel, and ToList
            // runs the query at once.
            return context.Database.SqlQuery<ConfiguracaoDeliveryProdutoViewModel>(sql).ToList();
        }

        /// <summary>
        /// Builds the same optional category and item filters and the same name ordering rule as
        /// ObterProdutosPeloMenu, but also returns I.ID and leaves out the APartirDe price column,
        /// mapping the rows onto AutoAtendimentoProdutoViewModel instead.
        /// </summary>
        public List<AutoAtendimentoProdutoViewModel> ObterProdutosPeloMenuAutoAtendimento(int empresaId,
            int precoId,
            List<int> categoriaIds,
            List<long> itemIds)
        {
            // Both fragments start as a single space, so when a list is empty the {2} or {3} slot
            // adds only whitespace to the SQL.
            var TextoCategorias = " ";
            var orderby = " ";
            string sql;
            // Calling Any() on a null list throws. An empty category list leaves the results
            // unordered, as in ObterProdutosPeloMenu.
            if (categoriaIds.Any() == true)
            {
                string strCategoriaIds = string.Join(",", categoriaIds);
                TextoCategorias += @" AND I.CategoriaID IN (" + strCategoriaIds + ")";
                orderby = @" ORDER BY I.Nome";
            }

			// The item ids are ANDed with any category condition, so the caller's lists narrow the
			// results jointly rather than adding to each other.
			if (itemIds.Any() == true)
            {
                string strItemsIds = string.Join(",", itemIds);
                TextoCategorias += " AND I.ID IN (" + strItemsIds + ")";
            }

            // Uncategorised items get CategoriaID 0 and a new GUID per row through coalesce,
            // matching the delivery menu query.
            sql = string.Format(@"SELECT 
                                            I.ID,
	                                        I.GUID,
	                                        I.Nome,
                                            I.Descricao,
                                            I.ProdutoTipo,
	                                        Ip.Preco,
	                                        C.Nome Categoria,
                                            coalesce(C.ID,CAST(0 AS BIGINT)) CategoriaID,                                            
                                            C.Imagem CategoriaImagem,
                                            coalesce(C.GUID, NEWID()) CategoriaGUID,
	                                        I.Imagem
                                        FROM
	                                        Movimentacao.Item I	
	                                        INNER JOIN Movimentacao.ItemPreco IP ON I.ID = IP.ItemID
	                                        LEFT JOIN Movimentacao.Categoria C ON I.CategoriaID = C.ID
                                        WHERE 
	                                        I.EmpresaID = {0} 
                                            AND I.Ativo = 1 
                                            AND I.Status = 0  
                                            AND I.DisponivelParaVenda = 1
                                            AND I.Status = 0
	                                        AND IP.PrecoID = {1}
                                            {2}
                                    {3}", empresaId, precoId, TextoCategorias, orderby);
            // ToList runs the query immediately and returns the materialised rows.
            return context.Database.SqlQuery<AutoAtendimentoProdutoViewModel>(sql).ToList();
        }
    }
}
