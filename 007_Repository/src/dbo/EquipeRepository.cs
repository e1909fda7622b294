/*
 * Team repository. It lists a company's teams for combo boxes and projects teams to an anonymous
 * shape for JSON. It also saves a team and its member links inside one database transaction, after
 * validation and a permission check. A new team goes through the base Novo. An edit updates the
 * tracked entity, reconciles its member collection against the submitted one and saves with the
 * user.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Seguranca;
using Newtonsoft.Json;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.dbo
{
    public class EquipeRepository : GenericRepository<Equipe>
    {
        public EquipeRepository(EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Usado para montar componente ComboBox
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId)
        {
            // The query is returned unexecuted, so it runs against the database only when the
            // caller enumerates it, and the context must still be alive then.
            return from s in context.Equipe
                   where s.EmpresaID == empresaId
                   orderby s.Nome
                   select new ComboBoxGrandeID()
                   {
                       id = s.ID,
                       nome = s.Nome
                   };
        }

        public void Salvar(Equipe equipe, Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    // Validation runs before any permission check: a team needs at least one
                    // member and at most one member marked Principal; zero principals is accepted.
                    if (!equipe.EquipePessoa.Any())
                        throw new Exception("Obrigatório no mínimo um colaborador");

                    if (equipe.EquipePessoa.Where(x => x.Principal).Count() > 1)
                        throw new Exception("Só é permitido um principal na equipe");

                    var repositoryAutorizacao = new AutorizacaoRepository(context);
                    // ID 0 marks a new team and any other value an edit; each path checks its own
                    // route against the user's permission group before touching data.
                    if (equipe.ID == 0)
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, @"/Cadastro/Equipe/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        this.Novo(equipe, usuario);
                    }
                    else
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, @"/Cadastro/Equipe/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The lookup also filters by the user's company, so an ID belonging to
                        // another company is reported as not found.
                        var entity = context.Equipe.FirstOrDefault(f => f.ID == equipe.ID && f.EmpresaID == usuario.EmpresaID);
                        if (entity == null)
                            throw new Exception("Equipe não encontrada");

                        entity.Nome = equipe.Nome;

                        //Remover itens deletados
                        for (int i = entity.EquipePessoa.Count - 1; i >= 0; i--)
                        {
                            // The loop walks backward so removals do not shift the indexes still
                            // to visit; a stored member is removed when no submitted member
                            // carries its ID.
                            if (equipe.EquipePessoa.All(x => x.ID != entity.EquipePessoa.ElementAt(i).ID))
                                context.EquipePessoa.Remove(entity.EquipePessoa.ElementAt(i));
                        }

                        //Criar novos ou alterar existentes
                        foreach (var item in equipe.EquipePessoa)
                        {
                            // Submitted members with ID 0 become new EquipePessoa rows; the others
                            // are matched to stored members by ID, and one whose ID is not among
                            // them is skipped.
                            var model = (item.ID == 0 ? new EquipePessoa() : entity.EquipePessoa.FirstOrDefault(x => x.ID == item.ID));

                            if (model != null)
                            {
                                model.EquipeID = entity.ID;
                                model.PessoaID = item.PessoaID;
                                model.Principal = item.Principal;

                                if (item.ID == 0)
                                    entity.EquipePessoa.Add(model);
                            }
                        }

                        context.SaveChanges(usuario);
                    }
                    // Commit is reached only when every step succeeded; any exception leaves the
                    // transaction uncommitted and is rethrown as a new Exception carrying the
                    // message built by InnerException.Exception.
                    transacao.Commit();
                }
                catch (Exception e)
                {
                    throw new Exception(InnerException.Exception(e));
                }
                finally
                {
                    transacao.Dispose();
                }
            }
        }

        public object GetJson(List<Equipe> objetos)
        {
            // Members are flattened to their GUID, Principal and the person's GUID as text, with
            // an empty string when Pessoa is null.
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.EmpresaID,
                i.Nome,
                EquipePessoa = i.EquipePessoa.Select(x => new
                {
                    x.GUID,
                    x.Principal,
                    PessoaGUID = x.Pessoa != null ? x.Pessoa.GUID.ToString() : ""
                })
            });
        }
    }
}
