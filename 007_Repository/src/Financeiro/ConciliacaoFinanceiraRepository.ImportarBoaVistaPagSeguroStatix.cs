/*
 * Turns card-settlement data from three sources into the common conciliation view models: Boa
 * Vista payment and adjustment lists, a semicolon-separated PagSeguro file, and the Statix
 * service. ImportarStatix looks up the company's Statix integration record and decodes its
 * credentials. It then decides which establishments to query, pages through payments and
 * adjustments, and collects them in one result. It uses ImportarStatixDados and StatixAjustes as
 * the per-page mappers. The Boa Vista and Statix payment mappers append to a list owned by the
 * caller, while the adjustment mappers build and return a new list.
 */
using Dapper;
using Infra;
using Infra.Resource;
using Infra.Security;
using Integration.Conciliador;
using Models.Financeiro;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Transactions;
using ViewModels.Financeiro;
using ViewModels.Integration;
using Enumerador.Fiscal;
using Enumerador.Financeiro;

namespace Repository.Financeiro
{
    public partial class ConciliacaoFinanceiraRepository : GenericRepository<ConciliacaoFinanceira>
    {

        #region BoaVista

        /// <summary>
        /// Appends one view model per payment to the caller's list and keeps any entries already
        /// there; payments whose rede is "233" are skipped.
        /// </summary>
        public void ImportarBoaVistaDados(List<BoaVistaViewModelPagamento> pagamentos, ref List<ConciliacaoFinanceiraArquivoViewModel> dados)
        {
            foreach (var p in pagamentos.Where(w => w.rede != "233"))
            {
                ConciliacaoFinanceiraArquivoViewModel arquivo = new ConciliacaoFinanceiraArquivoViewModel();
                arquivo.Autorizacao = p.autorizacao;
                arquivo.NSU = p.nsu;
                arquivo.Bandeira = BoaVistaConfiguracao.GetBandeira(p.bandeira);
                arquivo.Observacao = p.tid;
                arquivo.ValorBruto = p.valorBruto;
                arquivo.TaxaADM = p.valorAdministracao;
                arquivo.TaxaAntecipacao = p.valorAntecipacao;
                // Net and paid value both come from valorPago, so the two are always equal for Boa
                // Vista rows.
                arquivo.ValorLiquido = p.valorPago;
                arquivo.ValorPago = p.valorPago;
                // Joins the sale date's short-date text with the separate time text and parses the
                // result with the current culture, so the time of sale is kept in DataVenda.
                arquivo.DataVenda = Convert.ToDateTime($"{p.dataVenda.ToShortDateString()} {p.horaVenda}");
                // Expected and credit dates are both the payment date, as no separate forecast
                // date is mapped.
                arquivo.DataPrevista = p.dataPagamento;
                arquivo.DataCredito = p.dataPagamento;
                // The installment number is narrowed to a byte.
                arquivo.Parcela = (byte)p.parcela;
                // Only "D" gives Débito; any other product value, including null, is treated as
                // Crédito.
                arquivo.Natureza = p.produto == "D" ? "Débito" : "Crédito";
                dados.Add(arquivo);
            }

        }

        /// <summary>
        /// Relatório de Ajustes
        /// </summary>
        /// <param name="ajustesV9">Dados do Ajuste</param>
        public List<ConciliacaoFinanceiroArquivoAjustesViewModel> BoaVistaAjustes(List<BoaVistaViewModelAjuste> ajustesV9)
        {
            // Maps each adjustment to one report row in input order; an empty input yields an
            // empty list.
            List<ConciliacaoFinanceiroArquivoAjustesViewModel> dados = new List<ConciliacaoFinanceiroArquivoAjustesViewModel>();
            foreach (BoaVistaViewModelAjuste ajuste in ajustesV9)
            {
                ConciliacaoFinanceiroArquivoAjustesViewModel relatorio = new ConciliacaoFinanceiroArquivoAjustesViewModel();
                relatorio.DataCredito = ajuste.dataCreditoDebito;
                // The source history text goes straight into Tipo, unlike the Statix mapper, which
                // maps codes.
                relatorio.Tipo = ajuste.historico;
                relatorio.Numero = ajuste.numeroLote;
                relatorio.ProdutoCodigo = ajuste.codigoProduto;
                relatorio.ProdutoNome = ajuste.tipoProduto;
                relatorio.ValorDebito = ajuste.debito;
                relatorio.ValorCredito = ajuste.credito;
                dados.Add(relatorio);

            }
            return dados;
        }
        #endregion

        #region PagSeguro

        /// <summary>
        /// Reads the whole file at once; if the path does not exist, an empty list is returned
        /// rather than an error.
        /// </summary>
        public List<ConciliacaoFinanceiraArquivoViewModel> ImportarArquivoPagSeguro(string caminho, string dataPagamento)
        {
            List<ConciliacaoFinanceiraArquivoViewModel> viewmodel = new List<ConciliacaoFinanceiraArquivoViewModel>();
            if (File.Exists(caminho))
            {
                var counting = 0;
                foreach (var line in File.ReadAllLines(caminho))
                {
                    counting++;
                    if (counting > 1 && !string.IsNullOrEmpty(line))
                    {
                        // Any parse error or missing column throws, and the catch stops the
                        // import with the line number, so no bad row is dropped unseen.
                        try
                        {
                            var linhaSplitada = line.Split(';');
                            if (linhaSplitada.Any())
                            {
                                // Rows whose first column (card number) is empty are skipped
                                // without error.
                                if (string.IsNullOrEmpty(linhaSplitada[0].ToString()))
                                {
                                    continue;
                                }
                                ConciliacaoFinanceiraArquivoViewModel item = new ConciliacaoFinanceiraArquivoViewModel();
                                item.NumeroCartao = linhaSplitada[0];
                                // Columns are read by fixed position up to index 11, so a
                                // non-empty row with fewer than twelve fields throws and is
                                // reported by the catch below.
                                item.Autorizacao = linhaSplitada[6];
                                item.DataVenda = Convert.ToDateTime(linhaSplitada[2]);
                                // Every row gets the same credit date from the dataPagamento
                                // argument, parsed again for each row; an unparseable value fails
                                // on the first data row.
                                item.DataCredito = Convert.ToDateTime(dataPagamento);
                                item.DataPrevista = item.DataCredito;
                                item.Natureza = linhaSplitada[3];
                                item.Bandeira = linhaSplitada[4];
                                // PagSeguro rows are always stored as installment 1 of plan 1.
                                item.Parcela = Convert.ToByte(1);
                                item.Plano = Convert.ToByte(1);
                                // Gross, fee and net values go through the currency formatter.
                                item.ValorBruto = Convert.ToDecimal(Moeda.FormatParaMoeda(linhaSplitada[7]));
                                // The fee is read from column 9 and the net value from column 8,
                                // so the file order is gross, net, fee.
                                item.TaxaADM = Convert.ToDecimal(Moeda.FormatParaMoeda(linhaSplitada[9]));
                                item.ValorLiquido = Convert.ToDecimal(Moeda.FormatParaMoeda(linhaSplitada[8]));
                                // Paid value is taken as equal to the net value.
                                item.ValorPago = item.ValorLiquido;
                                item.Situacao = linhaSplitada[10];
                                // Round-trips the NSU through a current-culture double parse, so
                                // "000123" is stored as "123" and leading zeros are lost.
                                item.NSU = Double.Parse(linhaSplitada[11]).ToString();

                                var nsuTexto = item.NSU;
                                double nsuNumero;
                                // Re-parses the stored NSU with the invariant culture after
                                // turning commas into dots; the result only goes to the console
                                // and the item is not changed.
                                var convertido = double.TryParse(nsuTexto.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out nsuNumero);
                                if (convertido)
                                {
                                    Console.WriteLine("Converted value: {0}", nsuNumero);
                                }
                                else
                                {
                                    Console.WriteLine("Failed to convert: " + nsuTexto + " to numeric value");
                                }

                                viewmodel.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Wraps the failure with the line number and keeps the original as the
                            // inner exception; the whole import stops and no partial list is
                            // returned.
                            throw new Exception($"Erro ao importar a linha {counting} do arquivo: {ex.Message}", ex);
                        }
                    }
                }
            }

            return viewmodel;
        }
        #endregion

        #region statix

        /// <summary>
        /// Importa do Conciliador Statix
        /// </summary>
        public GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel> ImportarStatix(string dataInicio, string dataFim, long administradoraId, Models.Seguranca.Usuario usuario)
        {
            // Success stays unset unless a full pass below completes, and Message carries the
            // reason otherwise.
            GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel> gRetorno = new GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel>();
            gRetorno.Result = new ConciliacaoFinanceiraArquivoRetornoViewModel();

            try
            {
                List<ConciliacaoFinanceiraArquivoViewModel> dados = new List<ConciliacaoFinanceiraArquivoViewModel>();
                // Dates are parsed with the current culture; a bad value throws and ends up in
                // Message through the outer catch.
                var de = Convert.ToDateTime(dataInicio);
                var para = Convert.ToDateTime(dataFim);

                // Takes the company's Statix integration record that is tied to the user's
                // establishment or has no establishment; if both exist, whichever the query
                // returns first is used.
                var integracao = context.Integracao.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (int)Enumerador.Configuracao.IntegracaoTipo.Statix && (f.EstabelecimentoID == usuario.EstabelecimentoID || f.EstabelecimentoID == null));
                if (integracao == null)
                {
                    gRetorno.Message = "Cadastro de integração da statix não encontrado";
                    return gRetorno;
                }
                // Stored credentials are decoded before use; note that the service calls below
                // take the password before the login.
                var Login = Cryptography.Decodificar(integracao.Usuario);
                var Senha = Cryptography.Decodificar(integracao.Senha);

                //Listar o empreendimento da administradora qdo for administradora, caso esteja zerado deve importar de todas.
                List<int> empreedimentos = new List<int>();
                // Zero means no filter; a nonzero ID that is not found or is not flagged as an
                // administrator also leaves the list empty, which behaves the same as zero.
                if (administradoraId != 0)
                {
                    var administradora = context.Pessoa.FirstOrDefault(f => f.ID == administradoraId && f.EmpresaID == usuario.EmpresaID);
                    if (administradora != null && administradora.Administradora.HasValue && administradora.Administradora.Value)
                    {
                        empreedimentos = administradora.PessoaAdministradora.Select(s => s.Administradora).ToList();
                    }
                }

                StatixService _service = new StatixService();

                // With none or one establishment a single pass is made using the list as the
                // filter; with two or more, each establishment is queried separately in the loop
                // further down.
                if (empreedimentos.Count < 2)
                {
                    int numeroPagina = 1;
                    // Page 1 is fetched first because its nrTotalPagina sets how many more pages
                    // are requested.
                    var s = _service.GetPagamentos(Senha, Login, de, para, numeroPagina, empreedimentos);
                    if (s.Success)
                    {
                        var vendas = s.Result.vendas;

                        ImportarStatixDados(vendas, ref dados);
                        numeroPagina++;
                        // A null page total counts as 1, so no extra pages are fetched; with a
                        // total of 3, pages 2 and 3 are requested. A sales page that fails is
                        // skipped and the loop goes on.
                        for (int paginaTotal = s.Result.nrTotalPagina ?? 1; numeroPagina <= paginaTotal; numeroPagina++)
                        {
                            var task = _service.GetPagamentos(Senha, Login, de, para, numeroPagina, empreedimentos);
                            if (task.Success)
                            {
                                ImportarStatixDados(task.Result.vendas, ref dados);
                            }
                        }

                        //Ajustes
                        var ajustes = _service.GetAjustes(Senha, Login, de, para, 1, empreedimentos);
                        // A failed first adjustments page returns at once with the service
                        // message, before any payments are added to the result.
                        if (!ajustes.Success)
                        {
                            gRetorno.Message = ajustes.Message;
                            return gRetorno;
                        }
                        var d = StatixAjustes(ajustes.Result.lancamentos);
                        gRetorno.Result.Ajustes.AddRange(d);
                        // Later pages of adjustments are requested as the sales pages are, and a
                        // page that fails ends the import as the first one does.
                        for (int paginaAjuste = 2, paginaTotalAjuste = ajustes.Result.nrTotalPagina ?? 1; paginaAjuste <= paginaTotalAjuste; paginaAjuste++)
                        {
                            var ajustesPagina = _service.GetAjustes(Senha, Login, de, para, paginaAjuste, empreedimentos);
                            if (!ajustesPagina.Success)
                            {
                                gRetorno.Message = ajustesPagina.Message;
                                return gRetorno;
                            }
                            gRetorno.Result.Ajustes.AddRange(StatixAjustes(ajustesPagina.Result.lancamentos));
                        }

                        // Payments are added only after every adjustments page has succeeded, so a
                        // returned result with Success true holds both lists.
                        gRetorno.Result.Pagamentos.AddRange(dados);
                        gRetorno.Success = true;
                    }
                    else
                    {
                        // If the first sales page fails, its message is returned and adjustments
                        // are not requested.
                        gRetorno.Message = s.Message;
                    }

                }
                else
                {
                    foreach (var e in empreedimentos)
                    {
                        // A fresh list per establishment, so each pass adds only its own sales to
                        // the result.
                        dados = new List<ConciliacaoFinanceiraArquivoViewModel>();
                        List<int> empreedimento = new List<int>();
                        // The filter holds just the current establishment, so each request covers
                        // one of them.
                        empreedimento.Add(e);

                        int numeroPagina = 1;
                        var s = _service.GetPagamentos(Senha, Login, de, para, numeroPagina, empreedimento);
                        if (s.Success)
                        {
                            var vendas = s.Result.vendas;

                            ImportarStatixDados(vendas, ref dados);
                            numeroPagina++;
                            for (int paginaTotal = s.Result.nrTotalPagina ?? 1; numeroPagina <= paginaTotal; numeroPagina++)
                            {
                                var task = _service.GetPagamentos(Senha, Login, de, para, numeroPagina, empreedimento);
                                if (task.Success)
                                {
                                    ImportarStatixDados(task.Result.vendas, ref dados);
                                }
                            }

                            //Ajustes
                            var ajustes = _service.GetAjustes(Senha, Login, de, para, 1, empreedimento);
                            // Success is reset to false here because an earlier establishment may
                            // already have set it; adjustments and payments from earlier
                            // establishments stay in the result.
                            if (!ajustes.Success)
                            {
                                gRetorno.Message = ajustes.Message;
                                gRetorno.Success = false;
                                return gRetorno;
                            }
                            var d = StatixAjustes(ajustes.Result.lancamentos);
                            gRetorno.Result.Ajustes.AddRange(d);
                            for (int paginaAjuste = 2, paginaTotalAjuste = ajustes.Result.nrTotalPagina ?? 1; paginaAjuste <= paginaTotalAjuste; paginaAjuste++)
                            {
                                var ajustesPagina = _service.GetAjustes(Senha, Login, de, para, paginaAjuste, empreedimento);
                                if (!ajustesPagina.Success)
                                {
                                    gRetorno.Message = ajustesPagina.Message;
                                    gRetorno.Success = false;
                                    return gRetorno;
                                }
                                gRetorno.Result.Ajustes.AddRange(StatixAjustes(ajustesPagina.Result.lancamentos));
                            }

                            gRetorno.Result.Pagamentos.AddRange(dados);
                            // Set after each establishment that completes, so the final value
                            // reflects the last successful pass unless a later adjustments failure
                            // reset it.
                            gRetorno.Success = true;
                        }
                        else
                        {
                            // A failed first sales page records the message and moves on to the
                            // next establishment without changing Success.
                            gRetorno.Message = s.Message;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception, such as a date parse, database lookup or service error, becomes
                // the message; Success keeps whatever value it had reached.
                gRetorno.Message = InnerException.Exception(ex, false);
            }

            return gRetorno;


        }

        /// <summary>
        /// Produces one view model per sale, taking values from the sale's first installment only,
        /// and appends them to the caller's list.
        /// </summary>
        public void ImportarStatixDados(List<StatixVendaViewModel> pagamentos, ref List<ConciliacaoFinanceiraArquivoViewModel> dados)
        {
            foreach (var p in pagamentos)
            {
                var parcela = p.parcelas.FirstOrDefault();
                ConciliacaoFinanceiraArquivoViewModel arquivo = new ConciliacaoFinanceiraArquivoViewModel();
                arquivo.Autorizacao = p.nrAutorizacao;
                arquivo.NSU = p.nsuAdministradora;
                arquivo.Bandeira = p.nomeBandeira;
                arquivo.Observacao = p.chaveVenda;
                arquivo.ValorBruto = parcela.valor;
                arquivo.TaxaADM = parcela.valorTaxaAdministracao;
                arquivo.TaxaAntecipacao = parcela.valorTaxaAntecipacao;
                arquivo.ValorLiquido = parcela.valorPago;
                arquivo.ValorPago = parcela.valorPago;
                arquivo.DataVenda = p.data;
                arquivo.DataPrevista = parcela.dataPagamento;
                arquivo.DataCredito = parcela.dataPagamento;
                // The installment number is narrowed to a byte.
                arquivo.Parcela = (byte)parcela.numero;
                // Modalidade "1" or "3" is stored as Débito; every other value, including null,
                // becomes Crédito.
                if (p.modalidade == "1" || p.modalidade == "3")
                {
                    arquivo.Natureza = "Débito";
                }
                else
                {
                    arquivo.Natureza = "Crédito";
                }
                dados.Add(arquivo);
            }

        }

        /// <summary>
        /// Relatório de Ajustes
        /// </summary>
        /// <param name="ajustesV9">Dados do Ajuste</param>
        public List<ConciliacaoFinanceiroArquivoAjustesViewModel> StatixAjustes(List<StatixLancamentosViewModel> ajustesV9)
        {
            List<ConciliacaoFinanceiroArquivoAjustesViewModel> dados = new List<ConciliacaoFinanceiroArquivoAjustesViewModel>();
            foreach (StatixLancamentosViewModel ajuste in ajustesV9)
            {
                ConciliacaoFinanceiroArquivoAjustesViewModel relatorio = new ConciliacaoFinanceiroArquivoAjustesViewModel();
                relatorio.DataCredito = ajuste.data;
                // History codes 28 and 33 are mapped to TipoAjuste values; any other code is
                // stored as its own number cast to a byte.
                if (ajuste.codigoHistorico == 28)
                {
                    relatorio.Tipo = (byte)TipoAjuste.VendaVendas;
                }
                else if (ajuste.codigoHistorico == 33)
                {
                    relatorio.Tipo = (byte)TipoAjuste.TaxadeGarantia;
                }
                else
                {
                    relatorio.Tipo = (byte)ajuste.codigoHistorico;
                }
                // The conciliator code becomes the report number, and the history code also fills
                // ProdutoCodigo as text.
                relatorio.Numero = ajuste.codigoConciliador.ToString();
                relatorio.ProdutoCodigo = ajuste.codigoHistorico.ToString();
                relatorio.ProdutoNome = ajuste.descricaoHistorico;
                // Only flag "D" fills the debit value; any other flag fills the credit value, so
                // each row has exactly one of the two set.
                if (ajuste.flagDebitoCredito == "D")
                    relatorio.ValorDebito = ajuste.valor;
                else
                    relatorio.ValorCredito = ajuste.valor;

                dados.Add(relatorio);

            }
            return dados;
        }

        #endregion

    }
}
