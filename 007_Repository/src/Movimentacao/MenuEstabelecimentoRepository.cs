/*
 * Stores one MenuEstabelecimento header per establishment and Tipo, with items that each point to
 * a MenuMovimentacao and flag the weekdays they apply to. Status 0 marks live records: most
 * lookups filter on it, and Excluir sets it to 1 rather than removing the row. Salvar validates,
 * checks the user's permission, inserts or updates the header, synchronizes its items, writes an
 * audit entry and commits, all in one transaction. Problems come back in the returned
 * GenericSimpleResult instead of being thrown.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Models.Movimentacao;
using Models.Seguranca;
using ViewModels.Componente;
using ViewModels.Movimentacao;
using System.Linq.Expressions;
using Repository.Seguranca;
using Infra.Resource;
using System.Data.Entity;

namespace Repository.Movimentacao
{
    public class MenuEstabelecimentoRepository : GenericRepository<MenuEstabelecimento>
    {
        public MenuEstabelecimentoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Looks up by GUID alone, with no company or Status filter, so soft-deleted records are
        /// found too; the result is untracked.
        /// </summary>
        public MenuEstabelecimento ObterPorGuid(Guid guid)
        {
            return context.MenuEstabelecimento.AsNoTracking().FirstOrDefault(f => f.GUID == guid);
        }

        /// <summary>
        /// Returns the live, active menu of one type for an establishment, or null. Salvar rejects
        /// a second live record with the same establishment and type.
        /// </summary>
        public MenuEstabelecimento ObterPorEstabelecimentoTipo(int empresaId, long estabelecimentoId, byte tipo)
        {
            return context.MenuEstabelecimento.AsNoTracking()
                .FirstOrDefault(f => f.EmpresaID == empresaId && f.EstabelecimentoID == estabelecimentoId && f.Tipo == tipo && f.Ativo && f.Status == 0);
        }

        /// <summary>
        /// Only Status is filtered, so records with Ativo false are included; the results are
        /// tracked.
        /// </summary>
        public IList<MenuEstabelecimento> ObterTodosAtivosPorEmpresa(int empresaId)
        {
            return context.MenuEstabelecimento.Where(w => w.EmpresaID == empresaId && w.Status == 0).ToList();
        }
        public IList<MenuEstabelecimento> ObterTodosAtivosPorEmpresaEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.MenuEstabelecimento.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.Status == 0).ToList();
        }



        public GenericSimpleResult Salvar(MenuEstabelecimento model, Usuario usuario)
        {
            // Success stays false on every early return, so callers read Message to learn which
            // check failed.
            GenericSimpleResult result = new GenericSimpleResult();
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Validation runs before any write, and returning from inside the using
                    // disposes the transaction without a commit.
                    if (model.EstabelecimentoID == 0)
                    {
                        result.Message = "Campo Estabelecimento Obrigatório";
                        return result;
                    }

                    if (!model.MenuEstabelecimentoItem.Any())
                    {
                        result.Message = "Obrigatório no mínimo um menu";
                        return result;
                    }

                    foreach (var item in model.MenuEstabelecimentoItem)
                    {
                        if(item.MenuMovimentacaoID == 0)
                        {
                            result.Message = "Selecione o Menu";
                            return result;
                        }
                        // Each item needs a menu and at least one weekday flag; the first failing
                        // item ends the save with its message.
                        if(!item.Domingo && !item.SegundaFeira && !item.TercaFeira && !item.QuartaFeira && !item.QuintaFeira && !item.SextaFeira && !item.Sabado)
                        {
                            result.Message = "Selecione pelo menos um dia da semana";
                            return result;
                        }
                    }

                    // Allows at most one live record per establishment and Tipo. Excluding the
                    // record's own ID lets an edit keep its type. The filter checks only the
                    // establishment ID, not the company.
                    if (context.MenuEstabelecimento.FirstOrDefault(f => f.ID != model.ID && f.Status == 0 && f.EstabelecimentoID == model.EstabelecimentoID && f.Tipo == model.Tipo) != null)
                    {
                        result.Message = "Já existe um menu desse tipo para esse estabelecimento";
                        return result;
                    }

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);

                    if (model.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MenuEstabelecimento/Novo"))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        Novo(model, usuario);

                        // The audit entry is built after Novo and reads model.ID, so it records
                        // whatever ID Novo left on the model. The create branch passes 1 to
                        // CriarAuditoria, and the edit branch passes 2.
                        string campoAlteracaoCriado = auditoriaRepository.CriarCampoJsonInicioOuFim(true, true, "Menu", "", "Menu criado");
                        string caminho = "Movimentacao/MenuEstabelecimento";
                        Auditoria auditoria = auditoriaRepository.CriarAuditoria(1, "Menu por Estabelecimento", caminho, caminho, model.ID.ToString(), campoAlteracaoCriado, usuario);

                        auditoriaRepository.Salvar(auditoria, usuario);

                        context.SaveChangesBasic();
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MenuEstabelecimento/Editar"))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        // Loaded tracked and limited to the user's company, so the field changes
                        // below are written by SaveChanges.
                        var entity = context.MenuEstabelecimento.FirstOrDefault(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID);

                        if (entity == null)
                        {
                            result.Message = "Registro não encontrado";
                            return result;
                        }

                        entity.EstabelecimentoID = model.EstabelecimentoID;
                        entity.Ativo = model.Ativo;
                        entity.Tipo = model.Tipo;

                        // Walks the stored items from the end, so removing one does not shift the
                        // indexes still to be visited. Any stored item whose ID is absent from the
                        // model is deleted. Example: stored IDs 5, 6, 7 with incoming IDs 5 and 0
                        // delete 6 and 7, update 5 and add one new item.
                        for (int i = entity.MenuEstabelecimentoItem.Count - 1; i >= 0; i--)
                            if (!model.MenuEstabelecimentoItem.Any(x => x.ID == entity.MenuEstabelecimentoItem.ElementAt(i).ID))
                                context.MenuEstabelecimentoItem.Remove(entity.MenuEstabelecimentoItem.ElementAt(i));

                        foreach (var item in model.MenuEstabelecimentoItem)
                        {
                            // ID 0 means a new item. A nonzero ID that is not among the stored
                            // items yields null, and that incoming item is skipped silently.
                            var entityItem = item.ID == 0 ? new MenuEstabelecimentoItem() : entity.MenuEstabelecimentoItem.FirstOrDefault(x => x.ID == item.ID);

                            if(entityItem != null)
                            {
                                entityItem.MenuEstabelecimentoID = entity.ID;
                                entityItem.MenuMovimentacaoID = item.MenuMovimentacaoID;
                                entityItem.Tipo = item.Tipo;
                                entityItem.SegundaFeira = item.SegundaFeira;
                                entityItem.TercaFeira = item.TercaFeira;
                                entityItem.QuartaFeira = item.QuartaFeira;
                                entityItem.QuintaFeira = item.QuintaFeira;
                                entityItem.SextaFeira = item.SextaFeira;
                                entityItem.Sabado = item.Sabado;
                                entityItem.Domingo = item.Domingo;

                                // Only new items are added to the collection; existing ones are
                                // already tracked, so setting their fields is enough.
                                if (item.ID == 0)
                                    entity.MenuEstabelecimentoItem.Add(entityItem);
                            }
                        }

                        string campoAlteracaoCriado = auditoriaRepository.CriarCampoJsonInicioOuFim(true, true, "Menu", "", "Menu alterado");
                        string caminho = "Movimentacao/MenuEstabelecimento";
                        Auditoria auditoria = auditoriaRepository.CriarAuditoria(2, "Menu por Estabelecimento", caminho, caminho, model.ID.ToString(), campoAlteracaoCriado, usuario);

                        auditoriaRepository.Salvar(auditoria, usuario);

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();

                    result.Success = true;

                    return result;
                }
                catch (Exception ex)
                {
                    // Any exception becomes the returned Message, Success stays false, and the
                    // transaction is disposed uncommitted.
                    result.Message = Infra.Resource.InnerException.Exception(ex);
                    return result;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets Status to 1, which drops the record from the Status 0 queries above, then saves it
        /// together with an audit entry and no explicit transaction.
        /// </summary>
        public override void Excluir(MenuEstabelecimento model, Usuario usuario)
        {
            try
            {
                model.Status = 1;

                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);

                // The audit text is built by string concatenation and reads
                // model.Estabelecimento.Nome, so that navigation property must be available. Any
                // failure is rethrown as a new Exception with a message built from the caught one.
                Auditoria auditoria = auditoriaRepository.CriarAuditoria(3, "Menu", "/Movimentacao/MenuEstabelecimento",
                                           "/Movimentacao/MenuEstabelecimento", model.ID.ToString(), "[{'campo': 'Estabelecimento', 'anterior': '', 'atual': '" + model.Estabelecimento.Nome + "'}]", usuario);

                auditoriaRepository.Salvar(auditoria, usuario);


                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }

        public object GetJson(List<MenuEstabelecimento> objetos)
        {
            // Related records appear as GUID strings rather than numeric IDs, e.g. Estabelecimento
            // and each item's Menu. Estabelecimento, MenuEstabelecimentoItem and MenuMovimentacao
            // must therefore be loadable when the lazy projection is enumerated.
            return objetos.Select(i => new
            {
                i.ID,
                i.Status,
                GUID = i.GUID.ToString(),
                i.Ativo,
                i.Tipo,
                Estabelecimento = i.Estabelecimento.GUID.ToString(),
                MenuEstabelecimentoItem = i.MenuEstabelecimentoItem.Select(s => new
                {
                    GUID = s.GUID.ToString(),
                    Menu = s.MenuMovimentacao.GUID.ToString(),
                    s.Tipo,
                    s.Domingo,
                    s.SegundaFeira,
                    s.TercaFeira,
                    s.QuartaFeira,
                    s.QuintaFeira,
                    s.SextaFeira,
                    s.Sabado
                })
            });
        }


    }
}
