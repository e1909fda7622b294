using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Financeiro
{
	/// <summary>
	/// Repository for received cheques; status changes write history rows through
	/// ChequeHistoricoRepository on the same context.
	/// </summary>
	public class ChequeRepository : GenericRepository<Cheque>
	{
		public ChequeRepository(EntitiesContext context) : base(context)
		{
		}

		/// <summary>
		/// Salva ou atualiza uma entidade do tipo cheque.
		/// </summary>
		/// <param name="cheque">Entidade do tipo cheque que deve ser salva.</param>
		/// <param name="usuario">Usuario que esta realizando a alteração</param>
		public void Salvar(Cheque cheque, Usuario usuario)
		{
			using (var transaction = context.Database.BeginTransaction())
			{
				try
				{
					var autorizacaoRepository = new AutorizacaoRepository(context);
					var chequeHistoricoRepository = new ChequeHistoricoRepository(context);

					// An unset due date arrives as DateTime.MinValue and is rejected.
					if (cheque.Vencimento == default(DateTime)) throw new Exception("Campo Vencimento Obrigatório");
					if (string.IsNullOrEmpty(cheque.CMC7)) throw new Exception("Campo CMC7 Obrigatório");
					// Company, establishment and status 0 are forced from the user on every save,
					// whatever the client sent.
					cheque.EmpresaID = usuario.EmpresaID;
					cheque.EstabelecimentoID = usuario.EstabelecimentoID;
					cheque.Situacao = 0;

					if (cheque.ID == 0)
					{
						if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Cheque/Novo", ""))
							throw new Exception("Atenção: Você não tem autorização para esta ação");
						// 0 is normalised to null so no account with ID 0 is referenced.
						if (cheque.ContaFinanceiraID == null || cheque.ContaFinanceiraID == 0) cheque.ContaFinanceiraID = null;
						Novo(cheque, usuario);
						// The first save assigns cheque.ID, which the history row needs as its
						// ChequeID.
						context.SaveChanges(usuario);
						// The opening history entry records the creation time as local text.
						NovoHistorico(cheque, usuario, chequeHistoricoRepository, "Cheque encaminhado às " + DateTime.Now.ToLocalTime().ToString());
						context.SaveChanges(usuario);
					}
					else
					{
						if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Cheque/Editar", ""))
							throw new Exception("Atenção: Você não tem autorização para esta ação");

						var entity = ObterPorId(cheque.ID);
						// A cheque from another company is reported as not found.
						if (entity == null || entity.EmpresaID != usuario.EmpresaID) throw new Exception("Cheque não encontrado");
						entity.Numero = cheque.Numero;
						// An edit keeps the stored status; status changes go through AlterarStatus.
						cheque.Situacao = entity.Situacao;
						entity.TitularID = cheque.TitularID;
						entity.TitularNome = cheque.TitularNome;
						entity.Valor = cheque.Valor;
						entity.Vencimento = cheque.Vencimento;
						entity.PessoaID = cheque.PessoaID;
						entity.BancoID = cheque.BancoID;
						entity.BancoNome = cheque.BancoNome;
						entity.Agencia = cheque.Agencia;
						entity.Contato = cheque.Contato;
						entity.CPF = cheque.CPF;
						entity.CNPJ = cheque.CNPJ;
						entity.Observacao = cheque.Observacao;
						// 0 is normalised to null before the account is copied to entity.
						if (cheque.ContaFinanceiraID == null || cheque.ContaFinanceiraID == 0) cheque.ContaFinanceiraID = null;
						entity.ContaFinanceiraID = cheque.ContaFinanceiraID;

						context.SaveChanges(usuario);
					}
					transaction.Commit();
				}
				catch (Exception ex)
				{
					throw new Exception(InnerException.Exception(ex));
				}
				finally
				{
					transaction.Dispose();
				}
			}
		}

		/// <summary>
		/// Altera a situação do cheque
		/// </summary>
		/// <param name="chequeHistorico">Status que será alterado</param>
		/// <param name="usuario">Usuario que esta realizando a alteração</param>
		/// <param name="valida">Se necessita fazer a validação</param>
		/// <param name="hastransaction">Se necessita fazer a transação na intancia desta classe</param>
		public void AlterarStatus(ChequeHistorico chequeHistorico, Usuario usuario, bool valida = true, bool hastransaction = true)
		{

			// When hastransaction is false the caller owns the transaction, and this method only
			// saves inside it.
			if (hastransaction)
			{
				using (var transaction = context.Database.BeginTransaction())
				{
					try
					{
						var autorizacaoRepository = new AutorizacaoRepository(context);
						var chequeHistoricoRepository = new ChequeHistoricoRepository(context);
						Cheque cheque = ObterPorId(chequeHistorico.ChequeID);
						if (cheque == null || cheque.EmpresaID != usuario.EmpresaID) throw new Exception("Cheque não encontrado");

						if (chequeHistorico.Data == default(DateTime)) throw new Exception("Campo (Data) Obrigatório");
						// Status 4 blocks changes unless the caller passes valida = false.
						if (valida && cheque.Situacao == 4) throw new Exception("Este cheque já está Negociado, não é possível realizar alterações de Status");
						if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Cheque/Editar", ""))
							throw new Exception("Atenção: Você não tem autorização para esta ação");

						// Fields change and a history row is written only when the status actually
						// changes; otherwise only the checks run.
						if (cheque.Situacao != chequeHistorico.Situacao)
						{

							// Status 1 stamps the clearing time, which GetPorPeriodoCompensado
							// filters on.
							if (chequeHistorico.Situacao == 1) cheque.Compensado = DateTime.Now;
							if (chequeHistorico.ContaFinanceiraID == null || chequeHistorico.ContaFinanceiraID == 0)
								cheque.ContaFinanceiraID = null;
							else
								cheque.ContaFinanceiraID = chequeHistorico.ContaFinanceiraID;
							cheque.Situacao = chequeHistorico.Situacao;
							// Saves before the history row so it reads the new status.
							context.SaveChanges(usuario);
							NovoHistorico(cheque, usuario, chequeHistoricoRepository, chequeHistorico.Descricao);
						}

						// Persists the history row added by NovoHistorico.
						context.SaveChanges(usuario);
						transaction.Commit();
					}
					catch (Exception ex)
					{
						throw new Exception(InnerException.Exception(ex));
					}
					finally
					{
						transaction.Dispose();
					}
				}
			}
			else
			{
				try
				{
					var autorizacaoRepository = new AutorizacaoRepository(context);
					var chequeHistoricoRepository = new ChequeHistoricoRepository(context);
					Cheque cheque = ObterPorId(chequeHistorico.ChequeID);
					if (cheque == null || cheque.EmpresaID != usuario.EmpresaID) throw new Exception("Cheque não encontrado");

					if (chequeHistorico.Data == default(DateTime)) throw new Exception("Campo (Data) Obrigatório");
					if (valida && cheque.Situacao == 4) throw new Exception("Este cheque já está Negociado, não é possível realizar alterações de Status");
					if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Cheque/Editar", ""))
						throw new Exception("Atenção: Você não tem autorização para esta ação");

					if (cheque.Situacao != chequeHistorico.Situacao)
					{

						if (chequeHistorico.Situacao == 1) cheque.Compensado = DateTime.Now;
						if (chequeHistorico.ContaFinanceiraID == null || chequeHistorico.ContaFinanceiraID == 0)
							cheque.ContaFinanceiraID = null;
						else
							cheque.ContaFinanceiraID = chequeHistorico.ContaFinanceiraID;
						cheque.Situacao = chequeHistorico.Situacao;
						context.SaveChanges(usuario);
						NovoHistorico(cheque, usuario, chequeHistoricoRepository, chequeHistorico.Descricao);
					}
					context.SaveChanges(usuario);
				}
				catch (Exception ex)
				{
					throw new Exception(InnerException.Exception(ex));
				}
			}			
		}

		/// <summary>
		/// The history row takes its status from the cheque at call time, so the cheque must
		/// already hold the new status; PessoaID.Value throws if the user has no person linked.
		/// </summary>
		private static void NovoHistorico(Cheque cheque, Usuario usuario, ChequeHistoricoRepository chequeHistoricoRepository, string descricao)
		{
			var historico = new ChequeHistorico();
			historico.UsuarioID = usuario.PessoaID.Value;
			historico.Situacao = cheque.Situacao;
			historico.Descricao = descricao;
			historico.Data = DateTime.Now;
			historico.ChequeID = cheque.ID;
			chequeHistoricoRepository.Novo(historico, usuario);
		}

		/// <summary>
		/// Busca uma coleção de cheques, filtrando por um período.
		/// </summary>
		/// <param name="inicio">Data de inicio do período.</param>
		/// <param name="fim">Data de fim do período.</param>
		/// <param name="empresaID">Id da empresa do usuario que esta realizando a ação</param>
		/// <param name="estabelecimentoID">Id do estabelecimento do usuario que esta realizando a ação</param>
		/// <returns>Coleção de cheques.</returns>
		public IList<Cheque> GetPorPeriodoVencimento(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
		{
			// The range is widened to whole days: 05/03 to 07/03 covers 05/03 00:00:00.000 to
			// 07/03 23:59:59.997. .997 is the last value a SQL datetime column holds before
			// midnight.
			var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
			var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
			return context.Cheque.Where(x => x.EmpresaID == empresaID && x.Vencimento.CompareTo(dataInicio) >= 0 && x.Vencimento.CompareTo(datafim) <= 0 && x.EstabelecimentoID == estabelecimentoID).ToList();
		}

		/// <summary>
		/// Busca uma coleção de cheques, filtrando por um período.
		/// </summary>
		/// <param name="inicio">Data de inicio do período.</param>
		/// <param name="fim">Data de fim do período.</param>
		/// <param name="empresaID">Id da empresa do usuario que esta realizando a ação</param>
		/// <param name="estabelecimentoID">Id do estabelecimento do usuario que esta realizando a ação</param>
		/// <returns>Coleção de cheques.</returns>
		public IList<Cheque> GetPorPeriodoEntrada(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
		{
			var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
			var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
			return context.Cheque.Where(x => x.EmpresaID == empresaID && x.Entrada.CompareTo(dataInicio) >= 0 && x.Entrada.CompareTo(datafim) <= 0 && x.EstabelecimentoID == estabelecimentoID).ToList();
		}

		/// <summary>
		/// Busca uma coleção de cheques, filtrando por um período.
		/// </summary>
		/// <param name="inicio">Data de inicio do período.</param>
		/// <param name="fim">Data de fim do período.</param>
		/// <param name="empresaID">Id da empresa do usuario que esta realizando a ação</param>
		/// <param name="estabelecimentoID">Id do estabelecimento do usuario que esta realizando a ação</param>
		/// <returns>Coleção de cheques.</returns>
		public IList<Cheque> GetPorPeriodoCompensado(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
		{
			var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
			var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
			// Only cheques that have a clearing date can match.
			return context.Cheque.Where(x => x.EmpresaID == empresaID && x.Compensado != null && (x.Compensado.Value.CompareTo(dataInicio) >= 0 && x.Compensado.Value.CompareTo(datafim) <= 0) && x.EstabelecimentoID == estabelecimentoID).ToList();
		}

		/// <summary>
		/// Deleta entidades em lote
		/// </summary>
		public void ExcluirLote(List<long> ids, Usuario usuario)
		{
			// All deletions share one transaction: one bad ID rolls back the whole batch.
			using (var transaction = context.Database.BeginTransaction())
			{
				try
				{
					var autorizacaoRepository = new AutorizacaoRepository(context);
					if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Cheque/Excluir", ""))
						throw new Exception("Atenção: Você não tem autorização para esta ação");

					foreach (long id in ids)
					{
						var cheque = ObterPorId(id);
						// Checks run per cheque; the first failure aborts the batch.
						if (cheque == null || cheque.EmpresaID != usuario.EmpresaID) throw new Exception("Chque não encontrado");
						// Status 1 (cleared) and 2 cannot be deleted.
						if (cheque.Situacao == 1) throw new Exception("Boleto se encontra compensado, por isso não é permitido excluir!!");
						if (cheque.Situacao == 2) throw new Exception("Boleto já se encontra excluído!!");

						// History rows are removed before the cheque so no history is left
						// pointing at a deleted cheque.
						var historicos = context.ChequeHistorico.Where(p => p.ChequeID == cheque.ID).ToArray();
						for (var i1 = 0; i1 < historicos.Count(); i1++)
						{
							context.ChequeHistorico.Remove(historicos[i1]);
						}
						context.Cheque.Remove(cheque);
					}
					// One save for the whole batch after all checks pass.
					context.SaveChanges(usuario);
					transaction.Commit();
				}
				catch (Exception ex)
				{
					throw new Exception(InnerException.Exception(ex));
				}
				finally
				{
					transaction.Dispose();
				}
			}
		}

		public IList<ChequeHistorico> GetHistoricos(long chequeID)
		{
			// There is no company check here; the caller must pass a cheque ID it is allowed to
			// see.
			return context.ChequeHistorico.Where(x => x.ChequeID == chequeID).ToList();
		}
	}
}
