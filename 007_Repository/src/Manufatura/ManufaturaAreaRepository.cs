/*
 * Reads and saves manufacturing areas, each tied to one company and optionally to one
 * establishment. The query methods return deferred, untracked queries. They filter by EmpresaID
 * and sort by name, and the by-establishment variants also keep areas that have no establishment.
 * Salvar runs inside one database transaction: it validates the name, checks the permission path
 * for a new or an edited record, then either inserts through the inherited Novo or updates the
 * stored row after confirming it belongs to the user's company. Errors come back as a message on
 * GenericSimpleResult instead of as thrown exceptions.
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
    /// Builds on GenericRepository, which supplies the context field and the Novo and ObterPorId
    /// methods that Salvar uses.
    /// </summary>
    public class ManufaturaAreaRepository : GenericRepository<ManufaturaArea>
    {
        public ManufaturaAreaRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Nothing runs until the result is enumerated, and the ordering is applied in the
        /// database. For example, areas "Pintura" and "Corte" come back as Corte, Pintura.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            return context.ManufaturaArea.AsNoTracking().Where(w => w.EmpresaID == empresaId)
                .Select(s => new ComboBoxGrandeID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// id2 carries the establishment, and 0 stands for an area with no establishment, so
        /// callers see those two cases as the same.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBoxComEstabelecimento(int empresaId)
        {
            return context.ManufaturaArea.AsNoTracking().Where(w => w.EmpresaID == empresaId)
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome,
                    id2 = s.EstabelecimentoID != null ? s.EstabelecimentoID.Value : 0
                }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// For establishment 5, areas with EstabelecimentoID 5 or null are returned, and an area
        /// with 7 is not; areas with no establishment are offered to every establishment.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBoxPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.ManufaturaArea.AsNoTracking().Where(w => w.EmpresaID == empresaId && (w.EstabelecimentoID == null || w.EstabelecimentoID.Value == estabelecimentoId))
                .Select(s => new ComboBoxGrandeID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Uses the same filter as the combo version but returns whole entities; because of
        /// AsNoTracking, changes made to them are not picked up by SaveChanges.
        /// </summary>
        public IEnumerable<ManufaturaArea> ObterTodosPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.ManufaturaArea.AsNoTracking().Where(w => w.EmpresaID == empresaId && (w.EstabelecimentoID == null || w.EstabelecimentoID.Value == estabelecimentoId)).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Success is set only after the commit; every early exit returns with just a message.
        /// </summary>
        public GenericSimpleResult Salvar(ManufaturaArea model, Usuario usuario)
        {
            var genericSimpleResult = new GenericSimpleResult();

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The name checks run before any permission check. A name of exactly 80
                    // characters passes and one of 81 is rejected.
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

                    // Built on the same context, so its permission queries run on the connection
                    // that holds the open transaction.
                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    // An ID of 0 marks a new record, and inserting and editing are authorized
                    // under different paths.
                    if (model.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/Area/Novo", ""))
                        {
                            genericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";

                            return genericSimpleResult;
                        }

                        this.Novo(model, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/Area/Editar", ""))
                        {
                            genericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";

                            return genericSimpleResult;
                        }

                        // Loads the tracked entity, so the field changes below are detected by
                        // SaveChanges.
                        var entity = this.ObterPorId(model.ID);

                        // An area of another company is rejected with the same message as a
                        // missing permission.
                        if (entity != null && entity.EmpresaID != usuario.EmpresaID)
                        {
                            genericSimpleResult.Message = "Atenção: Você não tem autorização para esta ação";

                            return genericSimpleResult;
                        }

                        // Only the name, establishment and entry/exit sectors are copied;
                        // EmpresaID and any other stored fields keep their saved values.
                        entity.Nome = model.Nome;
                        entity.EstabelecimentoID = model.EstabelecimentoID != null ? model.EstabelecimentoID : null;
                        entity.SetorEntradaID = model.SetorEntradaID != null ? model.SetorEntradaID : null;
                        entity.SetorSaidaID = model.SetorSaidaID != null ? model.SetorSaidaID : null;

                        context.SaveChanges(usuario);
                    }

                    // Reached by both branches; on early returns the transaction is never
                    // committed and is rolled back when disposed.
                    transaction.Commit();

                    genericSimpleResult.Success = true;

                    return genericSimpleResult;
                }
                catch (Exception e)
                {
                    // The exception text is turned into the returned message, and nothing is
                    // committed.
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
