/*
 * Reads and updates MovimentoFormaPagamentoTEF payment records through the EntitiesContext handed
 * to GenericRepository. Lookups by GUID, receipt date or cashier use AsNoTracking, so their
 * results are snapshots whose edits are not saved. The cancel and pending-link methods instead
 * load a tracked row by ID, change fields on it and save. A record counts as pending while its
 * MovimentoFormaPagamentoID is null: GetPendenteComValorDigitado finds one by cashier, value and
 * operation, and AtualizaPagamentoPendente writes a GUID onto a row by ID. GerarVendaConciliacao
 * runs raw SQL that turns each sale payment into one semicolon-separated text line, and
 * ObjetoParaJson serializes a subset of a record.
 */
using Infra.Extensions;
using Infra.Resource;
using Models;
using static Models.Enums;
using Models.Movimentacao;
using Models.Seguranca;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public class MovimentoFormaPagamentoTEFRepository : GenericRepository<MovimentoFormaPagamentoTEF>
    {
        public MovimentoFormaPagamentoTEFRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns a detached entity, or null when no row has the GUID; changes to the result reach
        /// the database only if it is attached again.
        /// </summary>
        public MovimentoFormaPagamentoTEF ObterPorGuidAsNoTracking(Guid guid)
        {
            return context.MovimentoFormaPagamentoTEF.AsNoTracking().FirstOrDefault(f => f.GUID == guid);
        }

        /// <summary>
        /// Loads the tracked row by tef.ID and copies onto it only the cancellation receipt copies
        /// and NSUCancelamento; Cancelado is set to true whatever the incoming value is. Any
        /// exception, including the null dereference when no row has that ID or a failing save, is
        /// swallowed and reported as false, so callers get no detail.
        /// </summary>
        public bool Cancelar(MovimentoFormaPagamentoTEF tef)
        {
            try
            {
                MovimentoFormaPagamentoTEF tefAlterar = context.MovimentoFormaPagamentoTEF.FirstOrDefault(f => f.ID == tef.ID);
                tefAlterar.Cancelado = true;
                tefAlterar.CanceladoViaCliente = tef.CanceladoViaCliente;
                tefAlterar.CanceladoViaEstabelecimento = tef.CanceladoViaEstabelecimento;
                tefAlterar.CanceladoViaReduzida = tef.CanceladoViaReduzida;
                tefAlterar.CanceladoViaUnica = tef.CanceladoViaUnica;
                tefAlterar.NSUCancelamento = tef.NSUCancelamento;
                context.Save();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern as Cancelar, but it copies the cancellation JSON and authorization code and
        /// saves through SaveChangesBasic instead of Save; a missing row or failed save returns
        /// false.
        /// </summary>
        public bool CancelarCarteiraDigital(MovimentoFormaPagamentoTEF tef)
        {
            try
            {
                MovimentoFormaPagamentoTEF tefAlterar = context.MovimentoFormaPagamentoTEF.FirstOrDefault(f => f.ID == tef.ID);
                tefAlterar.Cancelado = true;
                tefAlterar.JSONCancelado = tef.JSONCancelado;
                tefAlterar.CanceladoCodigoAutorizacao = tef.CanceladoCodigoAutorizacao;
                context.SaveChangesBasic();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public List<MovimentoFormaPagamentoTEF> GetPeriodoDataComprovante(DateTime inicio, DateTime fim, long caixaId, byte tipo)
        {
            // Both bounds drop the caller's time of day: the start becomes 00:00:00.000 of its day
            // and the end 23:59:59.997 of its day, so the range covers whole days inclusively. For
            // example, an end passed as 08:15 still includes a receipt at 23:00 that day.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Rows without a DataComprovante are excluded before comparing, because the filter
            // reads Value.
            return context.MovimentoFormaPagamentoTEF
                .AsNoTracking()
                .Where(x => x.CaixaID == caixaId && x.Tipo == tipo 
                    && x.DataComprovante != null && x.DataComprovante.Value.CompareTo(dataInicio) >= 0
                    && x.DataComprovante.Value.CompareTo(datafim) <= 0)
                .ToList();
        }

        /// <summary>
        /// The query is deferred: it runs when enumerated and runs again on each enumeration, using
        /// the repository's context.
        /// </summary>
        public IEnumerable<MovimentoFormaPagamentoTEF> GetPorCaixaVinculadosMovimento(long caixaId)
        {
            return context.MovimentoFormaPagamentoTEF.AsNoTracking().Where(w => w.CaixaID == caixaId && w.MovimentoFormaPagamentoID != null);
        }

        /// <summary>
        /// Complement of GetPorCaixaVinculadosMovimento: these are the cashier's records not yet
        /// linked to a payment, which the pending-payment methods below work with.
        /// </summary>
        public IEnumerable<MovimentoFormaPagamentoTEF> GetPorCaixaNaoVinculadosMovimento(long caixaId)
        {
            return context.MovimentoFormaPagamentoTEF.AsNoTracking().Where(w => w.CaixaID == caixaId && w.MovimentoFormaPagamentoID == null);
        }

        public List<string> GerarVendaConciliacao(ExportacaoVendaViewModel exportacao, Usuario usuario)
        {
            // The time part is literal text in the format, so the range spans whole days, from
            // 00:00:00.000 on the start day to 23:59:59.997 on the end day.
            string inicio = exportacao.Inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string fim = exportacao.Fim.ToString("MM/dd/yyyy 23:59:59.997");
            List<string> resultado;

            // Default fourth column is a constant '0'. With this default, the query keeps only
            // payments whose FormaPagamento has TEF = 1 and whose TEF record has no
            // CanceladoViaUnica. Because of the LEFT JOIN, a payment without a TEF record also has
            // a null CanceladoViaUnica and passes this test.
            string campoSoma = "'0' + ';' +";
            string campoPesquisa = "AND FP.TEF = 1\r\n\t\t\t\t\t\t\t\tAND MTEF.CanceladoViaUnica IS NULL";

            // The TEF export keeps the default filter and replaces only the fourth column with a
            // code chosen from the acquirer and the card name suffix. In this nested CASE the
            // first matching WHEN decides the result, so a HIPERCARD suffix yields 203 before the
            // plain HIPER test is reached.
            if (exportacao.TEF)
            {
                campoSoma = @"CASE WHEN (Adiquirente = 'GETNET' OR Adiquirente = 'REDE') AND Finalizadora LIKE '%MASTERCARD' THEN '202'
							ELSE CASE WHEN (Adiquirente = 'GETNET' OR Adiquirente = 'REDE') AND Finalizadora LIKE '%VISA' THEN '201' 
							ELSE CASE WHEN (Adiquirente = 'GETNET' OR Adiquirente = 'REDE') AND Finalizadora LIKE '%ELO' THEN '270' 
							ELSE CASE WHEN (Adiquirente = 'GETNET' OR Adiquirente = 'REDE') AND Finalizadora LIKE '%HIPERCARD' THEN '203' 
							ELSE CASE WHEN (Adiquirente = 'GETNET' OR Adiquirente = 'REDE') AND Finalizadora LIKE '%HIPER' THEN '203' 
							ELSE CASE WHEN (Adiquirente = 'GETNET' OR Adiquirente = 'REDE') AND Finalizadora LIKE '%AMEX' THEN '204' 
							ELSE CASE WHEN (Adiquirente = 'GETNET' OR Adiquirente = 'REDE') AND Finalizadora LIKE '%Tricard' THEN '0000' 
							ELSE CASE WHEN (Adiquirente = 'GETNET' OR Adiquirente = 'REDE') AND Finalizadora LIKE '%Calcard' THEN '0000' 
							ELSE CASE WHEN Finalizadora = 'ForthBrasil'  THEN '9'
							ELSE CASE WHEN Adiquirente = 'NAO ENCONTRADO' OR Adiquirente <> 'GETNET' THEN '0000'
							END END END END END END END END END + ';' +";
            }
            else
            {
                // Non-TEF exports drop both TEF conditions and filter by the caller's
                // FormaPagamento IDs, joined as a comma list such as "3,7,12".
                string ids = string.Join(",", exportacao.FormaPagamentoIds);
                campoPesquisa = $" AND FP.ID IN ({ids})";
            }

            // The inner query parses receipt text with CHARINDEX/SUBSTRING at fixed offsets and
            // lengths. CHARINDEX returns 0 when the marker is absent, so the slice then starts at
            // the offset itself. For example, if 'ESTAB' is missing, +6 makes the 9-character
            // slice start at position 6. The LEFT JOIN keeps payments that have no TEF row; for
            // them Valor falls back to MFP.Valor and most other fields take their '0' defaults.
            // The outer query joins the fields with ';'. Its last field is
            // authorization|control|NSU, or just '0' when there is no authorization code.
            var sql = $@"SELECT
							Id_empresa + ';' + 
							Data_venda + ';' +
							Estabelecimento + ';' +
							{campoSoma}							
							CASE WHEN (TipoCartao <> '' AND TipoCartao IS NOT NULL) AND Descricao IS NULL THEN TipoCartao 
							ELSE CASE WHEN Descricao IS NULL THEN '0' ELSE LTRIM(RTRIM(Descricao)) END END + ';' +
							CASE WHEN Valor IS NULL THEN 'SEM VALOR' ELSE CONVERT(VARCHAR(20), Valor) END + ';' +
							Movimento + ';' +
							CASE WHEN Numparcelas IS NULL THEN '0' ELSE CONVERT(VARCHAR(10), Numparcelas) END + ';' +
							CASE WHEN CodigoAutorizacao IS NULL THEN '0' ELSE CodigoAutorizacao + '|' + CodigoControle+ '|' + NSU END 
	
						FROM 
						(
						SELECT 
							'1' Id_empresa, 
							CONVERT(VARCHAR(10), M.Emissao, 103) AS Data_venda,
							CASE WHEN MTEF.ViaUnica IS NOT NULL THEN
								CASE WHEN CHARINDEX('GETNET', MTEF.ViaUnica) > 0 THEN
									SUBSTRING(MTEF.ViaUnica, CHARINDEX('L:', MTEF.ViaUnica) + 2, 9)
								ELSE
									SUBSTRING(MTEF.ViaUnica, CHARINDEX('ESTAB', MTEF.ViaUnica) + 6, 9) 
								END
							ELSE
								CASE WHEN CHARINDEX('GETNET', MTEF.ViaEstabelecimento) > 0 THEN
									SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('L:', MTEF.ViaEstabelecimento) + 2, 9)
								ELSE
									--SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('ESTAB', MTEF.ViaEstabelecimento) + 6, 9) 
									CASE WHEN CHARINDEX('PIX', MTEF.ViaEstabelecimento) > 0 THEN
										SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('CODIGO ESTAB.', MTEF.ViaEstabelecimento) + 15, 15)
									ELSE
										SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('ESTAB', MTEF.ViaEstabelecimento) + 6, 9) 
									END
								END
							END Cod_loja, 
							CASE WHEN MTEF.NomeCartaoOuAdministradora IS NULL THEN 
								CASE WHEN CHARINDEX('REDE', MTEF.ViaEstabelecimento) > 0 THEN
									SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('REDE', MTEF.ViaEstabelecimento) + 10, 23)
								ELSE
									--SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('REDE', MTEF.ViaEstabelecimento) + 10, 23) 
									CASE WHEN CHARINDEX('PIX', MTEF.ViaEstabelecimento) > 0 THEN  
										SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('PIX', MTEF.ViaEstabelecimento) , 3)
									ELSE
										SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('REDE', MTEF.ViaEstabelecimento) + 10, 23)
									END
								END
							ELSE MTEF.NomeCartaoOuAdministradora END Finalizadora ,  
							CASE WHEN MTEF.NomeCartaoOuAdministradora IS NULL THEN 
								CASE WHEN CHARINDEX('REDE', MTEF.ViaEstabelecimento) > 0 THEN
									SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('REDE', MTEF.ViaEstabelecimento) + 10, 23)
								ELSE
									--SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('REDE', MTEF.ViaEstabelecimento) + 10, 23) 
									CASE WHEN CHARINDEX('PIX', MTEF.ViaEstabelecimento) > 0 THEN  
										SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('PIX', MTEF.ViaEstabelecimento) , 3)
									ELSE
										SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('REDE', MTEF.ViaEstabelecimento) + 10, 23)
									END
								END
							ELSE MTEF.NomeCartaoOuAdministradora END Descricao, 
							CASE WHEN MTEF.Valor IS NULL THEN MFP.Valor ELSE MTEF.Valor END Valor,
							--CASE WHEN ISNULL(MTEF.QtdeParcelas, 0) = 0 THEN '1' ELSE MTEF.QtdeParcelas END Numparcelas, 
							CASE WHEN ISNULL(MTEF.QtdeParcelas, 0) = 0 THEN  
								CASE WHEN CHARINDEX('PARCELAS', MTEF.ViaEstabelecimento) > 0 THEN
									SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('PARCELAS', MTEF.ViaEstabelecimento) + 11, 2) 
								ELSE
									'0'
								END	
							ELSE MTEF.QtdeParcelas END Numparcelas, 
							CASE WHEN MTEF.NSUOriginal IS NULL THEN '0' ELSE MTEF.NSUOriginal END  NSU,
							E.CNPJ Estabelecimento,
							M.Codigo Movimento,
							CASE WHEN NOT (CHARINDEX('REDE GETNET', MTEF.TipoCartao) > 0 OR 
									  CHARINDEX('CNPJ', MTEF.TipoCartao) > 0 OR
									  CHARINDEX('USO DE SENHA PESSOAL.', MTEF.TipoCartao) > 0 OR
									  MTEF.TipoCartao = '') THEN MTEF.TipoCartao
							ELSE
								'' 
							END TipoCartao,
							CASE WHEN  MTEF.ViaUnica IS NOT NULL THEN 
								CASE WHEN CHARINDEX('GETNET', MTEF.ViaUnica) > 0 THEN
									SUBSTRING(MTEF.ViaUnica, CHARINDEX('GETNET', MTEF.ViaUnica), 6) 
								ELSE
									CASE WHEN CHARINDEX('REDE', MTEF.ViaUnica) > 0  THEN
										SUBSTRING(MTEF.ViaUnica, CHARINDEX('REDE', MTEF.ViaUnica), 4) 
									ELSE
										'NAO ENCONTRADO'
									END
								END
							ELSE
								CASE WHEN CHARINDEX('GETNET', MTEF.ViaEstabelecimento) > 0 THEN
									SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('GETNET', MTEF.ViaEstabelecimento), 6) 
								ELSE
									CASE WHEN CHARINDEX('REDE', MTEF.ViaEstabelecimento) > 0  THEN
										SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('REDE', MTEF.ViaEstabelecimento), 4) 
									ELSE
										'NAO ENCONTRADO'
									END
								END
							END Adiquirente, 
							CASE WHEN MTEF.CodigoAutorizacao IS NULL THEN '0' ELSE MTEF.CodigoAutorizacao END  CodigoAutorizacao, 
							CASE WHEN MTEF.ViaUnica IS NULL THEN MTEF.ViaEstabelecimento ELSE MTEF.ViaUnica END  ViaUnica,
							CASE WHEN MFP.NSU IS NULL THEN '0' ELSE MFP.NSU END POSNSU,
							--CASE WHEN MTEF.CodigoControle IS NULL THEN '0' ELSE MTEF.CodigoControle END CodigoControle
							CASE WHEN MTEF.CodigoControle IS NULL THEN '0' ELSE 
								CASE WHEN CHARINDEX('PIX', MTEF.ViaEstabelecimento) > 0 THEN  
									SUBSTRING(MTEF.ViaEstabelecimento, CHARINDEX('TXID', MTEF.ViaEstabelecimento) + 11, 34)
								ELSE
									MTEF.CodigoControle
								END
							END CodigoControle
						FROM
							Movimentacao.Movimento M
							INNER JOIN Movimentacao.MovimentoFormaPagamento MFP ON M.ID = MFP.MovimentoID
							INNER JOIN Financeiro.FormaPagamento FP ON MFP.FormaPagamentoID = FP.ID
							LEFT JOIN Movimentacao.MovimentoFormaPagamentoTEF MTEF ON MFP.ID = MTEF.MovimentoFormaPagamentoID
							INNER JOIN Estabelecimento E ON M.EstabelecimentoID = E.ID
						WHERE
							M.EmpresaID = {usuario.EmpresaID}					
							AND M.EstabelecimentoID = {exportacao.EstabelecimentoID}
							AND M.Emissao BETWEEN '{inicio}' AND '{fim}'							
							{campoPesquisa}
					    ) x
						order by Data_venda";

            // Each result row is a single concatenated column, which SqlQuery maps to one string
            // per export line, ordered by the dd/mm/yyyy sale-date text.
            resultado = context.Database.SqlQuery<string>(sql).ToList();
            return resultado;
        }

        /// <summary>
        /// Returns a tracked record, so the caller can change it and save. Records whose GUID is in
        /// guids are skipped, so repeated calls with a growing list hand out different records with
        /// the same value. For example, given two pending 50.00 records, passing the first one's
        /// GUID returns the second. Value matching is exact.
        /// </summary>
        public MovimentoFormaPagamentoTEF GetPendenteComValorDigitado(long caixaId, decimal valor, IEnumerable<Guid> guids, byte operacaoTipo)
        {
            return context.MovimentoFormaPagamentoTEF.FirstOrDefault(f => f.CaixaID == caixaId && f.MovimentoFormaPagamentoID == null && f.Valor == valor && !guids.Contains(f.GUID) && f.FormaPagamentoOperacao == operacaoTipo);
        }

        /// <summary>
        /// Links a record to a payment by overwriting its GUID with the payment's GUID. Success is
        /// set to true only after the save completes; a missing ID returns a message instead.
        /// </summary>
        public GenericSimpleResult AtualizaPagamentoPendente(long id, Guid movimentoFormaPagamentoGuid)
        {
            var retorno = new GenericSimpleResult();

            try {
                MovimentoFormaPagamentoTEF tef = context.MovimentoFormaPagamentoTEF.FirstOrDefault(f => f.ID == id);

                if (tef == null)
                {
                    retorno.Message = "Pagamento não encontrado";
                    return retorno;
                }

                tef.GUID = movimentoFormaPagamentoGuid;
                context.SaveChangesBasic();

                retorno.Success = true;
            }
            catch (Exception e)
            {
                // Exceptions from the lookup or save come back as the message built by
                // InnerException.Exception rather than being thrown, so callers must check
                // Success.
                retorno.Message = Infra.Resource.InnerException.Exception(e, false);
            }

            return retorno;
        }

        public string ObjetoParaJson(MovimentoFormaPagamentoTEF movimentoFormaPagamentoTEF)
        {
            // Nullable dates become empty strings rather than null. DataComprovante uses
            // ToShortDateString, so its text follows the current culture.
            return JsonConvert.SerializeObject(new { GUID = movimentoFormaPagamentoTEF.GUID, CaixaId = movimentoFormaPagamentoTEF.CaixaID, Valor = movimentoFormaPagamentoTEF.Valor, Tipo = movimentoFormaPagamentoTEF.Tipo, FormaPagamentoFintech = movimentoFormaPagamentoTEF.FormaPagamentoFintech, FormaPagamentoOperacao = movimentoFormaPagamentoTEF.FormaPagamentoOperacao, FormaPagamentoTipo = movimentoFormaPagamentoTEF.FormaPagamentoTipo, Operadora = movimentoFormaPagamentoTEF.Operadora, FormaPagamentoId = movimentoFormaPagamentoTEF.FormaPagamentoID, DataComprovante = movimentoFormaPagamentoTEF.DataComprovante.HasValue ? movimentoFormaPagamentoTEF.DataComprovante.Value.ToShortDateString() : "", HoraComprovante = movimentoFormaPagamentoTEF.HoraComprovante.HasValue ? movimentoFormaPagamentoTEF.HoraComprovante.Value.ToString() : "", CodigoControle = movimentoFormaPagamentoTEF.CodigoControle, JSONPagamento = movimentoFormaPagamentoTEF.JSONPagamento, Identificacao = movimentoFormaPagamentoTEF.Identificacao, QrCode = movimentoFormaPagamentoTEF.QrCode, Link = movimentoFormaPagamentoTEF.Link });
        }
    }
}
