/*
 * Reads and writes stock data for the Estoque entity: movement rows in context.Estoque and
 * per-sector running balances kept in each Item's ItemEstoque collection. AtualizaEstoqueProduto
 * changes those balances in memory and AtualizaEstoque appends movement rows. Both recurse from
 * kits and services into their component items with multiplied quantities, and neither calls
 * SaveChanges, so the caller must save the shared context afterwards. For sale checks,
 * ValidaEstoqueItens sums requested quantities per key, EntraEmProdutoComposicaoKit and
 * ValidaEstoqueComposicaoMontagemKit flatten kits into component requests, and ValidaEstoque
 * compares requests with stock rows such as those from GetConsultaEstoque. The report methods
 * build SQL text with string.Format, run it through Database.SqlQuery and, for purchase and
 * replenishment, work out suggested quantities in memory.
 */
using Dapper;
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Estoque;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Estoque;

namespace Repository.Movimentacao
{
    using Estoque = Models.Movimentacao.Estoque;

    /// <summary>
    /// Because of the alias declared just above, Estoque in this class means the
    /// Models.Movimentacao.Estoque entity, even though the Repository.Estoque namespace is also
    /// imported. Every method works through the inherited context field, so all additions and
    /// balance edits made here land in the same unit of work the caller later saves.
    /// </summary>
    public class EstoqueRepository : GenericRepository<Estoque>
    {
        /// <summary>
        /// The context given here is the one every query and Add in this class uses, so it must be
        /// the same context the caller saves after calling the update methods.
        /// </summary>
        public EstoqueRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns movement rows of one company whose emission falls between inicio and fim, both
        /// ends included. A produtoId of 0 means every item and an empty setoresId means every
        /// sector, while estabelecimentosId is always applied, so an empty establishment list
        /// matches nothing.
        /// </summary>
        public IEnumerable<Estoque> GetPeriodoPorEmissaoPorEstabelecimento(DateTime inicio, DateTime fim, int empresaId, IEnumerable<long> estabelecimentosId, long produtoId, List<long> setoresId)
        {
            // The query is deferred and untracked: it runs only when the caller enumerates the
            // result, once per enumeration, and edits to the returned entities are not saved by
            // the context.
            return context.Estoque.AsNoTracking().Where(w => w.EmpresaID == empresaId && (produtoId == 0 || w.ItemID == produtoId) && (!setoresId.Any() || setoresId.Contains(w.SetorID)) && estabelecimentosId.Contains(w.EstabelecimentoID) && w.Emissao.CompareTo(inicio) >= 0 && w.Emissao.CompareTo(fim) <= 0);
        }

        /// <summary>
        /// Loads every movement row of the item within the company, across all establishments and
        /// sectors, as tracked entities, so changes to them are saved with the context.
        /// </summary>
        public List<Estoque> GetPorProduto(long produtoId, int empresaId)
        {
            return context.Estoque.Where(x => x.EmpresaID == empresaId && x.ItemID == produtoId).ToList();
        }

        /// <summary>
        /// Returns the tracked movement rows that belong to one balance (BalancoID) in one
        /// establishment of the company.
        /// </summary>
        public List<Estoque> GetPorBalanco(long balancoId, int empresaId, long estabelecimentoId)
        {
            return context.Estoque.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.BalancoID == balancoId).ToList();
        }

        /// <summary>
        /// Returns the tracked movement rows tied to one stock transfer in one establishment; the
        /// parameter name is used as it stands.
        /// </summary>
        public List<Estoque> GetPorTransferencia(long trnasferenciaId, int empresaId, long estabelecimentoId)
        {
            return context.Estoque.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.TransferenciaEstoqueID == trnasferenciaId).ToList();
        }

        /// <summary>
        /// Returns the tracked movement rows of one item in one establishment and sector whose
        /// emission lies in the inclusive range, sorted by emission date from oldest to newest.
        /// </summary>
        public List<Estoque> ObterTodosPorEstabelecimentoSetorProduto(int empresaId, long estabelecimentoId, long setorId, long itemId, DateTime inicio, DateTime fim)
        {
            return context.Estoque.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.SetorID == setorId && w.ItemID == itemId && w.Emissao.CompareTo(inicio) >= 0 && w.Emissao.CompareTo(fim) <= 0).OrderBy(o => o.Emissao).ToList();
        }

        /// <summary>
        /// Adjusts the running ItemEstoque balance of a product in memory. Only items whose Tipo
        /// equals the product item type are handled; any other item reaches the success line
        /// untouched. With NovoRegistro the whole QtdeNovo is applied; otherwise only the
        /// difference from QtdeVelho. Qtde and Qtde1 always move by the same amount. Services and
        /// kits keep no balance of their own and pass the change to their components through
        /// recursive calls, and movimentoItem adds the complement items chosen for a kit.
        /// </summary>
        public GenericResult<int> AtualizaEstoqueProduto(AtualizaEstoqueProdutoParametroViewModel parametros, Item produto, MovimentoItem movimentoItem = null)
        {
            // Success is set to true only on the success paths below; every failure path sets just
            // Message before returning.
            var result = new GenericResult<int>();
            // The try covers the recursive calls too: a component that throws is turned into a
            // failed result inside its own call, and that result is passed up through the Success
            // checks below.
            try
            {
                // Produto Venda
                if (produto.Tipo == ((int)Enumerador.Movimentacao.ItemTipo.Produto))
                {
                    // A new record applies the full QtdeNovo to the balance. An edited record
                    // applies only QtdeNovo minus QtdeVelho, so applying the same line twice as
                    // new would count it twice.
                    if (parametros.NovoRegistro)
                    {
                        // Somente para os tipos, 1 = Produto, 4 = Sementes, 8 = Semente Beneficiado, 9 = Semente Beneficiado e Tratado
                        #region                            
                        if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Produto) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Semente) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.SementeBeneficiado) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.SementeBeneficiadoTratado) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.GranelBarraDividir) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.GranelBarra))
                        {
                            //Verificando se o produto existe no estoque
                            var itemEstoque = produto.ItemEstoque.FirstOrDefault(x => x.SetorID == parametros.SetorId);
                            // The lookup matches on SetorID alone, so an existing row is reused
                            // whatever its EstabelecimentoID. When no row exists, a new one is
                            // built with the signed quantity and added to the product's collection
                            // so it is saved along with the product.
                            if (itemEstoque == null)
                            {
                                itemEstoque = new ItemEstoque();
                                itemEstoque.Inclusao = DateTime.Now;
                                itemEstoque.Edicao = DateTime.Now;
                                itemEstoque.GUID = Guid.NewGuid();

                                // Entrada seeds a positive balance and every other nature a
                                // negative one. For example, a first sale of 5 with no row gives
                                // Qtde and Qtde1 of -5. VenderSemEstoque is not consulted on this
                                // new-record path.
                                if (parametros.Natureza == PEstoqueNatureza.Entrada)
                                {
                                    itemEstoque.Qtde = parametros.QtdeNovo;
                                    itemEstoque.Qtde1 = parametros.QtdeNovo;
                                }
                                else
                                {
                                    itemEstoque.Qtde = -parametros.QtdeNovo;
                                    itemEstoque.Qtde1 = -parametros.QtdeNovo;
                                }

                                itemEstoque.EstabelecimentoID = parametros.EstabelecimentoId;
                                itemEstoque.SetorID = parametros.SetorId;
                                itemEstoque.ItemID = produto.ID;
                                produto.ItemEstoque.Add(itemEstoque);
                            }
                            else
                            {
                                // An existing balance is moved by the full new quantity, for
                                // example 10 in stock and an exit of 3 leaves 7, and an entry of 3
                                // makes 13.
                                if (parametros.Natureza == PEstoqueNatureza.Entrada)
                                {
                                    itemEstoque.Qtde += parametros.QtdeNovo;
                                    itemEstoque.Qtde1 += parametros.QtdeNovo;
                                }
                                else
                                {
                                    itemEstoque.Qtde -= parametros.QtdeNovo;
                                    itemEstoque.Qtde1 -= parametros.QtdeNovo;
                                }
                            }
                        }
                        else if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Grade))
                        {
                            // On a new record, grid (Grade) items return success without touching
                            // any ItemEstoque row.
                            result.Success = true;
                            return result;
                        }
                        else if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Lote))
                        {
                            // Lot items also return success here with no balance change; the
                            // update path below treats both of these types as a failure instead.
                            result.Success = true;
                            return result;
                        }
                        #endregion

                        #region Servico, Kit

                        // This is a separate if, not part of the chain above, because services and
                        // kits match none of the earlier product types and need their components
                        // processed instead.
                        if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Servico) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Kit) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.KitComplementar))
                        {
                            // Complement items chosen on the sale line are only expanded when
                            // movimentoItem is given; the recursive calls below pass none, so
                            // complements of a nested kit are not expanded.
                            if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.KitComplementar) && movimentoItem != null)
                            {
                                foreach (var complemento in movimentoItem.MovimentoItemComplemento)
                                {
                                    // The complement definition and its product list are loaded
                                    // untracked when the navigation properties are empty. If the
                                    // complement cannot be found, the next line throws and the
                                    // catch turns it into a failed result.
                                    var itemComplemento = complemento.ItemComplemento ?? context.ItemComplemento.AsNoTracking().FirstOrDefault(f => f.ID == complemento.ItemComplementoID);
                                    if (!itemComplemento.ItemComplementoProduto.Any())
                                    {
                                        itemComplemento.ItemComplementoProduto = context.ItemComplementoProduto.AsNoTracking().Where(f => f.ItemComplementoID == complemento.ItemComplementoID).ToList();
                                    }

                                    // Each chosen complement item adds its own stock change; an
                                    // item with zero or negative Qtde is skipped.
                                    foreach (var item in complemento.MovimentoItemComplementoItem)
                                    {
                                        if (item.Qtde > 0)
                                        {
                                            // The child parameters copy establishment, nature,
                                            // sector, the sell-without-stock flag and
                                            // NovoRegistro, so the child follows the same
                                            // new-record or edit path as its parent.
                                            var paramEstoque = new AtualizaEstoqueProdutoParametroViewModel();
                                            paramEstoque.EstabelecimentoId = parametros.EstabelecimentoId;
                                            paramEstoque.Natureza = parametros.Natureza;
                                            paramEstoque.SetorId = parametros.SetorId;
                                            paramEstoque.VenderSemEstoque = parametros.VenderSemEstoque;
                                            paramEstoque.NovoRegistro = parametros.NovoRegistro;

                                            // The matching composition entry is looked up and a
                                            // missing entry or a zero EstoqueFator is set to 1 in
                                            // memory.
                                            var composicao = itemComplemento.ItemComplementoProduto.FirstOrDefault(f => f.ItemID == item.ItemID);
                                            if (composicao == null)
                                            {
                                                composicao = new ItemComplementoProduto();
                                                composicao.EstoqueFator = 1;
                                            }
                                            else if (composicao.EstoqueFator == 0)
                                            {
                                                composicao.EstoqueFator = 1;
                                            }
                                            // The component quantity is the parent quantity times
                                            // the chosen amount; for example 2 kits with 3 units
                                            // of a complement item change that item's stock by 6.
                                            paramEstoque.QtdeNovo = parametros.QtdeNovo * item.Qtde;

                                            // The component is taken from the navigation property
                                            // or queried without AsNoTracking, so the context
                                            // tracks it and the balance change made by the
                                            // recursive call is part of the next save.
                                            var itemComposicao = item.Item ?? context.Item.FirstOrDefault(f => f.ID == item.ItemID);
                                            var r = AtualizaEstoqueProduto(paramEstoque, itemComposicao);
                                            // The first failing component stops the loop and its
                                            // message is returned. Components processed before it
                                            // keep their in-memory balance changes, since nothing
                                            // is rolled back here.
                                            if (!r.Success)
                                            {
                                                result.Message = r.Message;
                                                return result;
                                            }
                                        }

                                    }
                                }
                            }

                            // Fixed composition entries are processed for every service and kit,
                            // after any chosen complements, and only entries with a positive Qtde
                            // change stock.
                            foreach (var composicao in produto.ItemComposicao)
                            {
                                if (composicao.Qtde > 0)
                                {
                                    //Item Composicao de Item Komposicao
                                    var paramEstoque = new AtualizaEstoqueProdutoParametroViewModel();
                                    paramEstoque.EstabelecimentoId = parametros.EstabelecimentoId;
                                    paramEstoque.Natureza = parametros.Natureza;
                                    paramEstoque.NovoRegistro = parametros.NovoRegistro;
                                    // For example, a kit sold 4 times with 2 units of a component
                                    // per kit changes the component's balance by 8.
                                    paramEstoque.QtdeNovo = parametros.QtdeNovo * composicao.Qtde;
                                    paramEstoque.SetorId = parametros.SetorId;
                                    paramEstoque.VenderSemEstoque = parametros.VenderSemEstoque;

                                    // If the component cannot be found, the recursive call fails
                                    // on its null product inside its own try and returns a failed
                                    // result, which stops this loop.
                                    var produtoComposicao = composicao.Produto ?? context.Item.FirstOrDefault(f => f.ID == composicao.ProdutoID);
                                    var r = AtualizaEstoqueProduto(paramEstoque, produtoComposicao);
                                    if (!r.Success)
                                    {
                                        result.Message = r.Message;
                                        return result;
                                    }
                                }

                            }
                        }

                        #endregion
                    }
                    //atualizando estoque de item que foi alterado quantidade do 2 pedido
                    else
                    {
                        // The change to apply starts as the new quantity and becomes the
                        // difference when the two differ; for example old 4 and new 6 give 2, old
                        // 6 and new 4 give -2.
                        var qtde = parametros.QtdeNovo;

                        if (parametros.QtdeNovo != parametros.QtdeVelho)
                        {
                            qtde = parametros.QtdeNovo - parametros.QtdeVelho;
                        }

                        // An unchanged quantity needs no stock change at all, so it returns
                        // success before any product, grid, lot or kit handling, including the
                        // components of kits.
                        if (parametros.QtdeNovo == parametros.QtdeVelho)
                        {
                            result.Success = true;
                            return result;
                        }

                        if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Produto) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Semente) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.SementeBeneficiado) ||
                            produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.SementeBeneficiadoTratado) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.GranelBarraDividir) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.GranelBarra))
                        {
                            // As on the new-record path, the balance row is matched by sector
                            // only.
                            var itemEstoque = produto.ItemEstoque.FirstOrDefault(x => x.SetorID == parametros.SetorId);
                            if (itemEstoque == null)
                            {
                                // Without a balance row and without permission to sell with no
                                // stock, the edit fails whatever the nature, including an Entrada.
                                if (!parametros.VenderSemEstoque)
                                {
                                    result.Message = string.Format("Produto {0} sem estoque, atualmente é zero", produto.Nome);
                                    return result;
                                }

                                itemEstoque = new ItemEstoque();
                                itemEstoque.Inclusao = DateTime.Now;
                                itemEstoque.Edicao = DateTime.Now;
                                itemEstoque.GUID = Guid.NewGuid();

                                // A new row on this path gets the full QtdeNovo for an entry but
                                // only the negated difference for an exit; for example an exit
                                // edited from 2 to 5 starts the row at -3.
                                if (parametros.Natureza == PEstoqueNatureza.Entrada)
                                {
                                    itemEstoque.Qtde = parametros.QtdeNovo;
                                    itemEstoque.Qtde1 = parametros.QtdeNovo;
                                }
                                else
                                {
                                    itemEstoque.Qtde = -qtde;
                                    itemEstoque.Qtde1 = -qtde;

                                }

                                itemEstoque.EstabelecimentoID = parametros.EstabelecimentoId;
                                itemEstoque.SetorID = parametros.SetorId;
                                itemEstoque.ItemID = produto.ID;
                                produto.ItemEstoque.Add(itemEstoque);
                            }
                            else
                            {
                                // A negative delta means the quantity went down, so the difference
                                // is added back to the balance. For example, old 10 and new 7 add
                                // 3. A positive delta is added for an entry and taken off the
                                // balance otherwise.
                                if (qtde < 0)
                                {
                                    if (parametros.QtdeVelho > parametros.QtdeNovo)
                                    {
                                        // This branch does not look at Natureza: a line whose
                                        // quantity drops from 10 to 7 adds 3 to the balance
                                        // whether it is an entry or an exit.
                                        itemEstoque.Qtde += parametros.QtdeVelho - parametros.QtdeNovo;
                                        itemEstoque.Qtde1 += parametros.QtdeVelho - parametros.QtdeNovo;
                                    }
                                    else
                                    {
                                        itemEstoque.Qtde -= parametros.QtdeNovo - parametros.QtdeVelho;
                                        itemEstoque.Qtde1 -= parametros.QtdeNovo - parametros.QtdeVelho;
                                    }
                                }
                                else
                                {
                                    if (parametros.QtdeVelho != parametros.QtdeNovo)
                                    {
                                        // With the quantity going up, an entry edited from 5 to 8
                                        // adds 3 to the balance and an exit edited the same way
                                        // takes 3 off.
                                        if (parametros.Natureza == PEstoqueNatureza.Entrada)
                                        {
                                            itemEstoque.Qtde += qtde;
                                            itemEstoque.Qtde1 += qtde;
                                        }
                                        else
                                        {
                                            itemEstoque.Qtde -= qtde;
                                            itemEstoque.Qtde1 -= qtde;
                                        }
                                    }
                                }

                                // The balance has already been changed in memory when this check
                                // fails; for example 2 in stock and an exit raised by 5 leaves -3
                                // and returns a message showing it with the "N" number format.
                                if (!parametros.VenderSemEstoque && itemEstoque.Qtde < 0)
                                {
                                    result.Message = string.Format("Produto {0} sem estoque, atualmente é : {1}", produto.Nome, itemEstoque.Qtde.ToString("N"));
                                    return result;
                                }
                            }
                        }
                        else if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Grade))
                        {
                            // On the update path grid items fail with this message, unlike the
                            // new-record path where they succeed without change.
                            result.Message = "Falta implementar o estoque da grade";
                            return result;
                        }
                        else if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Lote))
                        {
                            // Lot items likewise fail on the update path with a fixed message.
                            result.Message = "Falta implementar o estoque do lote";
                            return result;
                        }

                        #region Servico, Kit

                        // Kits and services on the update path pass both quantities down scaled by
                        // the component amount, so each component works out its own difference
                        // through the edit path.
                        if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Servico) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Kit) || produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.KitComplementar))
                        {
                            // As above, chosen complements are only expanded when movimentoItem is
                            // supplied.
                            if (produto.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.KitComplementar) && movimentoItem != null)
                            {
                                foreach (var complemento in movimentoItem.MovimentoItemComplemento)
                                {
                                    // The complement and its product list are loaded untracked
                                    // when not already present; a missing complement throws on the
                                    // next line and ends as a failed result.
                                    var itemComplemento = complemento.ItemComplemento ?? context.ItemComplemento.AsNoTracking().FirstOrDefault(f => f.ID == complemento.ItemComplementoID);
                                    if (!itemComplemento.ItemComplementoProduto.Any())
                                    {
                                        itemComplemento.ItemComplementoProduto = context.ItemComplementoProduto.AsNoTracking().Where(f => f.ItemComplementoID == complemento.ItemComplementoID).ToList();
                                    }

                                    foreach (var item in complemento.MovimentoItemComplementoItem)
                                    {
                                        // Only complement items with a positive quantity affect
                                        // stock.
                                        if (item.Qtde > 0)
                                        {
                                            var paramEstoque = new AtualizaEstoqueProdutoParametroViewModel();
                                            paramEstoque.EstabelecimentoId = parametros.EstabelecimentoId;
                                            paramEstoque.Natureza = parametros.Natureza;
                                            paramEstoque.SetorId = parametros.SetorId;
                                            paramEstoque.VenderSemEstoque = parametros.VenderSemEstoque;
                                            paramEstoque.NovoRegistro = parametros.NovoRegistro;

                                            // A missing composition entry or zero EstoqueFator is
                                            // replaced by 1 in memory.
                                            var composicao = itemComplemento.ItemComplementoProduto.FirstOrDefault(f => f.ItemID == item.ItemID);
                                            if (composicao == null)
                                            {
                                                composicao = new ItemComplementoProduto();
                                                composicao.EstoqueFator = 1;
                                            }
                                            else if (composicao.EstoqueFator == 0)
                                            {
                                                composicao.EstoqueFator = 1;
                                            }
                                            // Scaling both sides keeps the difference
                                            // proportional: a kit edited from 2 to 3 with 4 units
                                            // of an item gives the item old 8 and new 12, a change
                                            // of 4.
                                            paramEstoque.QtdeNovo = parametros.QtdeNovo * item.Qtde;
                                            paramEstoque.QtdeVelho = parametros.QtdeVelho * item.Qtde;

                                            // The component is taken from the navigation property
                                            // or queried as a tracked entity, so the recursive
                                            // balance change is saved with the context.
                                            var itemComposicao = item.Item ?? context.Item.FirstOrDefault(f => f.ID == item.ItemID);
                                            var r = AtualizaEstoqueProduto(paramEstoque, itemComposicao);
                                            // The first failing complement stops processing and
                                            // returns its message; earlier balance changes remain
                                            // in memory.
                                            if (!r.Success)
                                            {
                                                result.Message = r.Message;
                                                return result;
                                            }
                                        }

                                    }
                                }
                            }
                            // Fixed composition entries with positive Qtde are then processed the
                            // same way, each receiving scaled old and new quantities.
                            foreach (var composicao in produto.ItemComposicao)
                            {
                                if (composicao.Qtde > 0)
                                {
                                    //Item Composicao de Item Komposicao
                                    var paramEstoque = new AtualizaEstoqueProdutoParametroViewModel();
                                    paramEstoque.EstabelecimentoId = parametros.EstabelecimentoId;
                                    paramEstoque.Natureza = parametros.Natureza;
                                    paramEstoque.NovoRegistro = parametros.NovoRegistro;
                                    paramEstoque.QtdeNovo = parametros.QtdeNovo * composicao.Qtde;
                                    // For example, an edit from 3 to 1 kit with 2 units per kit
                                    // gives the component old 6 and new 2, so its own call applies
                                    // a change of -4.
                                    paramEstoque.QtdeVelho = parametros.QtdeVelho * composicao.Qtde;
                                    paramEstoque.SetorId = parametros.SetorId;
                                    paramEstoque.VenderSemEstoque = parametros.VenderSemEstoque;

                                    // A missing component produces a failed result from the
                                    // recursive call, which stops the loop here.
                                    var produtoComposicao = composicao.Produto ?? context.Item.FirstOrDefault(f => f.ID == composicao.ProdutoID);
                                    var r = AtualizaEstoqueProduto(paramEstoque, produtoComposicao);
                                    if (!r.Success)
                                    {
                                        result.Message = r.Message;
                                        return result;
                                    }
                                }

                            }
                        }

                        #endregion
                    }
                }

                // Reached after every successful branch and also for items whose Tipo is not the
                // product type, which change no stock.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception is converted into the message text and Success is not set, so the
                // caller sees a failed result instead of an exception.
                result.Message = InnerException.Exception(ex, false);
            }

            // The same result object is returned on every path that gets this far.
            return result;
        }

        /// <summary>
        /// Appends new movement rows to context.Estoque for an item. Simple products, seeds and
        /// bulk types, lots and grids each produce one row; services and kits produce none of their
        /// own and recurse into their components with multiplied quantities. parametros.Tipo
        /// selects the source reference: 0 for a movement, 1 for an exchange or return, 2 for a
        /// production order. Nothing is saved here; exceptions become a failed result with a
        /// message.
        /// </summary>
        public GenericSimpleResult AtualizaEstoque(AtualizaEstoqueParametroViewModel parametros, Item item, Usuario usuario, List<MovimentoItemComplemento> movimentoItemComplementos = null)
        {
            // Success is set to true only at the end of the try; failures from components return
            // with just Message set.
            var result = new GenericSimpleResult();
            try
            {
                // Produto Venda
                #region Produto Venda
                if (item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Produto) || item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Semente) || item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.SementeBeneficiado) || item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.SementeBeneficiadoTratado) || item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.GranelBarraDividir) || item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.GranelBarra))
                {
                    // Each row gets the current local time for both Inclusao and Edicao and a
                    // fresh GUID; company and person come from the user, not from the parameters.
                    var estoque = new Estoque();
                    estoque.Inclusao = DateTime.Now;
                    estoque.Edicao = DateTime.Now;
                    estoque.GUID = Guid.NewGuid();
                    estoque.EmpresaID = usuario.EmpresaID;
                    estoque.EstabelecimentoID = parametros.EstabelecimentoId;

                    // A Tipo other than 0, 1 or 2 sets no source reference and leaves the row's
                    // Tipo at its default.
                    if (parametros.Tipo == 0)
                    {
                        estoque.MovimentoID = parametros.MovimentoId;
                        estoque.MovimentoItemID = parametros.MovimentoItemId;

                        // An empty GUID means no value was supplied, so the transaction GUID
                        // fields keep their default instead of storing Guid.Empty.
                        if (parametros.MovimentoGuid != Guid.Empty)
                        {
                            estoque.TransacaoPaiGUID = parametros.MovimentoGuid;
                        }

                        if (parametros.MovimentoItemGuid != Guid.Empty)
                        {
                            estoque.TransacaoGUID = parametros.MovimentoItemGuid;
                        }

                        // Natureza 1 records a purchase; any other value, including -1, records a
                        // sale.
                        if (parametros.Natureza == 1)
                        {
                            estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Compra;
                        }
                        else
                        {
                            estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Venda;
                        }
                    }
                    else if (parametros.Tipo == 1)
                    {
                        // Exchange and return rows store only the TrocaDevolucaoId as their
                        // source.
                        estoque.TrocaDevolucaoID = parametros.TrocaDevolucaoId;
                        estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.TrocaDevolucao;
                    }
                    else if (parametros.Tipo == 2)
                    {
                        estoque.OrdemProducaoID = parametros.OrdemProducaoId;

                        // Production order item and raw material ids are stored only when
                        // positive, so zero leaves those references at their default.
                        if (parametros.OrdemProducaoItemId > 0)
                        {
                            estoque.OrdemProducaoItemID = parametros.OrdemProducaoItemId;
                        }
                        if (parametros.OrdemProducaoMateriaPrimaId > 0)
                        {
                            estoque.OrdemProducaoMateriaPrimaID = parametros.OrdemProducaoMateriaPrimaId;
                        }

                        estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.OrdemProducao;

                        if (parametros.OrdemProducaoGuid != Guid.Empty)
                        {
                            estoque.TransacaoPaiGUID = parametros.OrdemProducaoGuid;
                        }

                        if (parametros.OrdemProducaoItemGuid != Guid.Empty)
                        {
                            estoque.TransacaoGUID = parametros.OrdemProducaoItemGuid;
                        }

                    }

                    // These fields are copied as given; the row keeps the quantity and Fator as
                    // supplied and its direction separately in Natureza, which
                    // ConsultaReposicaoEstoque reads as Fator times Qde split by Natureza.
                    estoque.Emissao = parametros.Emissao;
                    estoque.Situacao = parametros.Situacao;
                    estoque.Natureza = parametros.Natureza;
                    // PessoaID must have a value and Pessoa must be loaded on the user; otherwise
                    // the exception thrown here ends as a failed result.
                    estoque.PessoaID = usuario.PessoaID.Value;
                    estoque.PessoaNome = usuario.Pessoa.Nome;
                    estoque.Fator = parametros.Fator;
                    estoque.ItemID = item.ID;
                    estoque.ItemNome = item.Nome;
                    estoque.Qde = parametros.Qtde;
                    estoque.SetorID = parametros.SetorId;

                    // Only movement exits of items with EstoqueTipo 2 look for an exit sector;
                    // when one is configured for this establishment it replaces the sector just
                    // set.
                    if (parametros.Tipo == 0 && parametros.Natureza == -1 && item.EstoqueTipo == 2)
                    {
                        // If the navigation collection is empty, the exit sectors are queried
                        // untracked; when none matches the establishment, the requested sector is
                        // kept.
                        var itemSetorSaida = item.ItemSetorSaida.ToList();
                        if (!itemSetorSaida.Any())
                        {
                            itemSetorSaida = context.ItemSetorSaida.AsNoTracking().Where(f => f.ItemID == item.ID).ToList();
                        }
                        var setorSaida = itemSetorSaida.FirstOrDefault(f => f.EstabelecimentoID == parametros.EstabelecimentoId);
                        if (setorSaida != null)
                        {
                            estoque.SetorID = setorSaida.SetorID;
                        }

                    }

                    // A MedidaId of zero or less leaves the unit of measure at its default.
                    if (parametros.MedidaId > 0)
                    {
                        estoque.MedidaID = parametros.MedidaId;
                    }

                    // The row is only added to the context; it is written when the caller saves.
                    context.Estoque.Add(estoque);
                }
                #endregion

                #region Servico, Kit
                else if (item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Servico) || item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Kit) || item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.KitComplementar))
                {
                    // Chosen complements are only expanded when the list is passed; the recursive
                    // calls below pass none, so nested complements are not expanded.
                    if (item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.KitComplementar) && movimentoItemComplementos != null)
                    {
                        foreach (var complemento in movimentoItemComplementos)
                        {
                            // The complement and its product list are loaded untracked when
                            // missing; a complement that cannot be found makes the next line throw
                            // and ends as a failed result.
                            var itemComplemento = complemento.ItemComplemento ?? context.ItemComplemento.AsNoTracking().FirstOrDefault(f => f.ID == complemento.ItemComplementoID);
                            if (!itemComplemento.ItemComplementoProduto.Any())
                            {
                                itemComplemento.ItemComplementoProduto = context.ItemComplementoProduto.AsNoTracking().Where(f => f.ItemComplementoID == complemento.ItemComplementoID).ToList();
                            }

                            foreach (var item2 in complemento.MovimentoItemComplementoItem)
                            {
                                // Only complement items with a positive quantity produce a
                                // movement row.
                                if (item2.Qtde > 0)
                                {
                                    // The child parameters copy the ids, dates, nature, sector and
                                    // type, but not the transaction GUIDs, lot and grid fields or
                                    // TipoSaida, so component rows carry none of those values.
                                    var paramEstoque = new AtualizaEstoqueParametroViewModel();
                                    paramEstoque.Emissao = parametros.Emissao;
                                    paramEstoque.EstabelecimentoId = parametros.EstabelecimentoId;
                                    paramEstoque.Fator = parametros.Fator;
                                    paramEstoque.MedidaId = parametros.MedidaId;
                                    paramEstoque.MovimentoId = parametros.MovimentoId;
                                    paramEstoque.MovimentoItemId = parametros.MovimentoItemId;
                                    paramEstoque.Natureza = parametros.Natureza;
                                    paramEstoque.OrdemProducaoId = parametros.OrdemProducaoId;
                                    paramEstoque.OrdemProducaoItemId = parametros.OrdemProducaoItemId;
                                    paramEstoque.OrdemProducaoMateriaPrimaId = parametros.OrdemProducaoMateriaPrimaId;
                                    paramEstoque.SetorId = parametros.SetorId;
                                    paramEstoque.Situacao = parametros.Situacao;
                                    paramEstoque.Tipo = parametros.Tipo;
                                    paramEstoque.TrocaDevolucaoId = parametros.TrocaDevolucaoId;

                                    // A missing composition entry or a zero EstoqueFator is set to
                                    // 1 in memory.
                                    var composicao = itemComplemento.ItemComplementoProduto.FirstOrDefault(f => f.ItemID == item2.ItemID);
                                    if (composicao == null)
                                    {
                                        composicao = new ItemComplementoProduto();
                                        composicao.EstoqueFator = 1;
                                    }
                                    else if (composicao.EstoqueFator == 0)
                                    {
                                        composicao.EstoqueFator = 1;
                                    }

                                    // The component row quantity is the parent quantity times the
                                    // chosen amount; for example 3 kits with 2 units of an item
                                    // record 6.
                                    paramEstoque.Qtde = parametros.Qtde * item2.Qtde;

                                    // The component is looked up untracked within the user's
                                    // company; if none is found, the recursive call throws on the
                                    // null item inside its own try and returns a failed result.
                                    var itemComposicao = item2.Item ?? context.Item.AsNoTracking().FirstOrDefault(f => f.ID == item2.ItemID && f.EmpresaID == usuario.EmpresaID);
                                    var r = AtualizaEstoque(paramEstoque, itemComposicao, usuario);
                                    // The first failing component stops processing; rows already
                                    // added for earlier components stay in the context.
                                    if (!r.Success)
                                    {
                                        result.Message = r.Message;
                                        return result;
                                    }
                                }
                            }
                        }
                    }

                    // Fixed composition entries with a positive Qtde each produce component rows,
                    // after any chosen complements.
                    foreach (var composicao in item.ItemComposicao)
                    {
                        if (composicao.Qtde > 0)
                        {
                            //Item Composicao de Item Komposicao
                            var paramEstoque = new AtualizaEstoqueParametroViewModel();
                            paramEstoque.Emissao = parametros.Emissao;
                            paramEstoque.EstabelecimentoId = parametros.EstabelecimentoId;
                            paramEstoque.Fator = parametros.Fator;
                            paramEstoque.MedidaId = parametros.MedidaId;
                            paramEstoque.MovimentoId = parametros.MovimentoId;
                            paramEstoque.MovimentoItemId = parametros.MovimentoItemId;
                            paramEstoque.Natureza = parametros.Natureza;
                            paramEstoque.OrdemProducaoId = parametros.OrdemProducaoId;
                            paramEstoque.OrdemProducaoItemId = parametros.OrdemProducaoItemId;
                            paramEstoque.OrdemProducaoMateriaPrimaId = parametros.OrdemProducaoMateriaPrimaId;
                            paramEstoque.SetorId = parametros.SetorId;
                            paramEstoque.Tipo = parametros.Tipo;
                            paramEstoque.Situacao = parametros.Situacao;
                            paramEstoque.TrocaDevolucaoId = parametros.TrocaDevolucaoId;

                            // For example, 5 kits with 4 units of a component per kit record 20
                            // units of that component.
                            paramEstoque.Qtde = parametros.Qtde * composicao.Qtde;

                            // A component not loaded is fetched untracked within the user's
                            // company and stored on the navigation property, so later reads of
                            // composicao.Produto reuse it.
                            if (composicao.Produto == null)
                            {
                                composicao.Produto = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == composicao.ProdutoID && f.EmpresaID == usuario.EmpresaID);
                            }

                            // With TipoSaida 1 the component's exit sector for this establishment
                            // replaces the sector, read only from the component's ItemSetorSaida
                            // as already loaded; with no match the parent's sector is kept.
                            if (parametros.TipoSaida == 1)
                            {
                                var setorSaida = composicao.Produto.ItemSetorSaida.FirstOrDefault(f => f.EstabelecimentoID == parametros.EstabelecimentoId);
                                if (setorSaida != null)
                                {
                                    paramEstoque.SetorId = setorSaida.SetorID;
                                }
                            }

                            // The recursive call gets the copied parameters without TipoSaida, so
                            // components of a nested kit do not receive the exit sector
                            // replacement.
                            var r = AtualizaEstoque(paramEstoque, composicao.Produto, usuario);
                            if (!r.Success)
                            {
                                result.Message = r.Message;
                                return result;
                            }
                        }

                    }
                }
                #endregion

                #region Salvando Lote
                else if (item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Lote))
                {
                    // Lot items get the same base fields as simple products plus the lot data, but
                    // no exit-sector replacement.
                    var estoque = new Estoque();
                    estoque.Inclusao = DateTime.Now;
                    estoque.Edicao = DateTime.Now;
                    estoque.GUID = Guid.NewGuid();
                    estoque.EmpresaID = usuario.EmpresaID;
                    estoque.EstabelecimentoID = parametros.EstabelecimentoId;
                    // The source reference and row type follow the same Tipo rules as for simple
                    // products.
                    if (parametros.Tipo == 0)
                    {
                        estoque.MovimentoID = parametros.MovimentoId;
                        estoque.MovimentoItemID = parametros.MovimentoItemId;

                        if (parametros.MovimentoGuid != Guid.Empty)
                        {
                            estoque.TransacaoPaiGUID = parametros.MovimentoGuid;
                        }

                        if (parametros.MovimentoItemGuid != Guid.Empty)
                        {
                            estoque.TransacaoGUID = parametros.MovimentoItemGuid;
                        }

                        if (parametros.Natureza == 1)
                        {
                            estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Compra;
                        }
                        else
                        {
                            estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Venda;
                        }
                    }
                    else if (parametros.Tipo == 1)
                    {
                        estoque.TrocaDevolucaoID = parametros.TrocaDevolucaoId;
                        estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.TrocaDevolucao;
                    }
                    else if (parametros.Tipo == 2)
                    {
                        estoque.OrdemProducaoID = parametros.OrdemProducaoId;

                        if (parametros.OrdemProducaoItemId > 0)
                        {
                            estoque.OrdemProducaoItemID = parametros.OrdemProducaoItemId;
                        }
                        if (parametros.OrdemProducaoMateriaPrimaId > 0)
                        {
                            estoque.OrdemProducaoMateriaPrimaID = parametros.OrdemProducaoMateriaPrimaId;
                        }

                        estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.OrdemProducao;

                        if (parametros.OrdemProducaoGuid != Guid.Empty)
                        {
                            estoque.TransacaoPaiGUID = parametros.OrdemProducaoGuid;
                        }

                        if (parametros.OrdemProducaoItemGuid != Guid.Empty)
                        {
                            estoque.TransacaoGUID = parametros.OrdemProducaoItemGuid;
                        }
                    }
                    
                    // These values come straight from the parameters and the user, as for simple
                    // products.
                    estoque.Emissao = parametros.Emissao;
                    estoque.Situacao = parametros.Situacao;
                    estoque.Natureza = parametros.Natureza;
                    estoque.PessoaID = usuario.PessoaID.Value;
                    estoque.PessoaNome = usuario.Pessoa.Nome;
                    estoque.Fator = parametros.Fator;
                    estoque.ItemID = item.ID;
                    estoque.ItemNome = item.Nome;
                    estoque.Qde = parametros.Qtde;
                    estoque.SetorID = parametros.SetorId;

                    if (parametros.MedidaId > 0)
                    {
                        estoque.MedidaID = parametros.MedidaId;
                    }

                    // Lot number, manufacture date, series and expiry are stored as given, so
                    // movements of the same item can be told apart by lot.
                    estoque.Lote = parametros.Lote;
                    estoque.Fabricacao = parametros.Fabricacao;
                    estoque.Serie = parametros.Serie;
                    estoque.Vencimento = parametros.Vencimento;

                    context.Estoque.Add(estoque);
                }
                #endregion  

                #region Salvando Grade
                else if (item.ProdutoTipo == ((int)Enumerador.Movimentacao.ProdutoTipoEnum.Grade))
                {
                    // Grid items get the same base fields plus the grid row and column ids.
                    var estoque = new Estoque();
                    estoque.Inclusao = DateTime.Now;
                    estoque.Edicao = DateTime.Now;
                    estoque.GUID = Guid.NewGuid();
                    estoque.EmpresaID = usuario.EmpresaID;
                    estoque.EstabelecimentoID = parametros.EstabelecimentoId;
                    // Movement and production order references follow the same rules as for simple
                    // products.
                    if (parametros.Tipo == 0)
                    {
                        estoque.MovimentoID = parametros.MovimentoId;
                        estoque.MovimentoItemID = parametros.MovimentoItemId;

                        if (parametros.MovimentoGuid != Guid.Empty)
                        {
                            estoque.TransacaoPaiGUID = parametros.MovimentoGuid;
                        }

                        if (parametros.MovimentoItemGuid != Guid.Empty)
                        {
                            estoque.TransacaoGUID = parametros.MovimentoItemGuid;
                        }

                        if (parametros.Natureza == 1)
                        {
                            estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Compra;
                        }
                        else
                        {
                            estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.Venda;
                        }
                    }
                    else if (parametros.Tipo == 1)
                    {
                        estoque.TrocaDevolucaoID = parametros.TrocaDevolucaoId;
                    }
                    else if (parametros.Tipo == 2)
                    {
                        estoque.OrdemProducaoID = parametros.OrdemProducaoId;

                        if (parametros.OrdemProducaoItemId > 0)
                        {
                            estoque.OrdemProducaoItemID = parametros.OrdemProducaoItemId;
                        }
                        if (parametros.OrdemProducaoMateriaPrimaId > 0)
                        {
                            estoque.OrdemProducaoMateriaPrimaID = parametros.OrdemProducaoMateriaPrimaId;
                        }

                        estoque.Tipo = (byte)Enumerador.Estoque.EstoqueTipo.OrdemProducao;

                        if (parametros.OrdemProducaoGuid != Guid.Empty)
                        {
                            estoque.TransacaoPaiGUID = parametros.OrdemProducaoGuid;
                        }

                        if (parametros.OrdemProducaoItemGuid != Guid.Empty)
                        {
                            estoque.TransacaoGUID = parametros.OrdemProducaoItemGuid;
                        }
                    }
                    // Base values come straight from the parameters and the user.
                    estoque.Emissao = parametros.Emissao;
                    estoque.Situacao = parametros.Situacao;
                    estoque.Natureza = parametros.Natureza;
                    estoque.PessoaID = usuario.PessoaID.Value;
                    estoque.PessoaNome = usuario.Pessoa.Nome;
                    estoque.Fator = parametros.Fator;
                    estoque.ItemID = item.ID;
                    estoque.ItemNome = item.Nome;
                    estoque.Qde = parametros.Qtde;
                    estoque.SetorID = parametros.SetorId;

                    if (parametros.MedidaId > 0)
                    {
                        estoque.MedidaID = parametros.MedidaId;
                    }

                    // LinhaId and ColunaId identify the grid cell, which ValidaEstoque matches on
                    // for grid stock checks.
                    estoque.LinhaID = parametros.LinhaId;
                    estoque.ColunaID = parametros.ColunaId;

                    context.Estoque.Add(estoque);
                }
                #endregion
                // Also reached for item types that match no branch, which add no row.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing person on the user or a null component,
                // becomes the message of a failed result.
                result.Message = InnerException.Exception(ex, false);
            }

            return result;
        }

        /// <summary>
        /// Sums the quantities returned by the database function fn_ConsultaEstoque as of the
        /// current server time for one item, grouped by item id and name. The values are formatted
        /// into the SQL text, with the establishment id inside quotes. Only ItemID, ItemNome and
        /// Quantidade are selected, so the other properties of the returned view models keep their
        /// defaults.
        /// </summary>
        public List<ConsultaEstoqueViewModel> GetConsultaEstoque(int empresaId, long estabelecimentoId, long setorId, long itemId)
        {
            string query = string.Format(
                                        @"SELECT
			                            ItemID,
			                            ItemNome,
			                            SUM(Quantidade) Quantidade
		                            FROM 
			                            [Estoque].[fn_ConsultaEstoque]({0}, '{1}', GETDATE(), {2}, {3}) E
                                    GROUP BY E.ItemID, E.ItemNome", empresaId, estabelecimentoId, setorId, itemId);


            // SqlQuery maps result columns to view model properties by name and the query runs
            // immediately because of ToList.
            return context.Database.SqlQuery<ConsultaEstoqueViewModel>(query).ToList();
        }

        /// <summary>
        /// Only the key fields and the summed Qtde are kept; establishment, nature and every other
        /// field of the input are dropped. For example, two lines for the same item and sector with
        /// quantities 2 and 5 and no lot or grid come out as one line with 7.
        /// </summary>
        public List<AtualizaEstoqueParametroViewModel> ValidaEstoqueItens(List<AtualizaEstoqueParametroViewModel> itensEstoque)
        {
            // Quantities are summed per item, sector, lot, manufacture date, series and grid cell
            // before they are checked. The view model compares by that key, so equal keys merge.
            return itensEstoque.GroupBy(g => new AtualizaEstoqueParametroViewModel
            {
                ItemId = g.ItemId,
                ItemNome = g.ItemNome,
                SetorId = g.SetorId,
                Lote = g.Lote,
                Fabricacao = g.Fabricacao,
                Serie = g.Serie,
                LinhaId = g.LinhaId,
                ColunaId = g.ColunaId
            }).Select(s => new AtualizaEstoqueParametroViewModel
            {
                ItemId = s.Key.ItemId,
                ItemNome = s.Key.ItemNome,
                SetorId = s.Key.SetorId,
                Lote= s.Key.Lote,
                Fabricacao= s.Key.Fabricacao,
                Serie = s.Key.Serie,
                LinhaId = s.Key.LinhaId,
                ColunaId = s.Key.ColunaId,
                Qtde = s.Sum(q => q.Qtde)
            }).ToList();
        }
        
        /// <summary>
        /// Checks requested quantities against the stock rows of one item. A null or empty stock
        /// list returns a failed result with no message. Lot requests compare against rows with the
        /// same lot, manufacture date and series; grid requests against rows with the same row and
        /// column; any other request against the total of all rows. The first shortfall returns a
        /// message with the stock and the requested quantity.
        /// </summary>
        public GenericSimpleResult ValidaEstoque(List<AtualizaEstoqueParametroViewModel> produtos, List<ConsultaEstoqueViewModel> estoque)
        {
            var result = new GenericSimpleResult();
            if (estoque != null && estoque.Any())
            {
                // The item is taken from the first stock row, so the list must hold rows of a
                // single item; requests for any other item are not checked.
                var itemId = estoque.FirstOrDefault().ItemID;

                // Requests are checked in list order and the first one short of stock ends the
                // check.
                foreach (var produto in produtos.Where(x => x.ItemId == itemId))
                {
                    if (!string.IsNullOrEmpty(produto.Lote))
                    {
                        // For example, 8 units in stock for lot A and a request of 10 from lot A
                        // fails with stock 8 and sold 10.
                        var qtdeEstoque = estoque.Where(e => e.Lote == produto.Lote && e.Fabricacao == produto.Fabricacao && e.Serie == produto.Serie).Sum(s => s.Quantidade);
                        if (produto.Qtde > qtdeEstoque)
                        {
                            result.Message = string.Format("Estoque do produto {0} insuficiente, atual {1}, vendido {2}", produto.ItemNome, qtdeEstoque.ToString("N"), produto.Qtde.ToString("N"));
                            return result;
                        }
                    }
                    else if (produto.LinhaId > 0)
                    {
                        // A request counts as a grid request when LinhaId is positive; its
                        // quantity is compared with the stock of that row and column.
                        var qtdeEstoque = estoque.Where(e => e.LinhaId == produto.LinhaId && e.ColunaId == produto.ColunaId).Sum(s => s.Quantidade);
                        if (produto.Qtde > qtdeEstoque)
                        {
                            result.Message = string.Format("Estoque do produto {0} insuficiente, atual {1}, vendido {2}", produto.ItemNome, qtdeEstoque.ToString("N"), produto.Qtde.ToString("N"));
                            return result;
                        }
                    }
                    else
                    {
                        //Verificando se tem esse produto de mais de um item
                        var qtdeAtual = estoque.Sum(s => s.Quantidade);
                        // When ItemId is positive, all requests for the item are added together,
                        // so 6 and 5 against a stock of 10 fail because 11 is more than 10; the
                        // message still shows only this line's quantity.
                        var produtoQtde = produto.Qtde;

                        if(produto.ItemId > 0)
                        {
                            produtoQtde = produtos.Where(w => w.ItemId == produto.ItemId).Sum(s => s.Qtde);
                        }
                        if (produtoQtde > qtdeAtual)
                        {
                            result.Message = string.Format("Estoque do produto {0} insuficiente, atual {1}, vendido {2}", produto.ItemNome, qtdeAtual.ToString("N"), produto.Qtde.ToString("N"));
                            return result;
                        }       
                    }
                }

                // Success is true when no request exceeded stock, including when none matched the
                // item.
                result.Success = true;
            }
            else
            {
                // An empty stock list counts as a failure but sets no message.
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Appends the component requests of a kit to parametros: first its fixed composition
        /// through EntraEmProdutoComposicaoKit, then each chosen complement item. A complement that
        /// is itself a kit is expanded with the same helper, and any other complement item is added
        /// as one request. There is no try here, so a null complement list or a missing item throws
        /// to the caller.
        /// </summary>
        public void ValidaEstoqueComposicaoMontagemKit(ref List<AtualizaEstoqueParametroViewModel> parametros, long setorId, decimal qtde, Item produto, List<MovimentoItemComplemento> movimentoItemComplementos)
        {
            // The fixed composition is flattened first, so complement requests follow it in the
            // list.
            EntraEmProdutoComposicaoKit(ref parametros, setorId, qtde, produto);

            foreach (var complemento in movimentoItemComplementos)
            {
                foreach (var item in complemento.MovimentoItemComplementoItem)
                {
                    // The complement item is taken from the navigation property or loaded
                    // untracked; if it cannot be found, the next line throws.
                    var itemComposicao = item.Item ?? context.Item.AsNoTracking().FirstOrDefault(f => f.ID == item.ItemID);
                    if (itemComposicao.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Kit)
                    {
                        EntraEmProdutoComposicaoKit(ref parametros, setorId, qtde, itemComposicao);
                    }
                    else
                    {
                        // For example, a kit quantity of 2 with 3 units of a complement item adds
                        // a request of 6 for that item in the given sector.
                        var novo = new AtualizaEstoqueParametroViewModel
                        {
                            SetorId = setorId,
                            Qtde = qtde * item.Qtde,
                            ItemId = item.ItemID,
                            ItemNome = itemComposicao.Nome
                        };

                        parametros.Add(novo);
                    }

                }
            }
        }

        /// <summary>
        /// Flattens a kit's composition into component requests up to three levels deep,
        /// multiplying the quantities of every level. A component of kit or service type is opened
        /// once; within it, a kit component is opened once more, and the items found at that third
        /// level are added as they are. For example, quantity 2, a sub-kit used 3 times and 4 units
        /// of X inside it give a request of 24 for X. Entries with a zero quantity are still added.
        /// </summary>
        public void EntraEmProdutoComposicaoKit(ref List<AtualizaEstoqueParametroViewModel> parametros, long setorId, decimal qtde, Item produto)
        {
            //Verificando se tem a composicao para baixar estoque
            foreach (var item in produto.ItemComposicao)
            {
                // A component not loaded through the navigation property is queried untracked and
                // then attached as Unchanged; if attaching throws, for example because an entity
                // with the same key is already tracked, the exception is ignored and the loaded
                // instance is used.
                var itemComposicao = item.Produto;
                if (itemComposicao == null)
                {
                    itemComposicao = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == item.ProdutoID);
                    try
                    {
                        context.Entry(itemComposicao).State = System.Data.Entity.EntityState.Unchanged;
                    }
                    catch
                    {
                    }
                }
                // Kit and service components are opened so their own components are requested; any
                // other component is requested directly.
                if (itemComposicao.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Kit || itemComposicao.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Servico)
                {
                    foreach (var item1 in itemComposicao.ItemComposicao)
                    {
                        // The second-level component is loaded and attached the same way, with
                        // attach errors ignored.
                        var itemComposicao2 = item1.Produto;
                        if (itemComposicao2 == null)
                        {
                            itemComposicao2 = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == item1.ProdutoID);
                            try
                            {
                                context.Entry(itemComposicao2).State = System.Data.Entity.EntityState.Unchanged;
                            }
                            catch
                            {
                            }
                        }
                        if (itemComposicao2.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Kit || itemComposicao2.ProdutoTipo == (int)Enumerador.Movimentacao.ProdutoTipoEnum.Kit)
                        {
                            foreach (var item2 in itemComposicao2.ItemComposicao)
                            {
                                // Third-level components are loaded and attached the same way; if
                                // one cannot be found, reading its name throws to the caller.
                                var itemComposicao3 = item2.Produto;
                                if (itemComposicao3 == null)
                                {
                                    itemComposicao3 = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == item2.ProdutoID);
                                    try
                                    {
                                        context.Entry(itemComposicao3).State = System.Data.Entity.EntityState.Unchanged;
                                    }
                                    catch
                                    {
                                    }
                                }

                                // The third-level quantity is the product of all three amounts and
                                // the requested quantity.
                                var novo = new AtualizaEstoqueParametroViewModel
                                {
                                    SetorId = setorId,
                                    Qtde = qtde * item1.Qtde * item.Qtde * item2.Qtde,
                                    ItemId = item2.ProdutoID,
                                    ItemNome = itemComposicao3.Nome
                                };
                                parametros.Add(novo);
                            }
                        }
                        else
                        {
                            // A second-level component that is not opened is requested with the
                            // parent quantity times both composition amounts.
                            var novo = new AtualizaEstoqueParametroViewModel
                            {
                                SetorId = setorId,
                                Qtde = qtde * item1.Qtde * item.Qtde,
                                ItemId = item1.ProdutoID,
                                ItemNome = itemComposicao2.Nome
                            };
                            parametros.Add(novo);
                        }
                    }
                }
                else
                {
                    // A first-level component that is neither kit nor service is requested with
                    // the parent quantity times its composition amount.
                    var novo = new AtualizaEstoqueParametroViewModel
                    {
                        SetorId = setorId,
                        Qtde = qtde * item.Qtde,
                        ItemId = item.ProdutoID,
                        ItemNome = itemComposicao.Nome
                    };
                    parametros.Add(novo);
                }
            }
        }

        /// <summary>
        /// Turns a comma-separated text into a list of whole numbers for a SQL IN clause, keeping
        /// only the parts that parse as long after trimming. For example " 5, abc,7" becomes "5,7",
        /// and text with no valid number becomes "0". A null input throws, so callers check for
        /// empty text first.
        /// </summary>
        private static string SomenteIds(string valores)
        {
            var ids = new List<string>();
            foreach (var parte in valores.Split(','))
            {
                long id;
                if (long.TryParse(parte.Trim(), out id))
                {
                    ids.Add(id.ToString());
                }
            }
            return ids.Any() ? string.Join(",", ids) : "0";
        }
                
        /// <summary>
        /// Builds a purchase forecast from sales in the period. The query sums the quantity of
        /// items on movements with Natureza -1 in the establishment, joined with the sector's
        /// minimum and maximum stock and the current stock from fn_ConsultaEstoque. The suggested
        /// Quantidade is then worked out in memory from the average daily sales over
        /// filtro.QtdeDias days, bounded by the minimum and maximum and corrected by current stock.
        /// </summary>
        public List<PrevisaoCompraViewModel> ConsultaPrevisaoCompra(PrevisaoCompraFiltroViewModel filtro)
        {
            // The start is set to midnight and the end to 23:59:59.997, the last time a SQL Server
            // datetime can hold before the next day, so both whole days fall within the BETWEEN.
            var inicio = Convert.ToDateTime(filtro.Inicio).ToString("MM/dd/yyyy 00:00:00.000");
            var fim = Convert.ToDateTime(filtro.Fim).ToString("MM/dd/yyyy 23:59:59.997");

            var sql = "";

            // Each filter adds an IN condition with the ids reduced by SomenteIds, and the
            // conditions are placed into the WHERE clause of the query.
            if (!string.IsNullOrEmpty(filtro.CategoriaId))
            {
                sql += string.Format(" AND I.CategoriaID IN ({0})", SomenteIds(filtro.CategoriaId));
            }

            if (!string.IsNullOrEmpty(filtro.SecaoId))
            {
                sql += string.Format(" AND I.SecaoID IN ({0})", SomenteIds(filtro.SecaoId));
            }

            if (!string.IsNullOrEmpty(filtro.ProdutoId))
            {
                sql += string.Format(" AND I.ID IN ({0})", SomenteIds(filtro.ProdutoId));
            }

            // Current stock comes from a LEFT JOIN, so items with no row from the function show 0;
            // minimum and maximum come from the ItemEstoque row of the chosen establishment and
            // sector, 0 when there is none.
            var query = string.Format(@"SELECT 	
	                                    I.Nome ItemNome,
	                                    I.Codigo ItemCodigo,
	                                    I.QuantidadeFracionada,
	                                    COALESCE(SUM(MI.Qde), 0) QuantidadeVendida,		                                    
	                                    COALESCE(IE.EstoqueMinimo,0) EstoqueMinimo,
	                                    COALESCE(IE.EstoqueMaximo,0) EstoqueMaximo,
	                                    I.CustoTotal,
	                                    COALESCE(MAX(ET.Quantidade),0) Estoque
                                    FROM
	                                    Movimentacao.Movimento M
	                                    INNER JOIN Movimentacao.MovimentoItem MI ON M.ID = MI.MovimentoID
	                                    INNER JOIN Movimentacao.Item I ON I.ID = MI.ItemID
	                                    LEFT JOIN (SELECT ItemID, MAX(Quantidade) Quantidade FROM Estoque.fn_ConsultaEstoque({0}, {1}, GETDATE(), {2}, 0) GROUP BY ItemID) Et ON ET.ItemID = MI.ItemID
	                                    LEFT JOIN Movimentacao.ItemEstoque IE ON I.ID = IE.ItemID AND IE.EstabelecimentoID = {1} AND IE.SetorID = {2}
                                    WHERE	                                    
	                                    M.EmpresaID = {0}   
	                                    AND M.EstabelecimentoID = {1}
	                                    AND M.Emissao BETWEEN '{3}' AND '{4}'
                                        --AND M.SetorID = {2}
                                        AND M.Natureza = -1
                                        {5}
                                    GROUP BY
	                                    I.Nome, I.Codigo, I.QuantidadeFracionada, IE.EstoqueMinimo, IE.EstoqueMaximo, I.CustoTotal", filtro.EmpresaId, filtro.EstabelecimentoId, filtro.SetorId, inicio, fim, sql);


            // Quantidade is not among the selected columns, so it starts at its default and is
            // filled in below.
            var result = context.Database.SqlQuery<PrevisaoCompraViewModel>(query).ToList();

            // The same filter dates are parsed again here to count the days of the period.
            var ini = Convert.ToDateTime(filtro.Inicio);
            var end = Convert.ToDateTime(filtro.Fim);
            //Número total de dias entre as datas informadas
            int totalDias = Infra.Resource.Data.CalculaDiasEntrePeriodo(ini, end);

            // Each row gets its suggestion according to whether the item sold anything in the
            // period.
            foreach (var q in result)
            {
                if (q.QuantidadeVendida > 0)
                {
                    // Average daily sales times the days to cover; for example 60 sold over 30
                    // days with 15 days gives 30.
                    var qtd = (q.QuantidadeVendida / totalDias) * filtro.QtdeDias;
                    q.QuantidadeVendidaDias = qtd;

                    // A forecast above a positive minimum first sets the suggestion to the
                    // minimum; for example forecast 30 with minimum 10 gives 10.
                    if (q.EstoqueMinimo > 0 && qtd > q.EstoqueMinimo)
                    {
                        q.Quantidade = q.EstoqueMinimo;
                    }
                    // A forecast above a positive maximum sets the suggestion to the maximum,
                    // overriding the minimum set just before.
                    if (q.EstoqueMaximo > 0 && qtd > q.EstoqueMaximo)
                    {
                        q.Quantidade = q.EstoqueMaximo;
                    }

                    // Reached with a zero suggestion only when the forecast does not exceed the
                    // minimum; for example minimum 10, forecast 5 and stock 12 give 10 + 5 - 12 =
                    // 3.
                    if (q.EstoqueMinimo > 0 && qtd > 0 && q.Estoque > q.EstoqueMinimo && q.Quantidade == 0)
                    {
                        q.Quantidade = q.EstoqueMinimo + qtd - q.Estoque;
                    }
                    // Whatever was computed so far is capped at a positive maximum.
                    if (q.EstoqueMaximo > 0 && q.Quantidade > q.EstoqueMaximo)
                    {
                        q.Quantidade = q.EstoqueMaximo;
                    }


                    // With no minimum or maximum involved, the suggestion is the forecast itself.
                    if (q.Quantidade == 0 && qtd != 0)
                    {
                        q.Quantidade = qtd;
                    }


                    // A negative suggestion becomes 0; for example minimum 10, forecast 2 and
                    // stock 20 give -8, which becomes 0.
                    if (q.Quantidade < 0)
                    {
                        q.Quantidade = 0;
                    }

                    // Negative stock is added on top, so a suggestion of 30 with stock -4 becomes
                    // 34.
                    if (q.Estoque < 0 && qtd > 0)
                    {
                        q.Quantidade = q.Quantidade + Math.Abs(q.Estoque);
                    }
                }
                else if (q.Estoque < q.EstoqueMinimo)
                {
                    // With no sales in the period, the suggestion refills stock up to the minimum;
                    // for example minimum 10 and stock 4 give 6.
                    q.Quantidade = q.EstoqueMinimo - q.Estoque;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a replenishment report per item and establishment. The query combines three
        /// sources: movement rows in the period classified by their source and nature, the current
        /// balance from fn_ConsultaEstoquePDV, and pending transfers. Entry and exit totals leave
        /// out the balance columns. Purchase suggestions are then worked out in memory only for
        /// rows whose establishment name is in the selected list, and the result is sorted by item
        /// name.
        /// </summary>
        public List<ReposicaoEstoqueViewModel> ConsultaReposicaoEstoque(ReposicaoEstoqueViewModelFiltroViewModel filtro)
        {
            // The period runs from midnight of the start day to 23:59:59.997 of the end day.
            var inicio = Convert.ToDateTime(filtro.Inicio).ToString("MM/dd/yyyy 00:00:00.000");
            var fim = Convert.ToDateTime(filtro.Fim).ToString("MM/dd/yyyy 23:59:59.997");
            var sql = "";

            // The names start with the filter's own establishment plus each comma-separated
            // selected name, used as written; a suggestion is only computed for rows whose
            // EstabelecimentoNome is exactly equal to one of them.
            var estabelecimentoPadraoNome = new List<string>();
            estabelecimentoPadraoNome.Add(filtro.EstabelecimentoNome);

            if (!string.IsNullOrEmpty(filtro.EstabelecimentoSelecionadoNome))
            {
                foreach (var v in filtro.EstabelecimentoSelecionadoNome.Split(','))
                {
                    estabelecimentoPadraoNome.Add(v);
                }
            }

            // SetorId is reduced to a clean id list, or "0" when empty; the query reads '0' as all
            // sectors through its '{4}' = '0' test.
            if (!string.IsNullOrEmpty(filtro.SetorId))
            {
                filtro.SetorId = SomenteIds(filtro.SetorId);
            }
            else
            {
                filtro.SetorId = "0";
            }

            // Each item filter adds an IN condition with ids reduced by SomenteIds; the same
            // conditions are used in every part of the query that refers to I.
            if (!string.IsNullOrEmpty(filtro.ItemId))
            {
                sql += string.Format(" AND I.ID IN ({0})", SomenteIds(filtro.ItemId));
            }

            if (!string.IsNullOrEmpty(filtro.CategoriaId))
            {
                sql += string.Format(" AND I.CategoriaID IN ({0})", SomenteIds(filtro.CategoriaId));
            }

            if (!string.IsNullOrEmpty(filtro.SecaoId))
            {
                sql += string.Format(" AND I.SecaoID IN ({0})", SomenteIds(filtro.SecaoId));
            }

            if (!string.IsNullOrEmpty(filtro.CorId))
            {
                sql += string.Format(" AND I.CorID IN ({0})", SomenteIds(filtro.CorId));
            }

            if (!string.IsNullOrEmpty(filtro.TamahoId))
            {
                sql += string.Format(" AND I.TamanhoID IN ({0})", SomenteIds(filtro.TamahoId));
            }

            if (!string.IsNullOrEmpty(filtro.FabricanteId))
            {
                sql += string.Format(" AND I.FabricanteID IN ({0})", SomenteIds(filtro.FabricanteId));
            }

            if (!string.IsNullOrEmpty(filtro.MarcaId))
            {
                sql += string.Format(" AND I.MarcaID IN ({0})", SomenteIds(filtro.MarcaId));
            }

            // A single sector id is passed to fn_ConsultaEstoquePDV; several sectors or none pass
            // 0 instead.
            string filtroSetorDivergencia = "0";
            if (filtro.SetorId != "0" && !filtro.SetorId.Contains(","))
            {
                filtroSetorDivergencia = filtro.SetorId;
            }

            string queryDivergenciaTransferenciaPendente = "";

            // Adds rows for transfers with Situacao 0 requested in the period: the destination
            // side of a transfer into this establishment counts as TransferenciaPendenteEntrada
            // and the origin side of a transfer out as TransferenciaPendenteSaida. Every other
            // column is zero, so these rows only add to the pending totals when summed.
            queryDivergenciaTransferenciaPendente = string.Format(@"
	                                        UNION 
	                                        SELECT 
		                                        R.ItemID,
		                                        R.ItemNome,
		                                        0 Compra,
		                                        0 Venda,
		                                        0 Reservado,
		                                        0 TransferenciaEntrada,
		                                        0 TransferenciaSaida,
		                                        0 BalancoEntrada,
		                                        0 BalancoSaida,
		                                        0 AcertoEntrada,
		                                        0 AcertoSaida,
		                                        0 ProducaoEntrada,
		                                        0 ProducaoSaida,
		                                        R.EstabelecimentoID,
		                                        R.SetorID,
		                                        0 Atual,
		                                        CASE WHEN R.Natureza = 1 THEN SUM(R.Quantidade) ELSE 0 END TransferenciaPendenteEntrada,
		                                        CASE WHEN R.Natureza = -1 THEN SUM(R.Quantidade) ELSE 0 END TransferenciaPendenteSaida
	                                        FROM 
	                                        (
		                                        SELECT 
			                                        TE.EstabelecimentoDestinoID EstabelecimentoID,
			                                        TE.SetorDestinoID SetorID,
			                                        I.ID ItemID,
			                                        I.Nome ItemNome,
			                                        SUM(TEI.Quantidade) Quantidade,
			                                        1 Natureza
		                                        FROM
			                                        Estoque.TransferenciaEstoque TE
			                                        INNER JOIN Estoque.TransferenciaEstoqueItem TEI ON TE.ID = TEI.TransferenciaEstoqueID
			                                        INNER JOIN Movimentacao.Item I ON TEI.ItemID = I.ID
		                                        WHERE
			                                        TE.EmpresaID = {0}
			                                        AND TE.Situacao = 0
			                                        AND I.Status = 0
			                                        AND I.Ativo = 1
			                                        AND I.ProdutoTipo IN (1,2,3,4,8,9)
                                                    AND (TE.Solicitacao BETWEEN '{1}' AND '{2}')
			                                        AND (TE.EstabelecimentoDestinoID = {3})
                                                    AND ('{4}' = '0' OR TE.SetorDestinoID IN ({4}))
			                                        {5}
		                                        GROUP BY TE.EstabelecimentoOrigemID, TE.EstabelecimentoDestinoID,  TE.SetorOrigemID, TE.SetorDestinoID,	I.ID, I.Nome
		                                        UNION
		                                        SELECT 
			                                        TE.EstabelecimentoOrigemID EstabelecimentoID,
			                                        TE.SetorOrigemID SetorID,
			                                        I.ID ItemID,
			                                        I.Nome ItemNome,
			                                        SUM(TEI.Quantidade) Quantidade,
			                                        -1 Natureza
		                                        FROM
			                                        Estoque.TransferenciaEstoque TE
			                                        INNER JOIN Estoque.TransferenciaEstoqueItem TEI ON TE.ID = TEI.TransferenciaEstoqueID
			                                        INNER JOIN Movimentacao.Item I ON TEI.ItemID = I.ID
		                                        WHERE
			                                        TE.EmpresaID = {0}
			                                        AND TE.Situacao = 0
			                                        AND I.Status = 0
			                                        AND I.Ativo = 1
			                                        AND I.ProdutoTipo IN (1,2,3,4,8,9)
                                                    AND (TE.Solicitacao BETWEEN '{1}' AND '{2}')
			                                        AND (TE.EstabelecimentoOrigemID = {3})
                                                    AND ('{4}' = '0' OR TE.SetorOrigemID IN ({4}))
			                                        {5}
		                                        GROUP BY TE.EstabelecimentoOrigemID, TE.EstabelecimentoDestinoID,  TE.SetorOrigemID, TE.SetorDestinoID,	I.ID, I.Nome

	                                        ) R
	                                        GROUP BY R.ItemID, R.ItemNome,  R.EstabelecimentoID, R.SetorID, R.Natureza

                                                        ", filtro.EmpresaId, inicio, fim, filtro.EstabelecimentoId, filtro.SetorId, sql);

            // Each row of the first part falls into one column by which reference it carries and
            // its Natureza, valued at Fator times Qde, and movement exits are split into sales or
            // reserved by Situacao 0 or 2. The second part supplies only the current balance, and
            // the pending transfer rows are added through {7}. The outer query sums them per item
            // and establishment name and takes minimum, maximum and cost from the joined item
            // tables.
            var query = string.Format(@"SELECT	
	                                    E.Nome EstabelecimentoNome,
	                                    X.ItemID,
	                                    I.Codigo,
                                        I.Nome ItemNome,
	                                    --X.ItemNome,
                                        I.QuantidadeFracionada,
	                                    SUM(X.Atual) Atual,

	                                    SUM(X.Compra) +
	                                    SUM(X.TransferenciaEntrada) +
	                                    --SUM(X.BalancoEntrada) +
	                                    SUM(X.AcertoEntrada) +
	                                    SUM(X.ProducaoEntrada) Entrada,

	                                    SUM(X.Venda) +
	                                    SUM(X.TransferenciaSaida) +
	                                    --SUM(X.BalancoSaida) +
	                                    SUM(X.AcertoSaida) +
	                                    SUM(X.ProducaoSaida) Saida,

	                                    SUM(X.Reservado) Reservado,
	
	                                    MAX(ISNULL(Ie.EstoqueMinimo, 0)) EstoqueMinimo,
	                                    MAX(ISNULL(Ie.EstoqueMaximo, 0)) EstoqueMaximo,
	                                    MAX(I.CustoTotal) Custo,
                                        SUM(X.TransferenciaPendenteEntrada) TransferenciaPendenteEntrada,
                                        SUM(X.TransferenciaPendenteSaida) TransferenciaPendenteSaida
                                    FROM 
	                                    (
	                                    SELECT
		                                    EX.ItemID,
		                                    EX.ItemNome,
		                                    SUM(EX.Compra) Compra,
		                                    SUM(EX.Venda) Venda,
		                                    SUM(EX.Reservado) Reservado,
		                                    SUM(EX.TransferenciaEntrada) TransferenciaEntrada,
		                                    SUM(EX.TransferenciaSaida) TransferenciaSaida,
		                                    SUM(EX.BalancoEntrada) BalancoEntrada,
		                                    SUM(EX.BalancoSaida) BalancoSaida,
		                                    SUM(EX.AcertoEntrada) AcertoEntrada,
		                                    SUM(EX.AcertoSaida) AcertoSaida,
		                                    SUM(EX.ProducaoEntrada) ProducaoEntrada,
		                                    SUM(EX.ProducaoSaida) ProducaoSaida,
		                                    EX.EstabelecimentoID,
		                                    EX.SetorID,
		                                    0 Atual,
		                                    0 TransferenciaPendenteEntrada,
		                                    0 TransferenciaPendenteSaida
	                                    FROM
	                                    (
		                                    SELECT
			                                    E.ItemID,
			                                    I.Nome ItemNome,
			                                    CASE WHEN (E.MovimentoID IS NOT NULL AND E.Natureza = 1) THEN (E.Fator * E.Qde) ELSE 0 END Compra,
			                                    CASE WHEN (E.MovimentoID IS NOT NULL AND E.Natureza = -1 AND E.Situacao = 0) THEN (E.Fator * E.Qde) ELSE 0 END Venda,
			                                    CASE WHEN (E.MovimentoID IS NOT NULL AND E.Natureza = -1 AND E.Situacao = 2) THEN (E.Fator * E.Qde) ELSE 0 END Reservado,
	
			                                    CASE WHEN (E.TransferenciaEstoqueID IS NOT NULL AND E.Natureza = 1) THEN (E.Fator * E.Qde) ELSE 0 END TransferenciaEntrada,
			                                    CASE WHEN (E.TransferenciaEstoqueID IS NOT NULL AND E.Natureza = -1) THEN (E.Fator * E.Qde) ELSE 0 END TransferenciaSaida,
	
			                                    CASE WHEN (E.BalancoID IS NOT NULL AND E.Natureza = 1) THEN (E.Fator * E.Qde) ELSE 0 END BalancoEntrada,
			                                    CASE WHEN (E.BalancoID IS NOT NULL AND E.Natureza = -1) THEN (E.Fator * E.Qde) ELSE 0 END BalancoSaida,

			                                    CASE WHEN (E.AcertoAjusteID IS NOT NULL AND E.Natureza = 1) THEN (E.Fator * E.Qde) ELSE 0 END AcertoEntrada,
			                                    CASE WHEN (E.AcertoAjusteID IS NOT NULL AND E.Natureza = -1) THEN (E.Fator * E.Qde) ELSE 0 END AcertoSaida,

			                                    CASE WHEN (E.OrdemProducaoID IS NOT NULL AND E.Natureza = 1) THEN (E.Fator * E.Qde) ELSE 0 END ProducaoEntrada,
			                                    CASE WHEN (E.OrdemProducaoID IS NOT NULL AND E.Natureza = -1) THEN (E.Fator * E.Qde) ELSE 0 END ProducaoSaida,
			                                    E.EstabelecimentoID,
			                                    E.SetorID
		                                    FROM 
			                                    Movimentacao.Estoque E
			                                    INNER JOIN Movimentacao.Item I ON E.ItemID = I.ID
		                                    WHERE 
			                                    E.Situacao IN (0, 2)
			                                    AND I.EmpresaID = {0}
			                                    AND I.Status = 0
                                                AND I.Ativo = 1
                                                AND I.ProdutoTipo IN (1,2,3,4,8,9)
			                                    AND (E.Emissao BETWEEN '{1}' AND '{2}')
                                                AND E.EmpresaID = {0}
                                                AND (E.EstabelecimentoID = {3})
                                                AND ('{4}' = '0' OR E.SetorID IN ({4}))
			                                    {5}
		                                    ) EX
	                                    GROUP BY Ex.ItemID, Ex.ItemNome, Ex.EstabelecimentoID, Ex.SetorID
	                                    UNION
	                                    SELECT 
		                                    T.ItemID,
		                                    T.ItemNome,
		                                    0 Compra,
		                                    0 Venda,
		                                    0 Reservado,
		                                    0 TransferenciaEntrada,
		                                    0 TransferenciaSaida,
		                                    0 BalancoEntrada,
		                                    0 BalancoSaida,
		                                    0 AcertoEntrada,
		                                    0 AcertoSaida,
		                                    0 ProducaoEntrada,
		                                    0 ProducaoSaida,
		                                    T.EstabelecimentoID,
		                                    T.SetorID,
		                                    SUM(Atual) Atual,
		                                    0 TransferenciaPendenteEntrada,
		                                    0 TransferenciaPendenteSaida
	                                    FROM 
	                                    (
		                                    SELECT
			                                    ItemID,
			                                    ItemNome,
			                                    Quantidade Atual,
			                                    EstabelecimentoID,
			                                    SetorID
		                                    FROM 
			                                    [Estoque].[fn_ConsultaEstoquePDV]({0}, {3}, GETDATE(), {6}, 0) E

	                                    ) T
	                                    GROUP BY T.ItemID, T.ItemNome,  T.EstabelecimentoID, T.SetorID
                                        {7}
	                                    ) X
	                                    INNER JOIN Movimentacao.Item I ON X.ItemID = I.ID
	                                    INNER JOIN Estabelecimento E ON X.EstabelecimentoID = E.ID
	                                    --INNER JOIN Movimentacao.ItemEstoque IE ON X.ItemID = IE.ItemID AND IE.EstabelecimentoID = X.EstabelecimentoID and IE.SetorID = X.SetorID
                                        LEFT JOIN Movimentacao.ItemEstoque IE ON X.ItemID = IE.ItemID AND IE.EstabelecimentoID = X.EstabelecimentoID and IE.SetorID = X.SetorID
                                        LEFT JOIN Movimentacao.ItemEstabelecimento IES ON X.ItemID = IES.ItemID AND IES.EstabelecimentoID = X.EstabelecimentoID 
	                                    WHERE 
		                                    I.EmpresaID = {0}
		                                    AND I.Status = 0
                                            AND I.Ativo = 1
                                            AND I.ProdutoTipo IN (1,2,3,4,8,9)
                                            --AND (IE.EstabelecimentoID = {3})
                                            AND (IES.EstabelecimentoID = {3} or IES.EstabelecimentoID IS NULL)
                                            AND ('{4}' = '0' OR IE.SetorID IN ({4}))
		                                    {5}
                                    GROUP BY X.ItemID, ItemNome, I.QuantidadeFracionada, I.Codigo, I.Nome, E.Nome
                                    ORDER BY X.ItemNome, E.Nome", filtro.EmpresaId, inicio, fim, filtro.EstabelecimentoId, filtro.SetorId, sql, filtroSetorDivergencia, queryDivergenciaTransferenciaPendente);

            // The SQL order is replaced later by sorting on item name in memory.
            var result = context.Database.SqlQuery<ReposicaoEstoqueViewModel>(query).ToList();

            var ini = Convert.ToDateTime(filtro.Inicio);
            var end = Convert.ToDateTime(filtro.Fim);
            //Número total de dias entre as datas informadas
            int totalDias = Infra.Resource.Data.CalculaDiasEntrePeriodo(ini, end);

            // Rows of establishments outside the selected names keep their suggestion as returned
            // by the query.
            foreach (var item in result)
            {
                if (estabelecimentoPadraoNome.Any(a => a == item.EstabelecimentoNome))
                {
                    // Items with exits in the period get the average daily exit times the days to
                    // cover; for example 60 out over 30 days with 10 days gives 20.
                    if (item.Saida > 0)
                    {
                        item.QuantidadeSugestaoCompra = (item.Saida / (decimal)totalDias) * filtro.QtdeDias;

                        // The minimum and maximum are compared with the total exits, not with the
                        // computed suggestion; for example exits of 60 with minimum 100 give a
                        // suggestion of 100.
                        if (item.EstoqueMinimo > 0 && item.Saida < item.EstoqueMinimo)
                        {
                            item.QuantidadeSugestaoCompra = item.EstoqueMinimo;
                        }

                        // Total exits above a positive maximum replace the suggestion with the
                        // maximum.
                        if (item.EstoqueMaximo > 0 && item.Saida > item.EstoqueMaximo)
                        {
                            item.QuantidadeSugestaoCompra = item.EstoqueMaximo;
                        }
                    }
                    else if (item.Atual < item.EstoqueMinimo)
                    {
                        // Without exits, stock below the minimum gets a suggestion equal to the
                        // minimum, not the difference.
                        item.QuantidadeSugestaoCompra = item.EstoqueMinimo;
                    }

                    // A non-zero suggestion is reduced by current stock: suggestion 100 with 30 in
                    // stock gives 70, with 120 in stock gives 0, and with -5 in stock gives 105.
                    if (item.QuantidadeSugestaoCompra != 0)
                    {
                        if (item.Atual > 0)
                        {
                            if (item.QuantidadeSugestaoCompra >= item.Atual)
                            {
                                item.QuantidadeSugestaoCompra -= item.Atual;
                            }
                            else
                            {
                                item.QuantidadeSugestaoCompra = 0;
                            }
                        }
                        else if (item.Atual < 0)
                        {
                            item.QuantidadeSugestaoCompra -= item.Atual;
                            if (item.QuantidadeSugestaoCompra < 0)
                            {
                                item.QuantidadeSugestaoCompra = 0;
                            }
                        }
                    }
                }
            }

            // LINQ OrderBy is stable, so rows of the same item keep their establishment order from
            // the query.
            return result.OrderBy(o => o.ItemNome).ToList();
        }

        /// <summary>
        /// Lists the stock position of active items at a date, with purchase cost and the sale
        /// price of the chosen price list. Stock comes from fn_ConsultaEstoquePDV for the
        /// establishment, sector and date, summed per item, and items without stock rows show 0.
        /// Extra conditions filter by category, product type and the sign of the stock quantity.
        /// </summary>
        public List<PosicaoEstoqueViewModel> ConsultaPosicaoEstoque(PosicaoEstoqueViewModelFiltroViewModel filtro)
        {
            // Date and time are joined only to parse them; the format then fixes the time at
            // 23:59:59.997, so stock is read as of the end of that day whatever the time.
            var data = Convert.ToDateTime(filtro.Data + " " + filtro.Hora).ToString("MM/dd/yyyy 23:59:59.997");
            var sql = "";
            
            if (!string.IsNullOrEmpty(filtro.CategoriaId))
            {
                sql += string.Format(" AND I.CategoriaID IN ({0})", SomenteIds(filtro.CategoriaId));
            }

            // The type filter is added to the fixed type list in the query, so both apply and only
            // types present in both are returned.
            if (string.IsNullOrEmpty(filtro.TipoProduto))
            {
                sql += " AND I.ProdutoTipo IN(1,2,3,4,8,9)";
            }
            else
            {
                sql += string.Format(" AND I.ProdutoTipo IN ({0})", SomenteIds(filtro.TipoProduto));
            }

            // PosicaoEstoque 1 keeps positive, 2 negative and 3 zero quantities; other values add
            // no filter. The condition is applied in WHERE to each function row before summing,
            // and items with no function row have a NULL quantity that passes none of the three.
            if (filtro.PosicaoEstoque > 0)
            {
                if (filtro.PosicaoEstoque == 1)
                {
                    sql += " AND Quantidade > 0";
                }
                else if (filtro.PosicaoEstoque == 2)
                {
                    sql += " AND Quantidade < 0";
                }
                else if (filtro.PosicaoEstoque == 3)
                {
                    sql += " AND Quantidade = 0";
                }
            }

            // The price join uses PrecoId, so an item without a price in that list gets a sale
            // price of 0.
            var query = string.Format(@"SELECT
	                                    I.Codigo ItemCodigo,
	                                    I.Nome ItemNome,
                                        I.ProdutoTipo Tipo,
	                                    I.QuantidadeFracionada,
	                                    COALESCE(SUM(ET.Quantidade), 0) Quantidade,
	                                    I.CustoTotal PrecoCompra,
	                                    COALESCE(IP.Preco, 0) PrecoVenda
                                    FROM     
	                                    Movimentacao.Item I
	                                    LEFT JOIN [Estoque].[fn_ConsultaEstoquePDV]({0}, {4}, '{1}', {2}, 0) Et ON ET.ItemID = I.ID
	                                    LEFT JOIN Movimentacao.ItemPreco IP ON I.ID = IP.ItemID AND IP.PrecoID = {5}
                                    WHERE
	                                    I.EmpresaID = {0} AND I.ProdutoTipo IN (1,2,3,4,8,9) AND I.Ativo = 1 AND I.Status = 0
                                        {3}
                                    GROUP BY
                                        I.Codigo, I.Nome, I.ProdutoTipo, I.QuantidadeFracionada,IP.Preco, I.CustoTotal
                                    ORDER BY
                                        I.Nome", filtro.EmpresaId, data, filtro.SetorId, sql, filtro.EstabelecimentoId, filtro.PrecoId);

            // Column names in the query match the view model properties, which SqlQuery maps by
            // name.
            return context.Database.SqlQuery<PosicaoEstoqueViewModel>(query).ToList();
        }

        /// <summary>
        /// Sums the quantities of every movement line of the item on movements with Situacao 0 in
        /// the company and establishment, without filtering by nature. COALESCE makes the result 0
        /// when there are no such lines, and FirstOrDefault reads that single value.
        /// </summary>
        public decimal GetEstoqueVendaAbertoPorProduto(int empresaId, long estabelecimentoId, long itemId)
        {
            var query = string.Format(@"SELECT
                                       COALESCE(SUM(Mi.Qde), 0)
                                    FROM
                                       Movimentacao.Movimento M
                                       INNER JOIN Movimentacao.MovimentoItem MI ON M.ID = Mi.MovimentoID
                                    WHERE
                                       m.EmpresaID = {0}
                                       AND M.EstabelecimentoID = {1}
                                       AND MI.ItemID = {2}
                                       AND M.Situacao = 0",
                                       empresaId,
                                       estabelecimentoId,
                                       itemId);

            return context.Database.SqlQuery<decimal>(query).FirstOrDefault();
        }
    }
}
