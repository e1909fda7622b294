/*
 * Reads and saves Grade records and their GradeItem children through the shared EntitiesContext.
 * Salvar runs inside a database transaction and checks the user's permission for the create or
 * edit path. It then either calls Novo or merges the incoming items into the stored entity. The
 * other methods build combo-box entries, JSON-ready projections and single-item lookups.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    public class GradeRepository : GenericRepository<Grade>
    {
        public GradeRepository(EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Filters by company and sorts by name; the query is deferred, so it runs only when the
        /// caller enumerates it.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterComboBox(int empresaId)
        {
            return context.Grade.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome);
        }

        public void Salvar(Grade grade, Usuario usuario)
        {
            using (var db = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepositorio = new AutorizacaoRepository(context);

                    // An ID of zero marks a new grade; any other value is treated as an existing
                    // record and needs the edit permission instead.
                    if (grade.ID == 0)
                    {
                        if (!autorizacaoRepositorio.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Grade/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        Novo(grade, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepositorio.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Grade/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        var entity = ObterPorId(grade.ID);

                        entity.Nome = grade.Nome;

                        // Stored items missing from the incoming list get an Excluido status
                        // instead of being removed; e.g. stored items 1, 2, 3 with incoming 2 and
                        // a new 0 leave 1 and 3 marked Excluido.
                        for (int i = entity.GradeItem.Count - 1; i >= 0; i--)
                        {
                            if (grade.GradeItem.All(x => x.ID != entity.GradeItem.ElementAt(i).ID))
                            {
                                entity.GradeItem.ElementAt(i).Status = (int)Enumerador.Geral.StatusCadastro.Excluido;
                            }
                        }


                        foreach (var item in grade.GradeItem)
                        {
                            // Items with ID 0 are created; a nonzero incoming ID that matches no
                            // stored item yields null and is skipped.
                            var gradeItem = (item.ID == 0 ? new GradeItem() : entity.GradeItem.FirstOrDefault(x => x.ID == item.ID));

                            if (gradeItem != null)
                            {
                                gradeItem.GradeID = entity.ID;
                                gradeItem.Tipo = item.Tipo;
                                gradeItem.Nome = item.Nome;
                                gradeItem.Sequencia = item.Sequencia;

                                if (item.ID == 0)
                                {
                                    entity.GradeItem.Add(gradeItem);
                                }
                            }
                        }

                        // Only the edit branch calls SaveChanges in this method.
                        context.SaveChanges(usuario);
                    }

                    db.Commit();
                }
                catch (Exception ex)
                {
                    // Every failure, the permission checks included, is rethrown as a plain
                    // Exception, so the caller never sees the original exception type.
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    db.Dispose();
                }
            }
        }

        /// <summary>
        /// Items marked Excluido are not filtered out; their Status is passed along.
        /// </summary>
        public object GetJson(List<Grade> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.Nome,
                GradeItens = i.GradeItem.Select(x => new { x.ID, x.GUID, x.Nome, x.Sequencia, x.Tipo, x.Status })
            });
        }

        public GradeItem ObterItem(long id)
        {
            // Returns null when no item has that ID.
            return context.GradeItem.FirstOrDefault(f => f.ID == id);
        }
    }
}
