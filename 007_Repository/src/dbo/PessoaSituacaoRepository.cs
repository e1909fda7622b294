/*
 * Data access for PessoaSituacao records, built on the generic repository and its EntitiesContext.
 * It supplies a per-company id/name list for combo boxes and a client projection. Salvar runs
 * permission checks and the insert or update inside one database transaction, and commits only
 * after they all succeed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using Business.dbo;
using Dapper;
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Seguranca;
using ViewModels.Componente;

namespace Repository.dbo
{
    public class PessoaSituacaoRepository : GenericRepository<PessoaSituacao>
    {
        public PessoaSituacaoRepository(EntitiesContext context) : base(context)
        {

        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // AsNoTracking keeps these read-only rows out of the change tracker; the query is
            // deferred until the caller enumerates it.
            return context.PessoaSituacao.AsNoTracking().Where(x => x.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public void Salvar(PessoaSituacao pessoaSituacao, Usuario usuario)
        {
            // The transaction spans the permission lookup and the save. Commit is reached only
            // when nothing threw, so after a failure the transaction is disposed without a commit
            // and its work is rolled back.
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var repositoryAutorizacao = new Seguranca.AutorizacaoRepository(context);
                    if (pessoaSituacao.ID == 0)
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/PessoaSituacao/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        // New records take the user's EmpresaID whatever the incoming object held,
                        // so they always belong to the caller's company.
                        pessoaSituacao.EmpresaID = usuario.EmpresaID;
                        Novo(pessoaSituacao, usuario);
                    }
                    else
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/PessoaSituacao/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        var objetoExiste = ObterPorId(pessoaSituacao.ID);
                        // A missing row and a row from another company both fail with the same
                        // authorization message.
                        if (objetoExiste == null || objetoExiste.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        // Nome is the only field that changes on edit.
                        objetoExiste.Nome = pessoaSituacao.Nome;
                        context.SaveChanges(usuario);
                    }
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as a new Exception whose message is built from the
                    // original by InnerException.Exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Deferred projection over the given list, evaluated when the result is serialized; the
        /// dates are sent through the entity's preformatted properties.
        /// </summary>
        public object GetJson(List<PessoaSituacao> objetos)
        {
            return from i in objetos
                   select new
                   {
                       i.ID,
                       i.GUID,
                       i.Nome,
                       i.InclusaoFormatado,
                       i.EdicaoFormatado,
                   };
        }
    }
}
