/*
 * Stores, searches, finalizes and cancels stock adjustments (AcertoAjuste) through the Entity
 * Framework context it shares with GenericRepository. Salvar checks an adjustment, recomputes each
 * item's measure, cost and current stock from the product record, then inserts it or merges it
 * into the stored one. When Finalizar is set, Salvar also posts stock movements through
 * TransfereEstoque and adds a result-account entry, all inside one database transaction.
 * TransfereEstoque writes one Estoque row per grade or lot line, or passes the item to
 * ProdutoNormalInsumoComposicao, which expands composed products recursively. Cancelar marks those
 * Estoque rows and the adjustment as cancelled, and AtualizaEstoqueiPOS returns the rows as
 * GUID-keyed view models.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Estoque;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Configuracao;
using Repository.Financeiro;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Estoque;

namespace Repository.Estoque
{
    public class AcertoAjusteRepository : GenericRepository<AcertoAjuste>
    {
        /// <summary>
        /// The repositories created inside this class (AutorizacaoRepository, EventoLogRepository)
        /// are built on this same context.
        /// </summary>
        public AcertoAjusteRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Returns null when no adjustment has the given GUID.
        /// </summary>
        public AcertoAjuste ObterPorGUID(Guid guid)
        {
            return context.AcertoAjuste.FirstOrDefault(f => f.GUID == guid);
        }

        /// <summary>
        /// Builds the WHERE clause as text, one optional filter at a time, then appends it after
        /// the company filter. SqlQuery maps each selected column by name onto an
        /// AcertoAjusteViewModel property.
        /// </summary>
        public IList<AcertoAjusteViewModel> Pesquisa(AcertoAjusteFiltroViewModel filtro)
        {
            string where = "";

            // Tipo 0 filters on emission date, Tipo 1 on inclusion date, and any other value
            // applies no date filter. Dates are written as MM/dd/yyyy and padded to the first and
            // last instant of the day. A search whose start and end fall on the same day therefore
            // matches from midnight up to 23:59:59.997 of that day. That is the last value a SQL
            // Server datetime holds before the next day.
            if (filtro.Tipo == 0)
            {
                where += String.Format(" AND A.Emissao BETWEEN '{0} 00:00:00.000' AND '{1} 23:59:59.997'", filtro.InicioDateTime.ToString("MM/dd/yyyy"),
                                                                                                           filtro.FimDateTime.ToString("MM/dd/yyyy"));
            }
            else if (filtro.Tipo == 1)
            {
                where += String.Format(" AND A.Inclusao BETWEEN '{0} 00:00:00.000' AND '{1} 23:59:59.997'", filtro.InicioDateTime.ToString("MM/dd/yyyy"),
                                                                                                           filtro.FimDateTime.ToString("MM/dd/yyyy"));
            }

            where += " AND A.EstabelecimentoID IN (" + String.Join(",", filtro.EstabelecimentoIds) + ")";

            // The establishment list above is always applied. Setor and motive filters apply only
            // when their id is greater than zero.
            if (filtro.SetorId > 0)
            {
                where += " AND A.SetorID = " + filtro.SetorId.ToString();
            }

            if (filtro.MotivoId > 0)
            {
                where += " AND A.AcertoAjusteMotivoID = " + filtro.MotivoId.ToString();
            }

            // The value 100 adds no situation filter, and every other value filters on an exact
            // match.
            if (filtro.Situacao != 100)
            {
                where += " AND A.Situacao = " + filtro.Situacao.ToString();
            }

            // Natureza 0 adds no nature filter.
            if (filtro.Natureza != 0)
            {
                where += " AND A.Natureza = " + filtro.Natureza.ToString();
            }

            // The inner joins drop any adjustment whose establishment, motive or sector row is
            // missing. The left join keeps adjustments without a person, which leaves PessoaNome
            // null.
            string sql = string.Format(@"SELECT
	                                    A.ID,
	                                    A.Inclusao,
	                                    A.Emissao,
	                                    A.Natureza,
	                                    A.Situacao,
	                                    E.Nome EstabelecimentoNome,
	                                    AM.Nome AcertoAjusteMotivoNome,
	                                    S.Nome SetorNome,
	                                    A.Observacao,
                                        A.Codigo,
                                        P.Nome PessoaNome
                                    FROM
	                                    Estoque.AcertoAjuste A
	                                    INNER JOIN Estabelecimento E ON A.EstabelecimentoID = E.ID
	                                    INNER JOIN Estoque.AcertoAjusteMotivo AM ON A.AcertoAjusteMotivoID = AM.ID
	                                    INNER JOIN Estoque.Setor S ON A.SetorID = S.ID
                                        LEFT JOIN Pessoa P ON A.PessoaID = P.ID
                                    WHERE
	                                    A.EmpresaID = {0}
	                                    {1} ", filtro.EmpresaId, where);

            // ToList runs the query right away, so the result is not tied to later changes in the
            // context.
            return context.Database.SqlQuery<AcertoAjusteViewModel>(sql).ToList();
        }

        /// <summary>
        /// Returns only finalized adjustments for one company and establishment whose Importado
        /// flag equals the argument and whose emission date falls in the range. Both ends of the
        /// range are inclusive.
        /// </summary>
        public IList<AcertoAjuste> GetPorPeriodoEmissaoFinalizado(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoId, bool importado)
        {
            // The range is widened to the whole first and last day.
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            // The 997 ms end matches the upper bound Pesquisa writes into its SQL.
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            return context.AcertoAjuste.Where(x => x.EmpresaID == empresaID &&
                                                    x.Importado == importado &&
                                                    x.EstabelecimentoID == estabelecimentoId &&
                                                    x.Situacao == (byte)Enumerador.Estoque.AcertoAjusteSituacao.Finalizado &&
                                                    x.Emissao.CompareTo(dataInicio) >= 0 &&
                                                    x.Emissao.CompareTo(datafim) <= 0).ToList();
        }


        /// <summary>
        /// The next code is the highest numeric Codigo for the company and establishment plus one.
        /// Codigo is stored as text and converted to BIGINT. Any row whose code does not convert
        /// makes the query fail.
        /// </summary>
        public long ObterProximoCodigo(int empresaId, long estabelecimentoId)
        {
            try
            {
                string sql = string.Format(@"SELECT ISNULL(MAX(CONVERT(BIGINT,Codigo)), 0) Codigo
                            FROM
	                            Estoque.AcertoAjuste
                            WHERE
	                            EmpresaID = {0} AND EstabelecimentoID = {1}", empresaId, estabelecimentoId);

                // With no rows, ISNULL yields 0, so the first code is 1. With a stored maximum of
                // 41, the result is 42.
                return context.Database.SqlQuery<long>(sql).FirstOrDefault() + 1;
            }
            catch
            {
                // Every error from the query reaches the caller as this one generic message, not
                // as the original exception.
                throw new Exception("Erro ao buscar o próximo código!");
            }
        }

        /// <summary>
        /// Flow: validate the header, normalize items, set Emissao, then insert or merge under a
        /// permission check. When Finalizar is set, it also posts stock, saves and adds the
        /// financial entry. Every step runs in one transaction, so any exception leaves nothing
        /// committed.
        /// </summary>
        public void Salvar(AcertoAjuste acertoAjuste, Usuario usuario)
        {

            // The transaction covers the merge, the stock rows from TransfereEstoque and the
            // PlanoContaResultado entry. It is committed only at the end.
            using (var TS = context.Database.BeginTransaction())
            {
                try
                {
                    // Required fields are checked in order, and the first missing one throws
                    // before any data is touched.
                    if (acertoAjuste.EstabelecimentoID == 0)
                        throw new Exception("Campo Estabelecimento Obrigatório");

                    if (acertoAjuste.SetorID == 0)
                        throw new Exception("Campo Setor Obrigatório");

                    if (acertoAjuste.AcertoAjusteMotivoID == 0)
                        throw new Exception("Campo Motivo Obrigatório");

                    if (string.IsNullOrEmpty(acertoAjuste.EmissaoData))
                        throw new Exception("Data Emissão Obrigatório");

                    if (string.IsNullOrEmpty(acertoAjuste.EmissaoHora))
                        throw new Exception("Hora Emissão Obrigatório");

                    if (!acertoAjuste.AcertoAjusteItem.Any())
                        throw new Exception("É Obrigatório no mínimo um item");

                    AutorizacaoRepository aturorizacaoRepository = new AutorizacaoRepository(context);

                    // Situacao is set before the insert or merge, so both paths store the
                    // finalized state. The edit path picks it up when it copies Situacao to the
                    // loaded entity.
                    if (acertoAjuste.Finalizar)
                    {
                        acertoAjuste.Situacao = (byte)Enumerador.Estoque.AcertoAjusteSituacao.Finalizado;
                    }


                    // Normalizes every incoming item against the product catalogue before anything
                    // is stored.
                    foreach (var item in acertoAjuste.AcertoAjusteItem)
                    {
                        // Zero-quantity grade and lot lines are dropped from the incoming item.
                        // They are then neither stored nor turned into stock movements. On edit,
                        // an existing line sent with quantity zero disappears from the incoming
                        // list, so the merge below deletes it.
                        foreach (var itemGrade in item.AcertoAjusteItemGrade.Where(x => x.Qtde == 0).ToList())
                        {
                            item.AcertoAjusteItemGrade.Remove(itemGrade);
                        }

                        foreach (var itemLote in item.AcertoAjusteItemLote.Where(x => x.Qtde == 0).ToList())
                        {
                            item.AcertoAjusteItemLote.Remove(itemLote);
                        }

                        // The product is looked up only within the user's company, so an item id
                        // from another company counts as not found.
                        var produto = context.Item.FirstOrDefault(x => x.EmpresaID == usuario.EmpresaID && x.ID == item.ItemID);

                        if (produto == null)
                            throw new Exception("Produto não encontrado");

                        // A product with no ItemEstabelecimento rows is accepted in any
                        // establishment. Once it has at least one, the adjustment's establishment
                        // must be among them.
                        if (produto.ItemEstabelecimento.Any())
                        {
                            if (!produto.ItemEstabelecimento.Any(a => a.EstabelecimentoID == acertoAjuste.EstabelecimentoID))
                            {
                                throw new Exception("Esse Produto " + produto.Nome + " não faz parte desse estabelecimento");
                            }
                        }

                        // Only a quantity of exactly zero is rejected here.
                        if (item.Quantidade == 0)
                            throw new Exception(string.Format("Informe a quantidade do Produto {0}", produto.Nome));

                        // The item is always recorded in the product's principal measure, so a
                        // product without one cannot be adjusted.
                        var medidaPrincipal = produto.ItemMedida.FirstOrDefault(x => x.Principal);

                        if (medidaPrincipal == null)
                            throw new Exception(string.Format("Unidade de Medida Principal do produto {0} não encontrada", produto.Nome));

                        // Stock is looked up by both establishment and sector of the adjustment.
                        // It may be null when the product has never had stock there.
                        var itemEstoque = produto.ItemEstoque.FirstOrDefault(x => x.EstabelecimentoID == acertoAjuste.EstabelecimentoID && x.SetorID == acertoAjuste.SetorID);

                        // Measure, factor, cost and subtotal sent by the client are overwritten.
                        // For example, a CustoTotal of 2.50 and a quantity of 4 give Custo 2.50
                        // and SubTotal 10.00.
                        item.MedidaID = medidaPrincipal.MedidaID;
                        item.Fator = 1;
                        item.Custo = produto.CustoTotal;
                        item.SubTotal = item.Custo * item.Quantidade;

                        // QuantidadeAtual records the stock on hand before the adjustment. Without
                        // a stock row it keeps the value that came in.
                        if (itemEstoque != null)
                            item.QuantidadeAtual = itemEstoque.Qtde;
                    }

                    // The date and hour strings are joined and parsed with Convert.ToDateTime,
                    // which follows the current culture. Text that does not parse throws and rolls
                    // the transaction back.
                    acertoAjuste.Emissao = Convert.ToDateTime(acertoAjuste.EmissaoData + " " + acertoAjuste.EmissaoHora);

                    // ID 0 means a new adjustment, which needs the permission for the creation
                    // route.
                    if (acertoAjuste.ID == 0)
                    {
                        if (!aturorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Estoque/AcertoAjuste/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The code is assigned before Novo, so the record is created with it. The
                        // same instance then goes to TransfereEstoque.
                        acertoAjuste.Codigo = ObterProximoCodigo(usuario.EmpresaID, acertoAjuste.EstabelecimentoID).ToString();
                        Novo(acertoAjuste, usuario);

                        if (acertoAjuste.Finalizar)
                        {
                            // The stock rows read acertoAjuste.ID and acertoAjuste.GUID for their
                            // links back to this adjustment.
                            TransfereEstoque(ref acertoAjuste, usuario);
                        }
                    }
                    else
                    {
                        // Editing needs the permission for the edit route. The incoming object is
                        // then copied into the loaded entity instead of being attached.
                        if (!aturorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Estoque/AcertoAjuste/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Header fields are copied one by one. Code and company are not in the
                        // copied set, so they keep their stored values.
                        var entity = ObterPorId(acertoAjuste.ID);
                        entity.Situacao = acertoAjuste.Situacao;
                        entity.EstabelecimentoID = acertoAjuste.EstabelecimentoID;
                        entity.SetorID = acertoAjuste.SetorID;
                        entity.AcertoAjusteMotivoID = acertoAjuste.AcertoAjusteMotivoID;
                        entity.Observacao = acertoAjuste.Observacao;
                        entity.Natureza = acertoAjuste.Natureza;
                        entity.Emissao = acertoAjuste.Emissao;
                        entity.PessoaID = acertoAjuste.PessoaID != null ? acertoAjuste.PessoaID : null;

                        // Deletes stored items whose ID is not in the incoming list. The loop runs
                        // from the end so that removals shrinking the collection cannot skip an
                        // entry.
                        for (int i = entity.AcertoAjusteItem.Count - 1; i >= 0; i--)
                        {
                            // Incoming items with ID 0 never match a stored ID, so they keep no
                            // stored item alive.
                            if (acertoAjuste.AcertoAjusteItem.All(x => x.ID != entity.AcertoAjusteItem.ElementAt(i).ID))
                            {
                                context.AcertoAjusteItem.Remove(entity.AcertoAjusteItem.ElementAt(i));
                            }
                        }

                        foreach (var item in acertoAjuste.AcertoAjusteItem)
                        {
                            // ID 0 creates a new item. A nonzero ID that is not among the stored
                            // items gives null, and that incoming item is then skipped without
                            // error.
                            var acertoAjusteItem = item.ID == 0 ? new AcertoAjusteItem() : entity.AcertoAjusteItem.FirstOrDefault(x => x.ID == item.ID);

                            if (acertoAjusteItem != null)
                            {
                                // These values include the measure, cost and subtotal already
                                // recomputed by the normalization loop above.
                                acertoAjusteItem.AcertoAjusteID = acertoAjuste.ID;
                                acertoAjusteItem.ItemID = item.ItemID;
                                acertoAjusteItem.Quantidade = item.Quantidade;
                                acertoAjusteItem.QuantidadeAtual = item.QuantidadeAtual;
                                acertoAjusteItem.Custo = item.Custo;
                                acertoAjusteItem.Fator = item.Fator;
                                acertoAjusteItem.MedidaID = item.MedidaID;
                                acertoAjusteItem.SubTotal = item.SubTotal;
                                acertoAjusteItem.Observacao = item.Observacao;

                                // An existing item keeps its GUID and a new one gets a fresh GUID.
                                // The stock rows use this GUID as TransacaoGUID.
                                if (acertoAjusteItem.GUID == Guid.Empty)
                                {
                                    acertoAjusteItem.GUID = Guid.NewGuid();
                                }

                                // Grade

                                for (int j = acertoAjusteItem.AcertoAjusteItemGrade.Count - 1; j >= 0; j--)
                                {
                                    // The grade merge follows the same pattern as the items:
                                    // stored lines missing from the incoming item are deleted,
                                    // matched lines are updated in place, and new lines are added.
                                    if (item.AcertoAjusteItemGrade.All(x => x.ID != acertoAjusteItem.AcertoAjusteItemGrade.ElementAt(j).ID))
                                    {
                                        context.AcertoAjusteItemGrade.Remove(acertoAjusteItem.AcertoAjusteItemGrade.ElementAt(j));
                                    }
                                }

                                foreach (var grade in item.AcertoAjusteItemGrade)
                                {
                                    // A grade line whose nonzero ID does not belong to this stored
                                    // item gives null and is ignored.
                                    var acertoAjusteItemGrade = grade.ID == 0 ? new AcertoAjusteItemGrade() : acertoAjusteItem.AcertoAjusteItemGrade.FirstOrDefault(x => x.ID == grade.ID);

                                    if (acertoAjusteItemGrade != null)
                                    {
                                        acertoAjusteItemGrade.LinhaID = grade.LinhaID;
                                        acertoAjusteItemGrade.ColunaID = grade.ColunaID;
                                        acertoAjusteItemGrade.Qtde = grade.Qtde;

                                        if (acertoAjusteItemGrade.GUID == Guid.Empty)
                                        {
                                            acertoAjusteItemGrade.GUID = Guid.NewGuid();
                                        }

                                        // Only new lines are added to the collection, because
                                        // matched lines are already tracked members of it.
                                        if (acertoAjusteItemGrade.ID == 0)
                                        {
                                            acertoAjusteItem.AcertoAjusteItemGrade.Add(acertoAjusteItemGrade);
                                        }
                                    }
                                }

                                // Lote

                                for (int j = acertoAjusteItem.AcertoAjusteItemLote.Count - 1; j >= 0; j--)
                                {
                                    // Stored lot lines missing from the incoming item are deleted,
                                    // going backwards as in the item loop.
                                    if (item.AcertoAjusteItemLote.All(x => x.ID != acertoAjusteItem.AcertoAjusteItemLote.ElementAt(j).ID))
                                    {
                                        context.AcertoAjusteItemLote.Remove(acertoAjusteItem.AcertoAjusteItemLote.ElementAt(j));
                                    }
                                }

                                foreach (var lote in item.AcertoAjusteItemLote)
                                {
                                    // A lot line whose nonzero ID does not belong to this stored
                                    // item gives null and is ignored.
                                    var acertoAjusteItemLote = lote.ID == 0 ? new AcertoAjusteItemLote() : acertoAjusteItem.AcertoAjusteItemLote.FirstOrDefault(x => x.ID == lote.ID);

                                    if (acertoAjusteItemLote != null)
                                    {
                                        acertoAjusteItemLote.Lote = lote.Lote;
                                        acertoAjusteItemLote.Serie = lote.Serie;
                                        acertoAjusteItemLote.Fabricacao = lote.Fabricacao;

                                        // Both null and DateTime.MinValue are stored as no expiry
                                        // date.
                                        if (lote.DataVencimento != null)
                                        {
                                            if (lote.DataVencimento != DateTime.MinValue)
                                            {
                                                acertoAjusteItemLote.DataVencimento = lote.DataVencimento.Value;
                                            }
                                            else
                                            {
                                                acertoAjusteItemLote.DataVencimento = null;
                                            }
                                        }
                                        else
                                        {
                                            acertoAjusteItemLote.DataVencimento = null;
                                        }

                                        acertoAjusteItemLote.Qtde = lote.Qtde;

                                        if (acertoAjusteItemLote.GUID == Guid.Empty)
                                        {
                                            acertoAjusteItemLote.GUID = Guid.NewGuid();
                                        }

                                        if (acertoAjusteItemLote.ID == 0)
                                        {
                                            acertoAjusteItem.AcertoAjusteItemLote.Add(acertoAjusteItemLote);
                                        }
                                    }
                                }

                                // A new item is attached only after its grade and lot children are
                                // filled, so it is added to the adjustment with its children
                                // already in place.
                                if (item.ID == 0)
                                {
                                    entity.AcertoAjusteItem.Add(acertoAjusteItem);
                                }
                            }
                        }

                        // On edit, stock is posted from the merged entity, not from the incoming
                        // object. The movement rows then carry the stored adjustment's ID and
                        // GUIDs and the merged items.
                        if (acertoAjuste.Finalizar)
                        {
                            TransfereEstoque(ref entity, usuario);
                        }
                    }

                    // The financial entry below is created only after this call returns without
                    // error.
                    context.Save();

                    if (acertoAjuste.Finalizar)
                    {
                        /* Gerar o financeiro */

                        var acertoAjusteMotivo = context.AcertoAjusteMotivo.FirstOrDefault(f => f.ID == acertoAjuste.AcertoAjusteMotivoID && f.EmpresaID == usuario.EmpresaID);

                        if (acertoAjusteMotivo.PlanoContaID != null)
                        {
                            // Valor adds Custo times Quantidade over the incoming items, which
                            // already hold the product cost. For example, items 3 × 10.00 and 1 ×
                            // 5.00 give 35.00. The sign does not depend on Natureza.
                            var planoContaResultado = new PlanoContaResultado()
                            {
                                GUID = Guid.NewGuid(),
                                Inclusao = DateTime.Now,
                                Edicao = DateTime.Now,
                                Emissao = acertoAjuste.Emissao,
                                EmpresaID = usuario.EmpresaID,
                                EstabelecimentoID = acertoAjuste.EstabelecimentoID,
                                PlanoContaID = (long)acertoAjusteMotivo.PlanoContaID,
                                AcertoAjusteID = acertoAjuste.ID,
                                Valor = acertoAjuste.AcertoAjusteItem.Sum(s => s.Custo * s.Quantidade),
                            };

                            context.PlanoContaResultado.Add(planoContaResultado);

                            context.SaveChangesBasic();
                        }

                    }


                    // Commit happens only after the save, the stock rows and the financial entry
                    // all succeed.
                    TS.Commit();
                }
                catch (Exception)
                {
                    // Disposing an uncommitted transaction rolls it back. The exception is then
                    // rethrown unchanged.
                    TS.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Recomputes each item's measure, cost and subtotal as Salvar does. It then writes the
        /// Estoque movement rows for the item according to the product's type. It only adds to the
        /// context and does not save.
        /// </summary>
        public void TransfereEstoque(ref AcertoAjuste acertoAjuste, Usuario usuario)
        {
            var estabelecimentoId = acertoAjuste.EstabelecimentoID;

            var setorId = acertoAjuste.SetorID;

            foreach (var item in acertoAjuste.AcertoAjusteItem)
            {
                // ItemEstoque is loaded eagerly because the stock row for this establishment and
                // sector is looked up next.
                var produto = context.Item
                                    .Include(i => i.ItemEstoque)
                                    .FirstOrDefault(x => x.ID == item.ItemID && x.EmpresaID == usuario.EmpresaID);

                // The same checks as in Salvar are repeated here, so this method also rejects bad
                // items when called on its own.
                if (produto == null)
                    throw new Exception("Produto não encontrado");

                if (item.Quantidade == 0)
                    throw new Exception(string.Format("Informe a quantidade do Produto {0}", produto.Nome));

                var medidaPrincipal = produto.ItemMedida.FirstOrDefault(x => x.Principal);

                if (medidaPrincipal == null)
                    throw new Exception(string.Format("Unidade de Medida Principal do produto {0} não encontrada", produto.Nome));

                var itemEstoque = produto.ItemEstoque.FirstOrDefault(x => x.EstabelecimentoID == estabelecimentoId && x.SetorID == setorId);

                item.MedidaID = medidaPrincipal.MedidaID;
                item.Fator = 1;
                item.Custo = produto.CustoTotal;
                item.SubTotal = item.Custo * item.Quantidade;

                // A stock row is created only when none exists for this establishment and sector.
                // It starts from the movement itself: an entry adds the quantity, and any other
                // nature subtracts it. For example, an exit of 5 creates a row with Qtde -5. An
                // existing row is not changed by this method.
                if (itemEstoque == null)
                {
                    itemEstoque = new ItemEstoque
                    {
                        Inclusao = DateTime.Now,
                        Edicao = DateTime.Now,
                        GUID = Guid.NewGuid(),
                        EstabelecimentoID = estabelecimentoId,
                        SetorID = setorId,
                    };

                    if (acertoAjuste.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Entrada)
                    {
                        itemEstoque.Qtde += item.Quantidade;
                        itemEstoque.Qtde1 += item.Quantidade;
                    }
                    else
                    {
                        itemEstoque.Qtde -= item.Quantidade;
                        itemEstoque.Qtde1 -= item.Quantidade;
                    }

                    produto.ItemEstoque.Add(itemEstoque);
                }

                // For a new row this is the quantity after the movement. For an existing row it is
                // the stored quantity.
                item.QuantidadeAtual = itemEstoque.Qtde;

                // Grade products get one movement per grade line, with that line's quantity and
                // row and column. TransacaoGUID points to the grade line, and TransacaoPaiGUID
                // points to the adjustment.
                if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Grade)
                {
                    foreach (var itemGrade in item.AcertoAjusteItemGrade)
                    {
                        // The user must have a PessoaID and a loaded Pessoa. PessoaID.Value throws
                        // when it is null, and that aborts the whole finalization.
                        Models.Movimentacao.Estoque estoque = new Models.Movimentacao.Estoque
                        {
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            GUID = Guid.NewGuid(),
                            Tipo = (byte)Enumerador.Estoque.EstoqueTipo.AcertoAjusteEstoque,
                            TransacaoGUID = itemGrade.GUID,
                            TransacaoPaiGUID = acertoAjuste.GUID,
                            EmpresaID = usuario.EmpresaID,
                            EstabelecimentoID = estabelecimentoId,
                            AcertoAjusteID = acertoAjuste.ID,
                            Emissao = acertoAjuste.Emissao,
                            Fator = 1,
                            ItemID = item.ItemID,
                            ItemNome = produto.Nome,
                            Natureza = acertoAjuste.Natureza,
                            PessoaID = usuario.PessoaID.Value,
                            PessoaNome = usuario.Pessoa.Nome,
                            Qde = itemGrade.Qtde,
                            Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.ContabilFiscal,
                            SetorID = acertoAjuste.SetorID,
                            MedidaID = medidaPrincipal.MedidaID,
                            ColunaID = itemGrade.ColunaID,
                            LinhaID = itemGrade.LinhaID
                        };

                        context.Estoque.Add(estoque);
                    }
                }
                else if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Lote)
                {
                    // Lot products get one movement per lot line, carrying lot, series and
                    // manufacture data. TransacaoGUID points to the lot line.
                    foreach (var itemLote in item.AcertoAjusteItemLote)
                    {
                        Models.Movimentacao.Estoque estoque = new Models.Movimentacao.Estoque
                        {
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            GUID = Guid.NewGuid(),
                            Tipo = (byte)Enumerador.Estoque.EstoqueTipo.AcertoAjusteEstoque,
                            TransacaoGUID = itemLote.GUID,
                            TransacaoPaiGUID = acertoAjuste.GUID,
                            EmpresaID = usuario.EmpresaID,
                            EstabelecimentoID = estabelecimentoId,
                            AcertoAjusteID = acertoAjuste.ID,
                            Emissao = acertoAjuste.Emissao,
                            Fator = 1,
                            ItemID = item.ItemID,
                            ItemNome = produto.Nome,
                            Natureza = acertoAjuste.Natureza,
                            PessoaID = usuario.PessoaID.Value,
                            PessoaNome = usuario.Pessoa.Nome,
                            Qde = itemLote.Qtde,
                            Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.ContabilFiscal,
                            SetorID = acertoAjuste.SetorID,
                            MedidaID = medidaPrincipal.MedidaID,
                            Lote = itemLote.Lote,
                            Fabricacao = itemLote.Fabricacao,
                            Serie = itemLote.Serie
                        };

                        // Vencimento is set only when the line has a real expiry date. Null and
                        // DateTime.MinValue both leave it unset.
                        if (itemLote.DataVencimento != null)
                        {
                            if (itemLote.DataVencimento != DateTime.MinValue)
                                estoque.Vencimento = itemLote.DataVencimento.Value;
                        }

                        context.Estoque.Add(estoque);
                    }
                }
                else
                {
                    // All other product types go through composition expansion with cancelamento
                    // false, so their movements are posted as active.
                    ProdutoNormalInsumoComposicao(acertoAjuste, item, produto, item.Quantidade, usuario, medidaPrincipal, false);
                }
            }
        }

        /// <summary>
        /// Simple product types get one movement row for the given quantity. Production,
        /// composed-service and kit types are expanded into their components, with quantities
        /// multiplied. Any other type produces nothing. Every row from one item shares the item's
        /// GUID as TransacaoGUID and the top product's principal measure.
        /// </summary>
        public void ProdutoNormalInsumoComposicao(AcertoAjuste acertoAjuste,
                                                  AcertoAjusteItem acertoAjusteItem,
                                                  Item produto,
                                                  decimal quantidade,
                                                  Usuario usuario,
                                                  ItemMedida medidaPrincipal,
                                                  bool cancelamento,
                                                  byte quantidadeExecutada = 0)
        {
            // These six types are posted directly as one stock movement each.
            if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Normal
                || produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Insumo
                || produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Beneficiamento
                || produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.ServicoPrestado
                || produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.ServicoUsoConsumo
                || produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Consumo)
            {
                var estoque = new Models.Movimentacao.Estoque();
                estoque.EmpresaID = usuario.EmpresaID;
                estoque.EstabelecimentoID = acertoAjuste.EstabelecimentoID;
                estoque.AcertoAjusteID = acertoAjuste.ID;
                estoque.Emissao = acertoAjuste.Emissao;
                estoque.Fator = 1;
                estoque.ItemID = produto.ID;
                estoque.ItemNome = produto.Nome;
                estoque.PessoaID = usuario.PessoaID.Value;
                estoque.PessoaNome = usuario.Pessoa.Nome;
                estoque.Qde = quantidade;

                // Only Entrada passes through as entry, and every other nature is recorded as
                // exit.
                if (acertoAjuste.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Entrada)
                    estoque.Natureza = (int)Enumerador.Movimentacao.MovimentoNatureza.Entrada;
                else
                    estoque.Natureza = (int)Enumerador.Movimentacao.MovimentoNatureza.Saida;


                // A cancellation row is also dated at the moment of the call, not at the
                // adjustment's emission.
                if (cancelamento)
                {
                    estoque.Situacao = (int)Enumerador.Estoque.EstoqueSituacao.Cancelado;
                    estoque.Emissao = DateTime.Now;
                }
                else
                    estoque.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.ContabilFiscal;

                estoque.SetorID = acertoAjuste.SetorID;
                estoque.MedidaID = medidaPrincipal.MedidaID;
                estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.AcertoAjusteEstoque;
                estoque.TransacaoGUID = acertoAjusteItem.GUID;
                estoque.TransacaoPaiGUID = acertoAjuste.GUID;

                context.Estoque.Add(estoque);
            }
            else if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Producao
                    || produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.ServicoComposto
                    || produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipo.Kit)
            {
                // quantidadeExecutada is a byte passed by value, so it counts composition depth
                // along each branch separately. A top-level kit runs at 1, its sub-kits at 2 and
                // 3. A fourth composed level returns without posting anything.
                quantidadeExecutada++;

                if (quantidadeExecutada > 3)
                    return;

                foreach (var ic in produto.ItemComposicao)
                {
                    // Components with zero or negative quantity are skipped. For example, 2 kits
                    // of a component with Qtde 3 post 6 units of that component.
                    if (ic.Qtde > 0)
                    {
                        var qtd = ic.Qtde * quantidade;
                        ProdutoNormalInsumoComposicao(acertoAjuste, acertoAjusteItem, ic.Produto, qtd, usuario, medidaPrincipal, cancelamento, quantidadeExecutada);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels a finalized adjustment by setting the situation of its stock movements to
        /// cancelled, without deleting them. It also removes its result-account entry, all in one
        /// transaction.
        /// </summary>
        public void Cancelar(AcertoAjuste acertoAjuste, Usuario usuario)
        {
            using (var TS = context.Database.BeginTransaction())
            {
                try
                {
                    // Cancelled and open adjustments are rejected, and every other situation may
                    // be cancelled.
                    if (acertoAjuste.Situacao == (int)Enumerador.Estoque.AcertoAjusteSituacao.Cancelado)
                    {
                        throw new Exception("Já se encontra cancelado");
                    }
                    else if (acertoAjuste.Situacao == (int)Enumerador.Estoque.AcertoAjusteSituacao.Aberto)
                    {
                        throw new Exception("Ainda se encontra aberto, por isso não é permitido cancelar");
                    }

                    // All movement rows linked to this adjustment in the user's company are
                    // marked, whatever their type.
                    var listaEstoque = context.Estoque.Where(x => x.AcertoAjusteID == acertoAjuste.ID && x.EmpresaID == usuario.EmpresaID).ToList();

                    foreach (var item in listaEstoque)
                    {
                        item.Situacao = (int)Enumerador.Estoque.EstoqueSituacao.Cancelado;
                    }

                    // This changes the object passed in. It is stored by SaveChangesBasic only if
                    // that object is tracked by this context.
                    acertoAjuste.Situacao = (int)Enumerador.Estoque.AcertoAjusteSituacao.Cancelado;

                    // Only the first matching result entry is removed.
                    var planoContaResultado = context.PlanoContaResultado.FirstOrDefault(f => f.AcertoAjusteID == acertoAjuste.ID && f.EmpresaID == usuario.EmpresaID);

                    if (planoContaResultado != null)
                    {
                        context.PlanoContaResultado.Remove(planoContaResultado);
                    }

                    context.SaveChangesBasic();
                    TS.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Dispose after Commit has no effect. Without a commit, it rolls back the work
                    // before the exception goes on.
                    TS.Dispose();
                }
            }

        }

        /// <summary>
        /// Reads the stock movements of one adjustment and converts each into a view model. The
        /// model refers to establishment, sector, product and grade cells by GUID instead of
        /// database id. Errors are not thrown: they are logged and returned in Message, and Success
        /// is set true only after every row is converted.
        /// </summary>
        public GenericResult<List<AtualizarEstoqueViewModel>> AtualizaEstoqueiPOS(AcertoAjuste model)
        {
            var retorno = new GenericResult<List<AtualizarEstoqueViewModel>>();
            retorno.Result = new List<AtualizarEstoqueViewModel>();

            try
            {
                // Navigation properties already loaded on the model are used first, and missing
                // ones are read without tracking.
                var estabelecimento = model.Estabelecimento ?? context.Estabelecimento.AsNoTracking().FirstOrDefault(f => f.ID == model.EstabelecimentoID);
                var setor = model.Setor ?? context.Setor.AsNoTracking().FirstOrDefault(f => f.ID == model.SetorID);

                // AsNoTracking keeps these read-only rows out of the change tracker.
                var listaEstoque = context.Estoque
                                            .AsNoTracking()
                                            .Include(i => i.Item)
                                            .Where(e => e.AcertoAjusteID == model.ID && e.EmpresaID == model.EmpresaID)
                                            .ToList();

                foreach (var item in listaEstoque)
                {
                    var retornaEstoque = new AtualizarEstoqueViewModel();
                    retornaEstoque.Guid = item.GUID;
                    retornaEstoque.Situacao = item.Situacao;
                    retornaEstoque.Natureza = item.Natureza;

                    // Falls back to a separate query when the Item navigation was not loaded.
                    var produto = item.Item ?? context.Item.AsNoTracking().FirstOrDefault(w => w.ID == item.ItemID);
                    retornaEstoque.ItemGuid = produto.GUID.ToString();

                    retornaEstoque.Quantidade = item.Qde;
                    retornaEstoque.Fator = item.Fator;
                    // Emission is sent as text in day/month/year hour:minute form.
                    retornaEstoque.Emissao = item.Emissao.ToString("dd/MM/yyyy HH:mm");
                    retornaEstoque.EstabelecimentoGuid = estabelecimento.GUID.ToString();
                    retornaEstoque.SetorGuid = setor.GUID.ToString();
                    // Tipo.Value throws for a row without a type, and that moves the whole call to
                    // the error path.
                    retornaEstoque.Tipo = item.Tipo.Value;

                    if (item.TransacaoGUID.HasValue)
                        retornaEstoque.TransacaoGuid = item.TransacaoGUID.Value.ToString();

                    if (item.TransacaoPaiGUID.HasValue)
                        retornaEstoque.TransacaoPaiGuid = item.TransacaoPaiGUID.Value.ToString();

                    // Grade rows carry their row and column as GradeItem GUIDs. Rows without grade
                    // cells leave them unset.
                    if (item.LinhaID.HasValue)
                    {
                        var linha = item.Linha ?? context.GradeItem.AsNoTracking().FirstOrDefault(f => f.ID == item.LinhaID.Value);
                        retornaEstoque.LinhaGuid = linha.GUID.ToString();
                    };

                    if (item.ColunaID.HasValue)
                    {
                        var coluna = item.Coluna ?? context.GradeItem.AsNoTracking().FirstOrDefault(f => f.ID == item.ColunaID.Value);
                        retornaEstoque.ColunaGuid = coluna.GUID.ToString();
                    }

                    retornaEstoque.Lote = item.Lote;
                    retornaEstoque.Fabricacao = item.Fabricacao;
                    retornaEstoque.Serie = item.Serie;

                    // Expiry is written with ToShortDateString, so its format follows the current
                    // culture.
                    if (item.Vencimento.HasValue)
                        retornaEstoque.DataVencimento = item.Vencimento.Value.ToShortDateString();

                    retorno.Result.Add(retornaEstoque);
                }

                retorno.Success = true;
            }
            catch (Exception ex)
            {
                // On failure, the list may hold the rows converted before the error.
                retorno.Message = InnerException.Exception(ex, false);
                EventoLogRepository eventoLogRepository = new EventoLogRepository(context);
                var parametro = String.Format("Acerto/Ajuste de Estoque: {0}", model.ID);
                // The log entry records the company and a text naming the adjustment's ID, so the
                // failure can be traced.
                eventoLogRepository.Salvar(model.EmpresaID, parametro, InnerException.Exception(ex, true), 0, "");
            }

            return retorno;
        }
    }
}
