/*
 * Records task check-in and check-out details per task and process inside one database
 * transaction. Salvar looks up any stored detail by the TarefaID and ProcessoID pair. If none
 * exists and the incoming ID is 0, it checks the "Novo" permission and inserts through Novo.
 * Otherwise it checks the "Editar" permission, reloads the stored row and fills the next empty
 * check step required by the process's Requisito, stamping it with DateTime.Now. An exception at
 * any point leaves the transaction uncommitted and is rethrown to the caller.
 */
using System;
using System.Linq;
using Models.Crm;
using Models;
using Models.Seguranca;

namespace Repository.Crm
{
   public class TarefaDetalheRepository : GenericRepository<TarefaDetalhe>
    {
        public TarefaDetalheRepository(EntitiesContext context)
        : base(context)
        {
        }


        public void Salvar(TarefaDetalhe tarefaDetalhe, Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new Seguranca.AutorizacaoRepository(context);
                    // Matching uses the TarefaID/ProcessoID pair, not the incoming ID, so a
                    // repeated call for the same pair edits the existing row even when the caller
                    // sends ID 0.
                    var cd = ObterTodos()
                               .FirstOrDefault(p => p.TarefaID == tarefaDetalhe.TarefaID 
                               && p.ProcessoID == tarefaDetalhe.ProcessoID);

                    // Both conditions must hold to insert; a nonzero ID or an existing row for the
                    // pair sends the call to the edit branch.
                    if (tarefaDetalhe.ID == 0 && cd == null)
                    {
                        // Verificar se o usuário tem autorização para esta ação
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/Tarefa/Check/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(tarefaDetalhe, usuario);
                    }
                    else
                    {
                        // Verificar se o usuário tem autorização para esta ação
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/Tarefa/Check/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The edit works on the row found by the pair lookup, not on
                        // tarefaDetalhe.ID.
                        var d = ObterPorId(cd.ID);

                        // Processo com Requisito CheckIn
                        if (d.Tarefa.Processo.Requisito == (short)Enumerador.CRM.ProcessoRequisito.Fazer_CheckIn)
                        {
                            // A step counts as done when either coordinate is non-empty, so a
                            // second check-in attempt on this requirement throws instead of
                            // overwriting.
                            if (String.IsNullOrEmpty(d.CheckInLat) && String.IsNullOrEmpty(d.CheckInLng))
                            {
                                d.CheckInLat = tarefaDetalhe.CheckInLat;
                                d.CheckInLng = tarefaDetalhe.CheckInLng;
                                d.DataCheckIn = DateTime.Now;

                            }
                            else
                                throw new Exception("Já foi efetuado o Check-in para esta tarefa");
                        }

                        // Processo com Requisito CheckIn E CheckOut
                        if (d.Tarefa.Processo.Requisito == (short)Enumerador.CRM.ProcessoRequisito.Fazer_CheckIn_CheckOut)
                        {
                            // Steps fill in order across calls: with both coordinates empty the
                            // first call sets check-in and the else-if skips check-out, the second
                            // call sets check-out, and the third throws.
                            if (String.IsNullOrEmpty(d.CheckInLat) && String.IsNullOrEmpty(d.CheckInLng))
                            {
                                d.CheckInLat = tarefaDetalhe.CheckInLat;
                                d.CheckInLng = tarefaDetalhe.CheckInLng;
                                d.DataCheckIn = DateTime.Now;
                            }
                            else if (String.IsNullOrEmpty(d.CheckOutLat) && String.IsNullOrEmpty(d.CheckOutLng))
                            {
                                // The check-out coordinates are taken from the incoming
                                // CheckInLat/CheckInLng fields, so callers send the current
                                // position in those fields for either step.
                                d.CheckOutLat = tarefaDetalhe.CheckInLat;
                                d.CheckOutLng = tarefaDetalhe.CheckInLng;
                                d.DataCheckOut = DateTime.Now;
                            }
                            else
                                throw new Exception("Já foi efetuado o Check-in e Check-out para esta tarefa");
                        }

                        // Processo com Requisito CheckIn E CheckOut com Assinatura
                        if (d.Tarefa.Processo.Requisito == (short)Enumerador.CRM.ProcessoRequisito.Fazer_CheckIn_CheckOut_com_assinatura)
                        {
                            // Same check-in then check-out sequence as the previous requirement;
                            // the signature itself is taken in the common assignments below.
                            if (String.IsNullOrEmpty(d.CheckInLat) && String.IsNullOrEmpty(d.CheckInLng))
                            {
                                d.CheckInLat = tarefaDetalhe.CheckInLat;
                                d.CheckInLng = tarefaDetalhe.CheckInLng;
                                d.DataCheckIn = DateTime.Now;
                            }
                            else if (String.IsNullOrEmpty(d.CheckOutLat) && String.IsNullOrEmpty(d.CheckOutLng))
                            {
                                d.CheckOutLat = tarefaDetalhe.CheckInLat;
                                d.CheckOutLng = tarefaDetalhe.CheckInLng;
                                d.DataCheckOut = DateTime.Now;
                            }
                            else
                                throw new Exception("Já foi efetuado o Check-in e Check-out para esta tarefa");
                        }

                        // Processo sem Requisito CheckIn, porém com registro de DataCheckOut
                        if (d.Tarefa.Processo.Requisito == (short)Enumerador.CRM.ProcessoRequisito.Fazer_CheckOut)
                        {
                            // Only the check-out fields are tracked here; check-in fields stay as
                            // they are, and a second check-out throws.
                            if (String.IsNullOrEmpty(d.CheckOutLat) && String.IsNullOrEmpty(d.CheckOutLng))
                            {
                                d.CheckOutLat = tarefaDetalhe.CheckInLat;
                                d.CheckOutLng = tarefaDetalhe.CheckInLng;
                                d.DataCheckOut = DateTime.Now;
                            }
                            else
                                throw new Exception("Já foi efetuado o  Check-out para esta tarefa e Processo");
                        }

                        //Editar
                        d.TarefaID = tarefaDetalhe.TarefaID;
                        // These assignments run on every edit regardless of Requisito, so
                        // Assinatura always takes whatever value the caller sends.
                        d.ProcessoID = tarefaDetalhe.ProcessoID;
                        d.Assinatura = tarefaDetalhe.Assinatura;

                        // The user is passed along with the save; the changes stay inside the open
                        // transaction until the Commit below.
                        context.SaveChanges(usuario);
                    }

                    // Reached only when no permission check or step rule threw, so a refused or
                    // repeated step writes nothing.
                    transacao.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    transacao.Dispose();
                }
            }
        }

    }
}
