/*
 * Reads and updates items of the Movimentacao schema through the Entity Framework context
 * inherited from GenericRepository. Most reads are LINQ queries filtered by company ID together
 * with numeric Tipo and Status codes, and they return either a single item or a list. Methods
 * named "Detachado" mostly use AsNoTracking, so their results are not tracked by the shared
 * context. AtualizaPreco skips LINQ and runs two raw SQL updates against the price rows.
 * ObterTodosProdutoParaLote turns a numeric filter code into one of several product queries.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class ItemRepository : GenericRepository<Models.Movimentacao.Item>
    {
        /// <summary>
        /// The context is handed to the base class, and the context field used by every method here
        /// comes from there.
        /// </summary>
        public ItemRepository(EntitiesContext context) : base(context)
        {

        }

        public Models.Movimentacao.Item ObterPorIdIncludes(long id, int empresaId)
        {
            // Eager-loads every listed child collection in one query, and the nested Select calls
            // also load ItemComplementoProduto and ItemTributoCFOP under their parents. The result
            // is tracked. It is null when the ID exists but belongs to a different company.
            return context.Item.Include(x => x.ItemComplemento.Select(y => y.ItemComplementoProduto))
                               .Include(x => x.ItemComposicao)
                               .Include(x => x.ItemCusto)
                               .Include(x => x.ItemEstoque)
                               .Include(x => x.ItemFornecedor)
                               .Include(x => x.ItemGrade)
                               .Include(x => x.ItemGTIN)
                               .Include(x => x.ItemLote)
                               .Include(x => x.ItemMedida)
                               .Include(x => x.ItemPreco)
                               .Include(x => x.ItemSetorSaida)
                               .Include(x => x.ItemTara)
                               .Include(x => x.ItemTributo.Select(y => y.ItemTributoCFOP))
                               .FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }

        public Models.Movimentacao.Item ObterPorIdDetachado(long id, int empresaId)
        {
            // The result is not tracked, so changes to it are not saved by SaveChanges unless it
            // is attached again.
            return context.Item.AsNoTracking().FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }

        public Models.Movimentacao.Item ObterPorIdDetachado(long id)
        {
            // Same lookup without the company condition, so any company's item with this ID can be
            // returned.
            return context.Item.AsNoTracking().FirstOrDefault(x => x.ID == id);
        }

        /// <summary>
        /// Builds an untracked item and, when the view model carries no price ID, adds an unsaved
        /// ItemPreco to it from the model's search price ID and new value.
        /// </summary>
        public Models.Movimentacao.Item ObterPorIdDetachadoComItemPreco(long id, AlteracaoPrecoLoteViewModel model)
        {
            var item = context.Item.AsNoTracking().FirstOrDefault(x => x.ID == id);

            // A PrecoID of 0 is taken as "no existing price row", so a new one is made. Any other
            // value leaves the item unchanged.
            if (model.PrecoID == 0)
            {
                var novo = new Models.Movimentacao.ItemPreco()
                {
                    PrecoID = model.PrecoIDPesquisa,
                    Preco = model.NovoValor,
                    ItemID = model.ItemID,
                    Item = item
                };

                // The new price exists only in memory on the untracked item. Nothing is written to
                // the database here.
                item.ItemPreco.Add(novo);
            }

            return item;
        }

        public Models.Movimentacao.Item ObterPorIdDetachadoComIncludes(long id)
        {
            // Loads the item with its ItemPreco collection and no tracking.
            return context.Item.Include(i => i.ItemPreco).AsNoTracking().FirstOrDefault(x => x.ID == id);
        }

        public Models.Movimentacao.Item ObterPorIdDetachadoComIncludesComposicao(long id)
        {
            // Loads each composition row and the Item it points to. Unlike the other "Detachado"
            // lookups, the result stays tracked by the context.
            return context.Item.Include(i => i.ItemComposicao).Include(i => i.ItemComposicao.Select(s => s.Item)).FirstOrDefault(x => x.ID == id);

        }

        public IList<Models.Movimentacao.Item> ObterTodosProdutos(int empresaID)
        {
            // Products are taken as Tipo 1 with Status 0. The list is unordered.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Tipo == 1 && x.Status == 0).ToList();
        }

        public IList<Models.Movimentacao.Item> ObterTodosPatrimonio(int empresaID)
        {
            // Tipo 3 with any Status except 1, ordered by Nome. Ativo is not checked.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Tipo == 3 && x.Status != 1).OrderBy(o => o.Nome).ToList();
        }

        public IList<Models.Movimentacao.Item> ObterTodosPatrimonioAtivos(int empresaID)
        {
            // Narrower than ObterTodosPatrimonio: Status must be exactly 0 and Ativo must be true.
            return context.Item.Where(w => w.EmpresaID == empresaID && w.Tipo == 3 && w.Status == 0 && w.Ativo == true).OrderBy(o => o.Nome).ToList();
        }

        public IList<Models.Movimentacao.Item> ObterTodosPatrimonioDesativados(int empresaID)
        {
            // Matches Status 1, 53 or 54, and still requires Ativo to be true.
            return context.Item.Where(w => w.EmpresaID == empresaID && w.Tipo == 3 &&(w.Status == 1|| w.Status==53 || w.Status ==54) && w.Ativo == true).OrderBy(o => o.Nome).ToList();
        }
        public IList<Models.Movimentacao.Item> ObterTodosPatrimonioBarril(int empresaID)
        {
            // Tipo 3, Status 0 and Modelo equal to 1. The null check is redundant in SQL because a
            // null Modelo never equals 1.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Tipo == 3 && x.Status == 0 && x.Modelo != null && x.Modelo == 1).ToList();
        }


        /// <summary>
        /// Runs two UPDATE statements on MOVIMENTACAO.ITEMPRECO for the given PrecoID. The first
        /// sets Preco to preco1 and the second sets PrecoMinimo to preco2. A row is updated when
        /// its item is in the company and either its CODIGO equals produtoCodigo1 or it has an
        /// ITEMGTIN row whose CODIGO equals produtoCodigo2.
        /// </summary>
        public int AtualizaPreco(int empresaid, decimal preco1, decimal preco2, string produtoCodigo1, string produtoCodigo2, int PrecoID)
        {
            StringBuilder query = new StringBuilder();
            query.Append("   UPDATE                            ");
            query.Append("         MOVIMENTACAO.ITEMPRECO      ");
            query.Append("         SET                         ");
            // The decimal is concatenated into the SQL text using the current culture, so in a
            // comma-decimal culture 12.5 becomes "12,5" here.
            query.Append("         Preco=" + preco1 + "        ");
            query.Append("     WHERE PrecoID =  " + PrecoID + "    ");
            query.Append("     AND ITEMID IN (                 ");
            query.Append("     SELECT    ID                    ");
            query.Append("     FROM                            ");
            query.Append("         MOVIMENTACAO.ITEM           ");
            query.Append("     WHERE                           ");
            query.Append("      EMPRESAID=" + empresaid + "    ");
            query.Append("     AND                             ");
            // {0} and {1} are placeholders that ExecuteSqlCommand turns into parameters for the
            // two code strings.
            query.Append("      CODIGO={0} ");
            query.Append("     UNION                           ");
            query.Append("     SELECT                          ");
            query.Append("         ITEMID                      ");
            query.Append("     FROM                            ");
            query.Append("         MOVIMENTACAO.ITEMGTIN       ");
            query.Append("     WHERE                           ");
            query.Append("         CODIGO={1} ");
            query.Append("     AND                             ");
            query.Append("      ITEMID IN                      ");
            query.Append("         (                           ");
            query.Append("         SELECT                      ");
            query.Append("             ID                      ");
            query.Append("         FROM                        ");
            query.Append("             MOVIMENTACAO.ITEM       ");
            query.Append("         WHERE                       ");
            query.Append("         EMPRESAID=" + empresaid + " ");
            query.Append("      ))                             ");
            // Changes every comma in the built text to a dot, so "Preco=12,5" becomes
            // "Preco=12.5", which SQL reads as a decimal. The text has no other commas, because
            // the placeholders contain none.
            string sqlPreco1 = query.Replace(",", ".").ToString();
            // Null codes are passed as empty strings. The number of rows affected by this first
            // update is discarded.
            this.context.Database.ExecuteSqlCommand(sqlPreco1, produtoCodigo1 ?? string.Empty, produtoCodigo2 ?? string.Empty);

            // Reuses the same builder for the second statement, which repeats the item selection
            // but sets PrecoMinimo.
            query.Clear();
            query.Append("   UPDATE                            ");
            query.Append("         MOVIMENTACAO.ITEMPRECO      ");
            query.Append("         SET                         ");
            query.Append("         PrecoMinimo=" + preco2 + "  ");
            query.Append("     WHERE PrecoID =  " + PrecoID + " ");
            query.Append("     AND ITEMID IN (                 ");
            query.Append("     SELECT                          ");
            query.Append("         ID                          ");
            query.Append("     FROM                            ");
            query.Append("         MOVIMENTACAO.ITEM           ");
            query.Append("     WHERE                           ");
            query.Append("         EMPRESAID=" + empresaid + "  ");
            query.Append("     AND                             ");
            query.Append("         CODIGO={0} ");
            query.Append("     UNION                           ");
            query.Append("     SELECT                          ");
            query.Append("         ITEMID                      ");
            query.Append("     FROM                            ");
            query.Append("         MOVIMENTACAO.ITEMGTIN       ");
            query.Append("     WHERE                           ");
            query.Append("         CODIGO={1} ");
            query.Append("     AND                             ");
            query.Append("      ITEMID IN                      ");
            query.Append("         (                           ");
            query.Append("         SELECT                      ");
            query.Append("             ID                      ");
            query.Append("         FROM                        ");
            query.Append("             MOVIMENTACAO.ITEM       ");
            query.Append("         WHERE                       ");
            query.Append("         EMPRESAID=" + empresaid + "     ");
            query.Append("      ))                             ");

            string sqlPreco2 = query.Replace(",", ".").ToString();
            // Only the affected-row count of the PrecoMinimo update is returned.
            return this.context.Database.ExecuteSqlCommand(sqlPreco2, produtoCodigo1 ?? string.Empty, produtoCodigo2 ?? string.Empty);
        }
        /// <summary>
        /// Returns up to filtro.Registros untracked, active products (Tipo 1, Status 0) in the
        /// company. filtro.Filtro picks one extra condition, and any value outside 0 to 10 adds
        /// none.
        /// </summary>
        public IList<Models.Movimentacao.Item> ObterTodosProdutoParaLote(int empresaId, ProdutoLotePesquisaViewModel filtro)
        {
            List<Models.Movimentacao.Item> model = new List<Models.Movimentacao.Item>();

            // Filters 0 to 5 keep items missing SecaoID, CategoriaID, MarcaID, GrupoTributacaoID,
            // NCMID or CestID, in that order.
            if (filtro.Filtro == 0)
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && w.SecaoID == null).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            else if (filtro.Filtro == 1)
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && w.CategoriaID == null).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            else if (filtro.Filtro == 2)
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && w.MarcaID == null).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            else if (filtro.Filtro == 3)
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && w.GrupoTributacaoID == null).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            else if (filtro.Filtro == 4)
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && w.NCMID == null).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            else if (filtro.Filtro == 5)
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && w.CestID == null).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            else if (filtro.Filtro == 6)
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && w.DisponivelParaVenda == true && !w.ItemSetorSaida.Any(a => a.EstabelecimentoID == filtro.EstabelecimentoID)).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            else if (filtro.Filtro == 7)
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && !w.ItemAmbienteImpressao.Any(a => a.ItemID == w.ID)).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            else if (filtro.Filtro == 8)
            {
                // Filter 8 keeps items with Comissionado false.
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && w.Comissionado == false).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            else if (filtro.Filtro == 9)
            {
                // Filter 9 keeps items with QuantidadeFracionada false.
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && w.QuantidadeFracionada == false).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            else if (filtro.Filtro == 10)
            {
                // Filter 10 keeps items with no ItemEstabelecimento rows.
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0 && !w.ItemEstabelecimento.Any(a => a.ItemID == w.ID)).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            
            else
                model = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == 1 && w.Status == 0).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();


            // The list starts empty, but every branch assigns a query result, so the method never
            // returns null.
            return model;
        }



    }
};
