/*
 * Matches imported statement lines against the payments that GetPagamentos returns for the user's
 * company and establishment in a date range, and builds one result that holds the file totals and
 * a row for each line and each leftover payment. The conciliador code can add a SQL fragment that
 * narrows the payment query. That fragment filters by slip numbers or by one payment form, and
 * when the needed payment form is missing the method returns the totals with no rows. Each line
 * picks the first unconfirmed candidate whose value is within 0.03. In slip modes a candidate may
 * first be rewritten through CriarOuEditarConta. Payments no line claimed are appended at the end
 * with their own status.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Dapper;
using Models;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Newtonsoft.Json;
using Repository;
using Repository.Fiscal;
using RestSharp;
using RestSharp.Authenticators;
using StackExchange.Redis;
using ViewModels;
using ViewModels.Financeiro;
using ViewModels.Fiscal;
using ViewModels.Movimentacao;

namespace Repository.Financeiro
{
    public partial class ConciliacaoFinanceiraRepository : GenericRepository<ConciliacaoFinanceira>
    {
        public ConciliacaoFinanceiraContasViewModel ConciliarContas(List<ConciliacaoFinanceiraArquivoViewModel> extratos, byte tipo, string inicio, string fim, long administradoraId, byte conciliador, byte conciliarPor, Usuario usuario, List<ConciliacaoFinanceiroArquivoAjustesViewModel> ajustes = null)
        {
            // Convert.ToDateTime parses inicio and fim with the current culture and throws on a
            // string it cannot read, before any query runs. The three file totals are plain sums,
            // so an empty extratos list gives zeros.
            var resultado = new ConciliacaoFinanceiraContasViewModel
            {
                Tipo = tipo,
                Inicio = Convert.ToDateTime(inicio),
                Fim = Convert.ToDateTime(fim),
                TotalArquivoBruto = extratos.Sum(s => s.ValorBruto),
                TotalArquivoTaxaAdm = extratos.Sum(s => s.TaxaADM),
                TotalArquivoTaxaAntecipacao = extratos.Sum(s => s.TaxaAntecipacao),

            };

            // Adjustments are kept as an absolute net. Credit 50 and debit 80 give 30, and credit
            // 80 and debit 50 also give 30. The liquid total then takes off the debits and adds
            // the credits.
            if (ajustes != null)
            {
                resultado.TotalArquivoAjustesDebito = ajustes.Sum(s => s.ValorDebito);
                resultado.TotalArquivoAjustesCredito = ajustes.Sum(s => s.ValorCredito);

                if (resultado.TotalArquivoAjustesCredito > resultado.TotalArquivoAjustesDebito)
                {
                    resultado.TotalArquivoAjustes = resultado.TotalArquivoAjustesCredito - resultado.TotalArquivoAjustesDebito;
                }
                else
                {
                    resultado.TotalArquivoAjustes = resultado.TotalArquivoAjustesDebito - resultado.TotalArquivoAjustesCredito;
                }                

                // The given adjustment rows are copied into the result so the caller gets them
                // back with the totals.
                resultado.Ajustes.AddRange(ajustes);
            }


            // With no adjustments, the debit and credit totals keep their defaults, so the liquid
            // total is only the sum of ValorLiquido.
            resultado.TotalArquivoLiquido = extratos.Sum(s => s.ValorLiquido) - resultado.TotalArquivoAjustesDebito + resultado.TotalArquivoAjustesCredito;

            // The count is taken from extratos, so lines that are later dropped from Contas are
            // still counted here.
            resultado.TotalArquivoQtde = extratos.Count();

            // Extra SQL passed to GetPagamentos. It stays empty for any conciliador value not
            // handled below, and then the query is narrowed only by the other arguments.
            string complementoSql = "";

            //tem que ler o código do boleto selecionado no arquivo para identificar o lançamento que será baixado
            if ((conciliador == 4 || conciliador == 8) && conciliarPor == 2)
            {
                var sqlTitulo = new StringBuilder();
                sqlTitulo.AppendLine(" AND c.ID IN( select                                                     ");
                sqlTitulo.AppendLine("bi.ContaID                                                 ");
                sqlTitulo.AppendLine("from                                                       ");
                sqlTitulo.AppendLine("Financeiro.Boleto b                                        ");
                sqlTitulo.AppendLine("INNER JOIN Financeiro.BoletoItem bi on b.ID = bi.BoletoID  ");
                sqlTitulo.AppendLine("where                                                      ");
                sqlTitulo.AppendLine("B.EmpresaID = {0}                                          ");
                sqlTitulo.AppendLine("AND                                                        ");
                sqlTitulo.AppendLine("B.EstabelecimentoID = {1}                                  ");
                sqlTitulo.AppendLine("and                                                        ");
                sqlTitulo.AppendLine("b.NossoNumero in ({2}))                                    ");

                // Each authorization becomes a quoted SQL literal with inner quotes doubled. A
                // null Autorizacao becomes an empty literal. For example, lines "123" and "45"
                // give '123','45' for the NossoNumero IN list.
                var notasInLike = string.Join(",", extratos.Select(p => "'" + p.Autorizacao?.Replace("'", "''") + "'").ToList());

                // Placeholders {0}, {1} and {2} take the user's company, the user's establishment
                // and the quoted list, so only accounts tied to those slip numbers are fetched.
                complementoSql += string.Format(sqlTitulo.ToString(), usuario.EmpresaID, usuario.EstabelecimentoID, notasInLike);

            }
            else if (conciliador == 14)
            {
                // The first lookup needs a payment form that is linked to the user's
                // establishment. If none is found, the next query accepts the same form from any
                // establishment of the company.
                var formaPagamento = context.FormaPagamento.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID &&
                                                                                f.Tipo == 7 &&
                                                                                f.Fintech == 0 &&
                                                                                f.Modelo == 2 &&
                                                                                f.Operadora == 1 &&
                                                                                f.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == usuario.EstabelecimentoID));

                if (formaPagamento == null)
                {
                    formaPagamento = context.FormaPagamento.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID &&
                                                                                f.Tipo == 7 &&
                                                                                f.Fintech == 0 &&
                                                                                f.Modelo == 2 &&
                                                                                f.Operadora == 1);
                }

                if (formaPagamento == null)
                {
                    // Without a payment form there is nothing to filter by, so the result comes
                    // back with the file totals and adjustments but no rows.
                    return resultado;
                }

                complementoSql += string.Format(" AND CP.FormaPagamentoID = {0}", formaPagamento.ID);

                // Here the payment-form filter in complementoSql narrows the query, and
                // GetPagamentos receives zero in place of the caller's administradoraId.
                administradoraId = 0;
            }
            else if (conciliador == 16)
            {
                // The code is matched as PIX in any letter case. A missing mapping returns early,
                // the same way as the branch above.
                var consultaMktFormaPag = context.MarketPlaceFormaPagamento.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && 
                                                                                               f.EstabelecimentoID == usuario.EstabelecimentoID && 
                                                                                               (f.MarketPlaceCodigo == "PIX" || f.MarketPlaceCodigo.ToUpper() == "PIX"));

                if (consultaMktFormaPag == null)
                {
                    return resultado;
                }

                complementoSql += string.Format(" AND CP.FormaPagamentoID = {0}", consultaMktFormaPag.FormaPagamentoID);

                administradoraId = 0;
            }

            var contasPagamentos = GetPagamentos(usuario.EmpresaID, usuario.EstabelecimentoID, tipo, resultado.Inicio, resultado.Fim, administradoraId, complementoSql);

            // The candidates are loaded once into a list, so every per-line match below runs in
            // memory over the same set.
            var contas = contasPagamentos.ToList();

            // Used to strip leading zeros, so "000123" and "123" compare as equal.
            var charsToTrim = new char[] { '0' };

            // Holds the ContaPagamentoID of each claimed payment. The leftover pass at the end
            // lists every payment not in this list.
            var contasEncontradaIds = new List<long>();

            foreach (var extrato in extratos)
            {
                // TotalLiquido takes ValorPago from the line, while the file's liquid total above
                // sums ValorLiquido.
                var extratoViewModel = new ConciliacaoFinanceiraContasItemViewModel
                {
                    Emissao = extrato.DataVenda,
                    Vencimento = extrato.DataPrevista,
                    Bandeira = extrato.Bandeira,
                    Natureza = extrato.Natureza,
                    CodigoAutorizacao = extrato.Autorizacao,
                    NSU = extrato.NSU,
                    Pagamento = extrato.DataCredito,
                    TaxaAdm = extrato.TaxaADM,
                    TaxaAntecipacao = extrato.TaxaAntecipacao,
                    TotalPagamento = extrato.ValorBruto,
                    TotalLiquido = extrato.ValorPago,
                    Parcela = extrato.Parcela,
                    Parcelas = extrato.Plano,
                    ParticipanteCodigo = extrato.PessoaCodigoIntegracao,
                    ParticipanteDocumento = extrato.PessoaDocumento,
                    ParticipanteNome = extrato.PessoaNome,
                    Observacao = extrato.Observacao
                };

                var codigoAutorizacaoSeisDigitos = "";

                if (!string.IsNullOrEmpty(extrato.Autorizacao) && extrato.Autorizacao.Length > 6)
                {
                    // Keeps the last six characters, so "00123456789" gives "456789". A code of
                    // exactly six characters or fewer leaves this empty, and then six-digit
                    // matching relies on the NSU only.
                    codigoAutorizacaoSeisDigitos = extrato.Autorizacao.Substring(extrato.Autorizacao.Length - 6);
                }

                var codigoAutorizacaoSemZeroAEsquerda = "";

                if (!string.IsNullOrEmpty(extrato.Autorizacao))
                {
                    // A code made only of zeros, such as "000", trims to an empty string.
                    codigoAutorizacaoSemZeroAEsquerda = extrato.Autorizacao.TrimStart(charsToTrim);
                }

                var codigoNSUSemZeroAEsquerda = "";

                if (!string.IsNullOrEmpty(extrato.NSU))
                {
                    codigoNSUSemZeroAEsquerda = extrato.NSU.TrimStart(charsToTrim);
                }

                // Used when conciliarPor is 1. An account matches when its code equals the last
                // six digits of the line's code, or when both NSUs are equal after leading zeros
                // are stripped. An empty key never matches.
                bool wherePelaAutorizacaoSeisDigitos(ConciliacaoFinanceiraContasItemViewModel a)
                {
                    return (!string.IsNullOrEmpty(codigoAutorizacaoSeisDigitos) && a.CodigoAutorizacao == codigoAutorizacaoSeisDigitos)
                        || (!string.IsNullOrEmpty(codigoNSUSemZeroAEsquerda) && a.NSU?.TrimStart(charsToTrim) == codigoNSUSemZeroAEsquerda);
                }

                // Used for any other conciliarPor. An account matches on the full code, on the
                // code without leading zeros ("00789" against "789"), or on the NSU without
                // leading zeros.
                bool wherePelaAutorizacao(ConciliacaoFinanceiraContasItemViewModel a)
                {
                    return (!string.IsNullOrEmpty(extrato.Autorizacao) && (a.CodigoAutorizacao == extrato.Autorizacao || a.CodigoAutorizacao?.TrimStart(charsToTrim) == codigoAutorizacaoSemZeroAEsquerda))
                        || (!string.IsNullOrEmpty(codigoNSUSemZeroAEsquerda) && a.NSU?.TrimStart(charsToTrim) == codigoNSUSemZeroAEsquerda);
                }


                var contasEncontradas = new List<ConciliacaoFinanceiraContasItemViewModel>();

                // Slip modes match on NossoNumero against the line's authorization when
                // conciliarPor is 2, and otherwise on Documento against NumeroTitulo. Both sides
                // are trimmed first.
                if (conciliador == 4 || conciliador == 8)
                {
                    if (conciliarPor == 2)
                        contasEncontradas = contas.Where(a => a.NossoNumero.Trim() == extrato.Autorizacao?.Trim()).ToList();
                    else
                        contasEncontradas = contas.Where(a => a.Documento?.Trim() == extrato.NumeroTitulo?.Trim()).ToList();
                }
                else
                {
                    if (conciliarPor == 1)
                        contasEncontradas = contas.Where(wherePelaAutorizacaoSeisDigitos).ToList();
                    else
                        contasEncontradas = contas.Where(wherePelaAutorizacao).ToList();

                }

                // Set only when a candidate is claimed for this line.
                var achouContaParaSeguirEntente = false;

                // Set when a candidate within tolerance is already confirmed. A later claim resets
                // it.
                var continuarSemProcesso = false;

                foreach (var conta in contasEncontradas)
                {
                    decimal diferenca = 0;

                    if (conta.TotalPagamento > extrato.ValorBruto)
                        diferenca = conta.TotalPagamento - extrato.ValorBruto;
                    else if (extrato.ValorBruto > conta.TotalPagamento)
                        diferenca = (extrato.ValorBruto) - conta.TotalPagamento;

                    // Set from every candidate looked at, so an unclaimed line keeps the GUID of
                    // the last candidate checked.
                    extratoViewModel.ContaGUID = conta.ContaGUID;

                    // A slip that was paid with a surcharge, or with a different amount, has its
                    // account rewritten through CriarOuEditarConta with the gross value plus the
                    // surcharge. After the rewrite the account matches the line, so the difference
                    // is cleared before the tolerance check just after.
                    if (conciliador == 4 || conciliador == 8)
                    {
                        diferenca = 0;

                        // The surcharge counts as part of the line value. Account 100 with gross
                        // 98 and surcharge 2 gives 0 and no rewrite. With a surcharge of 5 the
                        // target is 103, the difference is 3, and the account is rewritten to 103.
                        if (conta.TotalPagamento > (extrato.ValorBruto + extrato.ValorAcrescimo))
                            diferenca = conta.TotalPagamento - (extrato.ValorBruto + extrato.ValorAcrescimo);
                        else if ((extrato.ValorBruto + extrato.ValorAcrescimo) > conta.TotalPagamento)
                            diferenca = (extrato.ValorBruto + extrato.ValorAcrescimo) - conta.TotalPagamento;

                        if (diferenca > 0)
                        {
                            var contaPagamento = new ConciliacaoFinanceiraContaAdicionarEditar
                            {
                                Emissao = conta.Emissao,
                                Vencimento = conta.Vencimento,
                                ContaID = conta.ContaID,
                                Valor = extrato.ValorBruto + extrato.ValorAcrescimo,
                                CodigoAutorizacao = conta.CodigoAutorizacao,
                                Natureza = conta.CodigoAutorizacao,
                                Parcela = conta.Parcela
                            };

                            // This runs before the confirmed check below, so a candidate that is
                            // already confirmed is rewritten as well. The in-memory conta keeps
                            // its old TotalPagamento.
                            CriarOuEditarConta(contaPagamento, usuario);

                            diferenca = 0;
                        }
                    }

                    // The tolerance is inclusive. A difference of 0.03 passes, and 0.04 skips the
                    // candidate without changing either flag.
                    if (diferenca <= 0.03M)
                    {
                        // Only a payment that is not yet confirmed can be claimed.
                        if (conta.SituacaoPagamento != ContaPagamento.PagamentoSituacao.Confirmado)
                        {
                            extratoViewModel.Marcado = true;
                            extratoViewModel.ContaID = conta.ContaID;
                            extratoViewModel.ContaPagamentoID = conta.ContaPagamentoID;
                            extratoViewModel.Situacao = (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoTipo.EncontradaSemProblemas;
                            extratoViewModel.ParticipanteNome = conta.ParticipanteNome;
                            extratoViewModel.FormaPagamentoNome = conta.FormaPagamentoNome;
                            extratoViewModel.TotalConta = conta.TotalConta;

                            // The match reason is picked in this order: authorization code (only
                            // when the line has an NSU), NSU, then a date check that depends on
                            // tipo. For tipo 0 that is the sale date against Emissao, and for tipo
                            // 1 the credit date against Vencimento. If none of these hold, a TEF
                            // account is skipped and any other account falls back to DataVenda.
                            if (!string.IsNullOrEmpty(extrato.NSU) && ((conta.CodigoAutorizacao == extrato.Autorizacao) || (!string.IsNullOrEmpty(codigoAutorizacaoSeisDigitos) && conta.CodigoAutorizacao == codigoAutorizacaoSeisDigitos)))
                                extratoViewModel.SituacaoConciliado = (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoConciliadoTipo.CodigoAutorizacao;
                            else if (!string.IsNullOrEmpty(extrato.NSU) && (conta.NSU == extrato.NSU || conta.NSU == codigoNSUSemZeroAEsquerda || (!String.IsNullOrEmpty(conta.NSU) && conta.NSU.TrimStart(charsToTrim) == codigoNSUSemZeroAEsquerda)))
                                extratoViewModel.SituacaoConciliado = (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoConciliadoTipo.NSU;
                            else if (tipo == 0 && conta.Emissao.Date == extrato.DataVenda.Date)
                                extratoViewModel.SituacaoConciliado = (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoConciliadoTipo.DataVenda;
                            else if (tipo == 1 && conta.Vencimento.Date == extrato.DataCredito.Date)
                                extratoViewModel.SituacaoConciliado = (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoConciliadoTipo.DataPrevistoRecebimento;
                            else if ((conta.TEF))
                            {
                                // Skips claiming this TEF candidate. The status, ids and names
                                // already copied above stay on the line, and the loop moves on to
                                // the next candidate.
                                continue;
                            }
                            else
                            {
                                extratoViewModel.SituacaoConciliado = (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoConciliadoTipo.DataVenda;
                            }

                            continuarSemProcesso = false;

                            achouContaParaSeguirEntente = true;

                            contasEncontradaIds.Add(conta.ContaPagamentoID);

                            // The first candidate that can be claimed wins, in the order
                            // GetPagamentos returned them.
                            break;
                        }
                        else
                        {
                            // A value match that is already confirmed marks the line as dropped
                            // unless a later candidate is claimed.
                            continuarSemProcesso = true;
                        }
                    }
                }

                // A line that claimed no account and is not flagged to be dropped is shown as not
                // found.
                if (!achouContaParaSeguirEntente && !continuarSemProcesso)
                {
                    extratoViewModel.Situacao = (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoTipo.ContaNaoEncontrada;

                    continuarSemProcesso = false;
                }

                // A line is dropped only when its last value-matching candidate was confirmed and
                // nothing was claimed. Every other line is added.
                if (continuarSemProcesso == false)
                {
                    // The added rows keep the order of the lines in extratos.
                    resultado.Contas.Add(extratoViewModel);
                }
            }

            var ids = resultado.Contas.Where(w => w.ContaID != 0 && w.Situacao != (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoTipo.ContaNaoEncontrada).Select(s => s.ContaID);

            // Built from contas, so each payment that no line claimed produces a row even if it
            // was never a candidate.
            var contasDesconsideradas = contas.Where(w => !contasEncontradaIds.Contains(w.ContaPagamentoID));

            foreach (var conta in contasDesconsideradas)
            {
                var model = new ConciliacaoFinanceiraContasItemViewModel();

                model.Emissao = conta.Emissao;
                model.Vencimento = conta.Vencimento;
                // A leftover that is already confirmed gets ContaBaixaNao, and any other leftover
                // gets ContaNaoEncontradaNoArquivo.
                if (conta.SituacaoPagamento == ContaPagamento.PagamentoSituacao.Confirmado)
                    model.Situacao = (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoTipo.ContaBaixaNao;
                else
                    model.Situacao = (byte)ConciliacaoFinanceiraContasItemViewModel.situacaoTipo.ContaNaoEncontradaNoArquivo;
                model.ContaID = conta.ContaID;
                model.ContaPagamentoID = conta.ContaPagamentoID;
                model.TotalPagamento = conta.TotalPagamento;
                model.TotalConta = conta.TotalConta;
                model.FormaPagamentoNome = conta.FormaPagamentoNome;
                model.ParticipanteNome = conta.ParticipanteNome;
                model.NSU = conta.NSU;
                model.CodigoAutorizacao = conta.CodigoAutorizacao;
                model.TotalLiquido = conta.TotalLiquido;
                model.TaxaAdm = conta.TaxaAdm;
                model.TaxaAntecipacao = conta.TaxaAntecipacao;
                model.TEF = conta.TEF;
                model.Documento = conta.Documento;
                model.ContaGUID = conta.ContaGUID;

                // Leftover rows are appended after all line rows.
                resultado.Contas.Add(model);
            }            

            // Every path that reaches this point has run the matching and the leftover pass. The
            // early returns above skip both.
            return resultado;
        }
    }
}
