/*
 * Builds the cash-register position of a Caixa and produces daily dashboard figures from Movimento
 * and MovimentoItem data. The three-argument PosicaoCaixa runs a fixed chain of loaders that fill
 * the caixa's PosicaoCaixa* lists and totals from database queries and from the caixa's own loaded
 * collections. Calcula then derives counters from what those loaders wrote. SalvarSaldo reads
 * those lists, so it only works after they are filled, and FecharCaixa stamps the closing time,
 * runs SalvarSaldo and closes the movements. The dashboard methods each query one calendar day and
 * group the results in memory by hour, modalidade or item.
 */
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Financeiro;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {

        #region Posição de Caixas
        #region Funções Públicas

        /// <summary>
        /// Função que busca os Caixas aberto, ou seja que NÃO tem data de Fechamento.
        /// </summary>
        public Caixa Load(Usuario usuario)
        {
            try
            {
                Caixa caixa = new Caixa();

                // Include loads the Usuario navigation together with the caixa. The result is null
                // when the user has no caixa with an empty Fechamento. The query has no ordering,
                // so if several open caixas exist, which one is returned is not defined.
                caixa = db.Caixa.Include(i => i.Usuario).Where(w => w.UsuarioID == usuario.Id & w.Fechamento == null).FirstOrDefault();

                return caixa;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Função que carrega o caixa
        /// </summary>
        public void PosicaoCaixa(Usuario usuario, Caixa caixa)
        {
            try
            {
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que carrega as informações do caixa
        /// </summary>
        public void PosicaoCaixa(Usuario usuario, Caixa caixa, int contaFinanceira)
        {
            try
            {
                // The order matters: Calcula reads Recebimento and PosicaoCaixaMovimento, which
                // are only set by the loaders above it.
                CarregaMovimentos(caixa);
                CarregaSangriasSuprimentos(usuario, caixa);
                // Each call fills PosicaoCaixaPagamento and Pagamento when its argument equals
                // Conta.Tipos.Saida. Otherwise it fills PosicaoCaixaRecebimento and Recebimento.
                CarregaContaPagamento(caixa, 1);
                CarregaContaPagamento(caixa, 2);
                CarregaImpressoes(caixa);
                CarregaFormaPagamento(caixa);

                // This runs last because it reads Recebimento from CarregaContaPagamento and
                // PosicaoCaixaMovimento from CarregaMovimentos.
                Calcula(usuario, caixa, contaFinanceira);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que salva o saldo do caixa
        /// </summary>
        public void SalvarSaldo(Caixa caixa)
        {

            try
            {
                // Every Sum and Count here runs over the caixa's PosicaoCaixa* lists, so they must
                // already be filled. Enumerable.Sum and Count throw ArgumentNullException on a
                // null list.
                caixa.VendaPorPreco = caixa.PosicaoCaixaPreco.Sum(s => s.Total);
                caixa.RetornosEstornos = caixa.PosicaoCaixaEstorno.Count();

                // This overwrites the SuprimentosSangriasNegativo value that
                // CarregaSangriasSuprimentos had set, replacing it with the sum over
                // PosicaoTransferenciaFormaPagamentos.
                caixa.SuprimentosSangriasNegativo = caixa.PosicaoTransferenciaFormaPagamentos.Sum(s => s.FormaPagamento.Valor);

                caixa.SaldoInicial = caixa.ValorInicial;
                // Worked example: Recebimento 500, ValorInicial 100, Pagamento 150 and
                // SuprimentosSangriasNegativo 50 give an expected cash of 500 + 100 - 150 - 50 =
                // 400.
                caixa.SaldoDinheiroEsperado = caixa.Recebimento + caixa.ValorInicial - caixa.Pagamento - caixa.SuprimentosSangriasNegativo;

                // This adds up item quantities over every movement whose Modalidade is not Pedido.
                // It needs MovimentoItem loaded on each movement.
                caixa.NroProdutos = caixa.Movimentos.Where(w => w.Modalidade != (int)Movimento.Modalidades.Pedido).Sum(s => s.MovimentoItem.Sum(b => b.Qde));

                caixa.NroCancelamentos = caixa.PosicaoCaixaCancelamento.Count();

                // PosicaoCaixaModalidade holds one row per modalidade group plus the zero-total
                // rows that CarregaImpressoes adds. These counts are therefore counts of rows.
                // Modalidades 0 and 4 are both counted as balcão.
                caixa.NroPedidoBalcao = caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 0 || w.Modalidade == 4).Count();
                caixa.NroTotalPedidoBalcao = caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 0 || w.Modalidade == 4).Sum(s => s.Total);

                caixa.NroPedidoMesa = caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 1).Count();
                caixa.NroTotalPedidoMesa = caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 1).Sum(s => s.Total);

                caixa.NroPedidoComanda = caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 2).Count();
                caixa.NroTotalPedidoComanda = caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 2).Sum(s => s.Total);

                caixa.NroPedidoDelivery = caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 3).Count();
                caixa.NroTotalPedidoDelivery = caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 3).Sum(s => s.Total);

                caixa.TotalAPagar = caixa.PosicaoCaixaPagamento.Sum(s => s.Valor);
                caixa.TotalAReceber = caixa.PosicaoCaixaRecebimento.Sum(s => s.Valor);

                // Marking the entry Modified makes the save write all of the caixa's scalar
                // properties, including every total assigned above.
                db.Entry(caixa).State = EntityState.Modified;

                context.SaveChanges();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que busca as informações do caixa
        /// </summary>
        public Caixa CarregarCaixa(Usuario usuario, Caixa caixa)
        {
            try
            {
                // A null caixa, or one with ID 0 or less, is returned as it is, without loading
                // anything.
                if (caixa != null && caixa.ID > 0)
                {
                    PosicaoCaixa(usuario, caixa);
                }
                return caixa;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Função que carrega as informações do caixa
        /// </summary>
        public Caixa CarregarCaixa(Usuario usuario, Caixa caixa, int contaFinanceira)
        {
            try
            {
                // This uses the same guard as the two-argument overload. The contaFinanceira value
                // is passed on only to the full position load, where Calcula uses it.
                if (caixa != null && caixa.ID > 0)
                {
                    PosicaoCaixa(usuario, caixa, contaFinanceira);
                }
                return caixa;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// FUnção que inicializa o caixa
        /// </summary>
        public Caixa Iniciar(Caixa caixa, Usuario usuario)
        {
            try
            {
                // ValorInicial is the sum of every opening amount. For example, 100 in one payment
                // method and 0 in another give 100.
                caixa.Inclusao = DateTime.Now;
                caixa.UsuarioID = usuario.Id;
                caixa.ValorInicial = caixa.CaixaValor.Sum(s => s.ValorInicio);

                // Only opening rows with a positive ValorInicio are handed to
                // CaixaValorRepository, together with the caixa's Unidade and the user.
                new CaixaValorRepository(context).SalvarFormaPagamento(caixa.CaixaValor.Where(w => w.ValorInicio > 0).ToList(), caixa.Unidade, usuario);

                // The in-memory CaixaValor collection is replaced by the rows the database returns
                // for caixa.ID.
                caixa.CaixaValor = db.CaixaValor.Where(w => w.CaixaID == caixa.ID).ToList();

                context.SaveChanges(usuario);

                return caixa;
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the same exception to the caller.
                throw;
            }

        }

        /// <summary>
        /// Função que verifica se há upgrade para a versão do caixa
        /// </summary>
        public bool ConferirCaixa(Caixa caixa, Usuario usuario)
        {
            try
            {
                // Returns true for every input, and neither argument is read.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que fecha o caixa
        /// </summary>
        public Caixa FecharCaixa(Usuario usuario, Caixa caixa)
        {

            try
            {
                // Once this is saved, Load and BuscarAbertoUnidade no longer find this caixa,
                // because both filter on Fechamento == null.
                caixa.Fechamento = DateTime.Now;

                // A price list that no movement of this caixa used gets Situacao 0. Both Precos
                // and Movimentos must be loaded, because foreach over a null collection throws.
                foreach (Preco p in caixa.Precos)
                {
                    if (caixa.Movimentos.Where(w => w.PrecoID == p.ID).Count() == 0)
                        p.Situacao = 0;
                }

                // Only accounts whose origin is Venda or Compra get their Situacao replaced by the
                // value returned by Conta.Conferir.
                foreach (Conta conta in caixa.Contas.Where(w => w.Origem == (byte)Conta.Origens.Venda || w.Origem == (byte)Conta.Origens.Compra))
                    conta.Situacao = conta.Conferir();

                //Carrega as informações
                PosicaoCaixa(usuario, caixa);

                // SalvarSaldo already saves the caixa with its totals. The movement closing below
                // is written by the later SaveChanges(usuario).
                SalvarSaldo(caixa);

                //Close dos Movimentos
                caixa.OcorrenciaDevolucaoIndevida = db.Movimento.Where(w => w.Modalidade == (int)Movimento.Modalidades.Pedido && w.CaixaID == caixa.ID && (w.Situacao == (int)Movimento.Situacoes.Devolvido) && (w.Contas.Where(ww => ww.Situacao == 0 && ww.Tipo == 0).Count() > 0)).ToList().Count();

                // Returned movements are skipped, and every other movement of the caixa has Close
                // called on it.
                foreach (Movimento mov in caixa.Movimentos.Where(w => w.Situacao != (int)Movimento.Situacoes.Devolvido))
                {
                    mov.Close();
                }

                context.SaveChanges(usuario);

                return caixa;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Função que busca o usuario do caixa aberto
        /// </summary>
        /// <param name="unidade"> unidade para a busca</param>
        /// <returns> retorna o caixa aberto</returns>
        public Caixa BuscarAbertoUnidade(Models.Localizacao.Unidade unidade)
        {
            try
            {
                // Returns the open caixa of the unit, or null when there is none. Unlike Load, it
                // does not include the Usuario navigation.
                return db.Caixa.Where(w => w.UnidadeID == unidade.ID & w.Fechamento == null).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #endregion
        #region Funções Privadas

        /// <summary>
        /// Função que carrega as informações dos movimentos do caixa aberto
        /// </summary>
        private void CarregaMovimentos(Caixa caixa)
        {
            try
            {
                // The projection runs in SQL and covers every movement of the caixa, whatever its
                // Situacao. A missing Vendedor or Pessoa becomes an empty string.
                caixa.PosicaoCaixaMovimento = db.Movimento.Where(w => w.CaixaID == caixa.ID).Select(x => new PosicaoCaixaMovimentoViewModel
                {
                    ID = x.ID,
                    Inclusao = x.Inclusao,
                    Emissao = x.Emissao,
                    Codigo = x.Codigo,
                    VendedorNome = x.Vendedor != null ? x.Vendedor.Nome : "",
                    PessoaNome = x.Pessoa != null ? x.Pessoa.Nome : "",
                    SubTotal = x.SubTotal,
                    Desconto = x.Desconto,
                    Acrescimo = x.Acrescimo,
                    Total = x.Total,
                    Situacao = x.Situacao,
                    Modalidade = x.Modalidade
                }).ToList();

                // This sums all movements, cancelled ones included. For example, totals of 40, 60
                // and a cancelled 10 give 110.
                caixa.ValoresInformados = caixa.PosicaoCaixaMovimento.Sum(s => s.Total);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que carrega as sangrias e suprimentos
        /// </summary>
        private void CarregaSangriasSuprimentos(Usuario usuario, Caixa caixa)
        {
            try
            {
                // Transfers whose destination is this caixa are read first. Only their sum goes
                // into SuprimentosSangriasNegativo, because the outgoing transfers are appended
                // afterwards.
                caixa.PosicaoCaixaSangriasSuprimento = db.TransferenciaConta.Where(w => w.CaixaDestino.ID == caixa.ID).Select(x => new PosicaoCaixaSangriasSuprimentoViewModel
                {
                    ID = x.ID,
                    Data = x.Data,
                    ContaFinanceira = x.ContaFinanceiraDestino.Nome,
                    Valor = x.Valor,
                    Observacao = x.Observacao
                }).ToList();

                caixa.SuprimentosSangriasNegativo = caixa.PosicaoCaixaSangriasSuprimento.Sum(s => s.Valor);

                // Outgoing transfers are added to the same list, showing the origin account's
                // name. Rows carry no direction field, and Valor is the stored amount in both
                // cases.
                caixa.PosicaoCaixaSangriasSuprimento.AddRange(db.TransferenciaConta.Where(w => w.CaixaOrigem.ID == caixa.ID).Select(x => new PosicaoCaixaSangriasSuprimentoViewModel
                {
                    ID = x.ID,
                    Data = x.Data,
                    ContaFinanceira = x.ContaFinanceiraOrigem.Nome,
                    Valor = x.Valor,
                    Observacao = x.Observacao
                }).ToList());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que carrega as contas e os pagamentos e recebimentos de as contas
        /// </summary>
        private void CarregaContaPagamento(Caixa caixa, byte tipoLancamento)
        {
            try
            {
                if (tipoLancamento == (byte)Conta.Tipos.Saida)
                {
                    // Each ContaPagamento of an outgoing account becomes its own row, with Valor
                    // set to that payment's Total. FormaPagamento shows the name of the account's
                    // first payment, so every row of a split account shows the same name.
                    caixa.PosicaoCaixaPagamento = db.ContaPagamento.Where(w => w.Conta.CaixaID == caixa.ID && w.Conta.Tipo == (int)Conta.Tipos.Saida).Select(x => new PosicaoCaixaLancamentoViewModel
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

                    // Pagamento is later subtracted in SalvarSaldo's expected-cash formula.
                    caixa.Pagamento = caixa.PosicaoCaixaPagamento.Sum(s => s.Valor);

                }
                else
                {
                    caixa.PosicaoCaixaRecebimento = db.ContaPagamento.Where(w => w.Conta.CaixaID == caixa.ID && w.Conta.Tipo == (int)Conta.Tipos.Entrada).Select(x => new PosicaoCaixaLancamentoViewModel
                    {
                        Data = x.Conta.Emissao,
                        Tipo = x.Conta.Tipo,
                        TipoNome = x.Conta.TipoNome,
                        PlanoConta = x.Conta.PlanoConta.Nome,
                        Participante = x.Conta.Pessoa.Nome,
                        FormaPagamento = x.Conta.ContaPagamento.FirstOrDefault().FormaPagamento.Nome,
                        Valor = x.Total,
                        Historico = x.Conta.Historico,
                        ContaID = x.ContaID,
                    }).ToList();

                    // Recebimento feeds both SalvarSaldo's expected cash and the Saldo computed in
                    // Calcula.
                    caixa.Recebimento = caixa.PosicaoCaixaRecebimento.Sum(s => s.Valor);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que carrega a posição ds caixas por impressão
        /// </summary>
        private void CarregaImpressoes(Caixa caixa)
        {
            try
            {
                // This is reset to zero and nothing else in this method changes it.
                caixa.NroSemImpressao = 0;

                #region PosicaoCaixaProduto
                // One query loads every item of this caixa's movements with Movimento, Item and
                // Categoria included. Both the product grouping and the category grouping reuse
                // this list.
                List<MovimentoItem> listaItens = db.MovimentoItem.Include(i => i.Movimento).Include(i => i.Item).Include(i => i.Item.Categoria)
                                                .Where(w => w.Movimento.CaixaID == caixa.ID).ToList();

                // Grouping is by Item instance, which works because the context returns one
                // tracked instance per key. Items from movements in every situation are included.
                caixa.PosicaoCaixaProduto = listaItens.GroupBy(g => g.Item)
                    .Select(x => new PosicaoCaixaProdutoViewModel
                    {
                        Produto = x.Key.Nome,
                        Quantidade = x.Sum(t => t.Qde),
                        Total = x.Sum(t => t.ValorTotal),
                    }).ToList();

                // This is the total quantity over all products. For example, 3 of one item and 2
                // of another give 5.
                caixa.ProdutosSemImpressao = caixa.PosicaoCaixaProduto.Sum(s => s.Quantidade);

                #endregion

                #region PosicaoCaixaCategoria

                // Groups by category, so items of the same category share one row.
                caixa.PosicaoCaixaCategoria = listaItens.GroupBy(g => g.Item.Categoria, g => g)
                     .Select(x => new PosicaoCaixaCategoriaViewModel
                     {
                         Categoria = x.Key != null ? x.Key.Nome : "Nenhum",
                         Quantidade = x.Sum(t => t.Qde),
                         Total = x.Sum(t => t.ValorTotal)
                     }).ToList();

                #endregion

                #region PosicaoCaixaModalidade

                // Starting with an empty list lets the placeholder AddRange below work even when
                // no movement is finalized.
                caixa.PosicaoCaixaModalidade = new List<PosicaoCaixaModalidadeViewModel>();
                // With a null Movimentos, the null-conditional yields null, null > 0 is false, and
                // the list stays empty.
                if (caixa.Movimentos?.Where(w => w.Situacao == (byte)Movimento.Situacoes.Finalizado).Count() > 0)
                {
                    caixa.PosicaoCaixaModalidade = caixa.Movimentos.Where(w => w.Situacao == (byte)Movimento.Situacoes.Finalizado)
                        .GroupBy(g => g.Modalidade, g => g)
                        .Select(x => new PosicaoCaixaModalidadeViewModel
                        {
                            Modalidade = x.Key,
                            Total = x.Sum(t => t.Total)
                        }).ToList();
                }

                // For each of modalidades 0 to 3 that has no row, a zero-total row is added, and
                // modalidade 4 counts as 0 here. For example, finalized movements only in 1 and 4
                // end up as rows 1 and 4 plus zero rows for 2 and 3.
                List<PosicaoCaixaModalidadeViewModel> modalidades = new List<PosicaoCaixaModalidadeViewModel>();

                if (caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 0 || w.Modalidade == 4).Count() == 0)
                    modalidades.Add(new PosicaoCaixaModalidadeViewModel { Modalidade = 0, Total = 0 });
                if (caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 1).Count() == 0)
                    modalidades.Add(new PosicaoCaixaModalidadeViewModel { Modalidade = 1, Total = 0 });
                if (caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 2).Count() == 0)
                    modalidades.Add(new PosicaoCaixaModalidadeViewModel { Modalidade = 2, Total = 0 });
                if (caixa.PosicaoCaixaModalidade.Where(w => w.Modalidade == 3).Count() == 0)
                    modalidades.Add(new PosicaoCaixaModalidadeViewModel { Modalidade = 3, Total = 0 });

                caixa.PosicaoCaixaModalidade.AddRange(modalidades);

                #endregion


                #region PosicaoCaixaPreco

                // Without loaded Precos, the list is empty, so SalvarSaldo still has a list to
                // sum.
                if (caixa.Precos != null)
                {
                    // NroPedidos counts movements that have a price and situation 0 or 1.
                    // movimentosComPreco is null when Movimentos is null, and then the count becomes 0.
                    var movimentosComPreco = caixa.Movimentos == null ? null : caixa.Movimentos.Where(w => w.PrecoID.HasValue && (w.Situacao == (int)Movimento.Situacoes.EmAberto || w.Situacao == (int)Movimento.Situacoes.Finalizado));

                    // Only active prices appear. Total sums open and finalized movements that use
                    // the price, and ?? 0 covers a null Movimentos. For example, open 30 plus
                    // finalized 70 gives 100 with NroPedidos 2.
                    caixa.PosicaoCaixaPreco = caixa.Precos.Where(w => w.Situacao == (byte)Preco.Situacoes.Ativo).Select(x => new PosicaoCaixaPrecoViewModel
                    {
                        ID = x.ID,
                        Nome = x.Nome,
                        Total = caixa.Movimentos?.Where(w => w.PrecoID == x.ID && (w.Situacao == (int)Movimento.Situacoes.EmAberto || w.Situacao == (int)Movimento.Situacoes.Finalizado)).Sum(s => s.Total) ?? 0,
                        NroPedidos = movimentosComPreco == null ? 0 : movimentosComPreco.Count(w => w.PrecoID == x.ID)
                    }).ToList();
                }
                else
                {
                    caixa.PosicaoCaixaPreco = new List<PosicaoCaixaPrecoViewModel>();
                }


                #endregion

                #region PosicaoCaixaCancelamento

                // When Movimentos is null, the ?? falls back to an empty list, which keeps
                // SalvarSaldo's Count from throwing.
                caixa.PosicaoCaixaCancelamento = caixa.Movimentos?.Where(w => w.Situacao == (int)Movimento.Situacoes.Cancelado).Select(x => new PosicaoCaixaCancelamentoViewModel
                {
                    Emissao = x.Emissao,
                    Codigo = x.Codigo,
                    PessoaNome = x.Pessoa != null ? x.Pessoa.Nome : "",
                    Total = x.Total,
                    Modalidade = x.Modalidade,
                    CanceladoPor = x.CanceladoPor,
                    CanceladoEm = x.Cancelamento
                }).ToList() ?? new List<PosicaoCaixaCancelamentoViewModel>();

                #endregion

                #region PosicaoCaixaEstorno

                // A returned Pedido movement is listed only if at least one of its accounts has
                // Situacao 0 and Tipo 0. Contas must be loaded on each movement.
                caixa.PosicaoCaixaEstorno = caixa.Movimentos?.Where(w => w.Modalidade == (int)Movimento.Modalidades.Pedido && w.Situacao == (int)Movimento.Situacoes.Devolvido && (w.Contas.Where(ww => ww.Situacao == 0 && ww.Tipo == 0).Count() > 0)).Select(x => new PosicaoCaixaEstornoViewModel
                {
                    Emissao = x.Emissao,
                    Codigo = x.Codigo,
                    PessoaNome = x.Pessoa != null ? x.Pessoa.Nome : "",
                    Total = x.Total,
                    Modalidade = x.Modalidade,
                    DevolvidoPor = x.DevolvidoPor,
                    DevolvidoEm = x.Devolvido
                }).ToList() ?? new List<PosicaoCaixaEstornoViewModel>();

                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que carrega as formas de pagamento
        /// </summary>
        private void CarregaFormaPagamento(Caixa caixa)
        {
            try
            {
                // Payment methods are kept when they have Status 0, a Tipo of 0, 2, 4 or 5, are
                // linked to the caixa's unit, and are not of sangria or suprimento origin. In SQL,
                // the single-bar | works as an OR.
                List<FormaPagamento> formasPagamento = db.FormaPagamento.Include(i => i.ContaFinanceira).Include(i => i.ContaFinanceira.Contas).Where(w => w.Status == 0 && w.Origem != (byte)FormaPagamento.Origens.sangria && w.Origem != (byte)FormaPagamento.Origens.suprimento && (w.Tipo == 0 | w.Tipo == 5 | w.Tipo == 2 | w.Tipo == 4) && w.Unidades.Where(ww => ww.ID == caixa.UnidadeID).Count() > 0).ToList();

                // Each method's Total is its opening value plus payments and receipts made with
                // it. A method with no opening row contributes 0 for that part. For example, 50 +
                // 30 + 120 = 200.
                caixa.PosicaoCaixaFormaPagamento = formasPagamento.Select(x => new PosicaoCaixaFormaPagamentoViewModel
                {
                    ID = x.ID,
                    ContaFinanceira = x.ContaFinanceira != null ? x.ContaFinanceira.Nome : "Nenhuma",
                    Nome = x.Nome,
                    Total = caixa.CaixaValor.Where(f => f.CaixaID == caixa.ID && f.FormaPagamentoID == x.ID).Select(s => s.ValorInicio).FirstOrDefault() + caixa.ContasPagamento.Where(a => a.FormaPagamentoID == x.ID).Sum(s => s.Total) + caixa.ContasRecebimento.Where(a => a.FormaPagamentoID == x.ID).Sum(s => s.Total),
                }).ToList();

                // PosicaoCaixaSaldoInicial is assigned only when some opening value is positive;
                // otherwise it keeps whatever it held before. FormaPagamento must be loaded on
                // each CaixaValor.
                if (caixa.CaixaValor.Any(a => a.ValorInicio > 0))
                {
                    caixa.PosicaoCaixaSaldoInicial = caixa.CaixaValor.Where(w => w.ValorInicio > 0).Select(x => new PosicaoCaixaSaldoInicialViewModel
                    {
                        FormaPagamento = x.FormaPagamento.Nome,
                        Valor = x.ValorInicio,
                    }).ToList();
                }

                // Adquirente rows are kept only when their Nome equals one of these two strings
                // exactly.
                string[] filtro = { "Cartão de Crédito", "Cartão de Débito" };

                // Entries with a Valor of zero or less are dropped before the name filter is
                // applied.
                List<FormaPagamentoViewModel> listaAdquirentesFiltrada = new AdquirenteRepository(context).CarregaFormaPagamento().Where(w => (w.Valor > 0)).ToList();

                caixa.PosicaoCaixaAdquirente = listaAdquirentesFiltrada
                    .Where(w => filtro.Contains(w.Nome))
                    .Select(x => new PosicaoCaixaAquirenteViewModel
                    {
                        AdquirenteNome = x.Nome,
                        Valor = x.Valor,
                        Taxa = x.Taxa,
                        TaxaValor = x.TaxaValor
                    }).ToList();

                // Net is gross minus fees. For example, Valor 1000 and 300 with TaxaValor 25 and 6
                // give 1300 - 31 = 1269.
                caixa.TotalAdquirenteLiquido = caixa.PosicaoCaixaAdquirente.Sum(s => s.Valor) - caixa.PosicaoCaixaAdquirente.Sum(s => s.TaxaValor);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Função que carrega o cixa e as relações nele existente
        /// </summary>
        private void Calcula(Usuario usuario, Caixa caixa, int contaFinanceira)
        {
            // This sums payments and receipts whose payment method belongs to the financial
            // account with the given ID. Each FormaPagamento and its ContaFinanceira must be set
            // for the filter to read them.
            caixa.NroLancamento =
                
                caixa.ContasPagamento
                .Where(w => w.FormaPagamento.ContaFinanceira.ID == contaFinanceira
                            || (w.IsTransferencia && w.FormaPagamento.ContaFinanceira.ID == contaFinanceira))
                .Sum(s => s.Total) +
                caixa.ContasRecebimento
                .Where(w => w.FormaPagamento.ContaFinanceira.ID == contaFinanceira)
                .Sum(s => s.Total);

            // A null SaldoDinheiro counts as 0. For example, Recebimento 500 and SaldoDinheiro 480
            // give a Saldo of 20.
            caixa.Saldo = caixa.Recebimento - ((caixa.SaldoDinheiro ?? 0));

            // This counts Pedido movements in every situation, including cancelled and returned
            // ones.
            caixa.NroPedido =
                 caixa.Movimentos
                .Where(w => w.Modalidade == (byte)Movimento.Modalidades.Pedido)
                .Count();


            // Despite its name, NroVenda holds a sum of Total over finalized Pedido movements, not
            // a count.
            caixa.NroVenda = caixa.PosicaoCaixaMovimento
                .Where(w => w.Situacao == (int)Movimento.Situacoes.Finalizado && w.Modalidade == (int)Movimento.Modalidades.Pedido).Sum(s => s.Total);


            // SalvarSaldo later overwrites this with PosicaoCaixaCancelamento.Count(), which
            // applies the same filter to the same Movimentos.
            caixa.NroCancelamentos = caixa.Movimentos
                .Where(w => w.Situacao == (int)Movimento.Situacoes.Cancelado)
                .Count();

        }

        #endregion
        #endregion

        #region Dashboards Loja

        const int ID_FORMA_PGTO_LOJA_WEB = 9999;
        const string NOME_FORMA_PGTO_LOJA_WEB = "Loja Web";

        /// <summary>
        /// Dashboards do Caixa
        /// 
        /// Função que busca as informações de Venda por Hora
        /// </summary>
        public List<PosicaoCaixaPedidosPorHoraViewModel> BuscarPedidosPorHora(DateTime data, byte? canal = null)
        {
            try
            {
                // TruncateTime drops the time of Emissao, so a row matches only when data has a
                // zero time part.
                var query = db.Movimento.Where(w => (DbFunctions.TruncateTime(w.Emissao) == (data))
                                                    && ((byte)Movimento.Situacoes.Finalizado == w.Situacao));

                // A null canal means movements of every modalidade are included.
                if (canal != null)
                    query = query.Where(w => w.Modalidade == canal); // Significa que o usuário selecionou para filtra o canal

                var movimentos = query.Select(s => s).ToList();

                List<PosicaoCaixaPedidosPorHoraViewModel> resultado = new List<PosicaoCaixaPedidosPorHoraViewModel>();

                // A day with no finalized movement returns an empty list.
                if (movimentos.Count() > 0)
                {
                    // Grouping happens in memory by hour and modalidade, and hours with no sales
                    // get no row. For example, orders at 10:15 and 10:40 in modalidade 3 become
                    // one row with Hora 10, Modalidade 3 and their summed Total.
                    resultado = movimentos.GroupBy(g => new { g.Emissao.Hour, g.Modalidade }, g => g)
                    .Select(x => new PosicaoCaixaPedidosPorHoraViewModel
                    {
                        Hora = x.Key.Hour,
                        Modalidade = x.Key.Modalidade,
                        Total = x.Sum(t => t.Total),

                    }).ToList();
                }



                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que buscas as informações dos produtos vendidos por hora
        /// </summary>
        public List<PosicaoCaixaPedidosPorHoraViewModel> BuscarPorHoraProduto(DateTime data)
        {
            try
            {
                // Selects movements emitted that day with situation Finalizado, grouped by emission
                // hour.
                var movimentos = db.Movimento.Where(w => (DbFunctions.TruncateTime(w.Emissao) == (data))
                                                    && ((byte)Movimento.Situacoes.Finalizado == w.Situacao)).Select(s => s).ToList();

                List<PosicaoCaixaPedidosPorHoraViewModel> resultado = new List<PosicaoCaixaPedidosPorHoraViewModel>();

                if (movimentos.Count() > 0)
                {
                    // Grouping here is by hour only, so every modalidade of the same hour shares
                    // one row.
                    resultado = movimentos.GroupBy(g => g.Emissao.Hour, g => g)
                        .Select(x => new PosicaoCaixaPedidosPorHoraViewModel
                        {
                            Hora = x.Key,
                            Total = x.Sum(t => t.Total),

                        }).ToList();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Dashboards do Caixa
        /// 
        /// Função que busca as devoluções por hora
        /// </summary>
        public List<PosicaoCaixaPedidosPorHoraViewModel> BuscarDevolucoesPorHora(DateTime data)
        {
            try
            {
                // The day filter uses the Devolvido date, but the grouping below uses the hour of
                // Emissao. For example, an order emitted at 22:00 and returned the next day is
                // reported under hour 22 for that next day.
                var movimentos = db.Movimento.Where(w => (DbFunctions.TruncateTime(w.Devolvido) == (data))
                                                     && ((byte)Movimento.Situacoes.Devolvido == w.Situacao)).Select(s => s).ToList();

                List<PosicaoCaixaPedidosPorHoraViewModel> resultado = new List<PosicaoCaixaPedidosPorHoraViewModel>();

                if (movimentos.Count() > 0)
                {
                    resultado = movimentos.GroupBy(g => g.Emissao.Hour, g => g)
                    .Select(x => new PosicaoCaixaPedidosPorHoraViewModel
                    {
                        Hora = x.Key,
                        Total = x.Sum(t => t.Total),

                    }).ToList();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #endregion

        #region Dashboards Delivery

        /// <summary>
        /// Dashboards do Caixa
        /// 
        /// Função pra pegar os Pedidos pelo Delivery
        /// </summary>
        public List<PosicaoCaixaPedidosPorHoraViewModel> BuscarDeliveryPedidos(DateTime data)
        {
            try
            {
                // Grouping runs in the database and gives one total per modalidade for the whole
                // day, leaving Hora at its default.
                return db.Movimento.Where(w => (DbFunctions.TruncateTime(w.Emissao) == (data))
                                                     && ((byte)Movimento.Situacoes.Finalizado == w.Situacao))
                    .GroupBy(g => g.Modalidade, g => g)
                    .Select(x => new PosicaoCaixaPedidosPorHoraViewModel
                    {
                        Modalidade = x.Key,
                        Total = x.Sum(t => t.Total),

                    }).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Dashboards do Delivery
        /// 
        /// Função para pegar os totais de vendas 
        /// </summary>
        public List<PosicaoCaixaProdutoViewModel> BuscarDeliveryProdutos(DateTime data)
        {
            try
            {
                // The situation test is on the item's own Situacao, while the day comes from its
                // movement's Emissao. No modalidade filter is applied.
                List<MovimentoItem> itens = db.MovimentoItem.Include(i => i.Movimento).Where(w => w.Situacao == (byte)Movimento.Situacoes.Finalizado
                    && (DbFunctions.TruncateTime(w.Movimento.Emissao)) == (data)).Include(i => i.Item).Include(i => i.Item.Categoria).ToList();

                List<PosicaoCaixaProdutoViewModel> resultado = new List<PosicaoCaixaProdutoViewModel>();

                if (itens.Count() > 0)
                {
                    resultado = itens.GroupBy(g => g.Item, g => g)
                        .Select(x => new PosicaoCaixaProdutoViewModel
                        {
                            Produto = x.Key.Nome,
                            Quantidade = x.Sum(t => t.Qde),
                            Total = x.Sum(t => t.ValorTotal)
                        }).ToList();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que pega os produtos vendidos para o Dashboard
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<PosicaoCaixaProdutoViewModel> BuscarProdutos(DateTime data)
        {
            try
            {
                List<MovimentoItem> itens = db.MovimentoItem.Include(i => i.Movimento).Where(w => w.Situacao == (byte)Movimento.Situacoes.Finalizado
                    && (DbFunctions.TruncateTime(w.Movimento.Emissao)) == (data)).Include(i => i.Item).Include(i => i.Item.Categoria).ToList();

                List<PosicaoCaixaProdutoViewModel> resultado = new List<PosicaoCaixaProdutoViewModel>();

                if (itens.Count() > 0)
                {
                    // Preco is the sum of the unit Valor across the item's lines, not an average.
                    // For example, three lines at 5.00 give 15.00.
                    resultado = itens.GroupBy(g => g.Item, g => g)
                        .Select(x => new PosicaoCaixaProdutoViewModel
                        {
                            Produto = x.Key.Nome,
                            Quantidade = x.Sum(t => t.Qde),
                            Categoria = x.Key.Categoria != null ? x.Key.Categoria.Nome : "Nenhum",
                            Total = x.Sum(t => t.ValorTotal),
                            Preco = x.Sum(t => t.Valor)
                        }).ToList();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Função que busca o total de um produto separadamente sobre os totais
        /// </summary>
        public List<PosicaoCaixaProdutoViewModel> BuscarTotalProdutos(DateTime data)
        {
            try
            {
                List<MovimentoItem> itens = db.MovimentoItem.Include(i => i.Movimento).Where(w => w.Situacao == (byte)Movimento.Situacoes.Finalizado
                    && (DbFunctions.TruncateTime(w.Movimento.Emissao)) == (data)).Include(i => i.Item).Include(i => i.Item.Categoria).ToList();

                List<PosicaoCaixaProdutoViewModel> resultado = new List<PosicaoCaixaProdutoViewModel>();

                if (itens.Count() > 0)
                {
                    // Produto is not set here, so each row per item carries only category,
                    // quantity and money totals.
                    resultado = itens.GroupBy(g => g.Item, g => g)
                        .Select(x => new PosicaoCaixaProdutoViewModel
                        {
                            Quantidade = x.Sum(t => t.Qde),
                            Categoria = x.Key.Categoria != null ? x.Key.Categoria.Nome : "Nenhum",
                            Total = x.Sum(t => t.ValorTotal),
                            Preco = x.Sum(t => t.Valor)
                        }).ToList();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Função que pega os pedidos devolvidos para o Dashboard
        /// </summary>
        public List<PosicaoCaixaProdutoViewModel> BuscarProdutosDevolvidos(DateTime data)
        {
            try
            {
                // This uses the item's own Devolvido situation, and the day comes from the
                // movement's Emissao date rather than its return date.
                List<MovimentoItem> itens = db.MovimentoItem.Include(i => i.Movimento).Where(w => w.Situacao == (byte)Movimento.Situacoes.Devolvido
                    && (DbFunctions.TruncateTime(w.Movimento.Emissao)) == (data)).Include(i => i.Item).Include(i => i.Item.Categoria).ToList();

                List<PosicaoCaixaProdutoViewModel> resultado = new List<PosicaoCaixaProdutoViewModel>();

                if (itens.Count() > 0)
                {
                    resultado = itens.GroupBy(g => g.Item, g => g)
                        .Select(x => new PosicaoCaixaProdutoViewModel
                        {
                            Produto = x.Key.Nome,
                            Quantidade = x.Sum(t => t.Qde),
                            Categoria = x.Key.Categoria != null ? x.Key.Categoria.Nome : "Nenhum",
                            Total = x.Sum(t => t.ValorTotal),
                            Preco = x.Sum(t => t.Valor)
                        }).ToList();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Dashboards do Caixa
        /// 
        /// Função que busca a informação de devolução dos produtos
        /// </summary>
        public List<PosicaoCaixaProdutoViewModel> BuscarDevolucoesProduto(DateTime data)
        {

            try
            {
                // Here the movement's Situacao and its Devolvido date decide which items are
                // included, and the item's own situation is not checked.
                var itens = db.MovimentoItem.Where(w => w.Movimento.Situacao == (byte)Movimento.Situacoes.Devolvido
                    && (DbFunctions.TruncateTime(w.Movimento.Devolvido)) == (data)).Include(i => i.Item).Include(i => i.Item.Categoria).ToList();

                List<PosicaoCaixaProdutoViewModel> resultado = new List<PosicaoCaixaProdutoViewModel>();

                if (itens.Count() > 0)
                {
                    resultado = itens.GroupBy(g => g.Item)
                        .Select(x => new PosicaoCaixaProdutoViewModel
                        {
                            Produto = x.Key.Nome,
                            Quantidade = x.Sum(t => t.Qde),
                            Categoria = x.Key.Categoria != null ? x.Key.Categoria.Nome : "Nenhum",
                            Total = x.Sum(t => t.ValorTotal),
                            Preco = x.Sum(t => t.Valor)
                        }).ToList();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        /// <summary>
        /// Função que pega os pedidos que estão em aberto para o Dashboard
        /// </summary>
        public List<PosicaoCaixaProdutoViewModel> BuscarProdutosEmAberto(DateTime data)
        {
            try
            {
                // Items are selected by their own EmAberto situation on the movement's Emissao
                // day, and the grouping matches BuscarProdutos.
                List<MovimentoItem> itens = db.MovimentoItem.Include(i => i.Movimento).Where(w => w.Situacao == (byte)Movimento.Situacoes.EmAberto
                    && (DbFunctions.TruncateTime(w.Movimento.Emissao)) == (data)).Include(i => i.Item).Include(i => i.Item.Categoria).ToList();

                List<PosicaoCaixaProdutoViewModel> resultado = new List<PosicaoCaixaProdutoViewModel>();

                if (itens.Count() > 0)
                {
                    resultado = itens.GroupBy(g => g.Item, g => g)
                        .Select(x => new PosicaoCaixaProdutoViewModel
                        {
                            Produto = x.Key.Nome,
                            Quantidade = x.Sum(t => t.Qde),
                            Categoria = x.Key.Categoria != null ? x.Key.Categoria.Nome : "Nenhum",
                            Total = x.Sum(t => t.ValorTotal),
                            Preco = x.Sum(t => t.Valor)
                        }).ToList();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
