/*
 * Handles debt renegotiations of receivables. Salvar runs in one database transaction: it checks
 * permissions and the payer, plan and payment method, marks the selected receivables as negotiated
 * and cancels their payments. It then checks that the new instalments match the amount owed and
 * creates one receivable per instalment, or, for a single receivable with a single instalment,
 * reopens that receivable in place. Each new instalment's ContaID links it to its receivable.
 * Cancelar later uses that link to cancel what was created and reopen the originals.
 * GetPorPeriodoInclusao is a read-only query by inclusion time.
 */
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.dbo;
using Repository.Movimentacao;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Enumerador.Financeiro;

namespace Repository.Financeiro
{
    public class NegociacaoRepository : GenericRepository<Negociacao>
    {
        public NegociacaoRepository(EntitiesContext context) : base(context)
        {
        }

        public IList<Negociacao> GetPorPeriodoInclusao(DateTime inicio, DateTime fim,int empresaID,long estabelecimentoID)
        {
            // The time of day is dropped from inicio and set to the end of day on fim, so both
            // calendar days are included in full whatever times the caller passes.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Results are limited to one company and one establishment; the range is inclusive at
            // both ends.
            return context.Negociacao
                .Where(x => x.EmpresaID == empresaID
                    && x.Inclusao.CompareTo(dataInicio) >= 0
                    && x.Inclusao.CompareTo(datafim) <= 0 && 
                    x.EstabelecimentoID== estabelecimentoID).ToList();

        }
       

        /// <summary>
        /// Any exception, including a failed validation, is rethrown as a new Exception built from
        /// it. The transaction is then left uncommitted, so the saves made during the loops are
        /// rolled back with it.
        /// </summary>
        public void Salvar(Negociacao negociacao, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacao = new AutorizacaoRepository(context);
                    var chequeRepository = new ChequeRepository(context);

                    // Permission checks come before any lookup, so an unauthorised user fails
                    // before anything is read or changed.
                    if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Negociacao/Novo", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // A discount needs a second permission on top of the one for creating a
                    // negotiation; a zero discount skips this check.
                    if (negociacao.TotalDesconto > 0 && !autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Negociacao/DescontoTotal", ""))
                        throw new Exception("Você não tem autorização para dá desconto na negociação");

                    if (negociacao.NegociacaoConta.Count == 0)
                        throw new Exception("Nenhuma conta selecionada");
                    if (negociacao.NegociacaoNovaConta.Count == 0)
                        throw new Exception("Nenhuma parcela criada");


                    var pessoaRepository = new PessoaRepository(context);
                    var pessoa = pessoaRepository.ObterPorId(negociacao.PessoaID);
                    // Every lookup is also matched against the user's company, so an ID from
                    // another company is treated as not found.
                    if (pessoa == null || pessoa.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Participante Pagante não encontrado");

                    var planoContaRepository = new PlanoContaRepository(context);
                    var planoConta = planoContaRepository.ObterPorId(negociacao.PlanoContaID);
                    if (planoConta == null || planoConta.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Plano de Conta não encontrado");

                    // The plan must be financial rather than accounting, revenue rather than
                    // expense, and analytic; all three checks must pass.
                    if (planoConta.Tipo == (byte)PlanoContaTipo.Contabil)
                        throw new Exception("Plano de Conta não é Financeiro");

                    if (planoConta.Natureza == (byte)PlanoContaNatureza.Despesa)
                        throw new Exception("Plano de Conta não é de Receita");

                    if (!planoConta.Analitica)
                        throw new Exception(String.Format("Este plano de conta não é analitica : {0}", planoConta.Nome));

                    var formaPagamentoRepository = new FormaPagamentoRepository(context);
                    var formaPagamento = formaPagamentoRepository.ObterPorId(negociacao.FormaPagamentoID);

                    if (formaPagamento == null || formaPagamento.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Forma de Pagamento não encontrado");
                    // Names are copied onto the negotiation and company, establishment, creator
                    // and authoriser are taken from the user, whatever the caller sent.
                    negociacao.PessoaNome = pessoa.Nome;
                    negociacao.PlanoContaNome = planoConta.Nome;
                    negociacao.EmpresaID = usuario.EmpresaID;
                    negociacao.EstabelecimentoID = usuario.EstabelecimentoID;
                    // Convert.ToByte throws OverflowException for more than 255 selected
                    // receivables.
                    negociacao.QtdeContas = Convert.ToByte(negociacao.NegociacaoConta.Count);
                    negociacao.UsuarioCriouID = usuario.Id;
                    negociacao.UsuarioAutorizacaoID = usuario.Id;
                    negociacao.DataAutorizacao = DateTime.Now;
                    negociacao.Situacao = (byte)NegociacaoSituacao.Negociada;

                    // These keep the last non-empty card NSU and authorisation code seen on the
                    // cancelled payments. Card instalments without their own NSU inherit them.
                    var nsu = "";
                    var codigoAutorizacao = "";
                    var contaRepository = new ContaRepository(context);

                    // Extra detail (dates, total, cashier session) is appended to this history
                    // only when exactly one receivable is negotiated. Every new instalment copies
                    // the same text.
                    var historico = "Conta criada através de uma negociação.";
                    var auditoriaRepository = new AuditoriaRepository(context);
                    // Defaults to now. With UtilizarEmissaoDaContaNegociada set, the last
                    // receivable in the loop decides the issue date of all new instalments.
                    var emissao = DateTime.Now;
                    //
                    // Atualiza as contas que foram selecionadas
                    //
                    foreach (var item in negociacao.NegociacaoConta)
                    {
                        var conta = contaRepository.ObterPorId(item.ContaID);

                        // The receivable must belong to the user's establishment as well as the
                        // company; the stricter check applies to receivables only.
                        if (conta == null || conta.EmpresaID != usuario.EmpresaID || conta.EstabelecimentoID != usuario.EstabelecimentoID)
                            throw new Exception("Conta a Receber não encontrada, Total da Conta: " + item.Total.ToString("N"));

                        // Only open or reversed receivables can be negotiated; paid, cancelled or
                        // already negotiated ones stop the whole save.
                        if (conta.Situacao != (byte)ContaSituacao.Aberto && conta.Situacao != (byte)ContaSituacao.Estornada)
                            throw new Exception("Conta não se encontra aberta ou estornada para poder Negociar");

                        if (conta.Tipo != (byte)ContaTipo.ContaReceber)
                            throw new Exception("Conta selecionada não é uma conta a receber");


                        if (conta.ContaPagamento.Any(a => a.Situacao == (byte)ContaPagamentoSituacao.Parcial))
                            throw new Exception("Conta com identificador " + conta.Identificador + " não pode ser negociada, porque ela foi paga parcialmente.");

                        // The item keeps a snapshot: APagar is the balance used for the debt
                        // total, and Acrescimo is interest plus fine computed as of now.
                        item.APagar = conta.Saldo();
                        item.Total = conta.TotalConta;
                        item.Acrescimo = conta.GetJuros(DateTime.Now, false, false) + conta.GetMulta(DateTime.Now, false);
                        item.Recebido = conta.ContaPagamento.Where(x => x.Situacao == (byte)ContaPagamentoSituacao.Ativo).Sum(x => x.Total);

                        if (negociacao.NegociacaoConta.Count == 1)
                        {
                            historico += " Emissão: " + conta.EmissaoFormatado + " Vencimento: " + conta.VencimentoFormatado + " Total: " + conta.Total.ToString("N");
                        }

                        if (negociacao.UtilizarEmissaoDaContaNegociada)
                        {
                            emissao = conta.Emissao;
                        }

                       

                        // Set before the reuse check below, which may switch it back to open.
                        conta.Situacao = (byte)ContaSituacao.Negociada;

                        // With a single receivable and a single new instalment no new receivable is
                        // created. The old receivable is reused, open again, with the new due date
                        // and value, and its surcharge and discount are reset to zero.
                        if (Convert.ToByte(negociacao.NegociacaoNovaConta.Count) == 1 && negociacao.NegociacaoConta.Count == 1)
                        {
                            var nova = negociacao.NegociacaoNovaConta.FirstOrDefault();
                            if (nova != null)
                            {
                                conta.Situacao = (byte)ContaSituacao.Aberto;
                                conta.Vencimento = nova.Vencimento;
                                conta.Valor = nova.Valor;
                                conta.Total = nova.Valor;
                                conta.Acrescimo = 0;
                                conta.Desconto = 0;
                                nova.ContaID = conta.ID;
                            }
                        }
                        // All payments of the old receivable are cancelled, including those of a
                        // receivable that is reused as the new instalment.
                        foreach (var contaPagamento in conta.ContaPagamento)
                        {
                            contaPagamento.Situacao = (byte)ContaPagamentoSituacao.Cancelado;

                            if (!string.IsNullOrEmpty(contaPagamento.NSU))
                            {
                                nsu = contaPagamento.NSU;
                            }
                            if (!string.IsNullOrEmpty(contaPagamento.CodigoAutorizacao))
                            {
                                codigoAutorizacao = contaPagamento.CodigoAutorizacao;
                            }
                            // Only in the single-receivable case; the session of each payment that
                            // has a cashier and whose cashier is found is appended.
                            if (negociacao.NegociacaoConta.Count == 1)
                            {
                                if (contaPagamento.CaixaID != null)
                                {
                                    var caixa = context.Caixa.FirstOrDefault(f => f.ID == contaPagamento.CaixaID.Value);
                                    if (caixa != null)
                                    {
                                        historico += " Sessão Caixa: " + caixa.Sessao;
                                    }
                                }
                            }

                            
                        }
                        // Each receivable is saved inside the loop, so the audit below sees its
                        // new state; the open transaction still allows a rollback.
                        context.SaveChanges(usuario);
                        var conat =  conta.Tipo == (byte)ContaTipo.ContaPagar ? "Contas a Pagar" : "Contas a Receber";
                        var contar= conta.Tipo == (byte)ContaTipo.ContaPagar ? "Financeiro/ContaPagar" : "Financeiro/ContaReceber";

                        // The audit record uses the negotiation time, payer, balance and due date.
                        // In the reuse case that due date is already the new instalment's.
                        var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, conat, "Financeiro/Conta", contar, conta.ID.ToString(),
                                         "[{'campo': 'Data', 'anterior': '', 'atual': '" + negociacao.DataAutorizacao.Value.ToString("dd/MM/yyyy HH:mm") +
                                "'},{'campo': 'Participante', 'anterior': '', 'atual': '" + conta.Pessoa.Nome +
                                "'},{'campo': 'Valor Negociado', 'anterior': '', 'atual': '" + item.APagar.ToString("N") +
                                "'},{'campo': 'Vencimento', 'anterior': '', 'atual': '" + conta.Vencimento.ToShortDateString() + "'}]", usuario);
                        auditoriaRepository.Salvar(auditoria, usuario);

                    }

                    // TotalDevedor is the summed balances minus the discount. Balances 100 and 50
                    // with a discount of 10 give 140.
                    negociacao.TotalContas = negociacao.NegociacaoConta.Sum(x => x.Total);
                    negociacao.TotalDevedor = negociacao.NegociacaoConta.Sum(x => x.APagar) - negociacao.TotalDesconto;

                  

                    var TotalNegociacaoNovaParcelas =negociacao.NegociacaoNovaConta.Sum(x => x.Valor);

                    // Rounding of up to 0.02 either way is accepted: with a debt of 140,
                    // instalments summing 140.01 or 139.98 pass, while 140.05 throws.
                    if (negociacao.TotalDevedor != TotalNegociacaoNovaParcelas )
                    {
                        decimal diff = 0;
                        if (negociacao.TotalDevedor > TotalNegociacaoNovaParcelas)
                        {
                            diff = negociacao.TotalDevedor - TotalNegociacaoNovaParcelas;
                        }
                        else if (TotalNegociacaoNovaParcelas > negociacao.TotalDevedor)
                        {
                            diff = TotalNegociacaoNovaParcelas - negociacao.TotalDevedor;
                        }
                       // se for menor do que 00,02 permite continuar  #241020
                        if (diff > 0.02M)
                        { 
                            throw new Exception("Total das contas selecionadas é diferente da negociação das parcelas");
                        }
                    }

                    // Instalment numbers start at 1, and tt becomes each new receivable's Parcelas
                    // count; more than 255 instalments overflow Convert.ToByte.
                    byte parcela = 1;
                    var tt = Convert.ToByte(negociacao.NegociacaoNovaConta.Count);
                    var descontoEncargoRepository = new DescontoEncargoRepository(context);
                    long contaOrigemID = 0;

                                        //enquanto tiver a quantidade de parcelas da negociação
                    if (tt != 1 || negociacao.NegociacaoConta.Count != 1)
                    {
                        foreach (var p in negociacao.NegociacaoNovaConta)
                        {
                            // Each instalment becomes an open receivable with the negotiation's
                            // payer, plan and issue date. TotalConta carries the summed totals of
                            // all the renegotiated receivables.
                            var conta = new Conta
                            {
                                Tipo = (byte)ContaTipo.ContaReceber,
                                TipoPagamento = (byte)ContaTipoPagamento.Negociacao,
                                TipoOcorrencia = (byte)ContaTipoOcorrencia.Negociacao,
                                EmpresaID = negociacao.EmpresaID,
                                EstabelecimentoID = negociacao.EstabelecimentoID,
                                PessoaID = negociacao.PessoaID,
                                PessoaNome = negociacao.PessoaNome,
                                PlanoContaID = negociacao.PlanoContaID,
                                PlanoContaNome = negociacao.PlanoContaNome,
                                Situacao = (byte)ContaSituacao.Aberto,
                                Emissao = emissao,
                                Vencimento = p.Vencimento,
                                Valor = p.Valor,
                                Total = p.Valor,
                                Parcela = parcela,
                                Parcelas = tt,
                                TotalConta = negociacao.TotalContas,
                                Historico = historico
                            };

                            // The discount/charge rule is looked up again for every instalment and
                            // must belong to the user's company.
                            if (negociacao.DescontoEncargoID != null)
                            {
                                var descontoEncargo = descontoEncargoRepository.ObterPorId(negociacao.DescontoEncargoID.Value);
                                if (descontoEncargo == null || descontoEncargo.EmpresaID != usuario.EmpresaID)
                                    throw new Exception("Desconto/Encargo não encontrado");

                                conta.DescontoEncargoID = descontoEncargo.ID;
                                conta.DescontoEncargoNome = descontoEncargo.Nome;
                            }
                            // Every new receivable gets one pending payment for its full value,
                            // dated on its due date.
                            var contaPagamento = new ContaPagamento
                            {
                                Data = conta.Vencimento,
                                Situacao = (byte)ContaPagamentoSituacao.Aberto,
                                Total = p.Valor
                            };


                            // An instalment with FormaPagamentoID 0 falls back to the
                            // negotiation's payment method.
                            if (p.FormaPagamentoID == 0)
                            {
                                contaPagamento.FormaPagamentoID = negociacao.FormaPagamentoID;
                            }
                            else
                            {
                                contaPagamento.FormaPagamentoID = p.FormaPagamentoID;
                            }

                            // Card, cheque and boleto handling here all depend on the
                            // negotiation's payment method type, not on the instalment's own
                            // method.
                            if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Cartao)
                            {
                                if (!String.IsNullOrEmpty(p.NSU))
                                {
                                    contaPagamento.NSU = p.NSU;
                                }
                                else
                                {
                                    // Without its own NSU, the instalment takes both the NSU and
                                    // the authorisation code kept from the cancelled payments;
                                    // with one, no authorisation code is set.
                                    contaPagamento.NSU = nsu;
                                    contaPagamento.CodigoAutorizacao = codigoAutorizacao;
                                }
                            }
                            // The cheque must match the instalment value exactly; a cheque of
                            // 99.99 for an instalment of 100 throws.
                            if (p.ChequeID != null && p.ChequeID > 0 && formaPagamento.Tipo == (byte)FormaPagamentoTipo.Cheque)
                            {
                                var cheque = chequeRepository.ObterPorId(p.ChequeID);
                                if (cheque == null || cheque.EmpresaID != usuario.EmpresaID)
                                    throw new Exception(String.Format("Cheque não encontrado para a parcela Nº{0} ", parcela));

                                if (cheque.Valor != p.Valor)
                                    throw new Exception(String.Format("O cheque com o Nº Lanç. ({0}) com o valor de {1} é diferente do valor informado na parcela de {2}", cheque.Numero, cheque.Valor, p.Valor));

                                contaPagamento.ChequeID = p.ChequeID;

                                var chequeHistorico = new ChequeHistorico()
                                {
                                    ChequeID = p.ChequeID.Value,
                                    Data = DateTime.Now,
                                    Descricao = String.Format("Cheque negociado {0}", DateTime.Now.ToLocalTime()),
                                    Situacao = (byte)ChequeSituacao.Negociado
                                };

                                chequeRepository.AlterarStatus(chequeHistorico, usuario);

                            }

                            conta.ContaPagamento.Add(contaPagamento);

                            // A single allocation puts the whole value on the negotiation's plan
                            // and establishment.
                            var contaRateio = new ContaRateio()
                            {
                                EstabelecimentoID = conta.EstabelecimentoID,
                                PlanoContaID = conta.PlanoContaID.Value,
                                Valor = conta.Total
                            };

                            conta.ContaRateio.Add(contaRateio);
                            // The first instalment has no origin. Later ones point to the first
                            // instalment's receivable, whose ID is stored after it is created.
                            if (parcela != 1)
                            {
                                conta.ContaOrigemID = contaOrigemID;
                            }
                            contaRepository.Novo(conta, usuario);

                            // conta.ID is read after Novo, and this value is used as the origin
                            // for every later instalment.
                            if (parcela == 1)
                            {
                                // armazena o ID da conta origem para a esta conta negociada
                                contaOrigemID = conta.ID;
                            }

                            // A boleto is generated and saved right after each instalment's
                            // receivable, using its issue and due dates.
                            if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Boleto)
                            {
                                var boletoRepository = new BoletoRepository(context);
                                var boleto = boletoRepository.GeraBoleto(conta.Emissao, conta.Vencimento, formaPagamento, conta,
                                                                         usuario, conta.DescontoEncargoID);
                                context.Boleto.Add(boleto);
                                context.SaveChanges(usuario);
                            }

                            parcela++;
                            // Records the link between instalment and receivable that Cancelar
                            // uses to find the receivables to cancel.
                            p.ContaID = conta.ID;

                        }
                    }

                    // The negotiation is saved last, after all receivable IDs have been set on its
                    // items.
                    Novo(negociacao, usuario);

                    // The commit comes only after every receivable, cheque, boleto and the
                    // negotiation itself have been saved.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes back a negotiation: the renegotiated receivables are reopened, the created
        /// receivables are cancelled and the cheques go back to open. All of this is saved at once,
        /// or not at all when a check fails.
        /// </summary>
        public void Cancelar(long id, String motivo, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // A reason is required before anything else is checked, including permission.
                    if (string.IsNullOrEmpty(motivo))
                        throw new Exception("Campo Motivo Obrigatório");

                    var autorizacao = new AutorizacaoRepository(context);
                    var chequeRepository = new ChequeRepository(context);

                    if (!autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Negociacao/Cancelar", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    var negociacao = this.ObterPorId(id);

                    // The negotiation must belong to the user's company and establishment, so one
                    // from another establishment is reported as not found.
                    if (negociacao == null || negociacao.EmpresaID != usuario.EmpresaID || negociacao.EstabelecimentoID != usuario.EstabelecimentoID)
                        throw new Exception("Negociação não encontrada");

                    // Only a negotiation still in the negotiated state can be cancelled, so
                    // cancelling twice fails.
                    if (negociacao.Situacao != (byte)NegociacaoSituacao.Negociada)
                        throw new Exception("Negociação não se encontrada Negociada");

                    negociacao.Motivo = motivo;
                    negociacao.Situacao = (byte)NegociacaoSituacao.Cancelado;

                    // Reopening happens before the instalment checks. Nothing is saved until
                    // SaveChanges, so a failed check leaves the receivables unchanged. A receivable
                    // reused as the single new instalment is already open and keeps its situation,
                    // so the checks below see whether it was paid since.
                    foreach (var Conta in negociacao.NegociacaoConta)
                    {
                        if (negociacao.NegociacaoNovaConta.All(x => x.ContaID != Conta.ContaID))
                            Conta.Conta.Situacao = (byte)ContaSituacao.Aberto;
                    }

                    // If any instalment receivable was paid, partially paid, cancelled, reversed
                    // or negotiated again, the whole cancellation throws and nothing is saved.
                    foreach (var contaNova in negociacao.NegociacaoNovaConta)
                    {
                        if (contaNova.Conta.Situacao == (byte)ContaSituacao.Pago)
                            throw new Exception("Tem conta que está paga, por isso não é permitido essa ação");

                        if (contaNova.Conta.Situacao == (byte)ContaSituacao.Cancelado)
                            throw new Exception("Tem conta que está cancelada, por isso não é permitido essa ação");

                        if (contaNova.Conta.Situacao == (byte)ContaSituacao.Estornada)
                            throw new Exception("Tem conta que está estornada, por isso não é permitido essa ação");

                        if (contaNova.Conta.Situacao == (byte)ContaSituacao.Negociada)
                            throw new Exception("Tem conta que está negociada, por isso não é permitido essa ação");

                        if (contaNova.Conta.ContaPagamento.Any(x => x.Situacao == (byte)ContaPagamentoSituacao.Parcial))
                            throw new Exception("Tem conta que está paga parcialmente, por isso não é permitido essa ação");

                        // The reused receivable is the original debt and stays open.
                        if (negociacao.NegociacaoConta.All(x => x.ContaID != contaNova.ContaID))
                        {
                            contaNova.Conta.Situacao = (byte)ContaSituacao.Cancelado;
                            contaNova.Conta.CanceladoMotivo = motivo;
                        }

                        // A cheque ID of null or 0 means the instalment has no cheque; otherwise
                        // the cheque's status goes back to open.
                        if (contaNova.ChequeID != null && contaNova.ChequeID != 0)
                        {
                            var chequeHistorico = new ChequeHistorico()
                            {
                                ChequeID = contaNova.ChequeID.Value,
                                Data = DateTime.Now,
                                Descricao = String.Format("Cheque retirado de negociacão às {0}", DateTime.Now.ToLocalTime()),
                                Situacao = (byte)ChequeSituacao.Aberto
                            };

                            chequeRepository.AlterarStatus(chequeHistorico, usuario);
                        }
                    }


                    // One save writes the negotiation, the reopened and cancelled receivables and
                    // their reasons together.
                    context.SaveChanges(usuario);

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

    }
}
