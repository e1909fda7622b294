/*
 * Closes a sale movement inside one database transaction. It reloads the stored movement and
 * checks it against the user's company. It then resolves the sale account, result center and cash
 * register, reconciles the payment total with the movement total within a 0.05 tolerance, syncs
 * the payment lines, regenerates receivables and finalizes any linked order, event, marketplace
 * order and stock rows. The flags sincronizacao and recalculaCaixa turn off side effects such as
 * the emission-date reset, the log entry, event closing and most marketplace status updates. After
 * the main save, TEF and POS records are linked to payment IDs, and only then is the transaction
 * committed.
 */
using Microsoft.AspNet.Identity;
using Models.Movimentacao;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using Infra.Resource;
using Models.Seguranca;

namespace Repository.Movimentacao
{
    public partial class MovimentoRepository : GenericRepository<Models.Movimentacao.Movimento>
    {
        /// <summary>
        /// The movimento argument supplies totals, payments, origin and modality, but only the
        /// record reloaded by movimento.ID is written. caixaTipo is used only when movimento has no
        /// CaixaID, and validarInformacoesGerarContas both picks the save method and is passed on
        /// to GeraContasVendas.
        /// </summary>
        public void VendaFechar(Movimento movimento, Models.Seguranca.Usuario usuario, byte caixaTipo = (byte)Enumerador.Movimentacao.CaixaTipo.EmUso, bool validarInformacoesGerarContas = true, bool sincronizacao = false, bool recalculaCaixa = false)
        {
            // Repositories created below receive this same context, and every SaveChanges call
            // runs under this transaction; if Commit is not reached, disposing the transaction
            // rolls back everything.
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    // A movement from another company, or one whose Natureza is not Entrada, gets
                    // the same "not found" message as a missing one.
                    var entity = ObterPorId(movimento.ID);
                    if (entity == null ||
                        entity.EmpresaID != usuario.EmpresaID ||
                        entity.Natureza != (byte)Movimento.NaturezaOperacao.Entrada)
                    {
                        throw new Exception($"Venda não encontrada");
                    }
                    // Only a cancelled sale is refused here, so an already confirmed sale can pass
                    // through again, for example with recalculaCaixa.
                    if (entity.Situacao == (byte)Movimento.SituacaoMovimento.Cancelado)
                    {
                        throw new Exception("Venda se encontra cancelada");
                    }

                    var painelControleRepository = new Repository.Configuracao.PainelControleRepository(context);
                    var painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);

                    if (painelControle == null)
                    {
                        throw new Exception("Painel de Controle não configurado");
                    }

                    // The zero is never used, because the next branch either assigns the panel's
                    // account or throws.
                    var planoContaGeralID = (long)0;

                    if (painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.VendaPlanoContaID != null)
                    {
                        planoContaGeralID = painelControle.PainelControleMovimentacao.VendaPlanoContaID.Value;
                    }
                    else
                    {
                        throw new Exception("Plano de Conta da Venda não configurado no Painel de Controle");
                    }

                    // When the navigation property is not loaded, the person is read untracked,
                    // because only its PlanoContaVendaID is needed.
                    var pessoa = entity.Pessoa;

                    if (pessoa == null)
                    {
                        pessoa = context.Pessoa.AsNoTracking().FirstOrDefault(f => f.ID == entity.PessoaID);
                    }

                    // The person's own sale account overrides the panel's: with panel account 10
                    // and person account 25, account 25 is used, and it must still belong to the
                    // user's company below.
                    if (pessoa.PlanoContaVendaID != null)
                    {
                        planoContaGeralID = pessoa.PlanoContaVendaID.Value;
                    }

                    var planoContaRepository = new Repository.Financeiro.PlanoContaRepository(context);
                    var planoContaGeral = planoContaRepository.ObterPorId(planoContaGeralID);

                    if (planoContaGeral == null || planoContaGeral.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Plano de Conta da Venda não configurado no Painel de Controle");
                    }

                    var centroResultadoRepository = new Repository.Financeiro.CentroResultadoRepository(context);
                    // When no result center is configured, an empty new instance is passed on
                    // instead of null.
                    var centroResultado = new Models.Financeiro.CentroResultado();

                    if (painelControle.PainelControleMovimentacao.VendaCentroResultadoID != null)
                    {
                        centroResultado = centroResultadoRepository.ObterPorId(painelControle.PainelControleMovimentacao.VendaCentroResultadoID.Value);
                    }

                    var caixaRepository = new CaixaRepository(context);
                    // A nonzero CaixaID sent with the movement takes priority; otherwise the open
                    // register of the user's person for caixaTipo is used, and either one must
                    // belong to the user's company.
                    var caixa = movimento.CaixaID != null && movimento.CaixaID.Value != 0
                        ? caixaRepository.ObterPorId(movimento.CaixaID.Value)
                        : caixaRepository.GetCaixaAbertoPorPessoa((long)usuario.PessoaID, usuario.EmpresaID, caixaTipo);

                    if (caixa == null || caixa.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Caixa não encontrado");
                    }

                    // The emission date moves to the closing moment only on a normal close with
                    // the panel option on; sync and recalculation keep the stored date.
                    if (!sincronizacao && !recalculaCaixa && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.VendaEmissaoFechamento)
                    {
                        entity.Emissao = DateTime.Now;
                    }

                    // Sets the register's RecalcularCaixa flag; nothing else in this method reads
                    // it.
                    if (recalculaCaixa)
                    {
                        caixa.RecalcularCaixa = true;
                    }

                    // NFe sales with an operation take ERPVendaGeraFinanceiro from that operation,
                    // and the default true stays if the operation is not found. Other origins turn
                    // financial generation off only during sincronizacao with NaoGeraFinanceiro
                    // set.
                    var gerarFinanceiro = true;

                    if (movimento.Origem == (byte)Enumerador.Movimentacao.VendaOrigem.NFe &&
                        movimento.OperacaoID.HasValue)
                    {
                        var operacao = context.Operacao.FirstOrDefault(f => f.ID == movimento.OperacaoID.Value);

                        if (operacao != null)
                        {
                            gerarFinanceiro = operacao.ERPVendaGeraFinanceiro;
                        }
                    }
                    else if (movimento.Origem != (byte)Enumerador.Movimentacao.VendaOrigem.NFe &&
                        sincronizacao && movimento.NaoGeraFinanceiro.HasValue && movimento.NaoGeraFinanceiro.Value)
                    {
                        gerarFinanceiro = false;
                    }

                    // The sum covers the payment lines sent in movimento, not the stored ones, and
                    // it is adjusted below as change is given.
                    var totalFormaPagamentos = movimento.MovimentoFormaPagamento.Sum(x => x.Valor);

                    // The non-short-circuit & gives the same result as && here; totals are checked
                    // only for non-advance sales that generate financial entries.
                    if (!movimento.Adiantamento & gerarFinanceiro)
                    {
                        // Overpayment is first absorbed by cash lines as change. With total 100,
                        // card 60 and cash 50 (sum 110), diferenca is 10 and the cash line becomes
                        // 40. A cash line worth exactly the difference is not reduced, because the
                        // test is strict. diferenca is recomputed from the running sum, so a
                        // second cash line absorbs only what is left.
                        if (totalFormaPagamentos > movimento.Total)
                        {
                            var formaPagamentoRepository = new Repository.Financeiro.FormaPagamentoRepository(context);

                            foreach (var item in movimento.MovimentoFormaPagamento)
                            {
                                var formaPagamento = formaPagamentoRepository.ObterPorIdDetachado(item.FormaPagamentoID);

                                if (formaPagamento == null || formaPagamento.EmpresaID != usuario.EmpresaID)
                                {
                                    throw new Exception($"Forma de Pagamento não encontrado");
                                }

                                if (formaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.Dinheiro)
                                {
                                    var diferenca = totalFormaPagamentos - movimento.Total;

                                    if (diferenca < item.Valor)
                                    {
                                        item.Valor = item.Valor - diferenca;
                                        totalFormaPagamentos -= diferenca;
                                    }
                                }
                            }

                            // Any excess still left of at most 0.05 raises movimento.Total
                            // instead: payments of 100.03 against 100 make the total 100.03, and
                            // that value is copied to entity.Total later. A larger excess throws.
                            if (totalFormaPagamentos > movimento.Total)
                            {
                                var diff = (totalFormaPagamentos - movimento.Total);
                                //Margen de erro
                                if (diff <= 0.05m && diff > 0)
                                {
                                    movimento.Total = movimento.Total + diff;
                                }

                                if (totalFormaPagamentos > movimento.Total)
                                {
                                    throw new Exception($"Total do Pagamentos {totalFormaPagamentos.ToString("N")} diferente do Total do Movimento {movimento.Total.ToString("N")}, Código: {movimento.Codigo}");
                                }
                            }
                        }

                        // A shortfall of at most 0.05 is tolerated by adjusting only the local
                        // sum, leaving the total unchanged: 99.97 against 100 passes, while 99.90
                        // throws.
                        if (totalFormaPagamentos < movimento.Total)
                        {
                            var diff = movimento.Total - totalFormaPagamentos;
                            //Margen de erro
                            if (diff <= 0.05m && diff > 0)
                            {
                                totalFormaPagamentos += diff;
                            }

                            if (totalFormaPagamentos < movimento.Total)
                            {
                                throw new Exception($"Total do Pagamentos {totalFormaPagamentos.ToString("N")} é menor que o Total do Movimento {movimento.Total.ToString("N")}, Código: {movimento.Codigo}");
                            }
                        }
                    }

                    // A register is attached only when the sale has none; an existing CaixaID is
                    // kept even if a different register was resolved and validated above.
                    if (entity.CaixaID == null)
                    {
                        entity.Caixa = caixa;
                        entity.CaixaID = caixa.ID;
                    }

                    // For an advance, Status is left as stored, so the order-closing block below
                    // runs only if the stored Status was already Finalizado.
                    if (movimento.Adiantamento)
                    {
                        entity.Situacao = (byte)Movimento.SituacaoMovimento.Pendente;
                        entity.Adiantamento = true;
                    }
                    else
                    {
                        entity.Situacao = (byte)Movimento.SituacaoMovimento.Confirmado;
                        entity.Status = (byte)Movimento.MovimentoStatus.Finalizado;
                        entity.SincronizacaoStatus = (byte)Movimento.SincronizacaoMovimentoStatus.NaoSincronizado;
                    }

                    // These values come from movimento after the tolerance adjustment, so
                    // entity.Total can differ from the total that was sent.
                    entity.UsuarioAutorizadoID = usuario.Id;
                    entity.SubTotal = movimento.SubTotal;
                    entity.Desconto = movimento.Desconto;
                    entity.Acrescimo = movimento.Acrescimo;
                    entity.Frete = movimento.Frete;
                    entity.Total = movimento.Total;

                    // Stored lines missing from the request are removed. The loop runs from the
                    // end so that the remaining indexes stay valid if a removal shrinks the
                    // collection.
                    for (var i = entity.MovimentoFormaPagamento.Count - 1; i >= 0; i--)
                    {
                        if (movimento.MovimentoFormaPagamento.All(x => x.ID != entity.MovimentoFormaPagamento.ElementAt(i).ID))
                        {
                            var pagamentoFinalizado = entity.MovimentoFormaPagamento.ElementAt(i);

                            // An already-paid payment in these modalities is kept and the loop
                            // moves on to the next item, unless the register is being
                            // recalculated.
                            if ((movimento.Modalidade == (byte)Movimento.MovimentoModalidade.Delivery ||
                                    movimento.Modalidade == (byte)Movimento.MovimentoModalidade.Presencial ||
                                    movimento.Modalidade == (byte)Movimento.MovimentoModalidade.MarketPlace) &&
                                (pagamentoFinalizado.Pago == true && !recalculaCaixa))
                            {
                                continue;
                            }

                            // Removing through the context set marks the row as deleted, rather
                            // than only unlinking it from the sale.
                            context.MovimentoFormaPagamento.Remove(entity.MovimentoFormaPagamento.ElementAt(i));
                        }
                    }

                    foreach (var item in movimento.MovimentoFormaPagamento.ToList())
                    {
                        // ID 0 means a new line. A nonzero ID that is not among the stored lines
                        // gives null, and the item is skipped.
                        var pagamento = item.ID == 0 ? new MovimentoFormaPagamento() : entity.MovimentoFormaPagamento.FirstOrDefault(x => x.ID == item.ID);

                        if (pagamento != null)
                        {
                            pagamento.MovimentoID = entity.ID;
                            pagamento.FormaPagamentoID = item.FormaPagamentoID;

                            if (item.CondicaoPagamentoID != null)
                            {
                                pagamento.CondicaoPagamentoID = item.CondicaoPagamentoID.Value;
                            }

                            pagamento.Valor = item.Valor;

                            // A line already paid on the client is marked NaoGerarConta. During
                            // sincronizacao the flag is cleared again for new lines and for
                            // existing lines that have no Conta with this movement and the line's
                            // GUID, so only lines already backed by a Conta keep it. Outside these
                            // cases an existing line keeps its stored flag.
                            if (item.Pago && !recalculaCaixa)
                            {
                                pagamento.NaoGerarConta = true;
                            }

                            if (sincronizacao)
                            {
                                if (item.ID > 0)
                                {
                                    var jaGerado = context.Conta.FirstOrDefault(f => f.MovimentoID == entity.ID && f.MovimentoFormaPagamentoGUID == item.GUID);

                                    if (jaGerado == null)
                                    {
                                        pagamento.NaoGerarConta = false;
                                    }
                                }
                                else
                                {
                                    pagamento.NaoGerarConta = false;
                                }
                            }

                            // Each line in the request is stored as paid, whatever item.Pago was.
                            pagamento.Pago = true;
                            pagamento.TEF = item.TEF;
                            pagamento.POS = item.POS;
                            pagamento.Numero = item.Numero;
                            pagamento.NSU = item.NSU;
                            pagamento.Nome = item.Nome;
                            pagamento.DataValidade = item.DataValidade;
                            pagamento.CNPJCPF = item.CNPJCPF;
                            pagamento.CodigoAutorizacao = item.CodigoAutorizacao;
                            pagamento.BancoAgencia = item.BancoAgencia;
                            pagamento.BancoAgenciaDV = item.BancoAgenciaDV;
                            pagamento.BancoConta = item.BancoConta;
                            pagamento.BancoContaDV = item.BancoContaDV;
                            pagamento.BancoID = item.BancoID;
                            pagamento.CaixaAdiantamentoGUID = item.CaixaAdiantamentoGUID;

                            // Timestamps, GUID, FormaPagamentoPDV and installments are set only on
                            // creation; installments of existing lines are not synced here.
                            if (item.ID == 0)
                            {
                                pagamento.Inclusao = DateTime.Now;
                                pagamento.Edicao = DateTime.Now;
                                pagamento.GUID = item.GUID;
                                pagamento.FormaPagamentoPDV = item.FormaPagamentoPDV;

                                // A non-empty GUID sent by the client is kept, because Conta and
                                // TEF/POS records are matched to the line by this GUID.
                                if (pagamento.GUID == Guid.Empty)
                                {
                                    pagamento.GUID = Guid.NewGuid();
                                }

                                foreach (var itemParcela in item.MovimentoFormaPagamentoParcela)
                                {
                                    itemParcela.Inclusao = DateTime.Now;
                                    itemParcela.Edicao = DateTime.Now;
                                    // Each installment gets a fresh GUID, so any GUID sent by the
                                    // client is replaced.
                                    itemParcela.GUID = Guid.NewGuid();

                                    pagamento.MovimentoFormaPagamentoParcela.Add(itemParcela);
                                }

                                entity.MovimentoFormaPagamento.Add(pagamento);
                            }
                        }
                    }

                    var contaRepository = new Repository.Financeiro.ContaRepository(context);

                    // On recalculation, every Conta of this movement is deleted first so that
                    // GeraContasVendas starts from none; a failed result throws and rolls back the
                    // transaction.
                    if (recalculaCaixa)
                    {
                        var idsExcluir = contaRepository.ObterTodos(x => x.MovimentoID == entity.ID)
                            .Select(x => x.ID)
                            .ToList();

                        //Excluir contas a receber
                        var rContasExcluir = contaRepository.ExcluirLote(idsExcluir, usuario, false);

                        if (!rContasExcluir.Success)
                        {
                            throw new Exception(rContasExcluir.Message);
                        }
                    }


                    if (gerarFinanceiro)
                    {
                        // The accounts are generated from the entity's payment lines as rebuilt
                        // above, including their NaoGerarConta flags.
                        GeraContasVendas(entity, planoContaGeral, centroResultado, usuario, validarInformacoesGerarContas, sincronizacao, recalculaCaixa);
                    }

                    if (entity.Status == (byte)Movimento.MovimentoStatus.Finalizado)
                    {
                        if (entity.PedidoID != null)
                        {
                            // An order that is not loaded is fetched and given new Inclusao/Edicao
                            // times and a GUID if empty; an order that is already loaded is marked
                            // Modified as a whole.
                            if (entity.Pedido == null)
                            {
                                entity.Pedido = context.Pedido.FirstOrDefault(x => x.ID == entity.PedidoID.Value);
                                entity.Pedido.Inclusao = DateTime.Now;
                                entity.Pedido.Edicao = DateTime.Now;
                                if (entity.Pedido.GUID == Guid.Empty)
                                {
                                    entity.Pedido.GUID = Guid.NewGuid();
                                }
                            }
                            else
                            {
                                context.Entry(entity.Pedido).State = System.Data.Entity.EntityState.Modified;
                            }

                            // The order must belong to the user's company or the whole close is
                            // rolled back.
                            if (entity.Pedido == null || entity.Pedido.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Atendimento não encontrado");
                            }

                            entity.Pedido.Fechamento = DateTime.Now;
                            entity.Pedido.Situacao = (byte)Models.Aeb.Pedido.SituacaoPedido.Finalizado;
                            entity.Pedido.CatracaStatus = false;
                            entity.Pedido.CatracaLivre = true;

                            // AtualizarExterno is only ever set here, never cleared.
                            if (usuario.Estabelecimento.CardapioDigitalTerceiro)
                            {
                                entity.Pedido.AtualizarExterno = true;
                            }

                            // On a normal close, an event whose destination order is this one is
                            // closed. The movement of each origin order is confirmed, put on this
                            // register, flagged NaoGeraFinanceiro and given a code from the
                            // Delivery sequence if it has none.
                            if (!sincronizacao && !recalculaCaixa)
                            {
                                var eventoComanda = context.Evento.Include(i => i.EventoPedidoOrigem).FirstOrDefault(f => f.PedidoDestinoID == entity.PedidoID.Value);

                                if (eventoComanda != null)
                                {
                                    foreach (var eventoPedido in eventoComanda.EventoPedidoOrigem)
                                    {
                                        var movimento_eventoPedido = context.Movimento.FirstOrDefault(f => f.PedidoID == eventoPedido.PedidoID);
                                        movimento_eventoPedido.Situacao = (byte)Models.Movimentacao.Movimento.SituacaoMovimento.Confirmado;
                                        movimento_eventoPedido.CaixaID = entity.CaixaID;
                                        movimento_eventoPedido.UsuarioAutorizadoID = usuario.Id;
                                        movimento_eventoPedido.NaoGeraFinanceiro = true;

                                        if (String.IsNullOrEmpty(movimento_eventoPedido.Codigo))
                                        {
                                            movimento_eventoPedido.Codigo = GetProximoCodigoMovimentoSQL(usuario.EmpresaID, usuario.EstabelecimentoID, (byte)Movimento.MovimentoModalidade.Delivery).ToString();
                                        }
                                    }

                                    eventoComanda.Situacao = (byte)Enumerador.Evento.EventoSituacao.Encerrado;
                                }
                            }
                        }
                    }

                    // An advance loses its register after the steps above used it, so it is saved
                    // without a caixa.
                    if (movimento.Adiantamento)
                    {
                        entity.CaixaID = null;
                        entity.Caixa = null;
                    }
                    else if (!sincronizacao && !recalculaCaixa && movimento.Modalidade == (byte)Movimento.MovimentoModalidade.MarketPlace)
                    {
                        // For AiQFome the marketplace order is set to Entregue unconditionally.
                        if (movimento.MarketPlaceTipo == (byte)Movimento.MovimentoMarketPlaceTipoEnum.AiQFome)
                        {
                            var marketPedido = context.MarketPlacePedido.FirstOrDefault(f => f.MovimentoID == movimento.ID);
                            if (marketPedido != null)
                            {
                                marketPedido.Situacao = (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.Entregue;
                            }
                        }

                        // For IntegracaoAiqfome, an order already Cancelado or Entregue keeps its
                        // status.
                        if (movimento.MarketPlaceTipo == (byte)Movimento.MovimentoMarketPlaceTipoEnum.IntegracaoAiqfome)
                        {
                            var marketPedido = context.MarketPlacePedido.FirstOrDefault(f => f.MovimentoID == movimento.ID);
                            if (marketPedido != null && marketPedido.Situacao != (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.Cancelado && marketPedido.Situacao != (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.Entregue)
                            {
                                marketPedido.Situacao = (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.Entregue;
                            }
                        }

                        // For IntegracaoIFood, only a delivery order in Pedido_Pronto moves to
                        // Entregue; pickup orders and other states are left unchanged.
                        if (movimento.MarketPlaceTipo == (byte)Movimento.MovimentoMarketPlaceTipoEnum.IntegracaoIFood)
                        {
                            var marketPedido = context.MarketPlacePedido.FirstOrDefault(f => f.MovimentoID == movimento.ID);
                            if (marketPedido != null)
                            {
                                if (marketPedido.AtendimentoTipo == (byte)Models.Movimentacao.MarketPlacePedido.AtendimentoTipoEnum.Delivery &&
                                    marketPedido.Situacao == (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.Pedido_Pronto)
                                {
                                    marketPedido.Situacao = (byte)Enumerador.Movimentacao.MarketPlacePedidoSituacao.Entregue;
                                }
                            }
                        }
                    }

                    // Marking the whole entity Modified writes every scalar column, not only the
                    // changes that were detected.
                    context.Entry(entity).State = System.Data.Entity.EntityState.Modified;

                    if (!sincronizacao && !recalculaCaixa)
                    {
                        // A log entry is written only on a normal close, with the text
                        // "Adiantamento" or "Finalizado".
                        var movimentoLog = new MovimentoLog();
                        movimentoLog.GUID = Guid.NewGuid();
                        movimentoLog.Inclusao = DateTime.Now;
                        movimentoLog.Edicao = DateTime.Now;
                        movimentoLog.MovimentoID = movimento.ID;
                        movimentoLog.PessoaID = usuario.PessoaID.Value;
                        movimentoLog.Descricao = movimento.Adiantamento ? "Adiantamento" : "Finalizado";

                        entity.MovimentoLog.Add(movimentoLog);

                        //Cashback CPF
                        if (!String.IsNullOrEmpty(entity.CPFCNPJ))
                        {
                            // The first active marketplace of any of the four listed types is
                            // taken; with no ordering, which row is chosen depends on the database
                            // when several match.
                            var marketPlaceCashback = context.MarketPlace.FirstOrDefault(f =>
                                    (f.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.CashbackCPF ||
                                    f.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.FidelidadeCCCCPF ||
                                    f.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.Aiqfome ||
                                    f.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.Ifood) && 
                                    f.Ativo
                            );
                            if (marketPlaceCashback != null)
                            {
                                entity.IntegracaoAplicativoCashback = true;
                                entity.CashbackMarketPlaceTipo = marketPlaceCashback.Tipo;
                            }
                        }

                        //Cashback Cartão ALER
                        var marketPlaceAler = context.MarketPlace.FirstOrDefault(f => f.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.Aler && f.Ativo);
                        // Aler is checked even when the sale has no CPF/CNPJ, and because it is
                        // assigned afterwards it overrides the CPF result.
                        if (marketPlaceAler != null)
                        {
                            entity.IntegracaoAplicativoCashback = true;
                            entity.CashbackMarketPlaceTipo = marketPlaceAler.Tipo;
                        }
                    }

                    // This runs on sync and recalculation too: with ReservarEncomendaEmAberto, the
                    // stock rows reserved by this marketplace movement are marked Cancelado.
                    if (movimento.Modalidade == (byte)Movimento.MovimentoModalidade.MarketPlace)
                    {
                        if (usuario.Estabelecimento.ReservarEncomendaEmAberto)
                        {
                            var estoques = context.Estoque.Where(x => x.MovimentoID == entity.ID).ToList();

                            foreach (var estoque in estoques)
                            {
                                estoque.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Cancelado;
                            }
                        }
                    }

                    // The same flag passed to GeraContasVendas chooses SaveChanges or
                    // SaveChangesBasic for the main save.
                    if (validarInformacoesGerarContas)
                    {
                        context.SaveChanges();
                    }
                    else
                    {
                        context.SaveChangesBasic();
                    }

                    // This must follow the save, because new payment lines get their database IDs
                    // only then; each TEF record is found by the line's GUID and linked to that
                    // ID.
                    if (entity.MovimentoFormaPagamento.Any(a => a.TEF))
                    {
                        foreach (var item in entity.MovimentoFormaPagamento.Where(w => w.TEF))
                        {
                            var movimentoTEF = context.MovimentoFormaPagamentoTEF.FirstOrDefault(f => f.GUID == item.GUID);

                            if (movimentoTEF != null)
                            {
                                movimentoTEF.MovimentoFormaPagamentoID = item.ID;
                                item.TEF = true;
                            }
                        }

                        context.SaveChangesBasic();
                    }

                    // POS records live in the same TEF table and are linked to their line's ID by
                    // GUID in the same way.
                    if (entity.MovimentoFormaPagamento.Any(a => a.POS))
                    {
                        foreach (var item in entity.MovimentoFormaPagamento.Where(w => w.POS))
                        {
                            var movimentoPOS = context.MovimentoFormaPagamentoTEF.FirstOrDefault(f => f.GUID == item.GUID);

                            if (movimentoPOS != null)
                            {
                                movimentoPOS.MovimentoFormaPagamentoID = item.ID;
                            }
                        }

                        context.SaveChangesBasic();
                    }

                    // This is the only commit; an exception at any earlier step skips it, so every
                    // change made above is rolled back.
                    transacao.Commit();
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                {
                    // Validation errors are joined as "- Campo: …, Erro: …" with no separator
                    // between entries. The new exception leaves this try statement directly and
                    // does not pass through the general catch below.
                    var msg = "";

                    foreach (var validationErrors in dbEx.EntityValidationErrors)
                    {
                        foreach (var validationError in validationErrors.ValidationErrors)
                        {
                            msg += string.Format("- Campo: \"{0}\", Erro: \"{1}\"",
                                                    validationError.PropertyName,
                                                    validationError.ErrorMessage);
                        }
                    }

                    throw new Exception(msg);
                }
                catch (Exception ex)
                {
                    // Other errors are rethrown as the text built by InnerException.Exception; its
                    // second argument is true only during sincronizacao.
                    if (sincronizacao)
                    {
                        throw new Exception(InnerException.Exception(ex, true));
                    }

                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    // Disposing without a prior Commit rolls back; the enclosing using disposes
                    // the transaction again on exit.
                    transacao.Dispose();
                }
            }
        }
    }
}
