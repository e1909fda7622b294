/*
 * Turns card-sale settlement files, bank return files and two remote payment services into lists
 * of ConciliacaoFinanceiraArquivoViewModel entries for financial reconciliation, as one part of
 * the ConciliacaoFinanceiraRepository class. The file importers share one pattern: they return an
 * empty list when the path does not exist, read every line, skip a fixed number of header lines,
 * split on semicolons and map fixed column positions, usually stripping quotes and currency marks
 * before converting with the current culture. ImportarArquivoBoletoRetorno hands the file to
 * Boleto2Net instead, and ImportarAsaas and ImportarBoaVista query services with credentials
 * decrypted from records read through the inherited context. The methods share no state besides
 * that context, so they can be called in any order. Only ImportarBoaVista wraps its output in a
 * GenericResult, which splits it into payments and adjustments and reports failures as a message.
 */
using Boleto2Net;
using Infra;
using Infra.Resource;
using Infra.Security;
using Integration.Conciliador;
using Models.Configuracao;
using Models.Financeiro;
using Models.Seguranca;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ViewModels.Financeiro;
using ViewModels.Integration;
using Models;

namespace Repository.Financeiro
{
    public partial class ConciliacaoFinanceiraRepository : GenericRepository<ConciliacaoFinanceira>
    {
        /// <summary>
        /// Builds one entry per data row of a semicolon file. There is no try block here, so a row
        /// that fails to convert throws out of the method and no partial list is returned to the
        /// caller.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoStone(string caminho, string dataPagamento)
        {
            var listaArquivo = new List<ConciliacaoFinanceiraArquivoViewModel>();
            // A missing path is not treated as an error. The method then returns the empty list.
            if (System.IO.File.Exists(caminho))
            {
                int contadorCabecalho = 0;
                // ReadAllLines loads the whole file into memory before the loop starts, so very
                // large files are held in full.
                foreach (string linha in System.IO.File.ReadAllLines(caminho))
                {
                    contadorCabecalho++;
                    // Only the first line, the header, is skipped.
                    if (contadorCabecalho > 1)
                    {
                        if (!string.IsNullOrEmpty(linha))
                        {
                            // A plain Split is used, so a quoted field that contains a semicolon
                            // is cut in two and every later column index shifts by one.
                            var colunas = linha.Split(';');
                            // Split always returns at least one element, so this test always
                            // passes. A short row instead fails with an index error at the first
                            // column that is missing.
                            if (colunas.Any())
                            {
                                // Dates come from columns 4 and 5, and the gross amount and both
                                // fees from columns 12, 14 and 15, all parsed with the current
                                // culture. The net is derived instead of read: a gross of 100.00
                                // with an ADM fee of 2.00 and an advance fee of 1.50 gives 100.00
                                // - 2.00 - 1.50 = 96.50, and ValorPago copies it. Plano is a byte,
                                // so a value above 255 throws.
                                ConciliacaoFinanceiraArquivoViewModel item = new ConciliacaoFinanceiraArquivoViewModel();
                                //Data Venda
                                item.DataVenda = Convert.ToDateTime(colunas[4].Replace("\"", ""));

                                //Data Credito
                                item.DataCredito = Convert.ToDateTime(colunas[5].Replace("\"", ""));

                                //Data Prevista
                                item.DataPrevista = item.DataCredito;

                                //Autorização
                                item.Autorizacao = colunas[0].Replace("\"", "");

                                //Bandeira
                                item.Bandeira = colunas[9].Replace("\"", "");

                                //Parcela
                                item.Parcela = 1;

                                //Plano
                                item.Plano = Convert.ToByte(colunas[8].Replace("\"", ""));

                                //Numero cartao
                                item.NumeroCartao = colunas[11].Replace("\"", "");

                                //Valor Bruto
                                item.ValorBruto = Convert.ToDecimal(colunas[12].Replace("\"", ""));

                                //Taxa antecipação
                                item.TaxaAntecipacao = Convert.ToDecimal(colunas[14].Replace("\"", ""));

                                //Taxa ADM
                                item.TaxaADM = Convert.ToDecimal(colunas[15].Replace("\"", ""));

                                //Valor Liquido
                                item.ValorLiquido = item.ValorBruto - item.TaxaADM - item.TaxaAntecipacao;

                                //Valor Pago
                                item.ValorPago = item.ValorLiquido;

                                //Natureza
                                item.Natureza = colunas[6].Replace("\"", "");

                                //NSU
                                if (!string.IsNullOrEmpty(colunas[10]))
                                {
                                    // An NSU of "0" is treated as absent, so the NSU stays unset.
                                    // A value still wrapped in quotes, like "\"0\"", does not
                                    // match this test and is kept.
                                    if (colunas[10].ToString() != "0")
                                    {
                                        item.NSU = colunas[10].Replace("\"", "");
                                    }
                                }

                                // Each row is added as read. There is no check for repeated
                                // authorizations here, unlike ImportarArquivoGetNet.
                                listaArquivo.Add(item);
                            }
                        }
                    }
                }

            }
            // The caller gets the list in file order.
            return listaArquivo;
        }

        /// <summary>
        /// The credit date of every entry is the dataPagamento argument, not a value from the file,
        /// so all rows share one credit date. A bad row throws out of the method, because there is
        /// no try block.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoGetNet(string caminho, string dataPagamento)
        {
            var listaArquivo = new List<ConciliacaoFinanceiraArquivoViewModel>();
            if (System.IO.File.Exists(caminho))
            {
                // The counter includes blank lines, so blank lines inside the first twelve still
                // count toward the header.
                int contadorCabecalho = 0;
                foreach (string linha in System.IO.File.ReadAllLines(caminho))
                {
                    contadorCabecalho++;
                    // The first twelve lines are report header and are skipped.
                    if (contadorCabecalho > 12)
                    {
                        if (!string.IsNullOrEmpty(linha))
                        {
                            var colunas = linha.Split(';');
                            if (colunas.Any())
                            {
                                // The sale date is parsed before the authorization check. A bad
                                // date on a reversal row therefore throws before that row can
                                // cancel its sale.
                                ConciliacaoFinanceiraArquivoViewModel model = new ConciliacaoFinanceiraArquivoViewModel();
                                //Data Venda
                                model.DataVenda = Convert.ToDateTime(colunas[2].Replace("\"", ""));

                                //Data Credito
                                model.DataCredito = Convert.ToDateTime(dataPagamento);

                                //Data Prevista
                                model.DataPrevista = model.DataCredito;

                                //Autorização
                                model.Autorizacao = colunas[6].Replace("\"", "");

                                // A second row with the same authorization removes the first one
                                // and is not added itself. The pair cancels out, so a sale
                                // followed by its reversal leaves nothing. A third row with that
                                // authorization is added again as new.
                                var itemFindAutorizacao = listaArquivo.FirstOrDefault(f => f.Autorizacao == model.Autorizacao);
                                // The match is made only against rows still in the list, so the
                                // file order decides the pairing. For authorizations A, A, A the
                                // list ends with one A, which is the third row.
                                if (itemFindAutorizacao != null)
                                {
                                    // Remove takes out that exact object, which is the first entry
                                    // with the authorization. The current row's card, amount and
                                    // fee columns are never read on this path.
                                    listaArquivo.Remove(itemFindAutorizacao);
                                }
                                else
                                {
                                    //Bandeira
                                    model.Bandeira = colunas[1].Replace("\"", "");
                                    //Parcela
                                    model.Parcela = 1;

                                    //Plano
                                    model.Plano = 1;

                                    //Numero cartao
                                    model.NumeroCartao = colunas[5].Replace("\"", "");

                                    //Valor Bruto
                                    model.ValorBruto = Convert.ToDecimal(colunas[11].Replace("\"", "").Replace("R$", ""));

                                    //Taxa ADM
                                    model.TaxaADM = Convert.ToDecimal(colunas[15].Replace("\"", "").Replace("R$", "").Replace("-", ""));

                                    //Valor Liquido
                                    model.ValorLiquido = model.ValorBruto - model.TaxaADM;

                                    //Valor Pago
                                    model.ValorPago = model.ValorLiquido;

                                    // The fee has its minus sign and "R$" stripped before parsing.
                                    // A gross of 50,00 and a fee of "-R$ 1,25" give a net of 50,00
                                    // - 1,25 = 48,75.
                                    listaArquivo.Add(model);
                                }
                            }
                        }
                    }
                }

            }
            return listaArquivo;
        }

        /// <summary>
        /// This variant takes no payment date. The credit date comes from column 2 of each row, and
        /// each row is wrapped in its own try so one bad row does not stop the import.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoGetNetModelo2(string caminho)
        {
            var listaArquivo = new List<ConciliacaoFinanceiraArquivoViewModel>();
            if (System.IO.File.Exists(caminho))
            {
                int contadorCabecalho = 0;
                foreach (string linha in System.IO.File.ReadAllLines(caminho))
                {
                    contadorCabecalho++;
                    // The first two lines are headers.
                    if (contadorCabecalho > 2)
                    {
                        if (!string.IsNullOrEmpty(linha))
                        {
                            // Any row that fails to parse, such as a bad date, number or short
                            // line, is dropped silently and the loop goes on.
                            try
                            {
                                // An index error from a short row lands in the catch below and
                                // drops only that row.
                                var colunas = linha.Split(';');
                                if (colunas.Any())
                                {
                                    // The comparison is exact and case-sensitive, so a label that
                                    // differs in accents or spacing is treated as a transaction.
                                    var statusTransacao = colunas[5].Replace("\"", "");

                                    // Summary lines for balance, settled value and rent are not
                                    // transactions, so they are skipped.
                                    if (statusTransacao == "Saldo até o vencimento" || statusTransacao == "Valor Liquidado (R$)" || statusTransacao == "Aluguel")
                                    {
                                        continue;
                                    }

                                    // Column 6 is both the gate for keeping a row and the place
                                    // where the cancellation text is searched.
                                    var cancelamento = colunas[6].Replace("\"", "");

                                    // Rows with an empty column 6 are skipped. This makes the
                                    // later empty check always true.
                                    if (string.IsNullOrEmpty(cancelamento))
                                    {
                                        continue;
                                    }
                                    // The whole entry is built before the cancellation test. A
                                    // cancellation row whose amounts or dates fail to parse is
                                    // dropped by the catch and removes nothing, so its sale stays
                                    // in the list.
                                    var modelDevolucao = new ConciliacaoFinanceiraArquivoViewModel();
                                    // The sale date comes from column 13 and the credit date from
                                    // column 2. The prevista date copies the credit date.
                                    modelDevolucao.DataVenda = Convert.ToDateTime(colunas[13].Replace("\"", ""));
                                    modelDevolucao.DataCredito = Convert.ToDateTime(colunas[2].Replace("\"", ""));
                                    modelDevolucao.DataPrevista = modelDevolucao.DataCredito;
                                    modelDevolucao.Autorizacao = colunas[10].Replace("\"", "");
                                    modelDevolucao.Bandeira = colunas[4].Replace("\"", "");
                                    // The instalment number is read as a byte, so "0" is kept as 0
                                    // here, unlike in ImportarArquivoCielo.
                                    modelDevolucao.Parcela = Convert.ToByte(colunas[7].Replace("\"", ""));
                                    modelDevolucao.Plano = 1;
                                    modelDevolucao.NumeroCartao = colunas[9].Replace("\"", "");
                                    // This handles values written with a dot as the decimal mark
                                    // and commas between thousands. It strips the commas and swaps
                                    // the dot for a comma, so "1,234.56" becomes "1234,56". This
                                    // assumes a culture whose decimal separator is a comma.
                                    modelDevolucao.ValorBruto = Convert.ToDecimal(colunas[14].Replace("\"", "").Replace(",", "").Replace(".", ","));
                                    // The minus sign is stripped so the fee is held as a positive
                                    // number that is subtracted below.
                                    modelDevolucao.TaxaADM = Convert.ToDecimal(colunas[16].Replace("\"", "").Replace(",", "").Replace(".", ",").Replace("-", ""));
                                    // Worked through both conversions, a gross of "1,234.56" and a
                                    // fee of "-12.34" become 1234,56 and 12,34, which gives a net
                                    // of 1222,22.
                                    modelDevolucao.ValorLiquido = modelDevolucao.ValorBruto - modelDevolucao.TaxaADM;
                                    // The paid value is the derived net. It is not a column of the
                                    // file.
                                    modelDevolucao.ValorPago = modelDevolucao.ValorLiquido;

                                    // A cancellation row removes the first earlier row with the
                                    // same authorization and is never added itself. A cancellation
                                    // that appears before its sale removes nothing, so the sale is
                                    // kept.
                                    if (!string.IsNullOrEmpty(cancelamento))
                                    {
                                        // Contains is an ordinal, case-sensitive search, so any
                                        // column 6 text that includes "Cancelamento" counts, and
                                        // "cancelamento" does not.
                                        if (cancelamento.Contains("Cancelamento"))
                                        {
                                            // The match uses only the authorization. If several
                                            // instalments share it, each cancellation row removes
                                            // only the first one still in the list.
                                            var itemDevolvido = listaArquivo.FirstOrDefault(f => f.Autorizacao == modelDevolucao.Autorizacao);
                                            if (itemDevolvido != null)
                                            {
                                                listaArquivo.Remove(itemDevolvido);
                                            }
                                            continue;
                                        }
                                    }
                                    // Every row that passed the filters and is not a cancellation
                                    // is added, including rows whose authorization is already
                                    // present.
                                    listaArquivo.Add(modelDevolucao);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
            }
            return listaArquivo;
        }

        /// <summary>
        /// Asks the service for the charges paid on one day and returns the received ones. Nothing
        /// is read from a file. Exceptions from the account lookup, the date parse or the service
        /// call are not caught here.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarAsaas(int agenteCobradorId, string dataPagamento)
        {
            var listaArquivo = new List<ConciliacaoFinanceiraArquivoViewModel>();

            // The credentials object selects the operation type, the operator and the key that the
            // CobrancaService built below will use.
            Cobranca.Domain.Credenciais credenciais = new Cobranca.Domain.Credenciais();
            credenciais.tipo = Cobranca.Enum.Tipo.Baixar;
            // The account is looked up by id alone, with no company filter. Its stored token is
            // decrypted before use.
            var contaFinanceiraAgenteCobrador = context.ContaFinanceiraAgenteCobrador.FirstOrDefault(f => f.ID == agenteCobradorId);
            // This throws if no account matches the id.
            credenciais.chave = Cryptography.Decodificar(contaFinanceiraAgenteCobrador.Token);
            credenciais.operadora = Cobranca.Enum.Operadora.Asaas;
            Cobranca.Service.CobrancaService cobrancaService = new Cobranca.Service.CobrancaService(credenciais);
            // Convert.ToDateTime uses the current culture, so the caller's date text must match
            // it. The time part is dropped when the filter is formatted.
            var datConvert = Convert.ToDateTime(dataPagamento);
            // The bracketed filter keys are URL-encoded. The same date is used for both bounds, so
            // only payments made on that one day are requested.
            string filtro = String.Format("paymentDate%5Bge%5D={0}&paymentDate%5Ble%5D={1}", datConvert.ToString("yyyy-MM-dd"), datConvert.ToString("yyyy-MM-dd"));
            // The filter string is passed as built, so its keys and yyyy-MM-dd dates must match
            // what the service expects.
            var listaAsaas = cobrancaService.CobrarBoletoListar(filtro, true);
            // Only charges with status RECEIVED become entries. Result is read without checking
            // for success.
            foreach (var item in listaAsaas.Result.Where(w => w.status == "RECEIVED"))
            {
                // The amounts are taken from the service as they are and not recomputed, so
                // TaxaADM and ValorLiquido need not add up to ValorBruto. Bandeira, Plano and
                // NumeroCartao are left unset.
                var itemAdd = new ConciliacaoFinanceiraArquivoViewModel();
                itemAdd.PessoaNome = item.clienteNome;

                itemAdd.PessoaCodigoIntegracao = item.clienteChave;

                itemAdd.PessoaDocumento = item.clienteDocumento;

                itemAdd.Observacao = item.descricao;

                // The service's own charge id becomes the authorization used for matching.
                itemAdd.Autorizacao = item.id;

                itemAdd.ValorBruto = item.valor;

                //Taxas 
                itemAdd.TaxaADM = item.valor_taxa;

                // ValorLiquido and ValorPago both receive valor_liquido.
                itemAdd.ValorLiquido = item.valor_liquido;

                //Valor Pago 
                itemAdd.ValorPago = item.valor_liquido;

                //Data Venda
                itemAdd.DataVenda = item.dataEmissao;

                //Data Prevista
                itemAdd.DataPrevista = item.dataVencimento;

                //Data Credito
                itemAdd.DataCredito = item.dataRecebimento;

                // Charges are always treated as single instalments.
                itemAdd.Parcela = 1;

                listaArquivo.Add(itemAdd);
            }

            // An empty list means that no charge in the response had status RECEIVED.
            return listaArquivo;
        }

        /// <summary>
        /// Reads a bank return file through Boleto2Net, using the bank of the chosen collection
        /// account, and keeps only occurrence code "06". The tipo argument picks both the file
        /// layout and which amount counts as gross.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoBoletoRetorno(int agenteCobradorId, string caminho, Boleto2Net.TipoArquivo tipo)
        {
            var listaArquivo = new List<ConciliacaoFinanceiraArquivoViewModel>();
            // Nothing is looked up or parsed when the path does not exist, so a bad account id
            // goes unnoticed in that case.
            if (System.IO.File.Exists(caminho))
            {
                // The account is needed twice: its bank code picks the parser, and its Cedente is
                // later stripped from each bank's own number.
                var contaFinanceiraAgenteCobrador = context.ContaFinanceiraAgenteCobrador.FirstOrDefault(f => f.ID == agenteCobradorId);
                Boleto2Net.Boletos boletos = new Boleto2Net.Boletos();
                // The bank code must parse as an integer, and Boleto2Net must know that bank. If
                // the account id is not found, this line throws a null reference exception.
                var bancoLong = Convert.ToInt32(contaFinanceiraAgenteCobrador.ContaFinanceira.Banco.Codigo);
                boletos.Banco = Boleto2Net.Banco.Instancia(bancoLong);

                // The Banco of the first Boletos object only configures this reader. That object
                // is replaced by the one the reader returns.
                var arquivoRetorno = new Boleto2Net.ArquivoRetorno(boletos.Banco, tipo, false);

                // The using block closes the file as soon as it has been read. FileMode.Open
                // throws if the file was removed after the existence check.
                using (System.IO.FileStream fsArquivoRetorno = new System.IO.FileStream(caminho, System.IO.FileMode.Open))
                {
                    boletos = arquivoRetorno.LerArquivoRetorno(fsArquivoRetorno);
                }


                // For CNAB240 and CNAB400 the gross is ValorTitulo; other types use
                // ValorPagoCredito. Fines and daily interest are added and fees subtracted: a
                // title of 100.00 with 2.50 in fees, 1.00 in fine and 0.30 in interest gives
                // 100.00 - 2.50 + 1.30 = 98.80.
                foreach (Boleto2Net.Boleto boleto in boletos)
                {
                    // Replace removes every occurrence of the Cedente, not just a prefix. With
                    // Cedente "123" and own number "1230000456", the text becomes "0000456" and
                    // then "456" after the zeros are trimmed.
                    var itemAdd = new ConciliacaoFinanceiraArquivoViewModel();

                    //Data Venda
                    itemAdd.DataVenda = boleto.DataProcessamento;

                    //Data Credito
                    itemAdd.DataCredito = boleto.DataCredito;

                    //Data Prevista
                    itemAdd.DataPrevista = boleto.DataVencimento;

                    //Nosso numero
                    string nosso = boleto.NossoNumero.Replace(contaFinanceiraAgenteCobrador.Cedente, "");
                    // The cedente code is removed from the bank's own number, and then the leading
                    // zeros are trimmed. This lets it match the authorization stored for the
                    // receivable. A number made only of zeros becomes an empty string.
                    itemAdd.Autorizacao = nosso.TrimStart(new char[] { '0' });

                    //Bandeira
                    itemAdd.Bandeira = "";

                    //Parcela
                    itemAdd.Parcela = 1;

                    //Plano
                    itemAdd.Plano = 1;

                    //Numero cartao
                    itemAdd.NumeroCartao = "";

                    //Valor Bruto
                    if (boleto.ValorPago > 0)
                    {
                        itemAdd.ValorBruto = boleto.ValorTitulo;
                    }

                    //Valor Bruto
                    itemAdd.ValorBruto = (tipo == TipoArquivo.CNAB240) || (tipo == TipoArquivo.CNAB400) ? boleto.ValorTitulo : boleto.ValorPagoCredito;

                    //Valor Acrescimo
                    itemAdd.ValorAcrescimo = boleto.ValorMulta + boleto.ValorJurosDia;

                    //Taxa ADM
                    itemAdd.TaxaADM = boleto.ValorTarifas;

                    //Valor Liquido
                    itemAdd.ValorLiquido = itemAdd.ValorBruto - itemAdd.TaxaADM + itemAdd.ValorAcrescimo;

                    //Valor Pago
                    itemAdd.ValorPago = itemAdd.ValorLiquido;

                    //Natureza
                    itemAdd.Natureza = "Crédito";

                    // Only occurrence code "06" is kept, and only for CNAB240 and CNAB400 files.
                    // Every other occurrence, and every other file type, is read but dropped.
                    if (tipo == TipoArquivo.CNAB400 && boleto.CodigoOcorrencia.Equals("06"))
                    {
                        // The occurrence code is compared as exact text, so "6" without the
                        // leading zero does not match. A null code throws.
                        listaArquivo.Add(itemAdd);
                    }
                    else if (tipo == TipoArquivo.CNAB240 && boleto.CodigoOcorrencia.Equals("06"))
                    {
                        // This branch has the same test as the one above but for CNAB240, so both
                        // layouts keep the same code.
                        listaArquivo.Add(itemAdd);
                    }
                }
            }
            // The list holds the kept titles in the order Boleto2Net returned them.
            return listaArquivo;
        }

        /// <summary>
        /// The credit date comes from the dataPagamento argument. Each row is parsed inside its own
        /// try, so a bad row is dropped and the rest are still read.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoRede(string caminho, string dataPagamento)
        {
            var listaArquivo = new List<ConciliacaoFinanceiraArquivoViewModel>();
            if (System.IO.File.Exists(caminho))
            {
                int contadorCabecalho = 0;
                foreach (string linha in System.IO.File.ReadAllLines(caminho))
                {
                    contadorCabecalho++;
                    // Only one header line is skipped.
                    if (contadorCabecalho > 1)
                    {
                        if (!string.IsNullOrEmpty(linha))
                        {
                            var colunas = linha.Split(';');
                            if (colunas.Any())
                            {
                                // Rows that fail to parse are skipped without notice.
                                try
                                {
                                    // Unlike ImportarArquivoStone, the net and the fee are both
                                    // read from columns 7 and 6 and not derived. ValorBruto minus
                                    // TaxaADM therefore need not equal ValorLiquido. When column 7
                                    // is empty, ValorLiquido keeps whatever value the new model
                                    // starts with, and ValorPago copies that.
                                    ConciliacaoFinanceiraArquivoViewModel item = new ConciliacaoFinanceiraArquivoViewModel();
                                    //Data Venda
                                    item.DataVenda = Convert.ToDateTime(colunas[1].Replace("\"", ""));

                                    //Data Credito
                                    item.DataCredito = Convert.ToDateTime(dataPagamento);

                                    //Data Prevista
                                    item.DataPrevista = item.DataCredito;

                                    //Autorização
                                    item.Autorizacao = colunas[13].Replace("\"", "");

                                    //Bandeira
                                    item.Bandeira = colunas[21].Replace("\"", "");

                                    //Parcela
                                    item.Parcela = Convert.ToByte(colunas[23].Replace("\"", ""));

                                    //Plano
                                    item.Plano = 0;

                                    //Numero cartao
                                    item.NumeroCartao = colunas[17].Replace("\"", "");

                                    //Valor Bruto
                                    item.ValorBruto = Convert.ToDecimal(colunas[3].Replace("\"", ""));

                                    //Valor Liquido
                                    if (!string.IsNullOrEmpty(colunas[7]))
                                    {
                                        item.ValorLiquido = Convert.ToDecimal(colunas[7].Replace("\"", ""));
                                    }

                                    //Taxa ADM
                                    item.TaxaADM = Convert.ToDecimal(colunas[6].Replace("\"", ""));

                                    //Valor Pago
                                    item.ValorPago = item.ValorLiquido;

                                    //Natureza
                                    item.Natureza = colunas[20].Replace("\"", "");

                                    //NSU
                                    if (!string.IsNullOrEmpty(colunas[10]))
                                    {
                                        // This applies the same rule as ImportarArquivoStone: the
                                        // test runs on the raw column, before the quotes are
                                        // removed.
                                        if (colunas[10].ToString() != "0")
                                        {
                                            item.NSU = colunas[10].Replace("\"", "");
                                        }
                                    }

                                    // An entry is added only after every column it uses has
                                    // converted, because any failure jumps to the catch first.
                                    listaArquivo.Add(item);
                                }
                                catch { }
                            }
                        }
                    }
                }

            }
            return listaArquivo;
        }

        /// <summary>
        /// The credit date is read from column 0 of each row. Several columns sit one place lower
        /// than in ImportarArquivoRede: authorization 12, card 16, gross 2, fee 5, net 6, NSU 9.
        /// There is no row-level try, so a bad row aborts the import.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoRedeModelo2(string caminho)
        {
            var listaArquivo = new List<ConciliacaoFinanceiraArquivoViewModel>();
            if (System.IO.File.Exists(caminho))
            {
                int contadorCabecalho = 0;
                foreach (string linha in System.IO.File.ReadAllLines(caminho))
                {
                    contadorCabecalho++;
                    if (contadorCabecalho > 1)
                    {
                        if (!string.IsNullOrEmpty(linha))
                        {
                            var colunas = linha.Split(';');
                            if (colunas.Any())
                            {
                                // The dates, the authorization and the card brand are parsed
                                // before the instalment fallback, so a failure there is not
                                // caught.
                                ConciliacaoFinanceiraArquivoViewModel item = new ConciliacaoFinanceiraArquivoViewModel();
                                //Data Venda
                                item.DataVenda = Convert.ToDateTime(colunas[1].Replace("\"", ""));

                                //Data Credito
                                item.DataCredito = Convert.ToDateTime(colunas[0].Replace("\"", ""));

                                //Data Prevista
                                item.DataPrevista = item.DataCredito;

                                //Autorização
                                item.Autorizacao = colunas[12].Replace("\"", "");

                                //Bandeira
                                item.Bandeira = colunas[21].Replace("\"", "");

                                //Parcela
                                try
                                {
                                    // The instalment is tried in column 23, then 22, then 7. An
                                    // index error from a short row is caught the same way as a bad
                                    // number, so the search moves on to the next column.
                                    item.Parcela = Convert.ToByte(colunas[23].Replace("\"", ""));
                                }
                                catch
                                {
                                    try
                                    {
                                        // For example, if column 23 holds text and column 22 holds
                                        // "3", Parcela becomes 3.
                                        item.Parcela = Convert.ToByte(colunas[22].Replace("\"", ""));
                                    }
                                    catch
                                    {
                                        // This is the last option. If it fails too, the exception
                                        // leaves the method.
                                        item.Parcela = Convert.ToByte(colunas[7].Replace("\"", ""));
                                    }
                                }

                                //Plano
                                item.Plano = 0;

                                //Numero cartao
                                item.NumeroCartao = colunas[16].Replace("\"", "");

                                //Valor Bruto
                                item.ValorBruto = Convert.ToDecimal(colunas[2].Replace("\"", ""));

                                //Valor Liquido
                                item.ValorLiquido = Convert.ToDecimal(colunas[6].Replace("\"", ""));

                                //Taxa ADM
                                item.TaxaADM = Convert.ToDecimal(colunas[5].Replace("\"", ""));

                                //Valor Pago
                                item.ValorPago = item.ValorLiquido;

                                //Natureza
                                item.Natureza = colunas[20].Replace("\"", "");

                                //NSU
                                if (!string.IsNullOrEmpty(colunas[9]))
                                {
                                    // A zero NSU is treated as absent, as in ImportarArquivoRede,
                                    // but here it is read from column 9.
                                    if (colunas[9].ToString() != "0")
                                    {
                                        item.NSU = colunas[9].Replace("\"", "");
                                    }
                                }

                                // Rows with the same authorization are all kept. No cancellation
                                // handling happens in this variant.
                                listaArquivo.Add(item);
                            }
                        }
                    }
                }

            }
            return listaArquivo;
        }

        /// <summary>
        /// Reads rows after four header lines with no quote stripping. The gross and net are read,
        /// the ADM fee is derived, and each row is guarded by its own try.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoCielo(string caminho)
        {
            var listaArquivo = new List<ConciliacaoFinanceiraArquivoViewModel>();
            if (System.IO.File.Exists(caminho))
            {
                int contadorCabecalho = 0;

                foreach (string linha in System.IO.File.ReadAllLines(caminho))
                {
                    contadorCabecalho++;
                    // The first four lines are header. Empty rows are cut off by the test on
                    // column 0 below, not by a check on the whole line.
                    if (contadorCabecalho > 4)
                    {
                        // The try also covers blank lines. They split into one empty column, so
                        // they are skipped by the column 0 test below.
                        try
                        {
                            // Columns are used without trimming or quote removal, so the file must
                            // hold bare values.
                            var colunas = linha.Split(';');
                            if (colunas.Any())
                            {
                                if (string.IsNullOrEmpty(colunas[0].ToString()))
                                {
                                    continue;
                                }

                                // Dates from columns 10 and 11 are parsed with the current culture
                                // before any amount is read.
                                var item = new ConciliacaoFinanceiraArquivoViewModel();

                                //Data Credito
                                item.DataCredito = Convert.ToDateTime(colunas[10]);

                                //Data Prevista
                                item.DataPrevista = item.DataCredito;

                                // The store comes from column 9 and the network from column 2.
                                // Both are copied as raw text.
                                item.Loja = colunas[9];

                                item.Rede = colunas[2];

                                //Bandeira
                                item.Bandeira = colunas[12];

                                //Data Venda
                                item.DataVenda = Convert.ToDateTime(colunas[11]);

                                // The NSU is copied as it is, so a "0" here is kept, unlike in
                                // ImportarArquivoStone.
                                item.NSU = colunas[20];

                                item.Autorizacao = colunas[19];

                                item.NumeroCartao = colunas[16];

                                // An instalment or plan of 0 means a single payment, so it is
                                // stored as 1.
                                item.Parcela = Convert.ToByte(colunas[14]);
                                if (item.Parcela == 0)
                                {
                                    item.Parcela = 1;
                                }

                                // Both Parcela and Plano are bytes, so values above 255 throw and
                                // the row is dropped.
                                item.Plano = Convert.ToByte(colunas[15]);
                                if (item.Plano == 0)
                                {
                                    item.Plano = 1;
                                }

                                // Only "R$ " with its trailing space is removed, so "R$1,00"
                                // without the space fails to parse and the row is dropped.
                                item.ValorBruto = Convert.ToDecimal(colunas[21].Replace("R$ ", ""));

                                item.ValorLiquido = Convert.ToDecimal(colunas[22].Replace("R$ ", ""));

                                // The fee is worked out as the difference between gross and net.
                                // Example: 100.00 - 97.00 = 3.00.
                                item.TaxaADM = item.ValorBruto - item.ValorLiquido;

                                // The advance fee is stored separately. It is not subtracted
                                // again, so ValorPago equals the net read from the file.
                                item.TaxaAntecipacao = Convert.ToDecimal(colunas[31].Replace("R$ ", ""));

                                item.ValorPago = item.ValorLiquido;

                                // Situacao holds the same column 0 text that decides whether the
                                // row is skipped.
                                item.Situacao = colunas[0];

                                item.Natureza = colunas[1];

                                // Every parsed row is added, with no dedup by authorization.
                                listaArquivo.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }

            }
            return listaArquivo;
        }

        /// <summary>
        /// The credit date comes from the argument. Brand and card number are fixed placeholder
        /// texts, and each amount goes through Moeda.FormatParaMoeda before Convert.ToDecimal.
        /// There is no try block, so a bad row aborts the import.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoMercadoPago(string caminho, string dataPagamento)
        {
            var listaArquivo = new List<ConciliacaoFinanceiraArquivoViewModel>();
            if (System.IO.File.Exists(caminho))
            {
                int contadorCabecalho = 0;
                foreach (string linha in System.IO.File.ReadAllLines(caminho))
                {
                    contadorCabecalho++;
                    if (contadorCabecalho > 1)
                    {
                        if (!string.IsNullOrEmpty(linha))
                        {
                            var colunas = linha.Split(';');
                            if (colunas.Any())
                            {
                                // The minus sign is stripped from the fee before formatting, so
                                // the fee is held as a positive value and subtracted to give the
                                // net.
                                ConciliacaoFinanceiraArquivoViewModel item = new ConciliacaoFinanceiraArquivoViewModel();
                                //Data Venda
                                item.DataVenda = Convert.ToDateTime(colunas[0].Replace("\"", ""));

                                //Data Credito
                                item.DataCredito = Convert.ToDateTime(dataPagamento);

                                //Data Prevista
                                item.DataPrevista = item.DataCredito;

                                //Autorização
                                item.Autorizacao = colunas[12].Replace("\"", "");

                                //Bandeira
                                item.Bandeira = "NÂO INFORMADO";

                                //Parcela
                                item.Parcela = 1;

                                //Plano
                                item.Plano = 1;

                                //Numero cartao
                                item.NumeroCartao = "NÂO INFORMADO";

                                //Valor Bruto
                                item.ValorBruto = Convert.ToDecimal(Moeda.FormatParaMoeda(colunas[16].Replace("\"", "")));

                                //Taxa ADM
                                item.TaxaADM = Convert.ToDecimal(Moeda.FormatParaMoeda(colunas[17].Replace("\"", "").Replace("-", "")));

                                //Valor Liquido
                                item.ValorLiquido = item.ValorBruto - item.TaxaADM;

                                //Valor Pago
                                item.ValorPago = item.ValorLiquido;

                                //Natureza
                                string paymentMethod = colunas[23].Replace("\"", "");
                                // Every method other than "debit_card" counts as credit.
                                item.Natureza = paymentMethod == "debit_card" ? "Débito" : "Crédito";

                                // The payment method is read from column 23 and only decides
                                // Natureza. Rows with any method are added.
                                listaArquivo.Add(item);
                            }
                        }
                    }
                }

            }
            return listaArquivo;
        }

        /// <summary>
        /// Fetches payments and adjustments for a date range from BoaVistaService, optionally per
        /// administrator, and fills Result.Pagamentos and Result.Ajustes. It reports problems
        /// through Message instead of throwing.
        /// </summary>
        public GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel> ImportarBoaVista(string dataInicio, string dataFim, long administradoraId, Usuario usuario)
        {
            // Result is created up front, so a caller gets a non-null Result object on every
            // return path, including early failures.
            var result = new GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel>();
            result.Result = new ConciliacaoFinanceiraArquivoRetornoViewModel();
            // The date parses, the record lookups and every service call sit inside this try.
            try
            {
                var lista = new List<ConciliacaoFinanceiraArquivoViewModel>();
                // Both dates are parsed with the current culture. A bad date ends in the catch
                // below as a message.
                var dtInicio = Convert.ToDateTime(dataInicio);
                var dtFim = Convert.ToDateTime(dataFim);

                // A record for the establishment, or one with no establishment, is accepted. With
                // FirstOrDefault and no ordering, which one wins is not defined when both exist.
                var integracao = context.Integracao.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (byte)Enumerador.Configuracao.IntegracaoTipo.BoaVista && (f.EstabelecimentoID == usuario.EstabelecimentoID || f.EstabelecimentoID == null));
                if (integracao == null)
                {
                    result.Message = "Cadastro de integração do boa vista não encontrado";
                    return result;
                }
                // The service user and password are stored encrypted and are decrypted for each
                // call of this method.
                var user = Cryptography.Decodificar(integracao.Usuario);
                var senha = Cryptography.Decodificar(integracao.Senha);
                // The establishment's Codigo is sent as the email parameter. A user without a
                // loaded establishment throws, and the catch turns that into a message.
                string email = usuario.Estabelecimento.Codigo;
                List<int> ids = new List<int>();
                // Zero means no administrator filter. The list also stays empty when the person is
                // not found or is not an administrator, and then the query runs unfiltered.
                if (administradoraId != 0)
                {
                    // The person lookup is limited to the user's company, so an id from another
                    // company behaves like zero.
                    var pessoa = context.Pessoa.FirstOrDefault(f => f.ID == administradoraId && f.EmpresaID == usuario.EmpresaID);
                    if (pessoa != null)
                    {
                        if (pessoa.Administradora.HasValue)
                        {
                            if (pessoa.Administradora.Value)
                            {
                                // The administrator ids come from the person's
                                // PessoaAdministradora entries.
                                ids = pessoa.PessoaAdministradora.Select(s => s.Administradora).ToList();
                            }
                        }
                    }
                }
                // One service instance serves every page and every administrator below.
                var boaVistaService = new BoaVistaService();
                // With zero or one administrator id, a single query covers everything. With two or
                // more, each id is queried on its own, and the results are added together.
                if (ids.Count < 2)
                {
                    int pagina = 1;
                    // With an empty list, the service is called without an administrator filter.
                    // With one id, it is filtered to that id.
                    var response = boaVistaService.GetPagamentos(user, senha, email, dtInicio, dtFim, pagina, ids);
                    if (response.Success)
                    {
                        var listaResult = response.Result.pagamentos.pagamentosV9;
                        // lista is passed by ref to ImportarBoaVistaDados, which receives each
                        // page's pagamentosV9 in turn.
                        ImportarBoaVistaDados(listaResult, ref lista);
                        pagina++;
                        // Page 1 gives the total page count. Failed later pages are skipped
                        // silently, so the results can be partial while Success is still true.
                        for (int i = pagina; i <= response.Result.totalPaginas; i++)
                        {
                            // Pages are requested one at a time in order, and each one is a
                            // separate call.
                            var responseResultI = boaVistaService.GetPagamentos(user, senha, email, dtInicio, dtFim, i, ids);
                            if (responseResultI.Success)
                            {
                                var listaResultI = responseResultI.Result.pagamentos.pagamentosV9;
                                ImportarBoaVistaDados(listaResultI, ref lista);
                            }
                        }
                        // Adjustments are paged as the payments are. A failed page discards the
                        // payments already collected and returns only the message.
                        var responseAjustes = boaVistaService.GetAjustes(user, senha, email, dtInicio, dtFim, 1, ids);
                        if (!responseAjustes.Success)
                        {
                            result.Message = responseAjustes.Message;
                            return result;
                        }
                        // BoaVistaAjustes converts each page of ajustesV9, and the result goes
                        // straight into Result.Ajustes.
                        var listaAjustes = BoaVistaAjustes(responseAjustes.Result.ajustes.ajustesV9);
                        result.Result.Ajustes.AddRange(listaAjustes);
                        // The loop starts at 2 because page 1 was already fetched above.
                        for (int i = 2; i <= responseAjustes.Result.totalPaginas; i++)
                        {
                            var responseAjustesI = boaVistaService.GetAjustes(user, senha, email, dtInicio, dtFim, i, ids);
                            if (!responseAjustesI.Success)
                            {
                                result.Message = responseAjustesI.Message;
                                return result;
                            }
                            result.Result.Ajustes.AddRange(BoaVistaAjustes(responseAjustesI.Result.ajustes.ajustesV9));
                        }
                        // Payments are copied into the result only after every adjustment page
                        // succeeded, so an adjustment failure returns no payments.
                        result.Result.Pagamentos.AddRange(lista);
                        result.Success = true;
                    }
                    else
                    {
                        result.Message = response.Message;
                    }
                }
                else
                {
                    // For ids [5, 8, 9], each id gets its own full run of payment and adjustment
                    // pages with a one-item filter list, and the results are added together in
                    // that order.
                    foreach (var id in ids)
                    {
                        // The list is reset for each administrator so that earlier results are not
                        // added twice by AddRange.
                        lista = new List<ConciliacaoFinanceiraArquivoViewModel>();
                        List<int> idsNovo = new List<int>();
                        idsNovo.Add(id);
                        int pagina = 1;
                        var response = boaVistaService.GetPagamentos(user, senha, email, dtInicio, dtFim, pagina, idsNovo);
                        if (response.Success)
                        {
                            var listaResult = response.Result.pagamentos.pagamentosV9;
                            ImportarBoaVistaDados(listaResult, ref lista);
                            pagina++;
                            for (int i = pagina; i <= response.Result.totalPaginas; i++)
                            {
                                var responseResultI = boaVistaService.GetPagamentos(user, senha, email, dtInicio, dtFim, i, idsNovo);
                                if (responseResultI.Success)
                                {
                                    var listaResultI = responseResultI.Result.pagamentos.pagamentosV9;
                                    ImportarBoaVistaDados(listaResultI, ref lista);
                                }
                            }
                            // Adjustments are fetched for this administrator only. Unlike payment
                            // pages, a failure here stops the whole method.
                            var responseAjustes = boaVistaService.GetAjustes(user, senha, email, dtInicio, dtFim, 1, idsNovo);
                            if (!responseAjustes.Success)
                            {
                                result.Message = responseAjustes.Message;
                                // This return happens mid-loop. Entries and a true Success from
                                // earlier administrators stay in Result next to this message, and
                                // later administrators are not queried.
                                return result;
                            }
                            var listaAjustes = BoaVistaAjustes(responseAjustes.Result.ajustes.ajustesV9);
                            // This administrator's adjustments are added before its payments. If a
                            // later adjustment page fails, they stay in Result while its payments
                            // are not added.
                            result.Result.Ajustes.AddRange(listaAjustes);
                            for (int i = 2; i <= responseAjustes.Result.totalPaginas; i++)
                            {
                                var responseAjustesI = boaVistaService.GetAjustes(user, senha, email, dtInicio, dtFim, i, idsNovo);
                                if (!responseAjustesI.Success)
                                {
                                    result.Message = responseAjustesI.Message;
                                    return result;
                                }
                                result.Result.Ajustes.AddRange(BoaVistaAjustes(responseAjustesI.Result.ajustes.ajustesV9));
                            }
                            // Success becomes true as soon as any administrator completes, and
                            // stays true through later failures.
                            result.Result.Pagamentos.AddRange(lista);
                            result.Success = true;
                        }
                        else
                        {
                            // A failed administrator overwrites the message but leaves Success as
                            // set by any earlier administrator that worked.
                            result.Message = response.Message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes a message, and Success stays false unless it was set
                // before.
                result.Message = InnerException.Exception(ex, false);
            }
            // The result is returned on the success path and after the catch. Callers must check
            // both Success and Message.
            return result;
        }
    }
}
