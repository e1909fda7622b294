/*
 * Inserts or updates the link between a task and an allocator inside its own transaction; this
 * method makes no permission lookup.
 */
using Models;
using Models.Crm;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Data.Entity;

namespace Repository.Crm
{
    public class TarefaAlocadoresRepository : GenericRepository<TarefaAlocadores>
    {
        public TarefaAlocadoresRepository(EntitiesContext context) : base(context)
        {

        }

       

        public void Salvar(TarefaAlocadores tarefaalocador, Usuario usuario)
        {   
            using (var transaction = context.Database.BeginTransaction())
                try
                {
                    // ID 0 goes to the base Novo; otherwise the stored row takes the incoming
                    // AlocadorID and TarefaID and is saved.
                    if (tarefaalocador.ID == 0)
                    {
                        Novo(tarefaalocador, usuario);
                    }
                    else
                    {
                        var entity = this.ObterPorId(tarefaalocador.ID);
                        entity.AlocadorID = tarefaalocador.AlocadorID;
                        entity.TarefaID = tarefaalocador.TarefaID;
                        

                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();            
                }         
                catch (Exception ex)
                {
                    // Rethrown as is; the finally block disposes the transaction, which rolls back
                    // if Commit was never reached.
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
        }
    }
}
