/*
 * Stores each user's bookmarks (a name and a URL) scoped to a company and a user.
 * GetPorEmpresaUsuario lists one user's bookmarks in one company. Salvar inserts a new bookmark or
 * updates an existing one, and reports errors through its result object instead of throwing.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Models;
using Models.Configuracao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Dapper;
using Infra;
using Repository.Seguranca;

namespace Repository.Configuracao
{
    public class FavoritoRepository : GenericRepository<Favorito>
    {
        public FavoritoRepository(Models.EntitiesContext context) : base(context) { }
        public IEnumerable<Favorito> GetPorEmpresaUsuario(int empresaId, string usuarioId)
        {
            // The entities are read without change tracking, so edits to them are not saved. The
            // query is deferred and runs only when the caller enumerates it.
            return this.context.Favorito
                 .AsNoTracking()
                 .Where(x => x.EmpresaID == empresaId && x.UsuarioID == usuarioId);


        }

        public GenericSimpleResult Salvar(Favorito model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // An ID of 0 marks a new bookmark. Any other value is treated as an update of a
                // stored one.
                if (model.ID == 0)
                {
                    model.GUID = Guid.NewGuid();
                    model.Inclusao = DateTime.Now;
                    // Company and owner come from the calling user, not from the incoming model,
                    // so a new bookmark always belongs to whoever saves it.
                    model.EmpresaID = usuario.EmpresaID;
                    model.UsuarioID = usuario.Id;
                    this.context.Favorito.Add(model);
                }
                else
                {
                    // The lookup also matches company and user, so a user can only edit their own
                    // bookmarks. Any other ID ends in the not-found error.
                    var favorito = this.context.Favorito
                        .FirstOrDefault(x => x.ID == model.ID && x.EmpresaID == usuario.EmpresaID && x.UsuarioID == usuario.Id);
                    if (favorito == null)
                    {
                        throw new Exception("Favorito não encontrado");
                    }
                    favorito.Nome = model.Nome;
                    favorito.Url = model.Url;

                }
                model.Edicao = DateTime.Now;
                this.context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Every failure, including the not-found case, becomes the result's Message, and
                // Success is never set to true.
                result.Message = InnerException.Exception(ex, false);
            }

            return result;
        }

    }
}
