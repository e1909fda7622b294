/*
 * Stores SPED inventory records with their items and reads the data used around them: inventories
 * per establishment, the inventory dated on the prior year's month-end, measures and items of an
 * inventory, and a raw SQL stock query. Salvar validates the motive and items, derives Referencia,
 * calls authorization for new or edit, then either inserts through Novo or reconciles the items of
 * the loaded entity, all inside one transaction. GetConsultaEstoqueInventario builds SQL text from
 * its arguments and runs it through the context's database.
 */
namespace Repository.Sped
{
    using Models;
    using Models.Seguranca;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Data.Entity.Infrastructure;
    using Models.Sped;
    using System;
    using Infra.Resource;
    using Infra.Security;
    using System.Dynamic;
    using Models.Financeiro;
    using Models.Movimentacao;
    using ViewModels.Seguranca;
    using Infra;
    using System.Data.Entity;
    using Repository.Seguranca;
    using Repository.Estoque;

    public class InventarioRepository : GenericRepository<Inventario>
    {
        public InventarioRepository(EntitiesContext context) : base(context)
        {
        }

        public IEnumerable<Inventario> ObterPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.Inventario.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId);
        }

        public void Salvar(Inventario inventario, Usuario usuario, bool movimentacao = false)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // A Motivo of 0 counts as not filled in.
                    if (inventario.Motivo == 0)
                    {
                        throw new Exception("Campo Motivo Obrigatório");
                    }

                    // An empty item list throws, so every saved inventory has at least one item.
                    if (!inventario.InventarioItem.Any())
                    {
                        throw new Exception("É obrigatório no mínimo um produto");
                    }

                    // ReferenciaFormatado is a month and year; prefixing "01/" gives the first
                    // day, e.g. "03/2024" becomes 01/03/2024, read as pt-BR (day first) whatever the culture.
                    inventario.Referencia = Convert.ToDateTime("01/" + inventario.ReferenciaFormatado, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    if (inventario.ID == 0)
                    {
                        // Authorization is called before any write, with a different permission
                        // path for creating than for editing.
                        autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Sped/Inventario/Novo", "");
                        Novo(inventario, usuario);
                    }
                    else
                    {
                        autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Sped/Inventario/Editar", "");

                        Inventario entity = ObterPorId(inventario.ID);
                        entity.EstabelecimentoID = inventario.EstabelecimentoID;
                        entity.Descricao = inventario.Descricao;
                        entity.Motivo = inventario.Motivo;
                        entity.Data = inventario.Data;
                        entity.Referencia = inventario.Referencia;

                        // Walks from the end so positions not yet visited stay valid if a removal
                        // shrinks the collection.
                        for (int i = entity.InventarioItem.Count - 1; i >= 0; i--)
                        {
                            // Existing items whose ID is absent from the incoming list are
                            // deleted; incoming new items have ID 0, so they never keep an
                            // existing one alive.
                            if (inventario.InventarioItem.All(x => x.ID != entity.InventarioItem.ElementAt(i).ID))
                            {
                                context.InventarioItem.Remove(entity.InventarioItem.ElementAt(i));
                            }
                        }

                        foreach (var item in inventario.InventarioItem)
                        {
                            // A nonzero ID not found among the existing items gives null, and that
                            // incoming item is skipped without error.
                            var p = item.ID == 0 ? new InventarioItem() : entity.InventarioItem.FirstOrDefault(x => x.ID == item.ID);

                            if (p != null)
                            {
                                p.InventarioID = entity.ID;
                                p.ItemID = item.ItemID;
                                p.PessoaID = item.PessoaID ?? null;
                                p.ContaAnalitica = item.ContaAnalitica;
                                p.IndicadorPosse = item.IndicadorPosse;
                                p.Qtde = item.Qtde;
                                p.QtdeSistema = item.QtdeSistema;
                                p.Descricao = item.Descricao;
                                p.ICMSBaseCalculo = item.ICMSBaseCalculo;
                                p.ICMSCST = item.ICMSCST ?? null;
                                p.ICMSValor = item.ICMSValor;
                                p.Unidade = item.Unidade;
                                p.Valor = item.Valor;
                                p.ValorIR = item.ValorIR;
                                p.ValorTotal = item.ValorTotal;

                                // Only new items are added to the collection; existing ones are
                                // tracked and updated in place.
                                if (item.ID == 0)
                                {
                                    entity.InventarioItem.Add(p);
                                }
                            }
                        }

                        // SaveChanges runs only in the edit branch; the new branch relies on Novo.
                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Every failure, including validation and authorization, is rethrown as a new
                    // Exception with text from InnerException.Exception, and the uncommitted
                    // transaction is rolled back on disposal.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// The target day is the last day of the same month one year earlier, e.g. 10/02/2025 gives
        /// 28/02/2025, then AddYears(-1) gives 28/02/2024, and the recalculation moves it to the
        /// month-end 29/02/2024.
        /// </summary>
        public Inventario GetPorExercicioAnterior(DateTime data, int empresaId, long estabelecimentoId)
        {

            var dataInicial = new DateTime(data.Year, data.Month, DateTime.DaysInMonth(data.Year, data.Month));
            dataInicial = dataInicial.AddYears(-1);
            dataInicial = new DateTime(dataInicial.Year, dataInicial.Month, DateTime.DaysInMonth(dataInicial.Year, dataInicial.Month));
            DateTime dataInicio = new DateTime(dataInicial.Year, dataInicial.Month, dataInicial.Day, 0, 0, 0, 0);
            // 23:59:59.997 is the last value SQL Server datetime can hold, so the range covers the
            // whole day; if several inventories fall on it, FirstOrDefault picks one with no set
            // order.
            DateTime datafim = new DateTime(dataInicial.Year, dataInicial.Month, dataInicial.Day, 23, 59, 59, 997);

            return context.Inventario.FirstOrDefault(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0);
        }

        public List<Medida> GetMedidaPorInventario(Inventario inventario)
        {
            // Gathers only measures flagged Principal on each item, removing duplicates shared by
            // several items.
            return inventario.InventarioItem.SelectMany(y => y.Item.ItemMedida.Where(c => c.Principal)
                                                              .Select(z => z.Medida)).Distinct().ToList();
        }

        public List<Item> GetItemInventario(Inventario inventario)
        {
            // Only items counted with a positive quantity are returned, each once.
            return inventario.InventarioItem.Where(x => x.Qtde > 0).Select(x => x.Item).Distinct().ToList();
        }

        public List<ConsultaEstoqueInventarioViewModel> GetConsultaEstoqueInventario(int empresaId, long estabelecimentoId, int secaoId, int categoriaId, int grupoTributacaoId, DateTime data)
        {
            // The yyyyMMdd form is read the same by SQL Server whatever its language setting.
            var _data = data.ToString("yyyyMMdd HH:mm:ss");

            var _secaoId = "";
            // A section id of 0 or less omits the filter; the same rule holds for category and tax
            // group below.
            if (secaoId > 0)
            {
                _secaoId = "AND I.SecaoID = " + secaoId.ToString();
            }

            var _categoriaId = "";
            if (categoriaId > 0)
            {
                _categoriaId = "AND I.CategoriaID = " + categoriaId.ToString();
            }

            var _grupoTributacaoId = "";
            if (grupoTributacaoId > 0)
            {
                _grupoTributacaoId = "AND I.GrupoTributacaoID = " + grupoTributacaoId.ToString();
            }

            // The ids are numbers formatted into the text. CROSS APPLY picks one measure per item,
            // preferring Principal. The LEFT JOIN plus IS NOT NULL keeps only items that have
            // stock rows, summed per item and establishment.
            var sql = $@"SELECT
	                                    I.ID,
	                                    I.Codigo,
	                                    I.Nome,
	                                    I.CustoTotal Custo,
	                                    E.EstabelecimentoID,
	                                    ME.Sigla Unidade,
	                                    SUM(e.Quantidade) Quantidade
                                    FROM 
	                                    Movimentacao.Item I 
	                                    CROSS APPLY (SELECT TOP 1 IM.MedidaID  FROM Movimentacao.ItemMedida IM WHERE IM.ItemID = I.ID ORDER BY IM.Principal DESC) M
	                                    INNER JOIN Movimentacao.Medida Me ON Me.ID = M.MedidaID
	                                    LEFT JOIN [Estoque].[fn_ConsultaEstoquePDV]({empresaId}, '{estabelecimentoId}', '{_data}', 0, 0) E ON I.ID = E.ItemID
                                    WHERE
	                                    I.EmpresaID = {empresaId}
	                                    {_secaoId} --Sessao
	                                    {_categoriaId} --Categoria
	                                    {_grupoTributacaoId} --Grupo Tributacao
	                                    AND E.Quantidade IS NOT NULL
                                    GROUP BY I.ID, I.Codigo, I.Nome, I.CustoTotal, E.EstabelecimentoID, ME.Sigla";

            // The timeout is set on the shared context's database, so it also applies to later
            // commands through that context.
            context.Database.CommandTimeout = 200;

            return context.Database.SqlQuery<ConsultaEstoqueInventarioViewModel>(sql).ToList();
        }

    }
}
