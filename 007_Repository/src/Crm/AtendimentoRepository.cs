/*
 * Stores and queries Atendimento records and the Tarefa rows linked to them, all through the
 * EntitiesContext held by GenericRepository. The three period queries filter a company's rows by
 * inclusion, service or completion date. They widen the range to whole days and drop the date
 * filter when both bounds fall in year 1, as default(DateTime) does. The public write methods each
 * open a database transaction, check company ownership, permissions or workflow visibility as each
 * needs, call context.SaveChanges(usuario) and commit; on an exception they dispose the
 * transaction and rethrow. Salvar can create a Tarefa through TarefaRepository on the same context
 * and store its ID on the atendimento, and IntegracaoComFinanceiro adds one Tarefa per selected
 * financial account.
 */
using Dapper;
using Infra.Resource;
using Models;
using Models.Crm;
using Models.Seguranca;
using ServicoViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ViewModels.Financeiro;
using ViewModels.Seguranca;

namespace Repository.Crm
{
    public class AtendimentoRepository : GenericRepository<Atendimento>
    {
        public AtendimentoRepository(Models.EntitiesContext context)
            : base(context: context)
        {
            
        }
        /// <summary>
        /// Despite the class's entity type, this returns a Tarefa: the first one whose GUID, as
        /// text, equals guid and whose EmpresaID matches, or null when none does.
        /// </summary>
        public Tarefa ObterPorGuid(string guid, int empresaId)
        {
            return context.Tarefa.FirstOrDefault(x => x.GUID.ToString() == guid && x.EmpresaID == empresaId);
        }

        public List<Atendimento> GetPeriodoPorInclusao(DateTime inicio, DateTime fim, int empresaId)
        {
            // dataPadrao is true only when both bounds have year 1, which default(DateTime) does;
            // the company's rows then come back with no date filter. With just one bound in year 1
            // the range filter still runs, so a default inicio and a real fim returns everything
            // up to the end of fim's day.
            var dataPadrao = inicio.Year.Equals(001) && fim.Year.Equals(001) ? true : false;

            // The time of day is dropped from inicio and fim is pushed to 23:59:59.997, so both
            // end days count in full: inicio at 14:30 becomes 00:00:00.000 and fim at 08:00
            // becomes 23:59:59.997 of the same days.
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);

            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Both CompareTo checks are inclusive, so rows stamped exactly at dataInicio or
            // datafim match; ToList runs the query immediately.
            return !dataPadrao ? context.Atendimento.Where(x => x.EmpresaID == empresaId && x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0).ToList()
                         : context.Atendimento.Where(x => x.EmpresaID == empresaId).ToList();
        }

        /// <summary>
        /// Uses the same whole-day widening and year-1 rule as GetPeriodoPorInclusao, applied to
        /// DataAtendimento; rows with a null DataAtendimento are excluded in both modes, the
        /// unfiltered one included.
        /// </summary>
        public List<Atendimento> GetPeriodoPorAtendimento(DateTime inicio, DateTime fim, int empresaId)
        {
            var dataPadrao = inicio.Year.Equals(001) && fim.Year.Equals(001) ? true : false;

            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);

            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            return !dataPadrao ? context.Atendimento.Where(x => x.EmpresaID == empresaId && x.DataAtendimento != null &&  x.DataAtendimento.Value.CompareTo(dataInicio) >= 0 && x.DataAtendimento.Value.CompareTo(datafim) <= 0).ToList()
                         : context.Atendimento.Where(x => x.EmpresaID == empresaId && x.DataAtendimento != null).ToList();
        }

        /// <summary>
        /// Uses the same pattern on DataConclusao: only rows with a completion date are returned,
        /// either inside the widened range or, when both bounds are in year 1, every such row of
        /// the company.
        /// </summary>
        public List<Atendimento> GetPeriodoPorConcluido(DateTime inicio, DateTime fim, int empresaId)
        {
            var dataPadrao = inicio.Year.Equals(001) && fim.Year.Equals(001) ? true : false;

            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);

            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            return !dataPadrao ? context.Atendimento.Where(x => x.EmpresaID == empresaId && x.DataConclusao != null && x.DataConclusao.Value.CompareTo(dataInicio) >= 0 && x.DataConclusao.Value.CompareTo(datafim) <= 0).ToList()
                         : context.Atendimento.Where(x => x.EmpresaID == empresaId && x.DataConclusao != null).ToList();
        }

        /// <summary>
        /// Moves the atendimento to another process of its own workflow. The process is found by
        /// GUID text, must belong to the user's company and must appear in
        /// tarefa.FluxoTrabalho.FluxoTrabalhoProcesso, which therefore has to be loaded and
        /// non-null. Returns true on success; every rejection is an exception, never false.
        /// </summary>
        public bool AtualizaProcesso(Atendimento tarefa, string processoGuid, Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    // Processo
                    var processo = context.Processo.FirstOrDefault(x => x.GUID.ToString() == processoGuid);
                    // A process from another company is rejected with the same message as a
                    // missing one.
                    if (processo == null || processo.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Processo não encontrado");
                    }
                    var pertence = tarefa.FluxoTrabalho.FluxoTrabalhoProcesso.FirstOrDefault(x => x.ProcessoID == processo.ID);
                    if (pertence == null)
                    {
                        throw new Exception("Esse processo não compõe o Fluxo de Trabalho da tarefa selecionada");
                    }
                    // Only ProcessoID changes; the workflow stays as it is, and the membership
                    // check above keeps the two consistent.
                    tarefa.ProcessoID = processo.ID;
                    context.SaveChanges(usuario);
                    transacao.Commit();
                    return true;
                }
                catch (Exception)
                {
                    // Disposing without Commit leaves the changes uncommitted; the bare throw
                    // keeps the original exception and stack trace for the caller.
                    transacao.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Marks the task concluded with the current local time only when the process has Concluir
        /// set; otherwise the task is left untouched, and nothing is saved here.
        /// </summary>
        private static void EfetuaCancelamentoPorProcesso(Tarefa tarefa, Processo processo)
        {
            if (processo.Concluir)
            {
                tarefa.Concluido = true;
                tarefa.Conclusao = DateTime.Now;
            }
        }

        /// <summary>
        /// Deletes an atendimento after two checks: the user's permission group must be authorized
        /// for the "/CRM/FluxoTrabalho/ExcluirTarefa" key, and a private workflow must list the
        /// user. The removal is saved and committed in the same transaction.
        /// </summary>
        public void ExcluirAtendimento(Atendimento atendimento, Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new Repository.Seguranca.AutorizacaoRepository(context);
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/FluxoTrabalho/ExcluirTarefa", ""))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }

                    var fluxoTrabalho = atendimento.FluxoTrabalho;

                    // The membership check applies only to private workflows; an atendimento with
                    // no workflow or with a non-private one passes it.
                    if (fluxoTrabalho != null && fluxoTrabalho.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Particular && fluxoTrabalho.FluxoTrabalhoUsuario.FirstOrDefault(x => x.UsuarioID == usuario.Id) == null)
                    {
                        throw new Exception("Você não tem acesso a esse fluxo de trabalho");
                    }

                    context.Atendimento.Remove(atendimento);
                    context.SaveChanges(usuario);
                    transacao.Commit();
                }
                catch (Exception)
                {
                    transacao.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts when atendimento.ID is 0 and otherwise updates the stored row, optionally
        /// generating a linked Tarefa in either case. The single SaveChanges and Commit at the end
        /// commit everything, including the task saved by TarefaRepository on the same context. Any
        /// exception is rethrown as a plain Exception whose message comes from
        /// InnerException.Exception(ex).
        /// </summary>
        public void Salvar(Atendimento atendimento, Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    var tarefaRepository = new TarefaRepository(context);

                    if (atendimento.ID == 0)
                    {
                        // New records are validated in this order: a concluded atendimento needs
                        // DataConclusao, and PessoaID and AtendenteID must not be 0, which the
                        // code treats as unset.
                        if (atendimento.Concluido && atendimento.DataConclusao == null)
                        {
                            throw new Exception("Campo Data Concluído Obrigatório");
                        }
                        if (atendimento.PessoaID == 0)
                        {
                            throw new Exception("Campo Participante Obrigatório");
                        }
                        if (atendimento.AtendenteID == 0)
                        {
                            throw new Exception("Campo Alocado Obrigatório");
                        }
                        // A workflow ID of 0 means no workflow, so both workflow and process are
                        // stored as null instead of 0.
                        if (atendimento.FluxoTrabalhoID == 0)
                        {
                            atendimento.FluxoTrabalhoID = null;
                            atendimento.ProcessoID = null;
                        }
                        if (atendimento.GerouTarefa)
                        {
                            var fluxoTrabalhoRepository = new FluxoTrabalhoRepository(context);
                            var fluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(atendimento.FluxoTrabalhoID);

                            // The workflow must exist and belong to the user's company before a
                            // task may be generated from it.
                            if (fluxoTrabalho == null || fluxoTrabalho.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Fluxo de Trabalho não encontrado");
                            }

                            // A workflow is open to the user when it is public or lists the user
                            // in FluxoTrabalhoUsuario; on this insert path a closed one stops the
                            // save.
                            var fluxoTrabalhoAberto = (fluxoTrabalho.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Publico || fluxoTrabalho.FluxoTrabalhoUsuario.Any(x => x.UsuarioID == usuario.Id));
                            if (atendimento.ID == 0 && !fluxoTrabalhoAberto)
                            {
                                throw new Exception("Você não tem permissão para criar tarefa nesse fluxo de trabalho");
                            }
                            // A task is created only when the atendimento has none linked yet and
                            // neither the workflow ID nor the process ID equals 0.
                            if (!atendimento.TarefaID.HasValue && atendimento.FluxoTrabalhoID != 0 && atendimento.ProcessoID != 0)
                            {
                                // The task copies date, time, workflow, process and person, and
                                // uses the observation as its title. The atendente becomes the
                                // allocator and the current user's PessoaID the creator, so
                                // DataAtendimento and usuario.PessoaID must have values. Inicio is
                                // DataAtendimento's ToString text, so its format follows the
                                // current culture.
                                Tarefa tarefa = new Tarefa
                                {
                                    Inicio = atendimento.DataAtendimento.Value.ToString(),
                                    DataAtendimento = atendimento.DataAtendimento.Value,
                                    HoraAtendimento = atendimento.HoraAtendimento,
                                    ProcessoID = atendimento.ProcessoID.Value,
                                    FluxoTrabalhoID = atendimento.FluxoTrabalhoID.Value,
                                    AlocadorID = atendimento.AtendenteID,
                                    PessoaID = atendimento.PessoaID,
                                    Titulo = atendimento.Observacao,
                                    CriadorID = usuario.PessoaID.Value
                                };

                                // tarefa.ID is copied onto the atendimento right after this call,
                                // so the link points at the new task only if the call has assigned
                                // its ID by then.
                                tarefaRepository.Salvar(tarefa, usuario, true);
                                atendimento.TarefaID = tarefa.ID;
                            }
                        }
                        if (atendimento.AtendenteID == 0)
                        {
                            atendimento.AtendenteID = usuario.PessoaID.Value;
                        }

                        // The checked record is inserted through the inherited Novo; the final
                        // SaveChanges and Commit close the transaction.
                        base.Novo(atendimento, usuario);
                    }
                    else
                    {
                        // The update path loads the stored row by ID and refuses one from another
                        // company with the same message as a missing one.
                        var atendimentoObj = ObterPorId(atendimento.ID);
                        if (atendimentoObj == null || atendimentoObj.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Atendimento não encontrado");
                        }
                        // Only these fields come from the input; EmpresaID is never copied, and
                        // FluxoTrabalhoID and ProcessoID change only when a new task is generated
                        // below.
                        atendimentoObj.Observacao = atendimento.Observacao;
                        atendimentoObj.AtendenteID = atendimento.AtendenteID;
                        atendimentoObj.PessoaID = atendimento.PessoaID;
                        atendimentoObj.DataAtendimento = atendimento.DataAtendimento;
                        atendimentoObj.HoraAtendimento = atendimento.HoraAtendimento;
                        atendimentoObj.AtendimentoSituacaoID = atendimento.AtendimentoSituacaoID;
                        atendimentoObj.AtendenteID = atendimento.AtendenteID;
                        atendimentoObj.GerouTarefa = atendimento.GerouTarefa;
                        atendimentoObj.Concluido = atendimento.Concluido;
                        atendimentoObj.TarefaID = atendimento.TarefaID;

                        if (atendimento.HoraAtendimento != null)
                        {
                            atendimentoObj.HoraAtendimento = atendimento.HoraAtendimento;
                        }
                        else
                        {
                            atendimentoObj.HoraAtendimento = null;
                        }
                        // DataConclusao is overwritten only for a concluded record, which then
                        // needs a value in atendimento.DataConclusao; clearing Concluido leaves
                        // the earlier date in place.
                        if (atendimentoObj.Concluido)
                        {
                            atendimentoObj.DataConclusao = atendimento.DataConclusao.Value;
                        }
                        // TarefaID was just copied from the input, so a task is generated when
                        // generation is requested and the incoming record carries no task ID.
                        if (atendimentoObj.GerouTarefa && !atendimentoObj.TarefaID.HasValue)
                        {
                            var fluxoTrabalhoRepository = new FluxoTrabalhoRepository(context);
                            var fluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(atendimento.FluxoTrabalhoID);

                            if (fluxoTrabalho == null || fluxoTrabalho.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Fluxo de Trabalho não encontrado");
                            }

                            var fluxoTrabalhoAberto = (fluxoTrabalho.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Publico || fluxoTrabalho.FluxoTrabalhoUsuario.Any(x => x.UsuarioID == usuario.Id));
                            if (atendimento.ID == 0 && !fluxoTrabalhoAberto)
                            {
                                throw new Exception("Você não tem permissão para criar tarefa nesse fluxo de trabalho");
                            }

                            if (!atendimento.TarefaID.HasValue && atendimento.FluxoTrabalhoID != 0 && atendimento.ProcessoID != 0)
                            {
                                Tarefa tarefa = new Tarefa
                                {
                                    Inicio = atendimento.DataAtendimento.Value.ToString(),
                                    DataAtendimento = atendimento.DataAtendimento.Value,
                                    HoraAtendimento = atendimento.HoraAtendimento,
                                    ProcessoID = atendimento.ProcessoID.Value,
                                    FluxoTrabalhoID = atendimento.FluxoTrabalhoID.Value,
                                    AlocadorID = atendimento.AtendenteID,
                                    PessoaID = atendimento.PessoaID,
                                    Titulo = atendimento.Observacao,
                                    CriadorID = usuario.PessoaID.Value
                                };

                                tarefaRepository.Salvar(tarefa, usuario, true);
                                // The workflow and process are written to the stored row only
                                // here, together with the new task's ID.
                                atendimentoObj.FluxoTrabalhoID = atendimento.FluxoTrabalhoID;
                                atendimentoObj.ProcessoID = atendimento.ProcessoID;
                                atendimentoObj.TarefaID = tarefa.ID;
                            }
                        }
                    }
                    // One SaveChanges persists the insert or the copied fields together with any
                    // generated task link.
                    context.SaveChanges(usuario);

                    transacao.Commit();
                }
                catch (Exception ex)
                {
                    // The rethrown exception carries only the message from
                    // InnerException.Exception(ex), not the original exception type.
                    transacao.Dispose();
                    throw new Exception(InnerException.Exception(ex)); 
                }
            }
        }

        /// <summary>
        /// Generates the linked task with the same checks Salvar applies inline: the workflow must
        /// exist in the user's company, a new atendimento needs an open workflow, and a task is
        /// created only when none is linked and neither ID is 0. The new task's ID is written back
        /// to atendimento.TarefaID.
        /// </summary>
        private static void GeraTarefaPorAtendimento(ref Atendimento atendimento, Usuario usuario, TarefaRepository tarefaRepository, EntitiesContext ctx)
        {
            var fluxoTrabalhoRepository = new FluxoTrabalhoRepository(ctx);
            var fluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(atendimento.FluxoTrabalhoID);

            if (fluxoTrabalho == null || fluxoTrabalho.EmpresaID != usuario.EmpresaID)
            {
                throw new Exception("Fluxo de Trabalho não encontrado");
            }

            var fluxoTrabalhoAberto = (fluxoTrabalho.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Publico || fluxoTrabalho.FluxoTrabalhoUsuario.Any(x => x.UsuarioID == usuario.Id));
            if (atendimento.ID == 0 && !fluxoTrabalhoAberto)
            {
                throw new Exception("Você não tem permissão para criar tarefa nesse fluxo de trabalho");
            }
            if (!atendimento.TarefaID.HasValue && atendimento.FluxoTrabalhoID != 0 && atendimento.ProcessoID != 0)
            {
                Tarefa tarefa = new Tarefa
                {
                    Inicio = atendimento.DataAtendimento.Value.ToString(),
                    DataAtendimento = atendimento.DataAtendimento.Value,
                    HoraAtendimento = atendimento.HoraAtendimento,
                    ProcessoID = atendimento.ProcessoID.Value,
                    FluxoTrabalhoID = atendimento.FluxoTrabalhoID.Value,
                    AlocadorID = atendimento.AtendenteID,
                    PessoaID = atendimento.PessoaID,
                    Titulo = atendimento.Observacao,
                    CriadorID = usuario.PessoaID.Value
                };
                tarefaRepository.Salvar(tarefa, usuario, true);
                atendimento.TarefaID = tarefa.ID;
            }
        }

        /// <summary>
        /// Adds a TarefaHistorico entry with the user's PessoaID as operator to entity, but only
        /// when tarefa's workflow and process pair exists in FluxoTrabalhoProcesso; the entry is
        /// saved at once, and when the pair is missing nothing is added or saved.
        /// </summary>
        private void PreencheHistorico(Tarefa tarefa, Usuario usuario, Tarefa entity)
        {
            var processo = context.FluxoTrabalhoProcesso.FirstOrDefault(p => p.FluxoTrabalhoID == tarefa.FluxoTrabalhoID && p.ProcessoID == tarefa.ProcessoID);
            if (processo != null)
            {
                var historico = new TarefaHistorico { ProcessoID = processo.ProcessoID, OperadorID = usuario.PessoaID.Value, TarefaID = tarefa.ID };
                entity.TarefaHistorico.Add(historico);
                context.SaveChanges(usuario);
            }
        }

        /// <summary>
        /// Creates one Tarefa per selected financial account in the given workflow and process,
        /// after checking the title, the workflow's company and each account's company. The tasks
        /// are all added first and saved by one SaveChanges inside the transaction, so one missing
        /// or foreign account aborts the whole batch.
        /// </summary>
        public void IntegracaoComFinanceiro(IntegrarCRMViewModel integracao, Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(integracao.Titulo))
                    {
                        throw new Exception("Campo Título Obrigatório");
                    }

                    var fluxoTrabalhoRepository = new FluxoTrabalhoRepository(context);
                    var fluxoTrabalho = fluxoTrabalhoRepository.ObterPorId(integracao.FluxoTrabalhoID);
                    if (fluxoTrabalho == null || fluxoTrabalho.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Fluxo de Trabalho não encontrado");
                    }

                    var contasIDs = integracao.ContasIDs;
                    // ContasIDs must be non-null; an empty selection is rejected before any
                    // account is read.
                    if (!contasIDs.Any())
                    {
                        throw new Exception("Nenhuma conta selecionada");
                    }

                    var contaRepository = new Repository.Financeiro.ContaRepository(context);
                    foreach (var contaId in contasIDs)
                    {
                        var conta = contaRepository.ObterPorId(contaId);
                        if (conta == null || conta.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Conta não encontrada");
                        }
                        // The title grows in a fixed order (Emissão, Vencimento, Valor, Recebido,
                        // Saldo, Participante) for each flag set. For example, title "Cobrança"
                        // with CampoValor and Valor 1500 gives "Cobrança Valor: 1.500,00" under
                        // pt-BR, since "N" uses the current culture with two decimals.
                        string titulo = integracao.Titulo;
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
                            titulo += " Recebido: " + conta.PagamentosAutorizados.ToString("N");
                        }
                        if (integracao.CampoSaldo)
                        {
                            titulo += " Saldo: " + conta.Saldo().ToString("N");
                        }
                        if (integracao.CampoParticipante)
                        {
                            // conta.Pessoa must be loaded when CampoParticipante is set.
                            titulo += " Participante: " + conta.Pessoa.CodigoNome;
                        }
                        // Allocator and creator are both the current user, and the task's person
                        // is the account's PessoaID. HoraAtendimento is the current time cut to
                        // minutes by formatting as "HH:mm" and parsing back, so 14:37:52 becomes
                        // 14:37:00.
                        context.Tarefa.Add(new Tarefa
                        {
                            Titulo = titulo,
                            AlocadorID = usuario.PessoaID.Value,
                            FluxoTrabalhoID = integracao.FluxoTrabalhoID,
                            ProcessoID = integracao.ProcessoID,
                            PessoaID = conta.PessoaID,
                            CriadorID = usuario.PessoaID.Value,
                            DataAtendimento = DateTime.Now,
                            HoraAtendimento = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"))
                        });
                    }
                    context.SaveChanges(usuario);
                    transacao.Commit();
                }
                catch (Exception ex)
                {
                    transacao.Dispose();
                    throw new Exception(InnerException.Exception(ex));
                }
            }

        }
    }
}
