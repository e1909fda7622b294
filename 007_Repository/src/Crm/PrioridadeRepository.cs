using Models;
using Models.Crm;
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
                    var repositoy = new PrioridadeRepository(context);
                    if (prioridade.ID == 0)
                    {
                        repositoy.Novo(prioridade, usuario);
                    }
                    else
                    {                        
                        var entity = repositoy.ObterPorId(prioridade.ID);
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
