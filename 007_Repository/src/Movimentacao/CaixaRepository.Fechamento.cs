/*
 * Closes and recalculates cash register sessions (Caixa), always scoped to the user's company and
 * committed with one context.SaveChanges(usuario) per call. FecharCaixaSincronizador checks the
 * destination account, front of register and payment methods. It then finds the open session by
 * GUID, copies in each method's closing values and stamps the conclusion time.
 * FecharCaixaPDVPeloGestao lets an authorized user force-close an old Desktop-type session,
 * borrowing the destination account from the same person's previous closed session.
 * RecalcularCaixa rebuilds each method's conclusion value from recorded amounts, marks the session
 * recalculated and writes history and audit entries. The first method throws on failure, while the
 * other two report failure through GenericSimpleResult.Message.
 */
using Enumerador;
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Financeiro;
using Repository.Seguranca;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Financeiro;
using ViewModels.Movimentacao;
using ViewModels.Seguranca;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        #region Caixa Sincronizar
        /// <summary>
        /// Applies the closing data in model to the stored session and returns true, or throws.
        /// With validainformacoes false, a session that is already concluded can be closed again
        /// and its values overwritten.
        /// </summary>
        public bool FecharCaixaSincronizador(Caixa model, Usuario usuario, byte tipo = 0, bool validainformacoes = true)
        {
            try
            {
                //Valida o Caixa
                ContaFinanceiraRepository cfrep = new ContaFinanceiraRepository(context);
                // The destination account must exist and belong to the user's company, or the
                // close is refused before any session lookup.
                var cf = cfrep.ObterPorId(model.ContaFinanceiroDestinoID);
                if (
                    cf == null
                    || cf.EmpresaID != usuario.EmpresaID
                )
                    throw new Exception("Conta Financeira não encontrado");

                // FrenteCaixa is needed later for its Tipo, so when only the ID arrives it is
                // loaded here and checked against the user's company.
                if (model.FrenteCaixa == null)
                {
                    FrenteCaixaRepository frep = new FrenteCaixaRepository(context);
                    var frente = frep.ObterPorId(model.FrenteCaixaID);
                    if (
                        frente == null
                        || frente.EmpresaID != usuario.EmpresaID
                    )
                        throw new Exception("Frente de Caixa não encontrado");

                    model.FrenteCaixaID = frente.ID; //somente pra confirmar a empresa e estabelecimento
                    model.FrenteCaixa = frente;
                }
                else
                    model.FrenteCaixaID = model.FrenteCaixa.ID;

                //se não existir valida se usuario logado tem caixa aberto, e valor 
                var caixa = context
                    .Caixa
                    .FirstOrDefault(f =>
                        f.GUID == model.GUID
                    );
                // When no session has this GUID, the open session of the logged person on this
                // front is looked up instead. If PessoaID is null, .Value throws, and the catch
                // below rewraps it.
                if (caixa == null)
                {
                    //recupera pelo id da pessoa
                    long pessoaID = usuario.PessoaID.Value;
                    caixa = GetCaixaAbertoPorPessoaPorFrenteCaixa(pessoaID, usuario.EmpresaID, model.FrenteCaixa.Tipo, model.FrenteCaixaID);
                    if (caixa == null)
                       throw new Exception("Não existe caixa aberto para este usuário");
                }

                // Even a session found by the fallback must carry the GUID the client sent, so a
                // close can never land on a different session.
                if (caixa.GUID != model.GUID)
                    throw new Exception("Caixa diferentes, caixa encontrado " + caixa.GUID + " caixa recebido " + model.GUID);

                // With validation on, a concluded session is rejected, and its conclusion date is
                // put in the message.
                if (caixa.Conclusao.HasValue && validainformacoes) throw new Exception("Caixa não se encontra aberto " + caixa.GUID + " conclusao " + caixa.Conclusao.Value.ToShortDateString());

                // The stored ID and Observacao are copied back onto model, so the caller's object
                // reflects the persisted session.
                model.ID = caixa.ID;

                model.Observacao = caixa.Observacao;

                // Closing into the session's own account is refused; the destination must be a
                // different account.
                if (model.ContaFinanceiroDestinoID == caixa.ContaFinanceiraID)
                    throw new Exception("Conta Financeira Destino não pode ser a mesma do Caixa");

                FormaPagamentoRepository fprep = new FormaPagamentoRepository(context);

                // Each incoming row is matched to the session's row for the same payment method,
                // or a new row is created. If two incoming rows share a method, the first one adds
                // the row to the collection, the second finds it there, and the last one's values
                // win.
                foreach (var item in model.CaixaValor)
                {
                    var fp = fprep.ObterPorId(item.FormaPagamentoID);
                    if (
                        fp == null
                        || fp.EmpresaID != usuario.EmpresaID
                    )
                        throw new Exception("Forma de Pagamento não encontrado");

                    var caixavalor = caixa
                        .CaixaValor
                        .FirstOrDefault(x => x.FormaPagamentoID == item.FormaPagamentoID);
                    if (caixavalor == null)
                    {
                        caixavalor = new CaixaValor();
                        caixavalor.FormaPagamentoID = item.FormaPagamentoID;

                        caixavalor.GUID = Guid.NewGuid();
                        caixavalor.Inclusao = DateTime.Now;
                    }

                    // The three values are copied as received; ValorDiferenca is taken from the
                    // client and not recomputed here.
                    caixavalor.Edicao = DateTime.Now;
                    //Valor Conclusão, mostra o quanto esta no caixa, e o que tem que verificar se bate com o que o cliente informa para fechar o caixa
                    caixavalor.ValorConclusao = item.ValorConclusao;
                    caixavalor.ValorInformado = item.ValorInformado;
                    caixavalor.ValorDiferenca = item.ValorDiferenca;

                    // ID 0 means the row is not yet persisted, so only new rows are added to the
                    // session's collection.
                    if (caixavalor.ID == 0)
                        caixa.CaixaValor.Add(caixavalor);
                }

                caixa.ContaFinanceiroDestinoID = model.ContaFinanceiroDestinoID;
                // A conclusion date or time sent by the client overrides the stored one.
                if (model.Conclusao.HasValue) caixa.Conclusao = model.Conclusao.Value;
                if (model.ConclusaoHora.HasValue) caixa.ConclusaoHora = model.ConclusaoHora.Value;
                // A missing or MinValue date means the close happens now. For example, at 14:37:52
                // ConclusaoHora becomes 14:37, because the HH:mm format drops the seconds.
                if (!caixa.Conclusao.HasValue || caixa.Conclusao.Value == DateTime.MinValue)
                {
                    caixa.Conclusao = DateTime.Now;
                    caixa.ConclusaoHora = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));
                }
                // This covers a date that was supplied without a time, filling in the current hour
                // and minute.
                if (!caixa.ConclusaoHora.HasValue) caixa.ConclusaoHora = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));

                context.SaveChanges(usuario);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying the text from
                // InnerException.Exception, so the original exception type is lost to callers.
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }
        #endregion
        /// <summary>
        /// Force-closes a session from the management side. Each failed check returns with Success
        /// false and a Message, and Success becomes true only after the save.
        /// </summary>
        public GenericSimpleResult FecharCaixaPDVPeloGestao(long id, string motivo, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();
            try
            {
                // An empty or null reason stops the close, because the reason is written into the
                // session history.
                if (string.IsNullOrEmpty(motivo))
                {
                    retorno.Message = "Digite o motivo desse fechamento";
                    return retorno;
                }

                AutorizacaoRepository arep = new AutorizacaoRepository(context);
                // Permission is checked against the group of the calling user before the session
                // is even loaded.
                if (!arep.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Caixa/FecharCaixaPDVManualmente"))
                {
                    retorno.Message = "Atenção: Você não tem autorização para esta ação";
                    return retorno;
                }

                var caixa = context
                        .Caixa
                        .FirstOrDefault(f => f.ID == id && f.EmpresaID == usuario.EmpresaID);

                if (caixa == null)
                {
                    retorno.Message = "Caixa não encontrado";
                    return retorno;
                }

                // A session counts as finished if it has either a conclusion date or a destination
                // account.
                if (caixa.Conclusao != null || caixa.ContaFinanceiroDestinoID != null)
                {
                    retorno.Message = "Caixa já se encontra finalizado";
                    return retorno;
                }

                // Only sessions whose front is of the Desktop type may be closed this way.
                if (caixa.FrenteCaixa.Tipo != (byte)Enumerador.Movimentacao.FrenteCaixaTipo.Desktop)
                {
                    retorno.Message = "Caixa não é do PDV, por isso não é permitido";
                    return retorno;
                }

                // Compares the session's start date at midnight with now minus three days. For
                // example, if now is the 10th at 09:00, the cutoff is the 7th at 09:00. A start on
                // the 7th gives midnight of the 7th, which is not later, so it is allowed; a start
                // on the 8th is later, so it is rejected.
                DateTime datamaiorque = DateTime.Now.AddDays(-3);
                if (caixa.Inicio.Date > datamaiorque)
                {
                    retorno.Message = "Só pode fechar o caixa dessa forma em situações especificas, então o certo é esperar 3 dias após abertura do caixa";
                    return retorno;
                }
                else
                {
                    //antes de fechar o caixa, temos que ver se existe um caixa anterior pro operador logado, se não existir não pode fechar
                    var caixaanterior = context.Caixa.OrderByDescending(o => o.Inicio).FirstOrDefault(f =>
                    f.EmpresaID == usuario.EmpresaID
                    && f.EstabelecimentoID == caixa.EstabelecimentoID
                    && f.PessoaID == caixa.PessoaID
                    && f.ID != caixa.ID
                    && f.ContaFinanceiroDestinoID != null
                    && f.Inicio < caixa.Inicio
                    );
                    // The previous session is the most recent one by Inicio that started earlier,
                    // has the same establishment and person, and already has a destination
                    // account. Without one, there is no account to close into.
                    if (caixaanterior == null)
                    {
                        retorno.Message = "Não existe caixa anterior desse usuário";
                        return retorno;
                    }
                    else
                    {
                        //Faz a atribuição manual para conta fechar manualmento, pegamos o caixa anterior do operador mas o anterior tem que estar fechado e não um caixa dispolivel
                        //para que tenha saldo inicial, mas ele tem que conhecer todas as movimentações, então pegamos a conta do caixa inicial e jogamos para fechar esse caixa
                        caixa.ContaFinanceiroDestinoID = caixaanterior.ContaFinanceiroDestinoID;
                    }
                }

                // The conclusion is stamped with the current date, and the time is kept to hour
                // and minute.
                caixa.Conclusao = DateTime.Now;
                caixa.ConclusaoHora = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));

                // Marks the session as closed by hand, as opposed to a close sent by the register.
                caixa.CaixaFechamentoManual = true;

                string msghistorico = "Esse caixa foi fechado manualmente pelo o ERP, motivo: " + motivo;
                // The reason text is passed to EscreveCaixaHistorico before the single SaveChanges
                // below.
                EscreveCaixaHistorico(usuario, caixa, msghistorico);

                context.SaveChanges(usuario);
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                // Errors become the result's Message instead of being thrown.
                retorno.Message = Infra.Resource.InnerException.Exception(ex);
            }
            return retorno;
        }

        /// <summary>
        /// Rebuilds the per-payment-method values of a session, marks it recalculated, and records
        /// history and audit. It does not require the session to be closed or finished.
        /// </summary>
        public GenericSimpleResult RecalcularCaixa(long id, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();
            try
            {
                AutorizacaoRepository arep = new AutorizacaoRepository(context);
                if (!arep.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Caixa/AutorizarConferenciaRecalculo"))
                {
                    retorno.Message = "Atenção: Você não tem autorização para esta ação";
                    return retorno;
                }

                var caixa = context
                        .Caixa
                        .FirstOrDefault(f => f.ID == id && f.EmpresaID == usuario.EmpresaID);

                if (caixa == null)
                {
                    retorno.Message = "Caixa não encontrado";
                    return retorno;
                }

                // Each returned item's ID is a payment method ID and Valor is an amount. One
                // method may appear in several items, which are summed per method below.
                var contasporformapag = GetContasPorCaixaPorFormaPagamentoRecalculaCaixa(caixa, usuario);

                // Pega todas as sangrias e suprimentos para saber o correto do valor de dinheiro
                decimal sangrias = GetSangrias(caixa).Sum(x => x.Valor);
                // Withdrawal and supply totals for the whole session are applied only to the cash
                // payment method.
                decimal suprimentos = GetSuprimentos(caixa).Sum(x => x.Valor);

                FormaPagamentoRepository fprep = new FormaPagamentoRepository(context);
                fprep.ObterTodosAtivosVendas(usuario.EmpresaID, usuario.EstabelecimentoID);

                // Each payment method found in the recalculated amounts gets its row updated, or a
                // new row is created. The method must belong to the user's company.
                foreach (var item in contasporformapag)
                {
                    var formaPagamento = fprep.ObterPorId(item.ID); //OK ID é a Forma de Pagamento Mesmo
                    if (
                        formaPagamento == null
                        || formaPagamento.EmpresaID != usuario.EmpresaID
                    )
                        throw new Exception("Forma de Pagamento não encontrado");

                    var caixavalor = caixa
                        .CaixaValor
                        .FirstOrDefault(x => x.FormaPagamentoID == formaPagamento.ID);
                    if (caixavalor == null)
                    {
                        caixavalor = new CaixaValor();
                        caixavalor.FormaPagamentoID = formaPagamento.ID;

                        caixavalor.GUID = Guid.NewGuid();
                        caixavalor.Inclusao = DateTime.Now;
                    }

                    caixavalor.Edicao = DateTime.Now;
                    if(contasporformapag.Any())
                    {
                        //Valor Conclusão do Recalculo, mostra o quanto esta no caixa calculo via repository, e o que tem que verificar se bate com o que o cliente informa para fechar o caixa
                        decimal conclusao = contasporformapag.Where(y => y.ID == formaPagamento.ID).Sum(y => y.Valor);
                        // For cash, the conclusion is the recorded amount plus supplies minus
                        // withdrawals. For example, 500 + 100 − 150 = 450. With 460 informed,
                        // ValorDiferenca becomes 460 − 450 = 10.
                        if (formaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.Dinheiro)
                        {
                            conclusao = conclusao + suprimentos - sangrias;
                        }

                        //Se o caixa nao estiver recalculado, grava o valor da conclusao(do caixa fechado) no sistema antes de recalcular
                        if (!caixa.CaixaRecalculado)
                        {
                            // The pre-recalculation value is kept only while the session has not
                            // been recalculated yet. Since CaixaRecalculado is set after the loop,
                            // a later run leaves the saved value alone.
                            caixavalor.ValorSistemaAntesRecalcular = caixavalor.ValorConclusao;
                        }

                        //E coloca o valor do re-calculo como valor conclusao atual
                        caixavalor.ValorConclusao = conclusao;
                        //Mais atualiza também a diferença baseado no recalculo
                        caixavalor.ValorDiferenca = caixavalor.ValorInformado - conclusao;
                    }
                    // Tratando para os Pagamentos que são de Vales (que não estão na nota e podem ser utilizados por outros caixas)
                    if (formaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.Ticket)
                    {
                        // For ticket methods, the conclusion is replaced by the sum of payments
                        // recorded against this session for that method. If there are none, the
                        // value from the step above stays.
                        MovimentoFormaPagamentoRepository movpagrep = new MovimentoFormaPagamentoRepository(context);
                        List<long> caixasids = new List<long>();
                        caixasids.Add(caixa.ID);
                        var pagamentos = movpagrep.GetPagamentosPorCaixasPorFormaPagamento(caixa.EmpresaID, caixasids, caixavalor.FormaPagamentoID);
                        if (pagamentos.Any())
                        {
                            caixavalor.ValorConclusao = pagamentos.Sum(s => s.Valor);
                            caixavalor.ValorDiferenca = caixavalor.ValorInformado - caixavalor.ValorConclusao;
                        }
                    }

                    // Rows still at ID 0 are new and must be added to the collection to be saved.
                    if (caixavalor.ID == 0)
                        caixa.CaixaValor.Add(caixavalor);
                }

                // The status and flags are set even when no amounts were found, so the session
                // always ends up marked as recalculated.
                caixa.Situacao = (byte)Enumerador.Financeiro.ConferenciaCaixaSituacao.OkRecalculado;
                caixa.CaixaRecalculado = true;
                caixa.RecalcularCaixa = false;

                //escreve no caixa historico
                CaixaHistorico historico = new CaixaHistorico();
                // The history description records the time and the user's name.
                historico.Inclusao = DateTime.Now;
                historico.Edicao = DateTime.Now;
                historico.GUID = Guid.NewGuid();
                historico.CaixaID = caixa.ID;
                historico.Descricao = "Caixa Recalculado às " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " por " + usuario.Nome;                
                historico.UsuarioID = usuario.Id;
                caixa.CaixaHistorico.Add(historico);

                AuditoriaRepository audrep = new AuditoriaRepository(context);
                // Both "anterior" and "atual" for each field are built from the same sums, taken
                // after the recalculation above.
                Auditoria audit = audrep.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, "Re-Calculo de Conferência", "Movimentacao/Caixa", "Caixa/RecalcularCaixa", caixa.ID.ToString(),
                    "[{'campo': 'Data Iníscio', 'anterior': '', 'atual': '" + (caixa.DataInicioFormatado) + "'},"
                        + "{'campo': 'Valor Conclusão', 'anterior': '" + (caixa.CaixaValor.Sum(x => x.ValorConclusao).ToString("N")) + "', 'atual': '" + (caixa.CaixaValor.Sum(x => x.ValorConclusao).ToString("N")) + "'},"
                        + "{'campo': 'Valor Despesas', 'anterior': '" + (caixa.CaixaValor.Sum(x => x.ValorDespesas).ToString("N")) + "', 'atual': '" + (caixa.CaixaValor.Sum(x => x.ValorDespesas).ToString("N")) + "'},"
                        + "{'campo': 'Valor Diferença', 'anterior': '" + (caixa.CaixaValor.Sum(x => x.ValorDiferenca).ToString("N")) + "', 'atual': '" + (caixa.CaixaValor.Sum(x => x.ValorDiferenca).ToString("N")) + "'},"
                        + "{'campo': 'Valor Informado', 'anterior': '" + (caixa.CaixaValor.Sum(x => x.ValorInformado).ToString("N")) + "', 'atual': '" + (caixa.CaixaValor.Sum(x => x.ValorInformado).ToString("N")) + "'},"
                        + "{'campo': 'Valor Início', 'anterior': '" + (caixa.CaixaValor.Sum(x => x.ValorInicio).ToString("N")) + "', 'atual': '" + (caixa.CaixaValor.Sum(x => x.ValorInicio).ToString("N")) + "'},"
                        + "{'campo': 'Valor Receitas', 'anterior': '" + (caixa.CaixaValor.Sum(x => x.ValorReceitas).ToString("N")) + "', 'atual': '" + (caixa.CaixaValor.Sum(x => x.ValorReceitas).ToString("N")) + "'},"
                        + "{'campo': 'Valor Sistema', 'anterior': '" + (caixa.CaixaValor.Sum(x => x.ValorSistema).ToString("N")) + "', 'atual': '" + (caixa.CaixaValor.Sum(x => x.ValorSistema).ToString("N")) + "'}]",
                    usuario);
                // The audit entry is handed to its repository before the single context commit,
                // which also saves the session changes and history.
                audrep.Salvar(audit, usuario);

                context.SaveChanges(usuario);
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                // As in the manual close, failures are reported in Message, and Success stays
                // false.
                retorno.Message = Infra.Resource.InnerException.Exception(ex);
            }
            return retorno;
        }
    }
}
