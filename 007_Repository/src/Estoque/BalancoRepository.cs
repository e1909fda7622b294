/*
 * Manages stock-count sessions (balanços) and their counted items, and turns counted quantities
 * into stock movement rows. Read methods build SQL text and map the rows onto view models with
 * context.Database.SqlQuery. Write methods work through the EntitiesContext inherited from
 * GenericRepository, usually inside a transaction opened on that same context, so every helper
 * repository created here shares one change tracker and one transaction. A session is created or
 * edited by Salvar while Aberto and moved to Finalizado by Finalizar. ZerarEstoque can add
 * zero-count items and set AguardandoProcessamento, after which BaixaEstoque writes the difference
 * rows and marks the session Processado. Cancelar reopens a Concluido session and cancels its
 * movements, Importar builds a whole session from an imported count, and AtualizaEstoqueiPOS
 * exports a session's movements as GUID-keyed view models.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Models;
using Models.dbo;
using Models.Estoque;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Configuracao;
using Repository.Movimentacao;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using ViewModels.Estoque;
using ViewModels.Movimentacao;

namespace Repository.Estoque
{
    /// <summary>
    /// Repository for Balanco sessions. Every helper repository built inside its methods (items,
    /// authorization, audit, closing, stock) receives the same inherited context. Their queries and
    /// tracked changes therefore run on the connection and transaction this class opened, and one
    /// SaveChanges call persists everything they touched.
    /// </summary>
    public class BalancoRepository : GenericRepository<Models.Estoque.Balanco>
    {
        /// <summary>
        /// The context is handed to the base repository, which exposes it to the methods below as
        /// the shared `context` field.
        /// </summary>
        public BalancoRepository(EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Returns session rows for one company and establishment that fall inside a date window,
        /// with optional responsible, sector and situation filters. The company comes from the
        /// user, but the establishment comes from the filter. The date column tested depends on
        /// TipoPeriodo. All filter values are written into the SQL text, and the rows are mapped by
        /// column name onto BalancoViewModel.
        /// </summary>
        public List<BalancoViewModel> Pesquisa(BalancoFiltroViewModel filtros, Usuario usuario)
        {
            // Without hours, the window covers whole days, from 00:00:00.000 on the start day to
            // 23:59:59.997 on the end day. The .997 ending is the last instant a SQL Server
            // datetime can hold before midnight, because that type stores time in steps of about 3
            // ms and a .999 value would round up to the next day. Both dates are parsed by
            // Convert.ToDateTime under the current culture and then written in month-first order
            // for the SQL literal.
            var inicio = Convert.ToDateTime(filtros.Inicio).ToString("MM/dd/yyyy 00:00:00.000");
            var fim = Convert.ToDateTime(filtros.Fim).ToString("MM/dd/yyyy 23:59:59.997");

            // Hours are applied only when both InicioHora and FimHora are filled; with only one of
            // them, the whole-day bounds above stay in force. For example, a start hour of 08:30
            // gives 08:30:00.000 and an end hour of 17:45 gives 17:45:59.997, so the entire final
            // minute is included.
            if (!string.IsNullOrEmpty(filtros.InicioHora) && !string.IsNullOrEmpty(filtros.FimHora))
            {
                inicio = Convert.ToDateTime(filtros.Inicio + " " + filtros.InicioHora).ToString("MM/dd/yyyy HH:mm:00.000");
                fim = Convert.ToDateTime(filtros.Fim + " " + filtros.FimHora).ToString("MM/dd/yyyy HH:mm:59.997");
            }

            // The date predicate must come first in clausula, because each later filter is
            // appended with a leading " AND " and the whole clause follows an AND in the main
            // query.
            string clausula = "";

            //Filtrar pelo tipo de Data
            if (filtros.TipoPeriodo == (byte)Enumerador.Estoque.PeriodoPesquisa.Inclusao)
            {
                // The four branches differ only in the column compared: B.Inclusao, B.Edicao,
                // B.Inicio or B.Fim. All use the same inclusive BETWEEN bounds.
                clausula = string.Format(" B.Inclusao BETWEEN '{0}' AND '{1}' ", inicio, fim);
            }
            else if (filtros.TipoPeriodo == (byte)Enumerador.Estoque.PeriodoPesquisa.Alteracao)
            {
                clausula = string.Format(" B.Edicao BETWEEN '{0}' AND '{1}' ", inicio, fim);
            }
            else if (filtros.TipoPeriodo == (byte)Enumerador.Estoque.PeriodoPesquisa.Inicio)
            {
                clausula = string.Format(" B.Inicio BETWEEN '{0}' AND '{1}' ", inicio, fim);
            }
            else if (filtros.TipoPeriodo == (byte)Enumerador.Estoque.PeriodoPesquisa.Fim)
            {
                clausula = string.Format(" B.Fim BETWEEN '{0}' AND '{1}' ", inicio, fim);
            }

            // A zero (or lower) responsible ID means no responsible filter. The same rule applies
            // to SetorId below.
            if (filtros.ResponsavelId > 0)
            {
                clausula += " AND B.ResponsavelID = " + filtros.ResponsavelId;
            }

            if (filtros.SetorId > 0)
            {
                clausula += " AND B.SetorID = " + filtros.SetorId;
            }

            // A Situacao of 10 adds no situation predicate, so sessions in every situation are
            // returned. Any other value filters on that exact situation.
            if (filtros.Situacao != 10)
            {
                clausula += " AND B.Situacao = " + filtros.Situacao;
            }

            // Inner joins to dbo.Pessoa (the responsible person) and Estoque.Setor supply
            // ResponsavelNome and SetorNome. A session whose responsible or sector row is missing
            // is therefore left out of the result.
            string sql = string.Format(@"SELECT
	                                    B.ID, B.Edicao, B.Inclusao, B.Inicio, B.Fim,
	                                    B.Situacao,
	                                    S.Nome SetorNome, 
	                                    R.Nome ResponsavelNome, B.Nome
                                    FROM
	                                    Estoque.Balanco B
	                                    INNER JOIN dbo.Pessoa R ON B.ResponsavelID = R.ID
	                                    INNER JOIN Estoque.Setor S ON B.SetorID = S.ID	                                    
                                    WHERE
	                                    B.EmpresaID = {0} AND B.EstabelecimentoID = {1} AND {2}", usuario.EmpresaID, filtros.EstabelecimentoId, clausula);

            // SqlQuery matches result columns to BalancoViewModel properties by name. The aliases
            // SetorNome and ResponsavelNome must keep matching the view model's property names, or
            // those values come back empty.
            return context.Database.SqlQuery<BalancoViewModel>(sql).ToList();
        }

        /// <summary>
        /// Lists every item of one session with its stored current stock, the three counts, the
        /// adjusted count, the final count, the situation, and the item and measure names. Inner
        /// joins to Item and Medida drop any row whose item or measure no longer exists.
        /// </summary>
        public List<BalancoItemViewModel> ItensBalanco(long balancoID)
        {
            string sql = string.Format(@"SELECT 
                                            BI.ID,
                                            BI.ItemID,
                                            I.ProdutoTipo,
                                            I.Codigo,
                                            I.Nome ItemNome,
                                            BI.EstoqueAtual,
                                            BI.Contagem1,
                                            BI.Contagem2,
                                            BI.Contagem3,
                                            BI.ContagemAjustada,
                                            BI.ContagemFinal,
                                            BI.Situacao,
                                            BI.MedidaID,
                                            M.Nome MedidaNome 
                                    FROM
                                            Estoque.BalancoItem BI
                                            INNER JOIN Movimentacao.Item I ON BI.ItemID = I.ID
                                            INNER JOIN Movimentacao.Medida M ON BI.MedidaID = M.ID
                                    WHERE
                                            BI.BalancoID = {0}", balancoID);

            // The rows are materialised at once with ToList, so the query runs here rather than
            // when the caller enumerates.
            return context.Database.SqlQuery<BalancoItemViewModel>(sql).ToList();
        }

        /// <summary>
        /// Builds the data for comparing stored stock with the final count per item, including cost
        /// and category. The LEFT JOIN on Categoria keeps items without a category and leaves
        /// CategoriaNome null for them. Measure and item stay inner joins, so rows without them are
        /// dropped.
        /// </summary>
        public List<BalancoItemViewModel> ItensComparativoBalanco(long balancoID)
        {
            string sql = string.Format(@"SELECT
                                            BI.ID,
                                            I.Codigo,
		                                    I.Nome ItemNome,
		                                    C.Nome CategoriaNome,
		                                    M.Nome MedidaNome,
                                            BI.EstoqueAtual,
                                            BI.ContagemFinal,
		                                    BI.Custo,
                                            BI.BalancoID
                                    FROM
                                            Estoque.BalancoItem BI
                                            INNER JOIN Movimentacao.Item I ON BI.ItemID = I.ID
                                            INNER JOIN Movimentacao.Medida M ON BI.MedidaID = M.ID
		                                    LEFT JOIN Movimentacao.Categoria C ON I.CategoriaID = C.ID
                                    WHERE
                                            BI.BalancoID = {0}", balancoID);

            return context.Database.SqlQuery<BalancoItemViewModel>(sql).ToList();
        }

        /// <summary>
        /// Finds stock movements that can make a count inconsistent: movements of the session's
        /// items, in the same company and establishment, whose Emissao lies before the session end
        /// but whose Inclusao lies after it. These are movements dated inside the counted period
        /// but recorded only later. The filter on E.Inclusao and E.Emissao in WHERE discards rows
        /// where the LEFT JOIN found no movement, so only items with such movements appear.
        /// </summary>
        public List<BalancoInconsistenciasViewModel> InconsistenciasBalanco(long balancoID, int empresaID, long estabelecimentoID)
        {
            // QdeLancada is the signed movement quantity Qde * Natureza; for example, Qde 3 with
            // Natureza -1 gives -3. QdeAtualProcessada is ContagemFinal - Qde when a final count
            // exists, otherwise Qde; for example, final 12 and Qde 3 give 9. QdePrevisao is
            // ContagemFinal - EstoqueAtual, so 12 counted against 10 stored gives 2. CustoTotal
            // uses the item's current cost I.Custo, not the cost stored on the balance item.
            string sql = string.Format(@"SELECT 
	                                    PR.Nome Responsavel,
	                                    B.Nome,
	                                    S.Nome Setor,
	                                    I.Nome Item,
	                                    I.Codigo ItemCodigo,
	                                    M.Sigla Medida,
	                                    BI.Custo,
	                                    BI.EstoqueAtual,
	                                    BI.ContagemFinal,
	                                    BI.ContagemAjustada,
	                                    E.Qde  * e.Natureza QdeLancada,
	                                    CASE WHEN BI.ContagemFinal <> 0 THEN (BI.ContagemFinal - E.QDE) ELSE E.QDE END  QdeAtualProcessada,
	                                    (E.Qde  * E.Natureza) * I.Custo CustoTotal,
	                                    E.Natureza,
	                                    BI.ContagemFinal - BI.EstoqueAtual QdePrevisao,
	                                    E.Qde,
	                                    E.Tipo,
	                                    E.Inclusao,
	                                    E.Emissao,
	                                    CAST(B.Inicio AS datetime) Inicio,
	                                    CAST(B.Fim AS datetime) Fim
                                    FROM 
	                                    Estoque.Balanco B
	                                    INNER JOIN Estoque.BalancoItem BI ON B.ID = BI.BalancoID
	                                    LEFT JOIN Movimentacao.Estoque E ON E.EmpresaID = B.EmpresaID AND E.EstabelecimentoID = B.EstabelecimentoID AND E.ItemID = BI.ItemID 
	                                    INNER JOIN Movimentacao.Item I ON BI.ItemID = I.ID
	                                    LEFT JOIN Movimentacao.Medida M ON BI.MedidaID = M.ID
	                                    INNER JOIN Estoque.Setor S ON B.SetorID = S.ID
	                                    INNER JOIN Pessoa PR ON B.ResponsavelID = PR.ID
                                    WHERE
                                            B.ID = {0} AND B.EmpresaID = {1} AND B.EstabelecimentoID = {2} AND E.Inclusao > B.Fim AND E.Emissao < B.Fim", balancoID, empresaID, estabelecimentoID);

            // The rows are mapped by column name onto BalancoInconsistenciasViewModel and returned
            // as a list.
            return context.Database.SqlQuery<BalancoInconsistenciasViewModel>(sql).ToList();
        }

        /// <summary>
        /// Lists the items that have at least one stock movement in the session's company,
        /// establishment and sector but are not yet part of this session. ZerarEstoque uses this
        /// list to add those items with a zero count.
        /// </summary>
        public List<BalancoItemZerarViewModel> PesquisaItemZerar(Balanco balanco)
        {
            string clausula = "";

            if (balanco.SetorID > 0)
            {
                clausula += " AND B.SetorID = " + balanco.SetorID;
            }

            if (balanco.Situacao != 10)
            {
                clausula += " AND B.Situacao = " + balanco.Situacao;
            }

            // GROUP BY ItemID returns each item once, however many movements it has. MAX(M.ID)
            // picks a single measure ID among the item's principal measures (IM.Principal = 1),
            // and an item with no principal measure is excluded by the inner join. The NOT EXISTS
            // subquery removes items already linked to session {3} through BalancoItem.
            string sql = string.Format(@"SELECT E.ItemID, MAX(M.ID) MedidaID
                                        FROM
	                                        Movimentacao.Estoque E 
	                                        INNER JOIN Movimentacao.ItemMedida IM ON E.ItemID = IM.ItemID AND IM.Principal = 1
	                                        INNER JOIN Movimentacao.Medida M ON M.ID = IM.MedidaID
                                        WHERE
	                                        E.EmpresaID = {0}
	                                        AND E.EstabelecimentoID = {1}
	                                        AND E.SetorID = {2}
	                                        AND NOT EXISTS (
				                                        SELECT *
				                                        FROM
					                                        Estoque.Balanco B
					                                        INNER JOIN Estoque.BalancoItem BI ON B.ID = BI.BalancoID
				                                        WHERE 
					                                        B.ID = {3}
					                                        AND bI.ItemID = E.ItemID
				                                        )
                                        GROUP BY E.ItemID", balanco.EmpresaID, balanco.EstabelecimentoID, balanco.SetorID, balanco.ID);

            // Each row carries only ItemID and MedidaID, which are enough for ZerarEstoque to
            // build a new BalancoItem.
            return context.Database.SqlQuery<BalancoItemZerarViewModel>(sql).ToList();
        }

        /// <summary>
        /// Validates a session coming from the UI, then creates it through Novo or updates the
        /// stored copy field by field. Everything runs in one transaction on the shared context.
        /// Any failure, including each validation message, is rethrown as a new Exception whose
        /// text comes from InnerException.Exception, and Commit is skipped. estabelecimentoid is
        /// used only for the per-product establishment check.
        /// </summary>
        public void Salvar(Balanco balanco, Usuario usuario, long estabelecimentoid)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The checks run in a fixed order: name, responsible, sector and counter 1.
                    // The first missing field is the one reported.
                    if (string.IsNullOrEmpty(balanco.Nome))
                    {
                        throw new Exception("Campo Nome Obrigatório");
                    }

                    if (balanco.ResponsavelID == 0)
                    {
                        throw new Exception("Campo Responsável Obrigatório");
                    }

                    if (balanco.SetorID == 0)
                    {
                        throw new Exception("Campo Setor Obrigatório");
                    }

                    if (balanco.Contador1ID == 0)
                    {
                        throw new Exception("Campo Contador 1 Obrigatório");
                    }

                    // Counter 2 is required only when Quantidade is 2 or more, and counter 3 only
                    // when it is 3 or more. For example, Quantidade 2 requires Contador1ID and
                    // Contador2ID but not Contador3ID.
                    if (balanco.Quantidade >= 2)
                    {
                        if (balanco.Contador2ID == 0)
                        {
                            throw new Exception("Campo Contador 2 Obrigatório");
                        }
                    }

                    if (balanco.Quantidade >= 3)
                    {
                        if (balanco.Contador3ID == 0)
                        {
                            throw new Exception("Campo Contador 3 Obrigatório");
                        }
                    }

                    // A session must contain at least one item before any item-level check runs.
                    if (!balanco.BalancoItem.Any())
                    {
                        throw new Exception("Nenhum produto foi adicionado");
                    }

                    ItemRepository itemRepository = new ItemRepository(context);

                    // Groups the incoming items by ItemID and keeps only the keys that occur more
                    // than once. An error naming the product is raised only when that ID resolves
                    // to a product. An unresolved ID falls through to the per-item lookup below,
                    // which reports "Produto não encontrado".
                    var duplicates = balanco.BalancoItem.GroupBy(g => g.ItemID)
                        .Where(i => i.Count() > 1)
                        .Select(i => new { r = i.Key }).ToList();

                    foreach (var registro in duplicates)
                    {
                        long ItemId = Convert.ToInt64(registro.r);
                        var protudoExiste = itemRepository.ObterPorId(ItemId);

                        if (protudoExiste != null)
                        {
                            throw new Exception("Produto '" + protudoExiste.Nome + "' consta mais de uma vez no balanço");
                        }
                    }

                    foreach (var item in balanco.BalancoItem)
                    {
                        // Grade and lot rows with a quantity of 0 are removed before validation
                        // and persistence, so they never count toward totals or reach the
                        // database. ToList takes a snapshot first, because removing from a
                        // collection while enumerating it would throw.
                        var gradesObsoletas = item.BalancoItemGrade.Where(x => x.Qtde == 0).ToList();
                        foreach (var grObsoleta in gradesObsoletas)
                        {
                            item.BalancoItemGrade.Remove(grObsoleta);
                        }

                        var lotesObsoletos = item.BalancoItemLote.Where(x => x.Qtde == 0).ToList();
                        foreach (var grObsoleta in lotesObsoletos)
                        {
                            item.BalancoItemLote.Remove(grObsoleta);
                        }

                        // Each product must exist and belong to the user's company. A product from
                        // another company is reported the same way as a missing one.
                        var produto = itemRepository.ObterPorId(item.ItemID);
                        if (produto == null || produto.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Produto não encontrado");
                        }

                        // A new session takes its establishment from the user. The assignment sits
                        // inside the loop, so it runs once per item, but it always sets the same
                        // value.
                        if (balanco.ID == 0)
                        {
                            balanco.EstabelecimentoID = usuario.EstabelecimentoID;
                        }

                        // A product with no establishment links is accepted in any establishment.
                        // A product with links must be linked to the estabelecimentoid passed to
                        // this method.
                        if (produto.ItemEstabelecimento.Any())
                        {
                            if (!produto.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoid))
                            {
                                throw new Exception("Esse Produto " + produto.Nome + " não faz parte desse estabelecimento");
                            }
                        }

                        // Every product needs a principal unit of measure; the first ItemMedida
                        // flagged Principal counts as that unit.
                        var medidaPrincipal = produto.ItemMedida.FirstOrDefault(x => x.Principal);
                        if (medidaPrincipal == null)
                        {
                            throw new Exception(string.Format(@"Não foi encontrado unidade de medida principal do Produto {0}", produto.Nome));
                        }

                        // For grade products, each count above zero must equal the sum of the
                        // grade quantities recorded under that count number (1, 2 or 3). The pair
                        // of < and > tests rejects any difference. For example, Contagem1 = 5 with
                        // count-1 grade rows of 2 and 3 passes, while rows of 2 and 2 fail.
                        if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Grade)
                        {
                            if (item.Contagem1 > 0)
                            {
                                var totalContagem1 = item.BalancoItemGrade.Where(x => x.Contagem == 1).Sum(x => x.Qtde);
                                if (totalContagem1 < item.Contagem1 || totalContagem1 > item.Contagem1)
                                {
                                    throw new Exception(string.Format(@"Produto {0} com grade (quantidade) diferente da Contagem 1", produto.Nome));
                                }
                            }

                            if (item.Contagem2 > 0)
                            {
                                var totalContagem2 = item.BalancoItemGrade.Where(x => x.Contagem == 2).Sum(x => x.Qtde);
                                if (totalContagem2 < item.Contagem2 || totalContagem2 > item.Contagem2)
                                {
                                    throw new Exception(string.Format(@"Produto {0} com grade (quantidade) diferente da Contagem 2", produto.Nome));
                                }
                            }

                            if (item.Contagem3 > 0)
                            {
                                var totalContagem3 = item.BalancoItemGrade.Where(x => x.Contagem == 3).Sum(x => x.Qtde);
                                if (totalContagem3 < item.Contagem3 || totalContagem3 > item.Contagem3)
                                {
                                    throw new Exception(string.Format(@"Produto {0} com grade (quantidade) diferente da Contagem 3", produto.Nome));
                                }
                            }

                            // The final result is checked against grade rows tagged with count
                            // number 4. If the totals differ, there are no count-4 rows and the
                            // session is Simples, the count-1 rows are copied as count-4 rows
                            // instead of raising an error. Any other mismatch raises "diferente do
                            // Resultado".
                            var totalContagemFinal = item.BalancoItemGrade.Where(x => x.Contagem == 4).Sum(x => x.Qtde);
                            if (totalContagemFinal < item.ContagemFinal || totalContagemFinal > item.ContagemFinal)
                            {
                                if (totalContagemFinal == 0 && balanco.Simples == true)
                                {
                                    var gradeColunas = item.BalancoItemGrade.Where(x => x.Contagem == 1).ToList();
                                    foreach (var col in gradeColunas)
                                    {
                                        BalancoItemGrade grid = new BalancoItemGrade();
                                        grid.Inclusao = DateTime.Now;
                                        grid.Edicao = DateTime.Now;
                                        grid.GUID = Guid.NewGuid();
                                        grid.LinhaID = col.LinhaID;
                                        grid.ColunaID = col.ColunaID;
                                        grid.Qtde = col.Qtde;
                                        // 0x4 is the same count number 4 that the final-total
                                        // check above reads. The copies are then persisted
                                        // together with the other grade rows of the item.
                                        grid.Contagem = 0x4;
                                        item.BalancoItemGrade.Add(grid);
                                    }
                                }
                                else
                                {
                                    throw new Exception(string.Format(@"Produto {0} com grade (quantidade) diferente do Resultado", produto.Nome));
                                }
                            }
                        }
                    }

                    //validar setor
                    var setor = context.Setor.FirstOrDefault(f => f.ID == balanco.SetorID &&
                    f.EmpresaID == usuario.EmpresaID);
                    // The sector lookup is already restricted to the user's company, so a null
                    // result covers both a missing sector and a sector from another company. The
                    // sector must also belong to the user's establishment.
                    if (setor == null)
                    {
                        throw new Exception("Setor não encontrado");
                    }
                    if (setor.EstabelecimentoID != usuario.EstabelecimentoID)
                    {
                        throw new Exception("Setor não faz parte desse estabelecimento");
                    }

                    // New and existing sessions are authorised against different routes (Novo and
                    // Editar). The user's permission group must pass the route that matches the
                    // path taken.
                    AutorizacaoRepository repositoryAutorizacao = new AutorizacaoRepository(context);

                    if (balanco.ID == 0)
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, @"/Estoque/Balanco/Novo", ""))
                        {
                            throw new Exception(@"Atenção: Você não tem autorização para esta ação");
                        }

                        // A new session is stamped with the creating user and forced into the
                        // Aberto situation, whatever the caller sent, before it is handed to Novo.
                        balanco.UsuarioID = usuario.Id;
                        balanco.Situacao = (byte)Enumerador.Estoque.BalancoSituacao.Aberto;
                        Novo(balanco, usuario);
                    }
                    else
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, @"/Estoque/Balanco/Editar", ""))
                        {
                            throw new Exception(@"Atenção: Você não tem autorização para esta ação");
                        }

                        // The edit path reloads the stored session and requires it to belong to
                        // the user's company and to still be Aberto. Only then are any values
                        // copied onto the tracked entity.
                        Balanco entity = ObterPorId(balanco.ID);
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Balanço não encontrado");
                        }

                        if (entity.Situacao != (byte)Enumerador.Estoque.BalancoSituacao.Aberto)
                        {
                            throw new Exception("Só pode editar um balanço caso esteja aberto");
                        }

                        // Only these header fields are copied. The sector is not among them, so an
                        // edit keeps the stored sector even if the incoming one differs.
                        entity.Nome = balanco.Nome;
                        entity.Quantidade = balanco.Quantidade;
                        entity.ResponsavelID = balanco.ResponsavelID;
                        entity.Inicio = balanco.Inicio;
                        entity.ZerarEstoque = balanco.ZerarEstoque;
                        // Both branches leave entity.Fim equal to balanco.Fim, so a cleared end
                        // date on the incoming session clears the stored one.
                        if (balanco.Fim.HasValue)
                        {
                            entity.Fim = balanco.Fim;
                        }
                        else
                        {
                            entity.Fim = null;
                        }
                        entity.Contador1ID = balanco.Contador1ID;

                        // Counters 2 and 3 are overwritten only when Quantidade needs them.
                        // Lowering Quantidade leaves the previously stored Contador2ID or
                        // Contador3ID in place.
                        if (balanco.Quantidade >= 2)
                        {
                            entity.Contador2ID = balanco.Contador2ID;
                        }

                        if (balanco.Quantidade >= 3)
                        {
                            entity.Contador3ID = balanco.Contador3ID;
                        }

                        // Deletes stored items whose ID no longer appears among the incoming
                        // items. The loop walks from the last index down, so removing an element
                        // cannot shift the positions still to be visited. New incoming items carry
                        // ID 0 and never match a stored ID.
                        for (int i = entity.BalancoItem.Count - 1; i >= 0; i--)
                        {
                            if (balanco.BalancoItem.All(x => x.ID != entity.BalancoItem.ElementAt(i).ID))
                            {
                                context.BalancoItem.Remove(entity.BalancoItem.ElementAt(i));
                            }
                        }

                        foreach (var item in balanco.BalancoItem)
                        {
                            // An incoming ID of 0 creates a new BalancoItem; any other ID is
                            // matched against the stored items. An ID that matches no stored item
                            // gives null, and that incoming item is skipped without error.
                            BalancoItem balancoItem = item.ID == 0 ? new BalancoItem() : entity.BalancoItem.FirstOrDefault(x => x.ID == item.ID);
                            if (balancoItem != null)
                            {
                                balancoItem.BalancoID = entity.ID;
                                balancoItem.ItemID = item.ItemID;
                                balancoItem.MedidaID = item.MedidaID;
                                balancoItem.Contagem1 = item.Contagem1;
                                balancoItem.Contagem2 = item.Contagem2;
                                balancoItem.Contagem3 = item.Contagem3;
                                balancoItem.ContagemAjustada = item.ContagemAjustada;
                                balancoItem.ContagemFinal = item.ContagemFinal;
                                balancoItem.Custo = item.Custo;
                                balancoItem.EstoqueAtual = item.EstoqueAtual;
                                balancoItem.Situacao = item.Situacao;

                                // The same delete-then-upsert pattern used for items is repeated
                                // for the item's grade rows: stored rows missing from the incoming
                                // list are removed, matched rows are updated, and new ones are
                                // added.
                                for (int i = balancoItem.BalancoItemGrade.Count - 1; i >= 0; i--)
                                {
                                    if (item.BalancoItemGrade.All(x => x.ID != balancoItem.BalancoItemGrade.ElementAt(i).ID))
                                    {
                                        context.BalancoItemGrade.Remove(balancoItem.BalancoItemGrade.ElementAt(i));
                                    }
                                }

                                foreach (var grade in item.BalancoItemGrade)
                                {
                                    BalancoItemGrade rg = grade.ID == 0 ? new BalancoItemGrade() : balancoItem.BalancoItemGrade.FirstOrDefault(x => x.ID == grade.ID);
                                    if (rg != null)
                                    {
                                        rg.LinhaID = grade.LinhaID;
                                        rg.ColunaID = grade.ColunaID;
                                        rg.Qtde = grade.Qtde;
                                        rg.Contagem = grade.Contagem;
                                        // A new grade row is attached to its parent only after its
                                        // fields are set. An existing row is already in the
                                        // collection and is updated in place.
                                        if (rg.ID == 0)
                                        {
                                            balancoItem.BalancoItemGrade.Add(rg);
                                        }
                                    }
                                }

                                // Lot rows follow the same pattern, keyed by lot ID.
                                for (int i = balancoItem.BalancoItemLote.Count - 1; i >= 0; i--)
                                {
                                    if (item.BalancoItemLote.All(x => x.ID != balancoItem.BalancoItemLote.ElementAt(i).ID))
                                    {
                                        context.BalancoItemLote.Remove(balancoItem.BalancoItemLote.ElementAt(i));
                                    }
                                }

                                foreach (var lote in item.BalancoItemLote)
                                {
                                    BalancoItemLote bl = lote.ID == 0 ? new BalancoItemLote() : balancoItem.BalancoItemLote.FirstOrDefault(x => x.ID == lote.ID);
                                    if (bl != null)
                                    {
                                        bl.Lote = lote.Lote;
                                        bl.Fabricacao = lote.Fabricacao;
                                        bl.Qtde = lote.Qtde;
                                        bl.Serie = lote.Serie;
                                        // The expiry date is copied as is, and null stays null.
                                        bl.DataVencimento = lote.DataVencimento == null ? null : lote.DataVencimento;
                                        bl.Contagem = lote.Contagem;
                                        if (bl.ID == 0)
                                        {
                                            balancoItem.BalancoItemLote.Add(bl);
                                        }
                                    }
                                }

                                // A new item is added to the session only after its grade and lot
                                // children have been filled in, so all of them are inserted by the
                                // single save below.
                                if (item.ID == 0)
                                {
                                    entity.BalancoItem.Add(balancoItem);
                                }
                            }
                        }

                        // Only the edit path saves in this method, through the SaveChanges
                        // overload that takes the user. The new-session path depends on Novo for
                        // persistence.
                        context.SaveChanges(usuario);
                    }

                    // Commit is the last step of the try block. Any exception raised earlier skips
                    // it, and the transaction is then disposed uncommitted.
                    dbContextTransaction.Commit();

                }
                catch (Exception ex)
                {
                    // Callers receive a plain Exception whose message is built by
                    // InnerException.Exception. The original exception type is not rethrown.
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    // Disposing a DbContextTransaction that was never committed rolls back its
                    // work on the database.
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Soft-deletes a session: after permission, company and Aberto checks, the row is kept and
        /// its situation is set to Excluido. An audit entry listing the start date, the optional
        /// conclusion date and the name is then written. Permission is checked before the null
        /// check, so a null session still needs the Excluir permission before it reports "não
        /// encontrado". Failures are rethrown with the message built by InnerException.Exception.
        /// </summary>
        public override void Excluir(Balanco balanco, Usuario usuario)
        {
            try
            {
                AutorizacaoRepository repositoryAutorizacao = new AutorizacaoRepository(context);
                if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, @"/Estoque/Balanco/Excluir", ""))
                {
                    throw new Exception("Você não tem autorização para excluir o balanço");
                }

                if (balanco == null || balanco.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Balanço não encontrado");
                }

                if (balanco.Situacao != (byte)Enumerador.Estoque.BalancoSituacao.Aberto)
                {
                    throw new Exception("Só pode excluir um balanço caso esteja aberto");
                }

                balanco.Situacao = (byte)Enumerador.Estoque.BalancoSituacao.Excluido;

                // The audit detail is a bracketed list of single-quoted field entries. With an end
                // date it reads [Inicio, Conclusão, Nome]; without one it reads [Inicio, Nome].
                // The Conclusão entry carries its own trailing comma so that Nome can follow it
                // directly.
                string conclusao = "";
                if (balanco.Fim.HasValue)
                {
                    conclusao = @"{'campo': 'Conclusão', 'anterior': '', 'atual': '" + balanco.Fim.Value.ToShortDateString() + "'}" + ",";
                }

                AuditoriaRepository repositoryAuditoria = new AuditoriaRepository(context);
                // The audit is recorded as an Exclusao of "Balanço" keyed by the session ID, with
                // every field's previous value left empty.
                var auditoria = repositoryAuditoria.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Balanço", "Estoque/Balanco", "Estoque/Balanco", balanco.ID.ToString(),
                    @"[" +
                        @"{'campo': 'Inicio', 'anterior': '', 'atual': '" + balanco.Inicio.ToShortDateString() + "'}" + "," +
                        conclusao +
                        @"{'campo': 'Nome', 'anterior': '', 'atual': '" + balanco.Nome + "'}" +
                    "]"
                , usuario);
                repositoryAuditoria.Salvar(auditoria, usuario);

                // One SaveChangesBasic call at the end writes the new situation together with
                // whatever the audit repository left pending in the shared context.
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Closes an open session and reports the outcome through GenericSimpleResult instead of
        /// throwing. Success stays false, with a Message set, for a missing permission, a missing
        /// or foreign session, a missing end date, a session that is not Aberto, a failed work-load
        /// call or any exception.
        /// </summary>
        public GenericSimpleResult Finalizar(Balanco model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                AutorizacaoRepository repositoryAutorizacao = new AutorizacaoRepository(context);
                if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, @"/Estoque/Balanco/Finalizar", ""))
                {
                    result.Message = "Você não tem autorização para finalizar o balanço";
                    return result;
                }

                // The session is reloaded by ID, so only the ID and the end date are taken from
                // the incoming model.
                Balanco balanco = ObterPorId(model.ID);
                if (balanco == null || balanco.EmpresaID != usuario.EmpresaID)
                {
                    result.Message = "Balanço não encontrado";
                    return result;
                }

                // The conclusion date must come from the model. The stored Fim is not consulted.
                if (model.Fim == null)
                {
                    result.Message = "Informe a data de conclusão do balança e depois tente novamente.";
                    return result;
                }

                if (balanco.Situacao != (byte)Enumerador.Estoque.BalancoSituacao.Aberto)
                {
                    result.Message = "Só pode finalizar um balanço caso esteja aberto";
                    return result;
                }

                // The situation and end date are changed on the tracked entity before the
                // work-load call. They are saved only if that call succeeds; otherwise they stay
                // modified in the shared context without being saved here.
                balanco.Situacao = (byte)Enumerador.Estoque.BalancoSituacao.Finalizado;
                balanco.Fim = model.Fim;

                // SalvaCargaTrabalho is called with the company GUID, the session GUID, 0 and the
                // Finalizar transmission type. Its Success decides whether the change is saved.
                var carga = SalvaCargaTrabalho(usuario.Empresa.GUID, balanco.GUID, 0, (byte)Enumerador.Estoque.TipoTransmissao.Finalizar);

                if (carga.Success)
                {
                    context.SaveChangesBasic();
                    result.Success = true;
                }
                else
                {
                    result.Message = carga.Message;
                }
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex);
            }

            return result;
        }

        /// <summary>
        /// Turns the final counts of a session waiting for processing into stock movement rows.
        /// Each item gets rows that carry the difference between the counted and the current
        /// quantity, with the direction in Natureza. The session is then marked Processado, and
        /// everything is saved and committed together. Any early return inside the using block
        /// skips Commit, so nothing from this call is kept. Exceptions are reported through Message
        /// rather than thrown.
        /// </summary>
        public GenericSimpleResult BaixaEstoque(Balanco model, string conexao)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    Balanco balanco = ObterPorId(model.ID);
                    if (balanco == null)
                    {
                        result.Message = "Balanço não encontrado";
                        return result;
                    }

                    // Only sessions in the AguardandoProcessamento situation are processed.
                    // ZerarEstoque is the method in this class that moves a session into that
                    // situation.
                    if (balanco.Situacao != (byte)Enumerador.Estoque.BalancoSituacao.AguardandoProcessamento)
                    {
                        result.Message = "Só pode finalizar um balanço caso esteja zerado estoque e aguardando processamento";
                        return result;
                    }

                    ItemRepository itemRepository = new ItemRepository(context);
                    FechamentoRepository fechamentoRepository = new FechamentoRepository(context);

                    // The movement rows need the session user's person ID and name. The user is
                    // taken from the navigation property or loaded by UsuarioID, and the Pessoa is
                    // loaded when it is missing.
                    var usuario = balanco.Usuario;
                    if (usuario == null)
                    {
                        if (string.IsNullOrEmpty(balanco.UsuarioID))
                        {
                            result.Message = "Usuário do balanço não encontrado";
                            return result;
                        }

                        usuario = context.Users.FirstOrDefault(f => f.Id == balanco.UsuarioID);
                    }

                    if (usuario.Pessoa == null)
                    {
                        usuario.Pessoa = context.Pessoa.FirstOrDefault(f => f.ID == usuario.PessoaID.Value);
                    }

                    // Current quantities are computed once for the whole sector as of the session
                    // end and kept in memory for the per-item lookups below. A session without Fim
                    // throws on .Value, and the catch turns that into the result message.
                    var estoques = fechamentoRepository.GetConsultaEstoqueBalancoFuncaoPDV(balanco.EmpresaID, balanco.EstabelecimentoID, balanco.SetorID, balanco.Fim.Value)
                        .ToList();

                    foreach (var item in balanco.BalancoItem)
                    {
                        var produto = itemRepository.ObterPorId(item.ItemID);
                        if (produto == null || produto.EmpresaID != balanco.EmpresaID)
                        {
                            result.Message = "Produto não encontrado";
                            return result;
                        }

                        // An item with no stock row is treated as having a current quantity of 0,
                        // so its whole counted quantity becomes an entry.
                        var estoqueAtual = estoques.FirstOrDefault(x => x.ItemID == produto.ID);
                        if (estoqueAtual == null)
                        {
                            estoqueAtual = new ConsultaEstoqueViewModel();
                            estoqueAtual.Quantidade = 0;
                        }

                        //verifica se é grade
                        if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Grade)
                        {
                            // Grade products use only their final-result grade rows with a
                            // positive quantity. Each row is compared with the stored ItemGrade
                            // quantity for the same line, column, sector and establishment, not
                            // with the aggregate from estoques.
                            var itensGrade = item.BalancoItemGrade.Where(x => x.Qtde > 0 && x.Contagem == (byte)Enumerador.Estoque.BalancoContagem.Resultado);
                            foreach (var itemGrade in itensGrade)
                            {
                                //verifica se já existe a grade no estoque
                                ItemGrade estoqueGrade = produto.ItemGrade.FirstOrDefault(x => x.LinhaID == itemGrade.LinhaID && x.ColunaID == itemGrade.ColunaID && x.SetorID == balanco.SetorID && x.EstabelecimentoID == balanco.EstabelecimentoID);
                                if (estoqueGrade == null)
                                {
                                    estoqueGrade = new ItemGrade();
                                    estoqueGrade.ColunaID = itemGrade.ColunaID;
                                    estoqueGrade.LinhaID = itemGrade.LinhaID;
                                    estoqueGrade.SetorID = balanco.SetorID;
                                    estoqueGrade.EstabelecimentoID = balanco.EstabelecimentoID;
                                }
                                // The stored quantity is read before it is overwritten with the
                                // counted one, because the movement below is the difference
                                // between the two. For example, stored 4 and counted 7 give Qde 3
                                // with Natureza 1, while stored 9 and counted 7 give Qde 2 with
                                // Natureza -1.
                                var qtdeGradeAtual = estoqueGrade.Qtde;
                                estoqueGrade.Qtde = itemGrade.Qtde;

                                // A grade cell that did not exist yet is added to the product, so
                                // the new counted quantity is stored for it as well.
                                if (estoqueGrade.ID == 0)
                                {
                                    produto.ItemGrade.Add(estoqueGrade);
                                }

                                Models.Movimentacao.Estoque estoque1 = new Models.Movimentacao.Estoque();

                                // Equal quantities fall into the else branch and still produce a
                                // row, with Qde 0 and Natureza -1.
                                if (itemGrade.Qtde > qtdeGradeAtual)//se a qtde do contado for maior q a qtde do estoque, é agregação
                                {
                                    decimal diferenca = itemGrade.Qtde - qtdeGradeAtual;
                                    estoque1.Qde = diferenca;
                                    estoque1.Natureza = 1;
                                }
                                else//se a qtde do estado for maior do que o a contagem, é redução
                                {
                                    decimal diferenca = qtdeGradeAtual - itemGrade.Qtde;
                                    estoque1.Qde = diferenca;
                                    estoque1.Natureza = -1;
                                }

                                estoque1.Inclusao = DateTime.Now;
                                estoque1.Edicao = DateTime.Now;
                                estoque1.GUID = Guid.NewGuid();
                                estoque1.EmpresaID = balanco.EmpresaID;
                                estoque1.EstabelecimentoID = balanco.EstabelecimentoID;
                                // TransacaoGUID ties each movement to the balance item's GUID, and
                                // TransacaoPaiGUID ties it to the GUID of the model passed in.
                                // Emissao is the session end, so the movement is dated at the
                                // count and not at the processing time.
                                estoque1.TransacaoGUID = item.GUID;
                                estoque1.TransacaoPaiGUID = model.GUID;
                                estoque1.BalancoID = balanco.ID;
                                estoque1.Emissao = balanco.Fim.Value;
                                estoque1.Fator = 1;
                                estoque1.ItemID = item.ItemID;
                                estoque1.ItemNome = produto.Nome;
                                estoque1.PessoaID = usuario.PessoaID.Value;
                                estoque1.PessoaNome = usuario.Pessoa.Nome;
                                estoque1.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                                estoque1.SetorID = balanco.SetorID;
                                estoque1.MedidaID = item.MedidaID;
                                estoque1.LinhaID = itemGrade.LinhaID;
                                estoque1.ColunaID = itemGrade.ColunaID;
                                estoque1.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Balanco;

                                context.Estoque.Add(estoque1);
                            }
                        }
                        else if (produto.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Lote)
                        {
                            // Lot products produce one row per positive final-result lot, carrying
                            // the lot, series, manufacture and expiry data. The difference is
                            // taken between the lot's quantity and the item's current quantity
                            // from estoques.
                            var lotes = item.BalancoItemLote.Where(x => x.Qtde > 0 && x.Contagem == (byte)Enumerador.Estoque.BalancoContagem.Resultado);
                            foreach (var lote in lotes)
                            {
                                //verificar se qtde é maior ou menor que a contagem
                                Models.Movimentacao.Estoque estoque1 = new Models.Movimentacao.Estoque();

                                if (lote.Qtde > estoqueAtual.Quantidade)//se a qtde do contado for maior q a qtde do estoque, é agregação
                                {
                                    decimal diferenca = lote.Qtde - estoqueAtual.Quantidade;
                                    estoque1.Qde = diferenca;
                                    estoque1.Natureza = 1;
                                }
                                else//se a qtde do estado for maior do que o a contagem, é redução
                                {
                                    decimal diferenca = estoqueAtual.Quantidade - lote.Qtde;
                                    estoque1.Qde = diferenca;
                                    estoque1.Natureza = -1;
                                }

                                estoque1.Inclusao = DateTime.Now;
                                estoque1.Edicao = DateTime.Now;
                                estoque1.GUID = Guid.NewGuid();
                                estoque1.EmpresaID = balanco.EmpresaID;
                                estoque1.EstabelecimentoID = balanco.EstabelecimentoID;
                                estoque1.TransacaoGUID = item.GUID;
                                estoque1.TransacaoPaiGUID = model.GUID;
                                estoque1.BalancoID = balanco.ID;
                                estoque1.Emissao = balanco.Fim.Value;
                                estoque1.Fator = 1;
                                estoque1.ItemID = item.ItemID;
                                estoque1.ItemNome = produto.Nome;
                                estoque1.PessoaID = usuario.PessoaID.Value;
                                estoque1.PessoaNome = usuario.Pessoa.Nome;
                                estoque1.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                                estoque1.SetorID = balanco.SetorID;
                                estoque1.MedidaID = item.MedidaID;
                                estoque1.Lote = lote.Lote;
                                estoque1.Serie = lote.Serie;
                                estoque1.Fabricacao = lote.Fabricacao;
                                estoque1.Vencimento = lote.DataVencimento == null ? null : lote.DataVencimento;
                                estoque1.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Balanco;

                                context.Estoque.Add(estoque1);
                            }
                        }
                        else
                        {
                            // Other products compare ContagemFinal with the current quantity. For
                            // example, current 10 with final 12 gives Qde 2 and Natureza 1, while
                            // final 7 gives Qde 3 and Natureza -1.
                            Models.Movimentacao.Estoque estoque = new Models.Movimentacao.Estoque();
                            if (item.ContagemFinal > estoqueAtual.Quantidade)//se a qtde do contado for maior q a qtde do estoque, é agregação
                            {
                                decimal diferenca = item.ContagemFinal - estoqueAtual.Quantidade;
                                estoque.Qde = diferenca;
                                estoque.Natureza = 1;
                            }
                            else//se a qtde do estado for maior do que o a contagem, é redução
                            {
                                decimal diferenca = estoqueAtual.Quantidade - item.ContagemFinal;
                                estoque.Qde = diferenca;
                                estoque.Natureza = -1;
                            }
                            estoque.Inclusao = DateTime.Now;
                            estoque.Edicao = DateTime.Now;
                            estoque.GUID = Guid.NewGuid();
                            estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Balanco;
                            estoque.TransacaoGUID = item.GUID;
                            estoque.TransacaoPaiGUID = model.GUID;
                            estoque.EmpresaID = balanco.EmpresaID;
                            estoque.EstabelecimentoID = balanco.EstabelecimentoID;
                            estoque.BalancoID = balanco.ID;
                            estoque.Emissao = balanco.Fim.Value;
                            estoque.Fator = 1;
                            estoque.ItemID = item.ItemID;
                            estoque.ItemNome = produto.Nome;
                            estoque.PessoaID = usuario.PessoaID.Value;
                            estoque.PessoaNome = usuario.Pessoa.Nome;
                            estoque.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                            estoque.SetorID = balanco.SetorID;
                            estoque.MedidaID = item.MedidaID;
                            estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Balanco;

                            context.Estoque.Add(estoque);
                        }
                    }

                    // The session is marked Processado only after every movement has been queued.
                    // One SaveChangesBasic and one Commit then persist all of it, so a failing
                    // item leaves no partial set of rows.
                    balanco.Situacao = (byte)Enumerador.Estoque.BalancoSituacao.Processado;

                    context.SaveChangesBasic();
                    dbContextTransaction.Commit();

                    result.Success = true;
                }
                catch (Exception ex)
                {
                    result.Message = InnerException.Exception(ex, true);
                    return result;
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a zero-count item for every item that has stock movements in the session's sector
        /// but is not yet in the session, flags it ItemZerado, and sets the session to
        /// AguardandoProcessamento. Items handled by BaixaEstoque's plain-quantity branch will then
        /// get reduction rows that bring them to zero. The outcome is returned as a
        /// GenericSimpleResult instead of being thrown.
        /// </summary>
        public GenericSimpleResult ZerarEstoque(Balanco model)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // PesquisaItemZerar runs on the same context, inside the transaction just
                    // opened, and reads the model's company, establishment, sector and ID.
                    List<BalancoItemZerarViewModel> listaItemZerar = PesquisaItemZerar(model);

                    foreach (var item in listaItemZerar)
                    {
                        // New items get only their identity, timestamps, item, measure and a final
                        // count of 0. The counts and current stock keep their type defaults.
                        BalancoItem novoItem = new BalancoItem();
                        novoItem.Inclusao = DateTime.Now;
                        novoItem.Edicao = DateTime.Now;
                        novoItem.GUID = Guid.NewGuid();
                        novoItem.ItemID = item.ItemID;
                        novoItem.MedidaID = item.MedidaID;
                        novoItem.ContagemFinal = 0;
                        novoItem.ItemZerado = true;

                        model.BalancoItem.Add(novoItem);
                    }

                    // The new items and the situation change are written by one save and one
                    // commit. If either fails, the transaction is disposed without commit.
                    model.Situacao = (byte)Enumerador.Estoque.BalancoSituacao.AguardandoProcessamento;
                    context.SaveChangesBasic();

                    dbContextTransaction.Commit();

                    return new GenericSimpleResult { Message = "Balanco Zerado com Sucesso", Success = true };
                }
                catch (Exception ex)
                {
                    return new GenericSimpleResult { Message = InnerException.Exception(ex, true), Success = false };
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Reopens a session in the Concluido situation: it returns to Aberto, loses its end date,
        /// and every stock movement that GetPorBalanco returns for it is marked Cancelado. The
        /// movements are not deleted. All changes are committed together, and failures are rethrown
        /// with the message built by InnerException.Exception.
        /// </summary>
        public void Cancelar(Balanco model, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository repositoryAutorizacao = new AutorizacaoRepository(context);
                    if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, @"/Estoque/Balanco/Cancelar", ""))
                    {
                        throw new Exception("Você não tem autorização para cancelar o balanço");
                    }

                    // The session is reloaded by ID and must belong to the user's company. The
                    // model passed in supplies only the ID.
                    Balanco balanco = ObterPorId(model.ID);
                    if (balanco == null || balanco.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Balanço não encontrado");
                    }

                    if (balanco.Situacao != (byte)Enumerador.Estoque.BalancoSituacao.Concluido)
                    {
                        throw new Exception("Só pode cancelar um balanço caso esteja finalizado.");
                    }

                    balanco.Situacao = (byte)Enumerador.Estoque.BalancoSituacao.Aberto;
                    if (balanco.Fim != null)
                    {
                        balanco.Fim = null;
                    }

                    ItemRepository repositoryItem = new ItemRepository(context);

                    EstoqueRepository repositoryEstoque = new EstoqueRepository(context);
                    // Movements are fetched by session, company and establishment, and their
                    // situation is changed in place on the tracked rows, so the single save below
                    // updates all of them.
                    List<Models.Movimentacao.Estoque> estoques = repositoryEstoque.GetPorBalanco(balanco.ID, usuario.EmpresaID, balanco.EstabelecimentoID);

                    foreach (var estoque in estoques)
                    {
                        estoque.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Cancelado;
                    }

                    context.SaveChangesBasic();

                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates a complete session from an imported count file. Each product becomes a balance
        /// item whose first and final counts equal the imported quantity. When Finalizar is set,
        /// each product's sector stock is also overwritten and a difference movement is written,
        /// subject to a successful work-load call. Validation failures return a message without
        /// throwing. The session is added to the context only at the end, and only the success
        /// paths save and commit.
        /// </summary>
        public GenericResult<long> Importar(ExportacaoIntegracaoContagemViewModel model, Usuario usuario)
        {
            GenericResult<long> result = new GenericResult<long>();

            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var propriedade = @"Movimentacao/IntegracaoContagem";
                    AuditoriaRepository repositoryAuditoria = new AuditoriaRepository(context);

                    // DateTime.MinValue marks a date that was not supplied. The hours are strings
                    // and must be non-empty.
                    if (model.DataContagem == DateTime.MinValue)
                    {
                        result.Message = "Campo Data Contagem Obrigatório!";
                        return result;
                    }

                    if (string.IsNullOrEmpty(model.HoraContagem))
                    {
                        result.Message = "Campo Hora Contagem Obrigatório!";
                        return result;
                    }

                    if (model.DataEntrada == DateTime.MinValue)
                    {
                        result.Message = "Campo Data Entrada Obrigatório!";
                        return result;
                    }

                    if (string.IsNullOrEmpty(model.HoraEntrada))
                    {
                        result.Message = "Campo Hora Entrada Obrigatório!";
                        return result;
                    }

                    Balanco balanco = new Balanco();
                    balanco.GUID = Guid.NewGuid();
                    balanco.Inclusao = DateTime.Now;
                    balanco.Edicao = DateTime.Now;
                    // Finalizar decides whether the imported session starts as Finalizado or as
                    // Aberto.
                    balanco.Situacao = model.Finalizar ? (byte)Enumerador.Estoque.BalancoSituacao.Finalizado : (byte)Enumerador.Estoque.BalancoSituacao.Aberto;
                    // Start and end are built by joining the short date string and the hour text,
                    // then parsing the result under the current culture. For example, the count
                    // date with "14:30" becomes 14:30 on that day.
                    balanco.Inicio = Convert.ToDateTime(model.DataContagem.ToShortDateString() + " " + model.HoraContagem);
                    balanco.Fim = Convert.ToDateTime(model.DataEntrada.ToShortDateString() + " " + model.HoraEntrada);
                    balanco.Nome = "Importação de arquivo";
                    // The import is a single-count session, and the importing user's person acts
                    // as both counter and responsible. A user without PessoaID throws here, and
                    // the catch turns that into the result message.
                    balanco.Quantidade = 1;
                    balanco.Contador1ID = usuario.PessoaID.Value;
                    balanco.ResponsavelID = usuario.PessoaID.Value;
                    balanco.SetorID = model.SetorId;
                    balanco.EmpresaID = usuario.EmpresaID;
                    balanco.EstabelecimentoID = usuario.EstabelecimentoID;
                    balanco.UsuarioID = usuario.Id;
                    balanco.ZerarEstoque = model.ZerarEstoque;

                    StringBuilder sb = new StringBuilder();
                    var fechament = new FechamentoRepository(context);

                    foreach (ProdutoViewModel item in model.Produtos)
                    {
                        // The product must belong to the user's company. Its measures and
                        // per-sector stock rows are loaded in the same query, so the checks below
                        // need no further lookups.
                        Item produto = context.Item
                            .Include(i => i.ItemMedida)
                            .Include(i => i.ItemEstoque)
                            .FirstOrDefault(f => f.ID == item.ID && f.EmpresaID == usuario.EmpresaID);

                        if (produto == null)
                        {
                            result.Message = "Produto não encontrado: " + item.Nome;
                            return result;
                        }

                        var medidaPrincipal = produto.ItemMedida.FirstOrDefault(x => x.Principal);
                        if (medidaPrincipal == null)
                        {
                            result.Message = string.Format(@"Não foi encontrado unidade de medida principal do Produto {0}", produto.Nome);
                            return result;
                        }

                        // virgula puts a comma before every audit entry except the first, so two
                        // products produce "{…},{…}" ready to be wrapped in brackets.
                        string virgula = "";
                        if (!string.IsNullOrEmpty(sb.ToString()))
                        {
                            virgula = ",";
                        }

                        // The same GUID is used for the balance item and, when finalizing, for the
                        // movement's TransacaoGUID, which links the two.
                        Guid transacao = Guid.NewGuid();

                        BalancoItem balancoItem = new BalancoItem();
                        balancoItem.Inclusao = DateTime.Now;
                        balancoItem.Edicao = DateTime.Now;
                        balancoItem.GUID = transacao;
                        balancoItem.ItemID = produto.ID;
                        balancoItem.MedidaID = medidaPrincipal.MedidaID;
                        balancoItem.Contagem1 = item.Quantidade.Value;
                        balancoItem.ContagemFinal = item.Quantidade.Value;
                        balancoItem.Custo = produto.CustoTotal;
                        balancoItem.Situacao = 0;
                        // EstoqueAtual first holds the stock computed as of the session end. In
                        // the finalizing branch it is replaced by the value read from ItemEstoque:
                        // 0 when no row exists, the row's previous quantity otherwise.
                        balancoItem.EstoqueAtual = fechament.GetConsultaEstoqueQde(balanco.EmpresaID, balanco.EstabelecimentoID, balanco.SetorID, balancoItem.ItemID, balanco.Fim.Value);

                        balanco.BalancoItem.Add(balancoItem);

                        if (model.Finalizar)
                        {
                            Models.Movimentacao.Estoque estoque = new Models.Movimentacao.Estoque();
                            // The stock row is the one for the chosen sector and the user's
                            // establishment. When it is missing, a new row holding the imported
                            // quantity is created, the movement is an entry of the full quantity,
                            // and the audit entry records "0" as the previous value.
                            ItemEstoque eitem = produto.ItemEstoque.FirstOrDefault(f => f.SetorID == model.SetorId && f.EstabelecimentoID == usuario.EstabelecimentoID);
                            //entrada de estoque para o produto
                            if (eitem == null)
                            {
                                //auditoria da edição
                                sb.Append(virgula + "{" + string.Format(@"'campo': '{0}', 'anterior': '{1}', 'atual': '{2}'", produto.Nome, "0", item.Quantidade.Value.ToString("N")) + " }");

                                ItemEstoque productStock = new ItemEstoque();

                                productStock.GUID = Guid.NewGuid();
                                productStock.SetorID = balanco.SetorID;
                                productStock.EstabelecimentoID = balanco.EstabelecimentoID;
                                productStock.ItemID = produto.ID;
                                productStock.Qtde = item.Quantidade.Value;
                                productStock.Qtde1 = item.Quantidade.Value;

                                estoque.Qde = item.Quantidade.Value;
                                estoque.Natureza = 1;

                                context.ItemEstoque.Add(productStock);

                                balancoItem.EstoqueAtual = 0;
                            }
                            else
                            {
                                sb.Append(virgula + "{" + string.Format(@"'campo': '{0}', 'anterior': '{1}', 'atual': '{2}'", produto.Nome, eitem.Qtde.ToString("N"), item.Quantidade.Value.ToString("N")) + " }");

                                // With an existing row the movement is the difference. For
                                // example, stored 8 and imported 5 give Qde 3 with Natureza -1;
                                // EstoqueAtual keeps 8, and the row is then set to 5.
                                if (item.Quantidade.Value > eitem.Qtde)
                                {
                                    decimal _diferenca = item.Quantidade.Value - eitem.Qtde;
                                    estoque.Qde = _diferenca;
                                    estoque.Natureza = 1;
                                }
                                else
                                {
                                    decimal _diferenca = eitem.Qtde - item.Quantidade.Value;
                                    estoque.Qde = _diferenca;
                                    estoque.Natureza = -1;
                                }

                                balancoItem.EstoqueAtual = eitem.Qtde;

                                eitem.Qtde = item.Quantidade.Value;
                                eitem.Qtde1 = item.Quantidade.Value;
                            }

                            // Unlike BaixaEstoque, Inclusao and Edicao are set to the session end
                            // instead of the current time.
                            estoque.GUID = Guid.NewGuid();
                            estoque.Inclusao = balanco.Fim.Value;
                            estoque.Edicao = balanco.Fim.Value;
                            estoque.EmpresaID = balanco.EmpresaID;
                            estoque.EstabelecimentoID = balanco.EstabelecimentoID;
                            estoque.BalancoID = balanco.ID;
                            estoque.Emissao = balanco.Fim.Value;
                            estoque.Fator = 1;
                            estoque.ItemID = produto.ID;
                            estoque.ItemNome = produto.Nome;
                            estoque.PessoaID = usuario.PessoaID.Value;
                            estoque.PessoaNome = usuario.Pessoa.Nome;
                            estoque.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                            estoque.SetorID = balanco.SetorID;
                            estoque.MedidaID = medidaPrincipal.MedidaID;
                            estoque.TransacaoGUID = transacao;
                            estoque.TransacaoPaiGUID = balanco.GUID;
                            estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Balanco;

                            context.Estoque.Add(estoque);
                        }
                    }

                    // The audit is saved whether or not the import finalizes. Without finalizing
                    // no entries are appended, so its detail is just "[]".
                    repositoryAuditoria.Salvar(repositoryAuditoria.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Inclusao, "Integração Contagem", propriedade, propriedade, "0", @"[" + sb.ToString() + "]", usuario), usuario);

                    // When finalizing, the session is added and saved only if the work-load call
                    // succeeds. On failure neither SaveChangesBasic nor Commit runs, the
                    // transaction is rolled back when disposed, and only the message is returned.
                    if (model.Finalizar)
                    {
                        GenericSimpleResult transmissao = SalvaCargaTrabalho(usuario.Empresa.GUID, balanco.GUID, 0, (byte)Enumerador.Estoque.TipoTransmissao.Finalizar);
                        if (transmissao.Success)
                        {
                            context.Balanco.Add(balanco);
                            context.SaveChangesBasic();
                            dbContextTransaction.Commit();

                            result.Success = true;
                            // The ID is read after the save, so it holds the key assigned by the
                            // database.
                            result.Result = balanco.ID;
                        }
                        else
                        {
                            result.Message = transmissao.Message;
                        }
                    }
                    else
                    {
                        context.Balanco.Add(balanco);
                        context.SaveChangesBasic();
                        dbContextTransaction.Commit();

                        result.Success = true;
                        result.Result = balanco.ID;
                    }
                }
                catch (Exception ex)
                {
                    result.Message = InnerException.Exception(ex);
                    return result;
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Exports every stock movement of a session as AtualizarEstoqueViewModel, replacing
        /// database IDs with GUIDs for the product, establishment, sector, grade line and column,
        /// and transactions. Cancelled movements are included, with their Situacao. On failure the
        /// message is set and an event log is written for the company, and Result keeps the rows
        /// built before the error.
        /// </summary>
        public GenericResult<List<AtualizarEstoqueViewModel>> AtualizaEstoqueiPOS(Balanco balanco)
        {
            GenericResult<List<AtualizarEstoqueViewModel>> result = new GenericResult<List<AtualizarEstoqueViewModel>>();
            result.Result = new List<AtualizarEstoqueViewModel>();

            try
            {
                // Establishment, sector, product, line and column each come from the navigation
                // property when it is loaded, otherwise from an untracked query. Untracked queries
                // keep this export from adding entities to the shared change tracker.
                var estabelecimento = balanco.Estabelecimento;
                if (estabelecimento == null)
                {
                    estabelecimento = context.Estabelecimento.AsNoTracking().FirstOrDefault(f => f.ID == balanco.EstabelecimentoID);
                }

                var setor = balanco.Setor;
                if (setor == null)
                {
                    setor = context.Setor.AsNoTracking().FirstOrDefault(f => f.ID == balanco.SetorID);
                }

                // Movements are selected by session ID and company, and loaded in full together
                // with their items before the loop starts.
                foreach (Models.Movimentacao.Estoque item in context.Estoque.AsNoTracking()
                    .Include(i => i.Item)
                    .Where(e => e.BalancoID == balanco.ID && e.EmpresaID == balanco.EmpresaID).ToList().ToList())
                {
                    AtualizarEstoqueViewModel viewModel = new AtualizarEstoqueViewModel();
                    viewModel.Guid = item.GUID;
                    viewModel.Situacao = item.Situacao;
                    viewModel.Natureza = item.Natureza;

                    var produto = item.Item;
                    if (produto == null)
                    {
                        produto = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == item.ItemID);
                    }

                    viewModel.ItemGuid = produto.GUID.ToString();
                    viewModel.Quantidade = item.Qde;
                    viewModel.Fator = item.Fator;
                    // Emission is exported as day/month/year with hours and minutes. The expiry
                    // date below uses the culture's short date format.
                    viewModel.Emissao = item.Emissao.ToString("dd/MM/yyyy HH:mm");
                    viewModel.EstabelecimentoGuid = estabelecimento.GUID.ToString();
                    viewModel.SetorGuid = setor.GUID.ToString();

                    // Line and column GUIDs are filled only for grade movements, where LinhaID and
                    // ColunaID have values. Other movements leave them unset.
                    if (item.LinhaID.HasValue)
                    {
                        var linha = item.Linha;
                        if (linha == null)
                        {
                            linha = context.GradeItem.AsNoTracking().FirstOrDefault(f => f.ID == item.LinhaID.Value);
                        }
                        viewModel.LinhaGuid = linha.GUID.ToString();
                    }

                    if (item.ColunaID.HasValue)
                    {
                        var coluna = item.Coluna;
                        if (coluna == null)
                        {
                            coluna = context.GradeItem.AsNoTracking().FirstOrDefault(f => f.ID == item.ColunaID.Value);
                        }
                        viewModel.ColunaGuid = coluna.GUID.ToString();
                    }

                    viewModel.Lote = item.Lote;
                    viewModel.Fabricacao = item.Fabricacao;
                    viewModel.Serie = item.Serie;
                    viewModel.Tipo = item.Tipo.Value;

                    if (item.TransacaoGUID.HasValue)
                    {
                        viewModel.TransacaoGuid = item.TransacaoGUID.Value.ToString();
                    }

                    if (item.TransacaoPaiGUID.HasValue)
                    {
                        viewModel.TransacaoPaiGuid = item.TransacaoPaiGUID.Value.ToString();
                    }

                    if (item.Vencimento.HasValue)
                    {
                        viewModel.DataVencimento = item.Vencimento.Value.ToShortDateString();
                    }

                    result.Result.Add(viewModel);
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex);

                EventoLogRepository repositoryEventoLog = new EventoLogRepository(context);
                string titulo = string.Format("Balanço: {0}", balanco.ID);
                // The event log title identifies the session by ID. The detailed text comes from
                // InnerException.Exception with its second argument set to true.
                repositoryEventoLog.Salvar(balanco.EmpresaID, titulo, InnerException.Exception(ex, true), 0);
            }

            return result;
        }

        /// <summary>
        /// Inserts one stock movement row with plain ADO.NET on its own connection, opened from the
        /// given connection string. It is therefore outside the EF context and any transaction
        /// opened on it. All values are sent as parameters, and optional lot, series, dates,
        /// transaction and grade fields become DBNull when null.
        /// </summary>
        public void InsertEstoque(Models.Movimentacao.Estoque estoque, string cnx)
        {
            string connectionString = cnx;
            string Query = @"INSERT INTO [Movimentacao].[Estoque]
            ([GUID]
 ,[Inclusao]
 ,[Edicao]
 ,[PessoaID]
 ,[PessoaNome]
 ,[Situacao]
 ,[Natureza]
 ,[ItemID]
 ,[ItemNome]
 ,[Qde]
 ,[Emissao]
 ,[BalancoID]
 ,[Fator]
 ,[EmpresaID]
 ,[EstabelecimentoID]
 ,[SetorID]
 ,[MedidaID]
 ,[Lote]
 ,[Fabricacao]
 ,[Serie]
 ,[Vencimento]
 ,[Tipo]
 ,[TransacaoGUID]
 ,[TransacaoPaiGUID]
 ,[LinhaID]
 ,[ColunaID] )
        VALUES
            (@GUID
 ,@Inclusao
 ,@Edicao
 ,@PessoaID
 ,@PessoaNome
 ,@Situacao
 ,@Natureza
 ,@ItemID
 ,@ItemNome
 ,@Qde
 ,@Emissao
 ,@BalancoID
 ,@Fator
 ,@EmpresaID
 ,@EstabelecimentoID
 ,@SetorID
 ,@MedidaID
 ,@Lote
 ,@Fabricacao
 ,@Serie
 ,@Vencimento
 ,@Tipo
 ,@TransacaoGUID
 ,@TransacaoPaiGUID
 ,@LinhaID
 ,@ColunaID  )
";
            // The using block closes the connection when the insert ends, whether it succeeds or
            // throws.
            using (SqlConnection cnn = new SqlConnection(connectionString))
            {
                // AddWithValue infers each parameter's SQL type from the CLR value of the property
                // passed.
                SqlCommand cmd = new SqlCommand(Query, cnn);
                cmd.Parameters.AddWithValue("@GUID", estoque.GUID);
                cmd.Parameters.AddWithValue("@Inclusao", estoque.Inclusao);
                cmd.Parameters.AddWithValue("@Edicao", estoque.Edicao);
                cmd.Parameters.AddWithValue("@PessoaID", estoque.PessoaID);
                cmd.Parameters.AddWithValue("@PessoaNome", estoque.PessoaNome);
                cmd.Parameters.AddWithValue("@Situacao", estoque.Situacao);
                cmd.Parameters.AddWithValue("@Natureza", estoque.Natureza);
                cmd.Parameters.AddWithValue("@ItemID", estoque.ItemID);
                cmd.Parameters.AddWithValue("@ItemNome", estoque.ItemNome);
                cmd.Parameters.AddWithValue("@Qde", estoque.Qde);
                cmd.Parameters.AddWithValue("@Emissao", estoque.Emissao);
                cmd.Parameters.AddWithValue("@BalancoID", estoque.BalancoID);
                cmd.Parameters.AddWithValue("@Fator", estoque.Fator);
                cmd.Parameters.AddWithValue("@EmpresaID", estoque.EmpresaID);
                cmd.Parameters.AddWithValue("@EstabelecimentoID", estoque.EstabelecimentoID);
                cmd.Parameters.AddWithValue("@SetorID", estoque.SetorID);
                cmd.Parameters.AddWithValue("@MedidaID", estoque.MedidaID);
                cmd.Parameters.AddWithValue("@Lote", estoque.Lote ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Fabricacao", estoque.Fabricacao ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Serie", estoque.Serie ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Vencimento", estoque.Vencimento ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Tipo", estoque.Tipo);
                cmd.Parameters.AddWithValue("@TransacaoGUID", estoque.TransacaoGUID ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@TransacaoPaiGUID", estoque.TransacaoPaiGUID);
                cmd.Parameters.AddWithValue("@LinhaID", estoque.LinhaID ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@ColunaID", estoque.ColunaID ?? (object)DBNull.Value);

                try
                {
                    cnn.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    // throw; rethrows the same exception with its original stack trace.
                    throw;
                }

            }
        }

        /// <summary>
        /// Returns the first session with the given GUID, or null when none matches. The entity
        /// comes back tracked by the shared context, so changes made to it are saved by the next
        /// SaveChanges call.
        /// </summary>
        public Balanco ObterPorGUID(Guid guid)
        {
            return context.Set<Balanco>().FirstOrDefault(p => p.GUID == guid);
        }
    }
}
