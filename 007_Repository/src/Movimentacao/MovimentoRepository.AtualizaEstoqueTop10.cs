/*
 * Adjusts the stock counts held on a product's tracked entities when a movement line is added or
 * edited, and ranks the products with the highest line values across a set of movements. The stock
 * method picks a path by product kind: plain sector stock, grade cells, lots, or the components of
 * a Kit-like product. For an edit it works on the difference between itemEntity, the saved copy of
 * the line, and the new quantity. It changes the product's stock collections, the line's child
 * collections and the context's lot set in memory and calls no save, so the caller must persist
 * the context afterwards. A failed check throws a plain exception, and changes made to earlier
 * cells or lots in the same loop stay applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Microsoft.Owin;
using Models.Financeiro;
using Models.Movimentacao;
using Repository.Seguranca;
using ViewModels.Movimentacao;
using Newtonsoft.Json;
using Models;
using Models.Seguranca;
using Business.Movimentacao;
using System.Data.SqlClient;
using ViewModels.Financeiro;
using Enumerador;
using ViewModels;
using System.Transactions;

namespace Repository.Movimentacao
{
	public partial class MovimentoRepository : GenericRepository<Movimento>
    {


        /// <summary>
        /// Takes a line's quantity out of the product's stock, either in full for a new line or as
        /// the change against itemEntity.Qde for an edit. venderSemEstoque decides whether missing
        /// or short stock throws or lets counts go negative.
        /// </summary>
        private void AtualizaEstoqueDesativar(bool novoRegistro, decimal qtde, Movimento movimento, Item produto, MovimentoItem item, MovimentoItem itemEntity, Usuario usuario, bool venderSemEstoque = true)
        {
            // Only items whose Tipo is the product kind carry stock; any other Tipo skips
            // everything and the method changes nothing.
            if (produto.Tipo == (int)Enumerador.Movimentacao.ItemTipo.Produto)
            {
                EstoqueRepository _estoqueRepository = new EstoqueRepository(context);
                // A new line deducts its full quantity; the else branch handles an edit and
                // deducts only the difference from the saved line.
                if (novoRegistro)
                {
                    // Plain and Farmacia products keep one ItemEstoque row per sector, so only
                    // that row changes.
                    if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Produto || produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Farmacia)
                    {
                        // A line with no sector moves no stock.
                        if (item.SetorID != null)
                        {
                            // The stock row is matched by sector alone, not by establishment.
                            var estoque = produto.ItemEstoque.FirstOrDefault(x => x.SetorID == item.SetorID.Value);
                            // With no row yet for the sector, the sale is either refused or the
                            // row is opened already negative.
                            if (estoque == null)
                            {
                                if (!venderSemEstoque)
                                    throw new Exception(String.Format("Produto {0} sem estoque, atualmente é zero", produto.Nome));

                                // Qtde and Qtde1 start equal at minus the quantity, so selling 3
                                // with no row leaves -3 in each.
                                estoque = new ItemEstoque()
                                {
                                    Inclusao = DateTime.Now,
                                    Edicao = DateTime.Now,
                                    GUID = Guid.NewGuid(),
                                    Qtde = -qtde,
                                    Qtde1 = -qtde,
                                    EstabelecimentoID = usuario.EstabelecimentoID,
                                    SetorID = item.SetorID.Value,
                                    ItemID = produto.ID
                                };

                                // The new row is reached only through the product's collection;
                                // nothing here adds it to the context directly.
                                produto.ItemEstoque.Add(estoque);
                            }
                            else
                            {
                                // When selling without stock is off, stock must cover the whole
                                // quantity: with 2 in stock and 3 sold this throws before anything
                                // changes.
                                if (!venderSemEstoque && estoque.Qtde < qtde)
                                    throw new Exception(String.Format("Produto {0} sem estoque, atualmente é : {1}", produto.Nome, estoque.Qtde.ToString("N")));

                                // Both counters drop by the same amount, so their difference is
                                // kept.
                                estoque.Qtde -= qtde;
                                estoque.Qtde1 -= qtde;
                            }
                        }

                        // A plain product has no lot, grade or composition detail, so any such
                        // rows sent with the line are dropped; ToList copies first so removing
                        // does not disturb the loop.
                        foreach (var x in item.MovimentoItemLote.ToList())
                        {
                            item.MovimentoItemLote.Remove(x);
                        }
                        foreach (var x in item.MovimentoItemGrade.ToList())
                        {
                            item.MovimentoItemGrade.Remove(x);
                        }
                        foreach (var x in item.MovimentoItemComposicao.ToList())
                        {
                            item.MovimentoItemComposicao.Remove(x);
                        }
                    }
                    else if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Grade)
                    {

                        // Empty grade cells are removed first so they neither count toward the
                        // total nor create stock cells.
                        foreach (var zeroQtde in item.MovimentoItemGrade.Where(x => x.Qtde == 0m).ToList())
                        {
                            item.MovimentoItemGrade.Remove(zeroQtde);
                        }

                        decimal qtdeGrade = item.MovimentoItemGrade.Sum(x => x.Qtde);

                        // If every cell was zero, none remain and the line is rejected.
                        if (qtdeGrade == 0)
                            throw new Exception(String.Format("Produto {0} é do tipo grade, coloque a quantidade de cada grade", produto.Nome));

                        // The cells must add up to the line quantity: cells of 2 and 1 pass for a
                        // line of 3, while a line of 4 throws with both totals in the message.
                        if (qtde != qtdeGrade)
                            throw new Exception(String.Format("Produto {0} está com a quantidade {1} e a grade deste produto está com {2}", produto.Nome, qtde.ToString("N"), qtdeGrade.ToString("N")));

                        foreach (var itemGrade in item.MovimentoItemGrade)
                        {
                            // A stock cell is identified by row, column, the movement's
                            // establishment and the line's sector; the line must have a sector
                            // here, since SetorID.Value is read.
                            var grade = produto.ItemGrade.FirstOrDefault(x => x.LinhaID == itemGrade.LinhaID && x.ColunaID == itemGrade.ColunaID && x.EstabelecimentoID == movimento.EstabelecimentoID && x.SetorID == item.SetorID.Value);
                            if (grade == null)
                            {
                                // A missing cell is created only if both the row and the column
                                // exist among the product's grade items.
                                var linha = produto.Grade.GradeItem.FirstOrDefault(x => x.ID == itemGrade.LinhaID);
                                var coluna = produto.Grade.GradeItem.FirstOrDefault(x => x.ID == itemGrade.ColunaID);

                                if (linha == null || coluna == null)
                                    throw new Exception(String.Format("Grade do Produto {0} não encontrada", produto.Nome));

                                // The new cell starts at minus the cell amount and is stamped with
                                // the user's establishment.
                                grade = new ItemGrade()
                                {
                                    Inclusao = DateTime.Now,
                                    Edicao = DateTime.Now,
                                    GUID = Guid.NewGuid(),
                                    ColunaID = itemGrade.ColunaID,
                                    LinhaID = itemGrade.LinhaID,
                                    EstabelecimentoID = usuario.EstabelecimentoID,
                                    Qtde = -itemGrade.Qtde,
                                    SetorID = item.SetorID.Value
                                };
                                produto.ItemGrade.Add(grade);
                            }
                            else
                            {
                                // An existing cell simply drops by the cell amount, with no
                                // sufficiency check.
                                grade.Qtde = (grade.Qtde - itemGrade.Qtde);
                            }
                        }

                        // Grade products keep their grade detail but lose any lot or composition
                        // rows.
                        foreach (var x in item.MovimentoItemLote.ToList())
                        {
                            item.MovimentoItemLote.Remove(x);
                        }
                        foreach (var x in item.MovimentoItemComposicao.ToList())
                        {
                            item.MovimentoItemComposicao.Remove(x);
                        }
                    }
                    else if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Lote)
                    {

                        // Zero-quantity lots are dropped before the total is checked, as on the
                        // grade path.
                        foreach (var zeroQtde in item.MovimentoItemLote.Where(x => x.Qtde == 0m).ToList())
                        {
                            item.MovimentoItemLote.Remove(zeroQtde);
                        }

                        decimal qtdeLote = item.MovimentoItemLote.Sum(x => x.Qtde);

                        if (qtdeLote == 0)
                            throw new Exception(String.Format("Produto {0} é do tipo lote, coloque a quantidade de cada lote", produto.Nome));

                        // The lot quantities must add up to the line quantity, just as grade cells
                        // must.
                        if (qtde != qtdeLote)
                            throw new Exception(String.Format("Produto {0} está com a quantidade {1} e os lotes deste produto está com {2}", produto.Nome, qtde.ToString("N"), qtdeLote.ToString("N")));

                        foreach (var itemLote in item.MovimentoItemLote)
                        {
                            // On a new line every lot must already exist for the movement's
                            // establishment and the line's sector; lots are never created on this
                            // path, so an unknown lot throws.
                            var lote = produto.ItemLote.FirstOrDefault(x => x.Lote == itemLote.Lote && x.EstabelecimentoID == movimento.EstabelecimentoID && x.SetorID == item.SetorID.Value);
                            if (lote == null)
                            {
                                throw new Exception(String.Format("Lote {0} do Produto {1} não encontrado", itemLote.Lote, produto.Nome));
                            }
                            else
                            {
                                // Lot stock is lowered without a sufficiency check, whatever
                                // venderSemEstoque is.
                                lote.Qtde = lote.Qtde - itemLote.Qtde;
                            }
                        }

                        // Lot products keep their lots but lose grade and composition rows.
                        foreach (var x in item.MovimentoItemGrade.ToList())
                        {
                            item.MovimentoItemGrade.Remove(x);
                        }
                        foreach (var x in item.MovimentoItemComposicao.ToList())
                        {
                            item.MovimentoItemComposicao.Remove(x);
                        }
                    }
                    #region COMPOSIÇÃO

                    // Kit, Servico and PlanoFunerario products hold no stock of their own; each
                    // component's stock is lowered instead.
                    if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Kit ||
                        produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Servico ||
                        produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.PlanoFunerario)
                    {
                        //Composição de produtos
                        foreach (var item2 in produto.ItemComposicao)
                        {
                            // Components whose per-unit Qtde is zero or negative are skipped.
                            if (item2.Qtde > 0)
                            {
                                // The component amount is the line quantity times the per-unit
                                // count: 3 kits of a component used twice take 6.
                                decimal qtde2 = qtde * item2.Qtde;

                                // The component's stock row is found by the line's sector, which
                                // must be set.
                                var estoqueComposicao = item2.Produto.ItemEstoque.FirstOrDefault(x => x.SetorID == item.SetorID.Value);

                                if (estoqueComposicao == null)
                                {
                                    if (!venderSemEstoque)
                                        throw new Exception(String.Format("Kit => Produto {0} sem estoque, atualmente é zero", item2.Produto.Nome));

                                    // A missing component row is opened at minus the component
                                    // amount and added to the component's own collection.
                                    estoqueComposicao = new ItemEstoque()
                                    {
                                        Inclusao = DateTime.Now,
                                        Edicao = DateTime.Now,
                                        GUID = Guid.NewGuid(),
                                        Qtde = -qtde2,
                                        Qtde1 = -qtde2,
                                        EstabelecimentoID = usuario.EstabelecimentoID,
                                        SetorID = item.SetorID.Value,
                                        ItemID = produto.ID
                                    };

                                    item2.Produto.ItemEstoque.Add(estoqueComposicao);
                                }
                                else
                                {
                                    // Sufficiency is checked against the component amount, not
                                    // against the line quantity.
                                    if (!venderSemEstoque && estoqueComposicao.Qtde < qtde2)
                                        throw new Exception(String.Format("Kit => Produto {0} sem estoque, atualmente é : {1}", item2.Produto.Nome, estoqueComposicao.Qtde.ToString("N")));

                                    estoqueComposicao.Qtde -= qtde2;
                                    estoqueComposicao.Qtde1 -= qtde2;
                                }
                            }
                        }

                        // Composition rows on the line are kept here; only lot and grade rows are
                        // removed.
                        foreach (var x in item.MovimentoItemLote.ToList())
                        {
                            item.MovimentoItemLote.Remove(x);
                        }
                        foreach (var x in item.MovimentoItemGrade.ToList())
                        {
                            item.MovimentoItemGrade.Remove(x);
                        }
                    }

                    #endregion

                }
                else
                {
                    // qtdeSaida is the change from the saved line: saved 5 and now 8 gives 3 more
                    // out, saved 5 and now 2 gives -3 with stock coming back. With no saved line
                    // it is the whole quantity.
                    decimal qtdeSaida = qtde;
                    if (itemEntity != null && qtde != itemEntity.Qde)
                        qtdeSaida = qtde - itemEntity.Qde;

                    // An unchanged quantity returns here for every product kind, so a grade or lot
                    // split altered without changing the total moves no stock.
                    if (itemEntity != null)
                    {
                        if (itemEntity.Qde == qtde) //DEIXAR SE NÃO ELE DERRUBA O ESTOQUE
                            return;
                    }

                    // Plain and Farmacia products apply the change to their sector row.
                    if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Produto || produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Farmacia)
                    {
                        // The line must carry a sector on this path, since SetorID.Value is read.
                        var estoque = produto.ItemEstoque.FirstOrDefault(x => x.SetorID == item.SetorID.Value);
                        if (estoque == null)
                        {
                            if (!venderSemEstoque)
                                throw new Exception(String.Format("Produto {0} sem estoque, atualmente é zero", produto.Nome));

                            // With no stock row for this sector, the row is created at minus the
                            // difference, as the new-item path starts at minus the quantity. This
                            // branch is only reached when selling without stock is allowed.
                            estoque = new ItemEstoque()
                            {
                                Inclusao = DateTime.Now,
                                Edicao = DateTime.Now,
                                GUID = Guid.NewGuid(),
                                Qtde = -qtdeSaida,
                                Qtde1 = -qtdeSaida,
                                EstabelecimentoID = usuario.EstabelecimentoID,
                                SetorID = item.SetorID.Value,
                                ItemID = produto.ID
                            };

                            produto.ItemEstoque.Add(estoque);
                        }
                        else
                        {
                            // A negative change returns stock: saved 5 and now 2 adds 3 back.
                            // qtdeSaida is below zero only when the saved quantity is larger, so
                            // the first inner branch is the one taken.
                            if (qtdeSaida < 0 && itemEntity != null)
                            {
                                if (itemEntity.Qde > qtde)
                                {
                                    estoque.Qtde += itemEntity.Qde - qtde;
                                    estoque.Qtde1 += itemEntity.Qde - qtde;
                                }
                                else
                                {
                                    estoque.Qtde -= qtde - itemEntity.Qde;
                                    estoque.Qtde1 -= qtde - itemEntity.Qde;
                                }
                            }
                            else if (itemEntity == null || itemEntity.Qde != qtde)
                            {
                                // Otherwise the positive change, or the whole quantity when there
                                // is no saved line, is taken out.
                                estoque.Qtde -= qtdeSaida;
                                estoque.Qtde1 -= qtdeSaida;
                            }

                            // Here the check comes after the change: the resulting count must not
                            // fall below zero when selling without stock is off.
                            if (!venderSemEstoque && estoque.Qtde < 0)
                                throw new Exception(String.Format("Produto {0} sem estoque, atualmente é : {1}", produto.Nome, estoque.Qtde.ToString("N")));
                        }

                        // As on the new-line path, lot and grade rows are removed and composition
                        // rows are left.
                        foreach (var x in item.MovimentoItemLote.ToList())
                        {
                            item.MovimentoItemLote.Remove(x);
                        }
                        foreach (var x in item.MovimentoItemGrade.ToList())
                        {
                            item.MovimentoItemGrade.Remove(x);
                        }
                    }
                    else if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Grade)
                    {
                        // The grade cells are cleaned and checked against the line quantity
                        // exactly as for a new line.
                        foreach (var zeroQtde in item.MovimentoItemGrade.Where(x => x.Qtde == 0m).ToList())
                        {
                            item.MovimentoItemGrade.Remove(zeroQtde);
                        }

                        decimal qtdeGrade = item.MovimentoItemGrade.Sum(x => x.Qtde);

                        if (qtdeGrade == 0)
                            throw new Exception(String.Format("Produto {0} é do tipo grade, coloque a quantidade de cada grade", produto.Nome));

                        if (qtde != qtdeGrade)
                            throw new Exception(String.Format("Produto {0} está com a quantidade {1} e a grade deste produto está com {2}", produto.Nome, qtde.ToString("N"), qtdeGrade.ToString("N")));

                        foreach (var itemGrade in item.MovimentoItemGrade)
                        {
                            // On an edit every cell must already exist in stock; unlike a new
                            // line, a missing cell throws instead of being created.
                            var grade = produto.ItemGrade.FirstOrDefault(x => x.LinhaID == itemGrade.LinhaID && x.ColunaID == itemGrade.ColunaID && x.EstabelecimentoID == movimento.EstabelecimentoID && x.SetorID == item.SetorID.Value);
                            if (grade == null)
                                throw new Exception(String.Format("Grade do Produto {0} não encontrada", produto.Nome));
                            else
                            {
                                if (itemEntity != null)
                                {
                                    // The saved cell is matched by row, column and item, and only
                                    // the difference between saved and new amounts is applied.
                                    var itemGradeOriginal = itemEntity.MovimentoItemGrade.FirstOrDefault(x => x.ColunaID == grade.ColunaID && x.LinhaID == grade.LinhaID && x.MovimentoItem.ItemID == produto.ID);
                                    if (itemGradeOriginal != null)
                                    {
                                        // Saved 4 and now 1 returns 3 to the cell; saved 1 and now
                                        // 4 takes 3 more. A cell with no saved counterpart changes
                                        // nothing.
                                        if (itemGradeOriginal.Qtde > itemGrade.Qtde)
                                            grade.Qtde += (itemGradeOriginal.Qtde - itemGrade.Qtde);
                                        else
                                            grade.Qtde -= (itemGrade.Qtde - itemGradeOriginal.Qtde);
                                    }
                                }
                                else
                                {
                                    // With no saved item, each cell's own quantity comes out of
                                    // that cell.
                                    grade.Qtde -= itemGrade.Qtde;
                                }
                            }
                        }


                        // Grade products lose their lot rows here; composition rows are left.
                        foreach (var x in item.MovimentoItemLote.ToList())
                        {
                            item.MovimentoItemLote.Remove(x);
                        }
                    }
                    else if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Lote)
                    {

                        // Lots taken off the line since it was saved are deleted before the
                        // current lots are counted.
                        if (itemEntity != null)
                        {
                            // Walking backwards keeps the remaining indexes valid if removing from
                            // the context also shrinks the saved collection.
                            for (var i = (itemEntity.MovimentoItemLote.Count - 1); i >= 0; i--)
                            {
                                // A saved lot counts as removed when no current lot has its ID.
                                if (item.MovimentoItemLote.All(x => x.ID != itemEntity.MovimentoItemLote.ElementAt(i).ID))
                                {
                                    // The product lot tied to this line through MovimentoItemID,
                                    // if any, is taken off the product.
                                    var lote = produto.ItemLote.FirstOrDefault(x => x.MovimentoItemID == item.ID);
                                    if (lote != null)
                                    {
                                        produto.ItemLote.Remove(lote);
                                    }
                                    // The saved lot row is marked for deletion in the context.
                                    context.MovimentoItemLote.Remove(itemEntity.MovimentoItemLote.ElementAt(i));
                                }
                            }
                        }

                        // Zero-quantity lots are not removed on this path; the total must still be
                        // non-zero and equal the line quantity.
                        decimal qtdeLote = item.MovimentoItemLote.Sum(x => x.Qtde);

                        if (qtdeLote == 0)
                            throw new Exception(String.Format("Produto {0} é do tipo lote, coloque a quantidade de cada lote", produto.Nome));

                        if (qtde != qtdeLote)
                            throw new Exception(String.Format("Produto {0} está com a quantidade {1} e os lotes deste produto está com {2}", produto.Nome, qtde.ToString("N"), qtdeLote.ToString("N")));

                        foreach (var itemLote in item.MovimentoItemLote)
                        {
                            // Product lots are matched by lot code, manufacture date and item,
                            // without establishment or sector.
                            var lote = produto.ItemLote.FirstOrDefault(x => x.Lote == itemLote.Lote && x.Fabricacao == itemLote.Fabricacao && x.ItemID == itemLote.MovimentoItem.ItemID);
                            if (lote == null)
                            {
                                // An unknown lot is created holding the lot quantity as a positive
                                // count.
                                lote = new ItemLote()
                                {
                                    Inclusao = DateTime.Now,
                                    Edicao = DateTime.Now,
                                    GUID = Guid.NewGuid(),
                                    DataVencimento = itemLote.DataVencimento,
                                    EstabelecimentoID = usuario.EstabelecimentoID,
                                    Lote = itemLote.Lote,
                                    Fabricacao = itemLote.Fabricacao,
                                    Serie = itemLote.Serie,
                                    Qtde = itemLote.Qtde
                                };
                                produto.ItemLote.Add(lote);
                            }
                            else
                            {
                                // For an existing lot on an edit, only the difference from the
                                // saved lot row is applied: saved 10 and now 7 adds 3 back, saved
                                // 7 and now 10 takes 3 more.
                                if (itemEntity != null)
                                {
                                    var itemOriginal = itemEntity.MovimentoItemLote.FirstOrDefault(x => x.Lote == itemLote.Lote && x.Fabricacao == itemLote.Fabricacao && x.MovimentoItem.ItemID == itemLote.MovimentoItem.ItemID);
                                    if (itemOriginal != null)
                                    {
                                        if (itemOriginal.Qtde > itemLote.Qtde)
                                            lote.Qtde += itemOriginal.Qtde - itemLote.Qtde;
                                        else
                                            lote.Qtde -= itemLote.Qtde - itemOriginal.Qtde;
                                    }
                                }
                                else
                                {
                                    // With no saved line the whole lot amount is deducted.
                                    lote.Qtde -= itemLote.Qtde;
                                }
                            }
                        }

                        // Lot products lose grade rows here; composition rows are left.
                        foreach (var x in item.MovimentoItemGrade.ToList())
                        {
                            item.MovimentoItemGrade.Remove(x);
                        }
                    }
                    #region COMPOSIÇÃO

                    // On an edit each component's stock moves by the change in kit count times its
                    // per-unit count.
                    if (produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Kit ||
                        produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Servico ||
                        produto.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.PlanoFunerario)
                    {
                        //Composição de produtos
                        foreach (var item2 in produto.ItemComposicao)
                        {
                            if (item2.Qtde > 0)
                            {
                                // Recomputed from the saved quantity for each component; with the
                                // early return above it matches the value already in qtdeSaida.
                                if (itemEntity != null)
                                    qtdeSaida = qtde - itemEntity.Qde;

                                var estoqueComposicao = item2.Produto.ItemEstoque.FirstOrDefault(x => x.SetorID == item.SetorID.Value);
                                if (estoqueComposicao == null)
                                {
                                    if (!venderSemEstoque)
                                        throw new Exception(String.Format("Kit => Produto {0} sem estoque, atualmente é zero", produto.Nome));

                                    // A missing component row opens at minus the change times the
                                    // per-unit count: 2 more kits of a component used 3 times
                                    // gives -6.
                                    estoqueComposicao = new ItemEstoque()
                                    {
                                        Inclusao = DateTime.Now,
                                        Edicao = DateTime.Now,
                                        GUID = Guid.NewGuid(),
                                        Qtde = -(qtdeSaida * item2.Qtde),
                                        Qtde1 = -(qtdeSaida * item2.Qtde),
                                        EstabelecimentoID = usuario.EstabelecimentoID,
                                        SetorID = item.SetorID.Value,
                                        ItemID = produto.ID
                                    };

                                    item2.Produto.ItemEstoque.Add(estoqueComposicao);
                                }
                                else
                                {

                                    // A negative change gives stock back: saved 5 kits, now 2, at
                                    // 3 per kit returns 9.
                                    if (qtdeSaida < 0 && itemEntity != null)
                                    {
                                        if (itemEntity.Qde > item.Qde)
                                        {
                                            estoqueComposicao.Qtde += (itemEntity.Qde - qtde) * item2.Qtde;
                                            estoqueComposicao.Qtde1 += (itemEntity.Qde - qtde) * item2.Qtde;
                                        }
                                        else
                                        {
                                            estoqueComposicao.Qtde -= (qtde - itemEntity.Qde) * item2.Qtde;
                                            estoqueComposicao.Qtde1 -= (qtde - itemEntity.Qde) * item2.Qtde;
                                        }
                                    }
                                    else if (itemEntity == null || itemEntity.Qde != qtde)
                                    {
                                        // Otherwise the positive change times the per-unit count
                                        // is taken out: saved 2, now 5, at 3 per kit removes 9.
                                        estoqueComposicao.Qtde -= qtdeSaida * item2.Qtde;
                                        estoqueComposicao.Qtde1 -= qtdeSaida * item2.Qtde;
                                    }

                                    // As for plain products, the check applies to the resulting
                                    // component count.
                                    if (!venderSemEstoque && estoqueComposicao.Qtde < 0)
                                        throw new Exception(String.Format("Kit => Produto {0} sem estoque, atualmente é : {1}", produto.Nome, estoqueComposicao.Qtde.ToString("N")));
                                }
                            }
                        }
                    }

                    #endregion
                }
            }
        }

        /// <summary>
        /// Ranks products by the summed value of their lines over the given movements and returns
        /// at most ten, highest first.
        /// </summary>
        public List<GestaoCaixaTop10ProdutosViewModel> GetTop10Produtos(List<long> movimentoIds)
		{
            // An empty list returns early, since an IN clause with nothing inside is not valid
            // SQL.
            if (!movimentoIds.Any())
                return new List<GestaoCaixaTop10ProdutosViewModel>();

			// The ids are long values, so the joined text holds only digits, minus signs and
			// commas.
			string movimentoIdsStr = string.Join(",", movimentoIds);

			// Grouping by item ID as well as name keeps two items sharing a name apart; TOP 10
			// with ORDER BY keeps the ten largest totals, and ties at the cut are not ordered
			// further.
			string sql = $@"
                                                    SELECT 
	                                                    TOP 10                
	                                                    I.Nome Produto,	            
	                                                    SUM(MI.ValorTotal) ValorTotal
                                                    FROM
	                                                    Movimentacao.MovimentoItem MI
	                                                    INNER JOIN Movimentacao.Item I ON MI.ItemID = I.ID	           
                                                    WHERE
	                                                    MI.MovimentoID IN ({movimentoIdsStr})
                                                    GROUP BY i.id, I.Nome
                                                    ORDER BY SUM(MI.ValorTotal) DESC";

			// Columns Produto and ValorTotal are mapped by name onto the view model's properties,
			// and ToList runs the query at once.
			return context.Database.SqlQuery<GestaoCaixaTop10ProdutosViewModel>(sql).ToList();
		}
	}
}
