/*
 * Validates and saves a service invoice (NFS-e) document for the user's company inside one
 * database transaction, and lists a company's documents for a date period. SalvarNFSE first checks
 * the items, the participant and its address and tax number, the operation and the service date,
 * then fixes the document's times. A document with ID 0 is filled with defaults, numbered,
 * totalled and passed to Novo. Any other ID loads the stored document and merges the header, the
 * NFS-e data, the items and their tax rows onto it before totalling. Both paths end with
 * context.Save and a commit, and any exception leaves the transaction uncommitted.
 */
using Models.dbo;
using Models.Fiscal;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using Enumerador.Fiscal;
using Repository.Seguranca;
using ViewModels;
using System.Transactions;
using Model = Models.Fiscal.Documento;
using Repository.dbo;
using ViewModels.Fiscal;
using Models.Financeiro;
using Enumerador.Financeiro;
using Repository.Fiscal;
using Repository.Financeiro;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Model>
    {
		public void SalvarNFSE(Model documento, Usuario usuario)
		{
			using (var trans = context.Database.BeginTransaction())
			{
				// An exception from any check skips Commit, and disposing an uncommitted
				// DbContextTransaction rolls back whatever was written in it.
				try
				{
					if (documento.DocumentoItem.Count == 0)
					{
						throw new Exception("Não é possível salvar NFS-e sem itens");
					}

					if (documento.PessoaID == 0)
						throw new Exception("Participante não encontrado");

					var PessoaRepository = new PessoaRepository(context);

					var pessoa = PessoaRepository.ObterPorId(documento.PessoaID);
					// A participant from another company fails with the same message as a missing
					// one, so the caller cannot tell the two cases apart.
					if (pessoa == null || pessoa.EmpresaID != usuario.EmpresaID)
						throw new Exception("Participante não encontrado");

					if (pessoa.PessoaEndereco.Count == 0)
						throw new Exception("Participante não tem endereço cadastrado");

					// Tipo 1 requires a CPF; any other Tipo value requires a CNPJ.
					if (pessoa.Tipo == 1)
					{
						if (string.IsNullOrEmpty(pessoa.CPF))
							throw new Exception("Participante não tem CPF cadastrado");
					}
					else
					{
						if (string.IsNullOrEmpty(pessoa.CNPJ))
							throw new Exception("Participante não tem CNPJ cadastrado");
					}

					// The operation must belong to the user's company, not just exist.
					var operacao = context.Operacao.FirstOrDefault(x => x.EmpresaID == usuario.EmpresaID && x.ID == documento.OperacaoID);

					if (operacao == null)
						throw new Exception("Operação não encontrada");

					// Prestacao is required here because the next lines and the NFS-e Competencia
					// read Prestacao.Value.
					if (documento.Prestacao == null)
						throw new Exception("Campo Prestação Obrigatório");

					// Keeps the date part of the given value and takes the time from the clock.
					// For example, a date at 00:00 saved at 14:05:30 becomes that date at
					// 14:05:30. The text is formatted and parsed back with the current culture.
					// EntradaSaida is built the same way from Prestacao.
					documento.Emissao = Convert.ToDateTime(documento.Emissao.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss"));
					documento.EntradaSaida = Convert.ToDateTime(documento.Prestacao.Value.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss"));

					var AutorizacaoRepository = new AutorizacaoRepository(context);

					if (documento.ID == 0)
					{
						if (!AutorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoNFSE/Novo", ""))
							throw new Exception("Você não tem autorização para incluir uma NFS-e");

						// Modelo comes from the operation, and the company and establishment come
						// from the user, not from the incoming document.
						documento.Modelo = operacao.Modelo;
						documento.Natureza = (short)Enumerador.Fiscal.DocumentoNatureza.Saida;
						//Pega o ID da empresa e estabelecimento no usuario que esta logado
						documento.EmpresaID = usuario.EmpresaID;
						documento.EstabelecimentoID = usuario.EstabelecimentoID;
						documento.Situacao = (byte)Enumerador.Fiscal.DocumentoNFSeSituacao.Pendente;
						documento.TipoEmissao = (byte)Enumerador.Fiscal.FormaEmissaoTipo.Normal;

						decimal issValor = 0;
						decimal ipiValor = 0;
						decimal pisValor = 0;
						decimal cofinsValor = 0;
						decimal inssvalor = 0;
						decimal irValor = 0;
						decimal csllValor = 0;

						// Items are numbered 1, 2, 3… in the order of the incoming collection.
						short sequencia = 1;

						//nota fiscal eletronica NFS-e
						var documentoNFSE = new DocumentoNFS()
						{
							OptanteSimplesNacional = documento.OptanteSimplesNacional,
							Exigibilidade = documento.Exigibilidade,
							IncetivadorCultural = documento.IncetivadorCultural,
							RegimeEspecialTributacao = documento.RegimeEspecialTributacao,
							RPSTipo = documento.RPSTipo,
							OutrasInformacoes = documento.OutrasInformacoes,
							Prestacao = Convert.ToDateTime(documento.Prestacao),
							Competencia = new DateTime(documento.Prestacao.Value.Year, documento.Prestacao.Value.Month, 1),
							NaturezaOperacao = documento.NaturezaOperacaoNFSE
						};

						// Competencia is the first day of Prestacao's month, so a service date on
						// day 17 gives day 1 of the same month and year.
						documento.DocumentoNFS.Add(documentoNFSE);

						foreach (DocumentoItem item in documento.DocumentoItem)
						{
							item.ItemSequencia = sequencia;
							sequencia++;


							foreach (var tributo in item.DocumentoItemTributo)
							{
								// CST is overwritten with "0" on every tax row. Rows whose
								// TributoTipo matches none of the branches below add to no total.
								tributo.CST = "0";

								if (tributo.TributoTipo == (byte)TributoTipo.ISS)
								{
									issValor += tributo.Valor;
								}
								else if (tributo.TributoTipo == (byte)TributoTipo.IPI)
								{
									ipiValor += tributo.Valor;
								}
								else if (tributo.TributoTipo == (byte)TributoTipo.PIS)
								{
									pisValor += tributo.Valor;
								}
								else if (tributo.TributoTipo == (byte)TributoTipo.COFINS)
								{
									cofinsValor += tributo.Valor;
								}
								else if (tributo.TributoTipo == (byte)TributoTipo.INSS)
								{
									inssvalor += tributo.Valor;
								}
								else if (tributo.TributoTipo == (byte)TributoTipo.IR)
								{
									irValor += tributo.Valor;
								}
								else if (tributo.TributoTipo == (byte)TributoTipo.CSLL)
								{
									csllValor += tributo.Valor;
								}
							}
							// PrecoTotal is recomputed as Quantidade × Preco. For example, 2 × 10
							// gives 20, so a DescontoValor of 25 throws and one of 20 is accepted.
							item.PrecoTotal = item.Quantidade * item.Preco;

							if (item.PrecoTotal < item.DescontoValor)
							{
								throw new Exception("Desconto maior que preço total no item: " + item.ItemSequencia.ToString() + " - " + item.ItemNome);
							}
						}

						documento.ISSValor = issValor;
						documento.COFINSValor = cofinsValor;
						documento.INSSValor = inssvalor;
						documento.PISValor = pisValor;
						documento.IRValor = irValor;
						documento.CSLLValor = csllValor;

						// TotalItens sums the incoming SubTotal values, which this path does not
						// recompute.
						documento.TotalItens = documento.DocumentoItem.Sum(x => x.SubTotal);
						documento.TotalFrete = documento.DocumentoItem.Sum(x => x.Frete);
						documento.TotalSeguro = documento.DocumentoItem.Sum(x => x.Seguro);
						documento.TotalOutrasDespesas = documento.DocumentoItem.Sum(x => x.OutrasDespesasValor);
						// Of the summed taxes, only IPI enters the total. For example, items 100 +
						// IPI 5 + freight 10 − discount 15 gives 100. A result of 0 or less is
						// rejected.
						documento.TotalNota = documento.TotalItens + ipiValor + documento.TotalFrete + documento.TotalOutrasDespesas + documento.TotalSeguro - documento.TotalDesconto;

						if (documento.TotalNota <= 0)
							throw new Exception("Total da Nota não pode ser igual ou menor que zero");

						// Runs only after every check has passed, so a failing item never reaches
						// Novo.
						Novo(documento, usuario);

					}
					else
					{
						if (!AutorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoNFSE/Editar", ""))
							throw new Exception("Você não tem autorização para editar uma NFS-e");

						// The stored entity is the one that gets modified; the incoming document
						// only supplies the values.
						var entity = ObterPorId(documento.ID);

						if (entity == null || entity.EmpresaID != usuario.EmpresaID)
							throw new Exception("Registro não encontrado");

						// Only the Autorizado and Cancelado situations block editing; every other
						// situation can be changed.
						if (entity.Situacao == (byte)Enumerador.Fiscal.DocumentoNFSeSituacao.Autorizado)
							throw new Exception("Nota autorizada, por isso não é permitida editar esse documento");

						if (entity.Situacao == (byte)Enumerador.Fiscal.DocumentoNFSeSituacao.Cancelado)
							throw new Exception("Nota cancelada, por isso não é permitida editar esse documento");

						// Only these header fields are copied; Modelo, Natureza, Situacao and the
						// company fields of the stored document stay as they were. Emissao and
						// EntradaSaida arrive already adjusted above.
						entity.PessoaID = documento.PessoaID;
						entity.PessoaNome = documento.PessoaNome;
						entity.Emissao = documento.Emissao;
						entity.EntradaSaida = documento.EntradaSaida;
						entity.OperacaoID = documento.OperacaoID;

						decimal issValor = 0;
						decimal ipiValor = 0;
						decimal pisValor = 0;
						decimal cofinsValor = 0;
						decimal inssvalor = 0;
						decimal irValor = 0;
						decimal csllValor = 0;
						short sequencia = 1;

						//nota fiscal eletronica NFS-e
						var documentoNFSE = entity.DocumentoNFS.FirstOrDefault();

						// A stored document without an NFS-e row gets a new one, which the ID
						// check below then attaches.
						if(documentoNFSE == null)
						{
							documentoNFSE = new DocumentoNFS();
						}

						documentoNFSE.OptanteSimplesNacional = documento.OptanteSimplesNacional;
						documentoNFSE.Exigibilidade = documento.Exigibilidade;
						documentoNFSE.IncetivadorCultural = documento.IncetivadorCultural;
						documentoNFSE.RegimeEspecialTributacao = documento.RegimeEspecialTributacao;
						documentoNFSE.RPSTipo = documento.RPSTipo;
						documentoNFSE.OutrasInformacoes = documento.OutrasInformacoes;
						documentoNFSE.Prestacao = Convert.ToDateTime(documento.Prestacao);
						documentoNFSE.Competencia = new DateTime(documento.Prestacao.Value.Year, documento.Prestacao.Value.Month, 1);
						documentoNFSE.NaturezaOperacao = documento.NaturezaOperacaoNFSE;

						if (documentoNFSE.ID == 0)
						{
							entity.DocumentoNFS.Add(documentoNFSE);
						}

						//removendo registros que foram deletados
						for (int i = entity.DocumentoItem.Count - 1; i >= 0; i--)
						{

							if (documento.DocumentoItem.All(x => x.ID != entity.DocumentoItem.ElementAt(i).ID))
							{
								context.DocumentoItem.Remove(entity.DocumentoItem.ElementAt(i));
							}
						}

						foreach (var item in documento.DocumentoItem)
						{
							// An incoming item with a nonzero ID that is not on the stored
							// document yields null and is skipped, so it gets no sequence number.
							var itemNota = (item.ID == 0 ? new DocumentoItem() : entity.DocumentoItem.FirstOrDefault(x => x.ID == item.ID));

							if (itemNota != null)
							{
								itemNota.ItemSequencia = sequencia;
								sequencia++;

								itemNota.DocumentoID = documento.ID;
								itemNota.ItemID = item.ItemID;
								itemNota.ItemNome = item.ItemNome;
								itemNota.TributoAutomatico = item.TributoAutomatico;
								itemNota.Quantidade = item.Quantidade;
								itemNota.Preco = item.Preco;
								itemNota.SubTotal = item.SubTotal;
								itemNota.Frete = item.Frete;
								itemNota.Seguro = item.Seguro;
								itemNota.OutrasDespesasValor = item.OutrasDespesasValor;
								itemNota.DescontoValor = item.DescontoValor;

								itemNota.PrecoTotal = itemNota.Quantidade * itemNota.Preco;
								// SubTotal is recomputed here, which replaces the value copied
								// from the incoming item a few lines above.
								itemNota.SubTotal = itemNota.Quantidade * itemNota.Preco;

								// Each incoming tax row is copied onto the stored row with the same
								// ID, or onto a new row when its ID is 0, as SalvarDFE does; a row
								// with an ID not on this item is skipped. The totals are summed
								// from the incoming rows.
								foreach (var tributoItem in item.DocumentoItemTributo)
								{
									var tributo = tributoItem.ID == 0 ? new DocumentoItemTributo() : itemNota.DocumentoItemTributo.FirstOrDefault(x => x.ID == tributoItem.ID);
									if (tributo == null)
										continue;

									if (tributo.ID == 0)
										itemNota.DocumentoItemTributo.Add(tributo);

									tributo.TributoTipo = tributoItem.TributoTipo;
									tributo.ItemID = itemNota.ItemID;
									tributo.Valor = tributoItem.Valor;
									tributo.Aliquota = tributoItem.Aliquota;
									tributo.AliquotaReais = tributoItem.AliquotaReais;
									tributo.BaseCalculo = tributoItem.BaseCalculo;
									tributo.Origem = tributoItem.Origem;
									tributo.ClasseEnquadamento = tributoItem.ClasseEnquadamento;
									tributo.CodigoEnquadramento = tributoItem.CodigoEnquadramento;
									tributo.FormulaTributoID = tributoItem.FormulaTributoID;
									tributo.Modalidade = tributoItem.Modalidade;
									tributo.QdeUnidPadrao = tributoItem.QdeUnidPadrao;
									tributo.QdeVendida = tributoItem.QdeVendida;
									tributo.ReducaoBase = tributoItem.ReducaoBase;
									tributo.STAliquota = tributoItem.STAliquota;
									tributo.STBaseCalculo = tributoItem.STBaseCalculo;
									tributo.ValorST = tributoItem.ValorST;
									tributo.STMVA = tributoItem.STMVA;
									tributo.STModalidade = tributoItem.STModalidade;
									tributo.STReducaoBase = tributoItem.STReducaoBase;
									tributo.STSomarIPIBase = tributoItem.STSomarIPIBase;
									tributo.Tipo = tributoItem.Tipo;
									tributo.TributoID = tributoItem.TributoID;
									tributo.CST = "0";

									if (tributo.TributoTipo == (byte)TributoTipo.ISS)
									{
										issValor += tributo.Valor;
									}
									else if (tributo.TributoTipo == (byte)TributoTipo.IPI)
									{
										ipiValor += tributo.Valor;
									}
									else if (tributo.TributoTipo == (byte)TributoTipo.PIS)
									{
										pisValor += tributo.Valor;
									}
									else if (tributo.TributoTipo == (byte)TributoTipo.COFINS)
									{
										cofinsValor += tributo.Valor;
									}
									else if (tributo.TributoTipo == (byte)TributoTipo.INSS)
									{
										inssvalor += tributo.Valor;
									}
									else if (tributo.TributoTipo == (byte)TributoTipo.IR)
									{
										irValor += tributo.Valor;
									}
									else if (tributo.TributoTipo == (byte)TributoTipo.CSLL)
									{
										csllValor += tributo.Valor;
									}
								}

								if (itemNota.PrecoTotal < itemNota.DescontoValor)
								{
									throw new Exception("Desconto maior que preço total no item: " + itemNota.ItemSequencia.ToString() + " - " + itemNota.ItemNome);
								}

								// New items are added only after they are filled and pass the
								// discount check.
								if (item.ID == 0)
								{
									entity.DocumentoItem.Add(itemNota);
								}
							}
						}

						entity.ISSValor = issValor;
						entity.COFINSValor = cofinsValor;
						entity.INSSValor = inssvalor;
						entity.PISValor = pisValor;
						entity.IRValor = irValor;
						entity.CSLLValor = csllValor;

						// The totals sum the incoming items' SubTotal, not the recomputed values
						// on the stored rows. For example, an incoming SubTotal of 90 counts as 90
						// even when Quantidade × Preco is 100.
						entity.TotalItens = documento.DocumentoItem.Sum(x => x.SubTotal);
						entity.TotalFrete = documento.DocumentoItem.Sum(x => x.Frete);
						entity.TotalSeguro = documento.DocumentoItem.Sum(x => x.Seguro);
						entity.TotalOutrasDespesas = documento.DocumentoItem.Sum(x => x.OutrasDespesasValor);
						// Unlike the new-document path, the edit path copies TotalDesconto from
						// the input before using it in TotalNota.
						entity.TotalDesconto = documento.TotalDesconto;
						entity.TotalNota = entity.TotalItens + ipiValor + entity.TotalFrete + entity.TotalOutrasDespesas + entity.TotalSeguro - documento.TotalDesconto;

						if (entity.TotalNota <= 0)
							throw new Exception("Total da Nota não pode ser igual ou menor que zero");

						// Saves the edit with the user; the shared context.Save below then runs
						// for both paths before the commit.
						context.SaveChanges(usuario);
					}

					context.Save();
					trans.Commit();
				}
				finally
				{
					trans.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns the company's documents for one establishment whose Emissao falls within the
		/// inclusive day range, filtered on Situacao, Modelo, Natureza and Ambiente exactly as
		/// written.
		/// </summary>
		public List<Documento> GetPeriodoPorEmissaoSPED(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
		{
			var emissaoInicio = inicio.Date;
			// The end bound is the start of the day after fim minus 3 ms, which is 23:59:59.997 of
			// fim's day, so documents issued at any time on the last day are included.
			var emissaoFim = fim.Date.AddDays(1).AddMilliseconds(-3);

			return context.Documento.Where(x => x.EmpresaID == empresaId
												&& x.EstabelecimentoID == estabelecimentoId
												&& x.Situacao >= 4
												&& x.Modelo != "59"
												&& (x.Natureza == 0 || (x.Ambiente == 1 && x.Natureza == -1))
												&& x.Emissao.CompareTo(emissaoInicio) >= 0
												&& x.Emissao.CompareTo(emissaoFim) <= 0).ToList();
		}

	}
}
