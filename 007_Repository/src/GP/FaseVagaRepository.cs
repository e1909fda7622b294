/*
 * Validates and saves a vacancy phase record for the user's company, and returns a success flag
 * and a message instead of throwing. A missing name stops it first. After that, the record ID
 * chooses between a create path and an edit path, and each path is gated by its own permission
 * route through the authorization repository. Both paths end in one SaveChangesBasic call, and any
 * exception becomes the result message.
 */
using Infra.Resource;
using Models;
using Models.GP;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Data.Entity;
using ViewModels.Componente;

namespace Repository.GP
{
    public class FaseVagaRepository : GenericRepository<FaseVaga>
    {
        public FaseVagaRepository(EntitiesContext context)
            : base(context)
        {
        }

        public GenericSimpleResult Salvar(FaseVaga model, Usuario usuario)
        {
            // Starts as a failure so every early return reports Success false; only the line after
            // a successful save sets it to true.
            GenericSimpleResult instance = new GenericSimpleResult()
            {
                Success = false
            };
            try
            {
                if (string.IsNullOrEmpty(model.Nome))
                {
                    instance.Message = "Atenção: Campo Nome Obrigatório";
                }
                else
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(this.context);
                    // ID 0 means a new record; any other value is treated as an existing record to
                    // edit.
                    if (model.ID == 0)
                    {
                        if (autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/GP/FaseVaga/Novo", ""))
                        {
                            // A new record gets a fresh GUID, both timestamps set to now, and the
                            // user's company, so any company ID sent in the model is ignored.
                            model.GUID = Guid.NewGuid();
                            model.Inclusao = DateTime.Now;
                            model.Edicao = DateTime.Now;
                            model.EmpresaID = usuario.EmpresaID;
                            this.context.FaseVaga.Add(model);
                        }
                        else
                        {
                            instance.Message = "Atenção: Você não tem autorização para esta ação";
                            return instance;
                        }
                    }
                    else if (autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/GP/FaseVaga/Editar", ""))
                    {
                        FaseVaga faseVaga = this.ObterPorId(model.ID);
                        // A record from another company is reported as not found, the same as a
                        // missing one, so edits cannot cross companies.
                        if (faseVaga != null && faseVaga.EmpresaID == usuario.EmpresaID)
                        {
                            // Only Edicao, Tipo and Nome are copied; every other field on the
                            // stored entity keeps its value.
                            faseVaga.Edicao = DateTime.Now;
                            faseVaga.Tipo = model.Tipo;
                            faseVaga.Nome = model.Nome;
                        }
                        else
                        {
                            instance.Message = "Atenção: Registro não encontrado";
                            return instance;
                        }
                    }
                    else
                    {
                        instance.Message = "Atenção: Você não tem autorização para esta ação";
                        return instance;
                    }
                    this.context.SaveChangesBasic();
                    instance.Success = true;
                }
            }
            catch (Exception exception)
            {
                instance.Message = InnerException.Exception(exception, true);
            }
            return instance;
        }
    }
}
