/*
 * Queries and saves document types, filtered by company except in GetJson. The combo-box queries
 * project ID and name, ordered by name. The Detachado lookups return entities the context does not
 * track, and ObterProximoCodigo supplies the next numeric code. Salvar runs in a transaction: it
 * fills a missing code, checks the new or edit permission and rejects duplicate codes through
 * ExisteCodigo. It then calls Novo or updates Codigo and Nome on the stored row.
 */
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;
using System.Data.Entity;

namespace Repository.Financeiro
{
    public class TipoDocumentoRepository : GenericRepository<TipoDocumento>
    {
        public TipoDocumentoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns a deferred query that reaches the database only when enumerated, sorted by nome.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            return context.TipoDocumento.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Reads every Codigo of the company as a number and adds one to the highest; codes 2 and 5
        /// give 6, and no rows give 1.
        /// </summary>
        public Int64 ObterProximoCodigo(int empresaId)
        {
            try
            {
                return Convert.ToInt64(ObterTodos().Any(x => x.EmpresaID == empresaId) ? ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => Convert.ToInt64(x.Codigo)) : 0) + 1;
            }
            catch
            {
                // Any exception, such as a code that is not a number, yields 0, which Salvar then
                // stores as the code "0".
                return 0;
            }
        }

        /// <summary>
        /// AsNoTracking keeps the result out of the context's change tracking, so changes made to
        /// it are not written by SaveChanges.
        /// </summary>
        public TipoDocumento ObterPorCodigoDetachado(int empresaID, string codigo)
        {
            return context.TipoDocumento.AsNoTracking().FirstOrDefault(x => x.EmpresaID == empresaID && x.Codigo == codigo);
        }

        public TipoDocumento ObterPorIdDetachado(int empresaID, long id)
        {
            return context.TipoDocumento.AsNoTracking().FirstOrDefault(x => x.EmpresaID == empresaID && x.ID == id);
        }

        public TipoDocumento ObterPorNomeDetachado(int empresaID, string nome)
        {
            // Contains matches part of the name, so "Nota" can return a type named "Nota Fiscal";
            // with several matches the first one the database returns wins.
            return context.TipoDocumento.AsNoTracking().FirstOrDefault(x => x.EmpresaID == empresaID && x.Nome.Contains(nome));
        }

        /// <summary>
        /// Builds the same query as ObterTodosComboBox.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId)
        {
            return context.TipoDocumento.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome);
        }

        public void Salvar(TipoDocumento tipoDocumento, Usuario usuario, bool contrato = false)
        {
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(tipoDocumento.Codigo))
                        tipoDocumento.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    if (tipoDocumento.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/TipoDocumento/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // For a new record, the code, whether given or generated, must not already
                        // exist in the company.
                        if (ExisteCodigo(tipoDocumento.Codigo, tipoDocumento.GUID, usuario.EmpresaID))
                            throw new Exception("Já existe código cadastrado");

                        Novo(tipoDocumento, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/TipoDocumento/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        TipoDocumento objeto = ObterPorId(tipoDocumento.ID);
                        if (objeto == null || objeto.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Registro não encontrado");

                        // On edit, the duplicate check runs only when the code changes, so an
                        // unchanged code is never rejected.
                        if (objeto.Codigo != tipoDocumento.Codigo)
                            if (ExisteCodigo(tipoDocumento.Codigo, tipoDocumento.GUID, usuario.EmpresaID))
                                throw new Exception("Já existe código cadastrado");

                        objeto.Codigo = tipoDocumento.Codigo;
                        objeto.Nome = tipoDocumento.Nome;

                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rethrows as a plain Exception built from ex by InnerException.Exception;
                    // Commit was not reached, so the transaction's work is not committed.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public object GetJson(List<TipoDocumento> objetos)
        {
            // Select is deferred, so each item is projected only when the result is enumerated.
            return objetos.Select(i => new ds<long, Guid, string, string>(i.ID, i.GUID, i.Codigo, i.Nome));
        }
    }
}
