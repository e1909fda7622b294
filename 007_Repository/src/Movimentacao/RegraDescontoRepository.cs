/*
 * Manages discount rules (RegraDesconto) and their five child sets: categories, establishments,
 * items, people and value tables, each scoped to the user's EmpresaID. Salvar validates the model
 * through RegraDescontoBusiness and checks route permission. It then either inserts the rule or
 * loads the stored one and synchronises each child set by ID, all inside a transaction, and it
 * reports failures through a GenericSimpleResult instead of throwing. Excluir performs a soft
 * delete by status and writes an audit record. GetJson and GetRegraDesconto read rules back, one
 * as a GUID-keyed projection and one as a filter where an empty child set matches anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Infra.Resource;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Movimentacao;
using System.Data.Entity;

namespace Repository.Movimentacao
{
    public class RegraDescontoRepository : GenericRepository<RegraDesconto>
    {
        public RegraDescontoRepository(Models.EntitiesContext context) : base(context) { }


        /// <summary>
        /// The query is deferred and untracked, so the rules it yields can be read or serialised
        /// without the context tracking them. Only the company's rules with Normal status are
        /// included, which hides the ones Excluir marked as deleted.
        /// </summary>
        public IQueryable<RegraDesconto> ObterTodosDetachado(int empresaId)
        {
            return context.RegraDesconto
                .AsNoTracking()
                .Where(w => w.EmpresaID == empresaId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal);
        }

        /// <summary>
        /// Returns a result instead of throwing: Success is set to true only after Commit, and
        /// Message carries either the validation text or the text of a caught exception.
        /// </summary>
        public GenericSimpleResult Salvar(RegraDesconto model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                   
                    // Validation runs before any permission check or write. On failure the early
                    // return still passes through finally and the using block, so the open
                    // transaction is disposed without committing.
                    var resultValidacao = Business.Movimentacao.RegraDescontoBusiness.Validacao(model);
                    if (!resultValidacao.Success)
                    {
                        result.Message = resultValidacao.Message;
                        return result;
                    }

                    if (model.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/RegraDesconto/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The company always comes from the logged-in user, whatever EmpresaID the
                        // submitted model carries.
                        model.EmpresaID = usuario.EmpresaID;
                        context.RegraDesconto.Add(model);
                        context.SaveChangesBasic();                    
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/RegraDesconto/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The stored row's EmpresaID is checked, not the model's, so an ID
                        // belonging to another company is rejected with the same authorization
                        // message as a missing row.
                        RegraDesconto entity = ObterPorId(model.ID);
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        entity.Nome = model.Nome;

                        #region RegraDescricaoCategoria
                        // Stored categories whose ID is not in the submitted list are deleted.
                        // Example: stored 4 and 9, submitted 9 and a new 0; row 4 is removed, 9 is
                        // kept and a new row is added below. The backward walk keeps removals from
                        // shifting elements not yet visited.
                        for (int i = entity.RegraDescontoCategoria.Count - 1; i >= 0; i--)
                        {
                            if (!model.RegraDescontoCategoria.Any(x => x.ID == entity.RegraDescontoCategoria.ElementAt(i).ID))
                            {
                                context.RegraDescontoCategoria.Remove(entity.RegraDescontoCategoria.ElementAt(i));
                            }
                        }
                        foreach (var regraDescontoCategoria in model.RegraDescontoCategoria)
                        {
                            // ID 0 creates a new child, and a known ID updates the matching stored
                            // child. A nonzero ID not found in this rule gives null and is
                            // ignored.
                            var m_regraDescontoCategoria = regraDescontoCategoria.ID == 0 ? new RegraDescontoCategoria() : entity.RegraDescontoCategoria.FirstOrDefault(x => x.ID == regraDescontoCategoria.ID);
                            if (m_regraDescontoCategoria != null)
                            {
                                m_regraDescontoCategoria.RegraDescontoID = entity.ID;
                                m_regraDescontoCategoria.CategoriaID = regraDescontoCategoria.CategoriaID;
                                // Only new children get a fresh GUID and both timestamps; existing
                                // children keep their GUID and Inclusao, and their Edicao is not
                                // touched here.
                                if (regraDescontoCategoria.ID == 0)
                                {
                                    m_regraDescontoCategoria.GUID = Guid.NewGuid();
                                    m_regraDescontoCategoria.Inclusao = DateTime.Now;
                                    m_regraDescontoCategoria.Edicao = DateTime.Now;
                                    entity.RegraDescontoCategoria.Add(m_regraDescontoCategoria);
                                }
                            }
                        }
                        #endregion

                        #region RegraDescricaoEstabelecimento
                        // The same delete, update and add synchronisation is repeated for
                        // establishments, keyed on EstabelecimentoID.
                        for (int i = entity.RegraDescontoEstabelecimento.Count - 1; i >= 0; i--)
                        {
                            if (!model.RegraDescontoEstabelecimento.Any(x => x.ID == entity.RegraDescontoEstabelecimento.ElementAt(i).ID))
                            {
                                context.RegraDescontoEstabelecimento.Remove(entity.RegraDescontoEstabelecimento.ElementAt(i));
                            }
                        }
                        foreach (var regraDescontoEstabelecimento in model.RegraDescontoEstabelecimento)
                        {
                            var m_regraDescontoEstabelecimento = regraDescontoEstabelecimento.ID == 0 ? new RegraDescontoEstabelecimento() : entity.RegraDescontoEstabelecimento.FirstOrDefault(x => x.ID == regraDescontoEstabelecimento.ID);
                            if (m_regraDescontoEstabelecimento != null)
                            {
                                m_regraDescontoEstabelecimento.RegraDescontoID = entity.ID;
                                m_regraDescontoEstabelecimento.EstabelecimentoID = regraDescontoEstabelecimento.EstabelecimentoID;
                                if (regraDescontoEstabelecimento.ID == 0)
                                {
                                    m_regraDescontoEstabelecimento.GUID = Guid.NewGuid();
                                    m_regraDescontoEstabelecimento.Inclusao = DateTime.Now;
                                    m_regraDescontoEstabelecimento.Edicao = DateTime.Now;
                                    entity.RegraDescontoEstabelecimento.Add(m_regraDescontoEstabelecimento);
                                }
                            }
                        }
                        #endregion

                        #region RegraDescontoItem
                        // Items follow the same pattern; ItemID is the only field copied onto
                        // existing rows.
                        for (int i = entity.RegraDescontoItem.Count - 1; i >= 0; i--)
                        {
                            if (!model.RegraDescontoItem.Any(x => x.ID == entity.RegraDescontoItem.ElementAt(i).ID))
                            {
                                context.RegraDescontoItem.Remove(entity.RegraDescontoItem.ElementAt(i));
                            }
                        }
                        foreach (var regraDescontoItem in model.RegraDescontoItem)
                        {
                            var m_regraDescontoItem = regraDescontoItem.ID == 0 ? new RegraDescontoItem() : entity.RegraDescontoItem.FirstOrDefault(x => x.ID == regraDescontoItem.ID);
                            if (m_regraDescontoItem != null)
                            {
                                m_regraDescontoItem.RegraDescontoID = entity.ID;
                                m_regraDescontoItem.ItemID = regraDescontoItem.ItemID;

                                if (regraDescontoItem.ID == 0)
                                {
                                    m_regraDescontoItem.GUID = Guid.NewGuid();
                                    m_regraDescontoItem.Inclusao = DateTime.Now;
                                    m_regraDescontoItem.Edicao = DateTime.Now;
                                    entity.RegraDescontoItem.Add(m_regraDescontoItem);
                                }
                            }
                        }
                        #endregion

                        #region RegraDescontoColaborador
                        // People are synchronised the same way, copying PessoaID.
                        for (int i = entity.RegraDescontoColaborador.Count - 1; i >= 0; i--)
                        {
                            if (!model.RegraDescontoColaborador.Any(x => x.ID == entity.RegraDescontoColaborador.ElementAt(i).ID))
                            {
                                context.RegraDescontoColaborador.Remove(entity.RegraDescontoColaborador.ElementAt(i));
                            }
                        }
                        foreach (var regraDescontoColaborador in model.RegraDescontoColaborador)
                        {
                            var m_regraDescontoColaborador = regraDescontoColaborador.ID == 0 ? new RegraDescontoColaborador() : entity.RegraDescontoColaborador.FirstOrDefault(x => x.ID == regraDescontoColaborador.ID);
                            if (m_regraDescontoColaborador != null)
                            {
                                m_regraDescontoColaborador.RegraDescontoID = entity.ID;
                                m_regraDescontoColaborador.PessoaID = regraDescontoColaborador.PessoaID;

                                if (regraDescontoColaborador.ID == 0)
                                {
                                    m_regraDescontoColaborador.GUID = Guid.NewGuid();
                                    m_regraDescontoColaborador.Inclusao = DateTime.Now;
                                    m_regraDescontoColaborador.Edicao = DateTime.Now;
                                    entity.RegraDescontoColaborador.Add(m_regraDescontoColaborador);
                                }
                            }
                        }
                        #endregion

                        #region RegraDescontoTabela
                        // Value-table rows are synchronised by ID, but existing rows also have De,
                        // Ate, Tipo, Valor and MovimentoTipo overwritten, so edited ranges and
                        // values take effect.
                        for (int i = entity.RegraDescontoTabela.Count - 1; i >= 0; i--)
                        {
                            if (!model.RegraDescontoTabela.Any(x => x.ID == entity.RegraDescontoTabela.ElementAt(i).ID))
                            {
                                context.RegraDescontoTabela.Remove(entity.RegraDescontoTabela.ElementAt(i));
                            }
                        }
                        foreach (var regraDescontoTabela in model.RegraDescontoTabela)
                        {
                            var m_regraDescontoTabela = regraDescontoTabela.ID == 0 ? new RegraDescontoTabela() : entity.RegraDescontoTabela.FirstOrDefault(x => x.ID == regraDescontoTabela.ID);
                            if (m_regraDescontoTabela != null)
                            {
                                m_regraDescontoTabela.RegraDescontoID = entity.ID;                                
                                m_regraDescontoTabela.Ate = regraDescontoTabela.Ate;
                                m_regraDescontoTabela.De = regraDescontoTabela.De;
                                m_regraDescontoTabela.Tipo = regraDescontoTabela.Tipo;
                                m_regraDescontoTabela.Valor = regraDescontoTabela.Valor;
                                m_regraDescontoTabela.MovimentoTipo = regraDescontoTabela.MovimentoTipo;

                                if (regraDescontoTabela.ID == 0)
                                {
                                    m_regraDescontoTabela.GUID = Guid.NewGuid();
                                    m_regraDescontoTabela.Inclusao = DateTime.Now;
                                    m_regraDescontoTabela.Edicao = DateTime.Now;
                                    entity.RegraDescontoTabela.Add(m_regraDescontoTabela);
                                }
                            }
                        }
                        #endregion

                        // One save covers the new Nome and all five child sets, so they are
                        // written together inside the transaction.
                        context.SaveChangesBasic();
                    }

                    // Both the insert and the edit branches reach this commit; nothing is
                    // committed if any earlier step threw.
                    dbContextTransaction.Commit();

                    result.Success = true;

                }
                catch (Exception ex)
                {
                    // The exception is turned into a message and not rethrown, so callers must
                    // check Success. The transaction is disposed in finally without a commit.
                    result.Message = Infra.Resource.InnerException.Exception(ex);
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }

            }
            return result;
        }

        /// <summary>
        /// Overrides the inherited delete with a soft delete: the row stays and only its status
        /// changes. Unlike Salvar, failures are rethrown as exceptions.
        /// </summary>
        public override void Excluir(RegraDesconto model, Usuario usuario)
        {
            try
            {         
                // The model's own EmpresaID is compared with the user's, so a rule from another
                // company is refused before any change.
                if (model.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Atenção: Você não tem autorização para esta ação");
                }

                // Marking the rule Excluido removes it from ObterTodosDetachado and
                // GetRegraDesconto, since both select only Normal rules.
                model.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;

                var auditoriaRepository = new AuditoriaRepository(context);
                // The audit entry records an Exclusao with the rule ID as key and a JSON-like
                // change list, with an empty previous value and the rule's Nome as the current
                // value.
                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Regra Desconto", "Movimentacao/RegraDesconto", "Movimentacao/RegraDesconto", model.ID.ToString(),
                    "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]",
                    usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                // This save happens after the audit repository's own Salvar, so the status change
                // is written at this point.
                context.SaveChangesBasic();

            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }


        /// <summary>
        /// Projects rules into anonymous objects that refer to parents and related rows by GUID
        /// instead of numeric ID. Select is deferred, so the navigation properties are read only
        /// when the result is enumerated or serialised.
        /// </summary>
        public object GetJson(List<RegraDesconto> objetos)
        {
            // Item and Pessoa may be null and then yield an empty string instead of a GUID, while
            // Categoria, Estabelecimento and RegraDesconto are read directly.
            return objetos.Select(i => new
            {
                Id = i.ID,
                Guid = i.GUID,
                EmpresaId = i.EmpresaID,
                Nome = i.Nome,
                Status = i.Status,
                RegraDescontoCategoria = i.RegraDescontoCategoria.Select(x => new
                {
                    Guid = x.GUID,
                    RegraDescontoGuid = x.RegraDesconto.GUID,
                    CategoriaGuid = x.Categoria.GUID
                }),
                RegraDescontoEstabelecimento = i.RegraDescontoEstabelecimento.Select(x => new
                {
                    Guid = x.GUID,
                    RegraDescontoGuid = x.RegraDesconto.GUID,
                    EstabelecimentoGuid = x.Estabelecimento.GUID,

                }),
                RegraDescontoItem = i.RegraDescontoItem.Select(x => new
                {
                    Guid = x.GUID,
                    RegraDescontoGuid = x.RegraDesconto.GUID,
                    ItemGuid = x.Item == null ? "" : x.Item.GUID.ToString(),

                }),
                RegraDescontoColaborador = i.RegraDescontoColaborador.Select(x => new
                {
                    Guid = x.GUID,
                    RegraDescontoGuid = x.RegraDesconto.GUID,
                    PessoaGuid = x.Pessoa == null ? "" : x.Pessoa.GUID.ToString(),

                }),
                RegraDescontoTabela = i.RegraDescontoTabela.Select(x => new
                {
                    Guid = x.GUID,
                    RegraDescontoGuid = x.RegraDesconto.GUID,
                    De = x.De,
                    Ate = x.Ate,
                    Valor = x.Valor,
                    Tipo = x.Tipo,
                    MovimentoTipo = x.MovimentoTipo,

                })
            });
        }

        /// <summary>
        /// Finds the company's Normal rules that apply to one item, establishment, category and
        /// collaborator. For each child set, an empty set acts as a wildcard, and a set with
        /// entries must contain the given ID.
        /// </summary>
        public List<RegraDesconto> GetRegraDesconto(ParametroRegraDescontoViewModel parametro)
        {
            // Example: a rule with no items, establishment {3}, no categories and no people
            // matches any item only when EstabelecimentoID is 3. ToList runs the query at once and
            // returns tracked entities.
            return context.RegraDesconto.Where(x => x.Status == (byte)Enumerador.Geral.StatusCadastro.Normal &&
            x.EmpresaID == parametro.EmpresaID && 
            (!x.RegraDescontoItem.Any() || x.RegraDescontoItem.Any(e => e.ItemID == parametro.ItemID)) && 
            (!x.RegraDescontoEstabelecimento.Any() || x.RegraDescontoEstabelecimento.Any(e => e.EstabelecimentoID == parametro.EstabelecimentoID)) && 
            (!x.RegraDescontoCategoria.Any() || x.RegraDescontoCategoria.Any(e => e.CategoriaID == parametro.CategoriaID)) && 
            (!x.RegraDescontoColaborador.Any() || x.RegraDescontoColaborador.Any(e => e.PessoaID == parametro.ColaboradorID))          
            ).ToList();
        }
    }
}
