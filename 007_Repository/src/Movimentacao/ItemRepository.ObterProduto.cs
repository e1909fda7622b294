/*
 * Reads product items (ItemTipo Produto) of one company through the Entity Framework context that
 * the partial ItemRepository shares. The reads serve batch edits, lookups by code, GTIN or
 * description, full listings and combo boxes. Each method runs one independent LINQ query that
 * starts from context.Item, scopes by EmpresaID and then narrows by status, activity, product kind
 * or establishment. Most queries use AsNoTracking, so their entities come back detached, while the
 * others return entities tracked by the context. Several methods share one establishment rule: an
 * item with no ItemEstabelecimento rows counts as available everywhere, otherwise it needs a row
 * for the requested establishment.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Transactions;
using Models.Movimentacao;
using ViewModels.Movimentacao;
using Dapper;
using System.Data.SqlClient;
using Models.Fiscal;
using Models.Configuracao;
using System.Data;
using ViewModels.Cadastro;
using ViewModels.Componente;
using Enumerador;
using ViewModels.Fiscal;
using ViewModels;
using ServicoViewModel;
using sys = System.Data.Entity;
using NFe.Classes.Informacoes;
using Image = System.Drawing.Image;
using System.Drawing.Imaging;
using System.Net.Http;
using StackExchange.Redis;
using NFe.Utils;
using System.Xml.Serialization;
using NFe.Classes;
using ViewModels.Financeiro;

namespace Repository.Movimentacao
{
    public partial class ItemRepository : GenericRepository<Item>
    {
        /// <summary>
        /// Picks one query variant by filtro.Filtro. Every variant keeps the same base conditions:
        /// the company, Ativo, ItemTipo Produto, StatusCadastro Normal and CategoriaID equal to
        /// filtro.CategoriaID. Each variant adds at most one extra condition, which keeps only
        /// products still lacking a given setting. Take(filtro.Registros) caps how many rows come
        /// back.
        /// </summary>
        public IList<Item> ObterTodosProdutoParaLotePorCategoria(int empresaId, ProdutoLotePesquisaViewModel filtro)
        {
            List<Item> resultado = new List<Item>();
            //Somente Produtos se a Seção esta em "Selecione"
            if (filtro.Filtro == 0)
            {
                // Filter 0 keeps products whose SecaoID is null. Filters 2 to 5 below do the same
                // for MarcaID, GrupoTributacaoID, NCMID and CestID.
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.SecaoID == null && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            //Somente Produtos se a Marca esta em "Selecione"
            else if (filtro.Filtro == 2)
            {
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.MarcaID == null && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            //Somente Produtos se o Grupo de Tributação esta em "Selecione"
            else if (filtro.Filtro == 3)
            {
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.GrupoTributacaoID == null && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            //Somente Produtos se a NCM esta em "Selecione"
            else if (filtro.Filtro == 4)
            {
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.NCMID == null && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            //Somente Produtos se a CEST esta em "Selecione"
            else if (filtro.Filtro == 5)
            {
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.CestID == null && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            //Somente Produtos se nao possuem Ambientes de Impressão
            else if (filtro.Filtro == 7)
            {
                // Filter 7 keeps products with no ItemAmbienteImpressao row linked to the item.
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && !w.ItemAmbienteImpressao.Any(a => a.ItemID == w.ID) && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            //Somente Produtos se nao possuem Setores de Saída
            else if (filtro.Filtro == 6)
            {
                // Filter 6 tests only the requested establishment. A product with a setor de saída
                // in another establishment but none for filtro.EstabelecimentoID still matches.
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && !w.ItemSetorSaida.Any(a => a.EstabelecimentoID == filtro.EstabelecimentoID) && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            //Somente Produtos que a quantidade fracionada esteja desabilitada
            else if (filtro.Filtro == 9)
            {
                // Filter 9 keeps products whose QuantidadeFracionada flag is off, and filter 8
                // below does the same for Comissionado.
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.QuantidadeFracionada == false && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            //Somente Produtos que a Comissão esteja desabilitada
            else if (filtro.Filtro == 8)
            {
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.Comissionado == false && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            //Somente Produtos que nao possuem Estabelecimento
            else if (filtro.Filtro == 10)
            {
                // Filter 10 keeps products with no ItemEstabelecimento row at all, meaning
                // products tied to no establishment.
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && !w.ItemEstabelecimento.Any(a => a.ItemID == w.ID) && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }
            else
            {
                // Any Filtro value without its own branch, such as 1 or 11, uses only the base
                // conditions.
                resultado = context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.CategoriaID == filtro.CategoriaID).Take(filtro.Registros).OrderBy(x => x.Nome).ToList();
            }

            return resultado;
        }

        public IList<Item> ObterTodosProdutosAtivosAlteracaoPrecoLote(AlteracaoPrecoLoteFiltroViewModel filtros)
        {
            // No AsNoTracking here, so the returned items are attached to the context's change
            // tracker. The establishment rule lets an item with no ItemEstabelecimento rows pass
            // for any filtros.EstabelecimentoID. ProdutoTipo must equal filtros.Tipo exactly.
            return context.Item.Where(x => x.EmpresaID == filtros.EmpresaID && x.Ativo && x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && x.Status == (byte)Enumerador.Geral.StatusCadastro.Normal
                && (!x.ItemEstabelecimento.Any() || x.ItemEstabelecimento.Any(a => a.EstabelecimentoID == filtros.EstabelecimentoID))
                && x.ProdutoTipo == filtros.Tipo
                && (!filtros.CategoriaID.Any() || filtros.CategoriaID.Contains(x.CategoriaID ?? 0))
                && (!filtros.SubCategoriaID.Any() || filtros.SubCategoriaID.Contains(x.SubCategoriaID ?? 0))
                && (!filtros.MarcaID.Any() || filtros.MarcaID.Contains(x.MarcaID ?? 0))).Take((int)filtros.Registros).OrderBy(o => o.Nome).ToList();
        }

        public Item ObterProdutoPorCodigo(int empresaID, string codigo)
        {
            // Checks StatusCadastro Normal but not Ativo, so inactive products can be found by
            // code. FirstOrDefault returns null when nothing matches. If several products share
            // the code, any one of them may come back, because no ordering is applied.
            return context.Item.AsNoTracking().Where(f => f.EmpresaID == empresaID && f.Codigo == codigo && f.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && f.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).FirstOrDefault();
        }

        public Item ObterProdutoPorCodigoEstabelecimento(int empresaID, string codigo, long estabelecimentoId)
        {
            // Same lookup as ObterProdutoPorCodigo, plus the establishment rule: a product without
            // ItemEstabelecimento rows matches any estabelecimentoId.
            return context.Item.AsNoTracking().Where(f => f.EmpresaID == empresaID && f.Codigo == codigo && f.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && f.Status == (byte)Enumerador.Geral.StatusCadastro.Normal
                && (!f.ItemEstabelecimento.Any() || f.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).FirstOrDefault();
        }

        public Item ObterProdutoPorGTIN(int empresaID, string codigo)
        {
            // Matches when any of the product's ItemGTIN rows has the given Codigo. Include loads
            // the whole ItemGTIN collection with the item, so the caller gets every GTIN code of
            // the product, not only the matched one.
            return context.Item.Include(x => x.ItemGTIN).AsNoTracking().Where(f => f.EmpresaID == empresaID && f.ItemGTIN.Any(r => r.Codigo == codigo) && f.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && f.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).FirstOrDefault();
        }

        public List<Item> ObterProdutoPorDescricao(int empresaID, string descricao)
        {
            // Lowercasing both sides makes this a case-insensitive substring match, so "arroz"
            // finds "Arroz Tipo 1". There is no Ativo test, no ordering and no row limit.
            return context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaID && w.Nome.ToLower().Contains(descricao.ToLower()) && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).ToList();
        }

        public List<Item> ObterProdutoPorDescricaoOuCodigo(int empresaID, string descricao)
        {
            // A row passes on an exact Codigo match or on a case-insensitive name substring. A
            // product matching both ways still appears once, because the filter runs over item
            // rows.
            return context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaID && (w.Codigo == descricao || w.Nome.ToLower().Contains(descricao.ToLower())) && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).ToList();
        }

        public List<Item> ObterProdutoPorDescricaoOuCodigoEstabelecimento(int empresaID, string descricao, long estabelecimentoId)
        {
            // Adds the establishment rule to ObterProdutoPorDescricaoOuCodigo: products without
            // ItemEstabelecimento rows match every estabelecimentoId.
            return context.Item.AsNoTracking().Where(w => w.EmpresaID == empresaID && (w.Codigo == descricao || w.Nome.ToLower().Contains(descricao.ToLower())) && w.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal
            && (!w.ItemEstabelecimento.Any() || w.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).ToList();
        }

        public IList<Item> ObterTodosProdutosAtivos(int empresaID)
        {
            // Returns tracked entities sorted by Nome, covering every active normal-status product
            // of the company.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && x.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).OrderBy(o => o.Nome).ToList();
        }

        public IList<Item> ObterTodosProdutosAtivosPorEstabelecimento(int empresaID, long estabelecimentoId)
        {
            // Same listing restricted by the establishment rule, so products without
            // ItemEstabelecimento rows are included for any estabelecimentoId.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && x.Status == (byte)Enumerador.Geral.StatusCadastro.Normal
            && (!x.ItemEstabelecimento.Any() || x.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))
            ).OrderBy(o => o.Nome).ToList();
        }

        public IList<Item> ObterTodosProdutosAtivosEDisponivelParaVendaEFracionado(int empresaID)
        {
            // Requires both QuantidadeFracionada and DisponivelParaVenda, on top of Ativo,
            // ItemTipo Produto and status Normal.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.QuantidadeFracionada && x.DisponivelParaVenda && x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && x.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).ToList();
        }

        public IList<Item> ObterTodosProdutosAtivosEDisponivelParaVenda(int empresaID)
        {
            // Same as the method above without the QuantidadeFracionada condition.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.DisponivelParaVenda && x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && x.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).ToList();
        }

        public IList<Item> ObterTodosProdutosAtivosSemInsumoSemComposicao(int empresaID)
        {
            // Excludes the Insumo and Composicao product kinds. StatusCadastro is not tested here,
            // so items of any status pass as long as they are active.
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && x.ProdutoTipo != (byte)Enumerador.Movimentacao.ProdutoTipo.Insumo && x.ProdutoTipo != (byte)Enumerador.Movimentacao.ProdutoTipo.Composicao).ToList();
        }

        public IList<Item> ObterTodosProdutosAtivosMovimentaEstoque(int empresaID)
        {
            // Local list of accepted ProdutoTipo byte values. EF translates Contains on a local
            // list into a SQL IN test on ProdutoTipo, so only items whose kind is in the list are
            // returned.
            List<byte> tipos = new List<byte> { (byte)Enumerador.Movimentacao.ProdutoTipo.Insumo, (byte)Enumerador.Movimentacao.ProdutoTipo.Composicao, (byte)Enumerador.Movimentacao.ProdutoTipo.Producao, (byte)Enumerador.Movimentacao.ProdutoTipo.Normal, (byte)Enumerador.Movimentacao.ProdutoTipo.SorteioBrinde, (byte)Enumerador.Movimentacao.ProdutoTipo.Normal, (byte)Enumerador.Movimentacao.ProdutoTipo.Devolucao };
            return context.Item.Where(x => x.EmpresaID == empresaID && x.Ativo && x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto && tipos.Contains(x.ProdutoTipo)).ToList();
        }

        public IList<ComboBoxGrandeID> ObterTodosProdutosAtivosBeneficiamentoProducaoComboBox(int empresaID)
        {
            // Keeps only the Normal and Producao kinds. Projecting into ComboBoxGrandeID inside
            // the query reads just ID, Codigo, Nome and ProdutoTipo. The display text joins code
            // and name, so Codigo "123" and Nome "Arroz" give "123 - Arroz", and sorting by that
            // text orders mostly by code.
            return (context.Item.AsNoTracking()
                    .Where(x => x.EmpresaID == empresaID && x.Ativo && x.Status == (byte)Enumerador.Geral.StatusCadastro.Normal &&
                                x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto &&
                                (x.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Normal || x.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao))
                    .Select(s => new ComboBoxGrandeID
                    {
                        id = s.ID,
                        nome = s.Codigo + " - " + s.Nome,
                        ProdutoTipo = s.ProdutoTipo
                    }).OrderBy(o => o.nome)).ToList();
        }

        public IList<ComboBoxGrandeID> ObterTodosProdutosAtivosBeneficiamentoProducaoComboBox(int empresaID, long estabelecimentoId)
        {
            // Same selection as the company-wide overload plus the establishment rule. It also
            // fills codigo, which the other overload leaves unset.
            return (context.Item.AsNoTracking()
                .Where(x => x.EmpresaID == empresaID && x.Ativo && x.Status == (byte)Enumerador.Geral.StatusCadastro.Normal &&
                            x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto &&
                            (x.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Normal || x.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao)
                            && (!x.ItemEstabelecimento.Any() || x.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .Select(s => new ComboBoxGrandeID
                {
                    id = s.ID,
                    nome = s.Codigo + " - " + s.Nome,
                    codigo = s.Codigo,
                    ProdutoTipo = s.ProdutoTipo
                }).OrderBy(o => o.nome)).ToList();
        }

        public IList<ComboBoxGrandeID> ObterTodosProdutosAtivosProducaoComboBox(int empresaID, long estabelecimentoId)
        {
            // Narrows the combo to the Producao kind only, still applying the establishment rule
            // and the "code - name" display text.
            return (context.Item.AsNoTracking()
                .Where(x => x.EmpresaID == empresaID && x.Ativo && x.Status == (byte)Enumerador.Geral.StatusCadastro.Normal &&
                            x.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto &&
                            x.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao
                            && (!x.ItemEstabelecimento.Any() || x.ItemEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .Select(s => new ComboBoxGrandeID
                {
                    id = s.ID,
                    nome = s.Codigo + " - " + s.Nome,
                    codigo = s.Codigo,
                    ProdutoTipo = s.ProdutoTipo
                }).OrderBy(o => o.nome)).ToList();
        }
    }
}
