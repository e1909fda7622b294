/*
 * Lists and saves CRM segments on the shared EntitiesContext. The combo list is scoped to one
 * company, and inserts and edits are guarded by permission paths checked through
 * AutorizacaoRepository inside a single transaction.
 */
using Models;
using Models.Crm;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Crm
{
    public class SegmentoRepository : GenericRepository<Segmento>
    {
        public SegmentoRepository(EntitiesContext context) : base(context)
        {
        }

        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId)
        {
            // Returns a deferred query that runs only when the caller enumerates it, limited to
            // the given company and ordered by name.
            return context.Segmento.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public void Salvar(Segmento segmento, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
                try
                {
                    var repAutorizacao = new AutorizacaoRepository(context);

                    if (segmento.ID == 0)
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/Segmento/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(segmento, usuario);
                    }
                    else
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/Segmento/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // On edit only Nome is copied onto the stored row; every other field keeps
                        // its stored value.
                        var entity = this.ObterPorId(segmento.ID);
                        entity.Nome = segmento.Nome;

                        context.SaveChanges(usuario);
                    }
                    
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The bare throw keeps the original stack, and the finally block disposes the
                    // uncommitted transaction, which rolls it back.
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
        }
    }
}
