/*
 * Queries and saves workflow records (FluxoTrabalho) for one company. Every query filters by
 * EmpresaID, and most also filter by the Ativo flag. The read methods feed lists and combo boxes;
 * one of them returns public workflows together with those where the user is a member through
 * FluxoTrabalhoUsuario. Salvar runs inside a database transaction. It checks required fields
 * first, then checks the new or edit route permission through AutorizacaoRepository on the same
 * context. A new record is handed to the inherited Novo; an existing one gets the submitted values
 * copied onto the stored entity, and its process and member child collections are synchronised
 * before saving and committing.
 */
using Models;
using Models.Crm;
using Models.Seguranca;
using NFe.Utils;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Crm
{
    /// <summary>
    /// Uses the inherited context and the base members Novo and ObterPorId, which Salvar calls.
    /// </summary>
    public class FluxoTrabalhoRepository : GenericRepository<FluxoTrabalho>
    {
        public FluxoTrabalhoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Builds an id/name query of the company's active workflows, ordered by name, and returns
        /// it without running it. The database is hit only when the caller enumerates the result,
        /// so the context must still be alive at that point.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosAtivoComboBox(int empresaId)
        {
            var result = context.FluxoTrabalho.Where(w => w.EmpresaID == empresaId && w.Ativo).Select(s =>

                      new ComboBoxGrandeID()
                      {
                          id = s.ID,
                          nome = s.Nome
                      }).OrderBy(o => o.nome);

            return result;
        }

        /// <summary>
        /// Runs at once through ToList and returns the company's active workflows as tracked
        /// entities, in no particular order.
        /// </summary>
        public List<FluxoTrabalho> ObterTodosAtivo(int empresaId)
        {
            var lstResult = context.FluxoTrabalho.Where(x => x.EmpresaID == empresaId && x.Ativo).ToList();

            return lstResult;
        }


        /// <summary>
        /// Returns every workflow of the company that lists the user in FluxoTrabalhoUsuario,
        /// active or not. A workflow with no members never matches.
        /// </summary>
        public List<FluxoTrabalho> ObterTodosPorUsuario(int empresaId, string usuarioId)
        {
            var lstResult = context.FluxoTrabalho.Where(x => x.EmpresaID == empresaId && x.FluxoTrabalhoUsuario.Any(y => y.UsuarioID == usuarioId)).ToList();

            return lstResult;
        }

        /// <summary>
        /// Returns the company's active workflows that are either public or list the user as a
        /// member, sorted by name. A public workflow is returned to any user of the company; a
        /// private one only to its members.
        /// </summary>
        public List<FluxoTrabalho> ObterTodosAtivoPorUsuarioOuAtivoPublico(int empresaId, string usuarioId)
        {
            var lstResult = context.FluxoTrabalho.Where(x => x.EmpresaID == empresaId && x.Ativo && (x.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Publico || x.FluxoTrabalhoUsuario.Any(y => y.UsuarioID == usuarioId))).OrderBy(o => o.Nome).ToList();

            return lstResult;
        }

        /// <summary>
        /// Validation, permission and company checks all throw a plain Exception with a message. It
        /// propagates to the caller and leaves the transaction uncommitted.
        /// </summary>
        public void Salvar(FluxoTrabalho projeto, Usuario usuario)
        {

            // The transaction spans the permission lookup, the update and SaveChanges. A failure
            // in any step is rolled back when the transaction is disposed without Commit.
            using (System.Data.Entity.DbContextTransaction tran = context.Database.BeginTransaction())
            {

                try
                {
                    // Required-field checks run before any permission check or database read. A
                    // workflow flagged as using a document model must carry ModeloDocumentoID.
                    if (projeto.ModeloDocumento)
                    {
                        if (!projeto.ModeloDocumentoID.HasValue)
                        {
                            throw new Exception("Campo Modelo Obrigatório");
                        }
                    }

                    if (projeto.TemLigacaoComOutroFluxoTrabalho)
                    {
                        // Each link choice equal to 0 (fixed) must carry its matching ID; any
                        // other choice lets the ID stay empty. For example, EscolhaProcesso 1 with
                        // a null ProcessoLigacaoID passes.
                        if (projeto.EscolhaFluxoTrabalho == 0 /*Fixo*/)
                        {
                            if (!projeto.FluxoTrabalhoLigacaoID.HasValue)
                            {
                                throw new Exception("Campo Fluxo Trabalho Obrigatório");
                            }
                        }

                        if (projeto.EscolhaProcesso == 0 /*Fixo*/)
                        {
                            if (!projeto.ProcessoLigacaoID.HasValue)
                            {
                                throw new Exception("Campo Processo Obrigatório");
                            }
                        }
                        if (projeto.EscolhaSituacao == 0 /*Fixo*/)
                        {
                            if (!projeto.SituacaoLigacaoID.HasValue)
                            {
                                throw new Exception("Campo Situação Obrigatório");
                            }
                        }
                    }

                    // Built on this repository's context, so its lookups run inside the open
                    // transaction.
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    //Novo
                    if (projeto.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/FluxoTrabalho/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        Novo(projeto, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/FluxoTrabalho/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // Loads the stored entity, so its tracked state is what gets saved rather
                        // than the submitted object.
                        var _projeto = ObterPorId(projeto.ID);

                        // A workflow belonging to another company is reported as not found rather
                        // than as forbidden.
                        if (_projeto == null || _projeto.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Registro não encontrado");
                        }

                        // Scalar fields are copied one by one. Any property not listed here keeps
                        // its stored value, so a new field only becomes editable once it is added
                        // to this list.
                        _projeto.Nome = projeto.Nome;
                        _projeto.Descricao = projeto.Descricao;
                        _projeto.Ativo = projeto.Ativo;
                        _projeto.VisivelPara = projeto.VisivelPara;
                        _projeto.VisivelNoMenu = projeto.VisivelNoMenu;
                        _projeto.Cor = projeto.Cor;
                        _projeto.Inicio = projeto.Inicio;
                        _projeto.Conclusao = projeto.Conclusao;

                        _projeto.MostrarIconePrioridade = projeto.MostrarIconePrioridade;
                        _projeto.MostrarDataHoraAtendimento = projeto.MostrarDataHoraAtendimento;
                        _projeto.MostrarIconeLinhaTempo = projeto.MostrarIconeLinhaTempo;
                        _projeto.MostrarIconeTotaisCheckList = projeto.MostrarIconeTotaisCheckList;
                        _projeto.MostrarIconeTotaisComentarios = projeto.MostrarIconeTotaisComentarios;
                        _projeto.MostrarIconeTotaisMembros = projeto.MostrarIconeTotaisMembros;
                        _projeto.MostrarIniciaisResponsavel = projeto.MostrarIniciaisResponsavel;
                        _projeto.MostrarParticipante = projeto.MostrarParticipante;
                        _projeto.MostrarTempoConcluirTarefa = projeto.MostrarTempoConcluirTarefa;
                        _projeto.MostrarPrevisaoConclusao = projeto.MostrarPrevisaoConclusao;

                        _projeto.TarefaMostrarAlocado = projeto.TarefaMostrarAlocado;
                        _projeto.TarefaMostrarDataHora = projeto.TarefaMostrarDataHora;
                        _projeto.TarefaMostrarConcluido = projeto.TarefaMostrarConcluido;
                        _projeto.TarefaMostrarParticipante = projeto.TarefaMostrarParticipante;
                        _projeto.TarefaMostrarResponsavel = projeto.TarefaMostrarResponsavel;
                        _projeto.TarefaMostrarPrioridade = projeto.TarefaMostrarPrioridade;
                        _projeto.TarefaMostrarMembros = projeto.TarefaMostrarMembros;
                        _projeto.TarefaMostrarComentarios = projeto.TarefaMostrarComentarios;
                        _projeto.TarefaMostrarQuestionarios = projeto.TarefaMostrarQuestionarios;
                        _projeto.TarefaMostrarCheckList = projeto.TarefaMostrarCheckList;
                        _projeto.TarefaMostrarAnexos = projeto.TarefaMostrarAnexos;
                        _projeto.TarefaMostrarSituacao = projeto.TarefaMostrarSituacao;
                        _projeto.TarefaMostrarPrevisaoConclusao = projeto.TarefaMostrarPrevisaoConclusao;

                        _projeto.TarefaDescricaoTitulo = projeto.TarefaDescricaoTitulo;

                        _projeto.TarefaDescricaoAlocado = projeto.TarefaDescricaoAlocado;
                        _projeto.TarefaDescricaoParticipante = projeto.TarefaDescricaoParticipante;
                        _projeto.TarefaDescricaoResponsavel = projeto.TarefaDescricaoResponsavel;
                        _projeto.TarefaDescricaoPrioridade = projeto.TarefaDescricaoPrioridade;
                        _projeto.TarefaDescricaoDataHora = projeto.TarefaDescricaoDataHora;
                        _projeto.TarefaDescricaoConcluido = projeto.TarefaDescricaoConcluido;
                        _projeto.TarefaDescricaoSituacao = projeto.TarefaDescricaoSituacao;

                        // The document model ID is kept only while the flag is on and is cleared
                        // otherwise, so turning the flag off drops the link.
                        _projeto.ModeloDocumento = projeto.ModeloDocumento;
                        if (projeto.ModeloDocumento)
                            _projeto.ModeloDocumentoID = projeto.ModeloDocumentoID;
                        else
                            _projeto.ModeloDocumentoID = null;

                        // With the link enabled, the three choices, their IDs and the create-task
                        // flag come from the input. With it disabled, all of them are reset to 0,
                        // null or false, so no stale link survives.
                        _projeto.TemLigacaoComOutroFluxoTrabalho = projeto.TemLigacaoComOutroFluxoTrabalho;
                        if (_projeto.TemLigacaoComOutroFluxoTrabalho)
                        {
                            _projeto.EscolhaFluxoTrabalho = projeto.EscolhaFluxoTrabalho;
                            _projeto.FluxoTrabalhoLigacaoID = projeto.FluxoTrabalhoLigacaoID == null ? null : projeto.FluxoTrabalhoLigacaoID;

                            _projeto.EscolhaProcesso = projeto.EscolhaProcesso;
                            _projeto.ProcessoLigacaoID = projeto.ProcessoLigacaoID == null ? null : projeto.ProcessoLigacaoID;

                            _projeto.EscolhaSituacao = projeto.EscolhaSituacao;
                            _projeto.SituacaoLigacaoID = projeto.SituacaoLigacaoID == null ? null : projeto.SituacaoLigacaoID;

                            _projeto.CriarTarefaNesseNovoFluxoTrabalho = projeto.CriarTarefaNesseNovoFluxoTrabalho;
                        }
                        else
                        {
                            _projeto.EscolhaFluxoTrabalho = 0;
                            _projeto.FluxoTrabalhoLigacaoID = null;
                            _projeto.EscolhaProcesso = 0;
                            _projeto.ProcessoLigacaoID = null;
                            _projeto.SituacaoLigacaoID = null;
                            _projeto.EscolhaSituacao = 0;
                            _projeto.CriarTarefaNesseNovoFluxoTrabalho = false;
                        }

                        // A null establishment in the input clears the stored one.
                        if (projeto.EstabelecimentoID != null)
                        {
                            _projeto.EstabelecimentoID = projeto.EstabelecimentoID;
                        }
                        else {
                            _projeto.EstabelecimentoID = null;
                        }

                        #region Processo
                        // Deletes stored processes whose ID is absent from the submitted list.
                        // Walking from the last index down keeps the ElementAt positions valid if
                        // a removal also shrinks the collection. Example: stored IDs 5 and 7,
                        // submitted 7 and 0, means 5 is deleted, 7 is updated and a new process is
                        // added.
                        for (int i = _projeto.FluxoTrabalhoProcesso.Count - 1; i >= 0; i--)
                            if (projeto.FluxoTrabalhoProcesso.All(x => x.ID != _projeto.FluxoTrabalhoProcesso.ElementAt(i).ID))
                                context.FluxoTrabalhoProcesso.Remove(_projeto.FluxoTrabalhoProcesso.ElementAt(i));

                        foreach (var item in projeto.FluxoTrabalhoProcesso)
                        {
                            // ID 0 marks a new process, which is attached to the collection after
                            // its fields are set. A non-zero ID not found among the stored
                            // processes yields null and is skipped.
                            var itemValue = item.ID == 0 ? new FluxoTrabalhoProcesso() : _projeto.FluxoTrabalhoProcesso.FirstOrDefault(x => x.ID == item.ID);

                            if (itemValue != null)
                            {
                                itemValue.ProcessoID = item.ProcessoID;
                                itemValue.Sequencia = item.Sequencia;

                                if (item.ID == 0)
                                    _projeto.FluxoTrabalhoProcesso.Add(itemValue);
                            }
                        }
                        #endregion

                        #region Membros
                        // Members are kept only for private (Particular) workflows and are
                        // synchronised by ID the same way as processes. For any other visibility,
                        // every stored member is removed.
                        if (projeto.VisivelPara == (int)Enumerador.CRM.FluxoTrabalhoVisivelPara.Particular)
                        {
                            for (int i = _projeto.FluxoTrabalhoUsuario.Count - 1; i >= 0; i--)
                                if (projeto.FluxoTrabalhoUsuario.All(x => x.ID != _projeto.FluxoTrabalhoUsuario.ElementAt(i).ID))
                                    context.FluxoTrabalhoUsuario.Remove(_projeto.FluxoTrabalhoUsuario.ElementAt(i));

                            foreach (var item in projeto.FluxoTrabalhoUsuario)
                            {
                                var itemValue = item.ID == 0 ? new FluxoTrabalhoUsuario() : _projeto.FluxoTrabalhoUsuario.FirstOrDefault(x => x.ID == item.ID);

                                if (itemValue != null)
                                {
                                    itemValue.UsuarioID = item.UsuarioID;

                                    if (item.ID == 0)
                                        _projeto.FluxoTrabalhoUsuario.Add(itemValue);
                                }
                            }
                        }
                        else
                        {
                            for (int i = _projeto.FluxoTrabalhoUsuario.Count - 1; i >= 0; i--)
                                context.FluxoTrabalhoUsuario.Remove(_projeto.FluxoTrabalhoUsuario.ElementAt(i));
                        }
                        #endregion

                        context.SaveChanges(usuario);
                    }
                    // Reached only when no exception was thrown, on both the new and the edit
                    // path.
                    tran.Commit();

                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    tran.Dispose();
                }

            }
        }

    }
}
