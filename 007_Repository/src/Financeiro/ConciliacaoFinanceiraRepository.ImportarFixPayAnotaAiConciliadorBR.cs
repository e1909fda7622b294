/*
 * Turns settlement data from three sources into ConciliacaoFinanceiraArquivoViewModel rows for
 * financial reconciliation: a FixPay transaction query by date range, a semicolon-delimited Anota
 * Aí export file, and the ConciliadorBR paged payments API. The two remote imports first look up
 * the company's stored credentials in context (a payment method key, or an integration login and
 * password), decode them with Cryptography.Decodificar, call the service and map what comes back.
 * Those two report problems through GenericResult.Message instead of throwing.
 * ImportarConciliadorBR hands row mapping to ImportarConciliadorBRDados, which appends into one
 * list shared across pages. The file import returns a plain list and drops any line whose parsing
 * throws.
 */
using Infra.Resource;
using Infra.Security;
using Integration.CarteiraDigital;
using Integration.Conciliador;
using Models.Configuracao;
using Models.dbo;
using Models.Financeiro;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Financeiro;
using ViewModels.Integration;
using Enumerador.Financeiro;

namespace Repository.Financeiro
{
    public partial class ConciliacaoFinanceiraRepository : GenericRepository<ConciliacaoFinanceira>
    {
        public GenericResult<List<ConciliacaoFinanceiraArquivoViewModel>> ImportarFixPay(byte tipo, string dataInicio, string dataFim, Models.Seguranca.Usuario usuario)
        {
            GenericResult<List<ConciliacaoFinanceiraArquivoViewModel>> resultado = new GenericResult<List<ConciliacaoFinanceiraArquivoViewModel>>();
            resultado.Result = new List<ConciliacaoFinanceiraArquivoViewModel>();
            try
            {
                var dados = new List<ConciliacaoFinanceiraArquivoViewModel>();

                // Convert.ToDateTime parses with the current culture; a bad date string throws and
                // ends up in resultado.Message through the catch below.
                DateTime inicio = Convert.ToDateTime(dataInicio);
                DateTime fim = Convert.ToDateTime(dataFim);

                // Because && binds tighter than ||, this matches a digital wallet method that is
                // either the Fixpay fintech or the PIX operator, each with the CONSUMIDOR model,
                // and that is linked to the user's establishment.
                FormaPagamento formaPagamento = context.FormaPagamento.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.CarteiraDigital && (f.Fintech == (byte)Enumerador.Financeiro.CarteiraDigitalPIXBanco.Fixpay && f.Modelo == (byte)CarteiraDigitalModelo.CONSUMIDOR || f.Operadora == (byte)Enumerador.Financeiro.CarteiraDigitalTipo.PIX && f.Modelo == (byte)CarteiraDigitalModelo.CONSUMIDOR) && f.FormaPagamentoEstabelecimento.Any(a => a.EstabelecimentoID == usuario.EstabelecimentoID));
                if(formaPagamento == null)
                {
                    // Fallback with the same filter but without the establishment link, so any
                    // matching method of the company is used.
                    formaPagamento = context.FormaPagamento.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.CarteiraDigital && (f.Fintech == (byte)Enumerador.Financeiro.CarteiraDigitalPIXBanco.Fixpay && f.Modelo == (byte)CarteiraDigitalModelo.CONSUMIDOR || f.Operadora == (byte)Enumerador.Financeiro.CarteiraDigitalTipo.PIX && f.Modelo == (byte)CarteiraDigitalModelo.CONSUMIDOR));
                    if(formaPagamento == null)
                    {
                        resultado.Message = "Forma de pagamento FixPay não encontrada";
                        return resultado;
                    }
                }

                FixpayService service = new FixpayService();

                // The key is stored encoded and must be decoded before the service can
                // authenticate with it.
                string chave = Cryptography.Decodificar(formaPagamento.Chave);

                GenericResult<FixpayConsultByDateViewModel> result = service.GetConsultaByDate(chave, tipo, inicio, fim);
                if (result.Success)
                {
                    // Only transactions with status CONCLUIDA become rows; every other status is
                    // ignored.
                    List<FixpayConsultByDateItemViewModel> itens = result.Result.data.Where(w => w.status == "CONCLUIDA").ToList();

                    foreach (FixpayConsultByDateItemViewModel item in itens)
                    {
                        ConciliacaoFinanceiraArquivoViewModel dado = new ConciliacaoFinanceiraArquivoViewModel();
                        dado.NumeroCartao = "";
                        dado.Autorizacao = item.txid;
                        // horario is nullable and read with .Value, so a completed item without a
                        // time throws and the whole import ends in the catch. Rows added before
                        // that stay in Result, but Success remains false.
                        dado.DataVenda = item.horario.Value;
                        if (!item.data_liquidacao.HasValue)
                        {
                            // With no settlement date, the credit is assumed one day after the
                            // sale, so a sale on day D gets D+1 as both DataCredito and
                            // DataPrevista.
                            item.data_liquidacao = dado.DataVenda.AddDays(1);
                        }
                        dado.DataCredito = item.data_liquidacao.Value;
                        dado.DataPrevista = dado.DataCredito;
                        dado.Natureza = "Crédito";
                        dado.Bandeira = "PIX";
                        dado.Parcela = 1;
                        dado.Plano = 1;
                        dado.ValorBruto = item.valor;
                        // The fee is the gross amount minus the net amount: valor 100.00 with
                        // valor_liquido 98.50 gives TaxaADM 1.50.
                        dado.TaxaADM = item.valor - item.valor_liquido;
                        dado.ValorLiquido = item.valor_liquido;
                        dado.ValorPago = dado.ValorLiquido;
                        dado.Situacao = "";
                        dado.NSU = item.txid;
                        resultado.Result.Add(dado);
                    }

                    // Success is set even when no item is completed, which yields an empty list.
                    resultado.Success = true;
                }
                else
                {
                    resultado.Message = result.Message;
                }
            }
            catch (Exception erro)
            {
                resultado.Message = InnerException.Exception(erro);
            }
            return resultado;
        }

        /// <summary>
        /// Returns an empty list when the path does not exist, so a missing file and a file with no
        /// usable rows look the same to the caller.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoAnotaAi(string caminho)
        {
            List<ConciliacaoFinanceiraArquivoViewModel> dados = new List<ConciliacaoFinanceiraArquivoViewModel>();
            if (System.IO.File.Exists(caminho))
            {
                int contador = 0;
                string[] arquivos = System.IO.File.ReadAllLines(caminho);
                foreach (string arquivo in arquivos)
                {
                    contador++;
                    // The first line is treated as a header and skipped.
                    if (contador != 1)
                    {
                        if (!string.IsNullOrEmpty(arquivo))
                        {
                            try
                            {
                                // Columns used: 0 credit date, 1 sale date, 3 authorization, 11
                                // entry type, 12 gross amount, 13 net amount. A line with fewer
                                // columns throws on indexing, and the empty catch drops it.
                                string[] coluna = arquivo.Split(';');
                                if (coluna.Any())
                                {
                                    //DataPrevista
                                    if (string.IsNullOrEmpty(coluna[0].ToString()))
                                    {
                                        // Lines with an empty first column are skipped before any
                                        // other column is read.
                                        continue;
                                    }

                                    ConciliacaoFinanceiraArquivoViewModel model = new ConciliacaoFinanceiraArquivoViewModel();

                                    model.Autorizacao = coluna[3];

                                    // A cancellation removes the first row already collected with
                                    // the same authorization and adds nothing itself. If the
                                    // cancellation comes before its sale in the file, nothing is
                                    // removed and the sale stays.
                                    if (coluna[11].ToString() == "Cancelamento")
                                    {
                                        ConciliacaoFinanceiraArquivoViewModel item = dados.FirstOrDefault(f => f.Autorizacao == model.Autorizacao);
                                        if (item != null)
                                        {
                                            dados.Remove(item);
                                        }
                                        continue;
                                    }

                                    model.NumeroCartao = "";
                                    model.DataVenda = Convert.ToDateTime(coluna[1]);
                                    model.DataCredito = Convert.ToDateTime(coluna[0]);
                                    model.DataPrevista = model.DataCredito;
                                    model.Natureza = "PIX";
                                    model.Bandeira = "PIX";
                                    model.Parcela = 1;
                                    model.Plano = 1;
                                    // Convert.ToDecimal also uses the current culture, so the
                                    // decimal separator produced by FormatParaMoeda must match it.
                                    model.ValorBruto = Convert.ToDecimal(Moeda.FormatParaMoeda(coluna[12]));
                                    model.ValorLiquido = Convert.ToDecimal(Moeda.FormatParaMoeda(coluna[13]));
                                    model.ValorPago = model.ValorLiquido;
                                    // Example: gross 50.00 and net 47.25 give TaxaADM 2.75.
                                    model.TaxaADM = model.ValorBruto - model.ValorLiquido;
                                    dados.Add(model);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            return dados;
        }

        public GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel> ImportarConciliadorBR(string dataInicio, string dataFim, long administradoraId, Models.Seguranca.Usuario usuario)
        {
            GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel> resultado = new GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel>();
            resultado.Result = new ConciliacaoFinanceiraArquivoRetornoViewModel();

            try
            {
                var dados = new List<ConciliacaoFinanceiraArquivoViewModel>();

                DateTime inicio = Convert.ToDateTime(dataInicio);
                DateTime fim = Convert.ToDateTime(dataFim);

                // Accepts an integration for the user's establishment or a company-wide one (null
                // establishment). With no ordering, FirstOrDefault takes whichever matches first
                // when both exist.
                Integracao integracao = context.Integracao.FirstOrDefault(w => w.EmpresaID == usuario.EmpresaID && w.Tipo == (short)Enumerador.Configuracao.IntegracaoTipo.ConciliadorBR && (w.EstabelecimentoID == usuario.EstabelecimentoID || w.EstabelecimentoID == null));
                if (integracao == null)
                {
                    resultado.Message = "Cadastro de integração do conciliador BR não encontrado";
                    return resultado;
                }

                string login = Cryptography.Decodificar(integracao.Usuario);
                string senha = Cryptography.Decodificar(integracao.Senha);

                List<int> administradoras = new List<int>();
                // An administradoraId of 0 means no filter, so the list stays empty and the
                // service is queried without administrator codes.
                if (administradoraId != 0)
                {
                    Pessoa administradora = context.Pessoa.FirstOrDefault(f => f.ID == administradoraId && f.EmpresaID == usuario.EmpresaID);
                    if (administradora != null)
                    {
                        if (administradora.Administradora.HasValue)
                        {
                            if (administradora.Administradora.Value)
                            {
                                // Only a person flagged as an administrator contributes its linked
                                // codes. An unknown ID or an unflagged person leaves the list
                                // empty, just as 0 does.
                                administradoras = administradora.PessoaAdministradora.Select(s => s.Administradora).ToList();
                            }
                        }
                    }
                }

                ConciliadorBRService service = new ConciliadorBRService();

                // Zero or one code goes out in a single query series. Two or more codes are
                // queried one at a time in the else branch.
                if (administradoras.Count < 2)
                {

                    int pagina = 1;
                    GenericResult<ConciliadorBRViewModel> result = service.GetPagamentos(senha, login, inicio, fim, pagina, administradoras);
                    if (result.Success)
                    {
                        List<ConciliadorBRRecebimentoViewModel> retorno = result.Result.recebimentos;
                        ImportarConciliadorBRDados(retorno, ref dados);
                        // Page 1 is fetched first to learn nrTotalPagina; the loop then requests
                        // the remaining pages. With nrTotalPagina 3, pages 2 and 3 follow.
                        pagina++;

                        for (; pagina <= result.Result.nrTotalPagina; pagina++)
                        {
                            GenericResult<ConciliadorBRViewModel> resultadoPagina = service.GetPagamentos(senha, login, inicio, fim, pagina, administradoras);
                            // A failed later page is skipped, so its rows are missing while
                            // Success stays true.
                            if (resultadoPagina.Success)
                            {
                                ImportarConciliadorBRDados(resultadoPagina.Result.recebimentos, ref dados);
                            }
                        }

                        resultado.Result.Pagamentos.AddRange(dados);
                        resultado.Success = true;
                    }
                    else
                    {
                        resultado.Message = result.Message;
                    }
                }
                else
                {
                    foreach (int administradoraConsultaId in administradoras)
                    {
                        // dados is reset for each code so that each code's rows are added to
                        // Pagamentos exactly once.
                        dados = new List<ConciliacaoFinanceiraArquivoViewModel>();
                        List<int> administradoraId1 = new List<int>();
                        administradoraId1.Add(administradoraConsultaId);
                        int pagina = 1;
                        GenericResult<ConciliadorBRViewModel> result = service.GetPagamentos(senha, login, inicio, fim, pagina, administradoraId1);
                        if (result.Success)
                        {
                            List<ConciliadorBRRecebimentoViewModel> retorno = result.Result.recebimentos;
                            ImportarConciliadorBRDados(retorno, ref dados);
                            pagina++;

                            for (; pagina <= result.Result.nrTotalPagina; pagina++)
                            {
                                GenericResult<ConciliadorBRViewModel> resultadoPagina = service.GetPagamentos(senha, login, inicio, fim, pagina, administradoraId1);
                                if (resultadoPagina.Success)
                                {
                                    ImportarConciliadorBRDados(resultadoPagina.Result.recebimentos, ref dados);
                                }
                            }

                            resultado.Result.Pagamentos.AddRange(dados);
                            // Success is never set back to false, so one code that succeeds is
                            // enough for overall success. Message keeps the last failure and can
                            // be filled even when Success is true.
                            resultado.Success = true;
                        }
                        else
                        {
                            resultado.Message = result.Message;
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                resultado.Message = InnerException.Exception(erro);
            }
            return resultado;
        }

        /// <summary>
        /// Appends to the caller's list instead of replacing it, which lets ImportarConciliadorBR
        /// gather several pages into one list.
        /// </summary>
        public void ImportarConciliadorBRDados(List<ConciliadorBRRecebimentoViewModel> pagamentos, ref List<ConciliacaoFinanceiraArquivoViewModel> dados)
        {
            // Only receipts with status 2 are mapped; every other status is skipped.
            foreach (ConciliadorBRRecebimentoViewModel item in pagamentos.Where(w => w.status == 2))
            {
                ConciliacaoFinanceiraArquivoViewModel model = new ConciliacaoFinanceiraArquivoViewModel();
                model.Autorizacao = item.autorizacao;
                model.NSU = item.nsu.ToString();
                model.Bandeira = item.produto_desc;
                // The installment key has no field of its own and is kept as text in Observacao.
                if (item.chaveParcela.HasValue) { model.Observacao = item.chaveParcela.Value.ToString(); }
                model.ValorBruto = item.valor;
                model.TaxaADM = item.valorTaxaAdministracao;
                model.TaxaAntecipacao = item.valorTaxaAntecipacao;
                // Net and paid amounts both come from valorPago, while the administration and
                // anticipation fees are kept apart instead of being derived from the difference.
                model.ValorLiquido = item.valorPago;
                model.ValorPago = item.valorPago;
                model.DataVenda = item.data_venda;
                model.DataPrevista = item.datacredito;
                model.DataCredito = item.datacredito;
                model.Parcela = (byte)item.Parcela;
                // Any description containing "Crédito" is classed as credit and everything else as
                // debit. A null produto_desc throws here, and the exception reaches the caller's
                // catch.
                model.Natureza = item.produto_desc.Contains("Crédito") ? "Crédito" : "Débito";
                dados.Add(model);
            }
        }
    }
}
