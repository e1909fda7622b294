/*
 * Keeps one company's org charts and their items, and builds a nested view-model tree for display.
 * Salvar and SalvarItem check required fields and permissions, confirm the org chart belongs to
 * the user's company, and write with SaveChangesBasic. They report problems in a
 * GenericSimpleResult instead of throwing. GetItens reads the root items of a chart. GetReferencia
 * then fills each node's children by recursion over the parent link OrganogramaItemID.
 * GetPorDepartamento turns a department item into one leaf per active collaborator of that
 * department.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.RH;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Web;
using ViewModels.Componente;
using ViewModels.RH;

namespace Repository.RH
{
    public class OrganogramaRepository : GenericRepository<Organograma>
    {
        public OrganogramaRepository(EntitiesContext context) : base(context) { }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // Returns an unexecuted query for the company's charts as id/name pairs, sorted by
            // name.
            return context.Organograma.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public IEnumerable<OrganogramaItem> ObterTodosItem(long id)
        {
            // Matches on the parent link, so the result is the direct children of item id, still
            // unexecuted.
            return context.OrganogramaItem.Where(w => w.OrganogramaItemID == id);

        }

        public GenericSimpleResult Salvar(Organograma model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                // A missing name returns with Success false before any permission check or
                // database access.
                if (string.IsNullOrEmpty(model.Nome))
                {
                    result.Message = "Campo Nome Obrigatório";
                    return result;
                }

                AutorizacaoRepository autServ = new AutorizacaoRepository(context);

                if (model.ID == 0)
                {
                    if (!autServ.Autorizar(usuario.GrupoPermissaoID, "/RH/Organograma/Novo", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    model.EmpresaID = usuario.EmpresaID;
                    model.GUID = Guid.NewGuid();
                    model.Inclusao = DateTime.Now;
                    model.Edicao = DateTime.Now;
                    context.Organograma.Add(model);
                }
                else
                {
                    if (!autServ.Autorizar(usuario.GrupoPermissaoID, "/RH/Organograma/Editar", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // Looking up by both ID and the user's company makes a foreign or unknown ID
                    // read as an authorization failure.
                    Organograma obj = context.Organograma.FirstOrDefault(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID);
                    if (obj == null)
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    // Edits change only Nome and the Edicao timestamp.
                    obj.Edicao = DateTime.Now;
                    obj.Nome = model.Nome;
                }

                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Every exception, including the authorization ones, ends up as the message with
                // Success false.
                result.Message = InnerException.Exception(ex, false);
            }
            return result;
        }

        public GenericSimpleResult SalvarItem(OrganogramaItem model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                // SalvarItem always inserts a new item, so even for items the permission checked
                // is the org chart's edit permission.
                AutorizacaoRepository autServ = new AutorizacaoRepository(context);
                if (!autServ.Autorizar(usuario.GrupoPermissaoID, "/RH/Organograma/Editar", ""))
                    throw new Exception("Atenção: Você não tem autorização para esta ação");

                if (!context.Organograma.Any(a => a.ID == model.OrganogramaID && a.EmpresaID == usuario.EmpresaID))
                    throw new Exception("Atenção: Você não tem autorização para esta ação");

                // The required field depends on Tipo: 0 needs Nome, 1 needs PessoaID, 2 needs
                // DepartamentoID. Any other Tipo value passes without a check.
                if (model.Tipo == 0 && string.IsNullOrEmpty(model.Nome))
                {
                    result.Message = "Campo Nome Obrigatório";
                }
                else if (model.Tipo == 1 && model.PessoaID == null)
                {
                    result.Message = "Campo Colaborador Obrigatório";
                }
                else if (model.Tipo == 2 && model.DepartamentoID == null)
                {
                    result.Message = "Campo Departamento Obrigatório";
                }
                if (!string.IsNullOrEmpty(result.Message))
                    return result;
                model.Inclusao = DateTime.Now;
                model.Edicao = DateTime.Now;

                model.GUID = Guid.NewGuid();
                context.OrganogramaItem.Add(model);

                context.SaveChangesBasic();
                result.Success = true;

            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex, false);
            }
            return result;
        }


        public GenericResult<List<OrganogramaViewModel>> GetItens(long id, Usuario usuario)
        {
            GenericResult<List<OrganogramaViewModel>> result = new GenericResult<List<OrganogramaViewModel>>();
            // The list is created before the try block, so callers get an empty list rather than
            // null when the check fails.
            result.Result = new List<OrganogramaViewModel>();
            try
            {
                if (!context.Organograma.Any(a => a.ID == id && a.EmpresaID == usuario.EmpresaID))
                    throw new Exception("Atenção: Você não tem autorização para esta ação");

                // Root items are those with no parent, OrganogramaItemID null.
                foreach (OrganogramaItem item in context.OrganogramaItem.Where(w => w.OrganogramaID == id && w.OrganogramaItemID == null))
                {
                    if (item.DepartamentoID != null)
                    {
                        // A department item at the root becomes no node of its own. Its people are
                        // added as separate root entries, and pessoaId 0 leaves out nobody.
                        result.Result.AddRange(GetPorDepartamento(item.ID, item.DepartamentoID.Value, usuario.EmpresaID, 0));
                        continue;
                    }

                    OrganogramaViewModel obj = new OrganogramaViewModel();
                    obj.id = item.ID;
                    obj.name = item.Nome;
                    if (item.PessoaID != null)
                    {
                        // An item tied to a person shows that person's ApelidoOuNome in place of
                        // the item's own Nome.
                        obj.name = item.Pessoa.ApelidoOuNome;
                    }
                    GetReferencia(ref obj, item, usuario);
                    result.Result.Add(obj);
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex, false);
            }
            return result;
        }

        public void GetReferencia(ref OrganogramaViewModel obj, OrganogramaItem organogramaItem, Usuario usuario)
        {
            // The id is copied to a local because a lambda cannot capture a ref parameter such as
            // obj.
            var id = obj.id;
            // Children are searched within the same org chart. The recursion ends only if the
            // parent links form a tree without cycles.
            foreach (OrganogramaItem item in context.OrganogramaItem.Where(w => w.OrganogramaID == organogramaItem.OrganogramaID && w.OrganogramaItemID == id))
            {
                if (item.DepartamentoID != null)
                {
                    // The person on the parent item is excluded from the department's list, so
                    // that person is not shown again below themselves.
                    var pessoaId = organogramaItem.PessoaID ?? 0;
                    obj.children.AddRange(GetPorDepartamento(item.ID, item.DepartamentoID.Value, usuario.EmpresaID, pessoaId));
                    continue;
                }

                OrganogramaViewModel filho = new OrganogramaViewModel();
                filho.id = item.ID;
                filho.name = item.Nome;
                if (item.PessoaID != null)
                {
                    filho.name = item.Pessoa.ApelidoOuNome;
                }
                GetReferencia(ref filho, item, usuario);
                obj.children.Add(filho);
            }
        }

        /// <summary>
        /// Returns one leaf per active collaborator in the department and company, sorted by Nome
        /// although ApelidoOuNome is what is displayed. For example, id 5 and pessoa.ID 7 give -((5
        /// &lt;&lt; 32) + 7) = -(21474836480 + 7) = -21474836487.
        /// </summary>
        public List<OrganogramaViewModel> GetPorDepartamento(long id, int departamentoId, int empresaId, long pessoaId)
        {
            List<OrganogramaViewModel> lista = new List<OrganogramaViewModel>();

            foreach (Pessoa pessoa in context.Pessoa.Where(w => w.Colaborador && w.DepartamentoID == departamentoId && w.Ativo && w.ID != pessoaId && w.EmpresaID == empresaId).OrderBy(o => o.Nome))
            {
                OrganogramaViewModel o = new OrganogramaViewModel();
                // Negative, so it never equals an item's id; the item id in the high bits keeps
                // apart the people of each department node.
                o.id = -((id << 32) + pessoa.ID);
                o.name = pessoa.ApelidoOuNome;
                lista.Add(o);
            }
            return lista;
        }
    }
}
