/*
 * Lists and saves Prioridade records per company. Salvar runs inside a database transaction and
 * checks the insert or edit permission. It then either hands the model to Novo or copies the
 * editable fields onto the stored record and passes it to Editar. It commits only when no
 * exception occurs, and errors reach the caller instead of being turned into a result.
 */
using Models;
using Models.Crm;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Crm
{
    public class PrioridadeRepository : GenericRepository<Prioridade>
    {
        public PrioridadeRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns all of the company's priorities, with no active filter, as id/name pairs sorted
        /// by name; the query runs when enumerated.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            return context.Prioridade.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public void Salvar(Prioridade prioridade, Models.Seguranca.Usuario usuario)
        {
            using (var oTrans = context.Database.BeginTransaction())
            {
                try
                {
                    // A second repository on the same context performs Novo and Editar, so its
                    // changes fall inside this transaction.
                    var repositoy = new PrioridadeRepository(context);
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    if (prioridade.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/Prioridade/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        repositoy.Novo(prioridade, usuario);
                    }
                    else
                    {                        
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/Prioridade/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        // The lookup filters by company as well as by ID, so a record of another
                        // company is not found; then nothing is changed and the transaction still
                        // commits.
                        var entity = context.Prioridade.FirstOrDefault(x => x.ID == prioridade.ID && x.EmpresaID == usuario.EmpresaID);
                        if (entity != null)
                        {
                            entity.Cor = prioridade.Cor;
                            entity.Nome = prioridade.Nome;
                            entity.Edicao = DateTime.Now;
                            entity.Tipo = prioridade.Tipo;
                            entity.Tempo = prioridade.Tempo;
                            repositoy.Editar(entity, usuario);
                        }
                    }
                    // Commit is reached only if authorization and saving succeeded; otherwise the
                    // transaction is disposed without a commit and rolls back.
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
