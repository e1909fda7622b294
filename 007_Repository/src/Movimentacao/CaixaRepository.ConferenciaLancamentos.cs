/*
 * Closes and audits a cash-register session (Caixa) and records receipts against receivable
 * accounts (Conta), each inside its own database transaction. SalvarConferencia checks permission
 * and state, and can book the opening cash float as a transfer. It then recomputes each
 * payment-method total from the session's entries, authorizes pending transfers, books the cash
 * transfer to the destination account and writes Conferencia rows through ConferenciaRepository
 * before a single save and commit. RecebimentoConta validates a receivable, sums the payments it
 * has not seen yet, creates a Pagamento with one item, attaches the new ContaPagamento rows and
 * settles the account when fully paid. Three queries list the Conta rows tied to a caixa, two of
 * them limited to unsynchronized rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using Models.Configuracao;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Dapper;
using System.Linq;
using Repository.Seguranca;
using Repository.Financeiro;
using ViewModels.Financeiro;
using ViewModels.Seguranca;
using Enumerador;
using Microsoft.AspNet.Identity;
using Models.Estoque;
using ViewModels;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        /// <summary>
        /// Needs the caller's permission group to be authorized for the conference route. Any
        /// failure is rewrapped with the inner-exception text, and the transaction commits only
        /// after the final SaveChanges.
        /// </summary>
        public void SalvarConferencia(Caixa model, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    Caixa caixa;
                    // Authorization is checked before the caixa is loaded, so an unauthorized user
                    // fails without any data being read or changed.
                    if (!new AutorizacaoRepository(context).Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Caixa/AutorizarConferencia", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    caixa = ObterPorId(model.ID);
                    // ResponsavelID is set further down by this same method, so a non-null value
                    // marks a caixa already conferred; this stops transfers and Conferencia rows
                    // from being booked twice.
                    if (caixa.ResponsavelID != null)
                    {
                        throw new Exception("Já foi feito conferência nesse caixa");
                    }
                    if (caixa.RecalcularCaixa)
                    {
                        throw new Exception("Esta conferência precisa ser re-calculada para depois autorizá-la");
                    }
                    // The model's ValorTransferido survives only when the new Situacao is not 1;
                    // for an approved caixa it is overwritten by the computed cash total.
                    caixa.ValorTransferido = model.ValorTransferido;
                    // Cash total is the sum of ValorConclusao over CaixaValor rows whose payment
                    // form has Tipo 0. Example: cash rows of 100 and 50 give 150.
                    decimal entradaDinheiro = caixa.CaixaValor.Where(x => x.FormaPagamento.Tipo == 0).Sum(x => x.ValorConclusao);
                    var chk = new ConferenciaRepository(context);
                    // The opening-float transfer is booked only when the company's panel exists,
                    // has a movement section and sets CaixaCriarSuprimentoDoSaldoInicialEmDinheiro
                    // explicitly to true.
                    PainelControle painelControle = context.PainelControle.FirstOrDefault(f => f.EmpresaID == model.EmpresaID);
                    if (painelControle != null)
                    {
                        if (painelControle.PainelControleMovimentacao != null)
                        {
                            if (painelControle.PainelControleMovimentacao.CaixaCriarSuprimentoDoSaldoInicialEmDinheiro != null)
                            {
                                if (painelControle.PainelControleMovimentacao.CaixaCriarSuprimentoDoSaldoInicialEmDinheiro.Value)
                                {
                                    // Only the first Tipo 0 row with a positive ValorInicio is
                                    // used for the float.
                                    CaixaValor caixaValor = caixa.CaixaValor.FirstOrDefault(w => w.FormaPagamento.Tipo == 0 && w.ValorInicio > 0);
                                    if (caixaValor != null)
                                    {
                                        // The user linked to the caixa's person becomes both
                                        // creator and authorizer of the float transfer.
                                        var usuarioCaixa = context.Users.FirstOrDefault(f => f.PessoaID.Value == caixa.PessoaID);
                                        // Moves the float from the caixa's destination account
                                        // into the caixa's own account, dated at the caixa's start
                                        // date and time, with Natureza 2 and already Situacao 1.
                                        TransferenciaConta transferenciaConta = new TransferenciaConta()
                                        {
                                            EmpresaID = model.EmpresaID,
                                            Data = Convert.ToDateTime(caixa.Inicio.ToShortDateString() + "  " + caixa.InicioHora.ToString(@"hh\:mm")),
                                            EstabelecimentoDestinoID = caixa.EstabelecimentoID.Value,
                                            EstabelecimentoOrigemID = caixa.EstabelecimentoID.Value,
                                            EstabelecimentoOrigemNome = caixa.Estabelecimento.Nome,
                                            EstabelecimentoDestinoNome = caixa.Estabelecimento.Nome,
                                            UsuarioCriarID = usuarioCaixa.Id,
                                            UsuarioAutorizadoID = usuarioCaixa.Id,
                                            ContaFinanceiraOrigemID = caixa.ContaFinanceiroDestinoID.Value,
                                            ContaFinanceiraOrigemNome = caixa.ContaFinanceiroDestino.Nome,
                                            ContaFinanceiraDestinoID = caixa.ContaFinanceiraID,
                                            ContaFinanceiraDestinoNome = caixa.ContaFinanceira.Nome,
                                            Situacao = 1,//Aut. Smp
                                            Natureza = 2,
                                            CaixaID = caixa.ID,
                                            Valor = caixaValor.ValorInicio
                                        };
                                        context.TransferenciaConta.Add(transferenciaConta);
                                        // Saved at once so the transfer gets its ID, which
                                        // CarregarDados needs as the reference.
                                        context.SaveChanges(usuario);
                                        Conferencia conf = chk.CarregarDados(
                                            transferenciaConta.ContaFinanceiraOrigemID,
                                            6,
                                            transferenciaConta.Valor,
                                            transferenciaConta.ID,
                                            "Transferência de Conta Financeira para um Caixa pelo valor inicial",
                                            usuario,
                                            transferenciaConta.Data
                                        );
                                        context.Conferencia.Add(conf);
                                        // The float joins the cash total, so an approved caixa
                                        // transfers it back out. Example: float 100 and closing
                                        // cash 150 give entradaDinheiro 250.
                                        entradaDinheiro += caixaValor.ValorInicio;
                                    }
                                }
                            }
                        }
                    }
                    // These entries feed the per-payment-form system totals and the digital-wallet
                    // section at the end.
                    var lancamentos = GetContasPorCaixaAbertoOuPago(caixa);
                    caixa.Observacao = model.Observacao;
                    caixa.Situacao = model.Situacao;
                    caixa.ResponsavelID = usuario.PessoaID.Value;
                    // When the establishment's PosConferencia is true, informed values sent in the
                    // model overwrite the stored ones. Otherwise the stored ValorInformado is
                    // kept.
                    var poscon = usuario.Estabelecimento.PosConferencia.GetValueOrDefault();
                    foreach (var caixaValor in caixa.CaixaValor)
                    {
                        if (poscon)
                        {
                            // A model row is used only when both its ID and its payment form match
                            // the stored row.
                            var caixaValorModel = model.CaixaValor.FirstOrDefault(f => f.ID == caixaValor.ID && f.FormaPagamentoID == caixaValor.FormaPagamentoID);
                            if (caixaValorModel != null)
                            {
                                caixaValor.ValorInformado = caixaValorModel.ValorInformado;
                            }
                        }
                        // The system value is the sum of entry Totals for the same payment form.
                        caixaValor.ValorSistema = lancamentos.Where(x => x.FormaPagamentoID == caixaValor.FormaPagamentoID).Sum(x => x.Total);
                        // Situacao becomes 1 when the system value exceeds the informed value, 2
                        // when it is lower and 0 when they are equal. Example: system 200 and
                        // informed 180 give a difference of 20 and Situacao 1.
                        caixaValor.ValorDiferenca = caixaValor.ValorSistema - caixaValor.ValorInformado;
                        caixaValor.Situacao = caixaValor.ValorSistema > caixaValor.ValorInformado ? (byte)1 : (caixaValor.ValorInformado > caixaValor.ValorSistema ? (byte)2 : (byte)0);
                    }
                    var contaFinanceira = caixa.FrenteCaixa.ContaFinanceiraID;
                    // The float transfer saved above is in this list but already has Situacao 1,
                    // so the loop below skips it.
                    var contaTransferenciaEntrada = context.TransferenciaConta.Where(x => x.CaixaID != null && x.CaixaID == caixa.ID).ToList();
                    // Each pending transfer is authorized by the current user. Natureza 1 is
                    // recorded as a withdrawal (type 5, destination account); any other value is
                    // recorded as a supply (type 6, origin account).
                    foreach (TransferenciaConta item in contaTransferenciaEntrada.Where(x => x.Situacao == 0))
                    {
                        item.UsuarioAutorizadoID = usuario.Id;
                        item.Situacao = 1;//Aut. Smp
                        byte Tipo = item.Natureza == 1 ? (byte)5 : (byte)6;
                        int ContaFinanceiraID = item.Natureza == 1 ? item.ContaFinanceiraDestinoID : item.ContaFinanceiraOrigemID;
                        string Historico = item.Natureza == 1 ? "Sangria de Caixa" : "Suprimento de Caixa";
                        Conferencia conf = chk.CarregarDados(
                            ContaFinanceiraID,
                            Tipo,
                            item.Valor,
                            item.ID,
                            Historico,
                            usuario,
                            item.Data
                        );
                        context.Conferencia.Add(conf);
                    }
                    // When approved, the computed cash total replaces the transferred amount. In
                    // any other situation the model's ValorTransferido, set earlier, drives the
                    // transfer.
                    if (caixa.Situacao == 1) // 1 aprovado
                    {
                        caixa.ValorTransferido = entradaDinheiro;
                    }
                    else // 2 em contestação
                    {
                        entradaDinheiro = caixa.ValorTransferido;
                    }
                    // Nothing is booked when the amount is zero or negative.
                    if (entradaDinheiro > 0)
                    {
                        // Closing transfer from the caixa's account to its destination account,
                        // dated at Conclusao plus ConclusaoHora. Conclusao, ConclusaoHora and
                        // ContaFinanceiroDestinoID must have values, or .Value throws and nothing
                        // commits.
                        var conta = new TransferenciaConta()
                        {
                            Data = Convert.ToDateTime(caixa.Conclusao.Value.ToShortDateString() + "  " + caixa.ConclusaoHora.Value.ToString(@"hh\:mm")),
                            Situacao = 1,//Aut. Smp
                            Natureza = 0,
                            UsuarioCriarID = usuario.Id,
                            EstabelecimentoOrigemID = caixa.FrenteCaixa.EstabelecimentoID.Value,
                            EstabelecimentoOrigemNome = caixa.FrenteCaixa.Estabelecimento.Nome,
                            EstabelecimentoDestinoID = caixa.FrenteCaixa.EstabelecimentoID.Value,
                            EstabelecimentoDestinoNome = caixa.FrenteCaixa.Estabelecimento.Nome,
                            ContaFinanceiraOrigemID = caixa.ContaFinanceiraID,
                            ContaFinanceiraOrigemNome = caixa.ContaFinanceira.Nome,
                            ContaFinanceiraDestinoID = caixa.ContaFinanceiroDestinoID.Value,
                            ContaFinanceiraDestinoNome = caixa.ContaFinanceiroDestino.Nome,
                            UsuarioAutorizadoID = usuario.Id,
                            Valor = entradaDinheiro,
                            EmpresaID = usuario.EmpresaID,
                            CaixaID = caixa.ID
                        };
                        context.TransferenciaConta.Add(conta);
                        // The reference is caixa.ID because the new transfer is not saved yet and
                        // has no ID.
                        Conferencia conf = chk.CarregarDados(
                            caixa.ContaFinanceiroDestinoID.Value,
                            7,
                            entradaDinheiro,
                            caixa.ID,
                            "Transferência do Caixa para uma Conta Financeira",
                            usuario,
                            conta.Data);
                        context.Conferencia.Add(conf);
                    }


                    #region Sincronização Mobile
                    // For entries whose payment form has Tipo 7, PagamentoID comes from the first
                    // PagamentoItem of the entry's Conta, and a sale Conferencia (type 1) is
                    // written when the entry has a financial account. Entries with no
                    // PagamentoItem are left unchanged.
                    foreach (var item in lancamentos.Where(x => x.FormaPagamento.Tipo == 7).ToList())
                    {
                        var pagamentoItem = context.PagamentoItem.FirstOrDefault(p => p.ContaID == item.Conta.ID);
                        if (pagamentoItem != null)
                        {
                            item.PagamentoID = pagamentoItem.PagamentoID;

                            if (item.ContaFinanceiraID != null)
                            {
                                Conferencia conf = chk.CarregarDados(
                                    item.ContaFinanceiraID.Value,
                                    1,// Venda 
                                    item.Valor,
                                    item.PagamentoID.Value,
                                    "Venda por Carteira Digital: " + item.Conta.Documento,
                                    usuario,
                                    item.Data
                                );
                                context.Conferencia.Add(conf);
                            }

                        }
                        

                    }

                    #endregion Sincronização Mobile

                    // One save persists the caixa updates, the closing transfer and all queued
                    // Conferencia rows together.
                    context.SaveChanges(usuario);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Commit is never reached here, so disposing the transaction rolls back
                    // everything saved inside it, including the float transfer.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally 
                {
                    transaction.Dispose();
                }
                
            }

        }

        /// <summary>
        /// Records new receipts for a receivable account inside one transaction. The sincronizador
        /// flag only adds the account GUID to the overpayment message.
        /// </summary>
        public void RecebimentoConta(Conta model, Caixa caixa, Usuario usuario, bool sincronizador = false)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var _rep_c = new ContaRepository(context);
                    var conta = _rep_c.ObterPorId(model.ID);
                    // The account must exist, belong to the user's company and have Tipo 0.
                    if (conta == null || conta.EmpresaID != usuario.EmpresaID || conta.Tipo != 0)
                    {
                        throw new Exception("Conta a receber não encontrada");
                    }
                    decimal valorPago = 0;
                    decimal saldo = conta.Saldo();
                    // Only Situacao 1 payments whose GUID is not already on the account count, so
                    // a resubmitted payment is not counted twice. Example: A (50, already stored)
                    // and B (30, new) give valorPago 30.
                    foreach (var item in model.ContaPagamento.Where(x => x.Situacao == 1)) // Aut. Automático
                    {
                        if (!conta.ContaPagamento.Any(f => f.GUID == item.GUID))
                        {
                            valorPago += item.Total;
                        }
                    }
                    if (valorPago > saldo)
                    {
                        var stringSincronizadorConferencia = "";
                        if (sincronizador)
                        {
                            stringSincronizadorConferencia = conta.GUID.ToString();
                        }

                        var stringException = string.Format("Valor pago {0} é maior que o saldo {1}. {2}", valorPago.ToString("N"), saldo.ToString("N"), stringSincronizadorConferencia);


                        throw new Exception(stringException);
                    }
                    // Situacao is copied from the account before this method can change it.
                    var Pagamento = new Pagamento()
                    {
                        DataAutorizacao = DateTime.Now,
                        EmpresaID = usuario.EmpresaID,
                        Situacao = conta.Situacao,
                        UsuarioAutorizacaoID = usuario.Id,
                        UsuarioCriouID = usuario.Id
                    };
                    var PagamentoItem = new PagamentoItem();


                    Pagamento.EstabelecimentoID = usuario.EstabelecimentoID;
                    Pagamento.Tipo = conta.Tipo;
                    Pagamento.Total = valorPago;

                    PagamentoItem.ContaID = conta.ID;
                    // The balance is read before the new payments are attached, so it equals
                    // saldo.
                    PagamentoItem.Saldo = conta.Saldo();
                    PagamentoItem.Total = conta.Total;
                    PagamentoItem.Recebido = valorPago;
                    PagamentoItem.Situacao = 1; // Aut.Smp

                    Pagamento.PagamentoItem.Add(PagamentoItem);
                    context.Pagamento.Add(Pagamento);
                    // Saved here so Pagamento.ID exists for each new ContaPagamento.
                    context.Save();

                    

                    // Uses the same filter as the sum above, so the attached rows are the ones
                    // counted in valorPago.
                    foreach (ContaPagamento item in model.ContaPagamento.Where(x => x.Situacao == 1))
                    {
                        if (!conta.ContaPagamento.Any(f => f.GUID == item.GUID))
                        {
                            ContaPagamento NewContaPagamento = new ContaPagamento();
                            NewContaPagamento.GUID = item.GUID;
                            NewContaPagamento.FormaPagamentoID = item.FormaPagamentoID;
                            NewContaPagamento.ContaFinanceiraID = caixa.FrenteCaixa.ContaFinanceiraID;
                            NewContaPagamento.Valor = item.Valor;
                            NewContaPagamento.Acrescimo = item.Acrescimo;
                            NewContaPagamento.Desconto = item.Desconto;
                            NewContaPagamento.CaixaID = caixa.ID;
                            NewContaPagamento.PagamentoID = Pagamento.ID;
                            // An unset date (MinValue) falls back to the current time.
                            NewContaPagamento.Data = item.Data != DateTime.MinValue ? item.Data : DateTime.Now;
                            NewContaPagamento.Situacao = 1; // Aut.Smp
                            NewContaPagamento.Total = (NewContaPagamento.Valor + NewContaPagamento.Acrescimo) - NewContaPagamento.Desconto;
                            conta.ContaPagamento.Add(NewContaPagamento);
                        }
                    }
                    // Overpayment was rejected above, so this settles the account only when the
                    // new payments match the balance exactly. Example: saldo 80 and valorPago 80
                    // settle it; 50 leaves it open.
                    if (saldo <= valorPago)
                    {
                        conta.Situacao = 1; // Aut.Smp
                    }
                    context.SaveChanges();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Every entry of one caixa in the user's company, loaded with no related data.
        /// </summary>
        public List<Conta> GetLancamentoPorCaixa(long caixaId, Usuario usuario)
        {
            return context.Conta.Where(x => x.CaixaID != null && x.CaixaID.Value == caixaId && x.EmpresaID == usuario.EmpresaID).ToList();
        }

        /// <summary>
        /// Same filter, limited to rows that are unsynchronized: SincronizacaoID is null or 0, or
        /// SincronizacaoStatus is 0. Person, chart account and payments with their forms are loaded
        /// eagerly.
        /// </summary>
        public List<Conta> GetLancamentoPorCaixaSemEstaSincronizado(long caixaId, Usuario usuario)
        {
            return context.Conta.Include("Pessoa").Include("PlanoConta").Include("ContaPagamento.FormaPagamento").Where(x => x.CaixaID != null && x.CaixaID.Value == caixaId && x.EmpresaID == usuario.EmpresaID && (x.SincronizacaoID == null || x.SincronizacaoID.Value == 0 || x.SincronizacaoStatus == 0)).ToList();
        }

        /// <summary>
        /// Applies the same unsynchronized filter to entries of any caixa in the given company.
        /// </summary>
        public List<Conta> GetLancamentoSemEstaSincronizado( int empresaID)
        {
        
            return context.Conta.Where(x => x.CaixaID != null && x.EmpresaID == empresaID && (x.SincronizacaoID == null || x.SincronizacaoID.Value == 0 || x.SincronizacaoStatus == 0)).ToList();
      
        }



    }

    
}
