/*
 * Reads and saves cancellation reasons for manufacturing, scoped by company. ObterComboBox gives a
 * name-sorted list of the company's reasons for selection lists. Salvar runs inside a database
 * transaction. It checks the name, authorizes against the MotivoCancelamento new or edit path,
 * then inserts via the inherited Novo or renames the stored record once it is confirmed to belong
 * to the user's company. Failures are returned as a message rather than thrown.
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
    /// Relies on GenericRepository for context, Novo and ObterPorId.
    /// </summary>
    public class ManufaturaMotivoCancelamentoRepository : GenericRepository<ManufaturaMotivoCancelamento>
    {
        public ManufaturaMotivoCancelamentoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Only id and nome are filled; id2 keeps its default. Because the query projects to a view
        /// model, no entities are returned even without AsNoTracking.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterComboBox(int empresaId)
        {
            return context.ManufaturaMotivoCancelamento.Where(w => w.EmpresaID == empresaId)
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Returns Success true only after a commit; each rejection returns a message and leaves
        /// the transaction uncommitted.
        /// </summary>
        public GenericSimpleResult Salvar(ManufaturaMotivoCancelamento model, Usuario usuario)
        {
            var genericSimpleResult = new GenericSimpleResult();

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // An empty or null name is rejected before permissions are looked at; the
                    // limit is 80 characters inclusive.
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

                    // An ID of 0 means insert, which is authorized separately from editing.
                    if (model.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/MotivoCancelamento/Novo", ""))
                        {
                            genericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";

                            return genericSimpleResult;
                        }

                        this.Novo(model, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/MotivoCancelamento/Editar", ""))
                        {
                            genericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";

                            return genericSimpleResult;
                        }

                        var entity = ObterPorId(model.ID);

                        // Records of another company get the same refusal message as a missing
                        // permission.
                        if (entity != null && entity.EmpresaID != usuario.EmpresaID)
                        {
                            genericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";

                            return genericSimpleResult;
                        }

                        // Name is the only field copied on edit.
                        entity.Nome = model.Nome;

                        context.SaveChanges(usuario);
                    }

                    // Commits the insert or the update; early returns before this point roll back
                    // on dispose.
                    transaction.Commit();

                    genericSimpleResult.Success = true;

                    return genericSimpleResult;
                }
                catch (Exception e)
                {
                    // Any exception, including one from SaveChanges, becomes the returned message.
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
