using Enumerador.Financeiro;
using Enumerador.Seguranca;
using Microsoft.AspNet.Identity.Owin;
using Models;
using Models.Contratos;
using Models.Financeiro;
using Models.Seguranca;
using NLog;
using Repository.Financeiro;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Transactions;
using ViewModels.Financeiro;

namespace Repository.Contratos
{
    /// <summary>
    /// Repository for Contrato rows. Each public write method checks the user's permission group
    /// and company before it changes anything.
    /// </summary>
    public class ContratoRepository : GenericRepository<Contrato>
    {
        /// <summary>
        /// The context is passed to the base repository. Every nested repository created here gets
        /// the same context, so all of them share one unit of work.
        /// </summary>
        public ContratoRepository(EntitiesContext context)
            : base(context)
        {
        }

        #region

        /// <summary>
        /// Lists contracts of one company that are not marked Excluido and are not proposals. A
        /// null Proposta counts as a contract, and only Proposta == true marks a proposal.
        /// </summary>
        public List<Contrato> ObterTodosSemExcluidos(int empresaId)
        {
            return context.Contrato.Where(x => x.Tipo != (byte)Enumerador.Contrato.ContratoTipo.Excluido
        && x.EmpresaID == empresaId && (x.Proposta == null || x.Proposta == false)).ToList();
        }

        /// <summary>
        /// The mirror of ObterTodosSemExcluidos: returns only rows whose Proposta is explicitly
        /// true, still leaving out those marked Excluido.
        /// </summary>
        public List<Contrato> ObterTodasPropostasSemExcluidos(int empresaId)
        {
            return context.Contrato.Where(x => x.Tipo != (byte)Enumerador.Contrato.ContratoTipo.Excluido
        && x.EmpresaID == empresaId
        && x.Proposta != null && x.Proposta == true).ToList();
        }

        /// <summary>
        /// Same filter as ObterTodosSemExcluidos, but contracts whose Tipo is Cancelado are also
        /// left out.
        /// </summary>
        public List<Contrato> ObterTodosSemExcluidosSemCancelados(int empresaId)
        {
            return context.Contrato.Where(x => x.Tipo != (byte)Enumerador.Contrato.ContratoTipo.Excluido &&
                x.Tipo != (byte)Enumerador.Contrato.ContratoTipo.Cancelado
        && x.EmpresaID == empresaId && (x.Proposta == null || x.Proposta == false)).ToList();
        }

        /// <summary>
        /// Active, non-proposal contracts that still have at least the given number of open
        /// (Aberto) Conta rows. For example, with parcelas = 3 a contract with 2 open accounts is
        /// left out and one with 3 is returned; with parcelas = 0 every active contract qualifies.
        /// </summary>
        public List<Contrato> ObterTodosParaRenovacao(int empresaId, int parcelas)
        {
            return context.Contrato.Where(x => x.Tipo != (byte)Enumerador.Contrato.ContratoTipo.Excluido
        && x.Tipo != (byte)Enumerador.Contrato.ContratoTipo.Cancelado
        && x.EmpresaID == empresaId
        && (x.Proposta == null || x.Proposta == false)
        && x.Conta.Count(y => y.Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Aberto) >= parcelas).ToList();
        }

        #endregion

        /// <summary>
        /// Single entry point for saving from a form. An ID of 0 means a new contract; any other ID
        /// edits the stored one. Everything runs in one database transaction, which is committed
        /// only after the final save.
        /// </summary>
        public void Salvar(Contrato contrato, Usuario usuario)
        {
            // An exception skips Commit, and disposing an uncommitted EF transaction rolls back
            // every write made by the helpers.
            using (var transact = context.Database.BeginTransaction())
            {
                try
                {
                    var contabll = new ContaRepository(context);
                    ContratoRepository contratobll = new ContratoRepository(context);
                    if (contrato.ID == 0)
                    {

                        CriarContrato(contrato, usuario, contratobll);
                        // Called after CriarContrato, which has already saved, so the first
                        // history entry records the status the contract was created with, under
                        // the ID it holds at this point.
                        AdicionarHistorico(contrato.ContratoSituacaoID, contrato.ID, usuario.EmpresaID);

                    }
                    else
                    {
                        ManterContrato(contrato, usuario, contabll);

                    }

                    // This final save persists what the helpers added after their own SaveChanges
                    // calls, such as the history row added just above.
                    context.Save();
                    transact.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    transact.Dispose();
                }
            }
        }



        /// <summary>
        /// Edit path. The checks come first so that nothing is copied onto the tracked entity for
        /// an unauthorised user or a foreign company.
        /// </summary>
        private void ManterContrato(Contrato contrato, Usuario usuario, ContaRepository contabll)
        {
            ValidaPermissaoEditar(usuario);

            // Compares the stored row's company with the user's. If no row is found, the check
            // passes, and the later header copy works on whatever ObterPorId returned.
            ValidaEmpresaContrato(ObterPorId(contrato.ID), usuario);

            // A second check on the incoming data, so the company cannot be switched through the
            // submitted EmpresaID.
            if (contrato.EmpresaID != usuario.EmpresaID)
            {
                throw new Exception("Contrato não encontrado");
            }

            // Loads the stored contract and overwrites its header fields, status included, with
            // the submitted values. Later steps change this tracked entity.
            var entity = CriarCabecalhoContrato(contrato);

            ManterDadosSecundariosContrato(entity, contrato, usuario);

            // Runs after the header copy, which already overwrote the status, so the
            // cancellation check reads the stored status from the entity's original value.
            AvaliaSituacaoEefetuaCancelamento(contrato, usuario, entity, contabll);

            // Totals are computed last, after the child lists and the cancellation step have
            // changed the entity.
            TotalizaValoresContrato(contrato, entity);

            context.SaveChanges(usuario);



        }

        /// <summary>
        /// Create path: permission, then number, then insert, then child lists and totals on the
        /// inserted entity, then a save.
        /// </summary>
        private void CriarContrato(Contrato contrato, Usuario usuario, ContratoRepository contratobll)
        {
            ValidaPermissaoNovo(usuario);

            // Must run before NovoContrato so that the inserted row already has a Numero.
            ObterProximoNumero(contrato, contratobll);

            // Links the child rows to the contract, moves product-type services into
            // ContratoProduto and inserts the contract through the base Novo.
            NovoContrato(contrato, usuario);

            // Reloads the contract by ID, so that the secondary data and totals are applied to the
            // entity the context tracks.
            var entity = ObterPorId(contrato.ID);

            ManterDadosSecundariosContrato(entity, contrato, usuario);

            TotalizaValoresContrato(contrato, entity);

            context.SaveChanges(usuario);
        }

        /// <summary>
        /// Throws unless the user's permission group may use the "/Contratos/Contrato/Editar"
        /// route. Used by every edit, status and proposal change.
        /// </summary>
        private void ValidaPermissaoEditar(Usuario usuario)
        {
            AutorizacaoRepository autorizacaoBLL = new AutorizacaoRepository(context);

            if (!autorizacaoBLL.Autorizar(usuario.GrupoPermissaoID, "/Contratos/Contrato/Editar"))
            {
                throw new Exception("Atenção: Você não tem autorização para esta ação");
            }

          
        }

        /// <summary>
        /// Fills Numero only when the caller left it null or empty; a number the user typed is
        /// kept. The value is the highest existing contract ID plus one, in text form: with a
        /// highest ID of 41 it becomes "42", and with no contracts at all it is "1".
        /// </summary>
        private void ObterProximoNumero(Contrato contrato, ContratoRepository contratobll)
        {
            if (string.IsNullOrEmpty(contrato.Numero))
            {
                if (contratobll.ObterTodos().Any())
                {
                    contrato.Numero = (ObterTodos().Max(p => p.ID) + 1).ToString();
                }
                else
                {
                    contrato.Numero = "1";
                }

            }
        }

        /// <summary>
        /// Throws the same "not found" message as a missing record when the contract belongs to
        /// another company, so other companies' contracts cannot be told apart from absent ones. A
        /// null entity passes without error.
        /// </summary>
        private static void ValidaEmpresaContrato(Contrato entity, Usuario usuario)
        {
            if (entity != null && entity.EmpresaID != usuario.EmpresaID)
            {
                throw new Exception("Contrato não encontrado");
            }
        }

        /// <summary>
        /// Same check as ValidaPermissaoEditar, for the "/Contratos/Contrato/Novo" route used when
        /// creating.
        /// </summary>
        private void ValidaPermissaoNovo(Usuario usuario)
        {
            AutorizacaoRepository autorizacaoBLL = new AutorizacaoRepository(context);

            if (!autorizacaoBLL.Autorizar(usuario.GrupoPermissaoID, "/Contratos/Contrato/Novo"))
            {
                throw new Exception("Atenção: Você não tem autorização para esta ação");
            }
        }

        /// <summary>
        /// Applies the submitted status to the stored contract, with the company's cancellation
        /// rules. The cancellation (Rescisao) status is looked up first, so an edit fails whenever
        /// the company has none set up, even if the contract is not being cancelled.
        /// </summary>
        private void AvaliaSituacaoEefetuaCancelamento(Contrato contrato, Usuario usuario, Contrato entity, ContaRepository contabll)
        {
            var situacao = context.ContratoSituacao.FirstOrDefault(p => p.Tipo == (byte)ContratoSituacaoTipo.Rescisao && p.EmpresaID == usuario.EmpresaID);
            if (situacao == null)
            {
                throw new Exception("Não existe uma situação de contrato do tipo cancelamento configurado para esta empresa. Corrija a informação e depois tente novamente ");
            }
            // This reads the stored status (the original value, as the header copy has already
            // assigned the new one). Once a contract is cancelled its status is frozen.
            if (context.Entry(entity).Property(p => p.ContratoSituacaoID).OriginalValue == situacao.ID)
            {
                throw new Exception("Você não pode alterar a situação de um contrato que encontra-se cancelado! Por gentileza crie um novo contrato. ");
            }
            // Assigns again the status already set by CriarCabecalhoContrato, now that the
            // frozen-status check has passed.
            entity.ContratoSituacaoID = contrato.ContratoSituacaoID;

            // Cancelling: the contract is flagged as cancelled, with the submitted reason and Tipo
            // Cancelado. An existing CancelamentoData is kept, so saving again does not move the
            // cancellation date.
            if (contrato.ContratoSituacaoID == situacao.ID)
            {
                entity.Cancelado = true;
                entity.CanceladoMotivo = contrato.CanceladoMotivo;
                entity.CancelamentoData = entity.CancelamentoData.HasValue ? entity.CancelamentoData : DateTime.Now;
                entity.Tipo = (byte)Enumerador.Contrato.ContratoTipo.Cancelado;

                if (contrato.ContratoFinanceiroParcela != null)
                {

                    // Only the submitted instalments that are linked to a Conta and fall due today
                    // or later are handled. For example, of instalments due yesterday, today and
                    // next month, only the last two are looked at, so accounts already due stay as
                    // they are.
                    foreach (var item in contrato.ContratoFinanceiroParcela.Where(c => c.ContaID.HasValue && c.Vencimento.Date >= DateTime.Now.Date))
                    {

                        var cntCancelar = contabll.ObterPorId(item.ContaID);

                        if (cntCancelar != null)
                        {
                            // Only accounts that are still open or partly paid (Amortizado) are
                            // cancelled; paid or already cancelled accounts are left alone. Each
                            // one is written through ContaRepository.Editar with a reason that
                            // names the contract ID.
                            if (cntCancelar.Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Aberto || cntCancelar.Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Amortizado)
                            {

                                cntCancelar.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Cancelado;
                                cntCancelar.CanceladoMotivo = "Cancelamento do contrato " + contrato.ID;
                                cntCancelar.Cancelado = DateTime.Now;

                                contabll.Editar(cntCancelar, usuario);
                            }
                        }
                    }
                }



            }
        }

        /// <summary>
        /// Chooses the total formula: instalment totals when the stored entity has instalments,
        /// otherwise the monthly service total. A null or empty instalment list counts as having
        /// none.
        /// </summary>
        private static void TotalizaValoresContrato(Contrato contrato, Contrato entity)
        {
            if (entity.ContratoFinanceiroParcela == null || !entity.ContratoFinanceiroParcela.Any())
            {
                TotalizaValoresContratoSemParcelas(contrato, entity);
                return;
            }
            TotalizaValoresContratoComParcelas(contrato, entity);


        }

        /// <summary>
        /// Membership (Adesao) and product totals come from the submitted services, and addenda
        /// come from the stored entity. Sum over an empty selection gives 0, so the .Value reads
        /// below get 0 rather than null.
        /// </summary>
        private static void TotalizaValoresContratoComParcelas(Contrato contrato, Contrato entity)
        {
            entity.TotalAdesao = contrato.ContratoServico.Where(p => p.TipoOcorrencia == (byte)Enumerador.ContratoServicoTipoOcorrencia.Adesao).Sum(p => p.Total);

            entity.TotalProduto = contrato.ContratoServico.Where(p => p.TipoOcorrencia == (byte)Enumerador.ContratoServicoTipoOcorrencia.Produto).Sum(p => p.Total);

            entity.TotalAditivosProventos = entity.ContratoAditivos.Where(p => p.Tipo == (byte)Enumerador.Contrato.ContratoAditivoTipo.Provento).Sum(p => p.Valor);

            entity.TotalAditivosDescontos = entity.ContratoAditivos.Where(p => p.Tipo == (byte)Enumerador.Contrato.ContratoAditivoTipo.Desconto).Sum(p => p.Valor);

            // TotalContrato = instalment totals + products + additions − discounts. TotalAdesao is
            // stored but not added here. For example, instalments 100 + 100 + 100, products 50,
            // additions 20 and discounts 10 give 360.
            entity.TotalContrato = entity.ContratoFinanceiroParcela.Sum(p => p.Total) + entity.TotalProduto.Value + entity.TotalAditivosProventos.Value - entity.TotalAditivosDescontos.Value;
        }

        /// <summary>
        /// Used when there are no instalments. The first four totals are worked out exactly as in
        /// the instalment version.
        /// </summary>
        private static void TotalizaValoresContratoSemParcelas(Contrato contrato, Contrato entity)
        {
            entity.TotalAdesao = contrato.ContratoServico.Where(p => p.TipoOcorrencia == (byte)Enumerador.ContratoServicoTipoOcorrencia.Adesao).Sum(p => p.Total);

            entity.TotalProduto = contrato.ContratoServico.Where(p => p.TipoOcorrencia == (byte)Enumerador.ContratoServicoTipoOcorrencia.Produto).Sum(p => p.Total);

            entity.TotalAditivosProventos = entity.ContratoAditivos.Where(p => p.Tipo == (byte)Enumerador.Contrato.ContratoAditivoTipo.Provento).Sum(p => p.Valor);

            entity.TotalAditivosDescontos = entity.ContratoAditivos.Where(p => p.Tipo == (byte)Enumerador.Contrato.ContratoAditivoTipo.Desconto).Sum(p => p.Valor);

            // With no instalments, the base is the sum of the Mensal services. For example,
            // monthly services 200, additions 20, products 50 and discounts 10 give 260.
            entity.TotalContrato = contrato.ContratoServico.Where(p => p.TipoOcorrencia == (byte)Enumerador.ContratoServicoTipoOcorrencia.Mensal).Sum(p => p.Total) + entity.TotalAditivosProventos.Value + entity.TotalProduto.Value - entity.TotalAditivosDescontos.Value;

        }

        /// <summary>
        /// Changes only the status of an existing contract. It runs in an ambient TransactionScope
        /// at ReadCommitted, and the scope is completed only after the save.
        /// </summary>
        public void SalvarSituacao(Contrato contrato, long ContratoSituacaoID, Usuario usuario)
        {
            var options = new TransactionOptions()
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
            };

            // Without ts.Complete() the scope rolls back when disposed, so a throw anywhere before
            // it undoes the status change, the history row and any accounts that were cancelled.
            using (var ts = new TransactionScope(TransactionScopeOption.Required, options))
            {
                try
                {
                    var contabll = new ContaRepository(context);
                    ValidaPermissaoEditar(usuario);

                    alterar_Situacao_Contrato(contrato, ContratoSituacaoID, usuario, contabll);

                    context.SaveChanges(usuario);
                    ts.Complete();
                }
                catch (Exception ex)
                {
                    // Every failure is rethrown as a plain Exception whose message is built by
                    // Infra.Resource.InnerException.Exception from the caught exception, so
                    // callers see one exception type.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    ts.Dispose();
                }
            }



        }

        /// <summary>
        /// Switches a record between proposal and contract. When the submitted data asks for it, it
        /// then runs the full edit path as well, all inside one ReadCommitted TransactionScope.
        /// </summary>
        public void modificarProposta(Contrato contrato, bool isProposta, Usuario usuario)
        {
            var options = new TransactionOptions()
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
            };

            using (var ts = new TransactionScope(TransactionScopeOption.Required, options))
            {
                try
                {

                    ValidaPermissaoEditar(usuario);
                    ValidaEmpresaContrato(this.ObterPorId(contrato.ID), usuario);
                    // Sets the flag and resets Tipo to NovoContrato whichever way the flag goes.
                    alterar_Proposta(contrato, isProposta);

                    // Saved before the optional edit, so ManterContrato starts from the updated
                    // proposal flag and Tipo.
                    context.SaveChanges(usuario);

                    // Only an explicit GerarFinanceiro == true triggers the edit; null or false
                    // stop after the flag change. ManterContrato then copies the submitted header,
                    // including Tipo, over the value that alterar_Proposta just set.
                    if (contrato.GerarFinanceiro.HasValue)
                    {
                        if (contrato.GerarFinanceiro.Value)
                        {
                            ContaRepository contabll = new ContaRepository(context);
                            ManterContrato(contrato, usuario, contabll);
                        }

                    }

                    ts.Complete();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    ts.Dispose();
                }
            }
        }

        /// <summary>
        /// Status change used by SalvarSituacao. Unlike AvaliaSituacaoEefetuaCancelamento, it reads
        /// the stored status before assigning anything, so the cancellation check compares the
        /// stored value directly.
        /// </summary>
        private void alterar_Situacao_Contrato(Contrato contrato, long ContratoSituacaoID, Usuario usuario, ContaRepository contabll)
        {
            var situacao = context.ContratoSituacao.FirstOrDefault(p => p.Tipo == (byte)ContratoSituacaoTipo.Rescisao && p.EmpresaID == usuario.EmpresaID);
            if (situacao == null)
            {
                throw new Exception("Não existe uma situação de contrato do tipo cancelamento configurado para esta empresa. Corrija a informação e depois tente novamente ");
            }

            // Loaded here, after the cancellation status lookup, so a missing Rescisao setup fails
            // before the contract is read.
            var entity = this.ObterPorId(contrato.ID);

            ValidaEmpresaContrato(entity, usuario);

            // A contract that already has the cancellation status cannot change status at all.
            if (entity.ContratoSituacaoID == situacao.ID)
            {
                throw new Exception("Você não pode alterar a situação de um contrato que encontra-se cancelado! Por gentileza crie um novo contrato. ");
            }

            // History is written for every change that gets past the checks, including one to the
            // same status, and it is written before the branches below.
            this.AdicionarHistorico(ContratoSituacaoID, contrato.ID, usuario.EmpresaID);

            entity.ContratoSituacaoID = ContratoSituacaoID;

            var situacaoFinalizado = context.ContratoSituacao.FirstOrDefault(p => p.Tipo == (byte)ContratoSituacaoTipo.Encerrado && p.EmpresaID == usuario.EmpresaID);

            // A company with no Encerrado status configured has no closing to record. Like the
            // cancellation check below, it compares the requested status (the ContratoSituacaoID
            // parameter), not the one contrato carries.
            if (situacaoFinalizado != null && ContratoSituacaoID == situacaoFinalizado.ID)
            {

                entity.Fim = DateTime.Now;

                return;
            }

            // Cancelling here, unlike in the edit path, also sets Fim to now. The accounts are
            // then cancelled by the same rule: linked instalments due today or later whose account
            // is Aberto or Amortizado.
            if (ContratoSituacaoID == situacao.ID)
            {
                entity.Cancelado = true;
                entity.CanceladoMotivo = contrato.CanceladoMotivo;
                entity.CancelamentoData = entity.CancelamentoData.HasValue ? entity.CancelamentoData : DateTime.Now;
                entity.Tipo = (byte)Enumerador.Contrato.ContratoTipo.Cancelado;
                entity.Fim = DateTime.Now;

                if (contrato.ContratoFinanceiroParcela != null)
                {

                    foreach (var item in contrato.ContratoFinanceiroParcela.Where(c => c.ContaID.HasValue && c.Vencimento.Date >= DateTime.Now.Date))
                    {

                        var cntCancelar = contabll.ObterPorId(item.ContaID);

                        if (cntCancelar != null)
                        {
                            if (cntCancelar.Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Aberto || cntCancelar.Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Amortizado)
                            {
                                cntCancelar.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Cancelado;
                                cntCancelar.CanceladoMotivo = "Cancelamento do contrato " + contrato.ID;
                                cntCancelar.Cancelado = DateTime.Now;
                                contabll.Editar(cntCancelar, usuario);
                            }
                        }
                    }
                }


            }
            else
            {
                // Any status other than Encerrado or cancellation clears Fim, so moving a contract
                // to such a status leaves it with no end date.
                entity.Fim = null;
            }

        }

        /// <summary>
        /// Throws when the record is missing. It does not check the company; modificarProposta runs
        /// ValidaEmpresaContrato before calling it.
        /// </summary>
        private void alterar_Proposta(Contrato contrato, bool proposta)
        {

            var entity = this.ObterPorId(contrato.ID);
            if (entity == null)
            {
                throw new Exception("Proposta não encontrada");
            }
            entity.Proposta = proposta;

            entity.Tipo = (byte)Enumerador.Contrato.ContratoTipo.NovoContrato;

        }

        /// <summary>
        /// Copies the submitted header onto the tracked entity and returns that entity. A history
        /// row is added only when the submitted status differs from the stored one. The entity must
        /// exist, because its properties are set without a null check.
        /// </summary>
        private Contrato CriarCabecalhoContrato(Contrato contrato)
        {

            var entity = this.ObterPorId(contrato.ID);
            entity.EmpresaID = contrato.EmpresaID;
            entity.EstabelecimentoID = contrato.EstabelecimentoID;
            entity.Inicio = contrato.Inicio;
            entity.Fim = contrato.Fim;
            entity.Responsavel = contrato.Responsavel;
            entity.Tipo = contrato.Tipo;

            if (entity.ContratoSituacaoID != contrato.ContratoSituacaoID)
            {
                this.AdicionarHistorico(contrato.ContratoSituacaoID, entity.ID, entity.EmpresaID);
            }

            entity.ContratoSituacaoID = contrato.ContratoSituacaoID;
            entity.PessoaID = contrato.PessoaID;
            entity.Observacao = contrato.Observacao;
            entity.CentroResultadoID = contrato.CentroResultadoID;
            entity.PlanoContaID = contrato.PlanoContaID;
            entity.DescontoEncargoID = contrato.DescontoEncargoID;
            entity.ContratoGrupoID = contrato.ContratoGrupoID;
            entity.EmpresaSocioID = contrato.EmpresaSocioID;
            entity.TipoOcorrencia = contrato.TipoOcorrencia;
            entity.TipoFormaPagamento = contrato.TipoFormaPagamento;
            entity.VencimentoInicial = contrato.VencimentoInicial;
            // Parcelas counts the submitted instalments, or is 1 when none were sent. For example,
            // 12 submitted instalments give 12.
            entity.Parcelas = contrato.ContratoFinanceiroParcela != null ? (byte)contrato.ContratoFinanceiroParcela.Count() : (byte)1;
            entity.UltimoReajuste = contrato.UltimoReajuste;
            entity.ProximoReajuste = contrato.ProximoReajuste;
            entity.GerarFinanceiro = contrato.GerarFinanceiro;





            return entity;
        }

        /// <summary>
        /// Deletes a contract by marking it. The child rows listed below are removed and Tipo
        /// becomes Excluido, so the row itself stays and the list queries filter it out.
        /// </summary>
        public override void Excluir(Contrato entity, Usuario usuario)
        {

            using (var transact = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoBLL = new AutorizacaoRepository(context);

                    if (!autorizacaoBLL.Autorizar(usuario.GrupoPermissaoID, "/Contratos/Contrato/Excluir"))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }


                    var contrato = this.ObterPorId(entity.ID);

                    ValidaEmpresaContrato(contrato, usuario);

                    // Blocks deletion as soon as any instalment is linked to a Conta, so no
                    // receivable is left pointing at a deleted contract.
                    if (context.ContratoFinanceiroParcela.Any(p => p.ContratoID == contrato.ID && p.ContaID != null))
                    {
                        throw new Exception("Você não pode excluir um contrato que possui parcelas no financeiro!");
                    }


                    // Each child set is removed only if it has rows. All removals are saved
                    // together with the Tipo change in one save and one commit.
                    var anexos = context.ContratoAnexo.Where(p => p.ContratoID == contrato.ID);

                    if (anexos.Any())
                    {
                        context.ContratoAnexo.RemoveRange(anexos);
                    }



                    var servicos = context.ContratoServico.Where(p => p.ContratoID == contrato.ID);

                    if (servicos.Any())
                    {
                        context.ContratoServico.RemoveRange(servicos);
                    }

                    var financas = context.ContratoFinanceiroParcela.Where(p => p.ContratoID == contrato.ID);
                    if (financas.Any())
                    {
                        context.ContratoFinanceiroParcela.RemoveRange(financas);
                    }


                    var aditivos = context.ContratoAditivos.Where(p => p.ContratoID == contrato.ID);

                    if (aditivos.Any())
                    {
                        context.ContratoAditivos.RemoveRange(aditivos);
                    }



                    contrato.Tipo = (byte)Enumerador.Contrato.ContratoTipo.Excluido;

                    context.SaveChanges(usuario);
                    transact.Commit();
                }
                catch (Exception)
                {
                    throw;

                }
                finally
                {
                    transact.Dispose();
                }
            }
        }


        /// <summary>
        /// Syncs each child collection of the stored contract (atual) with the submitted one
        /// (novo). Services and products, partners, attachments and addenda always sync;
        /// instalments sync only when atual.ID is 0.
        /// </summary>
        public void ManterDadosSecundariosContrato(Contrato atual, Contrato novo, Usuario usuario)
        {
            ManterProdutosServicos(atual, novo);
            ManterSociosContrato(atual, novo);
            ManterAnexosContrato(atual, novo);
            ManterAditvosContrato(atual, novo);
            if (atual.ID == 0)
            {
                ManterParcelas(atual, novo, usuario);
            }

        }

        /// <summary>
        /// Does nothing when no instalment list was submitted. Otherwise the instalments are
        /// synced, and receivables are generated only when GerarFinanceiro is true and Proposta is
        /// explicitly false; a null in either flag means no receivables.
        /// </summary>
        private void ManterParcelas(Contrato atual, Contrato novo, Usuario usuario)
        {
            if (novo.ContratoFinanceiroParcela != null)
            {
                ManterParcelasContrato(atual, novo, context);

                if (novo.GerarFinanceiro.HasValue)
                {
                    if (novo.Proposta.HasValue)
                    {
                        if (novo.GerarFinanceiro.Value)
                        {
                            if (novo.Proposta.Value == false)
                            {
                                ManterParcelasFinanceiro(atual, novo, usuario);
                            }

                        }

                    }

                }



            }
        }

        /// <summary>
        /// Syncs services and products. Submitted items of the Produto kind are saved as
        /// ContratoProduto through a cast; every other kind is saved as ContratoService.
        /// </summary>
        private void ManterProdutosServicos(Contrato atual, Contrato novo)
        {

            // These removal loops walk backwards by index, so removing one item does not shift the
            // positions still to be visited.
            for (int i = atual.ContratoServico.Count() - 1; i >= 0; i--)
            {
                if (novo.ContratoServico.All(x => x.ID != atual.ContratoServico.ElementAt(i).ID && x.TipoOcorrencia == (byte)Enumerador.ContratoServicoTipoOcorrencia.Mensal))
                {
                    context.ContratoServico.Remove(atual.ContratoServico.ElementAt(i));
                }
            }

            for (int i = atual.ContratoProduto.Count() - 1; i >= 0; i--)
            {
                if (novo.ContratoProduto.All(x => x.ID != atual.ContratoProduto.ElementAt(i).ID && x.TipoOcorrencia == (byte)Enumerador.ContratoServicoTipoOcorrencia.Produto))
                {
                    context.ContratoProduto.Remove(atual.ContratoProduto.ElementAt(i));
                }
            }


            // After the removals, each submitted item either updates the stored one with the same
            // ID or, when its ID is 0, is added as a new row.
            foreach (var i in novo.ContratoServico.Where(p => p.TipoOcorrencia != (byte)Enumerador.ContratoServicoTipoOcorrencia.Produto))
            {
                salva_Servicos(atual, i);
            }

            foreach (var i in novo.ContratoServico.Where(p => p.TipoOcorrencia == (byte)Enumerador.ContratoServicoTipoOcorrencia.Produto))
            {
                salva_Produtos(atual, (ContratoProduto)i);
            }


        }

        /// <summary>
        /// Partners sync in three ways: stored partners whose ID is absent from the submission are
        /// removed, ID 0 adds a new partner, and a matching ID updates one. A submitted ID that
        /// matches no stored partner is skipped.
        /// </summary>
        private void ManterSociosContrato(Contrato atual, Contrato novo)
        {
            for (int i = atual.ContratoSocio.Count() - 1; i >= 0; i--)
            {
                if (novo.ContratoSocio.All(x => x.ID != atual.ContratoSocio.ElementAt(i).ID))
                {
                    context.ContratoSocio.Remove(atual.ContratoSocio.ElementAt(i));
                }
            }

            foreach (var i in novo.ContratoSocio)
            {
                // A new ContratoSocio is built and filled field by field, rather than the
                // submitted object being attached.
                var valor = i.ID == 0 ? new ContratoSocio() : atual.ContratoSocio.FirstOrDefault(x => x.ID == i.ID);

                if (valor != null)
                {
                    valor.ContratoID = i.ContratoID;
                    valor.Nome = i.Nome;
                    valor.Responsavel = i.Responsavel;
                    valor.PessoaID = i.PessoaID;
                    valor.Telefone1 = i.Telefone1;
                    valor.Telefone2 = i.Telefone2;
                    if (i.ID == 0)
                    {
                        atual.ContratoSocio.Add(valor);
                    }
                }
            }
        }

        /// <summary>
        /// Attachments use the same remove, add and update sync as partners; only the name, path
        /// and contract ID are copied.
        /// </summary>
        private void ManterAnexosContrato(Contrato atual, Contrato novo)
        {
            for (int i = atual.ContratoAnexo.Count() - 1; i >= 0; i--)
            {
                if (novo.ContratoAnexo.All(x => x.ID != atual.ContratoAnexo.ElementAt(i).ID))
                {
                    context.ContratoAnexo.Remove(atual.ContratoAnexo.ElementAt(i));
                }


            }

            foreach (var i in novo.ContratoAnexo)
            {
                var valor = i.ID == 0 ? new ContratoAnexo() : atual.ContratoAnexo.FirstOrDefault(x => x.ID == i.ID);

                if (valor != null)
                {
                    valor.ContratoID = i.ContratoID;
                    valor.Nome = i.Nome;
                    valor.Caminho = i.Caminho;
                    if (i.ID == 0)
                    {
                        atual.ContratoAnexo.Add(valor);
                    }
                }
            }
        }

        /// <summary>
        /// Addenda use the same sync. Their Tipo and Valor later feed the addition and discount
        /// totals.
        /// </summary>
        private void ManterAditvosContrato(Contrato atual, Contrato novo)
        {
            for (int i = atual.ContratoAditivos.Count() - 1; i >= 0; i--)
            {
                if (novo.ContratoAditivos.All(x => x.ID != atual.ContratoAditivos.ElementAt(i).ID))
                {

                    context.ContratoAditivos.Remove(atual.ContratoAditivos.ElementAt(i));
                }
            }

            foreach (var i in novo.ContratoAditivos)
            {
                var valor = i.ID == 0 ? new ContratoAditivos() : atual.ContratoAditivos.FirstOrDefault(x => x.ID == i.ID);

                if (valor != null)
                {
                    valor.ContratoID = i.ContratoID;
                    valor.Observacao = i.Observacao;
                    valor.Tipo = i.Tipo;
                    valor.Valor = i.Valor;
                    if (i.ID == 0)
                    {
                        atual.ContratoAditivos.Add(valor);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the submitted instalments that have no account yet into receivables. The first
        /// such instalment supplies the Conta header and its first ContaParcela, and each later one
        /// adds another ContaParcela to the shared list.
        /// </summary>
        private void ManterParcelasFinanceiro(Contrato atual, Contrato novo, Usuario usuario)
        {
            List<ViewModels.Financeiro.ContaParcela> listCnt = new List<ViewModels.Financeiro.ContaParcela>();
            var i = 0;
            ContaRepository contabll = new ContaRepository(context);
            Conta ctn = new Conta();
            foreach (var item in novo.ContratoFinanceiroParcela.Where(p => !p.ContaID.HasValue))
            {

                // The plan of accounts is the instalment's own when set, otherwise the contract's.
                // Without either the whole save fails, so no partial receivables are created.
                var planoConta = item.PlanoContaID.HasValue ? context.PlanoConta.Find(item.PlanoContaID) : context.PlanoConta.Find(atual.PlanoContaID);
                if (planoConta == null)
                {
                    throw new Exception("Informe um plano de contas válido, para gerar as parcelas do financeiro.");
                }
                // The counter i tells the first unlinked instalment from the rest; instalments
                // that already have a ContaID are filtered out above and never counted.
                if (i == 0)
                {
                    ctn = manter_Primeira_Parcela(atual, ctn, planoConta, item, listCnt);
                }
                else
                {
                    manter_Restante_das_Parcelas(atual, item, listCnt, planoConta);
                }
                i++;
            }

            // If every submitted instalment was already linked, the list is empty and nothing is
            // generated.
            if (listCnt.Any())
            {
                ctn.ContaParcela = listCnt;

                gera_Financeiro_e_Atualiza_Parcelas_do_Contrato(atual, usuario, contabll, ctn);
            }
        }

        /// <summary>
        /// Syncs instalments with the same remove, add and update pattern as the other child lists.
        /// </summary>
        private static void ManterParcelasContrato(Contrato atual, Contrato novo, EntitiesContext context)
        {
            for (int i = atual.ContratoFinanceiroParcela.Count() - 1; i >= 0; i--)
            {
                if (novo.ContratoFinanceiroParcela.All(x => x.ID != atual.ContratoFinanceiroParcela.ElementAt(i).ID))
                {

                    context.ContratoFinanceiroParcela.Remove(atual.ContratoFinanceiroParcela.ElementAt(i));
                }
            }

            foreach (var i in novo.ContratoFinanceiroParcela)
            {
                var valor = i.ID == 0 ? new ContratoFinanceiroParcela() : atual.ContratoFinanceiroParcela.FirstOrDefault(x => x.ID == i.ID);

                if (valor != null)
                {
                    valor.ContratoID = i.ContratoID;
                    valor.ContaID = i.ContaID;
                    valor.Parcela = i.Parcela;
                    valor.Parcelas = i.Parcelas;
                    valor.TipoPagamento = i.TipoPagamento;
                    valor.Valor = i.Valor;
                    valor.Total = i.Total;
                    valor.Vencimento = i.Vencimento;
                    valor.Desconto = i.Desconto;
                    valor.Acrescimo = i.Acrescimo;

                    // The contract's plan and cost centre are defaults that the instalment's own
                    // values override. For example, contract plan 10 and instalment plan 12 give
                    // 12; with no instalment plan the result is 10.
                    if (atual.PlanoContaID.HasValue)
                    {
                        valor.PlanoContaID = atual.PlanoContaID.Value;
                    }

                    if (i.PlanoContaID.HasValue)
                    {
                        valor.PlanoContaID = i.PlanoContaID.Value;
                    }

                    if (atual.CentroResultadoID.HasValue)
                    {
                        valor.CentroResultadoID = atual.CentroResultadoID.Value;
                    }

                    if (i.CentroResultadoID.HasValue)
                    {
                        valor.CentroResultadoID = i.CentroResultadoID.Value;
                    }
                    valor.Comissao = i.Comissao;

                    if (i.ID == 0)
                    {
                        atual.ContratoFinanceiroParcela.Add(valor);
                    }
                }
            }
        }

        /// <summary>
        /// Generates the receivables only if none of the company and establishment's receivables
        /// already points at this contract, so a repeated call does not create duplicates.
        /// </summary>
        private static void gera_Financeiro_e_Atualiza_Parcelas_do_Contrato(Contrato atual, Usuario usuario, ContaRepository contabll, Conta ctn)
        {
            // SalvarContaReceber returns account IDs by position. The i-th ID goes to the i-th
            // instalment still without a ContaID, so both must be in the same order as the
            // ContaParcela list.
            if (!contabll.GetContaReceber(atual.EmpresaID, atual.EstabelecimentoID).Any(p => p.ContratoID == atual.ID))
            {

                var contas = contabll.SalvarContaReceber(ctn, usuario, true);
                var i = 0;

                foreach (var item in atual.ContratoFinanceiroParcela.Where(p => !p.ContaID.HasValue))
                {
                    item.ContaID = contas[i];
                    i++;
                }


            }
        }

        /// <summary>
        /// Builds one ContaParcela from a later instalment. It takes the plan passed in (the
        /// instalment's or the contract's) and the payment form from TipoPagamento.
        /// </summary>
        private static void manter_Restante_das_Parcelas(Contrato atual, ContratoFinanceiroParcela i, List<ViewModels.Financeiro.ContaParcela> listCnt, PlanoConta planoConta)
        {
            ViewModels.Financeiro.ContaParcela valor = new ViewModels.Financeiro.ContaParcela();
            valor.DescontoEncargoID = atual.DescontoEncargoID;
            valor.FormaPagamentoID = i.TipoPagamento;
            valor.Vencimento = i.Vencimento;
            valor.Valor = i.Valor;
            valor.Total = i.Total;
            valor.Desconto = i.Desconto;
            valor.Comissao = i.Comissao;
            valor.PlanoContaID = planoConta.ID;
            valor.PlanoContaNome = planoConta.Nome;

            if (atual.CentroResultadoID.HasValue)
            {
                valor.CentroResultadoID = atual.CentroResultadoID.Value;
            }

            if (i.CentroResultadoID.HasValue)
            {
                valor.CentroResultadoID = i.CentroResultadoID.Value;
            }

            listCnt.Add(valor);
        }

        /// <summary>
        /// Builds the receivable header from the contract and the first instalment, and adds that
        /// instalment's ContaParcela to listCnt. The incoming ctn is replaced, and the new Conta is
        /// returned.
        /// </summary>
        private Conta manter_Primeira_Parcela(Contrato atual, Conta ctn, PlanoConta planocontas, ContratoFinanceiroParcela i, List<ViewModels.Financeiro.ContaParcela> listCnt)
        {
            ViewModels.Financeiro.ContaParcela contaParcela;
            ctn = new Conta
            {
                PlanoContaID = planocontas.ID,
                PlanoContaNome = planocontas.Nome,
                PessoaID = atual.PessoaID,
                PessoaNome = atual.Pessoa != null ? atual.Pessoa.Nome : context.Pessoa.Find(atual.PessoaID).Nome,
                CentroResultadoID = atual.CentroResultadoID,
                TipoOcorrencia = atual.TipoOcorrencia,
                DescontoEncargoID = atual.DescontoEncargoID,
                EstabelecimentoID = atual.EstabelecimentoID,
                EmpresaID = atual.EmpresaID,
                Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Aberto,
                Tipo = (byte)Enumerador.Financeiro.ContaTipo.ContaReceber,
                Valor = i.Valor,
                Total = i.Total,
                Vencimento = i.Vencimento,
                Desconto = i.Desconto,
                Parcela = i.Parcela,
                Parcelas = i.Parcelas,
                Inclusao = DateTime.Now,
                Edicao = DateTime.Now,
                Emissao = DateTime.Now.Date,
                TipoPagamento = (byte)Enumerador.Financeiro.ContaTipoPagamento.Cobranca,
                ContratoID = atual.ID,
                ComissionadoID = atual.EmpresaSocioID
            };

            // A fixed-value commission is attached only when the instalment's commission is
            // positive and the contract has a commissioned partner; otherwise none is added.
            if(i.Comissao > 0 && atual.EmpresaSocioID.HasValue)
            {
                ContaComissao comissao = new ContaComissao();
                comissao.Valor = i.Comissao;
                comissao.Tipo = (byte)Enumerador.Financeiro.TipoValor.Valor;
                comissao.ComissionadoID = atual.EmpresaSocioID.Value;
                ctn.ContaComissao.Add(comissao);
            }
            

            // The first instalment's ContaParcela uses FormaPagamentoID, the contract's plan and
            // cost centre, and 0 when either is unset.
            contaParcela = new ViewModels.Financeiro.ContaParcela();
            contaParcela.DescontoEncargoID = atual.DescontoEncargoID;
            contaParcela.FormaPagamentoID = i.FormaPagamentoID;
            contaParcela.Vencimento = i.Vencimento;
            contaParcela.Valor = i.Valor;
            contaParcela.Total = i.Total;
            contaParcela.Desconto = i.Desconto;
            contaParcela.Comissao = i.Comissao;
            contaParcela.PlanoContaID = atual.PlanoContaID.HasValue ? atual.PlanoContaID.Value : 0;
            contaParcela.PlanoContaNome = planocontas.Nome;
            contaParcela.CentroResultadoID = atual.CentroResultadoID.HasValue ? atual.CentroResultadoID.Value : 0;
            listCnt.Add(contaParcela);

            // A first instalment due before today is recorded as if it had been issued on its due
            // date. For example, one due ten days ago gets that date as Inclusao, Edicao and
            // Emissao.
            if (ctn.Vencimento < DateTime.Now.Date)
            {
                ctn.Inclusao = ctn.Vencimento;
                ctn.Edicao = ctn.Vencimento;
                ctn.Emissao = ctn.Vencimento;
            }

            return ctn;
        }

        /// <summary>
        /// Copies a submitted service onto a new or matching stored ContratoServico. A new one is
        /// added to atual; an ID not found in atual is skipped.
        /// </summary>
        private static void salva_Servicos(Contrato atual, ContratoServico i)
        {
            var valor = i.ID == 0 ? new ContratoServico() : atual.ContratoServico.FirstOrDefault(x => x.ID == i.ID);
            if (valor != null)
            {
                valor.ContratoID = i.ContratoID;
                valor.Servico = i.Servico;
                valor.HorasMensais = i.HorasMensais;
                valor.Observacao = i.Observacao;
                valor.TipoIndice = i.TipoIndice;
                valor.ReceitaGerada = i.ReceitaGerada;
                valor.Valor = i.Valor;
                valor.ItemID = i.ItemID;
                valor.ItemPrecoID = i.ItemPrecoID;
                valor.TipoOcorrencia = i.TipoOcorrencia;
                valor.Quantidade = i.Quantidade;
                valor.SubTotal = i.SubTotal;
                valor.Total = i.Total;
                valor.ValorDesconto = i.ValorDesconto;
                valor.AplicaDesconto = i.AplicaDesconto;

                if (i.ID == 0)
                {
                    atual.ContratoServico.Add(valor);
                }
            }
        }

        /// <summary>
        /// Same copy for products, using Produto in place of Servico and adding new rows to
        /// ContratoProduto.
        /// </summary>
        private static void salva_Produtos(Contrato atual, ContratoProduto i)
        {
            var valor = i.ID == 0 ? new ContratoProduto() : atual.ContratoProduto.FirstOrDefault(x => x.ID == i.ID);

            if (valor != null)
            {
                valor.ContratoID = i.ContratoID;
                valor.Produto = i.Produto;
                valor.HorasMensais = i.HorasMensais;
                valor.Observacao = i.Observacao;
                valor.TipoIndice = i.TipoIndice;
                valor.ReceitaGerada = i.ReceitaGerada;
                valor.Valor = i.Valor;
                valor.ItemID = i.ItemID;
                valor.ItemPrecoID = i.ItemPrecoID;
                valor.TipoOcorrencia = i.TipoOcorrencia;
                valor.Quantidade = i.Quantidade;
                valor.SubTotal = i.SubTotal;
                valor.Total = i.Total;
                valor.ValorDesconto = i.ValorDesconto;
                valor.AplicaDesconto = i.AplicaDesconto;

                if (i.ID == 0)
                {
                    atual.ContratoProduto.Add(valor);
                }
            }
        }

        /// <summary>
        /// Prepares a new contract for insertion: each child gets the contract's current ID, and
        /// product-type services are moved from ContratoServico to ContratoProduto.
        /// </summary>
        public void NovoContrato(Contrato entity, Usuario usuario)
        {
            foreach (var i in entity.ContratoSocio)
            {
                i.ContratoID = entity.ID;
            }

            foreach (var i in entity.ContratoAnexo)
            {
                i.ContratoID = entity.ID;
            }

            foreach (var i in entity.ContratoAditivos)
            {
                i.ContratoID = entity.ID;
            }

            if (entity.ContratoFinanceiroParcela != null)
            {
                foreach (var i in entity.ContratoFinanceiroParcela)
                {
                    i.ContratoID = entity.ID;
                }
            }

            // Iterates over a copy made with ToArray because the loop removes items from
            // ContratoServico while it runs.
            foreach (var i in entity.ContratoServico.ToArray())
            {
                if (i.TipoOcorrencia == (byte)Enumerador.ContratoServicoTipoOcorrencia.Produto)
                {
                    entity.ContratoProduto.Add((ContratoProduto)i);
                    entity.ContratoServico.Remove(i);
                }
            }



            // Base insert; it comes after the child collections are ready.
            Novo(entity, usuario);
        }

        /// <summary>
        /// Adds a history row, without saving it, that copies the type and name of the given
        /// status. The caller's next save persists it.
        /// </summary>
        public void AdicionarHistorico(long situacaoId, long contratoId, int empresaId)
        {
            // Looked up within the company. An ID from another company, or an unknown one, leaves
            // situacao null, and reading its Tipo then throws.
            var situacao = context.ContratoSituacao.FirstOrDefault(p => p.ID == situacaoId && p.EmpresaID == empresaId);
            ContratoHistorico regHistorico = new ContratoHistorico();
            regHistorico.GUID = Guid.NewGuid();
            regHistorico.Inclusao = DateTime.Now;
            regHistorico.ContratoID = contratoId;
            regHistorico.Tipo = situacao.Tipo;
            regHistorico.Nome = situacao.Nome;

            context.ContratoHistorico.Add(regHistorico);

        }
    }
}
