/*
 * Reads and writes Banner rows. GetLista returns the active banners ordered by Ordem. Salvar
 * validates a banner, then either inserts it or updates the stored row through the context
 * inherited from GenericRepository. Salvar reports its outcome in a GenericSimpleResult instead of
 * throwing.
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
    public class BannerRepository : GenericRepository<Models.Gerencia.Banner>
    {
        public BannerRepository(EntitiesContext context) : base(context)
        {
        }

        public List<Models.Gerencia.Banner> GetLista()
        {
            try
            {
                // Queries through a new context built from the "EntitiesContext" connection
                // string, not the injected one, and returns an empty list on any exception.
                return new EntitiesContext(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString).Banner.Where(w => w.Ativo).OrderBy(o => o.Ordem).ToList();
            }
            catch { return new List<Models.Gerencia.Banner>(); }
        }

        public GenericSimpleResult Salvar(Models.Gerencia.Banner model, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                if (string.IsNullOrEmpty(model.Nome)) { result.Message = "Campo Nome Obrigatório"; return result; }
                if (string.IsNullOrEmpty(model.Link)) { result.Message = "Campo Link Obrigatório"; return result; }

                // An ID of 0 marks a new banner, so creation stamps, the GUID and the company are
                // set here from the clock and the user, not taken from the caller.
                if (model.ID == 0)
                {
                    model.Inclusao = DateTime.Now;
                    model.Edicao = DateTime.Now;
                    model.GUID = Guid.NewGuid();

                    model.EmpresaID = usuario.EmpresaID;

                    context.Banner.Add(model);
                }
                else
                {
                    // Only the editable fields are copied onto the loaded entity, so Inclusao,
                    // GUID and EmpresaID keep their stored values.
                    var entity = ObterPorId(model.ID);

                    entity.Edicao = DateTime.Now;
                    entity.Ativo = model.Ativo;
                    entity.Nome = model.Nome;
                    entity.Link = model.Link;
                    entity.Ordem = model.Ordem;
                }

                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex) { result.Message = Infra.Resource.InnerException.Exception(ex, true); }
            return result;
        }
    }
}
