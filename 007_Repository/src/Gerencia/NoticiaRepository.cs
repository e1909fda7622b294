/*
 * Reads and writes Noticia rows. GetLista returns active items, newest first, through its own
 * context. Salvar checks Titulo and Link, then inserts or updates, and reports the outcome or the
 * exception text in a GenericSimpleResult.
 */
using Infra.Resource;
using Models;
using Models.Gerencia;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Repository.Gerencia
{
    public class NoticiaRepository : GenericRepository<Models.Gerencia.Noticia>
    {
        public NoticiaRepository(EntitiesContext context) : base(context)
        {
        }

        public List<Models.Gerencia.Noticia> GetLista()
        {
            try
            {
                // Sorting by descending ID puts the highest ID first; any exception gives an empty
                // list instead of propagating.
                return new EntitiesContext(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString).Noticia.Where(w => w.Ativo).OrderByDescending(o => o.ID).ToList();
            }
            catch { return new List<Models.Gerencia.Noticia>(); }
        }

        public GenericSimpleResult Salvar(Models.Gerencia.Noticia model, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                if (string.IsNullOrEmpty(model.Titulo)) { result.Message = "Campo Titulo Obrigatório"; return result; }
                if (string.IsNullOrEmpty(model.Link)) { result.Message = "Campo Link Obrigatório"; return result; }

                // For a new item, the timestamps, GUID and company are set on the server side
                // before it is added to the context.
                if (model.ID == 0)
                {
                    model.Inclusao = DateTime.Now;
                    model.Edicao = DateTime.Now;
                    model.GUID = Guid.NewGuid();

                    model.EmpresaID = usuario.EmpresaID;

                    context.Noticia.Add(model);
                }
                else
                {
                    // An update copies only Ativo, Titulo, Descricao and Link, so the creation
                    // data and company stay unchanged.
                    var entity = ObterPorId(model.ID);

                    entity.Edicao = DateTime.Now;
                    entity.Ativo = model.Ativo;
                    entity.Titulo = model.Titulo;
                    entity.Descricao = model.Descricao;
                    entity.Link = model.Link;
                }

                // Validation failures return before this point, so nothing is written for them.
                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex) { result.Message = Infra.Resource.InnerException.Exception(ex, true); }
            return result;
        }
    }
}
