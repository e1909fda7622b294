/*
 * Lists and saves Processo records per company. Inside a transaction, Salvar fills in a default
 * colour, enforces field dependencies and checks the insert or edit permission. It then either
 * creates the record through Novo or copies fields onto the stored record. On edit it also
 * reconciles the ProcessoQuestionario and ProcessoCheckList children by ID before saving. Errors
 * are thrown to the caller and leave the transaction uncommitted.
 */
using Models;
using System;
using System.Data;
using System.Linq;
using Models.Crm;
using System.Collections.Generic;
using ViewModels.Componente;

namespace Repository.Crm
{
    public class ProcessoRepository : GenericRepository<Processo>
    {
        public ProcessoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns all of the company's processes as id/name pairs sorted by name; the query is
        /// deferred until enumerated.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            return context.Processo.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public void Salvar(Processo processo, Models.Seguranca.Usuario usuario)
        {
            using (var oTrans = context.Database.BeginTransaction())
            {
                try
                {
                    // An empty colour defaults to "#000000" before any other step, so both insert
                    // and edit store a value.
                    if (String.IsNullOrEmpty(processo.Cor)) processo.Cor = "#000000";

                    var rpsAutorizacao = new Seguranca.AutorizacaoRepository(context);

                    // IntegracaoTipo values 1 and 4 require a status; every other value passes
                    // without one.
                    if (processo.IntegracaoTipo == 1 || processo.IntegracaoTipo == 4)
                        if (processo.IntegracaoStatusID == null)
                            throw new Exception("Selecione o status da Integração");

                    // A document model ID is required only while the ModeloDocumento flag is on.
                    if (processo.ModeloDocumento)
                        if (processo.ModeloDocumentoID == null)
                            throw new Exception("Campo Modelo Obrigatório");

                    // The checks above run before authorization, so an invalid model fails with
                    // its validation message even for a user without permission.
                    if (processo.ID == 0)
                    {
                        if (!rpsAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/Processo/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The company is taken from the user, not from the posted model.
                        processo.EmpresaID = usuario.EmpresaID;
                        Novo(processo, usuario);
                    }
                    else
                    {
                        if (!rpsAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/Processo/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var entity = ObterPorId(processo.ID);
                        // A record of another company is reported as not found, just like a
                        // missing one.
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Processo não encontrado");
                        entity.Nome = processo.Nome;
                        entity.Edicao = DateTime.Now;
                        entity.Cor = processo.Cor;
                        entity.Requisito = processo.Requisito;
                        entity.Questionario = processo.Questionario;
                        entity.QuestionarioSoValidoClienteAssinar = processo.QuestionarioSoValidoClienteAssinar;
                        entity.Concluir = processo.Concluir;
                        entity.SegmentoID = processo.SegmentoID;
                        entity.InicializaTarefa = processo.InicializaTarefa;
                        entity.IntegracaoTipo = processo.IntegracaoTipo;
                        entity.IntegracaoStatusID = processo.IntegracaoStatusID == null ? null : processo.IntegracaoStatusID;
                        entity.IntegracaoPessoaID = processo.IntegracaoPessoaID == null ? null : processo.IntegracaoPessoaID;
                        entity.IntegracaoEquipeID = processo.IntegracaoEquipeID == null ? null : processo.IntegracaoEquipeID;
                        entity.IntegracaoOrdemServicoTipo = processo.IntegracaoOrdemServicoTipo;
                        entity.ModeloDocumento = processo.ModeloDocumento;
                        // Turning the ModeloDocumento flag off clears the stored model ID, so no
                        // old reference remains.
                        if (processo.ModeloDocumento)
                            entity.ModeloDocumentoID = processo.ModeloDocumentoID;
                        else
                            entity.ModeloDocumentoID = null;

                        // Stored questionnaire links whose ID is absent from the posted list are
                        // deleted; iterating from the end keeps the remaining indexes valid if
                        // removal also shrinks the collection.
                        for (int i = entity.ProcessoQuestionario.Count - 1; i >= 0; i--)
                            if (processo.ProcessoQuestionario.All(x => x.ID != entity.ProcessoQuestionario.ElementAt(i).ID))
                                context.ProcessoQuestionario.Remove(entity.ProcessoQuestionario.ElementAt(i));

                        foreach (var item in processo.ProcessoQuestionario)
                        {
                            // ID 0 means a new link and other IDs update the matching stored link;
                            // a posted ID not among the stored ones yields null and is ignored.
                            // New links get only PerguntaID here.
                            ProcessoQuestionario process = item.ID == 0 ? new ProcessoQuestionario() :
                                entity.ProcessoQuestionario.FirstOrDefault(x => x.ID == item.ID);
                            if (process != null)
                            {
                                process.PerguntaID = item.PerguntaID;

                                if (item.ID == 0) entity.ProcessoQuestionario.Add(process);
                            }
                        }

                        // Checklist links are reconciled the same way. Example: stored 3 and 4,
                        // posted 4 plus one with ID 0, gives 3 deleted, 4 given the posted
                        // CheckListID and one link added.
                        for (int i = entity.ProcessoCheckList.Count - 1; i >= 0; i--)
                            if (processo.ProcessoCheckList.All(x => x.ID != entity.ProcessoCheckList.ElementAt(i).ID))
                                context.ProcessoCheckList.Remove(entity.ProcessoCheckList.ElementAt(i));

                        foreach (var item in processo.ProcessoCheckList)
                        {
                            ProcessoCheckList process = item.ID == 0 ? new ProcessoCheckList() :
                                entity.ProcessoCheckList.FirstOrDefault(x => x.ID == item.ID);
                            if (process != null)
                            {
                                process.CheckListID = item.CheckListID;

                                if (item.ID == 0) entity.ProcessoCheckList.Add(process);
                            }
                        }

                        // Only the edit path saves here; the insert path relies on Novo to persist
                        // the record.
                        context.SaveChanges(usuario);
                    }

                    oTrans.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    oTrans.Dispose();
                }
            }
        }
    }
}
