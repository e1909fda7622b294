/*
 * Follows the same pattern for order-service statuses: a name-sorted id/name list for combo boxes,
 * limited to one company, and a save that checks permission and runs in one transaction.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Collections.Generic;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
	public class OrdemServicoStatusRepository : GenericRepository<OrdemServicoStatus>
	{
		public OrdemServicoStatusRepository(EntitiesContext context) : base(context) { }
		
		public List<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
		{
			// Filtering by EmpresaID keeps other companies' statuses out of the list; AsNoTracking
			// fits because the rows are only projected.
			return context.OrdemServicoStatus.AsNoTracking().Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID()
			{
				id = s.ID,
				nome = s.Nome
			}).OrderBy(o => o.nome).ToList();
		}
        /// <summary>
        /// The authorization lookup, the write and the transaction all use the same context, which
        /// owns the transaction.
        /// </summary>
        public void Salvar(OrdemServicoStatus status, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {                
                    AutorizacaoRepository repAutorizacao = new AutorizacaoRepository(context);

                    // Permission is checked before any write, so a denied user raises an exception
                    // and nothing is saved.
                    if (status.ID == 0)
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/OrdemServicoStatus/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        
                        this.Novo(status,usuario);
                    }
                    else
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/OrdemServicoStatus/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // An edit copies only Nome onto the row fetched by ID.
                        OrdemServicoStatus statusAlterar = this.ObterPorId(status.ID);

                        statusAlterar.Nome = status.Nome;
                       
                        context.SaveChanges(usuario);
                    }
                    
                    // Commit is reached only when nothing above threw. On failure the exception is
                    // rethrown and the transaction is disposed without being committed.
                    transaction.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }        
    }
}
