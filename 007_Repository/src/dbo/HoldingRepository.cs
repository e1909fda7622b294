/*
 * Holding repository. It lists a company's holdings for combo boxes and resolves the establishment
 * IDs that belong to a set of holdings. It saves a holding after checking the matching route
 * against the user's permission group. A new holding is tied to the user's company and goes
 * through the base Novo, while an edit changes only the name of a holding found within that
 * company.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.dbo
{
    public class HoldingRepository : GenericRepository<Holding>
    {
        public HoldingRepository(EntitiesContext context) : base(context)
        {

        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            return from s in context.Holding
                   where s.EmpresaID == empresaId
                   orderby s.Nome
                   select new ComboBoxGrandeID()
                   {
                       id = s.ID,
                       nome = s.Nome
                   };
        }

        public IEnumerable<long> ObterTodosEstabelecimentosIdsPorHolding(int empresaId, List<long> holdingids)
        {
            // Establishments without a holding are excluded, and an empty holdingids yields no
            // IDs; the query is returned unexecuted, so it runs when enumerated and needs a live
            // context.
            var ids = from s in context.Estabelecimento
                      where s.EmpresaID == empresaId && s.HoldingID != null  && holdingids.Contains(s.HoldingID.Value)                    
                       select s.ID;


            return ids;
        }

        public void Salvar(Holding model, Usuario usuario)
        {
            try
            {
                var repositoryAutorizacao = new AutorizacaoRepository(context);
                if (model.ID == 0)
                {
                    if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, @"/Cadastro/Holding/Novo"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // The company comes from the user, not from the submitted model, before the
                    // base Novo is called.
                    model.EmpresaID = usuario.EmpresaID;
                    this.Novo(model, usuario);
                }
                else
                {
                    if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, @"/Cadastro/Holding/Editar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                 
                    // An ID that exists only in another company is treated as not found.
                    var entity = context.Holding.FirstOrDefault(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID);
                    if (entity == null)
                        throw new Exception("Holding não encontrada");

                    entity.Nome = model.Nome;
                    context.SaveChanges(usuario);
                }
            }
            catch (Exception e)
            {
                throw new Exception(InnerException.Exception(e));
            }
        }
    }
}
