/*
 * Persists and looks up Secao records, each scoped to a company through EmpresaID. Salvar is the
 * write path: it validates the name, fills in an automatic code from ObterProximoCodigo, checks
 * permission for create or edit, checks that the code is unique, and then either inserts through
 * Novo or copies fields onto the stored row. Validation and permission failures come back as
 * message strings, and success comes back as an empty string. The lookup and combo-box methods
 * filter by company only, so every stored row of that company is included.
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
    public class SecaoRepository : GenericRepository<Secao>
    {
        public SecaoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Computes the next automatic code by reading every code of the company as a number and
        /// adding one. For example, codes "1", "4" and "7" give 8, and a company with no rows gives
        /// 1.
        /// </summary>
        public int ObterProximoCodigo(int empresaId)
        {
            try
            {
                // Max runs in memory after ToList because Convert.ToInt32 on a string column
                // cannot be queried in the database. A null code converts to 0, and a non-numeric
                // code throws, which the catch below turns into 1.
                var codigo = ObterTodos().Any(x => x.EmpresaID == empresaId) ? ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => Convert.ToInt32(x.Codigo)) : 0;
                return Convert.ToInt32(codigo + 1);
            }
            catch (Exception)
            {
                return 1;
            }
        }

        public Secao ObterPorCodigo(int empresaId, string codigo)
        {
            return context.Secao.FirstOrDefault(f => f.EmpresaID == empresaId && f.Codigo == codigo);
        }

        public Secao ObterPorNome(int empresaId, string nome)
        {
            // The name match ignores case because both sides are lowered before they are compared.
            return context.Secao.FirstOrDefault(f => f.EmpresaID == empresaId && f.Nome.ToLower() == nome.ToLower());
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // The query stays deferred and unsorted until it is enumerated, and the ordering is by
            // the display name.
            return context.Secao.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public string Salvar(Secao secao, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The name checks run before any code is generated or permission is checked,
                    // so an invalid name never uses up a code.
                    if (string.IsNullOrEmpty(secao.Nome)) return "Campo Nome Obrigatório";
                    if (secao.Nome.Length > 80) return "Limite do campo Nome é 80 caracteres";

                    //GERA O CODIGO AUTOMATICO
                    if (string.IsNullOrEmpty(secao.Codigo))  secao.Codigo = this.ObterProximoCodigo(usuario.EmpresaID).ToString();

                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    // An ID of 0 marks a new record. Any other ID is treated as an edit of an
                    // existing row.
                    if (secao.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Secao/Novo", "")) return "Atenção: Você não tem autorização para esta ação";

                        if (this.ExisteCodigo(secao.Codigo, secao.GUID, usuario.EmpresaID)) return "Já existe código cadastrado";

                        this.Novo(secao, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Secao/Editar", "")) return "Atenção: Você não tem autorização para esta ação";

                        var model = this.ObterPorId(secao.ID);

                        // A row that belongs to another company is reported as not found, so one
                        // company cannot edit another's data.
                        if (model == null || model.EmpresaID != usuario.EmpresaID) return "Registro não encontrado";

                        // The duplicate check runs only when the code changed, so saving an
                        // unchanged code does not collide with the row's own code. Only Codigo and
                        // Nome are copied onto the loaded row, and other incoming fields are
                        // ignored.
                        if (model.Codigo != secao.Codigo && this.ExisteCodigo(secao.Codigo, secao.GUID, usuario.EmpresaID)) return "Já existe código cadastrado";

                        model.Codigo = secao.Codigo;
                        model.Nome = secao.Nome;

                        context.SaveChanges(usuario);
                    }
                    // An early return above skips this commit, so nothing in the transaction is
                    // committed on a validation or permission failure.
                    transaction.Commit();
                    return "";
                }
                catch (Exception ex)
                {
                    // Any failure, including one from SaveChanges or Novo, is rethrown as a new
                    // exception whose message InnerException.Exception builds from the original.
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Projects the records into anonymous objects for serialization, and includes EmpresaID
        /// but not Status.
        /// </summary>
        public object GetJson(List<Secao> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Codigo,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.EmpresaID,
                i.Nome
            });
        }
    }
}
