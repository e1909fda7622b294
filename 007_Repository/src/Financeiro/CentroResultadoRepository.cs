/*
 * Reads and writes cost-centre (CentroResultado) records for one company in the Entity Framework
 * context, treating rows with Status 0 as live and those set to Status 1 by Excluir as deleted.
 * Salvar ties the pieces together: it fills a missing code from ObterProximoCodigo, checks the
 * permission path and code uniqueness through ExisteCodigo, and then inserts or updates inside a
 * database transaction. The detached queries use AsNoTracking, so the entities they return are not
 * tracked by the context.
 */
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Financeiro
{
   public class CentroResultadoRepository: GenericRepository<Models.Financeiro.CentroResultado>
    {
        public CentroResultadoRepository(EntitiesContext context) : base(context)
        {
        }
        /// <summary>
        /// Returns the highest live code of the company, taken as a number, plus one: codes "3" and
        /// "10" give 11, and no live rows give 1. ToList loads the rows first so that
        /// Convert.ToInt64 runs in memory. Any exception, such as a code that is not numeric, makes
        /// it return 0.
        /// </summary>
        public long ObterProximoCodigo(int empresaId)
        {
            try
            {
                return Convert.ToInt64((ObterTodos().Any(x => x.EmpresaID == empresaId && x.Status == 0) ? ObterTodos().Where(x => x.EmpresaID == empresaId && x.Status == 0).ToList().Max(x => Convert.ToInt64(x.Codigo)) : 0) + 1);
            }
            catch
            {
                return 0;
            }
        }

        public IEnumerable<CentroResultado> ObterPorTodosDetachado(int empresaID)
        {
            return context.CentroResultado.AsNoTracking().Where(x => x.EmpresaID == empresaID && x.Status == 0).OrderBy(o => o.Nome);
        }

        public CentroResultado ObterPorCodigoDetachado(int empresaID, string codigo)
        {
            return context.CentroResultado.AsNoTracking().FirstOrDefault(x=> x.EmpresaID == empresaID && x.Status == 0 && x.Codigo == codigo);
        }

        /// <summary>
        /// Matches part of the name and returns the first hit without any ordering, or null when
        /// nothing matches.
        /// </summary>
        public CentroResultado ObterPorNomeDetachado(int empresaID, string nome)
        {
            return context.CentroResultado.AsNoTracking().FirstOrDefault(x => x.EmpresaID == empresaID && x.Status == 0 && x.Nome.Contains(nome));
        }
        public IList<CentroResultado> ObterPorNomeDetachadoTodos(int empresaID, string nome)
        {
            return context.CentroResultado.AsNoTracking().Where(x => x.EmpresaID == empresaID && x.Status == 0 && x.Nome.Contains(nome)).ToList();
        }
        /// <summary>
        /// Lists only active, live rows, labelled "Codigo - Nome" and sorted by that label. This
        /// query does not call AsNoTracking.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosAtivoComboBox(int empresaId)
        {
            return context.CentroResultado.Where(w => w.EmpresaID == empresaId && w.Status == 0 && w.Ativo == true)
                .Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Codigo + " - " + s.Nome, codigo = s.Codigo }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Excludes the row with the given GUID, so a record does not clash with its own code when
        /// it is saved again.
        /// </summary>
        public bool ExisteCodigo(string codigo, Guid guid, int empresaID)
        {
            return context.CentroResultado.AsNoTracking().Any(a => a.EmpresaID == empresaID && a.Status == 0 && a.Codigo == codigo && a.GUID != guid);
        }

        /// <summary>
        /// Runs inside one transaction, and Commit is reached only when no exception was thrown.
        /// Any error is rethrown as a new Exception whose message comes from
        /// Infra.Resource.InnerException.
        /// </summary>
        public void Salvar(CentroResultado centroResultado, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // A code is generated only when none was supplied, so it happens before the
                    // uniqueness check below.
                    if (string.IsNullOrEmpty(centroResultado.Codigo))
                    {
                        centroResultado.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();
                    }
                    AutorizacaoRepository autirizacaoRepository = new AutorizacaoRepository(context);
                    // An ID of 0 marks a new record. Each branch checks a different permission
                    // path before it writes anything.
                    if (centroResultado.ID == 0)
                    {
                        if (!autirizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/CentroResultado/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        if (ExisteCodigo(centroResultado.Codigo, centroResultado.GUID, usuario.EmpresaID))
                            throw new Exception("Já existe código cadastrado");
                        Novo(centroResultado, usuario);
                    }
                    else
                    {
                        if (!autirizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/CentroResultado/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The update loads the stored row and copies only Ativo, Nome and Codigo
                        // onto it. Every other field keeps its stored value.
                        Models.Financeiro.CentroResultado update = ObterPorId(centroResultado.ID);
                        // Blocks editing a row that belongs to another company.
                        if (update != null && update.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        // Uniqueness is only checked again when the code has changed.
                        if (update.Codigo != centroResultado.Codigo  && ExisteCodigo(centroResultado.Codigo, centroResultado.GUID, usuario.EmpresaID))
                            throw new Exception("Já existe código cadastrado");

                        update.Ativo = centroResultado.Ativo;
                        update.Nome = centroResultado.Nome;
                        update.Codigo = centroResultado.Codigo;

                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception exception)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(exception));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }
        /// <summary>
        /// Deletes logically by setting Status to 1, so every live-only query here stops returning
        /// the row. It also records an audit entry of type 3 that holds the name.
        /// </summary>
        public override void Excluir(CentroResultado centroResultado, Usuario usuario)
        {
            try
            {
                centroResultado.Status = 1;
                string caminhoAuditoria = "/Financeiro/CentroResultado";
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                Auditoria auditoria = auditoriaRepository.CriarAuditoria(3, "Centro de Resultado", caminhoAuditoria, caminhoAuditoria, centroResultado.ID.ToString(),
                    "[{'campo': 'Nome', 'anterior': '', 'atual': '" + centroResultado.Nome + "'}]", usuario);

                auditoriaRepository.Salvar(auditoria, usuario);
                // SaveChangesBasic persists the status change and the audit together.
                context.SaveChangesBasic();
            }
            catch (Exception exception)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(exception));
            }
        }
        /// <summary>
        /// Projects each entity to an anonymous object with ID, GUID, Codigo, Status and Nome. The
        /// sequence is evaluated lazily.
        /// </summary>
        public object GetJson(List<CentroResultado> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Codigo,
                i.Status,
                i.Nome
            });
        }
    }
}
