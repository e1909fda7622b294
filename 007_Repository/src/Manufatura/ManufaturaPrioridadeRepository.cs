/*
 * Reads and saves manufacturing priorities for a company. ObterTodosComboBox returns an untracked,
 * name-ordered list of id and name for the company's priorities. Salvar wraps validation,
 * authorization and the write in one database transaction. It rejects an empty name or one over 80
 * characters, checks the Prioridade new or edit permission, and then either inserts through Novo
 * or renames the stored record after checking its company. Outcomes are reported through
 * GenericSimpleResult.
 */
using Dapper;
using Feature.Business;
using Infra.Resource;
using Models;
using Models.Manufatura;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using ViewModels.Componente;
using Repository.Seguranca;

namespace Repository.Manufatura
{
    /// <summary>
    /// Inherits context, Novo and ObterPorId from GenericRepository.
    /// </summary>
    public class ManufaturaPrioridadeRepository : GenericRepository<ManufaturaPrioridade>
    {
        public ManufaturaPrioridadeRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Deferred query: the filter, projection and sort run when the caller enumerates.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            return context.ManufaturaPrioridade.AsNoTracking().Where(x => x.EmpresaID == empresaId)
                .Select(s => new ComboBoxGrandeID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Success is set only on the path that commits; every other exit carries a message.
        /// </summary>
        public GenericSimpleResult Salvar(ManufaturaPrioridade model, Usuario usuario)
        {
            var genericSimpleResult = new GenericSimpleResult();

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Validation comes before authorization, so an invalid name is reported even
                    // to a user without permission.
                    if (string.IsNullOrEmpty(model.Nome))
                    {
                        genericSimpleResult.Message = "Atenção: Campo Nome Obrigatório";

                        return genericSimpleResult;
                    }

                    if (model.Nome.Length > 80)
                    {
                        genericSimpleResult.Message = "Limite do campo Nome é 80 caracteres";

                        return genericSimpleResult;
                    }

                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    // A zero ID selects the insert path and its own permission check.
                    if (model.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/Prioridade/Novo", ""))
                        {
                            genericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";

                            return genericSimpleResult;
                        }
                        // Novo is given the user along with the model.
                        this.Novo(model, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/Prioridade/Editar", ""))
                        {
                            genericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";

                            return genericSimpleResult;
                        }

                        // Fetches the tracked record so the rename below is saved by SaveChanges.
                        var entity = ObterPorId(model.ID);

                        // A priority of another company is refused with the generic authorization
                        // message.
                        if (entity != null && entity.EmpresaID != usuario.EmpresaID)
                        {
                            genericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";

                            return genericSimpleResult;
                        }

                        // Only the name changes on edit; company and other fields stay as stored.
                        entity.Nome = model.Nome;

                        context.SaveChanges(usuario);
                    }

                    // Commits either branch; uncommitted early exits roll back when the
                    // transaction is disposed.
                    transaction.Commit();

                    genericSimpleResult.Success = true;

                    return genericSimpleResult;
                }
                catch (Exception e)
                {
                    // Exceptions are reported as text, and the transaction is not committed.
                    genericSimpleResult.Message = Infra.Resource.InnerException.Exception(e, false);

                    return genericSimpleResult;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }
    }
}
