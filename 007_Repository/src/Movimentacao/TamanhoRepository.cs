/*
 * Persists and looks up Tamanho records, each scoped to a company through EmpresaID. Salvar
 * validates the name, generates a numeric code when none is given, checks create or edit
 * permission and code uniqueness, and then inserts through Novo or updates Codigo and Nome on the
 * stored row. It returns an empty string on success and a message string on a validation or
 * permission failure, and it wraps unexpected errors in a new exception. Reads filter by company
 * only.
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
    public class TamanhoRepository : GenericRepository<Tamanho>
    {
        public TamanhoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// The next code is one more than the largest numeric code of the company. For example,
        /// codes "2" and "10" give 11, and a company with no rows gives 1.
        /// </summary>
        public int ObterProximoCodigo(int empresaId)
        {
            // No catch surrounds this conversion, so a non-numeric code throws a FormatException.
            // When the call comes from Salvar, that exception is wrapped there.
            var codigo = ObterTodos().Any(x => x.EmpresaID == empresaId) ? ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => Convert.ToInt32(x.Codigo)) : 0;
            return Convert.ToInt32(codigo + 1);
        }

        public Tamanho ObterPorCodigo(int empresaId, string codigo)
        {
            return context.Tamanho.FirstOrDefault(f => f.EmpresaID == empresaId && f.Codigo == codigo);
        }

        public Tamanho ObterPorNome(int empresaId, string nome)
        {
            return context.Tamanho.FirstOrDefault(f => f.EmpresaID == empresaId && f.Nome.ToLower() == nome.ToLower());
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // The combo items fill only id and nome, and the sequence is ordered by name when it
            // is enumerated.
            return context.Tamanho.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public string Salvar(Tamanho tamanho, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(tamanho.Nome)) return "Campo Nome Obrigatório";
                    if (tamanho.Nome.Length > 80) return "Limite do campo Nome é 80 caracteres";

                    //GERA O CODIGO AUTOMATICO
                    if (string.IsNullOrEmpty(tamanho.Codigo))  tamanho.Codigo = this.ObterProximoCodigo(usuario.EmpresaID).ToString();

                    // The permission path differs for create and edit, so the ID test below
                    // decides which right is required.
                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    if (tamanho.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Tamanho/Novo", "")) return "Atenção: Você não tem autorização para esta ação";

                        // A new record is rejected if the code, whether generated or typed,
                        // already exists for the company.
                        if (this.ExisteCodigo(tamanho.Codigo, tamanho.GUID, usuario.EmpresaID)) return "Já existe código cadastrado";

                        this.Novo(tamanho, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Tamanho/Editar", "")) return "Atenção: Você não tem autorização para esta ação";

                        var model = this.ObterPorId(tamanho.ID);

                        // Rows from another company are treated as absent.
                        if (model == null || model.EmpresaID != usuario.EmpresaID) return "Registro não encontrado";

                        // The code is checked only when it changed, so re-saving the same code
                        // passes.
                        if (model.Codigo != tamanho.Codigo && this.ExisteCodigo(tamanho.Codigo, tamanho.GUID, usuario.EmpresaID)) return "Já existe código cadastrado";

                        model.Codigo = tamanho.Codigo;
                        model.Nome = tamanho.Nome;

                        context.SaveChanges(usuario);
                    }
                    // The commit is reached only when no early return fired, so a validation or
                    // permission failure leaves nothing committed.
                    transaction.Commit();
                    return "";
                }
                catch (Exception ex)
                {
                    // Failures become a new Exception whose message is built by
                    // InnerException.Exception.
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Projects the rows for serialization, and EmpresaID is included in the output.
        /// </summary>
        public object GetJson(List<Tamanho> objetos)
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
