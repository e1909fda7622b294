/*
 * Reads and saves a company's contract groups. Saving runs in one database transaction, checks the
 * user's permission for the create or edit route, and keeps group codes unique within the user's
 * company before writing through the shared context.
 */
using Models.Contratos;
using Models.Seguranca;
using ViewModels.Componente;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Repository.Contratos
{
    public class ContratoGrupoRepository : GenericRepository<Models.Contratos.ContratoGrupo>
    {
        public ContratoGrupoRepository(Models.EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// The query is deferred and runs when enumerated, so the context must still be alive;
        /// results are ordered by name.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId)
        {
            return context.ContratoGrupo.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public void Salvar(ContratoGrupo contratogrupo, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // ID zero selects the creation branch and its permission route; any other ID
                    // is an edit.
                    if (contratogrupo.ID == 0)
                    {
                        AutorizacaoRepository autorizao = new AutorizacaoRepository(context);
                        if (!autorizao.Autorizar(usuario.GrupoPermissaoID, "/Contratos/ContratoGrupo/Novo"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        } // Fim da validação de autorização

                        if (string.IsNullOrEmpty(contratogrupo.Codigo)) { throw new Exception("informe o código que representa este grupo"); }

                        // Code presence and uniqueness are checked here, on creation, before Novo
                        // adds the group.
                        if (ExisteCodigo(contratogrupo.Codigo, contratogrupo.GUID, usuario.EmpresaID)) { throw new Exception("Já existe código cadastrado"); }

                        Novo(contratogrupo, usuario);

                        context.SaveChanges(usuario);
                    }
                    else
                    {
                        AutorizacaoRepository autorizao = new AutorizacaoRepository(context);
                        if (!autorizao.Autorizar(usuario.GrupoPermissaoID, "/Contratos/ContratoGrupo/Editar"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        } // Fim da validação de autorização

                        var entity = ObterPorId(contratogrupo.ID);
                        // A group of another company is reported as not found, confining edits to
                        // the user's company.
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID) { throw new Exception("Grupo de contrato não encontrado"); }
                        // Uniqueness is rechecked only when the code changes, so an unchanged code
                        // never collides with itself.
                        if (entity.Codigo != contratogrupo.Codigo && ExisteCodigo(contratogrupo.Codigo, contratogrupo.GUID, usuario.EmpresaID)) { throw new Exception("Já existe código cadastrado"); }
                        entity.Codigo = contratogrupo.Codigo;
                        entity.Nome = contratogrupo.Nome;
                        entity.Edicao = DateTime.Now;

                        context.SaveChanges(usuario);
                    }

                    // An exception skips Commit, so the transaction is disposed uncommitted and
                    // rolled back before the error reaches the caller.
                    transaction.Commit();
                } catch (Exception) {
                    throw;
                } finally {
                    transaction.Dispose();
                }
            }
        }
    }
}
