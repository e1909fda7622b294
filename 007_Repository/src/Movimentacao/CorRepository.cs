/*
 * Reads and saves Cor rows for each company: next-code generation, lookups by code and by name, a
 * sorted combo-box list, saving with permission and uniqueness checks inside an Entity Framework
 * transaction, and a JSON-ready projection. None of these queries filter on Status. Salvar returns
 * validation and permission problems as text and signals success with an empty string, while
 * exceptions are rethrown wrapped.
 */
using Infra;
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    public class CorRepository : GenericRepository<Models.Movimentacao.Cor>
    {
        #region Métodos
        public CorRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Example: codes "3", "A7" and "10" map to 3, null and 10, so the maximum is 10 and 11 is
        /// returned. If no code parses, or the company has no colours, Max yields null and the
        /// result is 1.
        /// </summary>
        public int ObterProximoCodigo(int empresaId)
        {
            // Unlike categories, all colours of the company count, because Cor has no Status
            // filter here. Every colour is loaded and then filtered in memory. Non-numeric codes
            // are ignored when looking for the highest code.
            var codigoList = ObterTodos().Where(x => x.EmpresaID.Equals(empresaId)).ToList();

            var resultado = codigoList.Select(x => { int n; return int.TryParse(x.Codigo, out n) ? (int?)n : null; }).Max() ?? 0;

            return resultado + 1;
        }

        public Cor ObterPorCodigo(int empresaId, string codigo)
        {
            // Has no Status filter and returns null when no colour of the company has this code.
            return context.Cor.FirstOrDefault(f => f.EmpresaID == empresaId && f.Codigo == codigo);
        }

        public Cor ObterPorNome(int empresaId, string nome)
        {
            // Lowering both sides makes the name match ignore letter case.
            return context.Cor.FirstOrDefault(f => f.EmpresaID == empresaId && f.Nome.ToLower().Equals(nome.ToLower()));
        }

        /// <summary>
        /// Deferred query of id/name pairs sorted by name; it runs only when the caller enumerates
        /// it.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterComboBox(int empresaId)
        {
            return context.Cor
                .Where(w => w.EmpresaID == empresaId)
                .Select(s => new ComboBoxMedioID()
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Returns "" on success or a message text otherwise. Exceptions are rethrown with a
        /// message built by InnerException.Exception. The early returns leave the transaction
        /// uncommitted, but they all happen before any write.
        /// </summary>
        public string Salvar(Cor cor, Usuario usuario)
        {
            using (var trans = context.Database.BeginTransaction()) //Transação do EF
            {
                try
                {
                    if (string.IsNullOrEmpty(cor.Nome))
                    {
                        return "Campo Nome Obrigatório";
                    }

                    if (cor.Nome.Length > 80)
                    {
                        return "Limite do campo Nome é 80 caracteres";
                    }

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    // The code is filled before the ID check, so an edit that arrives with a blank
                    // code also gets a new number.
                    if (string.IsNullOrEmpty(cor.Codigo))
                    {
                        cor.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();
                    }

                    if (cor.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Cor/Novo", ""))
                        {
                            return "Atenção: Você não tem autorização para esta ação";
                        }

                        if (ExisteCodigo(cor.Codigo, cor.GUID, usuario.EmpresaID))
                        {
                            return "Já existe código cadastrado";
                        }

                        // Unlike CategoriaRepository.Salvar, no GUID or timestamps are set here
                        // before Novo.
                        Novo(cor, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Cor/Editar", ""))
                        {
                            return "Atenção: Você não tem autorização para esta ação";
                        }

                        // Only Codigo and Nome are copied onto the stored entity; any other
                        // incoming fields are ignored.
                        var corEF = ObterPorId(cor.ID);

                        // A colour belonging to another company is refused and reported as a
                        // permission failure.
                        if (corEF.EmpresaID != usuario.EmpresaID)
                        {
                            return "Atenção: Você não tem autorização para esta ação";
                        }

                        // Uniqueness is checked only when the code changes.
                        if (corEF.Codigo != cor.Codigo && ExisteCodigo(cor.Codigo, cor.GUID, usuario.EmpresaID))
                        {
                            return "Já existe código cadastrado";
                        }

                        corEF.Codigo = cor.Codigo;
                        corEF.Nome = cor.Nome;

                        context.SaveChanges(usuario);
                    }

                    // The commit is reached only after the insert or update finished without
                    // throwing.
                    trans.Commit();
                    return "";
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// GUID stays a Guid value here, not text, and EmpresaID is included in each object.
        /// </summary>
        public object GetJson(List<Cor> objetos)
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
        #endregion
    }
}
