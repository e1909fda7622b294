/*
 * Reads and saves a company's opening-hour records, each tagged with a byte Tipo; Salvar maps Tipo
 * 0, 1 and 2 to the Delivery, CallCenter and Movimentacao routes used for permission checks.
 * Salvar runs field validation from ReativarBemBusiness, then checks that the establishment is
 * unique per company and Tipo, then checks authorization, then inserts or rewrites the stored row
 * inside one transaction. Unlike the area repositories, it reports failures through a
 * GenericSimpleResult message instead of throwing.
 */
using Business.Delivery;
using Infra.Resource;
using Models;
using Models.Delivery;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Delivery
{
    /// <summary>
    /// Classe da camada de Repositório da Entidade Horário de Funcionamento
    /// </summary>
    public class HorarioFuncionamentoRepository : GenericRepository<HorarioFuncionamento>
    {
        /// <summary>
        /// Construtor do Repository
        /// </summary>
        /// <param name="context">Recebe o contexto para o Repository</param>
        public HorarioFuncionamentoRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Função para fazer a busca de horários de funcionamento por empresa e tipo
        /// </summary>
        /// <param name="empresaId">Identificador da empresa que deseja buscar os horários</param>
        /// <param name="tipo">Tipo da regras para busca de horario</param>
        /// <returns>Retorna todos os horários da empresa no tipo informado</returns>
        public IEnumerable<HorarioFuncionamento> ObterTodosPorTipo(int empresaId, Byte tipo)
        {
            // Filters on both company and Tipo; the query runs only when the caller enumerates the
            // result.
            return context.HorarioFuncionamento.Where(w => w.EmpresaID == empresaId && w.Tipo == tipo);
        }

        public IEnumerable<HorarioFuncionamento> ObterTodosSemCallCenterSolvoLix(int empresaId)
        {
            // Keeps every Tipo except 0 and 1, so under Salvar's mapping it returns Movimentacao
            // records (Tipo 2) and any other value. For example, rows with Tipo 0, 1, 2 and 3
            // yield only 2 and 3.
            return context.HorarioFuncionamento.Where(w => w.EmpresaID == empresaId && w.Tipo != 1 && w.Tipo != 0);
        }

        /// <summary>
        /// Verifica se o estabelecimento e ja existe no tipo
        /// </summary>
        /// <param name="id">Id do Horario da funcionamento</param>
        /// <param name="estabelecimentoId">Id do estabelecimento para pesquisa</param>
        /// <param name="empresaId">Id empresa do Horario da funcionamento</param>
        /// <param name="tipo">Tipo do Horario da funcionamento</param>
        /// <returns>Retorna se o estabelecimento ja e cadastrado</returns>
        public bool ExisteEstabelecimentoCadastrada(Int64 id, Int64 estabelecimentoId, Int32 empresaId, Byte tipo)
        {

            // Excluding the row's own ID lets an update keep its establishment without clashing
            // with itself; on insert, with ID 0, any stored row with the same establishment,
            // company and Tipo counts. Example: row 5 holds establishment 3, company 1, Tipo 0.
            // Saving row 5 again returns false, but a new record for the same three values returns
            // true.
            return context.HorarioFuncionamento.Any(x => x.ID != id && x.EstabelecimentoID == estabelecimentoId && x.EmpresaID == empresaId && x.Tipo == tipo);
        }



        /// <summary>
        /// Success becomes true only after the transaction is committed; on any refusal, Message
        /// explains why and the transaction is not committed.
        /// </summary>
        public GenericSimpleResult Salvar(HorarioFuncionamento horario, Usuario usuario)
        {
            // Result is created before the transaction so that every path, including the catch,
            // fills and returns this same object.
            GenericSimpleResult Result = new GenericSimpleResult();

            // The transaction spans the reads and the write and is committed only at the end of
            // the try block.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Validation runs first, before any query, and its message is passed straight
                    // to the caller.
                    var resultuser = ReativarBemBusiness.ValidaCampos(horario);

                    if (!resultuser.Success)
                    {
                        Result.Message = resultuser.Message;
                        // Returning here leaves the using block, so the transaction is disposed
                        // without Commit.
                        return Result;
                    }

                    // The check uses the user's company rather than horario.EmpresaID, together
                    // with the incoming Tipo.
                    if (ExisteEstabelecimentoCadastrada(horario.ID, horario.EstabelecimentoID, usuario.EmpresaID, horario.Tipo))
                    {
                        Result.Message = "Este estabelecimento já esta cadastrado";
                        return Result;
                    }

                    AutorizacaoRepository autz = new AutorizacaoRepository(context);

                    if (horario.ID == 0)// Novo
                    {

                        // This starts false, so a Tipo outside 0, 1 and 2 matches no branch and is
                        // refused; for example, Tipo 3 gets the unauthorized message.
                        bool autorizacao = false;

                        // Tipo 0 checks the Delivery route, 1 the CallCenter route and 2 the
                        // Movimentacao route.
                        if (horario.Tipo == 0)
                        {
                            autorizacao = autz.Autorizar(usuario.GrupoPermissaoID, "/Delivery/HorarioFuncionamento/Novo");
                        }
                        else if (horario.Tipo == 1)
                        {
                            autorizacao = autz.Autorizar(usuario.GrupoPermissaoID, "/CallCenter/HorarioFuncionamento/Novo");
                        }
                        else if (horario.Tipo == 2)
                        {
                            autorizacao = autz.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/HorarioFuncionamento/Novo");
                        }

                        if (!autorizacao)
                        {
                            Result.Message = "Atenção: Você não tem autorização para esta ação";
                            return Result;
                        }

                        Novo(horario, usuario);
                    }
                    else//Atualizar
                    {
                        bool autorizacao = false;

                        // The stored row is read before authorization because the route depends on
                        // its saved Tipo, not the incoming one. Tipo is never copied from the
                        // request, so an update cannot move a record to another Tipo.
                        HorarioFuncionamento horarioupdt = ObterPorId(horario.ID);

                        if (horarioupdt.Tipo == 0)
                        {
                            autorizacao = autz.Autorizar(usuario.GrupoPermissaoID, "/Delivery/HorarioFuncionamento/Editar");
                        }
                        else if (horarioupdt.Tipo == 1)
                        {
                            autorizacao = autz.Autorizar(usuario.GrupoPermissaoID, "/CallCenter/HorarioFuncionamento/Editar");
                        }
                        else if (horarioupdt.Tipo == 2)
                        {
                            autorizacao = autz.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/HorarioFuncionamento/Editar");
                        }

                        // This is the same refusal as on insert; a stored Tipo outside 0 to 2
                        // cannot be edited.
                        if (!autorizacao)
                        {
                            Result.Message = "Atenção: Você não tem autorização para esta ação";
                            return Result;
                        }

                        // The company check comes after authorization, so a user without the
                        // Editar permission sees the unauthorized message even for a row of
                        // another company.
                        if (horarioupdt.EmpresaID != usuario.EmpresaID)
                        {
                            Result.Message = "Horário de funcionamento não encontrado";
                            return Result;
                        }

                        // The day flags are copied first because each day block below tests the
                        // stored row's flag, which now holds the incoming value.
                        horarioupdt.EstabelecimentoID = horario.EstabelecimentoID;
                        horarioupdt.SegundaFeira = horario.SegundaFeira;
                        horarioupdt.TercaFeira = horario.TercaFeira;
                        horarioupdt.QuartaFeira = horario.QuartaFeira;
                        horarioupdt.QuintaFeira = horario.QuintaFeira;
                        horarioupdt.SextaFeira = horario.SextaFeira;
                        horarioupdt.Sabado = horario.Sabado;
                        horarioupdt.Domingo = horario.Domingo;

                        //Segunda
                        if (horarioupdt.SegundaFeira)
                        {
                            // For an open day, both shifts are taken from the request.
                            horarioupdt.SegundaFeiraInicio = horario.SegundaFeiraInicio;
                            horarioupdt.SegundaFeiraFim = horario.SegundaFeiraFim;
                            // The Turno B values are copied as given, null included. For example,
                            // a null TurnoBInicio in the request clears the stored one.
                            horarioupdt.SegundaFeiraTurnoB = horario.SegundaFeiraTurnoB == null ? null : horario.SegundaFeiraTurnoB;
                            horarioupdt.SegundaFeiraTurnoBInicio = horario.SegundaFeiraTurnoBInicio == null ? null : horario.SegundaFeiraTurnoBInicio;
                            horarioupdt.SegundaFeiraTurnoBFim = horario.SegundaFeiraTurnoBFim == null ? null : horario.SegundaFeiraTurnoBFim;
                        }
                        else
                        {
                            // A closed day has all five of its time fields cleared, so times sent
                            // for it are dropped. For example, with Segunda off and
                            // SegundaFeiraInicio 08:00, null is stored.
                            horarioupdt.SegundaFeiraInicio = null;
                            horarioupdt.SegundaFeiraFim = null;
                            horarioupdt.SegundaFeiraTurnoB = null;
                            horarioupdt.SegundaFeiraTurnoBInicio = null;
                            horarioupdt.SegundaFeiraTurnoBFim = null;
                        }
                        //Terça
                        if (horarioupdt.TercaFeira)
                        {
                            horarioupdt.TercaFeiraInicio = horario.TercaFeiraInicio;
                            horarioupdt.TercaFeiraFim = horario.TercaFeiraFim;
                            horarioupdt.TercaFeiraTurnoB = horario.TercaFeiraTurnoB == null ? null : horario.TercaFeiraTurnoB;
                            horarioupdt.TercaFeiraTurnoBInicio = horario.TercaFeiraTurnoBInicio == null ? null : horario.TercaFeiraTurnoBInicio;
                            horarioupdt.TercaFeiraTurnoBFim = horario.TercaFeiraTurnoBFim == null ? null : horario.TercaFeiraTurnoBFim;
                        }
                        else
                        {
                            horarioupdt.TercaFeiraInicio = null;
                            horarioupdt.TercaFeiraFim = null;
                            horarioupdt.TercaFeiraTurnoB = null;
                            horarioupdt.TercaFeiraTurnoBInicio = null;
                            horarioupdt.TercaFeiraTurnoBFim = null;
                        }

                        //Quarta
                        if (horarioupdt.QuartaFeira)
                        {
                            horarioupdt.QuartaFeiraInicio = horario.QuartaFeiraInicio;
                            horarioupdt.QuartaFeiraFim = horario.QuartaFeiraFim;
                            horarioupdt.QuartaFeiraTurnoB = horario.QuartaFeiraTurnoB == null ? null : horario.QuartaFeiraTurnoB;
                            horarioupdt.QuartaFeiraTurnoBInicio = horario.QuartaFeiraTurnoBInicio == null ? null : horario.QuartaFeiraTurnoBInicio;
                            horarioupdt.QuartaFeiraTurnoBFim = horario.QuartaFeiraTurnoBFim == null ? null : horario.QuartaFeiraTurnoBFim;
                        }
                        else
                        {
                            horarioupdt.QuartaFeiraInicio = null;
                            horarioupdt.QuartaFeiraFim = null;
                            horarioupdt.QuartaFeiraTurnoB = null;
                            horarioupdt.QuartaFeiraTurnoBInicio = null;
                            horarioupdt.QuartaFeiraTurnoBFim = null;
                        }
                        //Quinta
                        if (horarioupdt.QuintaFeira)
                        {
                            horarioupdt.QuintaFeiraInicio = horario.QuintaFeiraInicio;
                            horarioupdt.QuintaFeiraFim = horario.QuintaFeiraFim;
                            horarioupdt.QuintaFeiraTurnoB = horario.QuintaFeiraTurnoB == null ? null : horario.QuintaFeiraTurnoB;
                            horarioupdt.QuintaFeiraTurnoBInicio = horario.QuintaFeiraTurnoBInicio == null ? null : horario.QuintaFeiraTurnoBInicio;
                            horarioupdt.QuintaFeiraTurnoBFim = horario.QuintaFeiraTurnoBFim == null ? null : horario.QuintaFeiraTurnoBFim;
                        }
                        else
                        {
                            horarioupdt.QuintaFeiraInicio = null;
                            horarioupdt.QuintaFeiraFim = null;
                            horarioupdt.QuintaFeiraTurnoB = null;
                            horarioupdt.QuintaFeiraTurnoBInicio = null;
                            horarioupdt.QuintaFeiraTurnoBFim = null;
                        }
                        //Sexta
                        if (horarioupdt.SextaFeira)
                        {
                            horarioupdt.SextaFeiraInicio = horario.SextaFeiraInicio;
                            horarioupdt.SextaFeiraFim = horario.SextaFeiraFim;
                            horarioupdt.SextaFeiraTurnoB = horario.SextaFeiraTurnoB == null ? null : horario.SextaFeiraTurnoB;
                            horarioupdt.SextaFeiraTurnoBInicio = horario.SextaFeiraTurnoBInicio == null ? null : horario.SextaFeiraTurnoBInicio;
                            horarioupdt.SextaFeiraTurnoBFim = horario.SextaFeiraTurnoBFim == null ? null : horario.SextaFeiraTurnoBFim;
                        }
                        else
                        {
                            horarioupdt.SextaFeiraInicio = null;
                            horarioupdt.SextaFeiraFim = null;
                            horarioupdt.SextaFeiraTurnoB = null;
                            horarioupdt.SextaFeiraTurnoBInicio = null;
                            horarioupdt.SextaFeiraTurnoBFim = null;
                        }
                        //Sábado
                        if (horarioupdt.Sabado)
                        {
                            horarioupdt.SabadoInicio = horario.SabadoInicio;
                            horarioupdt.SabadoFim = horario.SabadoFim;
                            horarioupdt.SabadoTurnoB = horario.SabadoTurnoB == null ? null : horario.SabadoTurnoB;
                            horarioupdt.SabadoTurnoBInicio = horario.SabadoTurnoBInicio == null ? null : horario.SabadoTurnoBInicio;
                            horarioupdt.SabadoTurnoBFim = horario.SabadoTurnoBFim == null ? null : horario.SabadoTurnoBFim;
                        }
                        else
                        {
                            horarioupdt.SabadoInicio = null;
                            horarioupdt.SabadoFim = null;
                            horarioupdt.SabadoTurnoB = null;
                            horarioupdt.SabadoTurnoBInicio = null;
                            horarioupdt.SabadoTurnoBFim = null;
                        }
                        //Domingo
                        if (horarioupdt.Domingo)
                        {
                            // Domingo follows the same copy-or-clear rule as the other days and is
                            // the last of the seven blocks.
                            horarioupdt.DomingoInicio = horario.DomingoInicio;
                            horarioupdt.DomingoFim = horario.DomingoFim;
                            horarioupdt.DomingoTurnoB = horario.DomingoTurnoB == null ? null : horario.DomingoTurnoB;
                            horarioupdt.DomingoTurnoBInicio = horario.DomingoTurnoBInicio == null ? null : horario.DomingoTurnoBInicio;
                            horarioupdt.DomingoTurnoBFim = horario.DomingoTurnoBFim == null ? null : horario.DomingoTurnoBFim;
                        }
                        else
                        {
                            horarioupdt.DomingoInicio = null;
                            horarioupdt.DomingoFim = null;
                            horarioupdt.DomingoTurnoB = null;
                            horarioupdt.DomingoTurnoBInicio = null;
                            horarioupdt.DomingoTurnoBFim = null;
                        }

                        // Writes the changes made to the loaded row, passing the user to the
                        // context's SaveChanges overload.
                        context.SaveChanges(usuario);
                    }

                    // Reached only when neither branch returned early, so every path that commits
                    // also sets Success.
                    transaction.Commit();

                    Result.Success = true;
                }
                catch (Exception ex)
                {
                    // Exceptions from validation, queries, Novo or SaveChanges end up here as a
                    // message; Success is not set to true.
                    Result.Message = Infra.Resource.InnerException.Exception(ex);
                }
                finally
                {
                    transaction.Dispose();
                }
            }

            // Every path except the early returns reaches this single return.
            return Result;
        }
    }
}
