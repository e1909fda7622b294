/*
 * Stores order-service priorities for each company. It lists them as id/name pairs for a combo
 * box, and it saves one inside a database transaction after checking the user's permission group
 * against a route-style action key.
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
	public class OrdemServicoPrioridadeRepository : GenericRepository<OrdemServicoPrioridade>
	{
		public OrdemServicoPrioridadeRepository(EntitiesContext context) : base(context) { }
		
		/// <summary>
		/// Reads only the given company's rows, without tracking, and sorts them by name; a company
		/// with no rows gives an empty list.
		/// </summary>
		public List<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
		{
			return context.OrdemServicoPrioridade.AsNoTracking().Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID()
			{
				id = s.ID,
				nome = s.Nome
			}).OrderBy(o => o.nome).ToList();
		}
        public void Salvar(OrdemServicoPrioridade prioridade, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {                
                    AutorizacaoRepository repAutorizacao = new AutorizacaoRepository(context);

                    // An ID of 0 marks a new record, which is checked against the Novo key; any
                    // other ID is an edit, checked against the Editar key.
                    if (prioridade.ID == 0)
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/OrdemServicoPrioridade/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        
                        this.Novo(prioridade,usuario);
                    }
                    else
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/OrdemServicoPrioridade/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Only Nome is copied onto the stored row, and other values on the passed
                        // object are ignored. The change reaches the database only if ObterPorId
                        // returns an entity tracked by this context.
                        OrdemServicoPrioridade prioridadeAlterar = this.ObterPorId(prioridade.ID);

                        prioridadeAlterar.Nome = prioridade.Nome;
                       
                        context.SaveChanges(usuario);
                    }
                    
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
