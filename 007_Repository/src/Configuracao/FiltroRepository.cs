/*
 * Reads and saves per-user filter presets for a screen, each a named Filtro holding FiltroItem
 * field/value pairs. Reads are untracked and scoped by company, user and screen. Salvar runs in a
 * transaction. New filters are stamped with the caller's company and user. Existing filters must
 * belong to that company and user, and their item list is synchronised with the incoming one
 * before SaveChanges and commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Models.Configuracao;
using Infra.Resource;
using System.Data.Entity;

namespace Repository.Configuracao
{
    public class FiltroRepository : GenericRepository<Filtro>
    {
        public FiltroRepository(EntitiesContext context) : base(context)
        {
        }

        public IEnumerable<Filtro> GetPorEmpresaUsuarioTela(int empresaId, string usuarioId, string tela)
        {
            return context.Filtro.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.UsuarioID == usuarioId && x.Tela == tela);
        }
        public void Salvar(Models.Configuracao.Filtro filtro,Models.Seguranca.Usuario usuario)
        {
            using(var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // On insert, the owner fields come from the user, never from the incoming
                    // object.
                    if (filtro.ID == 0)
                    {
                        filtro.EmpresaID = usuario.EmpresaID;
                        filtro.UsuarioID = usuario.Id;
                        Novo(filtro, usuario);
                    }else
                    {
                        var filtroResult = ObterPorId(filtro.ID);
                        if (filtroResult != null && (filtroResult.EmpresaID != usuario.EmpresaID || filtroResult.UsuarioID != usuario.Id))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        filtroResult.Nome = filtro.Nome;

                        // Deletes stored items whose ID does not appear in the incoming list
                        // (existe is true when no incoming item matches). Walking from the end
                        // keeps the indexes still to visit valid if a removal shrinks the
                        // collection.
                        for (int itemBanco = filtroResult.FiltroItem.Count - 1; itemBanco >= 0; itemBanco--)
                        {
                            var itemExcluir = filtroResult.FiltroItem.ElementAt(itemBanco);
                            var existe = filtro.FiltroItem.All(x => x.ID != itemExcluir.ID);
                            if (existe)
                            {
                                context.FiltroItem.Remove(filtroResult.FiltroItem.ElementAt(itemBanco));
                            }
                        }


                        // An incoming ID of 0 creates and attaches a new item. A non-zero ID
                        // updates the matching stored item, or is skipped if none matches.
                        // Example: stored {1,2,3} and incoming {2, new} gives 1 and 3 deleted, 2
                        // updated and one item added.
                        foreach (var filtroItem in filtro.FiltroItem) {
                            var resultItem = filtroItem.ID == 0 ? new FiltroItem() : filtroResult.FiltroItem.FirstOrDefault(x => x.ID == filtroItem.ID);
                            if (resultItem != null)
                            {
                                resultItem.Campo = filtroItem.Campo;
                                resultItem.Valor = filtroItem.Valor;
                                if (filtroItem.ID == 0) {
                                    filtroResult.FiltroItem.Add(resultItem);
                                }
                            }
                        }

                        
                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();

                }catch(Exception e)
                {
                    throw new Exception(InnerException.Exception(e));
                }
                finally {
                    transaction.Dispose();
                }

            }
        }
        
    }
}
