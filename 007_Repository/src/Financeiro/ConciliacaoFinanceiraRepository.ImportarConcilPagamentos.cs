/*
 * Imports card payments and adjustments from an external reconciliation service for a date range,
 * and queries the company's own receivable payments so they can be matched against such records.
 * ImportarConcil reads the integration credentials and fetches the brand and product catalogs
 * once. It then asks the service for payments and adjustments day by day, mapping them through
 * ImportarConcilDados and ConcilAjustes into one returned view model. The three query methods
 * build raw SQL over the account, payment, payment-method and person tables with fixed status
 * filters. GetPagamentos selects by a date window, GetPagamentosOutros by NSU, and
 * GetPagamentosAutomatico by date, amount, installment and NSU or authorization code.
 */
using Infra.Resource;
using Integration.Conciliador;
using Models.Configuracao;
using Models.dbo;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Financeiro;
using ViewModels.Integration;
using Enumerador.Financeiro;

namespace Repository.Financeiro
{
    public partial class ConciliacaoFinanceiraRepository : GenericRepository<Models.Financeiro.ConciliacaoFinanceira>
    {
        /// <summary>
        /// Success turns true once any day returns both payments and adjustments. A failed payment
        /// call only sets Message and moves on, while a failed adjustment call stops the import at
        /// once. Unparsable date strings throw in Convert.ToDateTime and end up in Message through
        /// the catch.
        /// </summary>
        public GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel> ImportarConcil(string dataInicio, string dataFim, long administradoraId, Usuario usuario)
        {
            var result = new GenericResult<ConciliacaoFinanceiraArquivoRetornoViewModel>();
            // Result is created before any early return, so callers always receive a non-null view
            // model.
            result.Result = new ConciliacaoFinanceiraArquivoRetornoViewModel();

            try
            {
                var dados = new List<ConciliacaoFinanceiraArquivoViewModel>();

                DateTime di = Convert.ToDateTime(dataInicio);
                DateTime df = Convert.ToDateTime(dataFim);

                // Accepts an integration tied to the user's establishment or a company-wide one
                // with a null establishment. FirstOrDefault applies no preference between the two.
                var integracao = context.Integracao.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (byte)Enumerador.Configuracao.IntegracaoTipo.Statix && (f.EstabelecimentoID == usuario.EstabelecimentoID || f.EstabelecimentoID == null));

                if (integracao == null)
                {
                    result.Message = "Cadastro de integração da statix não encontrado";
                    return result;
                }


                string cnpj = usuario.Estabelecimento.CNPJCompletoSemMascara;
                // The stored password is decoded here and is the only credential passed to the
                // service calls below, together with the unmasked CNPJ.
                string senha = Infra.Security.Cryptography.Decodificar(integracao.Senha);

                var administradores = new List<int>();

                // Zero means no administrator filter. The list also stays empty when the entity is
                // missing or its Administradora flag is null or false, and an empty list is passed
                // to the service as-is.
                if (administradoraId != 0)
                {
                    var adm = context.Pessoa.FirstOrDefault(f => f.ID == administradoraId && f.EmpresaID == usuario.EmpresaID);

                    if (adm != null)
                    {
                        if (adm.Administradora != null)
                        {
                            if (adm.Administradora == true)
                            {
                                administradores = adm.PessoaAdministradora.Select(s => s.Administradora).ToList();
                            }
                        }
                    }
                }

                // The range is expanded into days, and the service is queried once per day rather
                // than once for the whole period.
                var dias = Data.ObterDiasPorPeriodo(di, df);

                var concilService = new ConcilService();

                // Both catalogs are fetched once before the loops. A failure in either one stops
                // the import with Success still false, and the message prefix names the catalog
                // that failed.
                GenericResult<List<ConcilBandeiraProduto>> bandeiras = concilService.GetBandeiras(senha);
                if (!bandeiras.Success)
                {
                    result.Message = "Bandeiras: " + bandeiras.Message;
                    return result;
                }


                GenericResult<List<ConcilBandeiraProduto>> produtos = concilService.GetProdutos(senha);
                if (!produtos.Success)
                {
                    result.Message = "Produtos: " + produtos.Message;
                    return result;
                }


                // With zero or one administrator, each day is queried once with the list as it is.
                // With two or more, each day is queried once per administrator, each time with a
                // single-element list.
                if (administradores.Count < 2)
                {
                    // index stays 1 for every day, and no further pages are requested in this
                    // method.
                    int index = 1;
                    foreach (DateTime dia in dias)
                    {
                        // The list is recreated for each day so that the AddRange below adds only
                        // this day's payments and not earlier days' a second time.
                        dados = new List<ConciliacaoFinanceiraArquivoViewModel>();
                        var response = concilService.GetPagamentos(senha, cnpj, dia, index, administradores);

                        if (response.Success)
                        {
                            List<ConcilViewModel> pagamentos = response.Result;

                            ImportarConcilDados(pagamentos, ref dados, bandeiras.Result);

                            // Adjustments are requested only for days whose payment call
                            // succeeded. A failure here returns immediately with Success false,
                            // but keeps whatever earlier days already added to Result.
                            var response1 = concilService.GetAjustes(senha, cnpj, dia, 1, administradores);
                            if (!response1.Success)
                            {
                                result.Success = false;
                                result.Message = response1.Message;
                                return result;
                            }

                            var ajustes = ConcilAjustes(response1.Result, produtos.Result);
                            // Adjustments and payments accumulate across days in the same result
                            // lists.
                            result.Result.Ajustes.AddRange(ajustes);
                            result.Result.Pagamentos.AddRange(dados);
                            // Once set, Success stays true even if a later day's payment call
                            // fails. Message then holds that last failure, so both can be set
                            // together.
                            result.Success = true;


                        }
                        else
                        {
                            // No adjustments are fetched for a day whose payment call failed, and
                            // the loop continues with the next day.
                            result.Message = response.Message;
                        }
                    }
                }
                else
                {
                    // Days form the outer loop and administrators the inner one, so the records
                    // come out grouped by day and then by administrator.
                    foreach (DateTime dia in dias)
                    {
                        foreach (var administrador in administradores)
                        {
                            dados = new List<ConciliacaoFinanceiraArquivoViewModel>();

                            var administradoresFiltro = new List<int>();
                            administradoresFiltro.Add(administrador);

                            int index = 1;

                            var response = concilService.GetPagamentos(senha, cnpj, dia, index, administradoresFiltro);

                            if (response.Success)
                            {
                                List<ConcilViewModel> pagamentos = response.Result;

                                ImportarConcilDados(pagamentos, ref dados, bandeiras.Result);

                                var response1 = concilService.GetAjustes(senha, cnpj, dia, 1, administradoresFiltro);
                                if (!response1.Success)
                                {
                                    result.Success = false;
                                    result.Message = response1.Message;
                                    return result;
                                }

                                var ajustes = ConcilAjustes(response1.Result, produtos.Result);
                                result.Result.Ajustes.AddRange(ajustes);
                                result.Result.Pagamentos.AddRange(dados);
                                result.Success = true;
                            }
                            else
                            {
                                result.Message = response.Message;
                            }
                        }
                    }
                }
  
            }
            catch (Exception ex)
            {
                // Success is not reset here. An exception after a successful day returns the
                // partial lists with Success true and the error text in Message.
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            return result;
        }

        /// <summary>
        /// Appends one credit record per payment to the caller's list. The brand name is looked up
        /// by brandId, and an unknown brand leaves Bandeira unset instead of failing.
        /// </summary>
        public void ImportarConcilDados(List<ConcilViewModel> pagamentos, ref List<ConciliacaoFinanceiraArquivoViewModel> dados, List<ConcilBandeiraProduto> bandeiras)
        {
            foreach (var item in pagamentos)
            {
                var dado = new ConciliacaoFinanceiraArquivoViewModel();
                dado.Autorizacao = item.authorization;
                dado.NSU = item.nsu;

                var bandeira = bandeiras.FirstOrDefault(f => f.id == item.brandId);
                if (bandeira != null)
                {
                    dado.Bandeira = bandeira.name;
                }

                // The service's unique id is kept in Observacao.
                dado.Observacao = item.uniqueId;

                // The fees are taken as given, not derived. The net amount and the amount paid
                // both take the installment's net amount.
                dado.ValorBruto = item.installmentAmount;
                dado.TaxaADM = item.administrationFee;
                dado.TaxaAntecipacao = item.advanceFeeAmount;
                dado.ValorLiquido = item.installmentNetAmount;
                dado.ValorPago = item.installmentNetAmount;

                dado.DataVenda = Infra.Resource.Data.ConverteStringYYYYMMDDDateTime(item.saleDate);
                dado.DataPrevista = Infra.Resource.Data.ConverteStringYYYYMMDDDateTime(item.paymentDate);
                // The credit date is set equal to the expected payment date.
                dado.DataCredito = dado.DataPrevista;

                dado.Parcela = (byte)item.installmentIndex;

                // Every imported payment is marked as credit, whatever its product.
                dado.Natureza = "Crédito";

                dados.Add(dado);
            }            
        }

        /// <summary>
        /// Maps each adjustment to a record typed Outros. The product is matched by productId. Code
        /// "DEBITO" fills ValorDebito, "CREDITO" fills ValorCredito, and any other code or an
        /// unknown product leaves both unset while still adding the record.
        /// </summary>
        public List<ConciliacaoFinanceiroArquivoAjustesViewModel> ConcilAjustes(List<ConcilViewModel> dados, List<ConcilBandeiraProduto> produtos)
        {
            var ajustes = new List<ConciliacaoFinanceiroArquivoAjustesViewModel>();

            foreach (var item in dados)
            {
                ConciliacaoFinanceiroArquivoAjustesViewModel ajuste = new ConciliacaoFinanceiroArquivoAjustesViewModel();

                ajuste.DataCredito = Infra.Resource.Data.ConverteStringYYYYMMDDDateTime(item.adjustmentDate);

                var produtoViewModel = produtos.FirstOrDefault(f => f.id == item.productId);

                // The null-conditional makes an unknown product compare as null, so it matches
                // neither branch.
                if (produtoViewModel?.code == "DEBITO")
                {
                    ajuste.ValorDebito = item.adjustmentAmount;
                }
                else if (produtoViewModel?.code == "CREDITO")
                {
                    ajuste.ValorCredito = item.adjustmentAmount;
                }

                ajuste.Tipo = (byte)TipoAjuste.Outros;
                ajuste.Numero = item.uniqueId;
                ajuste.ProdutoCodigo = item.productId.ToString();
                // ProdutoNome is null when no product matched, while ProdutoCodigo still carries
                // the raw id.
                ajuste.ProdutoNome = produtoViewModel?.name;
                ajustes.Add(ajuste);
            }

            return ajustes;
        }

        /// <summary>
        /// tipo 1 filters by due date, and any other value filters by issue date. filtrosWhere is
        /// appended verbatim after the administrator clause, so it must begin with its own AND.
        /// </summary>
        public List<ConciliacaoFinanceiraContasItemViewModel> GetPagamentos(int empresaId, long estabelecimentoId, byte tipo, DateTime inicio, DateTime fim, long administradorId, string filtrosWhere = "")
        {
            string campoFiltro = "C.Emissao";
            if (tipo == 1)
            {
                campoFiltro = "C.Vencimento";
            }

            var whereAdministradora = "";

            // Zero or a negative id applies no administrator filter. A positive id restricts rows
            // to payment methods linked to that person.
            if (administradorId > 0)
            {
                whereAdministradora = " AND FP.PessoaID = " + administradorId;
            }

            if (!string.IsNullOrEmpty(filtrosWhere))
            {
                whereAdministradora += filtrosWhere;
            }


            // The window runs from midnight of the start day to 23:59:59.997 of the end day. For a
            // SQL Server datetime column, .997 is the last value before midnight, because .999
            // would round up to the next day. The LEFT JOINs let CodigoAutorizacao fall back to
            // the boleto's NossoNumero, and an account linked to several boleto items yields one
            // row per item.
            string query = $@"SELECT 
	                                    C.ID ContaID, 
                                        C.GUID ContaGUID,
                                        CP.ID ContaPagamentoID,
	                                    CP.NSU,
                                        ISNULL(CP.CodigoAutorizacao,B.NossoNumero) CodigoAutorizacao,
	                                    C.Vencimento,
	                                    C.Emissao,
	                                    C.Total TotalConta,
                                        CP.Total TotalPagamento, 
                                        Fp.Nome FormaPagamentoNome,
                                        Fp.TEF,
                                        P.Nome ParticipanteNome,
                                        CP.Situacao SituacaoPagamento,
                                        C.Parcela,
                                        C.Documento
                                    FROM
	                                    Financeiro.ContaPagamento CP
	                                    INNER JOIN Financeiro.Conta C ON CP.ContaID = C.ID
	                                    INNER JOIN Financeiro.FormaPagamento FP ON CP.FormaPagamentoID = FP.ID
                                        INNER JOIN Pessoa P ON C.PessoaID = P.ID
										LEFT JOIN Financeiro.BoletoItem BI ON C.ID = BI.ContaID 
										LEFT JOIN Financeiro.Boleto B ON BI.BoletoID = B.ID
                                    WHERE 
	                                    C.EmpresaID = {empresaId}
	                                    AND C.EstabelecimentoID = {estabelecimentoId}
                                        AND {campoFiltro} BETWEEN '{inicio.ToString("yyyyMMdd")} 00:00:00.000' AND '{fim.ToString("yyyyMMdd")} 23:59:59.997'
                                        AND C.Tipo = 0
	                                    AND CP.Situacao = 0
                                        AND C.Status = 0                                        
                                        AND (C.Situacao = 0 OR C.Situacao = 1 OR C.Situacao = 5)	                                    
	                                    {whereAdministradora}";

            // Rows are mapped to the view model by column alias, so the aliases must match its
            // property names.
            var vencimentos = context.Database.SqlQuery<ConciliacaoFinanceiraContasItemViewModel>(query).ToList();

            return vencimentos;
        }

        /// <summary>
        /// No date filter is applied, and the payment status filter is wider than in GetPagamentos.
        /// With tipo 0, the NSU clause replaces the administrator clause instead of being appended
        /// to it. With any other tipo, filtro is ignored and the parameter list stays empty.
        /// </summary>
        public List<ConciliacaoFinanceiraContasItemViewModel> GetPagamentosOutros(int empresaId, long estabelecimentoId, long administradorId, byte tipo, string filtro)
        {
            string whereAdministradora = "";
            string query = "";
            var parametros = new List<object>();

            if (administradorId > 0)
            {
                whereAdministradora = " AND FP.PessoaID = " + administradorId;
            }

            if (tipo == 0)
            {
                // A null result from the helper becomes an empty string, so the parameters below
                // are never null.
                var filtroPorNumeros = Infra.Security.SQLInjection.GetValor(filtro) ?? "";

                // One to four leading zeros are added, so "1234" also matches stored values
                // "01234" through "00001234". A stored value with five or more extra zeros does
                // not match.
                var nsu1 = "0" + filtroPorNumeros;
                var nsu2 = "00" + filtroPorNumeros;
                var nsu3 = "000" + filtroPorNumeros;
                var nsu4 = "0000" + filtroPorNumeros;

                whereAdministradora = " AND (CP.NSU = @nsu OR CP.NSU = @nsu1 OR CP.NSU = @nsu2 OR CP.NSU = @nsu3 OR CP.NSU = @nsu4)";
                parametros.Add(new SqlParameter("@nsu", filtroPorNumeros));
                parametros.Add(new SqlParameter("@nsu1", nsu1));
                parametros.Add(new SqlParameter("@nsu2", nsu2));
                parametros.Add(new SqlParameter("@nsu3", nsu3));
                parametros.Add(new SqlParameter("@nsu4", nsu4));
            }

            query = $@"SELECT 
	                                    C.ID ContaID, 
                                        C.GUID ContaGUID,
                                        CP.ID ContaPagamentoID,
	                                    CP.NSU,
                                        CP.CodigoAutorizacao,
	                                    C.Vencimento,
	                                    C.Emissao,
	                                    C.Total TotalConta,
                                        CP.Total TotalPagamento, 
                                        Fp.Nome FormaPagamentoNome,
                                        Fp.TEF,
                                        P.Nome ParticipanteNome,
                                        CP.Situacao SituacaoPagamento,
                                        C.Parcela
                                    FROM
	                                    Financeiro.ContaPagamento CP
	                                    INNER JOIN Financeiro.Conta C ON CP.ContaID = C.ID
	                                    INNER JOIN Financeiro.FormaPagamento FP ON CP.FormaPagamentoID = FP.ID
                                        INNER JOIN Pessoa P ON C.PessoaID = P.ID
                                    WHERE 
	                                    C.EmpresaID = {empresaId}
	                                    AND C.EstabelecimentoID = {estabelecimentoId}                                        
                                        AND C.Tipo = 0
	                                    AND (CP.Situacao = 0 OR CP.Situacao = 4 OR CP.ComoPagou = 1)
                                        AND C.Status = 0                                        
                                        AND (C.Situacao = 0 OR C.Situacao = 1 OR C.Situacao = 5)	                                    
	                                    {whereAdministradora}";

            // The NSU values travel as SQL parameters, while the ids are written into the query
            // text.
            var vencimentos = context.Database.SqlQuery<ConciliacaoFinanceiraContasItemViewModel>(query, parametros.ToArray()).ToList();

            return vencimentos;
        }

        /// <summary>
        /// Finds accounts matching one external record. It requires the issue date on the emissao
        /// day or the due date on the vencimento day, the exact amount and the installment. It also
        /// requires the NSU, in any of its zero-padded forms, or the authorization code.
        /// </summary>
        public List<ConciliacaoFinanceiraContasItemViewModel> GetPagamentosAutomatico(int empresaId, long estabelecimentoId, string emissao, string vencimento, decimal valor, string nsu, string codigoAutorizacao, byte parcela)
        {
            string whereAdministradora = "";

            // With a null nsu, concatenation still yields "0", "00", "000" and "0000", while @nsu
            // itself is sent as an empty string.
            string nsu1 = "0" + nsu;
            string nsu2 = "00" + nsu;
            string nsu3 = "000" + nsu;
            string nsu4 = "0000" + nsu;
            // The value is written with two decimals and a dot regardless of server culture, so
            // 1234.5 becomes 1234.50 in the exact comparison with CP.Valor.
            string value = valor.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
            string data_1 = Convert.ToDateTime(emissao).ToString("yyyyMMdd");
            string data_2 = Convert.ToDateTime(vencimento).ToString("yyyyMMdd");

            // An installment of 0 is searched as installment 1.
            if (parcela == 0)
            {
                parcela = 1;
            }

            // Either date may match, and each one covers its whole day up to 23:59:59.997.
            whereAdministradora += $" AND ((C.Emissao BETWEEN '{data_1} 00:00:00.000' AND '{data_1} 23:59:59.997') OR (C.Vencimento BETWEEN '{data_2} 00:00:00.000' AND '{data_2} 23:59:59.997'))";
            whereAdministradora += $" AND CP.Valor = {value}";            
            whereAdministradora += " AND (CP.NSU = @nsu OR CP.CodigoAutorizacao = @codigoAutorizacao OR CP.NSU = @nsu1 OR CP.NSU = @nsu2 OR CP.NSU = @nsu3 OR CP.NSU = @nsu4)"; 
            whereAdministradora += $" AND C.Parcela = {parcela}";


            string query = $@"SELECT 
	                                    C.ID ContaID, 
                                        CP.ID ContaPagamentoID,
	                                    CP.NSU,
                                        CP.CodigoAutorizacao,
	                                    C.Vencimento,
	                                    C.Emissao,
	                                    C.Total TotalConta,
                                        CP.Total TotalPagamento, 
                                        Fp.Nome FormaPagamentoNome,
                                        Fp.TEF,
                                        P.Nome ParticipanteNome,
                                        CP.Situacao SituacaoPagamento,
                                        C.Parcela
                                    FROM
	                                    Financeiro.ContaPagamento CP
	                                    INNER JOIN Financeiro.Conta C ON CP.ContaID = C.ID
	                                    INNER JOIN Financeiro.FormaPagamento FP ON CP.FormaPagamentoID = FP.ID
                                        INNER JOIN Pessoa P ON C.PessoaID = P.ID
                                    WHERE 
	                                    C.EmpresaID = {empresaId}
	                                    AND C.EstabelecimentoID = {estabelecimentoId}                                        
                                        AND C.Tipo = 0
	                                    AND (CP.Situacao = 0 OR CP.Situacao = 4 OR CP.ComoPagou = 1)
                                        AND C.Status = 0                                        
                                        AND (C.Situacao = 0 OR C.Situacao = 1 OR C.Situacao = 5)	                                    
	                                    {whereAdministradora}";

            // Null NSU or authorization values are sent as empty strings, so each parameter always
            // has a value.
            var vencimentos = context.Database.SqlQuery<ConciliacaoFinanceiraContasItemViewModel>(query,
                new SqlParameter("@nsu", nsu ?? ""),
                new SqlParameter("@codigoAutorizacao", codigoAutorizacao ?? ""),
                new SqlParameter("@nsu1", nsu1),
                new SqlParameter("@nsu2", nsu2),
                new SqlParameter("@nsu3", nsu3),
                new SqlParameter("@nsu4", nsu4)).ToList();

            return vencimentos;
        }
    }
}
