/*
 * Saves an exclusion area for the user's company inside one database transaction. When the ID is
 * zero it inserts the area; otherwise it copies the editable fields onto the stored row. Each
 * branch first asks AutorizacaoRepository about a route for the user's permission group and throws
 * if refused.
 */
using System;
using Infra.Resource;
using Models;
using Models.Delivery;
using Models.Seguranca;
using Repository.Seguranca;

namespace Repository.Delivery
{
    public class AreaExclusaoRepository : GenericRepository<AreaExclusao>
    {
        /// <summary>
        /// Construtor do Repository
        /// </summary>
        /// <param name="context">Recebe o contexto para o Repository</param>
        public AreaExclusaoRepository(EntitiesContext context)
            : base(context)
        {
        }
        
        /// <summary>
        /// Salvar entidade
        /// </summary>
        /// <param name="usuario">Usuario</param> 
        /// <param name="area">Área de Exclusão</param>        
        public void Salvar(AreaExclusao area, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository auton = new AutorizacaoRepository(context);

                    if (area.ID == 0)// Novo
                    {
                        if (!auton.Autorizar(usuario.GrupoPermissaoID, "/Delivery/AreaExclusao/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // On insert the company comes from the user, not from the incoming object,
                        // so a new area is tied to the caller's company.
                        area.EmpresaID = usuario.EmpresaID;
                        Novo(area, usuario);
                    }
                    else//Atualizar
                    {
                        if (!auton.Autorizar(usuario.GrupoPermissaoID, "/Delivery/AreaExclusao/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        AreaExclusao areaUpdt = ObterPorId(area.ID);

                        // An ID that belongs to another company is reported as not found, so that
                        // row is neither changed nor revealed.
                        if (areaUpdt.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Área de Exclusão não encontrada");

                        // Only the location fields and the description are copied; EmpresaID and
                        // the other stored fields keep their current values.
                        areaUpdt.LonLat = area.LonLat;
                        areaUpdt.Lat = area.Lat;
                        areaUpdt.Lon = area.Lon;
                        areaUpdt.Descricao = area.Descricao;

                        context.SaveChanges(usuario);
                    }
                    
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure, including the refusals above, is rethrown as a new Exception
                    // whose message is built from ex by InnerException.Exception. The original is
                    // not attached as the inner exception.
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
