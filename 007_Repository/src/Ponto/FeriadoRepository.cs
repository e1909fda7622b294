/*
 * Reads and writes one company's holidays. A month query filters that company's holidays to the
 * month's range. Salvar inserts or edits one holiday behind a permission check. SalvarLote
 * bulk-inserts imported dates inside a database transaction and skips dates the company already
 * has. Every failure is rethrown as a new Exception whose message comes from
 * InnerException.Exception, so callers only see that message.
 */
using Infra.Resource;
using Models;
using Models.Ponto;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using ViewModels.Integration;

namespace Repository.Ponto
{
    public class FeriadoRepository : GenericRepository<Feriado>
    {
        public FeriadoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// The range runs from the first to the last day of the month of competencia, with both
        /// ends included, so any day inside that month matches; for example, competencia 2024-03-15
        /// gives 2024-03-01 to 2024-03-31.
        /// </summary>
        public List<Feriado> GetFeriadosPorCompetencia(DateTime competencia, int empresaID)
        {
            DateTime dataInicio = Infra.Resource.Data.ObterPrimeiroDiaMes(competencia);
            DateTime dataFim = Infra.Resource.Data.ObterUltimoDiaMes(competencia);

            return ObterTodos(empresaID, false).Where(x => dataInicio.CompareTo(x.Data) <= 0 && dataFim.CompareTo(x.Data) >= 0).ToList();
        }

        public void Salvar(Feriado model, Usuario usuario)
        {
            try
            {
                AutorizacaoRepository autServ = new AutorizacaoRepository(context);
                // An ID of 0 marks a new record, and the permission path checked depends on this
                // branch.
                if (model.ID == 0)
                {
                    if (!autServ.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Feriado/Novo", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // The company comes from the logged-in user, so any EmpresaID sent in the
                    // model is overwritten before Novo runs.
                    model.EmpresaID = usuario.EmpresaID;
                    Novo(model, usuario);
                }
                else
                {
                    if (!autServ.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Feriado/Editar", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // Filtering by the user's company means an ID from another company finds
                    // nothing and gets the same refusal message as a missing permission.
                    Feriado obj = context.Feriado.FirstOrDefault(f => f.ID == model.ID && f.EmpresaID == usuario.EmpresaID);
                    if (obj == null)
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    // Only Nome and Data are copied onto the tracked entity; all other fields of
                    // model are ignored on edit.
                    obj.Nome = model.Nome;
                    obj.Data = model.Data;

                    context.SaveChanges(usuario);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex, false));
            }
        }

        public void SalvarLote(List<FeriadoViewModel> lista, Usuario usuario)
        {
            using (var dbTransaction = context.Database.BeginTransaction())
            {
                try
                {

                    AutorizacaoRepository autServ = new AutorizacaoRepository(context);
                    // Only the insert permission is checked, because this method never edits
                    // existing rows.
                    if (!autServ.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Feriado/Novo", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // The company's holidays are loaded once and then compared in memory for each
                    // item.
                    var feriados = context.Feriado.Where(w => w.EmpresaID == usuario.EmpresaID).ToList();

                    foreach (FeriadoViewModel item in lista)
                    {
                        // Duplicates are matched on the date part only. Items added during this
                        // loop are not put into feriados, so two list items with the same date are
                        // both inserted.
                        if (feriados.FirstOrDefault(f => f.Data.Date == item.Data.Date) == null)
                        {
                            Feriado obj = new Feriado();
                            obj.Inclusao = DateTime.Now;
                            obj.Edicao = DateTime.Now;
                            obj.GUID = Guid.NewGuid();
                            obj.EmpresaID = usuario.EmpresaID;
                            obj.Data = item.Data;
                            obj.Nome = item.name;
                            context.Feriado.Add(obj);
                        }
                    }
                    // Nothing is committed unless SaveChangesBasic succeeds; an exception skips
                    // Commit, and disposing an uncommitted EF transaction rolls it back.
                    context.SaveChangesBasic();
                    dbTransaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    dbTransaction.Dispose();
                }
            }
        }


    }
}
