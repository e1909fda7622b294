/*
 * Reads and builds payment-method lines of movements through the shared context inherited from
 * GenericRepository. A line belongs to a cash register in one of two ways: through its movement's
 * CaixaID, or as an advance tagged with the register's GUID in CaixaAdiantamentoGUID.
 * ViewModelParaPagamento turns a posted payment into an entity that it does not add to the
 * context. When the payment has an NSU, it also saves a TEF record that shares the entity's GUID.
 * CancelarPagamentoTEF later finds that TEF record by the same GUID and writes the cancellation
 * receipt data onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Movimentacao;
using Models;
using System.Data;
using Models.Financeiro;
using Models.Movimentacao;
using System.Data.Entity;
using Models.Seguranca;
using Infra.Resource;
using Enumerador;

namespace Repository.Movimentacao
{
	public class MovimentoFormaPagamentoRepository : GenericRepository<Models.Movimentacao.MovimentoFormaPagamento>
	{
		public MovimentoFormaPagamentoRepository(Models.EntitiesContext context)
			: base(context)
		{
		}

		/// <summary>
		/// A line matches in one of two cases. A regular line (no advance GUID) matches when its
		/// movement is confirmed and sits in register caixaId. An advance line matches when it is
		/// tagged with caixaGuid and its movement is pending or confirmed. So a pending movement
		/// counts only as an advance.
		/// </summary>
		public List<PosicaoCaixaMovimentacaoPorFormaPagamentoViewModel> ObterMovimentosPorFormaPagamento(long caixaId, Guid caixaGuid, int formaPagamentoId)
		{
			return context.MovimentoFormaPagamento
				.AsNoTracking()
				.Where(f => f.FormaPagamentoID == formaPagamentoId && ((f.CaixaAdiantamentoGUID == null && f.Movimento.CaixaID != null && f.Movimento.CaixaID.Value == caixaId && f.Movimento.Situacao == (byte)Movimento.SituacaoMovimento.Confirmado)
					|| (f.CaixaAdiantamentoGUID != null && f.CaixaAdiantamentoGUID.Value == caixaGuid && (f.Movimento.Situacao == (byte)Movimento.SituacaoMovimento.Pendente || f.Movimento.Situacao == (byte)Movimento.SituacaoMovimento.Confirmado))))
				.Select(s => new PosicaoCaixaMovimentacaoPorFormaPagamentoViewModel
				{
					Codigo = s.Movimento.Codigo,
					Emissao = s.Movimento.Emissao,
					Situacao = s.Movimento.Situacao,
					Valor = s.Valor
				}).ToList();
		}

		/// <summary>
		/// Returns only paid advance lines of one movement in the given company that are tagged
		/// with caixaGuid, projected to form name, inclusion time and value.
		/// </summary>
		public List<PosicaoCaixaFormaPagamentoViewModel> ObterPagamentosAdiantamento(int empresaId, Guid caixaGuid, long movimentoId)
		{
			return context.MovimentoFormaPagamento
				.AsNoTracking()
				.Where(f => f.Movimento.ID == movimentoId && f.Movimento.EmpresaID == empresaId && (f.CaixaAdiantamentoGUID != null && f.CaixaAdiantamentoGUID.Value == caixaGuid && f.Pago))
				.Select(s => new PosicaoCaixaFormaPagamentoViewModel
				{
					Nome = s.FormaPagamento.Nome,
					Inclusao = s.Inclusao,
					Total = s.Valor
				}).ToList();
		}

		/// <summary>
		/// The query has no AsNoTracking, so the returned entities are tracked and changes to them
		/// are saved with the context. An empty caixaId list makes Contains false for every row,
		/// giving an empty result.
		/// </summary>
		public List<MovimentoFormaPagamento> GetPagamentosPorCaixasPorFormaPagamento(int empresaId, List<long> caixaId, int formaPagamentoId)
		{
			return context.MovimentoFormaPagamento
				.Where(w => w.Movimento.EmpresaID == empresaId && w.FormaPagamentoID == formaPagamentoId && w.Movimento.Natureza == (short)Enumerador.Movimentacao.MovimentoNatureza.Entrada && w.Movimento.CaixaID != null && caixaId.Contains(w.Movimento.CaixaID.Value))
				.ToList();
		}

		/// <summary>
		/// Matches paid lines tagged with caixaGuid in the user's company, untracked.
		/// </summary>
		public List<MovimentoFormaPagamento> GetAdiantamentosCaixa(long caixaId, Guid caixaGuid, Usuario usuario)
		{
			var query = context.MovimentoFormaPagamento.AsNoTracking().Where(f => f.Movimento.EmpresaID == usuario.EmpresaID && (f.CaixaAdiantamentoGUID != null && f.CaixaAdiantamentoGUID.Value == caixaGuid && f.Pago));

			return query.ToList();
		}

		/// <summary>
		/// Returns every line of the movement, untracked, in no stated order.
		/// </summary>
		public List<MovimentoFormaPagamento> ObterPorMovimentoID(long id)
		{
			return context.MovimentoFormaPagamento.AsNoTracking().Where(w => w.MovimentoID == id).ToList();
		}

		/// <summary>
		/// The returned entity is not added to the context, so saving it is left to the caller.
		/// Only the TEF record below is saved inside this method.
		/// </summary>
		public Models.Movimentacao.MovimentoFormaPagamento ViewModelParaPagamento(PagamentoFormaViewModel viewModel, Models.Movimentacao.Caixa caixa, bool adiantamento)
		{
			Models.Movimentacao.MovimentoFormaPagamento movimentoFormaPagamento = new Models.Movimentacao.MovimentoFormaPagamento()
			{
				Inclusao = DateTime.Now,
				Edicao = DateTime.Now,
			};

			// A GUID sent with the view model is kept; otherwise a new one is made. The TEF record
			// reuses this GUID, and that shared value is the only link CancelarPagamentoTEF uses
			// to find it.
			if (viewModel.GUID != Guid.Empty)
				movimentoFormaPagamento.GUID = viewModel.GUID;
			else
				movimentoFormaPagamento.GUID = Guid.NewGuid();

			movimentoFormaPagamento.FormaPagamentoID = viewModel.FormaPagamentoId;

			// A CondicaoPagamentoId of zero or less leaves the condition unset.
			if (viewModel.CondicaoPagamentoId > 0)
				movimentoFormaPagamento.CondicaoPagamentoID = viewModel.CondicaoPagamentoId;

			movimentoFormaPagamento.Valor = viewModel.Valor;
			movimentoFormaPagamento.NSU = viewModel.NSUOriginal;
			movimentoFormaPagamento.CodigoAutorizacao = viewModel.CodigoAutorizacao;

			// Setting CaixaAdiantamentoGUID is what makes the queries in this class treat the line
			// as an advance.
			if (adiantamento)
				movimentoFormaPagamento.CaixaAdiantamentoGUID = caixa.GUID;

			// A non-empty NSUOriginal marks a card transaction, which sets TEF and creates the TEF
			// record. A null or empty NSU creates nothing extra.
			if (!string.IsNullOrEmpty(viewModel.NSUOriginal))
			{
				movimentoFormaPagamento.TEF = true;
				// The payment form is read to copy its Tipo, ID and OperacaoTipo onto the TEF
				// record.
				FormaPagamento formaPagamento = context.FormaPagamento.AsNoTracking().FirstOrDefault(f => f.ID == viewModel.FormaPagamentoId);

				// The date and time strings are parsed with Convert.ToDateTime and TimeSpan.Parse
				// under the current culture. Empty strings become null, and malformed text throws
				// FormatException.
				MovimentoFormaPagamentoTEF movimentoFormaPagamentoTEF = new MovimentoFormaPagamentoTEF
				{
					CaixaID = caixa.ID,
					GUID = movimentoFormaPagamento.GUID,
					Inclusao = DateTime.Now,
					Edicao = DateTime.Now,
					CodigoAutorizacao = viewModel.CodigoAutorizacao,
					CodigoControle = viewModel.CodigoControle,
					CodigoEstabelecimento = viewModel.CodigoEstabelecimento,
					DataComprovante = !string.IsNullOrEmpty(viewModel.DataComprovanteAPI) ? Convert.ToDateTime(viewModel.DataComprovanteAPI) : (DateTime?)null,
					DataHoraRedeOriginal = !string.IsNullOrEmpty(viewModel.DataHoraRedeOriginalAPI) ? Convert.ToDateTime(viewModel.DataHoraRedeOriginalAPI) : (DateTime?)null,
					DataPreDatado = !string.IsNullOrEmpty(viewModel.DataPreDatadoAPI) ? Convert.ToDateTime(viewModel.DataPreDatadoAPI) : (DateTime?)null,
					HoraComprovante = !string.IsNullOrEmpty(viewModel.HoraComprovanteAPI) ? TimeSpan.Parse(viewModel.HoraComprovanteAPI) : (TimeSpan?)null,
					Identificacao = viewModel.Identificacao,
					IdentificadorCliente = viewModel.IdentificadorCliente,
					JSONAutorizado = viewModel.JSONAutorizado,
					JSONPagamento = viewModel.JSONPagamento,
					NomeCartaoOuAdministradora = viewModel.NomeCartaoOuAdministradora,
					NSUOriginal = viewModel.NSUOriginal,
					NumeroCartao = viewModel.NumeroCartao,
					NumeroLogicoTerminal = viewModel.NumeroLogicoTerminal,
					Operacao = viewModel.Operacao,
					Operadora = viewModel.Operadora,
					QtdeParcelas = viewModel.QtdeParcelas,
					RedeAdquirente = viewModel.RedeAdquirente,
					Tipo = formaPagamento.Tipo,
					TipoCartao = viewModel.TipoCartao,
					TipoFinanciamento = viewModel.TipoFinanciamento,
					ViaCliente = viewModel.ViaCliente,
					ViaEstabelecimento = viewModel.ViaEstabelecimento,
					ViaReduzida = viewModel.ViaReduzida,
					ViasComprovante = viewModel.ViasComprovante,
					ViaUnica = viewModel.ViaUnica,
					Valor = movimentoFormaPagamento.Valor,
					JSONCancelado = viewModel.JSONCancelado,
					FormaPagamentoID = formaPagamento.ID
				};

				// OperacaoTipo is nullable, so it is cast to byte only when present; otherwise
				// FormaPagamentoOperacao keeps its default.
				if (formaPagamento.OperacaoTipo != null)
					movimentoFormaPagamentoTEF.FormaPagamentoOperacao = (byte)formaPagamento.OperacaoTipo;

				movimentoFormaPagamentoTEF.FormaPagamentoTipo = formaPagamento.Tipo;

				context.MovimentoFormaPagamentoTEF.Add(movimentoFormaPagamentoTEF);
				// The TEF row is persisted here, while the returned payment line is still
				// unattached.
				context.SaveChangesBasic();
			}
			return movimentoFormaPagamento;
		}

		/// <summary>
		/// Success is set to true only after the final save. Every early exit and every exception
		/// leaves it false, with the reason in Message.
		/// </summary>
		public GenericSimpleResult CancelarPagamentoTEF(PagamentoViewModel pagamento)
		{
			GenericSimpleResult result = new GenericSimpleResult();

			try
			{
				// Zero ids are rejected in this order: movement, cash register, advance. Only the
				// first missing id is reported.
				if (pagamento.MovimentoId == 0)
				{
					result.Message = "Movimento não informado";
					return result;
				}

				if (pagamento.CaixaId == 0)
				{
					result.Message = "Caixa não informado";
					return result;
				}

				if (pagamento.AdiantamentoId == 0)
				{
					result.Message = "Adiantamento não informado";
					return result;
				}

				var entidade = context.Movimento.FirstOrDefault(f => f.ID == pagamento.MovimentoId);
				// AdiantamentoId is matched against the ID of a line in the movement's own
				// collection, so a line from another movement is not found.
				var movimentoFormaPagamento = entidade.MovimentoFormaPagamento.FirstOrDefault(f => f.ID == pagamento.AdiantamentoId);

				if (movimentoFormaPagamento == null)
				{
					result.Message = "Pagamento não encontrado";
					return result;
				}

				Caixa caixa = context.Caixa.FirstOrDefault(f => f.ID == pagamento.CaixaId);

				if (caixa == null)
				{
					result.Message = "Caixa não encontrado";
					return result;
				}

				// A line with no advance GUID never equals the register's GUID, so non-advance
				// lines are rejected here.
				if (movimentoFormaPagamento.CaixaAdiantamentoGUID != caixa.GUID)
				{
					result.Message = "Esse adiantamento não pertence a esse caixa";
					return result;
				}

				// When no TEF record has this GUID, or when the posted list is empty, nothing is
				// copied, yet the save still runs and the result reports success.
				var movimentoFormaPagamentoTEF = context.MovimentoFormaPagamentoTEF.FirstOrDefault(f => f.GUID == movimentoFormaPagamento.GUID);

				if (movimentoFormaPagamentoTEF != null)
				{
					// Only the first posted payment entry is read as the cancellation result.
					var resultadoAPI = pagamento.MovimentoFormaPagamento.FirstOrDefault();

					if (resultadoAPI != null)
					{
						movimentoFormaPagamentoTEF.CanceladoViaCliente = resultadoAPI.CanceladoViaCliente;
						movimentoFormaPagamentoTEF.CanceladoViaEstabelecimento = resultadoAPI.CanceladoViaEstabelecimento;
						movimentoFormaPagamentoTEF.CanceladoViaReduzida = resultadoAPI.CanceladoViaReduzida;
						movimentoFormaPagamentoTEF.CanceladoViaUnica = resultadoAPI.CanceladoViaUnica;
						movimentoFormaPagamentoTEF.NSUCancelamento = resultadoAPI.NSUCancelamento;
					}
				}

				context.SaveChangesBasic();
				result.Success = true;
			}
			catch (Exception e)
			{
				// The exception is turned into message text through InnerException.Exception.
				result.Message = InnerException.Exception(e, false);
			}

			return result;
		}

		/// <summary>
		/// Matches entry movements of the register's company and establishment for the given form.
		/// A line qualifies if it was sold in this register with an authorized user set, or if it
		/// is an advance tagged with the register's GUID. The results are tracked.
		/// </summary>
		public List<MovimentoFormaPagamento> GetVendasPorFormaPagamentoCaixa(Models.Movimentacao.Caixa caixa, long formapagamentoid)
		{
			return context.MovimentoFormaPagamento.Where(x => x.Movimento.EmpresaID == caixa.EmpresaID
				&& x.Movimento.EstabelecimentoID == caixa.EstabelecimentoID.Value
				&& x.Movimento.Natureza == (short)Enumerador.Movimentacao.MovimentoNatureza.Entrada
				&& x.FormaPagamentoID == formapagamentoid
				&& ((x.Movimento.CaixaID != null && x.Movimento.CaixaID.Value == caixa.ID && x.Movimento.UsuarioAutorizadoID != null)
				|| (x.CaixaAdiantamentoGUID.HasValue && x.CaixaAdiantamentoGUID.Value == caixa.GUID))).ToList();
		}
	}
}
