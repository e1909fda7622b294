/*
 * Builds a cash-register position report for one register in one company, returned in a
 * GenericResult whose Message carries the reason when the register or its user cannot be found or
 * a step throws. The method loads the register and the user linked to its person, then gathers
 * sales, reversals, withdrawals, top-ups, advances and account entries through sibling
 * repositories that all share this.context. From those it computes the opening balance, the
 * current balance and per-payment-method amounts. It then fills each optional detail section only
 * when its flag on the filter object is set. Some sections reuse data fetched earlier, so the
 * order of the steps matters.
 */
using Infra.Resource;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using ViewModels.Financeiro;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        /// <summary>
        /// Returns a result whose Success is set only after every section has been built; callers
        /// should read Message whenever Success is not set.
        /// </summary>
        public GenericResult<PosicaoCaixaViewModel> PosicaoCaixa(PosicaoCaixaFiltrosViewModel filtros)
        {
            #region Resultado

            // The result object is created before any lookup so that the early returns still hand
            // back a non-null Result, with only Message filled.
            var wResult = new GenericResult<PosicaoCaixaViewModel>();
            wResult.Result = new PosicaoCaixaViewModel();

            #endregion

            #region Caixa

            // Read without tracking and matched on both register ID and company, so an ID from
            // another company is reported as not found.
            var wCaixa = this.context.Caixa.AsNoTracking().FirstOrDefault(f => f.ID == filtros.Id && f.EmpresaID == filtros.EmpresaId);
            if (wCaixa == null)
            {
                wResult.Message = "Caixa não encontrado";

                return wResult;
            }

            // Finds the user whose PessoaID equals the register's PessoaID inside the same
            // company; users with no PessoaID are excluded, so a register without a person never
            // matches.
            var wUsuario = this.context.Users.FirstOrDefault(f => f.PessoaID != null && f.PessoaID == wCaixa.PessoaID && f.EmpresaID == filtros.EmpresaId);
            if (wUsuario == null)
            {
                wResult.Message = "Usuário não encontrado";

                return wResult;
            }
            // Puts the register's establishment on the user object when the register has one,
            // otherwise keeps the user's own; later calls that take wUsuario or its
            // EstabelecimentoID see this value.
            wUsuario.EstabelecimentoID = wCaixa.EstabelecimentoID ?? wUsuario.EstabelecimentoID;


            #endregion

            #region Repository

            // Every helper repository is built on this.context, so they all read through the same
            // context as this repository.
            var movimentoRepository = new MovimentoRepository(this.context);
            var transferenciaContaRepository = new Financeiro.TransferenciaContaRepository(this.context);
            var formaPagamentoRepository = new Financeiro.FormaPagamentoRepository(this.context);
            var movimentacaoPorFormaPagamentoRepository = new MovimentoFormaPagamentoRepository(this.context);

            #endregion

            // Only the work after the two lookups is guarded; any exception below is turned into
            // Message by InnerException.Exception, and Success is then never set to true.
            try
            {
                #region Caixa

                wResult.Result.Sessao = wCaixa.Sessao;
                wResult.Result.Inicio = wCaixa.Inicio;
                wResult.Result.InicioHora = wCaixa.InicioHora;
                wResult.Result.Conclusao = wCaixa.Conclusao ?? null;
                wResult.Result.ConclusaoHora = wCaixa.ConclusaoHora ?? null;
                wResult.Result.Observacao = wCaixa.Observacao;
                // The destination account name is copied only when the register has one; otherwise
                // that field stays unset.
                if (wCaixa.ContaFinanceiroDestino != null)
                    wResult.Result.ContaFinanceiraDestino = wCaixa.ContaFinanceiroDestino.Nome;

                #endregion

                #region Pagamentos

                // Per-payment-method rows for this register and user; their Valor is changed in
                // place further down before they go into Recebimentos.
                var wPagamentos = GetContasPorCaixaPorFormaPagamento(wCaixa.ID, wUsuario);

                #endregion

                #region Sangria

                // Withdrawals and top-ups are both read per register and company; their sums feed
                // the totals, the current balance and the cash line of the payment rows.
                var wSangrias = transferenciaContaRepository.ObterTodasSangriaPorCaixa(wCaixa.ID, wCaixa.EmpresaID);

                #endregion

                #region Suprimento

                var wSuprimentos = transferenciaContaRepository.ObterTodasSuprimentoPorCaixa(wCaixa.ID, wCaixa.EmpresaID);

                #endregion

                #region Estornados

                // Reversed sales are fetched on their own so they can be subtracted from the sales
                // total and listed separately.
                var wMovimentosEstornados = movimentoRepository.GetVendasEstornadaPorUsuarioCaixa(wUsuario, wCaixa.ID);

                #endregion

                #region Movimentos

                // Sorted newest first by Inclusao; this order carries into the Movimentos list,
                // while the totals and groupings below ignore it.
                var wMovimentosVendas = movimentoRepository.GetVendasPorUsuarioCaixa(wUsuario, wCaixa.ID).OrderByDescending(x => x.Inclusao);

                #endregion

                #region Adiantamento

                // Advances are keyed by the register's GUID; the second query also takes the
                // register ID, and its results only ever reduce the balance.
                var wAdiantamentosCaixa = movimentoRepository.GetAdiantamentosCaixas(wCaixa.GUID, wCaixa.EmpresaID);
                var wAdiantamentosOutrosCaixas = movimentoRepository.GetAdiantamentosOutrosCaixas(wCaixa.GUID, wCaixa.ID, wCaixa.EmpresaID);

                // Advances are split on the Gerado flag; only the RECEBIDO sum enters the current
                // balance and TotalAdiantamento.
                var wTotalAdiantamentosRecebidos = wAdiantamentosCaixa.Where(f => f.Gerado == (byte)Movimento.AdiantamentoGerado.RECEBIDO).Sum(s => s.TotalRecebido);
                var wTotalAdiantamentosGerados = wAdiantamentosCaixa.Where(f => f.Gerado == (byte)Movimento.AdiantamentoGerado.GERADO).Sum(s => s.TotalRecebido);

                var wTotalAdiantamentosOutrosCaixa = wAdiantamentosOutrosCaixas.Sum(s => s.TotalRecebido);

                #endregion

                #region Lancamentos

                // Rows with a Conta and a Total, used for the receivable/payable totals and for
                // the Lancamentos list.
                var wContasReceberPagar = GetContasPorCaixaPagoSemVendas(wCaixa);

                #endregion

                #region Total

                // Net sales: for example sales totalling 500 with 50 reversed give 450.
                var wTotalVendas = wMovimentosVendas.Sum(s => s.Total) - wMovimentosEstornados.Sum(y => y.Total);

                // The opening balance is the sum of ValorInicio over every payment method
                // configured on the register.
                wResult.Result.SaldoInicial = wCaixa.CaixaValor.Sum(x => x.ValorInicio);
                wResult.Result.TotalVendas = wTotalVendas;
                wResult.Result.TotalSangrias = wSangrias.Sum(x => x.Valor);
                wResult.Result.TotalSuprimentos = wSuprimentos.Sum(x => x.Valor);
                wResult.Result.TotalEstornados = wMovimentosEstornados.Sum(y => y.Total);
                wResult.Result.TotalAdiantamento = wTotalAdiantamentosRecebidos;
                wResult.Result.TotalAdiantamentoOutrosCaixa = wTotalAdiantamentosOutrosCaixa;
                // Rows with Conta.Tipo 0 go to TotalLancamentosReceber and rows with Tipo 1 to
                // TotalLancamentosPagar; any other Tipo value is counted in neither.
                wResult.Result.TotalLancamentosReceber = wContasReceberPagar.Where(x => x.Conta.Tipo == 0).Sum(x => x.Total);
                wResult.Result.TotalLancamentosPagar = wContasReceberPagar.Where(x => x.Conta.Tipo == 1).Sum(x => x.Total);

                // Signed difference kept for the balance below, while TotalLancamentos holds only
                // its size with the sign in a separate string.
                var wDiferencaLancamentos = wResult.Result.TotalLancamentosReceber - wResult.Result.TotalLancamentosPagar;
                // Equal totals give 0 with "+"; for receivable 40 and payable 60 the branch below
                // stores 20 with "-".
                if (wResult.Result.TotalLancamentosReceber >= wResult.Result.TotalLancamentosPagar)
                {
                    wResult.Result.TotalLancamentos = wResult.Result.TotalLancamentosReceber - wResult.Result.TotalLancamentosPagar;
                    wResult.Result.TotalLancamentoSinal = "+";
                }
                else
                {
                    wResult.Result.TotalLancamentos = wResult.Result.TotalLancamentosPagar - wResult.Result.TotalLancamentosReceber;
                    wResult.Result.TotalLancamentoSinal = "-";
                }

                // Example: opening 100, net sales 450, top-ups 30, withdrawals 80, entry
                // difference -20, received advances 25, advances from other registers 10 gives 100
                // + 450 + 30 - 80 - 20 + 25 - 10 = 495.
                wResult.Result.SaldoAtual = wCaixa.CaixaValor.Sum(x => x.ValorInicio) + wTotalVendas + wSuprimentos.Sum(x => x.Valor) - wSangrias.Sum(x => x.Valor) + wDiferencaLancamentos + wTotalAdiantamentosRecebidos - wTotalAdiantamentosOutrosCaixa;
                // Lists only payment methods that started with a positive amount, by payment
                // method name.
                wResult.Result.SaldoInicialPagamento = wCaixa.CaixaValor.Where(w => w.ValorInicio > 0).Select(x => new PosicaoCaixaSaldoInicialViewModel { FormaPagamento = x.FormaPagamento.Nome, Valor = x.ValorInicio }).ToList();

                #endregion

                #region Pagamentos

                // Adjusts the fetched payment rows in place before they are filtered and copied
                // into Recebimentos.
                foreach (var item in wPagamentos)
                {
                    // Adds the opening amount of the matching payment method, matched by
                    // FormaPagamentoID against the row's ID.
                    var wValorInicio = wCaixa.CaixaValor.FirstOrDefault(f => f.FormaPagamentoID == item.ID);
                    if (wValorInicio != null)
                    {
                        item.Valor = item.Valor + wValorInicio.ValorInicio;
                    }

                    // Withdrawals and top-ups are applied only to rows of the DINHEIRO type: a
                    // cash row of 200 with opening 100, withdrawals 80 and top-ups 30 ends at 250.
                    if (item.Tipo == (byte)Models.Financeiro.FormaPagamento.TIPO_FINANCEIRO.DINHEIRO)
                    {
                        item.Valor -= wResult.Result.TotalSangrias;
                        item.Valor += wResult.Result.TotalSuprimentos;
                    }
                }

                // Rows that end at zero or below are dropped, and the rest are ordered by name.
                var wPagamentosOrdenados = wPagamentos.Where(w => w.Valor > 0).OrderBy(x => x.Nome);
                wResult.Result.Recebimentos.AddRange(wPagamentosOrdenados);

                #endregion

                #region Configuracoes

                #region Exibir Movimentos

                // Each section below is filled only when its own flag is set; otherwise that
                // property keeps whatever the view model gives it.
                if (filtros.ExibirMovimentos)
                {
                    wResult.Result.Movimentos = wMovimentosVendas.Select(x => new PosicaoCaixaMovimentoViewModel
                    {
                        ID = x.ID,
                        Inclusao = x.Inclusao,
                        Emissao = x.Emissao,
                        Codigo = x.Codigo,
                        VendedorNome = x.Vendedor != null ? x.Vendedor.Nome : string.Empty,
                        PessoaNome = x.Pessoa != null ? x.Pessoa.Nome : string.Empty,
                        SubTotal = x.SubTotal,
                        Desconto = x.Desconto,
                        Acrescimo = x.Acrescimo,
                        Total = x.Total,
                        Situacao = x.Situacao,
                        Modalidade = x.Modalidade
                    }).ToList();
                }

                #endregion

                #region Exibir Sangrias

                if (filtros.ExibirSangrias)
                {
                    // Withdrawals show their destination account, while top-ups below show their
                    // origin account.
                    wResult.Result.Sangrias = wSangrias.Select(x => new PosicaoCaixaSangriasSuprimentoViewModel
                    {
                        ID = x.ID,
                        Data = x.Data,
                        ContaFinanceira = x.ContaFinanceiraDestino.Nome,
                        Valor = x.Valor,
                        Observacao = x.Observacao
                    }).ToList();
                }

                #endregion

                #region Exibir Suprimentos

                if (filtros.ExibirSuprimentos)
                {
                    wResult.Result.Suprimentos = wSuprimentos.Select(x => new PosicaoCaixaSangriasSuprimentoViewModel
                    {
                        ID = x.ID,
                        Data = x.Data,
                        ContaFinanceira = x.ContaFinanceiraOrigem.Nome,
                        Valor = x.Valor,
                        Observacao = x.Observacao
                    }).ToList();
                }

                #endregion

                #region Exibir Lançamentos

                if (filtros.ExibirLancamentos)
                {
                    // Each row takes its payment method from the first ContaPagamento of the
                    // account.
                    wResult.Result.Lancamentos = wContasReceberPagar.Select(x => new PosicaoCaixaLancamentoViewModel
                    {
                        Data = x.Conta.Emissao,
                        Tipo = x.Conta.Tipo,
                        TipoNome = x.Conta.TipoNome,
                        PlanoConta = x.Conta.PlanoConta.Nome,
                        Participante = x.Conta.Pessoa.Nome,
                        FormaPagamento = x.Conta.ContaPagamento.FirstOrDefault().FormaPagamento.Nome,
                        Valor = x.Total,
                        Historico = x.Conta.Historico,
                        ContaID = x.ContaID
                    }).ToList();
                }

                #endregion

                #region Exibir Produtos

                if (filtros.ExibirProdutos)
                {
                    // Items are grouped by the Item entity, so each product yields one row with
                    // summed quantity and summed line totals.
                    var wItens = movimentoRepository.GetVendasItensPorUsuarioCaixa(wCaixa.ID, wCaixa.EmpresaID, wUsuario.EstabelecimentoID);
                    wResult.Result.Produtos = wItens.GroupBy(x => x.Item).Select(x => new PosicaoCaixaProdutoViewModel
                    {
                        Produto = x.Key.Nome,
                        Quantidade = x.Sum(t => t.Qde),
                        Total = x.Sum(t => t.ValorTotal)
                    }).ToList();
                }

                #endregion

                #region Exibir Vendas Estornadas

                if (filtros.ExibirVendasEstornadas)
                {
                    if (wMovimentosEstornados != null)
                    {
                        foreach (Movimento wItem in wMovimentosEstornados)
                        {
                            // One row per payment of a reversed sale, so a sale paid two ways
                            // gives two rows with the same Codigo.
                            foreach (MovimentoFormaPagamento wMovimentoItem in wItem.MovimentoFormaPagamento)
                            {
                                var wMovimentoEstornoModel = new PosicaoCaixaEstornoViewModel();
                                wMovimentoEstornoModel.FormaPagamento = wMovimentoItem.FormaPagamento.Nome;
                                // Falls back to Valor when the payment's Total is zero.
                                wMovimentoEstornoModel.Total = wMovimentoItem.Total == 0 ? wMovimentoItem.Valor : wMovimentoItem.Total;
                                wMovimentoEstornoModel.Codigo = wItem.Codigo;
                                wMovimentoEstornoModel.Emissao = wItem.Emissao;
                                wResult.Result.Estornos.Add(wMovimentoEstornoModel);
                            }
                        }
                    }
                    // Sorted by emission date after all reversed payments have been added,
                    // including when there were no reversed sales.
                    wResult.Result.Estornos = wResult.Result.Estornos.OrderBy(o => o.Emissao).ToList();
                }

                #endregion

                #region Exibir Vendas por Forma de Pagamento

                // Fetched regardless of flags because both payment-method sections below iterate
                // over it.
                var wFormasPagamento = formaPagamentoRepository.ObterTodosAtivosVendasAsNoTracking(wCaixa.EmpresaID);

                if (filtros.ExibirTotaisPorFormaPagamento)
                {
                    var wTotaisPorFormaPagamento = new List<PosicaoCaixaFormaPagamentoViewModel>();
                    foreach (var wFormaPagamento in wFormasPagamento.OrderBy(x => x.Nome))
                    {
                        var wTotalVendaPorFormaPagamento = new PosicaoCaixaFormaPagamentoViewModel();
                        wTotalVendaPorFormaPagamento.ID = wFormaPagamento.ID;
                        wTotalVendaPorFormaPagamento.Nome = wFormaPagamento.Nome;
                        // Sums the Valor of the register's movements for this payment method,
                        // looked up by register ID and GUID; only methods with a positive total
                        // are kept.
                        wTotalVendaPorFormaPagamento.Total = movimentacaoPorFormaPagamentoRepository.ObterMovimentosPorFormaPagamento(wCaixa.ID, wCaixa.GUID, wFormaPagamento.ID).Sum(s => s.Valor);
                        wTotalVendaPorFormaPagamento.Movimentos = movimentacaoPorFormaPagamentoRepository.ObterMovimentosPorFormaPagamento(wCaixa.ID, wCaixa.GUID, wFormaPagamento.ID);
                        if (wTotalVendaPorFormaPagamento.Total > 0)
                            wTotaisPorFormaPagamento.Add(wTotalVendaPorFormaPagamento);
                    }
                    wResult.Result.FormaPagamento.AddRange(wTotaisPorFormaPagamento);
                }

                #endregion

                #region Exibir Vendas por Tabelas de Preço

                if (filtros.ExibirVendasPorTabelasPrecos)
                {
                    // Sales without a PrecoID match no table and are left out; tables whose sales
                    // sum to zero or less are skipped.
                    var wPrecos = new PrecoRepository(this.context).ObterTodos(wCaixa.EmpresaID).OrderBy(x => x.Nome);
                    foreach (var wPreco in wPrecos)
                    {
                        var wTotalVendaPorTabelaPreco = new PosicaoCaixaTabelaPrecoViewModel();
                        wTotalVendaPorTabelaPreco.ID = wPreco.ID;
                        wTotalVendaPorTabelaPreco.Nome = wPreco.Nome;
                        wTotalVendaPorTabelaPreco.Total = wMovimentosVendas.Where(w => w.PrecoID.HasValue && w.PrecoID.Value == wPreco.ID).Sum(s => s.Total);
                        if (wTotalVendaPorTabelaPreco.Total > 0)
                            wResult.Result.TabelaPreco.Add(wTotalVendaPorTabelaPreco);
                    }
                }

                #endregion

                #region Exibir Vendas por TEF de Pagamentos

                if (filtros.ExibirTEFPagamentosVinculados)
                {
                    // Linked and unlinked TEF payments come from two separate queries on the
                    // register ID and share one view model shape.
                    var itens = new MovimentoFormaPagamentoTEFRepository(this.context).GetPorCaixaVinculadosMovimento(wCaixa.ID);

                    wResult.Result.TEFVinculados = itens.Select(s => new PosicaoCaixaTEFViewModel
                    {
                        Inclusao = s.Inclusao,
                        NSUOriginal = s.NSUOriginal,
                        Valor = s.Valor
                    }).ToList();
                }

                if (filtros.ExibirTEFPagamentosNaoVinculados)
                {
                    var itens = new MovimentoFormaPagamentoTEFRepository(this.context).GetPorCaixaNaoVinculadosMovimento(wCaixa.ID);

                    wResult.Result.TEFNaoVinculados = itens.Select(s => new PosicaoCaixaTEFViewModel
                    {
                        Inclusao = s.Inclusao,
                        NSUOriginal = s.NSUOriginal,
                        Valor = s.Valor
                    }).ToList();
                }

                #endregion

                #region Exibir Pedidos por Hora

                if (filtros.ExibirPedidosPorHora)
                {
                    // Only concluded sales count, grouped by the hour of Emissao together with
                    // Modalidade: two concluded sales at 14:05 and 14:50 of the same modality give
                    // one row with Hora 14.
                    wResult.Result.PedidosPorHora = wMovimentosVendas.Where(w => w.Situacao == (byte)Movimento.SituacaoENUM.Concluido).GroupBy(x => new { x.Emissao.Hour, x.Modalidade }).Select(x => new PosicaoCaixaPedidosPorHoraViewModel
                    {
                        Hora = x.Key.Hour,
                        Modalidade = x.Key.Modalidade,
                        Total = x.Sum(t => t.Total)
                    }).ToList();
                }

                #endregion

                #region Exibir Por Modalidade

                if (filtros.ExibirPorModalidade)
                {
                    // Reuses the per-hour view model with Hora left unset, one row per modality of
                    // concluded sales.
                    wResult.Result.PedidosPorModalidade = wMovimentosVendas.Where(w => w.Situacao == (byte)Movimento.SituacaoENUM.Concluido).GroupBy(x => x.Modalidade).Select(x => new PosicaoCaixaPedidosPorHoraViewModel
                    {
                        Modalidade = x.Key,
                        Total = x.Sum(t => t.Total)
                    }).ToList();
                }

                #endregion

                #region Exibir Produtos Por Categoria, Vendidos, Pedidos Por Categoria

                if (filtros.ExibirProdutosPorCategoria || filtros.ExibirOs10ProdutosMaisVendidos || filtros.ExibirMovimentosPorCategoria)
                {
                    // Sale items are fetched once and shared by the three sections below.
                    var wItens = movimentoRepository.GetVendasItensPorUsuarioCaixa(wCaixa.ID, wCaixa.EmpresaID, wUsuario.EstabelecimentoID);

                    #region Exibir Produtos Por Categoria

                    if (filtros.ExibirProdutosPorCategoria)
                    {
                        // Only items with the concluded situation count; Preco is the sum of unit
                        // values, so two lines of one product at 5 each give Preco 10.
                        wResult.Result.ItensPorCategoria = wItens.Where(w => w.Situacao == (byte)Movimento.SituacaoENUM.Concluido).GroupBy(x => x.Item).Select(x => new PosicaoCaixaProdutoViewModel
                        {
                            Produto = x.Key.Nome,
                            Quantidade = x.Sum(t => t.Qde),
                            Categoria = x.Key.Categoria != null ? x.Key.Categoria.Nome : "Nenhum",
                            Total = x.Sum(t => t.ValorTotal),
                            Preco = x.Sum(t => t.Valor)
                        }).ToList();
                    }

                    #endregion

                    #region Exibir Os 10 Produtos Mais Vendidos

                    if (filtros.ExibirOs10ProdutosMaisVendidos)
                    {
                        // Groups every fetched item by product with no situation filter, unlike
                        // the category list above.
                        wResult.Result.Itens10MaisVendidos = wItens.GroupBy(x => x.Item).Select(x => new PosicaoCaixaProdutoViewModel
                        {
                            Produto = x.Key.Nome,
                            Quantidade = x.Sum(t => t.Qde),
                            Categoria = x.Key.Categoria != null ? x.Key.Categoria.Nome : "Nenhum",
                            Total = x.Sum(t => t.ValorTotal),
                            Preco = x.Sum(t => t.Valor)
                        }).ToList();
                    }

                    #endregion

                    #region Exibir Movimemntos Por Categoria

                    if (filtros.ExibirMovimentosPorCategoria)
                    {
                        // One row per category, items without one together under "Nenhum".
                        // Produto is left unset.
                        wResult.Result.PedidosPorCategoria = wItens.GroupBy(x => x.Item.Categoria).Select(x => new PosicaoCaixaProdutoViewModel
                        {
                            Quantidade = x.Sum(t => t.Qde),
                            Categoria = x.Key != null ? x.Key.Nome : "Nenhum",
                            Total = x.Sum(t => t.ValorTotal),
                            Preco = x.Sum(t => t.Valor)
                        }).ToList();
                    }

                    #endregion
                }

                #endregion

                #region Exibir Vendas por Adiantamento

                if (filtros.ExibirAdiantamentos)
                {
                    // Advance lists are passed through as fetched, without mapping to another view
                    // model.
                    wResult.Result.AdiantamentosCaixa = wAdiantamentosCaixa;
                }

                if (filtros.ExibirAdiantamentosOutrosCaixa)
                {
                    wResult.Result.AdiantamentosOutroCaixa = wAdiantamentosOutrosCaixas;
                }

                #endregion

                #region Exibir Vendas Abertas

                if (filtros.ExibirVendasAbertas)
                {
                    // Open sales are looked up by company and the register's establishment, not by
                    // register; EstabelecimentoID.Value throws when the register has none, and the
                    // catch turns that into Message.
                    var wMovimentosAbertos = movimentoRepository.GetVendasAbertas(wCaixa.EmpresaID, wCaixa.EstabelecimentoID.Value);
                    wResult.Result.MovimentosAbertos = wMovimentosAbertos.Select(x => new PosicaoCaixaMovimentoViewModel
                    {
                        Inclusao = x.Inclusao,
                        Emissao = x.Emissao,
                        Codigo = x.Codigo,
                        VendedorNome = x.Vendedor != null ? x.Vendedor.Nome : string.Empty,
                        PessoaNome = x.Pessoa != null ? x.Pessoa.Nome : string.Empty,
                        SubTotal = x.SubTotal,
                        Desconto = x.Desconto,
                        Acrescimo = x.Acrescimo,
                        Total = x.Total,
                        Situacao = x.Situacao,
                        Modalidade = x.Modalidade
                    }).ToList();
                }

                #endregion

                #region Exibir Vendas Canceladas

                if (filtros.ExibirVendasCanceladas)
                {
                    // Same lookup scope and same precondition on EstabelecimentoID as the open
                    // sales above.
                    var wMovimentosCancelados = movimentoRepository.GetVendasCanceladas(wCaixa.EmpresaID, wCaixa.EstabelecimentoID.Value);
                    wResult.Result.MovimentosCancelados = wMovimentosCancelados.Select(x => new PosicaoCaixaMovimentoViewModel
                    {
                        Inclusao = x.Inclusao,
                        Emissao = x.Emissao,
                        Codigo = x.Codigo,
                        VendedorNome = x.Vendedor != null ? x.Vendedor.Nome : string.Empty,
                        PessoaNome = x.Pessoa != null ? x.Pessoa.Nome : string.Empty,
                        SubTotal = x.SubTotal,
                        Desconto = x.Desconto,
                        Acrescimo = x.Acrescimo,
                        Total = x.Total,
                        Situacao = x.Situacao,
                        Modalidade = x.Modalidade
                    }).ToList();
                }

                #endregion

                #region Exibir Vendas Por Forma de Pagamento Geral

                // Adds this register's advances to the per-method totals computed above.
                if (filtros.ExibirTotaisGeralPorFormaPagamento)
                {
                    var wTotaisPorFormaPagamento = new List<PosicaoCaixaFormaPagamentoViewModel>();
                    foreach (var wFormaPagamento in wFormasPagamento.OrderBy(x => x.Nome))
                    {
                        var wTotalVendaPorFormaPagamento = new PosicaoCaixaFormaPagamentoViewModel();
                        wTotalVendaPorFormaPagamento.ID = wFormaPagamento.ID;
                        wTotalVendaPorFormaPagamento.Nome = wFormaPagamento.Nome;
                        // The first term reads FormaPagamento as filled earlier, so it holds sales
                        // totals only when ExibirTotaisPorFormaPagamento was also set; otherwise
                        // only advances count.
                        wTotalVendaPorFormaPagamento.Total = wResult.Result.FormaPagamento.Where(w => w.ID == wFormaPagamento.ID).Sum(s => s.Total) + wAdiantamentosCaixa.Where(w => w.FormaPagamentoID == wFormaPagamento.ID).Sum(s => s.TotalRecebido);
                        if (wTotalVendaPorFormaPagamento.Total > 0)
                            wTotaisPorFormaPagamento.Add(wTotalVendaPorFormaPagamento);
                    }

                    wResult.Result.FormaPagamentoTotalGeral.AddRange(wTotaisPorFormaPagamento);
                }

                #endregion

                #endregion

                // Reached only when every requested section was built without an exception.
                wResult.Success = true;
            }
            catch (Exception ex)
            {
                // Success is not set on this path, and Result keeps whatever sections were filled
                // before the failure.
                wResult.Message = InnerException.Exception(ex);
            }

            // Both the success and the exception paths return here; only the two lookup failures
            // return earlier.
            return wResult;
        }
    }
}
