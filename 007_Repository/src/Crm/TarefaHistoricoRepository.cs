/*
 * Adds task history entries inside a database transaction; Salvar calls Novo only when the entry's
 * ID is 0, and for any other ID nothing is written before the commit.
 */
using System;
using Models.Crm;
using Models;
using Models.Seguranca;
namespace Repository.Crm
{
   public class TarefaHistoricoRepository : GenericRepository<TarefaHistorico>
    {
        public TarefaHistoricoRepository(EntitiesContext context)
        : base(context)
        {
        }
        public void Salvar(TarefaHistorico tarefahistorico, Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    // There is no update path, so history entries are only ever added here, never
                    // edited.
                    if (tarefahistorico.ID == 0)
                    {
                        Novo(tarefahistorico, usuario);
                    }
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
