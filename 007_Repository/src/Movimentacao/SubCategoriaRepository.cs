/*
 * Persists and looks up SubCategoria records scoped by company and, unlike similar repositories,
 * only counts rows whose Status is 0 in reads and in code numbering. Salvar validates the name,
 * generates a code, maps a CategoriaID of 0 to null, checks permission and code uniqueness, and
 * then inserts or updates. Excluir does not remove the row: it changes Status and writes an audit
 * entry, which keeps the row out of every Status-0 query here. Each method that reads or writes
 * works on the shared EntitiesContext passed to the constructor.
 */
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Dynamic;
using System.Data.Entity;
using Infra.Resource;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    public class SubCategoriaRepository : GenericRepository<SubCategoria>
    {
        public SubCategoriaRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns the next code as a string, already converted, so Salvar can assign it directly.
        /// </summary>
        public string ObterProximoCodigo(int empresaId)
        {
            try
            {
                // Only live rows count, so the next code can repeat the code of a deactivated row,
                // e.g. live "1","2" and inactive "3" give "3". A non-numeric code counts as 0.
                var codigo = ObterTodos().Any(x => x.EmpresaID == empresaId && x.Status == 0) ? ObterTodos().Where(x => x.EmpresaID == empresaId && x.Status == 0).ToList().Max(x => { int n; return int.TryParse(x.Codigo, out n) ? n : 0; }) : 0;
                return (Convert.ToInt32(codigo + 1)).ToString();
            }
            catch (Exception ex)
            {
                // Failure is raised to the caller, so no empty code is stored.
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// This overload of ObterTodos takes a company ID and returns a materialized list limited
        /// to rows whose Status is 0.
        /// </summary>
        public List<SubCategoria> ObterTodos(int empresaId)
        {
            return context.SubCategoria.Where(w => w.EmpresaID == empresaId && w.Status == 0).ToList();
        }

        /// <summary>
        /// A code held by a row whose Status is not 0 is not found here.
        /// </summary>
        public SubCategoria ObterPorCodigo(int empresaId, string codigo)
        {
            return context.SubCategoria.FirstOrDefault(f => f.EmpresaID == empresaId && f.Codigo == codigo && f.Status == 0);
        }

        public SubCategoria ObterPorNome(int empresaId, string nome)
        {
            // The name is compared without regard to case, and only among rows whose Status is 0.
            return context.SubCategoria.FirstOrDefault(f => f.EmpresaID == empresaId && f.Nome.ToLower() == nome.ToLower() && f.Status == 0);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // id2 carries the parent category, with 0 standing in when there is none. For example,
            // CategoriaID 5 gives id2 = 5, and a null CategoriaID gives 0.
            return context.SubCategoria
                .Where(w => w.EmpresaID == empresaId && w.Status == 0)
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome,
                    id2 = (!(s.CategoriaID == null || s.CategoriaID == (int?)null) ? (long)s.CategoriaID : 0)
                })
                .OrderBy(o => o.nome);
        }

        public string Salvar(SubCategoria subCategoria, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Name validation returns a message before anything is written. For example, a
                    // name of 81 characters is rejected.
                    if (string.IsNullOrEmpty(subCategoria.Nome)) return "Campo Nome Obrigatório";
                    if (subCategoria.Nome.Length > 80) return "Limite do campo Nome é 80 caracteres";

                    //GERA O CODIGO AUTOMATICO
                    if (string.IsNullOrEmpty(subCategoria.Codigo))  subCategoria.Codigo = this.ObterProximoCodigo(usuario.EmpresaID);
                    // A CategoriaID of 0 from the form is stored as null, so the foreign key is
                    // left empty rather than pointing at a category with ID 0.
                    if (subCategoria.CategoriaID == 0)              subCategoria.CategoriaID = null;

                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    if (subCategoria.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/SubCategoria/Novo", "")) return "Atenção: Você não tem autorização para esta ação";

                        // ExisteCodigo is a base-class check that receives the code, the GUID and
                        // the company. It is not tied to the Status filter used in this class.
                        if (this.ExisteCodigo(subCategoria.Codigo, subCategoria.GUID, usuario.EmpresaID)) return "Já existe código cadastrado";

                        this.Novo(subCategoria, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/SubCategoria/Editar", "")) return "Atenção: Você não tem autorização para esta ação";

                        var model = this.ObterPorId(subCategoria.ID);

                        // A missing row and a row from another company both produce the same
                        // message.
                        if (model == null || model.EmpresaID != usuario.EmpresaID) return "Registro não encontrado";
                        
                        if (model.Codigo != subCategoria.Codigo && this.ExisteCodigo(subCategoria.Codigo, subCategoria.GUID, usuario.EmpresaID)) return "Já existe código cadastrado";

                        model.Codigo = subCategoria.Codigo;
                        model.Nome = subCategoria.Nome;
                        // On edit, the category is updated along with Codigo and Nome, so a
                        // category can be cleared by sending 0.
                        model.CategoriaID = subCategoria.CategoriaID;

                        // The edit is written through SaveChanges(usuario), and the commit below
                        // finishes the transaction.
                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                    return "";
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Overrides the base delete with a logical delete: the row stays in the table with a
        /// changed Status.
        /// </summary>
        public override void Excluir(SubCategoria model, Usuario usuario)
        {
            try
            {
                // After this Status change the row no longer matches the Status-0 filters above,
                // so it disappears from lookups, combo boxes and code numbering.
                model.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;

                const string controller = "Movimentacao/SubCategoria";
                var auditoriaRepository = new AuditoriaRepository(context);
                // The audit detail is a hand-built JSON-like string that records the name as the
                // current value, with an empty previous value.
                var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Sub-Categoria", controller, controller, model.ID.ToString(),
                    "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]",
                    usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                // The audit entry and the Status change are written with SaveChangesBasic rather
                // than SaveChanges(usuario), and no transaction is opened here.
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// The category is exposed by its GUID string, or as an empty string when the navigation
        /// property is null.
        /// </summary>
        public object GetJson(List<SubCategoria> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Codigo,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.Nome,
                i.Status,
                Categoria = i.Categoria != null ? i.Categoria.GUID.ToString() : "",
            });
        }
    }
}
