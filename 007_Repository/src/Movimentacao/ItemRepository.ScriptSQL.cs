/*
 * Builds raw T-SQL product queries over Movimentacao.Item and runs them through Entity Framework's
 * Database.SqlQuery on the inherited context, mapping each row into ProdutoViewModel by column
 * name. Every query method follows the same order: a fixed SELECT and FROM, then joins chosen from
 * the ProdutoCondicaoViewModel flags, then a WHERE clause grown by one AND per set filter, then
 * GROUP BY and usually ORDER BY. Text filters travel as SqlParameter values, while numeric ids and
 * flags are written straight into the SQL text. Joins must be appended before the WHERE, and each
 * alias a filter uses must have been joined first. Two helpers at the end compute the next numeric
 * item code and check whether a code is already taken.
 */
using Infra.Resource;
using Models.Movimentacao;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class ItemRepository : GenericRepository<Item>
    {
        /// <summary>
        /// Returns up to NumeroRegistros items with their price, category, subcategory, brand,
        /// manufacturer, size and section names, plus summed stock when ExibirEstoque is set. Id
        /// filters apply only when greater than zero. Any failure comes back as a plain Exception
        /// whose message is built by InnerException.Exception.
        /// </summary>
        public IList<ProdutoViewModel> ObterProdutosPorScriptSQL(ProdutoCondicaoViewModel condicoes)
        {
            try
            {
                // Collects the parameters for the named placeholders. Each placeholder that ends
                // up in the SQL needs exactly one matching entry here, or SqlQuery fails.
                var parametros = new List<SqlParameter>();

                // NumeroRegistros fills TOP, so a value of 0 makes SQL Server return no rows at
                // all.
                string sql = string.Format(@"
                        SELECT 
                            TOP {0}
	                        I.ID,
	                        I.Codigo,
	                        I.Ativo,
	                        I.Nome,
                            I.QuantidadeFracionada,
	                        IP.Preco,
	                        I.ProdutoTipo,
	                        IC.Nome Categoria,
	                        ISB.Nome SubCategoria,
	                        IMa.Nome Marca,
	                        IFa.Nome Fabricante,
	                        It.Nome Tamanho,
	                        ISe.Nome Secao", condicoes.NumeroRegistros);

                // This SUM is the query's only aggregate, which is why GROUP BY below lists every
                // other selected column.
                if (condicoes.ExibirEstoque)
                {
                    sql += " ,SUM(ET.Quantidade) Quantidade";
                }

                // INNER JOIN drops items with no ItemPreco row. IP.Preco is also grouped, so an
                // item with two prices gives two rows unless PrecoID narrows it to one.
                sql += string.Format(@" FROM
                            Movimentacao.Item I
	                        INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID
	                        LEFT JOIN Movimentacao.Categoria IC ON IC.ID = I.CategoriaID ");

                // With a GTIN, the join keeps only the matching barcode row and adds @GTIN once
                // here; the WHERE branches further down reuse it without adding it again. Without
                // a GTIN, only the principal barcode is joined.
                if (!string.IsNullOrEmpty(condicoes.GTIN))
                {
                    sql += " LEFT JOIN Movimentacao.ItemGTIN IG ON IG.ItemID = I.ID AND IG.Codigo = @GTIN ";
                    parametros.Add(new SqlParameter("@GTIN", condicoes.GTIN.ToString()));
                }
                else
                {
                    sql += " LEFT JOIN Movimentacao.ItemGTIN IG ON IG.ItemID = I.ID AND IG.Principal = 1 ";
                }

                // Every fragment ends with a space because the next fragment, such as the stock
                // join or WHERE, starts without one.
                sql += @"
	                        LEFT JOIN Movimentacao.ItemMedida IM ON IM.ItemID = I.ID  AND IM.Principal = 1
	                        --LEFT JOIN Movimentacao.ItemSetorSaida ISS ON ISS.ItemID = I.ID  
                            --LEFT JOIN Estoque.Setor ES ON ISS.SetorID = ES.ID
                            LEFT JOIN Movimentacao.SubCategoria ISB ON ISB.ID = I.SubCategoriaID
                            LEFT JOIN Movimentacao.Marca IMa ON IMa.ID = I.MarcaID
                            LEFT JOIN Movimentacao.Fabricante IFa ON IFa.ID = I.FabricanteID
                            LEFT JOIN Movimentacao.Secao ISe ON ISe.ID = I.SecaoID
                            LEFT JOIN Movimentacao.Cor ICo ON ICo.ID = I.CorID
                            LEFT JOIN Movimentacao.Tamanho IT ON IT.ID = I.TamanhoID ";

                // The ItemEstabelecimento join is added under the same condition as the IE filter
                // near the end. The two checks must stay in step, or the WHERE would name an alias
                // that was never joined.
                if (condicoes.ProdutoPorEstabelecimentoID > 0)
                {
                    sql += " LEFT JOIN Movimentacao.ItemEstabelecimento IE ON IE.ItemID = I.ID ";
                }

                // With a SetorID, stock comes from the function for that sector. Otherwise the
                // function is called with sector 0 and its rows are matched to the item's output
                // sector for the establishment through ItemSetorSaida.
                if (condicoes.ExibirEstoque)
                {
                    if (condicoes.SetorID > 0)
                    {
                        sql += string.Format(@"LEFT JOIN [Estoque].[fn_ConsultaEstoquePDV]({0}, '{1}', GETDATE(), {2}, 0) Et ON ET.ItemID = I.ID ", condicoes.EmpresaID, condicoes.EstabelecimentoID, condicoes.SetorID);
                    }
                    else
                    {
                        sql += string.Format(@" LEFT JOIN Movimentacao.ItemSetorSaida ISS ON ISS.ItemID = I.ID AND ISS.EstabelecimentoID = {0} ", condicoes.EstabelecimentoID);
                        sql += string.Format(@" LEFT JOIN [Estoque].[fn_ConsultaEstoquePDV]({0}, '{1}', GETDATE(), 0, 0) Et ON ET.ItemID = I.ID AND ET.SetorID = ISS.SetorID ", condicoes.EmpresaID, condicoes.EstabelecimentoID);
                    }
                }

                // Fixed filters: Tipo 1, Status 0 and the company. All later conditions are
                // appended with AND.
                sql += string.Format(@"WHERE
	                           I.Tipo = 1 AND I.Status = 0 AND I.EmpresaID = {0}", condicoes.EmpresaID);

                if (condicoes.PrecoID > 0)
                {
                    sql += " AND IP.PrecoID = " + condicoes.PrecoID.ToString();
                }

                if (condicoes.ID > 0)
                {
                    sql += " AND I.ID = " + condicoes.ID.ToString();
                }

                // When both are given, either the item code or the barcode may match. Only @Codigo
                // is added here because @GTIN was already added with the join. With a GTIN alone,
                // IG.Codigo = @GTIN drops items whose LEFT JOIN found no matching barcode.
                if (!string.IsNullOrEmpty(condicoes.Codigo) || !string.IsNullOrEmpty(condicoes.GTIN))
                {
                    if (!string.IsNullOrEmpty(condicoes.Codigo) && !string.IsNullOrEmpty(condicoes.GTIN))
                    {
                        sql += " AND (I.Codigo = @Codigo OR IG.Codigo = @GTIN)";
                        parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                    }
                    else if (!string.IsNullOrEmpty(condicoes.Codigo))
                    {
                        sql += " AND I.Codigo = @Codigo";
                        parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                    }
                    else if (!string.IsNullOrEmpty(condicoes.GTIN))
                    {
                        sql += " AND IG.Codigo = @GTIN";
                    }
                }

                // A bare "*" means no name filter. A leading "*" becomes "%" so the name can match
                // anywhere: "*cafe" becomes "%cafe", giving the pattern "%cafe%". Plain "cafe" is
                // a prefix match, "cafe%". The caller's condicoes.Nome is rewritten in place.
                if (!string.IsNullOrEmpty(condicoes.Nome) && condicoes.Nome != "*")
                {
                    if (condicoes.Nome.StartsWith("*"))
                    {
                        condicoes.Nome = condicoes.Nome.Remove(0, 1);
                        condicoes.Nome = "%" + condicoes.Nome;
                    }

                    sql += " AND I.Nome LIKE @Nome + '%'";
                    parametros.Add(new SqlParameter("@Nome", condicoes.Nome));
                }

                if (condicoes.GrupoTributacaoID > 0)
                {
                    sql += " AND I.GrupoTributacaoID = " + condicoes.GrupoTributacaoID.ToString();
                }

                if (condicoes.Tipo > 0)
                {
                    sql += " AND I.Tipo = " + condicoes.Tipo.ToString();
                }

                if (condicoes.ProdutoTipo > 0)
                {
                    sql += " AND I.ProdutoTipo = " + condicoes.ProdutoTipo.ToString();
                }

                if (condicoes.NCMID > 0)
                {
                    sql += " AND I.NCMID = " + condicoes.NCMID.ToString();
                }

                if (condicoes.NBSID > 0)
                {
                    sql += " AND I.NBSID = " + condicoes.NBSID.ToString();
                }

                if (condicoes.GeneroFiscalID > 0)
                {
                    sql += " AND I.GeneroFiscalID = " + condicoes.GeneroFiscalID.ToString();
                }

                if (condicoes.CestID > 0)
                {
                    sql += " AND I.CestID = " + condicoes.CestID.ToString();
                }

                if (condicoes.CategoriaID > 0)
                {
                    sql += " AND I.CategoriaID = " + condicoes.CategoriaID.ToString();
                }

                if (condicoes.CorID > 0)
                {
                    sql += " AND I.CorID = " + condicoes.CorID.ToString();
                }

                if (condicoes.FabricanteID > 0)
                {
                    sql += " AND I.FabricanteID = " + condicoes.FabricanteID.ToString();
                }

                if (condicoes.MarcaID > 0)
                {
                    sql += " AND I.MarcaID = " + condicoes.MarcaID.ToString();
                }

                if (condicoes.SecaoID > 0)
                {
                    sql += " AND I.SecaoID = " + condicoes.SecaoID.ToString();
                }

                if (condicoes.SubCategoriaID > 0)
                {
                    sql += " AND I.SubCategoriaID = " + condicoes.SubCategoriaID.ToString();
                }

                if (condicoes.TamanhoID > 0)
                {
                    sql += " AND I.TamanhoID = " + condicoes.TamanhoID.ToString();
                }

                if (condicoes.MedidaID > 0)
                {
                    sql += " AND IM.MedidaID = " + condicoes.MedidaID.ToString();
                }

                // Excludes ProdutoTipo 4 only when NaoExibirInsumo is set.
                if (condicoes.NaoExibirInsumo)
                {
                    sql += " AND I.ProdutoTipo <> 4";
                }

                // Ativo and DisponivelParaVenda are always applied as 1 or 0, so false returns
                // only inactive or unavailable items, not every item.
                sql += " AND I.Ativo = " + (condicoes.Ativo ? 1 : 0).ToString();

                sql += " AND I.DisponivelParaVenda = " + (condicoes.DisponivelParaVenda ? 1 : 0).ToString();

                // Keeps items that have no ItemEstabelecimento row, where the LEFT JOIN yields
                // NULL, or that have a row for the given establishment. Items linked only to other
                // establishments drop out.
                if (condicoes.ProdutoPorEstabelecimentoID > 0)
                {
                    sql += string.Format(" AND (IE.EstabelecimentoID IS NULL OR IE.EstabelecimentoID = {0}) ", condicoes.ProdutoPorEstabelecimentoID);
                }

                // Keeps only digits, commas and spaces before building IN(...). For example, "3,
                // 7;9" becomes "3, 79".
                if (!string.IsNullOrEmpty(condicoes.CategoriaIDs))
                {
                    sql += string.Format("AND I.CategoriaID IN({0})", new string(condicoes.CategoriaIDs.Where(c => char.IsDigit(c) || c == ',' || c == ' ').ToArray()));
                }

                // One of the two PDVIndisponivel values is always required. There is no option to
                // include both.
                if (condicoes.Indisponivel)
                {
                    sql += " AND I.PDVIndisponivel = 1";
                }
                else
                {
                    sql += " AND I.PDVIndisponivel = 0";
                }

                // Must list every non-aggregated selected column. A column added to the SELECT
                // must be added here too, or SQL Server rejects the query. Grouping also merges
                // duplicate rows created by the one-to-many joins.
                sql += " GROUP BY";
                sql += " I.ID, I.Codigo, I.Ativo, I.Nome, I.QuantidadeFracionada,IP.Preco, I.ProdutoTipo, IC.Nome,";
                sql += " ISB.Nome, IMa.Nome, IFa.Nome, It.Nome, ISe.Nome";

                sql += " ORDER BY I.Nome";

                // Column names and aliases such as Categoria and Quantidade must match
                // ProdutoViewModel property names to be filled in. ToList runs the query.
                return context.Database.SqlQuery<ProdutoViewModel>(sql, parametros.ToArray()).ToList();
            }
            catch (Exception cnx)
            {
                // The original exception is not attached as an inner exception. Only the message
                // built from it survives.
                throw new Exception(InnerException.Exception(cnx, false));
            }
        }

        /// <summary>
        /// A narrower version of the list query above. It selects only id, code, flags, name, price
        /// and type, plus optional stock. It has none of the lookup joins and none of the
        /// per-attribute id filters, MedidaID or PDVIndisponivel filters. It keeps the price, GTIN,
        /// name, establishment, category list and stock logic.
        /// </summary>
        public IList<ProdutoViewModel> ObterProdutosPorScriptSQLComEstoquePreco(ProdutoCondicaoViewModel condicoes)
        {
            try
            {
                var parametros = new List<SqlParameter>();

                string sql = string.Format(@"
                        SELECT 
                            TOP {0}
	                        I.ID,
	                        I.Codigo,
	                        I.Ativo,
	                        I.Nome,
                            I.QuantidadeFracionada,
	                        IP.Preco,
	                        I.ProdutoTipo ", condicoes.NumeroRegistros);

                // Stock sum is the only aggregate, matching the seven grouped columns below.
                if (condicoes.ExibirEstoque)
                {
                    sql += " ,SUM(ET.Quantidade) Quantidade";
                }

                sql += string.Format(@" FROM
                            Movimentacao.Item I
	                        INNER JOIN Movimentacao.ItemPreco IP ON IP.ItemID = I.ID ");

                // As in the full query, @GTIN is registered here once and later reused by the
                // WHERE branches.
                if (!string.IsNullOrEmpty(condicoes.GTIN))
                {
                    sql += " LEFT JOIN Movimentacao.ItemGTIN IG ON IG.ItemID = I.ID AND IG.Codigo = @GTIN ";
                    parametros.Add(new SqlParameter("@GTIN", condicoes.GTIN.ToString()));
                }
                else
                {
                    sql += " LEFT JOIN Movimentacao.ItemGTIN IG ON IG.ItemID = I.ID AND IG.Principal = 1 ";
                }

                if (condicoes.ProdutoPorEstabelecimentoID > 0)
                {
                    sql += " LEFT JOIN Movimentacao.ItemEstabelecimento IE ON IE.ItemID = I.ID ";
                }

                // Same stock source choice as the full query: a specific sector, or each item's
                // output sector for the establishment.
                if (condicoes.ExibirEstoque)
                {
                    if (condicoes.SetorID > 0)
                    {
                        sql += string.Format(@"LEFT JOIN [Estoque].[fn_ConsultaEstoquePDV]({0}, '{1}', GETDATE(), {2}, 0) Et ON ET.ItemID = I.ID ", condicoes.EmpresaID, condicoes.EstabelecimentoID, condicoes.SetorID);
                    }
                    else
                    {
                        sql += string.Format(@" LEFT JOIN Movimentacao.ItemSetorSaida ISS ON ISS.ItemID = I.ID AND ISS.EstabelecimentoID = {0} ", condicoes.EstabelecimentoID);
                        sql += string.Format(@" LEFT JOIN [Estoque].[fn_ConsultaEstoquePDV]({0}, '{1}', GETDATE(), 0, 0) Et ON ET.ItemID = I.ID AND ET.SetorID = ISS.SetorID ", condicoes.EmpresaID, condicoes.EstabelecimentoID);
                    }
                }

                sql += string.Format(@"WHERE
	                           I.Tipo = 1 AND I.Status = 0 AND I.EmpresaID = {0}", condicoes.EmpresaID);

                if (condicoes.PrecoID > 0)
                {
                    sql += " AND IP.PrecoID = " + condicoes.PrecoID.ToString();
                }

                if (condicoes.ID > 0)
                {
                    sql += " AND I.ID = " + condicoes.ID.ToString();
                }

                // When both are given, the code and barcode are combined with OR. @GTIN is not
                // added again here.
                if (!string.IsNullOrEmpty(condicoes.Codigo) || !string.IsNullOrEmpty(condicoes.GTIN))
                {
                    if (!string.IsNullOrEmpty(condicoes.Codigo) && !string.IsNullOrEmpty(condicoes.GTIN))
                    {
                        sql += " AND (I.Codigo = @Codigo OR IG.Codigo = @GTIN)";
                        parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                    }
                    else if (!string.IsNullOrEmpty(condicoes.Codigo))
                    {
                        sql += " AND I.Codigo = @Codigo";
                        parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                    }
                    else if (!string.IsNullOrEmpty(condicoes.GTIN))
                    {
                        sql += " AND IG.Codigo = @GTIN";
                    }
                }

                // "*" alone skips the filter, and a leading "*" turns into "%" for a match
                // anywhere in the name. This mutates condicoes.Nome.
                if (!string.IsNullOrEmpty(condicoes.Nome) && condicoes.Nome != "*")
                {
                    if (condicoes.Nome.StartsWith("*"))
                    {
                        condicoes.Nome = condicoes.Nome.Remove(0, 1);
                        condicoes.Nome = "%" + condicoes.Nome;
                    }

                    sql += " AND I.Nome LIKE @Nome + '%'";
                    parametros.Add(new SqlParameter("@Nome", condicoes.Nome));
                }

                if (condicoes.NaoExibirInsumo)
                {
                    sql += " AND I.ProdutoTipo <> 4";
                }

                // Always applied as 1 or 0, never skipped.
                sql += " AND I.Ativo = " + (condicoes.Ativo ? 1 : 0).ToString();

                sql += " AND I.DisponivelParaVenda = " + (condicoes.DisponivelParaVenda ? 1 : 0).ToString();

                if (condicoes.ProdutoPorEstabelecimentoID > 0)
                {
                    sql += string.Format(" AND (IE.EstabelecimentoID IS NULL OR IE.EstabelecimentoID = {0}) ", condicoes.ProdutoPorEstabelecimentoID);
                }

                // Strips every character except digits, commas and spaces before it goes into
                // IN(...).
                if (!string.IsNullOrEmpty(condicoes.CategoriaIDs))
                {
                    sql += string.Format("AND I.CategoriaID IN({0})", new string(condicoes.CategoriaIDs.Where(c => char.IsDigit(c) || c == ',' || c == ' ').ToArray()));
                }

                // Matches the seven non-aggregated columns selected above.
                sql += " GROUP BY";
                sql += " I.ID, I.Codigo, I.Ativo, I.Nome, I.QuantidadeFracionada,IP.Preco, I.ProdutoTipo ";

                sql += " ORDER BY I.Nome";

                return context.Database.SqlQuery<ProdutoViewModel>(sql, parametros.ToArray()).ToList();
            }
            catch (Exception cnx)
            {
                throw new Exception(InnerException.Exception(cnx, false));
            }
        }

        /// <summary>
        /// Returns the first matching product or null when none matches. There is no TOP, no Tipo
        /// filter and no ORDER BY, so when several items match, which one comes first is not fixed.
        /// Exceptions are not wrapped here.
        /// </summary>
        public ProdutoViewModel ObterProdutoPorCodigoOuGTINSQL(ProdutoCondicaoViewModel condicoes)
        {
            var parametros = new List<SqlParameter>();

            // Empty unless the establishment filter is on. It is interpolated into the FROM clause
            // below.
            string joinEstabele = "";
            if (condicoes.ProdutoPorEstabelecimentoID > 0)
            {
                joinEstabele += " LEFT JOIN Movimentacao.ItemEstabelecimento IE ON IE.ItemID = I.ID ";
            }

            // Joins all barcodes of each item, not only the principal one. GROUP BY below merges
            // the duplicates this creates.
            string sql = $@"
                        SELECT 
	                        I.ID,
	                        I.Codigo,
	                        I.Ativo,
	                        I.Nome,
	                        I.ProdutoTipo,
                            I.QuantidadeFracionada,
                            I.CustoTotal,
                            I.Custo
                        FROM
	                        Movimentacao.Item I
	                        LEFT JOIN Movimentacao.ItemGTIN IG ON IG.ItemID = I.ID
                            {joinEstabele}
                        WHERE
	                        I.EmpresaID = " + condicoes.EmpresaID.ToString() + " AND I.Status = 0";

            // Ativo filters only when true; false leaves active and inactive items alike, and
            // inside this branch the expression always yields 1.
            if (condicoes.Ativo)
            {
                sql += " AND I.Ativo = " + (condicoes.Ativo ? 1 : 0).ToString();
            }

            // Unlike the list queries, Codigo and GTIN are combined with AND here, so both must
            // match when both are given.
            if (!string.IsNullOrEmpty(condicoes.Codigo))
            {
                sql += " AND I.Codigo = @Codigo";
                parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
            }

            if (!string.IsNullOrEmpty(condicoes.GTIN))
            {
                sql += " AND IG.Codigo = @GTIN";
                parametros.Add(new SqlParameter("@GTIN", condicoes.GTIN.ToString()));
            }

            // Prefix match with no "*" handling, so a "*" here is searched as literal text.
            if (!string.IsNullOrEmpty(condicoes.Nome))
            {
                sql += " AND I.Nome LIKE @Nome + '%'";
                parametros.Add(new SqlParameter("@Nome", condicoes.Nome));
            }

            // ProdutoTipos must not be null, because Any would throw. For example, values 1 and 3
            // produce "IN (1,3)".
            if (condicoes.ProdutoTipos.Any())
            {
                sql += " AND I.ProdutoTipo IN (" + string.Join(",", condicoes.ProdutoTipos) + ")";
            }

            // Keeps items with no establishment row or one for the given establishment. This
            // relies on the IE join added at the top.
            if (condicoes.ProdutoPorEstabelecimentoID > 0)
            {
                sql += string.Format(" AND (IE.EstabelecimentoID IS NULL OR IE.EstabelecimentoID = {0}) ", condicoes.ProdutoPorEstabelecimentoID);
            }

            // Collapses the one row per barcode from the GTIN join back to one row per item.
            sql += " GROUP BY";
            sql += " I.ID, I.Codigo, I.Ativo, I.Nome, I.ProdutoTipo, I.QuantidadeFracionada, I.CustoTotal, I.Custo ";

            return context.Database.SqlQuery<ProdutoViewModel>(sql, parametros.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// List form of the code or GTIN lookup: up to NumeroRegistros distinct items ordered by
        /// name, with optional category and subcategory filters.
        /// </summary>
        public List<ProdutoViewModel> ObterProdutosPorCodigoOuGTINSQL(ProdutoCondicaoViewModel condicoes)
        {
            var parametros = new List<SqlParameter>();

            string joinEstabele = "";
            if (condicoes.ProdutoPorEstabelecimentoID > 0)
            {
                joinEstabele = " LEFT JOIN Movimentacao.ItemEstabelecimento IE ON IE.ItemID = I.ID ";
            }

            // DISTINCT and the GROUP BY below both reduce the GTIN join's one row per barcode to
            // one row per item.
            string sql = $@"
                                        SELECT DISTINCT
                                            TOP {condicoes.NumeroRegistros}
	                                        I.ID,
	                                        I.Codigo,
	                                        I.Ativo,
	                                        I.Nome,
	                                        I.ProdutoTipo,
                                            I.QuantidadeFracionada,
                                            I.CustoTotal,
                                            I.Custo
                                        FROM
	                                        Movimentacao.Item I
	                                        LEFT JOIN Movimentacao.ItemGTIN IG ON IG.ItemID = I.ID
                                            {joinEstabele}
                                        WHERE
	                                        I.EmpresaID = {condicoes.EmpresaID.ToString()} AND I.Status = 0 
                                           
                                            ";
            // Filters only when Ativo is true, leaving inactive items in when it is false.
            if (condicoes.Ativo)
            {
                sql += " AND I.Ativo = " + (condicoes.Ativo ? 1 : 0).ToString();
            }

            // Code and barcode are combined with AND when both are given.
            if (!string.IsNullOrEmpty(condicoes.Codigo))
            {
                sql += " AND I.Codigo = @Codigo";
                parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
            }

            if (!string.IsNullOrEmpty(condicoes.GTIN))
            {
                sql += " AND IG.Codigo = @GTIN";
                parametros.Add(new SqlParameter("@GTIN", condicoes.GTIN.ToString()));
            }

            // "*" is replaced by an empty string, so the pattern becomes '%' and matches any
            // non-null name. The change is written back into the caller's condicoes.
            if (!string.IsNullOrEmpty(condicoes.Nome))
            {
                if (condicoes.Nome == "*")
                {
                    condicoes.Nome = "";
                }

                sql += " AND I.Nome LIKE @Nome + '%'";
                parametros.Add(new SqlParameter("@Nome", condicoes.Nome));
            }

            // ProdutoTipos must not be null. Its values are joined into a comma-separated IN list.
            if (condicoes.ProdutoTipos.Any())
            {
                sql += " AND I.ProdutoTipo IN (" + string.Join(",", condicoes.ProdutoTipos) + ")";
            }

            if (condicoes.CategoriaID > 0)
            {
                sql += " AND I.CategoriaID = " + condicoes.CategoriaID.ToString();
            }

            if (condicoes.SubCategoriaID > 0)
            {
                sql += " AND I.SubCategoriaID = " + condicoes.SubCategoriaID.ToString();
            }

            if (condicoes.ProdutoPorEstabelecimentoID > 0)
            {
                sql += string.Format(" AND (IE.EstabelecimentoID IS NULL OR IE.EstabelecimentoID = {0}) ", condicoes.ProdutoPorEstabelecimentoID);
            }

            // Groups on every selected column and then sorts by name. TOP applies after the sort.
            sql += " GROUP BY I.ID, I.Codigo, I.Ativo, I.Nome, I.ProdutoTipo, I.QuantidadeFracionada, I.CustoTotal, I.Custo";

            sql += " ORDER BY I.Nome";

            return context.Database.SqlQuery<ProdutoViewModel>(sql, parametros.ToArray()).ToList();
        }

        /// <summary>
        /// Product search without the ItemPreco join, so items lacking a price are included and
        /// Custo is returned instead. Status is formatted from (byte)0 into the text.
        /// </summary>
        public IList<ProdutoViewModel> ObterProdutosSemPrecoPorScriptSQL(ProdutoCondicaoViewModel condicoes)
        {
            var parametros = new List<SqlParameter>();

            // Joins every barcode and every measure row, not only the principal ones. GROUP BY
            // merges the duplicates.
            string sql = string.Format(@"
                        SELECT 
                            TOP {0}
	                        I.ID,
	                        I.Codigo,
	                        I.Ativo,
	                        I.Nome,	
                            I.Custo,
	                        I.ProdutoTipo,
	                        IC.Nome Categoria,
	                        ISB.Nome SubCategoria,
	                        IMa.Nome Marca,
	                        IFa.Nome Fabricante,
	                        It.Nome Tamanho,
	                        ISe.Nome Secao,
                            I.QuantidadeFracionada
                        FROM
	                        Movimentacao.Item I	                        
	                        LEFT JOIN Movimentacao.Categoria IC ON IC.ID = I.CategoriaID
	                        LEFT JOIN Movimentacao.ItemGTIN IG ON IG.ItemID = I.ID
	                        LEFT JOIN Movimentacao.ItemMedida IM ON IM.ItemID = I.ID	                      
                            LEFT JOIN Movimentacao.SubCategoria ISB ON ISB.ID = I.SubCategoriaID
                            LEFT JOIN Movimentacao.Marca IMa ON IMa.ID = I.MarcaID
                            LEFT JOIN Movimentacao.Fabricante IFa ON IFa.ID = I.FabricanteID
                            LEFT JOIN Movimentacao.Secao ISe ON ISe.ID = I.SecaoID
                            LEFT JOIN Movimentacao.Cor ICo ON ICo.ID = I.CorID
                            LEFT JOIN Movimentacao.Tamanho IT ON IT.ID = I.TamanhoID
                            
                        WHERE
	                        I.Tipo = 1 AND I.EmpresaID = {1} AND I.Status = {2}", condicoes.NumeroRegistros, condicoes.EmpresaID, (byte)0);

            if (condicoes.ID > 0)
            {
                sql += " AND I.ID = " + condicoes.ID.ToString();
            }

            // This method adds @Codigo and @GTIN itself, since no earlier join registered them.
            // Both together match on either. Each one alone becomes an AND filter.
            if (!string.IsNullOrEmpty(condicoes.Codigo) && !string.IsNullOrEmpty(condicoes.GTIN))
            {
                sql += " AND (I.Codigo = @Codigo OR IG.Codigo = @GTIN)";
                parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                parametros.Add(new SqlParameter("@GTIN", condicoes.GTIN.ToString()));
            }
            else
            {
                if (!string.IsNullOrEmpty(condicoes.Codigo))
                {
                    sql += " AND I.Codigo = @Codigo";
                    parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                }
                if (!string.IsNullOrEmpty(condicoes.GTIN))
                {
                    sql += " AND IG.Codigo = @GTIN";
                    parametros.Add(new SqlParameter("@GTIN", condicoes.GTIN.ToString()));
                }
            }


            // Skipped for an empty value, "*" or a single quote. Otherwise it matches a prefix of
            // the lower-cased name, or an item code equal to the same text.
            if (!string.IsNullOrEmpty(condicoes.Nome) && condicoes.Nome != "*" && condicoes.Nome != "'")
            {
                sql += " AND (LOWER(I.Nome) LIKE @Nome + '%' OR I.Codigo = @Nome) ";
                parametros.Add(new SqlParameter("@Nome", condicoes.Nome));
            }

            if (condicoes.GrupoTributacaoID > 0)
            {
                sql += " AND I.GrupoTributacaoID = " + condicoes.GrupoTributacaoID.ToString();
            }

            if (condicoes.ProdutoTipo > 0)
            {
                sql += " AND I.ProdutoTipo = " + condicoes.ProdutoTipo.ToString();
            }

            if (condicoes.NCMID > 0)
            {
                sql += " AND I.NCMID = " + condicoes.NCMID.ToString();
            }

            if (condicoes.NBSID > 0)
            {
                sql += " AND I.NBSID = " + condicoes.NBSID.ToString();
            }

            if (condicoes.GeneroFiscalID > 0)
            {
                sql += " AND I.GeneroFiscalID = " + condicoes.GeneroFiscalID.ToString();
            }

            if (condicoes.CestID > 0)
            {
                sql += " AND I.CestID = " + condicoes.CestID.ToString();
            }

            if (condicoes.CategoriaID > 0)
            {
                sql += " AND I.CategoriaID = " + condicoes.CategoriaID.ToString();
            }

            if (condicoes.CorID > 0)
            {
                sql += " AND I.CorID = " + condicoes.CorID.ToString();
            }

            if (condicoes.FabricanteID > 0)
            {
                sql += " AND I.FabricanteID = " + condicoes.FabricanteID.ToString();
            }

            if (condicoes.MarcaID > 0)
            {
                sql += " AND I.MarcaID = " + condicoes.MarcaID.ToString();
            }

            if (condicoes.SecaoID > 0)
            {
                sql += " AND I.SecaoID = " + condicoes.SecaoID.ToString();
            }

            if (condicoes.SubCategoriaID > 0)
            {
                sql += " AND I.SubCategoriaID = " + condicoes.SubCategoriaID.ToString();
            }

            if (condicoes.TamanhoID > 0)
            {
                sql += " AND I.TamanhoID = " + condicoes.TamanhoID.ToString();
            }

            // Uses the ItemMedida join, which here is not limited to the principal measure.
            if (condicoes.MedidaID > 0)
            {
                sql += " AND IM.MedidaID = " + condicoes.MedidaID.ToString();
            }

            // Always applied, so false returns only inactive items.
            sql += " AND I.Ativo = " + (condicoes.Ativo ? 1 : 0).ToString();

            // Lists all thirteen selected columns, as none are aggregated.
            sql += " GROUP BY";
            sql += " I.ID, I.Codigo, I.Ativo, I.Nome, I.Custo, I.ProdutoTipo, IC.Nome,";
            sql += " ISB.Nome, IMa.Nome, IFa.Nome, It.Nome, ISe.Nome, I.QuantidadeFracionada";

            sql += " ORDER BY I.Nome";

            return context.Database.SqlQuery<ProdutoViewModel>(sql, parametros.ToArray()).ToList();
        }

        /// <summary>
        /// Lightweight list for combo boxes: id, code, name, type and fractional flag. Name
        /// matching searches anywhere in the name.
        /// </summary>
        public IList<ProdutoViewModel> ObterProdutosComboboxScriptSQL(ProdutoCondicaoViewModel condicoes)
        {
            var parametros = new List<SqlParameter>();

            // The barcode table is joined only when a GTIN is given. Every condition below that
            // uses IG is guarded by that same non-empty GTIN check.
            string tabelaGTIN = "";
            if (!string.IsNullOrEmpty(condicoes.GTIN))
            {
                tabelaGTIN = "LEFT JOIN Movimentacao.ItemGTIN IG ON I.ID = IG.ItemID";
            }

            // {2} receives the optional GTIN join, or an empty string.
            string sql = string.Format(@"
                        SELECT 
                            TOP {0}
	                        I.ID,
	                        I.Codigo,	                       
	                        I.Nome,
	                        I.ProdutoTipo,
                            I.QuantidadeFracionada
                        FROM
	                        Movimentacao.Item I	 
                            {2}
                        WHERE
	                        I.Tipo = 1 AND I.EmpresaID = {1} AND I.Status = 0", condicoes.NumeroRegistros, condicoes.EmpresaID, tabelaGTIN);


            // Both given means either the code or the barcode may match. Each alone becomes its
            // own AND filter.
            if (!string.IsNullOrEmpty(condicoes.Codigo) && !string.IsNullOrEmpty(condicoes.GTIN))
            {
                sql += " AND (I.Codigo = @Codigo OR IG.Codigo = @GTIN)";
                parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                parametros.Add(new SqlParameter("@GTIN", condicoes.GTIN.ToString()));
            }
            else
            {
                if (!string.IsNullOrEmpty(condicoes.Codigo))
                {
                    sql += " AND I.Codigo = @Codigo";
                    parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                }
                if (!string.IsNullOrEmpty(condicoes.GTIN))
                {
                    sql += " AND IG.Codigo = @GTIN";
                    parametros.Add(new SqlParameter("@GTIN", condicoes.GTIN));
                }
            }

            // Wraps the text in '%' on both sides, so "cafe" matches "Bolo de cafe". A bare "*"
            // skips the filter.
            if (!string.IsNullOrEmpty(condicoes.Nome) && condicoes.Nome != "*")
            {
                sql += " AND LOWER(I.Nome) LIKE '%' + @Nome + '%'";
                parametros.Add(new SqlParameter("@Nome", condicoes.Nome));
            }

            // Ativo filters only when true. Otherwise active and inactive items both appear.
            if (condicoes.Ativo)
            {
                sql += " AND I.Ativo = 1";
            }

            // ProdutoTipos must not be null. For example, types 2 and 5 give "IN (2,5)".
            if (condicoes.ProdutoTipos.Any())
            {
                var tipos = string.Join(",", condicoes.ProdutoTipos);

                sql += " AND I.ProdutoTipo IN (" + tipos + ")";
            }

            // Grouping and ordering are added only with the GTIN join, which can repeat an item
            // once per barcode. Without it each item is already a single row, and the order is
            // left to the database.
            if (!string.IsNullOrEmpty(condicoes.GTIN))
            {
                sql += " GROUP BY I.ID, I.Codigo, i.Nome, I.ProdutoTipo, I.QuantidadeFracionada ORDER BY I.Nome";
            }

            return context.Database.SqlQuery<ProdutoViewModel>(sql, parametros.ToArray()).ToList();
        }

        /// <summary>
        /// Takes the numeric maximum of the codes for the company and type among Normal-status
        /// items, then adds one. For example, codes "7" and "12" give 13, not a string maximum.
        /// With no rows, ISNULL yields 0, so the result is 1. Every code in those rows must convert
        /// to BIGINT, or the query fails.
        /// </summary>
        public override long GetProximoCodigo(int empresaId, byte tipo)
        {
            string sql = string.Format(@"SELECT ISNULL(MAX(CONVERT(BIGINT,Codigo)), 0) Codigo
                                    FROM
	                                    Movimentacao.Item
                                    WHERE
	                                    EmpresaID = {0}
                                        AND Status = {1}
                                        AND Tipo = {2}", empresaId, (byte)Enumerador.Geral.StatusCadastro.Normal, tipo);

            var codigo = context.Database.SqlQuery<long>(sql).FirstOrDefault();

            codigo += 1;

            return codigo;
        }

        /// <summary>
        /// True when another item in the same company, type and Normal status already uses the
        /// code. Excluding the given GUID lets an item being edited keep its own code. AsNoTracking
        /// reads without attaching the entities to the context.
        /// </summary>
        public bool ExisteCodigo(string codigo, Guid guid, int empresaID, byte tipo)
        {
            return context.Item.AsNoTracking().Any(a => a.EmpresaID == empresaID
            && a.Status == (byte)Enumerador.Geral.StatusCadastro.Normal
            && a.Codigo == codigo
            && a.Tipo == tipo
            && a.GUID != guid);
        }
    }
}
