/*
 * Keeps GrupoTributacao records for one company. Reads return only rows whose EmpresaID matches
 * and whose Status is 0. Salvar checks the user's permission on a route string, then creates or
 * edits a row inside a database transaction. Excluir does not delete a row: it sets Status to 1
 * and writes an audit entry. Because the reads filter on Status == 0, a row passed through Excluir
 * disappears from both listings but stays in the table. Any failure in Salvar or Excluir is
 * rethrown as a plain Exception whose message comes from InnerException.Exception.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Fiscal
{
    public class GrupoTributacaoRepository : GenericRepository<Models.Fiscal.GrupoTributacao>
    {
        public GrupoTributacaoRepository(EntitiesContext context) : base(context) { }

        public IQueryable<Models.Fiscal.GrupoTributacao> ObterTodosAtivos(int empresaId)
        {
            // This returns a query, not a list: it runs only when the caller enumerates it, so the
            // context must still be open at that point.
            return context.GrupoTributacao.Where(w => w.EmpresaID == empresaId && w.Status == 0);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // Rows are projected to id/nome pairs and sorted by name; as with ObterTodosAtivos,
            // the query runs only when the caller enumerates the result.
            return context.GrupoTributacao.Where(w => w.EmpresaID == empresaId && w.Status == 0).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public void Salvar(Models.Fiscal.GrupoTributacao grupoTributacao, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizaoDB = new AutorizacaoRepository(context);

                    // An ID of 0 marks a new record, and any other value is treated as an edit of
                    // an existing row; each path is checked against its own permission route.
                    if (grupoTributacao.ID == 0)
                    {
                        if (!autorizaoDB.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/GrupoTributacao/Novo"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        Novo(grupoTributacao, usuario);
                    }
                    else
                    {
                        if (!autorizaoDB.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/GrupoTributacao/Editar"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        var empresaId = usuario.EmpresaID;
                        // The lookup also matches the user's EmpresaID, so an ID that belongs to
                        // another company gives null and raises the 'Registro não encontrado'
                        // error.
                        Models.Fiscal.GrupoTributacao objetoSalvar = context.GrupoTributacao.FirstOrDefault(x => x.ID == grupoTributacao.ID && x.EmpresaID == empresaId);
                        if (objetoSalvar == null)
                        {
                            throw new Exception("Registro não encontrado");
                        }
                        // On edit only Nome is copied, and every other field of the incoming
                        // object is ignored.
                        objetoSalvar.Nome = grupoTributacao.Nome;

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // When anything above throws, Commit is skipped, so the uncommitted
                    // transaction is rolled back when it is disposed.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public override void Excluir(Models.Fiscal.GrupoTributacao grupoTributacao, Usuario usuario)
        {
            try
            {
                // Setting Status to 1 is a soft delete: it takes the row out of the Status == 0
                // queries above.
                grupoTributacao.Status = 1;

                string rota = "Fiscal/GrupoTributacao";
                AuditoriaRepository auditoriaBD = new AuditoriaRepository(context);
                // The audit detail is a JSON-like string with an empty previous value and the
                // current Nome; for example, a Nome of 'ICMS' gives 'anterior': '' and 'atual':
                // 'ICMS'.
                Auditoria objeto = auditoriaBD.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Grupo de Tributação", rota, rota, grupoTributacao.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + grupoTributacao.Nome + "'}]", usuario);
                auditoriaBD.Salvar(objeto, usuario);

                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex, false));
            }
        }

        public object GetJson(List<Models.Fiscal.GrupoTributacao> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.GUID,
                i.EmpresaID,
                i.Nome
            });
        }
    }
}
