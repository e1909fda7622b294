/*
 * Saves a Receita together with its ReceitaItem lines inside one database transaction, after
 * checking the user's permission group for the create or edit route. A zero ID sends the model to
 * the inherited Novo. Any other ID loads the stored entity, copies Nome, ModoPreparo and
 * Observacao onto it, and makes its ReceitaItem collection match the submitted one before saving
 * with the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Infra.Resource;

using Repository.Seguranca;

using System.Data.Entity;

using Models.Movimentacao;
using Models.Seguranca;
using Models;

namespace Repository.Movimentacao
{
    public class ReceitaRepository : GenericRepository<Models.Movimentacao.Receita>
    {
        public ReceitaRepository(Models.EntitiesContext context) : base(context) { }

        public void Salvar(Models.Movimentacao.Receita receita, Usuario usuario)
        {
            // If anything throws before Commit, disposing the transaction leaves the work
            // uncommitted, so authorization failures and save errors write nothing.
            using (var dbContextTransaction = context.Database.BeginTransaction())
            { 
                try
                { 
                  var autorizacaoRepository = new AutorizacaoRepository(context);
                // An ID of 0 marks a recipe that has not been saved yet; any other value is
                // treated as an edit of an existing row.
                if (receita.ID == 0)
                {
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Receita/Novo", ""))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    Novo(receita, usuario);
                }
                else
                {
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Receita/Editar", ""))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                        Models.Movimentacao.Receita entity = ObterPorId(receita.ID);
                        entity.Nome = receita.Nome;
                        entity.ModoPreparo = receita.ModoPreparo;
                        entity.Observacao = receita.Observacao;
                                                
                            // Walking backwards means a removal cannot shift elements not yet
                            // visited. Example: stored items 5 and 7, submitted 7 and a new 0;
                            // item 5 is removed and 7 stays.
                            for (int i = entity.ReceitaItem.Count - 1; i >= 0; i--)
                            {
                                if (!receita.ReceitaItem.Any(x => x.ID == entity.ReceitaItem.ElementAt(i).ID))
                                {
                                    context.ReceitaItem.Remove(entity.ReceitaItem.ElementAt(i));
                                }
                            }
                             foreach (var receitaItem in receita.ReceitaItem)
                             {
                                 // A nonzero submitted ID that is absent from the stored lines
                                 // gives null and is skipped, so lines from other recipes cannot
                                 // be taken over.
                                 var m_receitaItem = receitaItem.ID == 0 ? new ReceitaItem() : entity.ReceitaItem.FirstOrDefault(x => x.ID == receitaItem.ID);
                                 if (m_receitaItem != null)
                                 {
                                     m_receitaItem.ReceitaID = entity.ID;
                                     m_receitaItem.ItemID = receitaItem.ItemID;
                                     m_receitaItem.Qtde = receitaItem.Qtde;
                                     if (receitaItem.ID == 0)
                                         entity.ReceitaItem.Add(m_receitaItem);
                }
                             }
                        context.SaveChanges(usuario);
                        }
                dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // Every failure, including the permission exception, reaches the caller as a
                    // new Exception whose message comes from the helper.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }

            }

        }

    }
}
