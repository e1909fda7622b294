/*
 * Stores and queries CRM tasks (Tarefa), and most reads and writes are filtered or checked against
 * a company's EmpresaID. Reads take two forms: LINQ filters over context.Tarefa for date-range
 * lists, and raw SQL through Database.SqlQuery for dashboard rows and for questionnaire answer
 * counts. Each write (moving a task to another process, deleting it, creating or updating it
 * through Salvar, sending it to another flow, and creating tasks in bulk from financial accounts)
 * follows the same steps: it runs inside a database transaction on the shared context, checks
 * company ownership and flow visibility, changes tracked entities, calls SaveChanges(usuario) and
 * commits. Helper repositories are built on the same context, so their reads and the changes they
 * track join that transaction. On update, Salvar reconciles each child collection by ID: stored
 * children missing from the incoming task are deleted, children with ID 0 are added, and children
 * with matching IDs are updated in place.
 */
using Infra;
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Models;
using Models.Crm;
using Repository.Configuracao;
using Repository.Financeiro;
using Repository.Movimentacao;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Text;
using Models.Seguranca;
using System.Transactions;
using ViewModels.CRM.ModeloDocumento;
using ViewModels.Financeiro;
using ViewModels.CRM.Tarefa;

namespace Repository.Crm
{
    /// <summary>
    /// Repository over Models.Crm.Tarefa. The context field, Novo and ObterPorId used throughout
    /// this class are inherited from GenericRepository, since this class does not declare them.
    /// </summary>
    public class TarefaRepository : GenericRepository<Models.Crm.Tarefa>
    {
        /// <summary>
        /// Hands the shared EntitiesContext to the base class. Every query, transaction and helper
        /// repository created in this class runs on that one context.
        /// </summary>
        public TarefaRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns the task whose GUID, compared as text, equals guid and which belongs to
        /// empresaId, or null. A GUID that exists under another company also gives null, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public Models.Crm.Tarefa ObterPorGuid(string guid, int empresaId)
        {
            return context.Tarefa.FirstOrDefault(x => x.GUID.ToString() == guid && x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Lists a company's tasks whose Inclusao falls within the whole days from inicio to fim.
        /// When both dates are default(DateTime), whose year is 1, the date filter is dropped and
        /// every task of the company is returned. If only one of them is default, the range still
        /// applies and simply starts or ends in year 1.
        /// </summary>
        public List<Models.Crm.Tarefa> GetPeriodoPorInclusao(DateTime inicio, DateTime fim, int empresaId)
        {
            var buscarTudo = inicio.Year.Equals(1) && fim.Year.Equals(1);

            // Truncates inicio to midnight so that tasks created at any time on the first day are
            // included.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            // Extends fim to 23:59:59.997, the last value a SQL Server datetime can hold before
            // midnight, so the whole last day matches. For example, a fim of 14:30 becomes
            // 23:59:59.997 of the same day.
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            if (!buscarTudo)
            {
                // The company filter sits in both branches, so the unbounded case never crosses
                // companies.
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.Inclusao >= dataInicio && x.Inclusao <= datafim).ToList();
            }
            else
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId).ToList();
            }
        }

        /// <summary>
        /// Uses the same day-range rule as GetPeriodoPorInclusao, applied to DataAtendimento. Tasks
        /// with no DataAtendimento are excluded in both branches, including the unbounded one.
        /// </summary>
        public List<Models.Crm.Tarefa> GetPeriodoPorAtendimento(DateTime inicio, DateTime fim, int empresaId)
        {
            var buscarTudo = inicio.Year.Equals(1) && fim.Year.Equals(1);

            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            if (!buscarTudo)
            {
                // DataAtendimento is nullable, so its null test comes before the comparisons that
                // use .Value.
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.DataAtendimento != null && x.DataAtendimento.Value >= dataInicio && x.DataAtendimento.Value <= datafim).ToList();
            }
            else
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.DataAtendimento != null).ToList();
            }
        }

        /// <summary>
        /// Uses the same day-range rule, applied to Conclusao. Only tasks that have a conclusion
        /// date are returned, whether or not a range is given.
        /// </summary>
        public List<Models.Crm.Tarefa> GetPeriodoPorConcluido(DateTime inicio, DateTime fim, int empresaId)
        {
            var buscarTudo = inicio.Year.Equals(1) && fim.Year.Equals(1);

            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            if (!buscarTudo)
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.Conclusao != null && x.Conclusao.Value >= dataInicio && x.Conclusao.Value <= datafim).ToList();
            }
            else
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.Conclusao != null).ToList();
            }
        }

        /// <summary>
        /// Overload of the inclusion-date query that also restricts the tasks to one work flow
        /// through FluxoTrabalhoID == fluxoId. The default-date rule and the whole-day bounds are
        /// unchanged.
        /// </summary>
        public List<Models.Crm.Tarefa> GetPeriodoPorInclusao(DateTime inicio, DateTime fim, int empresaId, long fluxoId)
        {
            var buscarTudo = inicio.Year.Equals(1) && fim.Year.Equals(1);

            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            if (!buscarTudo)
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.Inclusao >= dataInicio && x.Inclusao <= datafim && x.FluxoTrabalhoID == fluxoId).ToList();
            }
            else
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.FluxoTrabalhoID == fluxoId).ToList();
            }
        }

        /// <summary>
        /// Attendance-date query limited to one flow. Tasks with no DataAtendimento are always left
        /// out.
        /// </summary>
        public List<Models.Crm.Tarefa> GetPeriodoPorAtendimento(DateTime inicio, DateTime fim, int empresaId, long fluxoId)
        {
            var buscarTudo = inicio.Year.Equals(1) && fim.Year.Equals(1);

            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            if (!buscarTudo)
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.DataAtendimento != null && x.DataAtendimento.Value >= dataInicio && x.DataAtendimento.Value <= datafim && x.FluxoTrabalhoID == fluxoId).ToList();
            }
            else
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.DataAtendimento != null && x.FluxoTrabalhoID == fluxoId).ToList();
            }
        }

        /// <summary>
        /// Filters on the forecast conclusion date within one flow. This date field is queried only
        /// in this flow-filtered form, and tasks with no forecast are excluded even when no range
        /// is given.
        /// </summary>
        public List<Models.Crm.Tarefa> GetPeriodoPorPrevisaoConclusao(DateTime inicio, DateTime fim, int empresaId, long fluxoId)
        {
            var buscarTudo = inicio.Year.Equals(1) && fim.Year.Equals(1);

            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            if (!buscarTudo)
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.PrevisaoConclusao != null && x.PrevisaoConclusao.Value >= dataInicio && x.PrevisaoConclusao.Value <= datafim && x.FluxoTrabalhoID == fluxoId).ToList();
            }
            else
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.PrevisaoConclusao != null && x.FluxoTrabalhoID == fluxoId).ToList();
            }
        }

        /// <summary>
        /// Conclusion-date query limited to one flow. Only tasks with a Conclusao value appear.
        /// </summary>
        public List<Models.Crm.Tarefa> GetPeriodoPorConcluido(DateTime inicio, DateTime fim, int empresaId, long fluxoId)
        {
            var buscarTudo = inicio.Year.Equals(1) && fim.Year.Equals(1);

            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            if (!buscarTudo)
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.Conclusao != null && x.Conclusao.Value >= dataInicio && x.Conclusao.Value <= datafim && x.FluxoTrabalhoID == fluxoId).ToList();
            }
            else
            {
                return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.Conclusao != null && x.FluxoTrabalhoID == fluxoId).ToList();
            }
        }

        /// <summary>
        /// Maps external integration IDs back to tasks of one company. ids.Contains becomes an SQL
        /// IN list, tasks with a null IntegracaoID never match, and an empty ids list gives an
        /// empty result.
        /// </summary>
        public List<Models.Crm.Tarefa> ObterPorIntegracaoIDs(List<long> ids, int empresaId)
        {
            return context.Tarefa.Where(x => x.EmpresaID == empresaId && x.IntegracaoID != null && ids.Contains(x.IntegracaoID.Value)).ToList();
        }

        /// <summary>
        /// Returns dashboard rows for the tasks where pessoaId is the participant (t.PessoaID) and
        /// DataAtendimento lies within the last 30 days.
        /// </summary>
        public List<TarefaDashboardViewModel> ObterTarefasUltimos30Dias(int empresaId, long pessoaId)
        {
            // The comma-separated FROM list combined with WHERE equalities acts as inner joins, so
            // a task missing its flow, process, participant or allocator row is dropped. SqlQuery
            // binds {0} and {1} as parameters. {1} appears twice and binds the same pessoaId both
            // times. GETDATE()-30 subtracts 30 days from the database server's clock, not the
            // application's. In this query Responsavel is the allocator's name.
            var select = @"SELECT 
                                            t.ID,
                                            t.Titulo,
                                            t.Concluido,
                                            t.Inclusao,
                                            t.DataAtendimento,
                                            Alocador.Nome Responsavel,
                                            Participante.Nome Participante,
                                            Fluxo.Nome FluxoTrabalho,
                                            Process.Nome Processo
                                        FROM 
                                            CRM.TAREFA t,
                                            DBO.Pessoa Alocador,
                                            DBO.Pessoa Participante,
                                            CRM.FluxoTrabalho Fluxo,
                                            CRM.Processo Process
                                        WHERE 
                                            t.EmpresaID = {0}
                                            and 
                                            t.PessoaID={1}                                            
                                            and
                                            t.PessoaID = Participante.ID
                                            and
                                            t.FluxoTrabalhoID = Fluxo.ID
                                            and
                                            t.ProcessoID = Process.ID
                                            and
                                            t.PessoaID={1}
                                            and
                                            t.AlocadorID = Alocador.ID
                                            and      
                                            DataAtendimento >  (GETDATE()-30) ";

            // Result columns map by name onto TarefaDashboardViewModel properties, which is why
            // every joined column carries an alias. Renaming an alias silently leaves the matching
            // property empty.
            return context.Database.SqlQuery<TarefaDashboardViewModel>(select, empresaId, pessoaId).ToList();
        }

        /// <summary>
        /// Returns fuller dashboard rows filtered by allocator (AL.ID = pessoaId) rather than by
        /// participant, over the last 30 days of DataAtendimento, with flow, process and route
        /// colours and IDs.
        /// </summary>
        public List<TarefaDashboardViewModel> ObterTarefasUltimos30DiasCompleto(int empresaId, long pessoaId)
        {
            // The explicit inner joins drop tasks missing their flow, process or either person.
            // The left join keeps tasks that have no route, giving them null Rota and RotaID. Here
            // Responsavel is the participant's name and Nome is the allocator's, the reverse of
            // ObterTarefasUltimos30Dias, where Responsavel is the allocator.
            var select = @"SELECT 
	                                    T.ID,
	                                    T.Titulo,
	                                    T.EmpresaID,
	                                    AL.Nome Nome,
	                                    T.ID TarefaID,
	                                    T.Concluido Concluido,
	                                    AL.ID AlocadorID,
	                                    T.DataAtendimento,
	                                    PE.Nome Responsavel,
	                                    PE.ID PessoaID,
	                                    F.Nome FluxoTrabalho,
	                                    F.ID FluxoID,
	                                    F.Cor FluxoTrabalhoCor,
	                                    P.Nome Processo,
	                                    P.ID ProcessoID,
	                                    P.Cor ProcessoCor,
	                                    R.Nome Rota,
	                                    R.ID RotaID,	
	                                    T.Conclusao,
	                                    T.PrevisaoConclusao
                                    FROM 

	                                    Crm.Tarefa T 
	                                    inner join crm.FluxoTrabalho F on t.FluxoTrabalhoID = F.ID
	                                    inner join crm.Processo P on p.ID = T.ProcessoID
	                                    left join crm.Rota R on R.ID = T.RotaID
	                                    inner join dbo.Pessoa AL on al.id = T.AlocadorID
	                                    inner join dbo.Pessoa PE on PE.id = T.PessoaID

                                    WHERE 
	                                    T.EmpresaID = {0}
	                                    AND
	                                    AL.ID= {1}
	                                    AND
	                                    T.DataAtendimento >  (GETDATE()-30)";

            // empresaId binds to {0} and pessoaId to {1}. Rows map by column alias onto the view
            // model.
            return context.Database.SqlQuery<TarefaDashboardViewModel>(select, empresaId, pessoaId).ToList();
        }

        /// <summary>
        /// Returns the same rows as ObterTarefasUltimos30DiasCompleto, narrowed to one flow through
        /// F.ID = {2}. The allocator, company and 30-day conditions are unchanged.
        /// </summary>
        public List<TarefaDashboardViewModel> ObterTarefasPorFluxoTrabalho(int empresaId, long pessoaId, long fluxoId)
        {
            var select = @"SELECT 
	                                    T.ID,
	                                    T.Titulo,
	                                    T.EmpresaID,
	                                    AL.Nome Nome,
	                                    T.ID TarefaID,
	                                    T.Concluido Concluido,
	                                    AL.ID AlocadorID,
	                                    T.DataAtendimento,
	                                    PE.Nome Responsavel,
	                                    PE.ID PessoaID,
	                                    F.Nome FluxoTrabalho,
	                                    F.ID FluxoID,
	                                    F.Cor FluxoTrabalhoCor,
	                                    P.Nome Processo,
	                                    P.ID ProcessoID,
	                                    P.Cor ProcessoCor,
	                                    R.Nome Rota,
	                                    R.ID RotaID,	
	                                    T.Conclusao,
	                                    T.PrevisaoConclusao
                                    FROM 

	                                    Crm.Tarefa T 
	                                    inner join crm.FluxoTrabalho F on t.FluxoTrabalhoID = F.ID
	                                    inner join crm.Processo P on p.ID = T.ProcessoID
	                                    left join crm.Rota R on R.ID = T.RotaID
	                                    inner join dbo.Pessoa AL on al.id = T.AlocadorID
	                                    inner join dbo.Pessoa PE on PE.id = T.PessoaID

                                    WHERE 
	                                    T.EmpresaID = {0}
	                                    AND
	                                    AL.ID= {1}
	                                    AND
	                                    F.ID = {2}
                                        AND
	                                    T.DataAtendimento >  (GETDATE()-30)";

            // The three arguments bind positionally to {0}, {1} and {2}, so their order must match
            // the placeholders.
            return context.Database.SqlQuery<TarefaDashboardViewModel>(select, empresaId, pessoaId, fluxoId).ToList();
        }

        /// <summary>
        /// Moves a task to another process of its own flow. It records a history entry, may
        /// reassign the allocator, may sync a linked service order's status, and may mark the task
        /// concluded. It returns true once committed and throws on every failure, so callers never
        /// receive false.
        /// </summary>
        public bool AtualizaProcesso(Models.Crm.Tarefa tarefa, string processoGuid, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The process is found by GUID alone. The company comparison right after
                    // rejects a GUID from another company with the same message as a missing one.
                    var processo = context.Processo.FirstOrDefault(x => x.GUID.ToString() == processoGuid);
                    if (processo == null || processo.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Processo não encontrado");
                    }

                    // The target process must be linked to the task's flow through
                    // FluxoTrabalhoProcesso. tarefa.FluxoTrabalho and its links must be loadable
                    // from this context, or this line throws.
                    if (tarefa.FluxoTrabalho.FluxoTrabalhoProcesso.FirstOrDefault(x => x.ProcessoID == processo.ID) == null)
                    {
                        throw new Exception("Esse processo não compõe o Fluxo de Trabalho da tarefa selecionada");
                    }

                    // Zero stands for no automatic reassignment. A person ID found below replaces
                    // it.
                    long pessoaIntegracao = 0;
                    // Service-order integration happens only when the process's IntegracaoTipo is
                    // OrdemServico. Other process types skip straight to the history entry.
                    if (processo.IntegracaoTipo == (byte)Enumerador.CRM.IntegracaoTipo.OrdemServico)
                    {
                        if (processo.IntegracaoStatusID.HasValue)
                        {
                            var painelRepository = new PainelControleRepository(context);
                            var painel = painelRepository.ObterPorEmpresa(usuario.EmpresaID);

                            // The status sync needs all of the following: a control panel for the
                            // company, its movement settings, OrdemServicoIntegrarCRM switched on,
                            // and OrdemServicoKanbanProcesso equal to 1. If any is missing, the
                            // sync is skipped silently and not reported as an error.
                            if (painel != null && painel.PainelControleMovimentacao != null && painel.PainelControleMovimentacao.OrdemServicoIntegrarCRM && painel.PainelControleMovimentacao.OrdemServicoKanbanProcesso == 1)
                            {
                                // The task's IntegracaoID is taken as a MovimentoItem ID, limited
                                // to the user's company. If no item matches, its status is simply
                                // not changed.
                                var ordemServico = context.MovimentoItem.FirstOrDefault(x => x.Movimento.EmpresaID == usuario.EmpresaID && x.ID == tarefa.IntegracaoID);
                                if (ordemServico != null)
                                    ordemServico.StatusID = Convert.ToInt32(processo.IntegracaoStatusID.Value);
                            }
                        }

                        // An IntegracaoOrdemServicoTipo of 0 takes the process's fixed
                        // IntegracaoPessoaID. Any other value takes the team member marked
                        // Principal. A missing team, a team without a principal, or a null person
                        // leaves the value at 0.
                        if (processo.IntegracaoOrdemServicoTipo == 0)
                        {
                            if (processo.IntegracaoPessoaID.HasValue)
                            {
                                pessoaIntegracao = processo.IntegracaoPessoaID.Value;
                            }
                        }
                        else if (processo.IntegracaoEquipe != null)
                        {
                            var equipePessoa = processo.IntegracaoEquipe.EquipePessoa.FirstOrDefault(x => x.Principal);

                            if (equipePessoa != null)
                            {
                                pessoaIntegracao = equipePessoa.PessoaID;
                            }
                        }
                    }

                    // Builds the history entry for the move. Its ProcessoID lookup repeats the
                    // earlier membership check and resolves to processo.ID.
                    var tarefaHistorico = new TarefaHistorico();
                    tarefaHistorico.ProcessoID = tarefa.FluxoTrabalho.FluxoTrabalhoProcesso.FirstOrDefault(x => x.ProcessoID == processo.ID).ProcessoID;
                    // usuario.PessoaID must have a value. Otherwise .Value throws
                    // InvalidOperationException and the transaction is never committed.
                    tarefaHistorico.OperadorID = usuario.PessoaID.Value;
                    tarefaHistorico.TarefaID = tarefa.ID;

                    // Only a nonzero person causes a reassignment. When there is one, the history
                    // entry records the new person and the task's allocator becomes that person.
                    if (pessoaIntegracao != Convert.ToInt64(0))
                    {
                        tarefaHistorico.PessoaID = pessoaIntegracao;
                        tarefa.AlocadorID = pessoaIntegracao;
                    }

                    tarefa.TarefaHistorico.Add(tarefaHistorico);

                    // The new ProcessoID is set before EfetuaCancelamentoPorProcesso, so the
                    // conclusion rule reads the target process.
                    tarefa.ProcessoID = processo.ID;

                    EfetuaCancelamentoPorProcesso(tarefa, processo);

                    // One SaveChanges writes the history row, the task changes and the
                    // service-order status together. The commit that follows makes them durable as
                    // a single unit.
                    context.SaveChanges(usuario);
                    transaction.Commit();
                    return true;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// When processo.Concluir is set, marks the task concluded with the current local time.
        /// Otherwise Concluido and Conclusao are left untouched, so moving to an ordinary process
        /// does not reopen a concluded task.
        /// </summary>
        private static void EfetuaCancelamentoPorProcesso(Models.Crm.Tarefa tarefa, Models.Crm.Processo processo)
        {
            if (processo.Concluir)
            {
                tarefa.Concluido = true;
                tarefa.Conclusao = DateTime.Now;
            }
        }

        /// <summary>
        /// Deletes a task after two checks. First, the user's permission group must authorize the
        /// path "/CRM/FluxoTrabalho/ExcluirTarefa". Second, for a Particular flow the user must
        /// appear among its FluxoTrabalhoUsuario entries. tarefa must already be tracked by this
        /// context, since EF6 cannot remove an entity it is not tracking.
        /// </summary>
        public void ExcluirTarefa(Models.Crm.Tarefa tarefa, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    #region Autorização e regras
                    
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    // Authorization is decided by AutorizacaoRepository on the same context, using
                    // the group ID and the literal route string. Changing the route text changes
                    // which permission is consulted.
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/FluxoTrabalho/ExcluirTarefa", ""))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }

                    var fluxo = tarefa.FluxoTrabalho;
                    // Public flows skip the membership test. Only Particular flows require the
                    // user to be listed.
                    if (fluxo.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Particular && fluxo.FluxoTrabalhoUsuario.FirstOrDefault(x => x.UsuarioID == usuario.Id) == null)
                    {
                        throw new Exception("Você não tem acesso a esse fluxo de trabalho");
                    }

                    #endregion

                    // Remove marks the task deleted, and SaveChanges issues the delete inside the
                    // transaction, which the next line commits.
                    context.Tarefa.Remove(tarefa);
                    context.SaveChanges(usuario);
                    transaction.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates the task when tarefa.ID is 0 and otherwise updates the stored copy. With
        /// enableTransaction true, every step runs in its own transaction. With false, the same
        /// steps run without one, and the transaction is left to the caller. Both branches hold the
        /// same logic, so a rule changed in one must be changed in the other.
        /// </summary>
        public void Salvar(Models.Crm.Tarefa tarefa, Usuario usuario, bool enableTransaction = true)
        {
            if (enableTransaction)
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {

                        #region Autorização e regras

                        // Reads the flow named by the incoming task through a
                        // FluxoTrabalhoRepository on the same context. The flow must exist and
                        // belong to the user's company.
                        var fluxoTrabalhoRepository = new FluxoTrabalhoRepository(context);
                        var fluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(tarefa.FluxoTrabalhoID);
                        if (fluxoTrabalho == null || fluxoTrabalho.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Fluxo de Trabalho não encontrado");
                        }

                        // Preenche valor Padrão para os Campos não exibidos no caso
                        if (!fluxoTrabalho.TarefaMostrarParticipante && tarefa.PessoaID == 0)
                        {
                            tarefa.PessoaID = usuario.PessoaID.Value;
                        }

                        // When the flow hides the allocator field and none was sent, the current
                        // user becomes allocator. These defaults run before the required-field
                        // checks, so fields the flow hides never trigger them.
                        if (!fluxoTrabalho.TarefaMostrarAlocado && tarefa.AlocadorID == 0)
                        {
                            tarefa.AlocadorID = usuario.PessoaID.Value;
                        }

                        // A SituacaoID of 0 means no situation and is stored as null. A form that
                        // sends 0 therefore saves no situation.
                        if (tarefa.SituacaoID.HasValue)
                        {
                            if (tarefa.SituacaoID.Value == 0)
                            {
                                tarefa.SituacaoID = null;
                            }
                        }

                        if (String.IsNullOrEmpty(tarefa.Titulo))
                        {
                            throw new Exception("Campo Título Obrigatório");
                        }

                        // A concluded task must carry a conclusion date. The update path relies on
                        // this when it reads tarefa.Conclusao.Value.
                        if (tarefa.Concluido == true && tarefa.Conclusao == null)
                        {
                            throw new Exception("Campo Data Concluído Obrigatório");
                        }


                        // Participant and allocator IDs of 0 are rejected once the hidden-field
                        // defaults have had their chance.
                        if (tarefa.PessoaID == 0)
                        {
                            throw new Exception("Campo Participante Obrigatório");
                        }

                        if (tarefa.AlocadorID == 0)
                        {
                            throw new Exception("Campo Alocado Obrigatório");
                        }

                        // Every questionnaire row needs both a question and a process. The first
                        // row that lacks either one aborts the save.
                        foreach (var itemQuestionario in tarefa.TarefaQuestionario)
                        {
                            if (itemQuestionario.PerguntaID == 0)
                            {
                                throw new Exception("Campo Questionário Obrigatório na aba Questionários");
                            }
                            if (itemQuestionario.ProcessoID == 0)
                            {
                                throw new Exception("Campo Processo Obrigatório na aba Questionários");
                            }
                        }

                        // Every checklist row needs a name. Null and empty names are both
                        // rejected.
                        foreach (var itemCheckList in tarefa.TarefaCheckList)
                        {
                            if (String.IsNullOrEmpty(itemCheckList.Nome))
                            {
                                throw new Exception("Campo Nome Obrigatório na aba Check-List");
                            }
                        }

                        #endregion

                        // The user may change this task if the flow is Publico or lists the user
                        // in FluxoTrabalhoUsuario. This first value comes from the flow named in
                        // the incoming task and gates creation.
                        bool podeManterTarefa = (fluxoTrabalho.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Publico || fluxoTrabalho.FluxoTrabalhoUsuario.Any(x => x.UsuarioID == usuario.Id));
                        if (tarefa.ID == 0)
                        {
                            if (!podeManterTarefa)
                            {
                                throw new Exception("Você não tem permissão para criar tarefa nesse fluxo de trabalho");
                            }

                            // For a new task, the creator and the author of every initial comment
                            // are always the current user, whatever the payload says.
                            tarefa.CriadorID = usuario.PessoaID.Value;

                            foreach (var item in tarefa.TarefaComentario)
                            {
                                item.PessoaID = usuario.PessoaID.Value;
                            }

                            // Novo comes from the base repository. The lines after it read
                            // tarefa.ID, so they rely on tarefa holding its generated ID once Novo
                            // returns.
                            Novo(tarefa, usuario);

                            // Reloads the stored task so that the history entry and the
                            // attachments attach to the tracked entity.
                            var novaTarefa = ObterPorId(tarefa.ID);
                            // Adds the first history entry. PreencheHistorico saves at once when
                            // the flow and process pair exists.
                            PreencheHistorico(tarefa, usuario, novaTarefa);

                            ManterAnexosTarefa(tarefa, novaTarefa);
                        }
                        else
                        {
                            // The update path loads the stored task. A missing ID and an ID from
                            // another company are rejected with the same message.
                            var atual = ObterPorId(tarefa.ID);
                            if (atual == null || atual.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Tarefa não encontrada");
                            }
                            // Permission is recomputed from the stored task's flow, so the
                            // FluxoTrabalhoID in the payload has no effect on rights here. Scalar
                            // fields are overwritten only when this is true.
                            podeManterTarefa = (atual.FluxoTrabalho.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Publico || atual.FluxoTrabalho.FluxoTrabalhoUsuario.Any(x => x.UsuarioID == usuario.Id));
                            if (podeManterTarefa)
                            {
                                // FluxoTrabalhoID, ProcessoID, PessoaID and CriadorID are not
                                // copied, so Salvar never moves a task between flows or processes.
                                // SalvarNovaTarefa and AtualizaProcesso do that.
                                atual.Titulo = tarefa.Titulo;
                                atual.AlocadorID = tarefa.AlocadorID;
                                atual.DataAtendimento = tarefa.DataAtendimento;
                                atual.Responsavel = tarefa.Responsavel;
                                atual.PrioridadeID = tarefa.PrioridadeID;
                                atual.Concluido = tarefa.Concluido;

                                if (tarefa.HoraAtendimento.HasValue)
                                {
                                    atual.HoraAtendimento = tarefa.HoraAtendimento;
                                }
                                else
                                {
                                    atual.HoraAtendimento = null;
                                }

                                if (tarefa.TarefaPaiID.HasValue)
                                {
                                    atual.TarefaPaiID = tarefa.TarefaPaiID.Value;
                                }
                                else
                                {
                                    atual.TarefaPaiID = null;
                                }

                                if (tarefa.SituacaoID.HasValue)
                                {
                                    atual.SituacaoID = tarefa.SituacaoID.Value;
                                }
                                else
                                {
                                    atual.SituacaoID = null;
                                }

                                // Conclusao is overwritten only while the task is concluded.
                                // tarefa.Conclusao is non-null here because of the earlier
                                // validation. Unchecking Concluido leaves the old Conclusao
                                // stored.
                                if (atual.Concluido)
                                {
                                    atual.Conclusao = tarefa.Conclusao.Value;
                                }

                                // DateTime.MinValue is treated the same as null, so an unset form
                                // date clears the forecast.
                                if (tarefa.PrevisaoConclusao != null && tarefa.PrevisaoConclusao != DateTime.MinValue)
                                {
                                    atual.PrevisaoConclusao = tarefa.PrevisaoConclusao.Value;
                                }
                                else
                                {
                                    atual.PrevisaoConclusao = null;
                                }
                            }
                            {
                                #region TarefaComentario

                                //Deleta os Excluidos
                                for (int i = atual.TarefaComentario.Count - 1; i >= 0; i--)
                                {
                                    // Walking from the last index keeps the indices not yet
                                    // visited valid if removing an entity also drops it from
                                    // atual.TarefaComentario. A stored comment is deleted when no
                                    // incoming comment has its ID. Comments sync even without
                                    // podeManterTarefa. For example, stored {3, 5} with incoming
                                    // {5, 0} deletes 3, updates 5 and adds a new comment.
                                    if (tarefa.TarefaComentario.All(x => x.ID != atual.TarefaComentario.ElementAt(i).ID))
                                    {
                                        context.TarefaComentario.Remove(atual.TarefaComentario.ElementAt(i));
                                    }
                                }

                                //Adiciona ou Altera os Itens ex: ID=0 ou ID=3331
                                foreach (var item in tarefa.TarefaComentario)
                                {
                                    // ID 0 creates a new comment, and any other ID looks up the
                                    // stored one. A nonzero ID that is not stored gives null and
                                    // is ignored rather than inserted.
                                    var itemEncontrado = (item.ID == 0) ? new TarefaComentario() :
                                                            atual.TarefaComentario.FirstOrDefault(x => x.ID == item.ID);
                                    if (itemEncontrado != null)
                                    {
                                        // The incoming ID is the same as atual.ID on this path, so
                                        // the child points to the stored task.
                                        itemEncontrado.TarefaID = tarefa.ID;

                                        itemEncontrado.Data = item.Data;
                                        itemEncontrado.Conteudo = item.Conteudo;
                                        itemEncontrado.Hora = item.Hora;
                                        // The author is set only on new comments. Edited comments
                                        // keep their original PessoaID.
                                        if (item.ID == 0)
                                        {
                                            itemEncontrado.PessoaID = usuario.PessoaID.Value;
                                        }

                                        if (item.ID == 0)
                                        {
                                            atual.TarefaComentario.Add(itemEncontrado);
                                        }
                                    }
                                }

                                #endregion
                            }

                            {
                                // Alocadores
                                #region TarefaAlocadores

                                //Deleta os Excluidos
                                for (int i = atual.TarefaAlocadores.Count - 1; i >= 0; i--)
                                {
                                    // Reconciles the extra allocators the same way as comments,
                                    // also without the permission check: stored rows whose ID is
                                    // not sent are deleted.
                                    if (tarefa.TarefaAlocadores.All(x => x.ID != atual.TarefaAlocadores.ElementAt(i).ID))
                                    {
                                        context.TarefaAlocadores.Remove(atual.TarefaAlocadores.ElementAt(i));
                                    }
                                }

                                //Adiciona ou Altera os Itens ex: ID=0 ou ID=3331
                                foreach (var item in tarefa.TarefaAlocadores)
                                {
                                    // New allocator rows are created for ID 0. Known IDs only have
                                    // AlocadorID updated.
                                    var itemEncontrado = (item.ID == 0) ? new TarefaAlocadores() :
                                                            atual.TarefaAlocadores.FirstOrDefault(x => x.ID == item.ID);
                                    if (itemEncontrado != null)
                                    {
                                        itemEncontrado.TarefaID = tarefa.ID;

                                        itemEncontrado.AlocadorID = item.AlocadorID;
                                        if (item.ID == 0)
                                        {
                                            atual.TarefaAlocadores.Add(itemEncontrado);
                                        }
                                    }
                                }

                                #endregion

                                // Checklist and questionnaire are changed only with permission.
                                // Without it, both incoming lists are ignored and the stored rows
                                // stay as they are.
                                if (podeManterTarefa)
                                {
                                    #region TarefaCheckList

                                    //Deleta os Excluidos
                                    for (int i = atual.TarefaCheckList.Count - 1; i >= 0; i--)
                                    {
                                        // Deletes stored checklist items whose ID no longer
                                        // appears in the incoming list, going backwards for the
                                        // same index reason as with comments.
                                        if (tarefa.TarefaCheckList.All(x => x.ID != atual.TarefaCheckList.ElementAt(i).ID))
                                        {
                                            context.TarefaCheckList.Remove(atual.TarefaCheckList.ElementAt(i));
                                        }
                                    }

                                    //Adiciona ou Altera os Itens ex: ID=0 ou ID=3331
                                    foreach (var item in tarefa.TarefaCheckList)
                                    {
                                        // Copies Concluido, Nome and Observacao onto an existing
                                        // item, or onto a new one for ID 0.
                                        var itemEncontrado = (item.ID == 0) ? new TarefaCheckList() :
                                                                atual.TarefaCheckList.FirstOrDefault(x => x.ID == item.ID);
                                        if (itemEncontrado != null)
                                        {
                                            itemEncontrado.TarefaID = tarefa.ID;

                                            itemEncontrado.Concluido = item.Concluido;
                                            itemEncontrado.Nome = item.Nome;
                                            itemEncontrado.Observacao = item.Observacao;
                                            if (item.ID == 0)
                                            {
                                                atual.TarefaCheckList.Add(itemEncontrado);
                                            }
                                        }
                                    }

                                    #endregion
                                    #region TarefaQuestionario

                                    //Deleta os Excluidos
                                    for (int i = atual.TarefaQuestionario.Count - 1; i >= 0; i--)
                                    {
                                        // Deletes stored questionnaire answers that are absent
                                        // from the payload.
                                        if (tarefa.TarefaQuestionario.All(x => x.ID != atual.TarefaQuestionario.ElementAt(i).ID))
                                        {
                                            context.TarefaQuestionario.Remove(atual.TarefaQuestionario.ElementAt(i));
                                        }
                                    }

                                    //Adiciona ou Altera os Itens ex: ID=0 ou ID=3331
                                    foreach (var item in tarefa.TarefaQuestionario)
                                    {
                                        // Copies the question, the process and the answer text. An
                                        // unknown nonzero ID is skipped.
                                        var itemEncontrado = (item.ID == 0) ? new TarefaQuestionario() :
                                                                atual.TarefaQuestionario.FirstOrDefault(x => x.ID == item.ID);
                                        if (itemEncontrado != null)
                                        {
                                            itemEncontrado.TarefaID = tarefa.ID;

                                            itemEncontrado.ProcessoID = item.ProcessoID;
                                            itemEncontrado.PerguntaID = item.PerguntaID;
                                            itemEncontrado.Resposta = item.Resposta;
                                            if (item.ID == 0)
                                            {
                                                atual.TarefaQuestionario.Add(itemEncontrado);
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }

                            // Each update appends a history entry for the payload's flow and
                            // process pair and saves it straight away, inside the transaction.
                            PreencheHistorico(tarefa, usuario, atual);

                            ManterAnexosTarefa(atual, tarefa);

                            // Writes the scalar edits, the child reconciliation and the attachment
                            // changes in a single call.
                            context.SaveChanges(usuario);
                        }

                        // The commit makes every SaveChanges call made above durable together.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any failure is rethrown as a plain Exception whose message comes from
                        // InnerException.Exception(ex, false). Commit was never reached, so
                        // disposing the transaction rolls its saves back.
                        throw new Exception(InnerException.Exception(ex, false));
                    }
                    finally
                    {
                        transaction.Dispose();
                    }
                }
            }
            else
            {
                /// manter qualquer alteração aqui abaixo para correção em apenas um lugar

                try
                {

                    #region Autorização e regras

                    // Runs the same steps as the transactional branch without opening a
                    // transaction. Each SaveChanges below commits on its own unless the caller
                    // already holds a transaction on this context.
                    var fluxoTrabalhoRepository = new FluxoTrabalhoRepository(context);
                    var fluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(tarefa.FluxoTrabalhoID);
                    if (fluxoTrabalho == null || fluxoTrabalho.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Fluxo de Trabalho não encontrado");
                    }

                    // Preenche valor Padrão para os Campos não exibidos no caso
                    if (!fluxoTrabalho.TarefaMostrarParticipante && tarefa.PessoaID == 0)
                    {
                        tarefa.PessoaID = usuario.PessoaID.Value;
                    }

                    if (!fluxoTrabalho.TarefaMostrarAlocado && tarefa.AlocadorID == 0)
                    {
                        tarefa.AlocadorID = usuario.PessoaID.Value;
                    }

                    if (tarefa.SituacaoID.HasValue)
                    {
                        if (tarefa.SituacaoID.Value == 0)
                        {
                            tarefa.SituacaoID = null;
                        }
                    }

                    if (String.IsNullOrEmpty(tarefa.Titulo))
                    {
                        throw new Exception("Campo Título Obrigatório");
                    }

                    if (tarefa.Concluido == true && tarefa.Conclusao == null)
                    {
                        throw new Exception("Campo Data Concluído Obrigatório");
                    }


                    if (tarefa.PessoaID == 0)
                    {
                        throw new Exception("Campo Participante Obrigatório");
                    }

                    if (tarefa.AlocadorID == 0)
                    {
                        throw new Exception("Campo Alocado Obrigatório");
                    }

                    foreach (var itemQuestionario in tarefa.TarefaQuestionario)
                    {
                        if (itemQuestionario.PerguntaID == 0)
                        {
                            throw new Exception("Campo Questionário Obrigatório na aba Questionários");
                        }
                        if (itemQuestionario.ProcessoID == 0)
                        {
                            throw new Exception("Campo Processo Obrigatório na aba Questionários");
                        }
                    }

                    foreach (var itemCheckList in tarefa.TarefaCheckList)
                    {
                        if (String.IsNullOrEmpty(itemCheckList.Nome))
                        {
                            throw new Exception("Campo Nome Obrigatório na aba Check-List");
                        }
                    }

                    #endregion

                    // Gates creation by the flow named in the payload, as in the transactional
                    // branch.
                    bool podeManterTarefa = (fluxoTrabalho.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Publico || fluxoTrabalho.FluxoTrabalhoUsuario.Any(x => x.UsuarioID == usuario.Id));
                    if (tarefa.ID == 0)
                    {
                        if (!podeManterTarefa)
                        {
                            throw new Exception("Você não tem permissão para criar tarefa nesse fluxo de trabalho");
                        }

                        tarefa.CriadorID = usuario.PessoaID.Value;

                        foreach (var item in tarefa.TarefaComentario)
                        {
                            item.PessoaID = usuario.PessoaID.Value;
                        }

                        // Same reliance on Novo leaving the generated ID on tarefa before the
                        // reload.
                        Novo(tarefa, usuario);

                        var novaTarefa = ObterPorId(tarefa.ID);
                        PreencheHistorico(tarefa, usuario, novaTarefa);

                        ManterAnexosTarefa(tarefa, novaTarefa);
                    }
                    else
                    {
                        var atual = ObterPorId(tarefa.ID);
                        if (atual == null || atual.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Tarefa não encontrada");
                        }
                        // Permission for updates again comes from the stored task's flow.
                        podeManterTarefa = (atual.FluxoTrabalho.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Publico || atual.FluxoTrabalho.FluxoTrabalhoUsuario.Any(x => x.UsuarioID == usuario.Id));
                        if (podeManterTarefa)
                        {
                            atual.Titulo = tarefa.Titulo;
                            atual.AlocadorID = tarefa.AlocadorID;
                            atual.DataAtendimento = tarefa.DataAtendimento;
                            atual.Responsavel = tarefa.Responsavel;
                            atual.PrioridadeID = tarefa.PrioridadeID;
                            atual.Concluido = tarefa.Concluido;

                            if (tarefa.HoraAtendimento.HasValue)
                            {
                                atual.HoraAtendimento = tarefa.HoraAtendimento;
                            }
                            else
                            {
                                atual.HoraAtendimento = null;
                            }

                            if (tarefa.TarefaPaiID.HasValue)
                            {
                                atual.TarefaPaiID = tarefa.TarefaPaiID.Value;
                            }
                            else
                            {
                                atual.TarefaPaiID = null;
                            }

                            if (tarefa.SituacaoID.HasValue)
                            {
                                atual.SituacaoID = tarefa.SituacaoID.Value;
                            }
                            else
                            {
                                atual.SituacaoID = null;
                            }

                            if (atual.Concluido)
                            {
                                atual.Conclusao = tarefa.Conclusao.Value;
                            }

                            if (tarefa.PrevisaoConclusao != null && tarefa.PrevisaoConclusao != DateTime.MinValue)
                            {
                                atual.PrevisaoConclusao = tarefa.PrevisaoConclusao.Value;
                            }
                            else
                            {
                                atual.PrevisaoConclusao = null;
                            }
                        }
                        {
                            #region TarefaComentario

                            //Deleta os Excluidos
                            for (int i = atual.TarefaComentario.Count - 1; i >= 0; i--)
                            {
                                if (tarefa.TarefaComentario.All(x => x.ID != atual.TarefaComentario.ElementAt(i).ID))
                                {
                                    context.TarefaComentario.Remove(atual.TarefaComentario.ElementAt(i));
                                }
                            }

                            //Adiciona ou Altera os Itens ex: ID=0 ou ID=3331
                            foreach (var item in tarefa.TarefaComentario)
                            {
                                var itemEncontrado = (item.ID == 0) ? new TarefaComentario() :
                                                        atual.TarefaComentario.FirstOrDefault(x => x.ID == item.ID);
                                if (itemEncontrado != null)
                                {
                                    itemEncontrado.TarefaID = tarefa.ID;

                                    itemEncontrado.Data = item.Data;
                                    itemEncontrado.Conteudo = item.Conteudo;
                                    itemEncontrado.Hora = item.Hora;
                                    if (item.ID == 0)
                                    {
                                        itemEncontrado.PessoaID = usuario.PessoaID.Value;
                                    }

                                    if (item.ID == 0)
                                    {
                                        atual.TarefaComentario.Add(itemEncontrado);
                                    }
                                }
                            }

                            #endregion
                        }

                        {
                            // Alocadores
                            #region TarefaAlocadores

                            //Deleta os Excluidos
                            for (int i = atual.TarefaAlocadores.Count - 1; i >= 0; i--)
                            {
                                if (tarefa.TarefaAlocadores.All(x => x.ID != atual.TarefaAlocadores.ElementAt(i).ID))
                                {
                                    context.TarefaAlocadores.Remove(atual.TarefaAlocadores.ElementAt(i));
                                }
                            }

                            //Adiciona ou Altera os Itens ex: ID=0 ou ID=3331
                            foreach (var item in tarefa.TarefaAlocadores)
                            {
                                var itemEncontrado = (item.ID == 0) ? new TarefaAlocadores() :
                                                        atual.TarefaAlocadores.FirstOrDefault(x => x.ID == item.ID);
                                if (itemEncontrado != null)
                                {
                                    itemEncontrado.TarefaID = tarefa.ID;

                                    itemEncontrado.AlocadorID = item.AlocadorID;
                                    if (item.ID == 0)
                                    {
                                        atual.TarefaAlocadores.Add(itemEncontrado);
                                    }
                                }
                            }

                            #endregion

                            if (podeManterTarefa)
                            {
                                #region TarefaCheckList

                                //Deleta os Excluidos
                                for (int i = atual.TarefaCheckList.Count - 1; i >= 0; i--)
                                {
                                    if (tarefa.TarefaCheckList.All(x => x.ID != atual.TarefaCheckList.ElementAt(i).ID))
                                    {
                                        context.TarefaCheckList.Remove(atual.TarefaCheckList.ElementAt(i));
                                    }
                                }

                                //Adiciona ou Altera os Itens ex: ID=0 ou ID=3331
                                foreach (var item in tarefa.TarefaCheckList)
                                {
                                    var itemEncontrado = (item.ID == 0) ? new TarefaCheckList() :
                                                            atual.TarefaCheckList.FirstOrDefault(x => x.ID == item.ID);
                                    if (itemEncontrado != null)
                                    {
                                        itemEncontrado.TarefaID = tarefa.ID;

                                        itemEncontrado.Concluido = item.Concluido;
                                        itemEncontrado.Nome = item.Nome;
                                        itemEncontrado.Observacao = item.Observacao;
                                        if (item.ID == 0)
                                        {
                                            atual.TarefaCheckList.Add(itemEncontrado);
                                        }
                                    }
                                }

                                #endregion
                                #region TarefaQuestionario

                                //Deleta os Excluidos
                                for (int i = atual.TarefaQuestionario.Count - 1; i >= 0; i--)
                                {
                                    if (tarefa.TarefaQuestionario.All(x => x.ID != atual.TarefaQuestionario.ElementAt(i).ID))
                                    {
                                        context.TarefaQuestionario.Remove(atual.TarefaQuestionario.ElementAt(i));
                                    }
                                }

                                //Adiciona ou Altera os Itens ex: ID=0 ou ID=3331
                                foreach (var item in tarefa.TarefaQuestionario)
                                {
                                    var itemEncontrado = (item.ID == 0) ? new TarefaQuestionario() :
                                                            atual.TarefaQuestionario.FirstOrDefault(x => x.ID == item.ID);
                                    if (itemEncontrado != null)
                                    {
                                        itemEncontrado.TarefaID = tarefa.ID;

                                        itemEncontrado.ProcessoID = item.ProcessoID;
                                        itemEncontrado.PerguntaID = item.PerguntaID;
                                        itemEncontrado.Resposta = item.Resposta;
                                        if (item.ID == 0)
                                        {
                                            atual.TarefaQuestionario.Add(itemEncontrado);
                                        }
                                    }
                                }

                                #endregion
                            }
                        }

                        // Adds the history entry and saves it at once. With no outer transaction,
                        // that row persists even if a later step throws.
                        PreencheHistorico(tarefa, usuario, atual);

                        ManterAnexosTarefa(atual, tarefa);

                        // The final save for the update path. Any failure surfaces through the
                        // catch below.
                        context.SaveChanges(usuario);
                    }
                }
                catch (Exception ex)
                {
                    // Wraps failures exactly as the transactional branch does, so callers see the
                    // same messages from both paths.
                    throw new Exception(InnerException.Exception(ex, false));
                }
            }


        }

        /// <summary>
        /// Sends a task to another flow and process, and optionally to another situation. If the
        /// task's current flow has CriarTarefaNesseNovoFluxoTrabalho set, a new child task is
        /// created in the target and the original stays where it is. Otherwise the original is
        /// moved.
        /// </summary>
        public void SalvarNovaTarefa(long tarefaId, long fluxoTrabalhoId, long processoId, long situacaoId, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {

                    #region Autorização e regras

                    // A zero fluxoTrabalhoId, processoId or situacaoId skips its company check.
                    // Zero flow and process values are still assigned below, while a zero
                    // situation leaves the situation unchanged.
                    if (fluxoTrabalhoId != 0)
                    {
                        var fluxoTrabalhoRepository = new FluxoTrabalhoRepository(context);
                        var fluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(fluxoTrabalhoId);
                        if (fluxoTrabalho == null || fluxoTrabalho.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Fluxo de Trabalho não encontrado");
                        }
                    }
                    if (processoId != 0)
                    {
                        var processoRepository = new ProcessoRepository(context);
                        var processo = processoRepository.ObterPorId(processoId);
                        if (processo == null || processo.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Processo não encontrado");
                        }
                    }
                    if (situacaoId != 0)
                    {
                        var situacaoRepository = new SituacaoRepository(context);
                        var situacao = situacaoRepository.ObterPorId(situacaoId);

                        if (situacao == null || situacao.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Situação não encontrado");
                        }
                    }

                    #endregion

                    // The task itself must belong to the user's company, or nothing is changed.
                    var novaTarefa = ObterPorId(tarefaId);
                    if (novaTarefa == null || novaTarefa.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Tarefa não encontrada");
                    }

                    // The choice is made by the flow the task is in now, not by the target flow.
                    if (novaTarefa.FluxoTrabalho.CriarTarefaNesseNovoFluxoTrabalho)
                    {
                        var tarefa = new Models.Crm.Tarefa();
                        // TarefaPaiID links the copy to the original. Only the title, the people,
                        // the priority, the attendance date and time, and the conclusion are
                        // copied. Comments, checklist, questionnaire, allocators and attachments
                        // are not.
                        tarefa.TarefaPaiID = novaTarefa.ID;
                        tarefa.CriadorID = usuario.PessoaID.Value;
                        tarefa.FluxoTrabalhoID = fluxoTrabalhoId;
                        tarefa.ProcessoID = processoId;
                        tarefa.Titulo = novaTarefa.Titulo;
                        tarefa.PessoaID = novaTarefa.PessoaID;
                        tarefa.AlocadorID = novaTarefa.AlocadorID;
                        tarefa.Responsavel = novaTarefa.Responsavel;
                        tarefa.Concluido = novaTarefa.Concluido;
                        if (novaTarefa.PrioridadeID.HasValue)
                        {
                            tarefa.PrioridadeID = novaTarefa.PrioridadeID.Value;
                        }
                        if (novaTarefa.DataAtendimento.HasValue)
                        {
                            tarefa.DataAtendimento = novaTarefa.DataAtendimento.Value;
                        }
                        if (novaTarefa.HoraAtendimento.HasValue)
                        {
                            tarefa.HoraAtendimento = novaTarefa.HoraAtendimento.Value;
                        }
                        if (situacaoId != 0)
                        {
                            tarefa.SituacaoID = situacaoId;
                        }
                        // A concluded source task must have Conclusao, which Salvar enforces, or
                        // .Value throws here.
                        if (novaTarefa.Concluido)
                        {
                            tarefa.Conclusao = novaTarefa.Conclusao.Value;
                        }
                        context.Tarefa.Add(tarefa);
                    }
                    else
                    {
                        // The in-place move assigns flow and process directly. No history entry is
                        // written on this path.
                        novaTarefa.FluxoTrabalhoID = fluxoTrabalhoId;
                        novaTarefa.ProcessoID = processoId;
                        if (situacaoId != 0)
                        {
                            novaTarefa.SituacaoID = situacaoId;
                        }
                    }
                    // One save writes either the new child task or the moved original, and the
                    // commit follows it.
                    context.SaveChanges(usuario);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends a history entry recording the task's current process, but only if tarefa's
        /// FluxoTrabalhoID and ProcessoID match a FluxoTrabalhoProcesso row. With no match, nothing
        /// is added and nothing is saved. The keys come from tarefa, while the entry is added to
        /// entity's collection.
        /// </summary>
        private void PreencheHistorico(Models.Crm.Tarefa tarefa, Usuario usuario, Models.Crm.Tarefa entity)
        {
            var fluxoProcesso = context.FluxoTrabalhoProcesso.FirstOrDefault(p => p.FluxoTrabalhoID == tarefa.FluxoTrabalhoID && p.ProcessoID == tarefa.ProcessoID);
            if (fluxoProcesso != null)
            {
                var tarefaHistorico = new TarefaHistorico();
                tarefaHistorico.ProcessoID = fluxoProcesso.ProcessoID;
                tarefaHistorico.OperadorID = usuario.PessoaID.Value;
                // tarefa.ID is the stored task's ID on both paths, so the entry points to the same
                // task as entity.
                tarefaHistorico.TarefaID = tarefa.ID;

                entity.TarefaHistorico.Add(tarefaHistorico);

                // Saves immediately, so the history row is written before the caller's later
                // steps, such as the attachment sync and the final save.
                context.SaveChanges(usuario);
            }
        }

        /// <summary>
        /// Syncs attachments. Items of the first argument whose ID is absent from the second are
        /// removed, and items of the second with ID 0 are added to the first. The create path
        /// passes the incoming task first, the update path the stored task.
        /// </summary>
        private void ManterAnexosTarefa(Models.Crm.Tarefa atual, Models.Crm.Tarefa novo)
        {
            #region TarefaAnexo

            //Deleta os Excluidos
            for (int i = atual.TarefaAnexo.Count - 1; i >= 0; i--)
            {
                // Walks backwards so removals cannot shift the indices still to be visited. A
                // stored attachment is deleted when no item in novo has its ID.
                if (novo.TarefaAnexo.All(x => x.ID != atual.TarefaAnexo.ElementAt(i).ID))
                {
                    context.TarefaAnexo.Remove(atual.TarefaAnexo.ElementAt(i));
                }
            }

            //Adiciona ou Altera os Itens ex: ID=0 ou ID=3331
            foreach (var item in novo.TarefaAnexo)
            {
                // An item with ID 0 becomes a new attachment. A nonzero ID not found in atual
                // gives null and is skipped.
                var itemEncontrado = (item.ID == 0) ? new TarefaAnexo() : atual.TarefaAnexo.FirstOrDefault(x => x.ID == item.ID);
                if (itemEncontrado != null)
                {
                    // TarefaID is copied from the incoming item, unlike the other child syncs,
                    // which use the parent task's ID.
                    itemEncontrado.TarefaID = item.TarefaID;
                    itemEncontrado.Nome = item.Nome;
                    itemEncontrado.Caminho = item.Caminho;
                    if (item.ID == 0)
                    {
                        atual.TarefaAnexo.Add(itemEncontrado);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Rebuilds a comma-separated ID list, keeping only the tokens that parse as long after
        /// trimming. For example, " 7, abc,12 " becomes "7,12". The result holds only text produced
        /// by long.ToString, and it is empty when no token parses. A null valores throws on Split,
        /// so callers test IsNullOrEmpty first.
        /// </summary>
        private static string ListaIds(string valores)
        {
            var ids = new List<string>();
            foreach (var valor in valores.Split(','))
            {
                long id;
                if (long.TryParse(valor.Trim(), out id))
                {
                    ids.Add(id.ToString());
                }
            }
            return String.Join(",", ids);
        }

        /// <summary>
        /// Counts questionnaire answers. There is one row per question and answer, with QDe holding
        /// how many questionnaire rows carry that answer among the matching tasks of the user's
        /// company. Rows are ordered by question, then by descending count.
        /// </summary>
        public List<ResultadoModeloQuestionarioViewModel> GetQuestionarioPorPesquisa(SubModeloDocumento filtro, Usuario usuario)
        {
            var query = new StringBuilder();
            query.AppendLine("SELECT");
            query.AppendLine("    tq.Resposta,");
            query.AppendLine("    count(tq.Resposta) QDe,");
            query.AppendLine("    per.Nome PerguntaNome,");
            query.AppendLine("    per.ID PerguntaID,");
            query.AppendLine("    per.Tipo PerguntaTipo");

            query.AppendLine(" FROM ");
            query.AppendLine("    Crm.Tarefa ta");
            // Inner joins to participant, creator, allocator, process and flow drop tasks missing
            // any of those rows, even when no filter uses them.
            query.AppendLine("    INNER JOIN Pessoa par ON ta.PessoaID = par.ID");
            query.AppendLine("    INNER JOIN Pessoa cri ON ta.CriadorID = cri.ID");
            query.AppendLine("    INNER JOIN Pessoa alo ON ta.AlocadorID = alo.ID");
            query.AppendLine("    INNER JOIN Crm.Processo pro ON ta.ProcessoID = pro.ID");
            query.AppendLine("    INNER JOIN Crm.FluxoTrabalho ft ON ta.FluxoTrabalhoID = ft.ID");
            query.AppendLine("    INNER JOIN Crm.TarefaQuestionario tq ON ta.ID = tq.TarefaID");
            query.AppendLine("    INNER JOIN crm.Pergunta per ON tq.PerguntaID = per.ID");

            query.AppendLine(" WHERE ");

            // The company is the only bound parameter ({0}). The filters below are inserted into
            // the SQL as text.
            query.AppendLine(" ta.EmpresaID = {0} ");

            // Each filter is a comma-separated ID string. ListaIds reduces it to numeric tokens
            // before it goes into the IN list.
            if (!String.IsNullOrEmpty(filtro.FiltroFluxoTrabalho))
            {
                query.AppendLine($" AND ft.ID IN ({ListaIds(filtro.FiltroFluxoTrabalho)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroProcesso))
            {
                query.AppendLine($" AND pro.ID IN ({ListaIds(filtro.FiltroProcesso)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroParticipante))
            {
                query.AppendLine($" AND par.ID IN ({ListaIds(filtro.FiltroParticipante)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroAlocado))
            {
                query.AppendLine($" AND alo.ID IN ({ListaIds(filtro.FiltroAlocado)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroPrioridade))
            {
                query.AppendLine($" AND ta.PrioridadeID IN ({ListaIds(filtro.FiltroPrioridade)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroQuestionario))
            {
                query.AppendLine($" AND tq.PerguntaID IN ({ListaIds(filtro.FiltroQuestionario)})");
            }
            // The flag decides whether the attendance range applies. When it is set, both dates
            // must have values, or .Value throws.
            if (filtro.FiltroFiltrarDataHoraAtendimento)
            {
                // Dates are written as day-first text literals spanning whole days, from
                // 00:00:00.000 to 23:59:59.997. SQL Server reads them according to the session's
                // date format, so this layout must match that setting.
                query.AppendLine($" AND ta.DataAtendimento BETWEEN '{filtro.FiltroDataHoraAtendimentoInicio.Value.ToString("dd/MM/yyyy 00:00:00.000")}' AND '{filtro.FiltroDataHoraAtendimentoFim.Value.ToString("dd/MM/yyyy 23:59:59.997")}'");
            }
            if (filtro.FiltroFiltrarConclusao)
            {
                // The conclusion range works like the attendance range and has its own flag and
                // nullable dates.
                query.AppendLine($" AND ta.Conclusao BETWEEN '{filtro.FiltroConclusaoInicio.Value.ToString("dd/MM/yyyy 00:00:00.000")}' AND '{filtro.FiltroConclusaoFim.Value.ToString("dd/MM/yyyy 23:59:59.997")}'");
            }
            // Grouping by question name, type and ID together with the answer gives each distinct
            // answer text per question its own count.
            query.AppendLine(" GROUP BY ");
            query.AppendLine(" tq.Resposta, per.Nome, per.Tipo, per.ID");
            // SQL Server accepts the QDe alias in ORDER BY, so the most frequent answers come
            // first within each question.
            query.AppendLine(" ORDER BY per.ID, QDe desc");

            // EmpresaID binds to {0}. Rows map by alias onto ResultadoModeloQuestionarioViewModel.
            return context.Database.SqlQuery<ResultadoModeloQuestionarioViewModel>(query.ToString(), usuario.EmpresaID).ToList();
        }

        /// <summary>
        /// Produces the same answer counts, restricted to tasks that have at least one
        /// questionnaire answer equal to resposta. It shows how those tasks answered every
        /// question. For example, with resposta "Sim", only tasks that answered Sim somewhere are
        /// counted, and their other answers are counted too.
        /// </summary>
        public List<ResultadoModeloQuestionarioViewModel> GetQuestionarioPorPesquisaPorResposta(SubModeloDocumento filtro, string resposta, Usuario usuario)
        {
            var query = new StringBuilder();
            query.AppendLine(" SELECT");
            query.AppendLine("    tq.Resposta,   ");
            query.AppendLine("    count(tq.Resposta) QDe,");
            query.AppendLine("    per.Nome PerguntaNome,");
            query.AppendLine("    per.ID PerguntaID,");
            query.AppendLine("    per.Tipo PerguntaTipo");
            query.AppendLine(" FROM");
            query.AppendLine("    Crm.Tarefa ta");
            query.AppendLine("    INNER JOIN Pessoa par ON ta.PessoaID = par.ID");
            query.AppendLine("    INNER JOIN Pessoa cri ON ta.CriadorID = cri.ID");
            query.AppendLine("    INNER JOIN Pessoa alo ON ta.AlocadorID = alo.ID");
            query.AppendLine("    INNER JOIN Crm.Processo pro ON ta.ProcessoID = pro.ID");
            query.AppendLine("    INNER JOIN Crm.FluxoTrabalho ft ON ta.FluxoTrabalhoID = ft.ID");
            query.AppendLine("    INNER JOIN Crm.TarefaQuestionario tq ON ta.ID = tq.TarefaID");
            query.AppendLine("    INNER JOIN crm.Pergunta per ON tq.PerguntaID = per.ID");

            query.AppendLine(" WHERE");

            query.AppendLine(" ta.EmpresaID = {0} ");

            if (!String.IsNullOrEmpty(filtro.FiltroFluxoTrabalho))
            {
                query.AppendLine($" AND ft.ID IN ({ListaIds(filtro.FiltroFluxoTrabalho)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroProcesso))
            {
                query.AppendLine($" AND pro.ID IN ({ListaIds(filtro.FiltroProcesso)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroParticipante))
            {
                query.AppendLine($" AND par.ID IN ({ListaIds(filtro.FiltroParticipante)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroAlocado))
            {
                query.AppendLine($" AND alo.ID IN ({ListaIds(filtro.FiltroAlocado)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroPrioridade))
            {
                query.AppendLine($" AND ta.PrioridadeID IN ({ListaIds(filtro.FiltroPrioridade)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroQuestionario))
            {
                query.AppendLine($" AND tq.PerguntaID IN ({ListaIds(filtro.FiltroQuestionario)})");
            }
            if (filtro.FiltroFiltrarDataHoraAtendimento)
            {
                query.AppendLine($" AND ta.DataAtendimento BETWEEN '{filtro.FiltroDataHoraAtendimentoInicio.Value.ToString("dd/MM/yyyy 00:00:00.000")}' AND '{filtro.FiltroDataHoraAtendimentoFim.Value.ToString("dd/MM/yyyy 23:59:59.997")}'");
            }
            if (filtro.FiltroFiltrarConclusao)
            {
                query.AppendLine($" AND ta.Conclusao BETWEEN '{filtro.FiltroConclusaoInicio.Value.ToString("dd/MM/yyyy 00:00:00.000")}' AND '{filtro.FiltroConclusaoFim.Value.ToString("dd/MM/yyyy 23:59:59.997")}'");
            }

            // The subquery selects the qualifying task IDs. It repeats the company, flow and
            // process filters but not the participant, allocator, priority, question or date
            // filters, which the outer query applies anyway.
            query.AppendLine(" AND ta.ID IN(");
            query.AppendLine("        SELECT ta1.ID");
            query.AppendLine("            FROM");
            query.AppendLine("                Crm.Tarefa ta1");
            query.AppendLine("                INNER JOIN Crm.Processo pro1 ON ta1.ProcessoID = pro1.ID");
            query.AppendLine("                INNER JOIN Crm.FluxoTrabalho ft1 ON ta1.FluxoTrabalhoID = ft1.ID");
            query.AppendLine("                INNER JOIN Crm.TarefaQuestionario tq1 ON ta1.ID = tq1.TarefaID");
            query.AppendLine("            WHERE");

            query.AppendLine(" ta1.EmpresaID = {0} ");

            if (!String.IsNullOrEmpty(filtro.FiltroFluxoTrabalho))
            {
                query.AppendLine($" AND ft1.ID IN ({ListaIds(filtro.FiltroFluxoTrabalho)})");
            }
            if (!String.IsNullOrEmpty(filtro.FiltroProcesso))
            {
                query.AppendLine($" AND pro1.ID IN ({ListaIds(filtro.FiltroProcesso)})");
            }

            // resposta binds as a single parameter, so IN behaves as equality. A value such as
            // "a,b" matches only the literal text "a,b", not two answers.
            query.AppendLine(" AND tq1.Resposta IN ({1})");

            query.AppendLine("        )");
            query.AppendLine(" GROUP BY  tq.Resposta, per.Nome, per.Tipo, per.ID");
            query.AppendLine(" ORDER BY per.ID, QDe desc");

            // A null resposta becomes an empty string, which matches only empty stored answers.
            // The company ID is passed once and fills both {0} occurrences.
            return context.Database.SqlQuery<ResultadoModeloQuestionarioViewModel>(query.ToString(), usuario.EmpresaID, resposta ?? String.Empty).ToList();
        }


        /// <summary>
        /// Creates one task per selected financial account, titled with the integration text plus
        /// the account fields chosen. Every account is checked and every task added before the
        /// single SaveChanges, so one missing or foreign account aborts them all.
        /// </summary>
        public void IntegracaoComFinanceiro(IntegrarCRMViewModel integracao, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (String.IsNullOrEmpty(integracao.Titulo))
                    {
                        throw new Exception("Campo Título Obrigatório");
                    }

                    var fluxoTrabalhoRepository = new FluxoTrabalhoRepository(context);
                    var fluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(integracao.FluxoTrabalhoID);
                    if (fluxoTrabalho == null || fluxoTrabalho.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Fluxo de Trabalho não encontrado");
                    }

                    // An empty account list is rejected before any account is read.
                    if (!integracao.ContasIDs.Any())
                    {
                        throw new Exception("Nenhuma conta selecionada");
                    }

                    var contaRepository = new ContaRepository(context);
                    foreach (var contaId in integracao.ContasIDs)
                    {
                        var conta = contaRepository.ObterPorId(contaId);
                        if (conta == null || conta.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Conta não encontrada");
                        }

                        // Each account starts again from the base title. For example, "Cobrança"
                        // with CampoValor and CampoSaldo on, for an account of value 150 and
                        // balance 50, gives "Cobrança Valor: 150.00 Saldo: 50.00". The "N" format
                        // and the short dates follow the current culture.
                        var titulo = integracao.Titulo;

                        if (integracao.CampoEmissao)
                        {
                            titulo += " Emissão: " + conta.Emissao.ToShortDateString();
                        }
                        if (integracao.CampoVencimento)
                        {
                            titulo += " Vencimento: " + conta.Vencimento.ToShortDateString();
                        }
                        if (integracao.CampoValor)
                        {
                            titulo += " Valor: " + conta.Valor.ToString("N");
                        }
                        if (integracao.CampoRecebido)
                        {
                            // Recebido shows the account's PagamentosAutorizados, and Saldo comes
                            // from the account's Saldo() method.
                            titulo += " Recebido: " + conta.PagamentosAutorizados.ToString("N");
                        }
                        if (integracao.CampoSaldo)
                        {
                            titulo += " Saldo: " + conta.Saldo().ToString("N");
                        }
                        if (integracao.CampoParticipante)
                        {
                            titulo += " Participante: " + conta.Pessoa.CodigoNome;
                        }

                        // The user is both allocator and creator. The account's person becomes the
                        // participant, and ProcessoID is taken from the request as given.
                        var tarefa = new Models.Crm.Tarefa();
                        tarefa.Titulo = titulo;
                        tarefa.AlocadorID = usuario.PessoaID.Value;
                        tarefa.FluxoTrabalhoID = integracao.FluxoTrabalhoID;
                        tarefa.ProcessoID = integracao.ProcessoID;
                        tarefa.PessoaID = conta.PessoaID;
                        tarefa.CriadorID = usuario.PessoaID.Value;
                        tarefa.DataAtendimento = DateTime.Now;

                        // Formatting the time as HH:mm and parsing it back keeps hours and minutes
                        // only. For example, 14:37:52 is stored as 14:37:00.
                        tarefa.HoraAtendimento = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));

                        context.Tarefa.Add(tarefa);
                    }

                    // A single save inserts all the new tasks, and the commit makes them durable
                    // together.
                    context.SaveChanges(usuario);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Failures are rewrapped through InnerException.Exception, and the transaction
                    // is disposed without a commit.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

    }
}
