/*
 * Persists production order templates and lists them for selection boxes. Saving runs inside one
 * database transaction. It checks the data first, then the user's permission for the new or edit
 * route. For an existing record it copies the scalar fields onto the loaded entity and brings its
 * item and resource collections in line with the incoming model. Only after that does it commit.
 * Every failure is reported through the returned result's Message rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Dapper;

using Models;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels;
using Business;
using Models.Financeiro;
using Infra.Resource;
using System.Data.Entity;
using NFe.Classes;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Business.Financeiro;

using Decimal = System.Decimal;
using ViewModels.Componente;

namespace Repository.Manufatura
{
    public class ModeloOrdemProducaoRepository : GenericRepository<Models.Manufatura.ModeloOrdemProducao>
    {
        public ModeloOrdemProducaoRepository(EntitiesContext context)
        : base(context)
        {
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosPorEstabelecimentoTipoComboBox(int empresaId, long estabelecimentoId, byte tipo)
        {
            // The query is returned unexecuted, so it runs only when the caller enumerates it and
            // needs the context to still be alive. Templates with no establishment are shared and
            // match any establishmentId.
            return context.ModeloOrdemProducao
                .Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Tipo == tipo &&
                      (w.EstabelecimentoID == null || w.EstabelecimentoID.Value == estabelecimentoId))
                .Select(s => new ComboBoxMedioID()
                {
                    id = s.ID,
                    nome = s.Nome
                })
                .OrderBy(o => o.nome);
        }

        /// <summary>
        /// Success is set to true only after the commit. Every early return leaves it at its
        /// default and carries a message instead.
        /// </summary>
        public GenericSimpleResult Salvar(Models.Manufatura.ModeloOrdemProducao model, Usuario usuario)
        {
            var result = new GenericSimpleResult();

            // Any return before the Commit call leaves the transaction uncommitted, so disposing
            // it discards whatever was written so far.
            using (var transaction = this.context.Database.BeginTransaction())
            {
                try
                {
                    // Validation runs before any permission check, so invalid data is reported
                    // even to users who could not save it.
                    var valida = Feature.Business.Manufatura.IntegracaoBusiness.ValidaDadosParaSalvar(model);

                    if (!valida.Success)
                    {
                        result.Message = valida.Message;
                        return result;
                    }

                    var autorizacaoRepository = new AutorizacaoRepository(this.context);

                    // An ID of zero marks a new template and sends it through the Novo permission
                    // route. Any other ID goes through the edit route.
                    if (model.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/ModeloOrdemProducao/Novo", ""))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        // The insert path relies on Novo for persistence. The SaveChanges call
                        // further down belongs only to the edit path.
                        Novo(model, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/ModeloOrdemProducao/Editar", ""))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        var entity = ObterPorId(model.ID);

                        // A missing record and one owned by another company get the same message
                        // as a missing permission, so the reply does not reveal which case
                        // applied.
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        // Only these fields are taken from the model. Any other column keeps its
                        // stored value.
                        entity.Ativo = model.Ativo;
                        entity.Nome = model.Nome;
                        entity.EstabelecimentoID = model.EstabelecimentoID;
                        entity.Tipo = model.Tipo;
                        entity.SetorEntradaID = model.SetorEntradaID;
                        entity.SetorSaidaID = model.SetorSaidaID;
                        entity.ManufaturaAreaID = model.ManufaturaAreaID.HasValue ? model.ManufaturaAreaID : null;

                        //remove itens antigos que não estão na lista
                        for (var i = entity.ModeloOrdemProducaoItem.Count - 1; i >= 0; i--)
                        {
                            // The loop walks backwards because removing through the context also
                            // drops the row from the navigation collection, which would shift
                            // later indexes. For example, if the stored IDs are {5,7,9} and the
                            // model sends {7,0}, rows 5 and 9 are deleted, 7 is updated and a new
                            // row is added.
                            if (model.ModeloOrdemProducaoItem.All(x => x.ID != entity.ModeloOrdemProducaoItem.ElementAt(i).ID))
                                this.context.ModeloOrdemProducaoItem.Remove(entity.ModeloOrdemProducaoItem.ElementAt(i));
                        }

                        //adiciona ou altera a lista
                        foreach (var item in model.ModeloOrdemProducaoItem)
                        {
                            //adiciona novo utilizando new
                            var notaEstoqueItemNovo = item.ID == 0 ? new Models.Manufatura.ModeloOrdemProducaoItem() : entity.ModeloOrdemProducaoItem.FirstOrDefault(x => x.ID == item.ID);

                            // A nonzero item ID that is absent from the stored collection gives
                            // null here and is silently ignored, so it is neither inserted nor
                            // updated.
                            if (notaEstoqueItemNovo != null)
                            {
                                notaEstoqueItemNovo.ModeloOrdemProducaoID = entity.ID;
                                notaEstoqueItemNovo.ItemID = item.ItemID;
                                notaEstoqueItemNovo.Tipo = item.Tipo;
                                notaEstoqueItemNovo.Qde = item.Qde;

                                //o id tem que ser igual a 0 para dar o add se não ele atualiza mesmo se no banco não tem o registro
                                if (item.ID == 0)
                                    entity.ModeloOrdemProducaoItem.Add(notaEstoqueItemNovo);
                            }
                        }

                        //remove itens antigos que não estão na lista
                        for (var i = entity.ModeloOrdemProducaoRecurso.Count - 1; i >= 0; i--)
                        {
                            // Resources follow the same rule as items. Each stored resource whose
                            // ID is missing from the model's list is deleted, iterating from the
                            // end for the same index reason.
                            if (model.ModeloOrdemProducaoRecurso.All(x => x.ID != entity.ModeloOrdemProducaoRecurso.ElementAt(i).ID))
                                this.context.ModeloOrdemProducaoRecurso.Remove(entity.ModeloOrdemProducaoRecurso.ElementAt(i));
                        }

                        //adiciona ou altera a lista
                        foreach (var item in model.ModeloOrdemProducaoRecurso)
                        {
                            //adiciona novo utilizando new
                            var notaEstoqueItemNovo = item.ID == 0 ? new Models.Manufatura.ModeloOrdemProducaoRecurso() : entity.ModeloOrdemProducaoRecurso.FirstOrDefault(x => x.ID == item.ID);

                            if (notaEstoqueItemNovo != null)
                            {
                                notaEstoqueItemNovo.ModeloOrdemProducaoID = entity.ID;
                                notaEstoqueItemNovo.RecursoProducaoID = item.RecursoProducaoID;
                                notaEstoqueItemNovo.Qde = item.Qde;

                                //o id tem que ser igual a 0 para dar o add se não ele atualiza mesmo se no banco não tem o registro
                                if (item.ID == 0)
                                    entity.ModeloOrdemProducaoRecurso.Add(notaEstoqueItemNovo);
                            }
                        }

                        // This call writes the scalar changes, the deletions, the updates and the
                        // additions together, with the user passed to the context's own
                        // SaveChanges overload.
                        this.context.SaveChanges(usuario);
                    }

                    // Committing after the save makes the whole edit take effect at once or not at
                    // all.
                    transaction.Commit();
                    result.Success = true;
                }
                catch (Exception ex)
                {
                    // The exception is turned into a message instead of being rethrown. The
                    // transaction is never committed, so the changes are rolled back when it is
                    // disposed.
                    result.Message = InnerException.Exception(ex, false);
                    return result;
                }
                finally
                {
                    transaction.Dispose();
                }
            }

            return result;
        }
    }
}
