/*
 * Settles and stores a card reconciliation in one database transaction. When Finalizar is set,
 * Salvar first checks permissions and the company of the referenced records and recomputes the
 * totals from the items. It then marks each linked receivable installment paid under one grouping
 * payment with its bank check. Fees, anticipation and debit adjustments are booked either as
 * result entries or as paid payables covered by a second payment. Afterwards the reconciliation is
 * inserted through Novo, or its fields and item lists are copied onto the stored row. All
 * repositories created here share this repository's context, so their changes commit or roll back
 * together.
 */
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Dapper;
using System.Data;
using System.Data.Entity;
using Models;
using System.Data.SqlClient;

namespace Repository.Financeiro
{
    /// <summary>
    /// Repository for ConciliacaoFinanceira. Saving also writes payments, payables, result entries
    /// and bank checks in other tables.
    /// </summary>
    public partial class ConciliacaoFinanceiraRepository : GenericRepository<Models.Financeiro.ConciliacaoFinanceira>
    {
        /// <summary>
        /// Validates and settles a reconciliation when Finalizar is set, then creates the
        /// reconciliation (ID 0) or updates the stored one together with its item lists. Each step
        /// checks its own permission route, and every referenced record must belong to the user's
        /// EmpresaID.
        /// </summary>
        public void Salvar(Models.Financeiro.ConciliacaoFinanceira conciliacao, Models.Seguranca.Usuario usuario)
        {
            // Every Save and SaveChanges below runs inside this one database transaction. Nothing
            // is committed until transaction.Commit at the end, so any exception thrown anywhere
            // in the method leaves no settled receivables, fee payables or reconciliation rows
            // behind.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The permission repository is built on the same context as this repository.
                    // Its reads therefore see the same tracked entities and run inside the open
                    // transaction.
                    AutorizacaoRepository autorizacao = new AutorizacaoRepository(context);

                    // Only finalizing settles anything. A plain save skips straight to the create
                    // or update part and just stores what the screen sent.
                    if (conciliacao.Finalizar)
                    {
                        // Finalizing needs the Finalizar route as well as the Novo or Editar route
                        // checked further down. A user therefore needs both permissions to
                        // finalize a reconciliation.
                        if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ConciliacaoFinanceira/Finalizar", ""))
                        {
                            throw new Exception("Você não tem autorização para finalizar");
                        }

                        // An empty item list would settle nothing and yield zero totals, so
                        // finalizing is refused.
                        if (!conciliacao.ConciliacaoFinanceiraItem.Any())
                        {
                            throw new Exception("É obrigatório no minimo um item na listagem");
                        }

                        // Totals are recomputed from the items and not taken from the client.
                        // Example: items with Valor 100 and 200 give Total 300, and with
                        // TotalValorExtrato 310 the TotalDiferenca is 10.
                        conciliacao.Total = conciliacao.ConciliacaoFinanceiraItem.Sum(x => x.Valor);
                        // A statement total below the item sum gives a negative difference, for
                        // example 290 - 300 = -10. Nothing here rejects a negative difference; it
                        // is only stored.
                        conciliacao.TotalDiferenca = conciliacao.TotalValorExtrato - conciliacao.Total;
                        // The net to receive is the items' ValorReceber less the debit
                        // adjustments. Example: 95 + 190 - 5 = 280. The check at line 63 depends
                        // on this value.
                        conciliacao.TotalReceber = conciliacao.ConciliacaoFinanceiraItem.Sum(x => x.ValorReceber) - conciliacao.TotalAjusteDebito;
                        // The administration fee total is the plain item sum, so item fees 10 and
                        // 5 give 15. That value later feeds the fee payable or the fee result
                        // entry, and both payments.
                        conciliacao.TotalTaxaAdministracao = conciliacao.ConciliacaoFinanceiraItem.Sum(x => x.TaxaAdministrativaValor);
                        // The anticipation total is always summed. It only becomes a separate
                        // payable, result entry or deduction when AntecipacaoSeparado is set.
                        conciliacao.TotalTaxaAntecipacao = conciliacao.ConciliacaoFinanceiraItem.Sum(x => x.TaxaAntecipacaoValor);

                        // A zero agent ID is treated the same as no agent, so no reference to a
                        // nonexistent row is stored.
                        if (conciliacao.AgenteCobradorID.HasValue && conciliacao.AgenteCobradorID == 0)
                            conciliacao.AgenteCobradorID = null;

                        // The reconciliation is marked Finalizado before saving. The edit path copies
                        // fields onto the stored entity, so it sets Finalizado there separately.
                        conciliacao.Situacao = (byte)Enumerador.Financeiro.ConciliacaoFinanceiraSituacao.Finalizado;

                        // Only an ID of zero is rejected here. The lookup just below then rejects
                        // any ID that does not resolve to an account of the user's company.
                        if (conciliacao.ContaFinanceiraID == 0)
                        {
                            throw new Exception("Campo Conta Financeira Destino Obrigatório");
                        }

                        // The account repository shares the context, so the loaded account is
                        // tracked inside the same transaction.
                        ContaFinanceiraRepository contaFinanceiraRepository = new ContaFinanceiraRepository(context);
                        Models.Financeiro.ContaFinanceira contaFinanceira = contaFinanceiraRepository.ObterPorId(conciliacao.ContaFinanceiraID);
                        // A financial account from another company is reported as not found, the
                        // same as a missing one.
                        if (contaFinanceira == null || contaFinanceira.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Conta Financeira Destino não encontrado");
                        }

                        // Debit adjustments larger than the receivable sum would make the payment
                        // total negative, so this is rejected. Example: 285 receivable against 300
                        // of adjustments gives -15.
                        if (conciliacao.TotalReceber < 0)
                        {
                            throw new Exception("Total a receber não pode ser menor que os ajustes");
                        }

                        // A debit adjustment needs its own chart account, because line 414 looks
                        // it up to create the adjustment payable.
                        if (conciliacao.TotalAjusteDebito > 0 && (!conciliacao.PlanoContaAjusteID.HasValue || conciliacao.PlanoContaAjusteID.Value == 0))
                        {
                            throw new Exception("Plano de conta do ajuste precisa ser selecionado");
                        }

                        // administradora starts null and is loaded in one of the two branches
                        // below. Both branches throw when AdministradoraID is missing or does not
                        // resolve to the user's company. After this block it is therefore set on
                        // every finalizing path, and the payables created later rely on that when
                        // they read its ID and Nome.
                        Models.dbo.Pessoa administradora = null;
                        // For Safra and Rede only the card administrator is required. Every other
                        // conciliador also requires it, and Banrisul additionally needs a
                        // collecting agent.
                        if (conciliacao.Conciliador == (int)Enumerador.ConciliadorImportacaoCartaoCreditoOpcao.Safra ||
                            conciliacao.Conciliador == (int)Enumerador.ConciliadorImportacaoCartaoCreditoOpcao.Rede)
                        {
                            if (!conciliacao.AdministradoraID.HasValue)
                            {
                                throw new Exception("Campo Administradora Obrigatório");
                            }

                            dbo.PessoaRepository pessoaRepository = new dbo.PessoaRepository(context);
                            // This is always true here because line 77 already threw on a missing
                            // ID. Later code reads administradora.ID at lines 368 and 423 and
                            // relies on it being loaded.
                            if (conciliacao.AdministradoraID.HasValue)
                            {
                                // The administrator is a Pessoa record. Its ID and Nome are copied
                                // later onto the payables that are addressed to it.
                                administradora = pessoaRepository.ObterPorId(conciliacao.AdministradoraID.Value);
                                if (administradora == null || administradora.EmpresaID != usuario.EmpresaID)
                                {
                                    throw new Exception("Administradora não encontrado");
                                }
                            }
                        }
                        else
                        {
                            // Outside Safra and Rede, only Banrisul adds the agent requirement.
                            // Any other conciliador value goes straight to the administrator
                            // checks.
                            if (conciliacao.Conciliador == (int)Enumerador.ConciliadorImportacaoCartaoCreditoOpcao.Banrisul)
                            {
                                // A zero agent ID was reset to null above. Sending 0 for a
                                // Banrisul reconciliation therefore fails here as a missing field,
                                // not as an unknown agent.
                                if (!conciliacao.AgenteCobradorID.HasValue)
                                {
                                    throw new Exception("Campo Agente Cobrador Obrigatório");
                                }

                                // The agent is read straight from the context's set rather than
                                // through a repository. Its ContaFinanceira navigation is then
                                // read to compare EmpresaID.
                                var agenteCobrador = context.ContaFinanceiraAgenteCobrador.FirstOrDefault(f => f.ID == conciliacao.AgenteCobradorID.Value);
                                // Ownership of the agent is checked through its financial
                                // account's EmpresaID.
                                if (agenteCobrador == null || agenteCobrador.ContaFinanceira.EmpresaID != usuario.EmpresaID)
                                {
                                    throw new Exception("Agente Cobrador não encontrado");
                                }
                            }

                            // This repeats the administrator requirement of the Safra and Rede
                            // branch, so whatever the conciliador, finalizing needs an
                            // administrator.
                            if (!conciliacao.AdministradoraID.HasValue)
                            {
                                throw new Exception("Campo Administradora Obrigatório");
                            }

                            dbo.PessoaRepository pessoaRepository = new dbo.PessoaRepository(context);
                            if (conciliacao.AdministradoraID.HasValue)
                            {
                                administradora = pessoaRepository.ObterPorId(conciliacao.AdministradoraID.Value);
                                if (administradora == null || administradora.EmpresaID != usuario.EmpresaID)
                                {
                                    throw new Exception("Administradora não encontrado");
                                }
                            }
                        }

                        // The main chart account is required because it classifies the fee
                        // payable, or every result entry written in result mode.
                        if (!conciliacao.PlanoContaID.HasValue || conciliacao.PlanoContaID.Value == 0)
                        {
                            throw new Exception("Campo Plano de Conta Obrigatório");
                        }

                        PlanoContaRepository planoContaRepository = new PlanoContaRepository(context);
                        // The nullable ID is passed to the lookup as is; the missing and zero
                        // cases were already rejected just above.
                        Models.Financeiro.PlanoConta planoConta = planoContaRepository.ObterPorId(conciliacao.PlanoContaID);
                        if (planoConta == null || planoConta.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Plano de Conta não encontrado");
                        }

                        // The reconciliation date becomes the installments' payment date, the
                        // emission and due date of each generated payable, and the date of the
                        // bank checks. Later code reads DataConciliacao.Value without checking it
                        // again, so this check must stay ahead of them.
                        if (!conciliacao.DataConciliacao.HasValue)
                        {
                            throw new Exception("Campo Data Conciliação Obrigatório");
                        }

                        // When the control panel sets ConciliacaoFinanceiraNaoGerarContaTaxa, fees
                        // and adjustments become PlanoContaResultado entries and not paid
                        // payables. A company without a panel keeps the payable behaviour.
                        bool configPlanoConta = false;
                        Repository.Configuracao.PainelControleRepository painelControleRepository = new Repository.Configuracao.PainelControleRepository(context);
                        // The panel is selected by the user's company. A panel without a financial
                        // section also leaves configPlanoConta false, which means the payable
                        // behaviour.
                        Models.Configuracao.PainelControle painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);
                        if (painelControle != null && painelControle.PainelControleFinanceiro != null)
                        {
                            configPlanoConta = painelControle.PainelControleFinanceiro.ConciliacaoFinanceiraNaoGerarContaTaxa;
                        }

                        // One payment groups all settled receivables of this reconciliation. Its
                        // Total starts as the net amount to receive.
                        Models.Financeiro.Pagamento pagamentoGeral = new Models.Financeiro.Pagamento()
                        {
                            DataAutorizacao = DateTime.Now,
                            EmpresaID = usuario.EmpresaID,
                            Situacao = (byte)Enumerador.Financeiro.PagamentoSituacao.Pago,
                            UsuarioAutorizacaoID = usuario.Id,
                            UsuarioCriouID = usuario.Id,
                            EstabelecimentoID = usuario.EstabelecimentoID,
                            Tipo = (byte)Enumerador.TipoContaPagamento.Pagamento,
                            Total = conciliacao.TotalReceber
                        };

                        // totalTaxa is the administration total from the items. It is the same
                        // value that later becomes the fee payable or the fee result entry.
                        decimal totalTaxa = conciliacao.TotalTaxaAdministracao;
                        decimal totalTaxaAntecipacao = 0;
                        // Anticipation fees only count separately when AntecipacaoSeparado is set
                        // and they are positive.
                        if (conciliacao.AntecipacaoSeparado && conciliacao.TotalTaxaAntecipacao > 0)
                        {
                            totalTaxaAntecipacao = conciliacao.TotalTaxaAntecipacao;
                        }

                        // TotalTaxa always records every deduction. Example: fee 15, anticipation
                        // 3 and adjustment 5 give 23.
                        pagamentoGeral.TotalTaxa = totalTaxa + totalTaxaAntecipacao + conciliacao.TotalAjusteDebito;

                        // When fees are generated as payables, the payment carries the gross
                        // amount, because the fees are paid back out by the second payment at line
                        // 487. Example: 280 + 23 = 303.
                        if (!configPlanoConta)
                        {
                            pagamentoGeral.Total += totalTaxa + totalTaxaAntecipacao + conciliacao.TotalAjusteDebito;
                        }

                        // The installment repository shares the context. The installments it loads
                        // are therefore tracked, and the changes made to them in the loop are
                        // written by the save that follows the loop.
                        ContaPagamentoRepository contaPagamentoRepository = new ContaPagamentoRepository(context);
                        // Fee payables use the company's cash payment form, which is read through
                        // formaPagamento.ID at lines 544, 564 and 584.
                        Models.Financeiro.FormaPagamento formaPagamento = context.FormaPagamento.FirstOrDefault(w => w.EmpresaID == usuario.EmpresaID && w.Tipo == (int)Enumerador.Financeiro.FormaPagamentoTipo.Dinheiro);

                        // Each item names one receivable installment through ContaPagamentoID. The
                        // loop validates and settles that installment and adds one PagamentoItem
                        // to the grouping payment. It then updates the parent account and spreads
                        // the paid amount over that account's cost allocations.
                        foreach (var item in conciliacao.ConciliacaoFinanceiraItem)
                        {
                            // carregar conta pagamento
                            Models.Financeiro.ContaPagamento contaPagamento = contaPagamentoRepository.ObterPorId(item.ContaPagamentoID);
                            // Ownership is checked through the installment's parent Conta. An
                            // installment of another company therefore reads as not found, the
                            // same as a missing one.
                            if (contaPagamento == null || contaPagamento.Conta.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Pagamento não encontrado");
                            }

                            // A receivable that is already fully paid stops the whole
                            // reconciliation, and the message identifies it.
                            if (contaPagamento.Conta.Situacao == (int)Enumerador.Financeiro.ContaSituacao.Pago)
                            {
                                throw new Exception($"Conta já paga anteriormente, identificador: {contaPagamento.Conta.Identificador}, Vencimento: {contaPagamento.Conta.VencimentoFormatado}");
                            }

                            // The user can only settle receivables of the establishment they are
                            // logged into.
                            if (contaPagamento.Conta.EstabelecimentoID != usuario.EstabelecimentoID)
                            {
                                throw new Exception("Conta de um estabelecimento e o usuário está logado em outro estabelecimento");
                            }

                            // 1 pago
                            contaPagamento.Situacao = 1;
                            // The installment is marked paid on the reconciliation date, not on
                            // the current date.
                            contaPagamento.Data = conciliacao.DataConciliacao.Value;
                            // ComoPagou is Normal both for the installments settled here and for
                            // the generated fee installments further down.
                            contaPagamento.ComoPagou = (int)Enumerador.Financeiro.ContaPagamentoComoPagou.Normal;
                            // Linking the loaded ContaPagamento to the item lets line 277 set its
                            // PagamentoID after the payment gets an ID.
                            item.ContaPagamento = contaPagamento;

                            // se estiver como valor 0, atribui o total que pagou ja com desconto e acrescimos + juros multa etc.
                            if (contaPagamento.Valor == 0)
                            {
                                // Example: Total 97, Desconto 5 and Acrescimo 2 give Valor 100,
                                // which is the gross value before discount and surcharge.
                                contaPagamento.Valor = (contaPagamento.Total + contaPagamento.Desconto) - contaPagamento.Acrescimo;
                            }

                            // The per-item fees are stored on the installment itself, so each
                            // settled installment keeps its own administration and anticipation
                            // amounts.
                            contaPagamento.ValorTaxaAdministracao = item.TaxaAdministrativaValor;
                            contaPagamento.ValorTaxaAntecipacao = item.TaxaAntecipacaoValor;
                            // The settlement is booked into the destination account chosen for the
                            // reconciliation.
                            contaPagamento.ContaFinanceiraID = conciliacao.ContaFinanceiraID;

                            // PagamentoItem
                            Models.Financeiro.PagamentoItem pagamentoItem = new Models.Financeiro.PagamentoItem();
                            // The payment item points at the parent account, not at the
                            // installment. The installment is tied to the payment later, through
                            // PagamentoID.
                            pagamentoItem.ContaID = contaPagamento.Conta.ID;
                            // The payment item records the amount actually received for the
                            // installment. Recebido equals Total.
                            pagamentoItem.Total = contaPagamento.Total;
                            pagamentoItem.Recebido = contaPagamento.Total;
                            // Every payment item this method writes is approved, in both the
                            // grouping payment and the fee payment.
                            pagamentoItem.Situacao = (byte)Enumerador.TipoSituacao.Aprovado;
                            // Adding the item to the collection of the not-yet-saved payment makes
                            // it insert together with that payment. The payment itself is handed
                            // to the context on every pass of this loop. Because it is the same
                            // object each time, it stays one pending insert, so one payment row
                            // covers all items.
                            pagamentoGeral.PagamentoItem.Add(pagamentoItem);

                            // pagamento
                            context.Pagamento.Add(pagamentoGeral);

                            // atualizar informações da conta
                            decimal totalValorPago = contaPagamento.Valor;
                            // The account is settled only when this installment's Valor covers the
                            // account's Total. The account's other installments are then
                            // cancelled.
                            if (contaPagamento.Conta.Total <= totalValorPago)
                            {
                                // For example, an account with Total 300 paid in installments of
                                // 100 stays open when one 100 installment is reconciled, because
                                // 300 <= 100 is false. A single installment with Valor 300 settles
                                // it.
                                contaPagamento.Conta.Situacao = (int)Enumerador.Financeiro.ContaSituacao.Pago;

                                // cancelar pagamentos que não foram concluidos
                                foreach (var item1 in contaPagamento.Conta.ContaPagamento.Where(w => w.ID != contaPagamento.ID))
                                {
                                    // Only the other installments of the same account are
                                    // cancelled. The installment being settled keeps the paid
                                    // situation set above.
                                    item1.Situacao = (int)Enumerador.Financeiro.ContaPagamentoSituacao.Cancelado;
                                }
                            }

                            // valor is the remainder still to distribute. It starts at the
                            // installment's Valor, which may have been rebuilt above when it was
                            // zero.
                            decimal valor = contaPagamento.Valor;
                            // Spreads the paid amount over the account's cost allocations. A
                            // single allocation is marked fully paid. With several, allocations
                            // are paid in order while the remaining valor lasts.
                            foreach (var itemRateio in contaPagamento.Conta.ContaRateio)
                            {
                                // With a single allocation the installment's amount is not used.
                                // The allocation is marked fully paid even when only part of the
                                // account was settled.
                                if (contaPagamento.Conta.ContaRateio.Count() == 1)
                                {
                                    itemRateio.ValorPago = itemRateio.Valor;
                                }
                                else
                                {
                                    // Each comparison is between valor, the running remainder,
                                    // and what the allocation still lacks (Valor - ValorPago).
                                    // Example: Valor 100 with allocations 60 and 40 marks 60 as
                                    // paid and leaves a remainder of 40 for the next allocation;
                                    // Valor 50 adds 50 to the first allocation's paid amount, and
                                    // a second Valor 50 completes it with 10 and pays 40 to the next.
                                    if (valor > itemRateio.Valor - itemRateio.ValorPago)
                                    {
                                        // Here the allocation lacks less than the remainder, so it
                                        // is completed and the excess moves on. For example, a
                                        // remainder of 70 against an allocation of 60 with 20
                                        // already paid finds 40 lacking, so 30 carries on to the
                                        // next allocation.
                                        valor = valor - (itemRateio.Valor - itemRateio.ValorPago);
                                        itemRateio.ValorPago = itemRateio.Valor;
                                    }
                                    else if (valor == itemRateio.Valor - itemRateio.ValorPago)
                                    {
                                        // An exact match completes the allocation and leaves the
                                        // loop, so the later allocations are not touched.
                                        valor = 0;
                                        itemRateio.ValorPago = itemRateio.Valor;
                                        break;
                                    }
                                    else
                                    {
                                        // A partial allocation takes the whole remainder. Once
                                        // valor is 0, each later allocation either adds 0 through
                                        // this same branch or ends the loop if it already lacks
                                        // nothing.
                                        itemRateio.ValorPago += valor;
                                        valor = 0;
                                    }
                                }
                            }
                        }

                        // The save has to happen here so pagamentoGeral.ID exists before the bank
                        // check and the PagamentoID links below use it.
                        context.Save();

                        // adicionar conferencia
                        ConferenciaRepository conferenciaRepository = new ConferenciaRepository(context);
                        // The bank check is for the full pagamentoGeral.Total. That total is gross
                        // (line 172) unless fees are result entries.
                        Models.Financeiro.Conferencia conferencia = conferenciaRepository.CarregarDados(conciliacao.ContaFinanceiraID.Value,
                            (byte)Enumerador.TipoContaPagamento.Pagamento, pagamentoGeral.Total, pagamentoGeral.ID, "Conciliação Financeira", usuario, conciliacao.DataConciliacao.Value);

                        // The check is only added to the context here and is written by a later
                        // save. It carries the ID of the grouping payment it was built from.
                        context.Conferencia.Add(conferencia);

                        foreach (var item in conciliacao.ConciliacaoFinanceiraItem)
                        {
                            // These installments are still tracked from the loop above, so setting
                            // PagamentoID now is written by a later save. The payment's ID is only
                            // known after the save that inserted it.
                            item.ContaPagamento.PagamentoID = pagamentoGeral.ID;

                        }

                        // Both objects are created even when they end up unused. An object that is
                        // never added keeps ID 0, and the linking step after the saves uses that
                        // to tell which entry or payable exists.
                        Models.Financeiro.Conta contaTaxa = new Models.Financeiro.Conta();
                        Models.Financeiro.PlanoContaResultado planoContaResultadoTaxa = new Models.Financeiro.PlanoContaResultado();
                        // In result mode the fee entry is written even when its value is zero.
                        // Line 454 then always links it.
                        if (configPlanoConta)
                        {
                            // The GUID and both audit dates are set by hand here because the
                            // result entry is added directly to its set, without a repository.
                            planoContaResultadoTaxa.GUID = Guid.NewGuid();
                            planoContaResultadoTaxa.Inclusao = DateTime.Now;
                            planoContaResultadoTaxa.Edicao = DateTime.Now;
                            planoContaResultadoTaxa.Emissao = conciliacao.DataConciliacao.Value;
                            planoContaResultadoTaxa.EmpresaID = usuario.EmpresaID;
                            planoContaResultadoTaxa.EstabelecimentoID = usuario.EstabelecimentoID;
                            planoContaResultadoTaxa.PlanoContaID = planoConta.ID;
                            // The fee result entry holds the administration total on the main
                            // chart account. Like the anticipation and adjustment entries, it is
                            // typed as Recebimento.
                            planoContaResultadoTaxa.Valor = conciliacao.TotalTaxaAdministracao;
                            planoContaResultadoTaxa.Tipo = (int)Enumerador.TipoContaPagamento.Recebimento;
                            context.PlanoContaResultado.Add(planoContaResultadoTaxa);
                        }
                        else if (conciliacao.TotalTaxaAdministracao > 0)
                        {
                            // The fee payable is a single payable to the administrator, issued and
                            // due on the reconciliation date, for the full administration total.
                            contaTaxa.EmpresaID = usuario.EmpresaID;
                            contaTaxa.EstabelecimentoID = usuario.EstabelecimentoID;
                            contaTaxa.Tipo = (int)Enumerador.Financeiro.ContaTipo.ContaPagar;
                            // The administrator is optional on the payable. It is filled only when
                            // one was loaded.
                            if (administradora != null)
                            {
                                contaTaxa.PessoaID = administradora.ID;
                                contaTaxa.PessoaNome = administradora.Nome;
                            }
                            // The fee payable is classified under the main chart account that was
                            // validated above.
                            contaTaxa.PlanoContaID = planoConta.ID;
                            contaTaxa.PlanoContaNome = planoConta.Nome;
                            contaTaxa.Emissao = conciliacao.DataConciliacao.Value;
                            contaTaxa.Vencimento = conciliacao.DataConciliacao.Value;
                            contaTaxa.Valor = conciliacao.TotalTaxaAdministracao;
                            contaTaxa.Total = conciliacao.TotalTaxaAdministracao;
                            contaTaxa.TotalConta = conciliacao.TotalTaxaAdministracao;
                            // Situacao Pago with Parcela and Parcelas set to 1 records the fee as
                            // one installment that is already settled.
                            contaTaxa.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Pago;
                            contaTaxa.Parcela = 1;
                            contaTaxa.Parcelas = 1;
                            // Each generated payable carries one allocation for its full value,
                            // already marked as paid.
                            contaTaxa.RatearCustos = true;

                            // The allocation is created already paid, for the payable's full
                            // Total, on the payable's chart account and without a result center.
                            Models.Financeiro.ContaRateio contaRateio = new Models.Financeiro.ContaRateio();
                            contaRateio.EstabelecimentoID = contaTaxa.EstabelecimentoID;
                            contaRateio.PlanoContaID = contaTaxa.PlanoContaID.Value;
                            contaRateio.Valor = contaTaxa.Total;
                            contaRateio.ValorPago = contaTaxa.Total;
                            contaRateio.CentroResultadoID = null;
                            contaTaxa.ContaRateio.Add(contaRateio);

                            // The payable is only added here. Its ID comes from a later save,
                            // which has to happen before the second payment references it.
                            context.Conta.Add(contaTaxa);
                        }

                        // contaAntecipacaoID stays 0 in result mode and whenever no anticipation
                        // payable is made. That 0 guards the link and the payment item further
                        // down.
                        long contaAntecipacaoID = 0;
                        Models.Financeiro.Conta contaAntecipacao = new Models.Financeiro.Conta();
                        Models.Financeiro.PlanoContaResultado planoContaResultadoAntecipacao = new Models.Financeiro.PlanoContaResultado();
                        // Without AntecipacaoSeparado nothing is written for anticipation in
                        // either mode, matching its exclusion from the deductions.
                        if (conciliacao.AntecipacaoSeparado)
                        {
                            // In result mode the anticipation entry uses the main chart account,
                            // not PlanoContaAntecipacaoID. It is written even when the
                            // anticipation total is zero.
                            if (configPlanoConta)
                            {
                                planoContaResultadoAntecipacao.GUID = Guid.NewGuid();
                                planoContaResultadoAntecipacao.Inclusao = DateTime.Now;
                                planoContaResultadoAntecipacao.Edicao = DateTime.Now;
                                planoContaResultadoAntecipacao.Emissao = conciliacao.DataConciliacao.Value;
                                planoContaResultadoAntecipacao.EmpresaID = usuario.EmpresaID;
                                planoContaResultadoAntecipacao.EstabelecimentoID = usuario.EstabelecimentoID;
                                planoContaResultadoAntecipacao.PlanoContaID = planoConta.ID;
                                planoContaResultadoAntecipacao.Valor = conciliacao.TotalTaxaAntecipacao;
                                planoContaResultadoAntecipacao.Tipo = (int)Enumerador.TipoContaPagamento.Recebimento;
                                context.PlanoContaResultado.Add(planoContaResultadoAntecipacao);
                            }
                            else if (conciliacao.TotalTaxaAntecipacao > 0)
                            {
                                // This branch is only reached when the total is positive, so the
                                // check here never throws.
                                if (conciliacao.TotalTaxaAntecipacao <= 0)
                                {
                                    throw new Exception("Total da Antecipação não pode ser menor ou igual a zero");
                                }

                                // PlanoContaAntecipacaoID is only required in payable mode with a
                                // positive separated anticipation. Every other finalization
                                // ignores it.
                                if (!conciliacao.PlanoContaAntecipacaoID.HasValue || conciliacao.PlanoContaAntecipacaoID.Value == 0)
                                {
                                    throw new Exception("Campo Plano de Conta Antecipação Obrigatório");
                                }

                                // The anticipation chart account goes through the same company
                                // check as the other referenced records before it classifies the
                                // payable.
                                Models.Financeiro.PlanoConta diferencaPlanoConta = planoContaRepository.ObterPorId(conciliacao.PlanoContaAntecipacaoID);
                                if (diferencaPlanoConta == null || diferencaPlanoConta.EmpresaID != usuario.EmpresaID)
                                {
                                    throw new Exception("Plano de Conta Antecipação não encontrado");
                                }

                                contaAntecipacao.EmpresaID = usuario.EmpresaID;
                                contaAntecipacao.EstabelecimentoID = usuario.EstabelecimentoID;
                                contaAntecipacao.Tipo = (int)Enumerador.Financeiro.ContaTipo.ContaPagar;
                                // administradora is loaded on every path that reaches here (lines
                                // 77 and 108).
                                contaAntecipacao.PessoaID = administradora.ID;
                                contaAntecipacao.PessoaNome = administradora.Nome;
                                contaAntecipacao.PlanoContaID = diferencaPlanoConta.ID;
                                contaAntecipacao.PlanoContaNome = diferencaPlanoConta.Nome;
                                contaAntecipacao.Emissao = conciliacao.DataConciliacao.Value;
                                contaAntecipacao.Vencimento = conciliacao.DataConciliacao.Value;
                                // For example, anticipation fees of 2 and 1 on two items give
                                // TotalTaxaAntecipacao 3. That 3 becomes the Valor, Total and
                                // TotalConta of this payable.
                                contaAntecipacao.Valor = conciliacao.TotalTaxaAntecipacao;
                                contaAntecipacao.Total = conciliacao.TotalTaxaAntecipacao;
                                contaAntecipacao.TotalConta = conciliacao.TotalTaxaAntecipacao;
                                contaAntecipacao.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Pago;
                                contaAntecipacao.Parcela = 1;
                                contaAntecipacao.Parcelas = 1;
                                contaAntecipacao.RatearCustos = true;

                                Models.Financeiro.ContaRateio contaRateio = new Models.Financeiro.ContaRateio();
                                contaRateio.EstabelecimentoID = contaAntecipacao.EstabelecimentoID;
                                contaRateio.PlanoContaID = contaAntecipacao.PlanoContaID.Value;
                                contaRateio.Valor = contaAntecipacao.Total;
                                contaRateio.ValorPago = contaAntecipacao.Total;
                                contaRateio.CentroResultadoID = null;
                                contaAntecipacao.ContaRateio.Add(contaRateio);

                                context.Conta.Add(contaAntecipacao);

                                // This save gives contaAntecipacao its ID, which line 474 reads.
                                context.Save();
                            }
                        }

                        // contaAjusteDebitoID stays 0 unless the adjustment payable below is
                        // created and saved.
                        long contaAjusteDebitoID = 0;
                        Models.Financeiro.Conta contaAjusteDebito = new Models.Financeiro.Conta();
                        Models.Financeiro.PlanoContaResultado planoContaResultadoAjusteDebito = new Models.Financeiro.PlanoContaResultado();
                        // In result mode the adjustment entry is written even when the adjustment
                        // is zero.
                        if (configPlanoConta)
                        {
                            // The adjustment entry also uses the main chart account. In result
                            // mode PlanoContaAjusteID is still required earlier for positive
                            // adjustments, but it is not used here.
                            planoContaResultadoAjusteDebito.GUID = Guid.NewGuid();
                            planoContaResultadoAjusteDebito.Inclusao = DateTime.Now;
                            planoContaResultadoAjusteDebito.Edicao = DateTime.Now;
                            planoContaResultadoAjusteDebito.Emissao = conciliacao.DataConciliacao.Value;
                            planoContaResultadoAjusteDebito.EmpresaID = usuario.EmpresaID;
                            planoContaResultadoAjusteDebito.EstabelecimentoID = usuario.EstabelecimentoID;
                            planoContaResultadoAjusteDebito.PlanoContaID = planoConta.ID;
                            planoContaResultadoAjusteDebito.Valor = conciliacao.TotalAjusteDebito;
                            planoContaResultadoAjusteDebito.Tipo = (int)Enumerador.TipoContaPagamento.Recebimento;
                            context.PlanoContaResultado.Add(planoContaResultadoAjusteDebito);
                        }
                        else if (conciliacao.TotalAjusteDebito > 0)
                        {
                            // PlanoContaAjusteID was already required for positive adjustments.
                            // Here it must also resolve to a chart account of the user's company.
                            Models.Financeiro.PlanoConta planoContaAjuste = planoContaRepository.ObterPorId(conciliacao.PlanoContaAjusteID);
                            if (planoContaAjuste == null || planoContaAjuste.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Plano de Conta Ajuste não encontrado");
                            }

                            contaAjusteDebito.EmpresaID = usuario.EmpresaID;
                            contaAjusteDebito.EstabelecimentoID = usuario.EstabelecimentoID;
                            contaAjusteDebito.Tipo = (int)Enumerador.Financeiro.ContaTipo.ContaPagar;
                            // The adjustment payable, like the anticipation one, is addressed to
                            // the administrator loaded during validation.
                            contaAjusteDebito.PessoaID = administradora.ID;
                            contaAjusteDebito.PessoaNome = administradora.Nome;
                            contaAjusteDebito.PlanoContaID = planoContaAjuste.ID;
                            contaAjusteDebito.PlanoContaNome = planoContaAjuste.Nome;
                            contaAjusteDebito.Emissao = conciliacao.DataConciliacao.Value;
                            contaAjusteDebito.Vencimento = conciliacao.DataConciliacao.Value;
                            contaAjusteDebito.Valor = conciliacao.TotalAjusteDebito;
                            contaAjusteDebito.Total = conciliacao.TotalAjusteDebito;
                            contaAjusteDebito.TotalConta = conciliacao.TotalAjusteDebito;
                            contaAjusteDebito.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Pago;
                            contaAjusteDebito.Parcela = 1;
                            contaAjusteDebito.Parcelas = 1;
                            contaAjusteDebito.RatearCustos = true;

                            Models.Financeiro.ContaRateio contaRateio = new Models.Financeiro.ContaRateio();
                            contaRateio.EstabelecimentoID = contaAjusteDebito.EstabelecimentoID;
                            contaRateio.PlanoContaID = contaAjusteDebito.PlanoContaID.Value;
                            contaRateio.Valor = contaAjusteDebito.Total;
                            contaRateio.ValorPago = contaAjusteDebito.Total;
                            contaRateio.CentroResultadoID = null;
                            contaAjusteDebito.ContaRateio.Add(contaRateio);

                            context.Conta.Add(contaAjusteDebito);

                            // This save gives contaAjusteDebito its ID, which line 475 reads.
                            context.Save();
                        }

                        // This save assigns IDs to the result entries added above. Line 454 onward
                        // depends on them.
                        context.Save();

                        // Only one of these branches runs. Result mode links the result entries.
                        // Payable mode links the payables and pays them out through a second
                        // payment, and it does so only when at least one deduction is positive.
                        if (configPlanoConta)
                        {
                            // In result mode the fee entry is always added, so its ID is linked
                            // without the ID check used for the optional entries.
                            conciliacao.PlanoContaResultadoID = planoContaResultadoTaxa.ID;

                            // An ID of 0 means the entity was never added, so that optional entry
                            // did not exist.
                            if (planoContaResultadoAntecipacao.ID > 0)
                            {
                                conciliacao.PlanoContaResultadoAntecipacaoID = planoContaResultadoAntecipacao.ID;
                            }

                            if (planoContaResultadoAjusteDebito.ID > 0)
                            {
                                conciliacao.PlanoContaResultadoAjusteDebitoID = planoContaResultadoAjusteDebito.ID;
                            }
                        }
                        else if (conciliacao.TotalTaxaAdministracao > 0 || conciliacao.TotalAjusteDebito > 0 || 
                            ((conciliacao.AntecipacaoSeparado) && conciliacao.TotalTaxaAntecipacao > 0))
                        {
                            // contaTaxa is added only when the administration total is positive.
                            // This branch can still run with contaTaxa at ID 0, for example when
                            // the only deduction is an adjustment of 5.
                            if (contaTaxa.ID > 0)
                            {
                                conciliacao.ContaID = contaTaxa.ID;
                            }

                            // These stay 0 when the matching payable was not created. They guard
                            // the links and the payment items below.
                            contaAntecipacaoID = contaAntecipacao.ID;
                            contaAjusteDebitoID = contaAjusteDebito.ID;

                            if (contaAntecipacaoID > 0)
                            {
                                conciliacao.ContaAntecipacaoID = contaAntecipacaoID;
                            }

                            if (contaAjusteDebitoID > 0)
                            {
                                conciliacao.ContaAjusteDebitoID = contaAjusteDebitoID;
                            }

                            // This second payment groups only the generated payables. Its
                            // situation and user fields match those of the grouping payment.
                            Models.Financeiro.Pagamento pagamento = new Models.Financeiro.Pagamento();
                            // DataAutorizacao takes the reconciliation date here, while the
                            // grouping payment used the current time.
                            pagamento.DataAutorizacao = conciliacao.DataConciliacao.Value;
                            pagamento.EmpresaID = usuario.EmpresaID;
                            pagamento.Situacao = (byte)Enumerador.Financeiro.PagamentoSituacao.Pago;
                            pagamento.UsuarioAutorizacaoID = usuario.Id;
                            pagamento.UsuarioCriouID = usuario.Id;
                            pagamento.EstabelecimentoID = usuario.EstabelecimentoID;
                            pagamento.Tipo = (byte)Enumerador.TipoContaPagamento.Pagamento;

                            // The second payment's total is the sum of all deductions. It matches
                            // what was added to the first payment, so anticipation counts only
                            // when it is separate.
                            pagamento.Total = totalTaxaAntecipacao + conciliacao.TotalTaxaAdministracao + conciliacao.TotalAjusteDebito;
                            // The payment items mirror the payables created above, under the same
                            // conditions, and each is recorded with Recebido equal to Total. For
                            // example, a fee of 15 and an adjustment of 5 give two items totalling
                            // 20, which matches pagamento.Total.
                            if (conciliacao.TotalTaxaAdministracao > 0)
                            {
                                // PagamentoItem
                                Models.Financeiro.PagamentoItem pagamentoItem = new Models.Financeiro.PagamentoItem();
                                // contaTaxa.ID is valid here because the earlier save inserted the
                                // fee payable whenever the administration total is positive.
                                pagamentoItem.ContaID = contaTaxa.ID;
                                pagamentoItem.Total = conciliacao.TotalTaxaAdministracao;
                                pagamentoItem.Recebido = conciliacao.TotalTaxaAdministracao;
                                pagamentoItem.Situacao = (byte)Enumerador.TipoSituacao.Aprovado;
                                pagamento.PagamentoItem.Add(pagamentoItem);
                            }

                            // An anticipation item is added only when AntecipacaoSeparado is set
                            // and its fee is positive, as only then is its payable created.
                            if (conciliacao.AntecipacaoSeparado && conciliacao.TotalTaxaAntecipacao > 0)
                            {
                                // PagamentoItem
                                Models.Financeiro.PagamentoItem pagamentoItem = new Models.Financeiro.PagamentoItem();
                                pagamentoItem.ContaID = contaAntecipacaoID;
                                pagamentoItem.Total = conciliacao.TotalTaxaAntecipacao;
                                pagamentoItem.Recebido = conciliacao.TotalTaxaAntecipacao;
                                pagamentoItem.Situacao = (byte)Enumerador.TipoSituacao.Aprovado;
                                pagamento.PagamentoItem.Add(pagamentoItem);
                            }

                            if (conciliacao.TotalAjusteDebito > 0)
                            {
                                // PagamentoItem
                                Models.Financeiro.PagamentoItem pagamentoItem = new Models.Financeiro.PagamentoItem();
                                pagamentoItem.ContaID = contaAjusteDebitoID;
                                pagamentoItem.Total = conciliacao.TotalAjusteDebito;
                                pagamentoItem.Recebido = conciliacao.TotalAjusteDebito;
                                pagamentoItem.Situacao = (byte)Enumerador.TipoSituacao.Aprovado;
                                pagamento.PagamentoItem.Add(pagamentoItem);
                            }

                            // pagamento
                            context.Pagamento.Add(pagamento);

                            // This save is needed so pagamento.ID exists before the ContaPagamento
                            // rows reference it.
                            context.Save();

                            // Each generated payable also receives an installment that is already
                            // paid. That installment is linked to the second payment and booked in
                            // the reconciliation's destination account.
                            if (conciliacao.TotalTaxaAdministracao > 0)
                            {
                                // contaPagamento
                                Models.Financeiro.ContaPagamento contaPagamento = new Models.Financeiro.ContaPagamento();
                                contaPagamento.GUID = Guid.NewGuid();
                                contaPagamento.Inclusao = DateTime.Now;
                                contaPagamento.Edicao = DateTime.Now;
                                contaPagamento.ContaID = contaTaxa.ID;
                                contaPagamento.ContaFinanceiraID = conciliacao.ContaFinanceiraID;
                                // Every fee installment uses the company's cash payment form,
                                // which was looked up before the item loop.
                                contaPagamento.FormaPagamentoID = formaPagamento.ID;
                                contaPagamento.Data = conciliacao.DataConciliacao.Value; ;
                                contaPagamento.Valor = conciliacao.TotalTaxaAdministracao;
                                contaPagamento.Total = conciliacao.TotalTaxaAdministracao;
                                contaPagamento.Situacao = (int)Enumerador.Financeiro.ContaPagamentoSituacao.Pago;
                                contaPagamento.ComoPagou = (int)Enumerador.Financeiro.ContaPagamentoComoPagou.Normal;
                                // PagamentoID can be set directly here because the save just above
                                // already gave the second payment its ID.
                                contaPagamento.PagamentoID = pagamento.ID;
                                contaPagamento.UsuarioPagamentoID = usuario.Id;
                                context.ContaPagamento.Add(contaPagamento);
                            }

                            // This condition matches the one that created the anticipation
                            // payable, so contaAntecipacaoID is nonzero whenever this block runs.
                            if (conciliacao.AntecipacaoSeparado && conciliacao.TotalTaxaAntecipacao > 0)
                            {
                                // contaPagamento
                                Models.Financeiro.ContaPagamento contaPagamento = new Models.Financeiro.ContaPagamento();
                                contaPagamento.GUID = Guid.NewGuid();
                                contaPagamento.Inclusao = DateTime.Now;
                                contaPagamento.Edicao = DateTime.Now;
                                contaPagamento.ContaID = contaAntecipacaoID;
                                contaPagamento.ContaFinanceiraID = conciliacao.ContaFinanceiraID;
                                contaPagamento.FormaPagamentoID = formaPagamento.ID;
                                contaPagamento.Data = conciliacao.DataConciliacao.Value; ;
                                contaPagamento.Valor = conciliacao.TotalTaxaAntecipacao;
                                contaPagamento.Total = conciliacao.TotalTaxaAntecipacao;
                                contaPagamento.Situacao = (int)Enumerador.Financeiro.ContaPagamentoSituacao.Pago;
                                contaPagamento.ComoPagou = (int)Enumerador.Financeiro.ContaPagamentoComoPagou.Normal;
                                contaPagamento.PagamentoID = pagamento.ID;
                                contaPagamento.UsuarioPagamentoID = usuario.Id;
                                context.ContaPagamento.Add(contaPagamento);
                            }

                            // Likewise, the adjustment installment exists exactly when the
                            // adjustment payable was created, and it points at
                            // contaAjusteDebitoID.
                            if (conciliacao.TotalAjusteDebito > 0)
                            {
                                // contaPagamento
                                Models.Financeiro.ContaPagamento contaPagamento = new Models.Financeiro.ContaPagamento();
                                contaPagamento.GUID = Guid.NewGuid();
                                contaPagamento.Inclusao = DateTime.Now;
                                contaPagamento.Edicao = DateTime.Now;
                                contaPagamento.ContaID = contaAjusteDebitoID;
                                contaPagamento.ContaFinanceiraID = conciliacao.ContaFinanceiraID;
                                contaPagamento.FormaPagamentoID = formaPagamento.ID;
                                contaPagamento.Data = conciliacao.DataConciliacao.Value; ;
                                contaPagamento.Valor = conciliacao.TotalAjusteDebito;
                                contaPagamento.Total = conciliacao.TotalAjusteDebito;
                                contaPagamento.Situacao = (int)Enumerador.Financeiro.ContaPagamentoSituacao.Pago;
                                contaPagamento.ComoPagou = (int)Enumerador.Financeiro.ContaPagamentoComoPagou.Normal;
                                contaPagamento.PagamentoID = pagamento.ID;
                                contaPagamento.UsuarioPagamentoID = usuario.Id;
                                context.ContaPagamento.Add(contaPagamento);
                            }

                            // A bank check for the fees is registered only when there is a
                            // positive amount paid out.
                            if (pagamento.Total > 0)
                            {
                                // adicionar conferencia - Taxa
                                Models.Financeiro.Conferencia conferenciaTaxa = conferenciaRepository.CarregarDados(conciliacao.ContaFinanceiraID.Value,
                                    (byte)Enumerador.TipoContaPagamento.Pagamento, pagamento.Total, pagamento.ID, "Conciliação Financeira - Taxa", usuario, conciliacao.DataConciliacao.Value);

                                // The fee check is registered against the same destination account
                                // and date as the grouping payment's check, but with its own
                                // description and the second payment's ID.
                                context.Conferencia.Add(conferenciaTaxa);
                            }

                            // This call differs from the Save used above; it is the overload that
                            // takes the user.
                            context.SaveChanges(usuario);
                        }
                    }

                    // A new reconciliation gets its defaults and tenancy from the user. Defaults
                    // only fill values that are still unset, so values sent by the client are
                    // kept.
                    if (conciliacao.ID == 0)
                    {
                        // The Novo route is checked even after a finalization. Finalizing a new
                        // reconciliation without insert permission therefore throws, and the
                        // transaction discards the settlement made above.
                        if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ConciliacaoFinanceira/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        if (conciliacao.GUID == Guid.Empty)
                        {
                            conciliacao.GUID = Guid.NewGuid();
                        }
                        if (conciliacao.Inclusao == DateTime.MinValue)
                        {
                            conciliacao.Inclusao = DateTime.Now;
                        }
                        if (conciliacao.Edicao == DateTime.MinValue)
                        {
                            conciliacao.Edicao = DateTime.Now;
                        }
                        // EmpresaID and EstabelecimentoID always come from the user, never from
                        // the payload.
                        conciliacao.EmpresaID = usuario.EmpresaID;
                        conciliacao.EstabelecimentoID = usuario.EstabelecimentoID;

                        // For example, an item that arrives with an empty GUID and an Inclusao of
                        // DateTime.MinValue gets a new GUID and the current time. An item that
                        // arrives with Inclusao already set keeps it.
                        foreach (var item in conciliacao.ConciliacaoFinanceiraItem)
                        {
                            if (item.GUID == Guid.Empty)
                            {
                                item.GUID = Guid.NewGuid();
                            }
                            if (item.Inclusao == DateTime.MinValue)
                            {
                                item.Inclusao = DateTime.Now;
                            }
                            if (item.Edicao == DateTime.MinValue)
                            {
                                item.Edicao = DateTime.Now;
                            }
                        }

                        // item já conciliadas
                        foreach (var item in conciliacao.ConciliacaoFinanceiraItemJaConciliadas)
                        {
                            if (item.GUID == Guid.Empty)
                            {
                                item.GUID = Guid.NewGuid();
                            }
                            if (item.Inclusao == DateTime.MinValue)
                            {
                                item.Inclusao = DateTime.Now;
                            }
                            if (item.Edicao == DateTime.MinValue)
                            {
                                item.Edicao = DateTime.Now;
                            }
                        }

                        // item não conciliado
                        foreach (var item in conciliacao.ConciliacaoFinanceiraItemNaoConciliadas)
                        {
                            if (item.GUID == Guid.Empty)
                            {
                                item.GUID = Guid.NewGuid();
                            }
                            if (item.Inclusao == DateTime.MinValue)
                            {
                                item.Inclusao = DateTime.Now;
                            }
                            if (item.Edicao == DateTime.MinValue)
                            {
                                item.Edicao = DateTime.Now;
                            }
                        }

                        // item não encontrado
                        foreach (var item in conciliacao.ConciliacaoFinanceiraItemNaoEncontrada)
                        {
                            if (item.GUID == Guid.Empty)
                            {
                                item.GUID = Guid.NewGuid();
                            }
                            if (item.Inclusao == DateTime.MinValue)
                            {
                                item.Inclusao = DateTime.Now;
                            }
                            if (item.Edicao == DateTime.MinValue)
                            {
                                item.Edicao = DateTime.Now;
                            }
                        }

                        // Novo inserts the reconciliation with all four item lists as filled in
                        // above.
                        Novo(conciliacao, usuario);
                    }
                    else
                    {
                        // Editing needs the Editar route, so finalizing an existing reconciliation
                        // needs both the Finalizar and the Editar permissions.
                        if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ConciliacaoFinanceira/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // On edit, the stored row is updated field by field. A row from another
                        // company is reported as not found.
                        var entity = ObterPorId(conciliacao.ID);
                        // The item lists synced below are read from this stored entity. The
                        // request only supplies the values to keep, change or add.
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Conciliação Financeira não encontrada");
                        }

                        // Only finalizing changes the stored situation and links the payables and
                        // result entries it generated above. A plain edit keeps both.
                        if (conciliacao.Finalizar)
                        {
                            // The link IDs hold whatever the finalization above set on
                            // conciliacao. A link that the finalization did not set keeps the
                            // value the client sent.
                            entity.Situacao = (byte)Enumerador.Financeiro.ConciliacaoFinanceiraSituacao.Finalizado;
                            entity.ContaID = conciliacao.ContaID;
                            entity.ContaAntecipacaoID = conciliacao.ContaAntecipacaoID;
                            entity.ContaAjusteDebitoID = conciliacao.ContaAjusteDebitoID;
                            entity.PlanoContaResultadoID = conciliacao.PlanoContaResultadoID;
                            entity.PlanoContaResultadoAntecipacaoID = conciliacao.PlanoContaResultadoAntecipacaoID;
                            entity.PlanoContaResultadoAjusteDebitoID = conciliacao.PlanoContaResultadoAjusteDebitoID;
                        }
                        // Unlike the finalization links, these descriptive fields are overwritten
                        // on every edit.
                        entity.Tipo = conciliacao.Tipo;
                        entity.PeriodoTipo = conciliacao.PeriodoTipo;
                        // Edicao on the stored row is always reset to the current time, whatever
                        // the client sent.
                        entity.Edicao = DateTime.Now;

                        // Each nullable reference is copied as is, so a null from the client
                        // clears the stored reference.
                        if (conciliacao.AdministradoraID.HasValue)
                        {
                            entity.AdministradoraID = conciliacao.AdministradoraID.Value;
                        }
                        else
                        {
                            entity.AdministradoraID = null;
                        }

                        if (conciliacao.AgenteCobradorID.HasValue)
                        {
                            entity.AgenteCobradorID = conciliacao.AgenteCobradorID.Value;
                        }
                        else
                        {
                            entity.AgenteCobradorID = null;
                        }

                        // AntecipacaoSeparado is stored as sent, so a plain save can change how a
                        // later finalize treats anticipation.
                        entity.AntecipacaoSeparado = conciliacao.AntecipacaoSeparado;

                        if (conciliacao.ContaFinanceiraID.HasValue)
                        {
                            entity.ContaFinanceiraID = conciliacao.ContaFinanceiraID.Value;
                        }
                        else
                        {
                            entity.ContaFinanceiraID = null;
                        }

                        if (conciliacao.DataConciliacao.HasValue)
                        {
                            entity.DataConciliacao = conciliacao.DataConciliacao.Value;
                        }
                        else
                        {
                            entity.DataConciliacao = null;
                        }

                        if (conciliacao.PlanoContaAntecipacaoID.HasValue)
                        {
                            entity.PlanoContaAntecipacaoID = conciliacao.PlanoContaAntecipacaoID.Value;
                        }
                        else
                        {
                            entity.PlanoContaAntecipacaoID = null;
                        }

                        if (conciliacao.PlanoContaID.HasValue)
                        {
                            entity.PlanoContaID = conciliacao.PlanoContaID.Value;
                        }
                        else
                        {
                            entity.PlanoContaID = null;
                        }

                        if (conciliacao.PlanoContaAjusteID.HasValue)
                        {
                            entity.PlanoContaAjusteID = conciliacao.PlanoContaAjusteID.Value;
                        }
                        else
                        {
                            entity.PlanoContaAjusteID = null;
                        }

                        // The totals are stored as conciliacao holds them: recomputed from the
                        // items on a finalize, or exactly as the client sent them on a plain save.
                        entity.Total = conciliacao.Total;
                        entity.TotalDiferenca = conciliacao.TotalDiferenca;
                        entity.TotalTaxaAntecipacao = conciliacao.TotalTaxaAntecipacao;
                        entity.TotalReceber = conciliacao.TotalReceber;
                        entity.TotalTaxaAdministracao = conciliacao.TotalTaxaAdministracao;
                        entity.TotalAjusteCredito = conciliacao.TotalAjusteCredito;
                        entity.TotalAjusteDebito = conciliacao.TotalAjusteDebito;
                        // QtdeExtrato, Por and Conciliador are also copied as sent. Conciliador
                        // decides which validation branch a later finalize takes.
                        entity.QtdeExtrato = conciliacao.QtdeExtrato;
                        entity.Por = conciliacao.Por;
                        entity.Conciliador = conciliacao.Conciliador;

                        //apagar os itens originais caso o item da tela não exista para depois atualizar os excedentes

                        for (int i = entity.ConciliacaoFinanceiraItem.Count() - 1; i >= 0; i--)
                        {
                            // A stored item is removed when no incoming item has its ID. For
                            // example, stored IDs 5, 6 and 7 with incoming IDs 5, 7 and 0 remove
                            // only 6. An empty incoming list removes every stored item.
                            if (conciliacao.ConciliacaoFinanceiraItem.All(a => a.ID != entity.ConciliacaoFinanceiraItem.ElementAt(i).ID))
                            {
                                // Iterating from the end keeps the indices still to be visited
                                // valid, in case removing through the context also drops the
                                // element from the entity's collection.
                                context.ConciliacaoFinanceiraItem.Remove(entity.ConciliacaoFinanceiraItem.ElementAt(i));
                            }
                        }

                        // atualizar itens conciliado por opcao
                        foreach (var item in conciliacao.ConciliacaoFinanceiraItem)
                        {
                            // ID 0 means a new item. A nonzero ID that is not stored also becomes
                            // a new item, because of the check at line 807.
                            Models.Financeiro.ConciliacaoFinanceiraItem itenOriginal = item.ID == 0 ? new Models.Financeiro.ConciliacaoFinanceiraItem() : entity.ConciliacaoFinanceiraItem.FirstOrDefault(a => a.ID == item.ID);

                            if (itenOriginal == null)
                                itenOriginal = new Models.Financeiro.ConciliacaoFinanceiraItem();

                            // Every field sent by the screen overwrites the stored item. The link
                            // to the reconciliation is taken from the stored entity's ID.
                            itenOriginal.ConciliacaoFinanceiraID = entity.ID;
                            itenOriginal.ContaPagamentoID = item.ContaPagamentoID;
                            itenOriginal.ValorReceber = item.ValorReceber;
                            itenOriginal.TaxaAdministrativaPercentual = item.TaxaAdministrativaPercentual;
                            itenOriginal.TaxaAdministrativaValor = item.TaxaAdministrativaValor;
                            itenOriginal.TaxaAntecipacaoValor = item.TaxaAntecipacaoValor;
                            itenOriginal.ValorDiferenca = item.ValorDiferenca;
                            itenOriginal.ValorExtrato = item.ValorExtrato;
                            itenOriginal.Valor = item.Valor;
                            itenOriginal.NSU = item.NSU;
                            itenOriginal.CodigoAutorizacao = item.CodigoAutorizacao;
                            itenOriginal.Observacao = item.Observacao;
                            itenOriginal.Bandeira = item.Bandeira;
                            itenOriginal.Parcela = item.Parcela;
                            itenOriginal.Parcelas = item.Parcelas;
                            itenOriginal.Edicao = DateTime.Now;

                            // Only new items are attached to the entity. Existing ones are tracked
                            // already and are updated in place.
                            if (item.ID == 0)
                            {

                                // Only new rows receive a GUID and an Inclusao. Stored rows keep
                                // theirs, while the Edicao set above is refreshed for both.
                                if (itenOriginal.GUID == Guid.Empty)
                                {
                                    itenOriginal.GUID = Guid.NewGuid();
                                }
                                if (itenOriginal.Inclusao == DateTime.MinValue)
                                {
                                    itenOriginal.Inclusao = DateTime.Now;
                                }

                                // New items join the entity's collection so they are inserted with
                                // it. Because removal already ran, they are never compared against
                                // the incoming list.
                                entity.ConciliacaoFinanceiraItem.Add(itenOriginal);
                            }

                        }

                        // The not-reconciled list is synced the same way: stored rows missing from
                        // the request are removed first, then the remaining rows are updated in
                        // place or added.
                        for (int i = entity.ConciliacaoFinanceiraItemNaoConciliadas.Count() - 1; i >= 0; i--)
                        {
                            if (conciliacao.ConciliacaoFinanceiraItemNaoConciliadas.All(a => a.ID != entity.ConciliacaoFinanceiraItemNaoConciliadas.ElementAt(i).ID))
                            {
                                context.ConciliacaoFinanceiraItemNaoConciliadas.Remove(entity.ConciliacaoFinanceiraItemNaoConciliadas.ElementAt(i));
                            }
                        }

                        // atualizar itens nao conciliado por opcao

                        foreach (var item in conciliacao.ConciliacaoFinanceiraItemNaoConciliadas)
                        {
                            Models.Financeiro.ConciliacaoFinanceiraItemNaoConciliadas itenOriginal = item.ID == 0 ? new Models.Financeiro.ConciliacaoFinanceiraItemNaoConciliadas() : entity.ConciliacaoFinanceiraItemNaoConciliadas.FirstOrDefault(a => a.ID == item.ID);

                            if (itenOriginal == null)
                                itenOriginal = new Models.Financeiro.ConciliacaoFinanceiraItemNaoConciliadas();

                            // Not-reconciled rows carry dates, fee figures and gross and net
                            // totals, all copied as sent.
                            itenOriginal.ConciliacaoFinanceiraID = entity.ID;
                            itenOriginal.Emissao = item.Emissao;
                            itenOriginal.Vencimento = item.Vencimento;
                            itenOriginal.TaxaAdministrativa = item.TaxaAdministrativa;
                            itenOriginal.TaxaAntecipacao = item.TaxaAntecipacao;
                            itenOriginal.TotalBruto = item.TotalBruto;
                            itenOriginal.TotalLiquido = item.TotalLiquido;
                            itenOriginal.NSU = item.NSU;
                            itenOriginal.CodigoAutorizacao = item.CodigoAutorizacao;
                            itenOriginal.Observacao = item.Observacao;
                            itenOriginal.Bandeira = item.Bandeira;
                            itenOriginal.Parcela = item.Parcela;
                            itenOriginal.Parcelas = item.Parcelas;
                            itenOriginal.Edicao = DateTime.Now;

                            if (item.ID == 0)
                            {

                                if (itenOriginal.GUID == Guid.Empty)
                                {
                                    itenOriginal.GUID = Guid.NewGuid();
                                }
                                if (itenOriginal.Inclusao == DateTime.MinValue)
                                {
                                    itenOriginal.Inclusao = DateTime.Now;
                                }

                                entity.ConciliacaoFinanceiraItemNaoConciliadas.Add(itenOriginal);
                            }
                        }

                        // Already-reconciled rows follow the same rule of removal by ID.
                        for (int i = entity.ConciliacaoFinanceiraItemJaConciliadas.Count() - 1; i >= 0; i--)
                        {
                            if (conciliacao.ConciliacaoFinanceiraItemJaConciliadas.All(a => a.ID != entity.ConciliacaoFinanceiraItemJaConciliadas.ElementAt(i).ID))
                            {
                                context.ConciliacaoFinanceiraItemJaConciliadas.Remove(entity.ConciliacaoFinanceiraItemJaConciliadas.ElementAt(i));
                            }
                        }

                        // atualizar itens ja conciliado por opcao

                        foreach (var item in conciliacao.ConciliacaoFinanceiraItemJaConciliadas)
                        {
                            Models.Financeiro.ConciliacaoFinanceiraItemJaConciliadas itenOriginal = item.ID == 0 ? new Models.Financeiro.ConciliacaoFinanceiraItemJaConciliadas() : entity.ConciliacaoFinanceiraItemJaConciliadas.FirstOrDefault(a => a.ID == item.ID);

                            // Unlike the lists above, an already-reconciled item with an unknown
                            // nonzero ID is skipped and not inserted.
                            if (itenOriginal == null)
                                continue;

                            // For already-reconciled rows only the installment link, the dates,
                            // the amount and the identifiers are copied.
                            itenOriginal.ConciliacaoFinanceiraID = entity.ID;
                            itenOriginal.ContaPagamentoID = item.ContaPagamentoID;
                            itenOriginal.Emissao = item.Emissao;
                            itenOriginal.Vencimento = item.Vencimento;
                            itenOriginal.Valor = item.Valor;
                            itenOriginal.NSU = item.NSU;
                            itenOriginal.CodigoAutorizacao = item.CodigoAutorizacao;
                            itenOriginal.Edicao = DateTime.Now;

                            if (item.ID == 0)
                            {

                                if (itenOriginal.GUID == Guid.Empty)
                                {
                                    itenOriginal.GUID = Guid.NewGuid();
                                }
                                if (itenOriginal.Inclusao == DateTime.MinValue)
                                {
                                    itenOriginal.Inclusao = DateTime.Now;
                                }

                                entity.ConciliacaoFinanceiraItemJaConciliadas.Add(itenOriginal);
                            }
                        }

                        // Not-found rows are removed by the same ID rule.
                        for (int i = entity.ConciliacaoFinanceiraItemNaoEncontrada.Count() - 1; i >= 0; i--)
                        {
                            if (conciliacao.ConciliacaoFinanceiraItemNaoEncontrada.All(a => a.ID != entity.ConciliacaoFinanceiraItemNaoEncontrada.ElementAt(i).ID))
                            {
                                context.ConciliacaoFinanceiraItemNaoEncontrada.Remove(entity.ConciliacaoFinanceiraItemNaoEncontrada.ElementAt(i));
                            }
                        }

                        // atualizar itens nao encontrado por opcao

                        foreach (var item in conciliacao.ConciliacaoFinanceiraItemNaoEncontrada)
                        {
                            Models.Financeiro.ConciliacaoFinanceiraItemNaoEncontrada itenOriginal = item.ID == 0 ? new Models.Financeiro.ConciliacaoFinanceiraItemNaoEncontrada() : entity.ConciliacaoFinanceiraItemNaoEncontrada.FirstOrDefault(a => a.ID == item.ID);

                            // Items whose ID is not found are skipped here as well.
                            if (itenOriginal != null)
                            {
                                // Apart from the audit fields, a not-found row carries only its
                                // installment link.
                                itenOriginal.ConciliacaoFinanceiraID = entity.ID;
                                itenOriginal.ContaPagamentoID = item.ContaPagamentoID;
                                itenOriginal.Edicao = DateTime.Now;

                                if (item.ID == 0)
                                {

                                    if (itenOriginal.GUID == Guid.Empty)
                                    {
                                        itenOriginal.GUID = Guid.NewGuid();
                                    }
                                    if (itenOriginal.Inclusao == DateTime.MinValue)
                                    {
                                        itenOriginal.Inclusao = DateTime.Now;
                                    }

                                    entity.ConciliacaoFinanceiraItemNaoEncontrada.Add(itenOriginal);
                                }
                            }
                        }

                        // Adjustment rows are synced with the same removal and update rules. As in
                        // the already-reconciled and not-found lists, an incoming row with an
                        // unknown nonzero ID is skipped.
                        for (int i = entity.ConciliacaoFinanceiraItemAjuste.Count() - 1; i >= 0; i--)
                        {
                            if (conciliacao.ConciliacaoFinanceiraItemAjuste.All(a => a.ID != entity.ConciliacaoFinanceiraItemAjuste.ElementAt(i).ID))
                            {
                                context.ConciliacaoFinanceiraItemAjuste.Remove(entity.ConciliacaoFinanceiraItemAjuste.ElementAt(i));
                            }
                        }

                        foreach (var item in conciliacao.ConciliacaoFinanceiraItemAjuste)
                        {
                            Models.Financeiro.ConciliacaoFinanceiraItemAjuste itenOriginal = item.ID == 0 ? new Models.Financeiro.ConciliacaoFinanceiraItemAjuste() : entity.ConciliacaoFinanceiraItemAjuste.FirstOrDefault(a => a.ID == item.ID);

                            if (itenOriginal != null)
                            {
                                // Each adjustment row keeps its credit and debit values in
                                // separate fields, as sent.
                                itenOriginal.ConciliacaoFinanceiraID = entity.ID;
                                itenOriginal.DataCredito = item.DataCredito;
                                itenOriginal.Tipo = item.Tipo;
                                itenOriginal.ValorCredito = item.ValorCredito;
                                itenOriginal.ValorDebito = item.ValorDebito;
                                itenOriginal.Numero = item.Numero;
                                itenOriginal.ProdutoCodigo = item.ProdutoCodigo;
                                itenOriginal.ProdutoNome = item.ProdutoNome;
                                itenOriginal.Edicao = DateTime.Now;

                                if (item.ID == 0)
                                {

                                    if (itenOriginal.GUID == Guid.Empty)
                                    {
                                        itenOriginal.GUID = Guid.NewGuid();
                                    }
                                    if (itenOriginal.Inclusao == DateTime.MinValue)
                                    {
                                        itenOriginal.Inclusao = DateTime.Now;
                                    }

                                    // New adjustment rows are attached to the entity and are
                                    // inserted by the save that follows.
                                    entity.ConciliacaoFinanceiraItemAjuste.Add(itenOriginal);
                                }
                            }
                        }

                        // This saves the edited entity and its item lists, which are still inside
                        // the open transaction.
                        context.SaveChangesBasic();
                    }

                    // Commit runs only when every step above succeeded.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The rethrow replaces the exception with one whose message comes from the
                    // inner exception chain, so callers receive only that message.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    // Disposing after a commit has no effect. Without a commit it rolls the
                    // transaction back.
                    transaction.Dispose();
                }
            }
        }
    }
}
