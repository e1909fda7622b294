/*
 * Saves a service area for the user's company inside one transaction. When the ID is zero it
 * inserts the area; otherwise it updates the coordinates on the stored row. It allows at most one
 * area per establishment and company, checks that only on insert, and guards each branch with a
 * route check on the user's permission group.
 */
using System;
using System.Linq;
using Infra.Resource;
using Models;
using Models.Delivery;
using Models.Seguranca;
using Repository.Seguranca;

namespace Repository.Delivery
{

    public class AreaRepository : GenericRepository<Area>
    {
        /// <summary>
        /// Construtor do Repository
        /// </summary>
        /// <param name="context">Recebe o contexto para o Repository</param>
        public AreaRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Salvar entidade
        /// </summary>
        /// <param name="usuario">Usuario</param>
        /// <param name="area">Área de Atendimento</param>        
        public void Salvar(Area area, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autz = new AutorizacaoRepository(context);

                    if (area.ID == 0)// Novo
                    {
                        if (!autz.Autorizar(usuario.GrupoPermissaoID, "/Delivery/Area/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // This must be set before the duplicate check in the next statement, which
                        // filters on area.EmpresaID and so depends on this value.
                        area.EmpresaID = usuario.EmpresaID;

                        // For example, if company 4 already has an area for establishment 9, a
                        // company-4 user's new area for establishment 9 is rejected. Updates never
                        // reach this check, and they do not copy EstabelecimentoID.
                        if (ObterTodos(w => w.EstabelecimentoID == area.EstabelecimentoID && w.EmpresaID == area.EmpresaID).Any())
                            throw new Exception("Já existe Área de Atendimento cadastrado para este estabelecimento");

                        Novo(area, usuario);
                    }
                    else//Atualizar
                    {
                        if (!autz.Autorizar(usuario.GrupoPermissaoID, "/Delivery/Area/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Area areaUpdt = ObterPorId(area.ID);

                        // A row that belongs to another company is reported as not found.
                        if (areaUpdt.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Área de Atendimento não encontrada");

                        areaUpdt.LonLat = area.LonLat;
                        areaUpdt.Lat = area.Lat;
                        areaUpdt.Lon = area.Lon;

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Errors, including refusals and the duplicate case, are rethrown as a new
                    // Exception that carries only the message built by InnerException.Exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }
    }
}
