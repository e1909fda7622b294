/*
 * Creates or edits a receivable for a reconciliation line, reverses a closed reconciliation, and
 * parses a semicolon-separated statement file into view models. CriarOuEditarConta and Estornar
 * share the repository's context and do all their work inside one database transaction on it. Each
 * saves its changes, writes an audit entry through an AuditoriaRepository built on the same
 * context, and commits only at the end. Any exception becomes the result's Message, and the
 * transaction is disposed without a commit. ImportarArquivoGearman does not touch the context: it
 * only reads the file at the given path, skips rows it cannot parse, and returns the rest.
 */
using Infra;
using Infra.Resource;
using Models.Configuracao;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Configuracao;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ViewModels.Financeiro;
using ViewModels.Seguranca;

namespace Repository.Financeiro
{
    public partial class ConciliacaoFinanceiraRepository : GenericRepository<ConciliacaoFinanceira>
    {
        /// <summary>
        /// When model.ContaID is 0, builds a new Conta with one ContaPagamento and one ContaRateio
        /// from the company's control panel defaults. Otherwise it adjusts the existing Conta so
        /// its Total matches model.Valor. On a validation failure it returns Success false with a
        /// Message and no Result. On success Result holds the view model with the saved IDs and
        /// names.
        /// </summary>
        public GenericResult<ConciliacaoFinanceiraContasItemViewModel> CriarOuEditarConta(ConciliacaoFinanceiraContaAdicionarEditar model, Usuario usuario)
        {
            GenericResult<ConciliacaoFinanceiraContasItemViewModel> retorno = new GenericResult<ConciliacaoFinanceiraContasItemViewModel>();
            // Every early return below leaves the using block without Commit, so none of that
            // call's work is committed.
            using (var t = context.Database.BeginTransaction())
            {
                try
                {
                    // The view model starts as a copy of the input; both TotalConta and
                    // TotalPagamento take model.Valor, whichever path runs.
                    ConciliacaoFinanceiraContasItemViewModel viewModel = new ConciliacaoFinanceiraContasItemViewModel();
                    viewModel.Bandeira = model.Bandeira;
                    viewModel.NSU = model.NSU;
                    viewModel.CodigoAutorizacao = model.CodigoAutorizacao;
                    viewModel.Vencimento = model.Vencimento;
                    viewModel.Emissao = model.Emissao;
                    viewModel.Parcela = model.Parcela;
                    viewModel.TotalConta = model.Valor;
                    viewModel.TotalPagamento = model.Valor;

                    AuditoriaRepository _auditoriaRepository = new AuditoriaRepository(context);
                    StringBuilder logAuditoria = new StringBuilder();
                    // The first audit fragment uses the (true, false) flags and the last one uses
                    // (false, true). Every field in between is prefixed with a comma, so new
                    // fields must be appended between those two calls.
                    logAuditoria.Append(_auditoriaRepository.CriarCampoJsonInicioOuFim(true, false, "Data", "", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));
                    // The audit action is 1 for creation; the edit path switches it to 2 before
                    // the audit entry is built.
                    byte logAcao = 1;

                    if (model.ContaID == 0)
                    {
                        // The create path needs the company's PainelControleMovimentacao with a
                        // default sale client and plan account. Their VendaClientePadrao and
                        // VendaPlanoConta navigations are read later for names.
                        var painelFinanceiras = context.PainelControle.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID);
                        if (painelFinanceiras == null || painelFinanceiras.PainelControleMovimentacao == null)
                        {
                            retorno.Message = "Configure o painel de controle";
                            return retorno;
                        }

                        if (!painelFinanceiras.PainelControleMovimentacao.VendaClientePadraoID.HasValue)
                        {
                            retorno.Message = "Configure o cliente default da venda";
                            return retorno;
                        }

                        if (!painelFinanceiras.PainelControleMovimentacao.VendaPlanoContaID.HasValue)
                        {
                            retorno.Message = "Configure o plano de conta default da venda";
                            return retorno;
                        }

                        Conta conta = new Conta()
                        {
                            GUID = Guid.NewGuid(),
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            EmpresaID = usuario.EmpresaID,
                            EstabelecimentoID = usuario.EstabelecimentoID,
                            Emissao = model.Emissao,
                        };
                        
                        // DateTime.MinValue means no due date was supplied. The model itself is
                        // updated so that the payment Data set below gets the same value as the
                        // Conta.
                        if(model.Vencimento == DateTime.MinValue)
                        {
                            model.Vencimento = DateTime.Now;
                        }

                        conta.Vencimento = model.Vencimento;
                        conta.PessoaID = painelFinanceiras.PainelControleMovimentacao.VendaClientePadraoID.Value;
                        conta.PessoaNome = painelFinanceiras.PainelControleMovimentacao.VendaClientePadrao.Nome;
                        conta.Valor = model.Valor;
                        conta.Total = model.Valor;
                        conta.TotalConta = model.Valor;
                        conta.PlanoContaID = painelFinanceiras.PainelControleMovimentacao.VendaPlanoContaID.Value;
                        conta.PlanoContaNome = painelFinanceiras.PainelControleMovimentacao.VendaPlanoConta.Nome;
                        conta.Historico = "Criado através de uma conciliação financeira";
                        conta.Parcela = model.Parcela;
                        // A single reconciliation line becomes one Conta, so Parcela and Parcelas
                        // both take the statement's installment number.
                        conta.Parcelas = model.Parcela;

                        ContaPagamento pagamento = new ContaPagamento();

                        pagamento.GUID = Guid.NewGuid();
                        pagamento.Inclusao = DateTime.Now;
                        pagamento.Edicao = DateTime.Now;
                        pagamento.Data = model.Vencimento;
                        pagamento.CodigoAutorizacao = model.CodigoAutorizacao;
                        pagamento.NSU = model.NSU;
                        pagamento.CodigoAutorizacao = model.CodigoAutorizacao;
                        pagamento.Valor = model.Valor;
                        pagamento.Total = model.Valor;
                        
                        // This check runs after the Conta and payment objects are built but before
                        // anything is added to the context, so returning here leaves nothing
                        // pending.
                        if(string.IsNullOrEmpty(model.Natureza))
                        {
                            retorno.Message = "Natureza do extrato não existe, por isso que não tem como saber qual POS poderia ser configurado a forma de pagamento nessa conta.";
                            return retorno;
                        }

                        // The lowercased Natureza selects the card operation: "Crédito" becomes
                        // "crédito", which contains "dito", giving 1. "Débito" becomes "débito",
                        // which does not, giving 0.
                        byte cartaoOperacao = (byte)(model.Natureza.ToLower().Contains("dito") ? 1 : 0);
                        
                        // Takes the first of the company's non-TEF payment methods with Tipo 1 and
                        // the matching OperacaoTipo. There is no ordering, so if several match,
                        // which one is used is not defined.
                        FormaPagamento formaPagamento = context.FormaPagamento.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == 1 && f.OperacaoTipo == cartaoOperacao && f.TEF == false);
                        if (formaPagamento == null)
                        {
                            retorno.Message = "Forma pagamento POS não encontrada.";
                            return retorno;
                        }

                        pagamento.FormaPagamentoID = formaPagamento.ID;
                        // The payment and the rateio hang off the Conta's collections, so the
                        // single context.Conta.Add below inserts all three records.
                        conta.ContaPagamento.Add(pagamento);

                        ContaRateio rateio = new ContaRateio();
                        rateio.GUID = Guid.NewGuid();
                        rateio.Inclusao = DateTime.Now;
                        rateio.Edicao = DateTime.Now;
                        // The whole value goes to one rateio on the Conta's plan account and
                        // establishment.
                        rateio.PlanoContaID = conta.PlanoContaID.Value;
                        rateio.Valor = model.Valor;
                        rateio.EstabelecimentoID = conta.EstabelecimentoID;
                        conta.ContaRateio.Add(rateio);

                        context.Conta.Add(conta);
                        // The IDs copied into the view model are read after this save, so that the
                        // generated keys are available.
                        context.SaveChangesBasic();

                        viewModel.ContaID = conta.ID;
                        viewModel.ContaPagamentoID = pagamento.ID;
                        viewModel.ParticipanteNome = conta.PessoaNome;
                        viewModel.FormaPagamentoNome = formaPagamento.Nome;

                        logAuditoria.Append("," + _auditoriaRepository.CriarCampoJson("Plano Conta", "", conta.PlanoContaNome));
                        logAuditoria.Append("," + _auditoriaRepository.CriarCampoJson("Participante", "", conta.PessoaNome));
                        logAuditoria.Append("," + _auditoriaRepository.CriarCampoJson("NSU", "", model.NSU));
                        logAuditoria.Append("," + _auditoriaRepository.CriarCampoJson("Parcela", "", model.Parcela.ToString()));
                        logAuditoria.Append("," + _auditoriaRepository.CriarCampoJson("Bandeira", "", model.Bandeira));
                        logAuditoria.Append("," + _auditoriaRepository.CriarCampoJson("Conciliação", "", "Criado pela conciliação"));
                        logAuditoria.Append("," + _auditoriaRepository.CriarCampoJsonInicioOuFim(false, true, "Total", "", model.Valor.ToString("N")));
                    }
                    else
                    {
                        // An existing Conta is only found within the user's company; IDs from
                        // another company give "Conta não encontrada".
                        Conta conta = context.Conta.FirstOrDefault(f => f.ID == model.ContaID && f.EmpresaID == usuario.EmpresaID);
                        if (conta == null)
                        {
                            retorno.Message = "Conta não encontrada";
                            return retorno;
                        }

                        // The difference from the current Total goes into Desconto or Acrescimo.
                        // Example: Valor 100, Total 100, input 95 gives Desconto += 5 and Total =
                        // 100 + 0 − 5 = 95. A later edit to 100 then adds Acrescimo 5, giving 100.
                        // Equal values change neither field.
                        if(conta.Total > model.Valor)
                        {
                            conta.Desconto += conta.Total - model.Valor;
                        }
                        else if(model.Valor > conta.Total)
                        {
                            conta.Acrescimo += model.Valor - conta.Total;
                        }
                        conta.Edicao = DateTime.Now;
                        conta.Total = (conta.Valor + conta.Acrescimo - conta.Desconto);
                        conta.Historico += " Conta alterada pela conciliação financeira";

                        // Only the first payment of the Conta is updated; its Valor and Total
                        // follow the recalculated Conta Total.
                        ContaPagamento pagamento = conta.ContaPagamento.FirstOrDefault();
                        if(pagamento == null)
                        {
                            retorno.Message = "Conta Pagamento não encontrada";
                            return retorno;
                        }

                        pagamento.Valor = conta.Total;
                        pagamento.Total = pagamento.Valor;

                        // NSU and authorization code are filled only when empty; existing values
                        // are never overwritten.
                        if (string.IsNullOrEmpty(pagamento.NSU))
                        {
                            pagamento.NSU = model.NSU;
                        }

                        if (string.IsNullOrEmpty(pagamento.CodigoAutorizacao))
                        {
                            pagamento.CodigoAutorizacao = model.CodigoAutorizacao;
                        }

                        viewModel.ContaID = conta.ID;
                        viewModel.ContaPagamentoID = pagamento.ID;
                        viewModel.ParticipanteNome = conta.PessoaNome;
                        // Reads the payment's FormaPagamento navigation for the name shown in the
                        // result.
                        viewModel.FormaPagamentoNome = pagamento.FormaPagamento.Nome;

                        context.SaveChangesBasic();

                        logAcao = 2;
                        logAuditoria.Append("," + _auditoriaRepository.CriarCampoJson("Conciliação", "", "Alterado pela conciliação"));
                        logAuditoria.Append("," + _auditoriaRepository.CriarCampoJsonInicioOuFim(false, true, "Total", conta.Total.ToString("N"), model.Valor.ToString("N")));
                    }

                    // The audit entry is keyed by the Conta ID and saved inside the same
                    // transaction, so it is committed or dropped together with the Conta changes.
                    var log = _auditoriaRepository.CriarAuditoria(logAcao, "Contas a Receber", "/Financeiro/Conta", "/Financeiro/ContaReceber", viewModel.ContaID.ToString(), logAuditoria.ToString(), usuario);
                    _auditoriaRepository.Salvar(log, usuario);

                    // The commit comes after both the data save and the audit save.
                    t.Commit();

                    retorno.Result = viewModel;
                    retorno.Success = true;
                }
                catch (Exception ex)
                {
                    // Success stays false here, and the caller only receives the message text.
                    retorno.Message = Infra.Resource.InnerException.Exception(ex);
                }
                finally
                {
                    // Disposing the transaction without a Commit rolls back whatever was saved
                    // inside it.
                    t.Dispose();
                }
            }
            return retorno;
        }

        /// <summary>
        /// Reverses a closed reconciliation under one Estorno header. Each item's payment is marked
        /// reversed with Situacao 4, and a copy with Situacao 0 is added back to its Conta. The
        /// linked payment records are marked reversed, a Conferencia is added, and rateio paid
        /// amounts are reduced. The fee-related records are then either deleted or reversed,
        /// depending on a panel flag.
        /// </summary>
        public GenericSimpleResult Estornar(long id, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();
            using (var t = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository _autorizacaoRepository = new AutorizacaoRepository(context);
                    // The permission check comes before the reconciliation is even loaded.
                    if (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ConciliacaoFinanceira/Estornar", ""))
                    {
                        retorno.Message = "Atenção: Você não tem autorização para esta ação";
                        return retorno;
                    }

                    ConciliacaoFinanceira conciliacao = ObterPorId(id);
                    // A reconciliation belonging to another company gets the same message as a
                    // missing one.
                    if (conciliacao == null || conciliacao.EmpresaID != usuario.EmpresaID)
                    {
                        retorno.Message = "Conciliação não encontrada";
                        return retorno;
                    }

                    // Situacao 0 (open) and 2 (already reversed) are rejected; any other value
                    // proceeds to reversal.
                    if (conciliacao.Situacao == 0)
                    {
                        retorno.Message = "Conciliação se encontra em aberto";
                        return retorno;
                    }

                    if (conciliacao.Situacao == 2)
                    {
                        retorno.Message = "Conciliação se encontra estornado";
                        return retorno;
                    }

                    // Criar o cabeçalho do estorno baseado nas origens
                    Estorno estorno = new Estorno();
                    // The header counts the reconciliation items and totals their ValorReceber.
                    // Example: two items of 40 and 60 give QtdeContas 2 and Total 100.
                    estorno.EmpresaID = conciliacao.EmpresaID;
                    estorno.EstabelecimentoID = conciliacao.EstabelecimentoID;
                    estorno.Tipo = 0;
                    estorno.Motivo = "Estornado pela conciliação";
                    estorno.QtdeContas = conciliacao.ConciliacaoFinanceiraItem.Count();
                    estorno.UsuarioAutorizacaoID = usuario.Id;
                    estorno.Total = conciliacao.ConciliacaoFinanceiraItem.Sum(s => s.ValorReceber);
                    context.Estorno.Add(estorno);
                    // Saved here so that estorno.ID exists before it is written into payments and
                    // passed to CarregarDados.
                    context.Save();

                    // Situacao 2 marks the reconciliation as reversed; the final SaveChangesBasic
                    // persists it.
                    conciliacao.Situacao = 2;

                    // One timestamp is shared by every payment reversed in this call.
                    DateTime dataEstorno = DateTime.Now;
                    ConferenciaRepository _conferenciaRepository = new ConferenciaRepository(context);

                    foreach (ConciliacaoFinanceiraItem item in conciliacao.ConciliacaoFinanceiraItem)
                    {
                        item.ContaPagamento.EstornoID = estorno.ID;
                        item.ContaPagamento.EstornoData = dataEstorno;
                        item.ContaPagamento.Situacao = 4;

                        // Only a Conta in Situacao 1 is reopened to 0; any other state is left as
                        // is.
                        if (item.ContaPagamento.Conta.Situacao == 1)
                        {
                            item.ContaPagamento.Conta.Situacao = 0;
                        }

                        // The copy keeps the original amounts, dates, bank data and payment
                        // method, but gets a new GUID, Situacao 0 and no EstornoID. It goes into
                        // the Conta's payment collection and is inserted by the final save.
                        ContaPagamento pagamentoCancelar = new ContaPagamento();

                        pagamentoCancelar.GUID = Guid.NewGuid();
                        pagamentoCancelar.Inclusao = item.ContaPagamento.Inclusao;
                        pagamentoCancelar.Edicao = item.ContaPagamento.Edicao;
                        pagamentoCancelar.Valor = item.ContaPagamento.Valor;
                        pagamentoCancelar.Desconto = item.ContaPagamento.Desconto;
                        pagamentoCancelar.Acrescimo = item.ContaPagamento.Acrescimo;
                        pagamentoCancelar.Total = item.ContaPagamento.Total;
                        pagamentoCancelar.NSU = item.ContaPagamento.NSU;
                        pagamentoCancelar.CodigoAutorizacao = item.ContaPagamento.CodigoAutorizacao;
                        pagamentoCancelar.CodigoSeguranca = item.ContaPagamento.CodigoSeguranca;
                        pagamentoCancelar.BancoAgencia = item.ContaPagamento.BancoAgencia;
                        pagamentoCancelar.BancoAgenciaDV = item.ContaPagamento.BancoAgenciaDV;
                        pagamentoCancelar.BancoConta = item.ContaPagamento.BancoConta;
                        pagamentoCancelar.BancoContaDV = item.ContaPagamento.BancoContaDV;
                        pagamentoCancelar.BancoID = item.ContaPagamento.BancoID;
                        pagamentoCancelar.CaixaID = item.ContaPagamento.CaixaID;
                        pagamentoCancelar.CNPJCPF = item.ContaPagamento.CNPJCPF;
                        pagamentoCancelar.FormaPagamentoID = item.ContaPagamento.FormaPagamentoID;
                        pagamentoCancelar.Historico = item.ContaPagamento.Historico;
                        pagamentoCancelar.Nome = item.ContaPagamento.Nome;
                        pagamentoCancelar.Data = item.ContaPagamento.Data;
                        pagamentoCancelar.DataValidade = item.ContaPagamento.DataValidade;
                        pagamentoCancelar.Numero = item.ContaPagamento.Numero;
                        pagamentoCancelar.Situacao = 0;

                        item.ContaPagamento.Conta.ContaPagamento.Add(pagamentoCancelar);

                        // The linked payment record is looked up by receivable ID and by the
                        // payment this item was settled in. When none exists, the throw rolls back
                        // the whole reversal.
                        PagamentoItem pagto = context.PagamentoItem.FirstOrDefault(x => x.ContaID == item.ContaPagamento.ContaID && x.PagamentoID == item.ContaPagamento.PagamentoID);
                        if (pagto == null)
                        {
                            throw new Exception("Pagamento não encontrado para ser estornado");
                        }

                        // Both the payment item and its parent Pagamento are marked 4.
                        pagto.Situacao = 4;
                        pagto.Pagamento.Situacao = 4;

                        // Adds a Conferencia of type 3 for the payment's value and date.
                        // ContaFinanceiraID must have a value: .Value on null throws, and the
                        // catch then returns the message without a commit.
                        Conferencia conferencia = _conferenciaRepository.CarregarDados(conciliacao.ContaFinanceiraID.Value, 3, item.ContaPagamento.Valor, estorno.ID, "Conciliação Financeira", usuario, item.ContaPagamento.Data);
                        context.Conferencia.Add(conferencia);

                        // The reduction uses the item's Valor, not the payment's. A Conta with one
                        // rateio is zeroed outright. With several, the amount is taken from each
                        // rateio in turn. Example: paid amounts 30 and 50 with Valor 60 leave 0
                        // and 20. If the amount equals a rateio's paid value, that rateio is
                        // zeroed and the loop stops.
                        decimal valorRestante = item.Valor;
                        foreach (ContaRateio rateio in item.ContaPagamento.Conta.ContaRateio)
                        {
                            if (item.ContaPagamento.Conta.ContaRateio.Count() == 1)
                            {
                                rateio.ValorPago = 0;
                            }
                            else
                            {
                                if(rateio.ValorPago > valorRestante)
                                {
                                    rateio.ValorPago -= valorRestante;
                                    break;
                                }
                                else if(valorRestante > rateio.ValorPago)
                                {
                                    valorRestante -= rateio.ValorPago;
                                    rateio.ValorPago = 0;
                                }
                                else
                                {
                                    rateio.ValorPago = 0;
                                    break;
                                }
                            }
                        }
                    }

                    // Action 6 is logged against the reconciliation ID. The details string carries
                    // the current date and the Estorno total.
                    AuditoriaRepository _auditoriaRepository = new AuditoriaRepository(context);
                    string acaoLog = "Conciliação Financeira";
                    string origemLog = "Financeiro/ConciliacaoFinanceira";
                    var log = _auditoriaRepository.CriarAuditoria(6, acaoLog, "Financeiro/ConciliacaoFinanceira", origemLog, conciliacao.ID.ToString(), "[{'campo': 'Data', 'anterior': '', 'atual': '" + DateTime.Now.ToShortDateString() + "'},{'campo': 'Total', 'anterior': '', 'atual': '" + estorno.Total.ToString("N") + "'}]", usuario);
                    _auditoriaRepository.Salvar(log, usuario);

                    // The flag stays false when the company has no control panel or no financial
                    // section, so the else branch runs by default.
                    bool ConciliacaoFinanceiraNaoGerarContaTaxa = false;
                    PainelControleRepository _painelControleRepository = new PainelControleRepository(context);
                    PainelControle painelControle = _painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);
                    if(painelControle != null && painelControle.PainelControleFinanceiro != null)
                    {
                        ConciliacaoFinanceiraNaoGerarContaTaxa = painelControle.PainelControleFinanceiro.ConciliacaoFinanceiraNaoGerarContaTaxa;
                    }

                    // With the flag set, the reconciliation's three PlanoContaResultado records
                    // are deleted if present, and their IDs cleared. Otherwise the three fee
                    // Contas are reversed below.
                    if(ConciliacaoFinanceiraNaoGerarContaTaxa == true)
                    {
                        if (conciliacao.PlanoContaResultadoID != null)
                        {
                            PlanoContaResultado planoContaResultado = context.PlanoContaResultado.FirstOrDefault(f => f.ID == conciliacao.PlanoContaResultadoID.Value);
                            if(planoContaResultado != null)
                            {
                                context.PlanoContaResultado.Remove(planoContaResultado);
                                conciliacao.PlanoContaResultadoID = null;
                            }
                        }

                        if(conciliacao.PlanoContaResultadoAntecipacaoID != null)
                        {
                            PlanoContaResultado planoContaResultado = context.PlanoContaResultado.FirstOrDefault(f => f.ID == conciliacao.PlanoContaResultadoAntecipacaoID.Value);
                            if (planoContaResultado != null)
                            {
                                context.PlanoContaResultado.Remove(planoContaResultado);
                                conciliacao.PlanoContaResultadoAntecipacaoID = null;
                            }
                        }

                        if(conciliacao.PlanoContaResultadoAjusteDebitoID != null)
                        {
                            PlanoContaResultado planoContaResultado = context.PlanoContaResultado.FirstOrDefault(f => f.ID == conciliacao.PlanoContaResultadoAjusteDebitoID.Value);
                            if (planoContaResultado != null)
                            {
                                context.PlanoContaResultado.Remove(planoContaResultado);
                                conciliacao.PlanoContaResultadoAjusteDebitoID = null;
                            }
                        }
                    }
                    else
                    {
                        if (conciliacao.ContaID != null)
                        {
                            // The fee Conta is dereferenced without a null check, so an ID with no
                            // matching Conta throws and the reversal is not committed. Only its
                            // first payment in Situacao 1 is reversed. Unlike the item loop, the
                            // PagamentoItem lookup matches on ContaID alone, and no copy payment
                            // is added back.
                            Conta conta = context.Conta.FirstOrDefault(f => f.ID == conciliacao.ContaID.Value && f.EmpresaID == conciliacao.EmpresaID);
                            ContaPagamento contaPagamento = conta.ContaPagamento.FirstOrDefault(f => f.Situacao == 1);
                            if (contaPagamento != null)
                            {
                                contaPagamento.EstornoID = estorno.ID;
                                contaPagamento.EstornoData = dataEstorno;
                                contaPagamento.Situacao = 4;

                                PagamentoItem pagto = context.PagamentoItem.FirstOrDefault(x => x.ContaID == contaPagamento.ContaID);
                                if (pagto == null)
                                {
                                    throw new Exception("Pagamento não encontrado para ser estornado");
                                }

                                pagto.Situacao = 4;
                                pagto.Pagamento.Situacao = 4;

                                // Fee reversals use Conferencia type 4, with a description naming
                                // the fee.
                                Conferencia conferencia = _conferenciaRepository.CarregarDados(conciliacao.ContaFinanceiraID.Value, 4, contaPagamento.Valor, estorno.ID, "Conciliação Financeira - Taxa Administração", usuario, contaPagamento.Data);
                                context.Conferencia.Add(conferencia);
                            }

                            if (conta.Situacao == 1)
                            {
                                conta.Situacao = 0;
                            }
                        }

                        if (conciliacao.ContaAntecipacaoID != null)
                        {
                            // Same handling as the administration fee, applied to the anticipation
                            // fee Conta.
                            Conta conta = context.Conta.FirstOrDefault(f => f.ID == conciliacao.ContaAntecipacaoID.Value && f.EmpresaID == conciliacao.EmpresaID);
                            ContaPagamento contaPagamento = conta.ContaPagamento.FirstOrDefault(f => f.Situacao == 1);
                            if (contaPagamento != null)
                            {
                                contaPagamento.EstornoID = estorno.ID;
                                contaPagamento.EstornoData = dataEstorno;
                                contaPagamento.Situacao = 4;

                                PagamentoItem pagto = context.PagamentoItem.FirstOrDefault(x => x.ContaID == contaPagamento.ContaID);
                                if (pagto == null)
                                {
                                    throw new Exception("Pagamento não encontrado para ser estornado");
                                }

                                pagto.Situacao = 4;
                                pagto.Pagamento.Situacao = 4;

                                Conferencia conferencia = _conferenciaRepository.CarregarDados(conciliacao.ContaFinanceiraID.Value, 4, contaPagamento.Valor, estorno.ID, "Conciliação Financeira - Taxa Antecipação", usuario, contaPagamento.Data);
                                context.Conferencia.Add(conferencia);
                            }

                            if (conta.Situacao == 1)
                            {
                                conta.Situacao = 0;
                            }
                        }

                        if (conciliacao.ContaAjusteDebitoID != null)
                        {
                            // Same handling again, applied to the debit adjustment Conta.
                            Conta conta = context.Conta.FirstOrDefault(f => f.ID == conciliacao.ContaAjusteDebitoID.Value && f.EmpresaID == conciliacao.EmpresaID);
                            ContaPagamento contaPagamento = conta.ContaPagamento.FirstOrDefault(f => f.Situacao == 1);
                            if (contaPagamento != null)
                            {
                                contaPagamento.EstornoID = estorno.ID;
                                contaPagamento.EstornoData = dataEstorno;
                                contaPagamento.Situacao = 4;

                                PagamentoItem pagto = context.PagamentoItem.FirstOrDefault(x => x.ContaID == contaPagamento.ContaID);
                                if (pagto == null)
                                {
                                    throw new Exception("Pagamento não encontrado para ser estornado");
                                }

                                pagto.Situacao = 4;
                                pagto.Pagamento.Situacao = 4;

                                Conferencia conferencia = _conferenciaRepository.CarregarDados(conciliacao.ContaFinanceiraID.Value, 4, contaPagamento.Valor, estorno.ID, "Conciliação Financeira - Taxa Ajuste", usuario, contaPagamento.Data);
                                context.Conferencia.Add(conferencia);
                            }

                            if (conta.Situacao == 1)
                            {
                                conta.Situacao = 0;
                            }
                        }
                    }


                    // This single save persists the payment copies, status changes, Conferencias,
                    // removals and the reconciliation's new Situacao.
                    context.SaveChangesBasic();

                    t.Commit();

                    retorno.Success = true;
                }
                catch (Exception ex)
                {
                    retorno.Message = Infra.Resource.InnerException.Exception(ex);
                }
                finally
                {
                    t.Dispose();
                }
            }
            return retorno;
        }

        /// <summary>
        /// Returns an empty list when the file does not exist. Rows that fail to parse are dropped
        /// without any error, so the caller only sees the rows that were read successfully.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoGearman(string caminho)
        {
            List<ConciliacaoFinanceiraArquivoViewModel> retorno = new List<ConciliacaoFinanceiraArquivoViewModel>();
            if (File.Exists(caminho))
            {
                var listaExtrato = File.ReadAllLines(caminho);
                int linha = 0;
                foreach (var item in listaExtrato)
                {
                    linha++;
                    // The counter is 1-based, so linha > 2 skips the first two lines. Blank lines
                    // and any line containing "Total" anywhere are also skipped.
                    if (linha > 2 && !string.IsNullOrEmpty(item) && !item.Contains("Total"))
                    {
                        // Any conversion or index failure in this row lands in the empty catch,
                        // and the row is silently dropped.
                        try
                        {
                            // Rows whose first column is empty are skipped before any conversion.
                            var colunas = item.Split(';');

                            if (colunas.Any())
                            {
                                if (string.IsNullOrEmpty(colunas[0].ToString()))
                                {
                                    continue;
                                }

                                // Convert.ToDateTime uses the current culture, so the date format
                                // in the file must match it.
                                ConciliacaoFinanceiraArquivoViewModel conciliacao = new ConciliacaoFinanceiraArquivoViewModel
                                {
                                    DataCredito = Convert.ToDateTime(colunas[0]),
                                    Loja = colunas[1],
                                    Rede = colunas[2],
                                    Bandeira = colunas[3]
                                };

                                if (!string.IsNullOrEmpty(colunas[4]))
                                {
                                    conciliacao.DataVenda = Convert.ToDateTime(colunas[4]);
                                }

                                if (!string.IsNullOrEmpty(colunas[5]))
                                {
                                    conciliacao.DataPrevista = Convert.ToDateTime(colunas[5]);
                                }

                                // An NSU of "0" is treated as absent and left at its default.
                                if (!string.IsNullOrEmpty(colunas[6]) && colunas[6] != "0")
                                {
                                    conciliacao.NSU = colunas[6];
                                }

                                conciliacao.Autorizacao = colunas[7];
                                conciliacao.NumeroCartao = colunas[8];

                                // Parcela and Plano must fit in a byte. A value such as 300 throws
                                // OverflowException, and the whole row is dropped.
                                conciliacao.Parcela = Convert.ToByte(colunas[9]);
                                conciliacao.Plano = Convert.ToByte(colunas[10]);
                                // Convert.ToDecimal also follows the current culture, so whether
                                // the file uses a comma or a period as the decimal separator
                                // decides how amounts parse.
                                conciliacao.ValorBruto = Convert.ToDecimal(colunas[11]);
                                conciliacao.TaxaADM = Convert.ToDecimal(colunas[12]);
                                conciliacao.ValorLiquido = Convert.ToDecimal(colunas[13]);
                                conciliacao.TaxaAntecipacao = Convert.ToDecimal(colunas[14]);
                                conciliacao.ValorPago = Convert.ToDecimal(colunas[15]);
                                conciliacao.TaxaADMPercentual = Convert.ToDecimal(colunas[16]);
                                conciliacao.TaxaAntecipacaoPercentual = Convert.ToDecimal(colunas[17]);
                                conciliacao.ValorAjuste = Convert.ToDecimal(colunas[18]);
                                conciliacao.Situacao = colunas[19];
                                // Natureza comes from column 23, and columns 20 to 22 are not
                                // read. A row with fewer than 24 columns throws on the index and
                                // is dropped.
                                conciliacao.Natureza = colunas[23];

                                retorno.Add(conciliacao);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            return retorno;
        }
    }
}
