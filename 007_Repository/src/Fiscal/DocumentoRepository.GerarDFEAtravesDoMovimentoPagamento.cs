/*
 * Copies a movement's payment entries onto a fiscal document's payment lines, after checking that
 * each payment method exists and belongs to the user's company. With more than ten entries, the
 * entries are merged per payment method into single-installment lines, and any shortfall against
 * the note total is added to one line. Otherwise each entry maps to its own line, carrying its
 * installments and NSU. Existing document lines are matched by GUID, so a repeated run updates
 * them instead of creating new ones.
 */
using System;
using Models.Fiscal;
using System.Linq;
using Models.Movimentacao;
using Infra.Resource;
using System.Data.Entity;

namespace Repository.Fiscal
{
	public partial class DocumentoRepository : GenericRepository<Documento>
	{
		/// <summary>
		/// The document is passed by ref, but only its DocumentoFormaPagamento collection and the
		/// items in it are changed.
		/// </summary>
		private void GerarDFEAtravesDoMovimentoPagamento(ref Documento documento, Movimento movimento, Models.Seguranca.Usuario usuario)
		{
			try
			{
				Repository.Financeiro.FormaPagamentoRepository formaPagamentoRepository = new Repository.Financeiro.FormaPagamentoRepository(context);

				// Above ten entries the grouped path is taken, and each payment method becomes one
				// line holding the sum of its entries.
				if (movimento.MovimentoFormaPagamento.Count > 10)
				{
					var movimentosFormasPagamento =
						from s in movimento.MovimentoFormaPagamento
						group s by s.FormaPagamentoID into g
						select g;

					foreach (var item in movimentosFormasPagamento)
					{
						var formaPagamento = formaPagamentoRepository.ObterPorId(item.Key);

						// A payment method that is missing, or that belongs to another company,
						// stops the whole generation, and no further lines are processed.
						if (formaPagamento == null || formaPagamento.EmpresaID != usuario.EmpresaID)
						{
							throw new Exception("Forma de Pagamento não encontrado, por isso não pode gerar o documento fiscal");
						}

						// Only the first entry of the group supplies the GUID used to find or
						// create the document line, so the other entries' GUIDs are ignored.
						var movimentoFormaPagamento = movimento.MovimentoFormaPagamento.FirstOrDefault(f => f.FormaPagamentoID == item.Key);

						DocumentoFormaPagamento documentoFormaPagamento = documento.DocumentoFormaPagamento.FirstOrDefault(x => x.GUID == movimentoFormaPagamento.GUID);

						if (documentoFormaPagamento == null)
						{
							documentoFormaPagamento = new DocumentoFormaPagamento();
							documentoFormaPagamento.Inclusao = DateTime.Now;
							documentoFormaPagamento.Edicao = DateTime.Now;
							documentoFormaPagamento.GUID = movimentoFormaPagamento.GUID;
						}

						documentoFormaPagamento.FormaPagamentoID = formaPagamento.ID;
						documentoFormaPagamento.FormaPagamentoTipo = formaPagamento.Tipo;
						documentoFormaPagamento.FormaPagamentoOperacao = formaPagamento.OperacaoTipo == null ? (byte)0x0 : formaPagamento.OperacaoTipo.Value;
						documentoFormaPagamento.CredenciadoraCartao = formaPagamento.CredenciadoraCartao;
						documentoFormaPagamento.QtdeParcelas = 1;
						// In this path the group sum is not rounded, while the per-entry path
						// rounds each value to two decimals.
						documentoFormaPagamento.Valor = item.Sum(s => s.Valor);
						documentoFormaPagamento.ValorBruto = documentoFormaPagamento.Valor;
						documentoFormaPagamento.CodigoAutorizacao = "";
						documentoFormaPagamento.Bandeira = "99";

						if (formaPagamento.PessoaID != null)
						{
							var pessoa = context.Pessoa.FirstOrDefault(f => f.ID == formaPagamento.PessoaID);

							if (pessoa != null)
							{
								documentoFormaPagamento.AdmCNPJ = pessoa.CNPJ;
							}
						}

						documento.DocumentoFormaPagamento.Add(documentoFormaPagamento);
					}

					// Tops up one line so the payments cover TotalNota, for example when the total
					// is 100.00 and the lines sum to 99.98.
					var vl_total_recebido = documento.DocumentoFormaPagamento.Sum(s => s.Valor);

					if (vl_total_recebido < documento.TotalNota)
					{
						decimal diferenca = documento.TotalNota - vl_total_recebido;

						if (diferenca >= 0)
						{
							// Takes the first line in collection order whose value exceeds the
							// gap. If no line is larger than the gap, no adjustment is made.
							var formaMaior = documento.DocumentoFormaPagamento.FirstOrDefault(f => f.Valor > diferenca);

							if (formaMaior != null)
							{
								// A gap below one cent becomes a cent, so the rounding below still
								// changes the value, for example 40.00 + 0.004 gives 40.01.
								if (diferenca < 0.01M)
								{
									diferenca = 0.01M;
								}

								var valor = Math.Round(formaMaior.Valor + diferenca, 2);

								formaMaior.Valor = valor;
								formaMaior.ValorBruto = valor;
							}
						}
					}
				}
				else
				{
					foreach (var item in movimento.MovimentoFormaPagamento)
					{
						var formaPagamento = formaPagamentoRepository.ObterPorId(item.FormaPagamentoID);

						if (formaPagamento == null || formaPagamento.EmpresaID != usuario.EmpresaID)
						{
							throw new Exception("Forma de Pagamento não encontrado, por isso não pode gerar o documento fiscal");
						}

						DocumentoFormaPagamento documentoFormaPagamento = documento.DocumentoFormaPagamento.FirstOrDefault(x => x.GUID == item.GUID);

						if (documentoFormaPagamento == null)
						{
							documentoFormaPagamento = new DocumentoFormaPagamento();
							documentoFormaPagamento.Inclusao = DateTime.Now;
							documentoFormaPagamento.Edicao = DateTime.Now;
							documentoFormaPagamento.GUID = item.GUID;
						}

						documentoFormaPagamento.FormaPagamentoID = formaPagamento.ID;
						documentoFormaPagamento.FormaPagamentoTipo = formaPagamento.Tipo;
						documentoFormaPagamento.FormaPagamentoOperacao = formaPagamento.OperacaoTipo == null ? (byte)0x0 : formaPagamento.OperacaoTipo.Value;
						documentoFormaPagamento.CredenciadoraCartao = formaPagamento.CredenciadoraCartao;
						// Here the entry's own installment count and NSU are kept, while the
						// grouped path uses 1 and an empty code.
						documentoFormaPagamento.QtdeParcelas = item.QtdeParcelas;
						documentoFormaPagamento.Valor = Math.Round(item.Valor, 2);
						documentoFormaPagamento.ValorBruto = Math.Round(item.Valor, 2);
						documentoFormaPagamento.CodigoAutorizacao = item.NSU;
						documentoFormaPagamento.Bandeira = "99";

						if (formaPagamento.PessoaID != null)
						{
							var pessoa = context.Pessoa.FirstOrDefault(f => f.ID == formaPagamento.PessoaID);

							if (pessoa != null)
							{
								documentoFormaPagamento.AdmCNPJ = pessoa.CNPJ;
							}
						}

						foreach (var parcela in item.MovimentoFormaPagamentoParcela)
						{
							// Installments are matched to existing ones by sequence number, and a
							// new object is used when no match is found.
							DocumentoFormaPagamentoParcela documentoFormaPagamentoParcela = documentoFormaPagamento.DocumentoFormaPagamentoParcela.FirstOrDefault(x => x.Parcela == parcela.Sequencia) ?? new DocumentoFormaPagamentoParcela();

							if (documentoFormaPagamentoParcela != null)
							{
								documentoFormaPagamentoParcela.DocumentoFormaPagamentoID = documentoFormaPagamento.ID;
								documentoFormaPagamentoParcela.Parcela = parcela.Sequencia;
								documentoFormaPagamentoParcela.Vencimento = parcela.Vencimento;
								documentoFormaPagamentoParcela.Valor = parcela.Valor;

								// An ID of zero marks an installment created just above, so only
								// that one gets timestamps and a fresh GUID and is attached to the
								// line.
								if (documentoFormaPagamentoParcela.ID == 0)
								{
									documentoFormaPagamentoParcela.Inclusao = DateTime.Now;
									documentoFormaPagamentoParcela.Edicao = DateTime.Now;
									documentoFormaPagamentoParcela.GUID = Guid.NewGuid();

									documentoFormaPagamento.DocumentoFormaPagamentoParcela.Add(documentoFormaPagamentoParcela);
								}
							}
						}

						// The Contains check stops a line that was found by GUID from being added
						// a second time.
						if (!documento.DocumentoFormaPagamento.Contains(documentoFormaPagamento))
						{
							documento.DocumentoFormaPagamento.Add(documentoFormaPagamento);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the not-found exception above, is rethrown as a plain
				// Exception whose message comes from InnerException.Exception.
				throw new Exception(InnerException.Exception(ex, false));
			}
		}
	}
}
