/*
 * Lists and saves CRM situations on the shared EntitiesContext. It offers a company-scoped,
 * name-sorted combo query, and a Salvar that checks the user's permission for the insert or edit
 * path and runs inside its own transaction.
 */
using Models;
using Models.Crm;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Crm
{
    public class SituacaoRepository : GenericRepository<Situacao>
    {
        public SituacaoRepository(EntitiesContext context) : base(context)
        {
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // This is a deferred query that runs when enumerated, so the context must still be
            // alive at that point.
            return context.Situacao.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }


        public void Salvar(Situacao situacao, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
                try
                {
                    var repAutorizacao = new AutorizacaoRepository(context);

                    // ID 0 goes to the base Novo under the Novo permission; otherwise the stored
                    // row is loaded and only its Nome is replaced.
                    if (situacao.ID == 0)
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/Situacao/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(situacao, usuario);
                    }
                    else
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/Situacao/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var entity = this.ObterPorId(situacao.ID);
                        entity.Nome = situacao.Nome;

                        context.SaveChanges(usuario);
                    }
                   
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rethrown unchanged; the finally block disposes the transaction, which rolls
                    // back anything not committed.
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
        }
    }
}
