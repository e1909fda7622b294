/*
 * Manages a company's tax records, where Status 0 marks an active record and Excluir sets 1
 * instead of deleting the row. The read methods return active records filtered by company. Salvar
 * checks the required codes and either creates or updates a record inside a transaction, under the
 * matching permission. GetJson shapes records for the client.
 */
using Models;
using Models.Fiscal;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using ViewModels.Componente;
using System.Data.Entity;

namespace Repository.Fiscal
{
    public class TributoRepository : GenericRepository<Tributo>
    {

        public TributoRepository(EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Returns a tracked query that has not run yet, so callers can add filters before it
        /// reaches the database.
        /// </summary>
        public IQueryable<Models.Fiscal.Tributo> ObterTodosAtivos(int empresaId)
        {
            return context.Tributo
                .Where(w => w.EmpresaID == empresaId && w.Status == 0);
        }

        /// <summary>
        /// Active records become id and name pairs ordered by name; the query runs only when
        /// enumerated.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosAtivosComboBox(int empresaId)
        {
            return context.Tributo
                .Where(w => w.EmpresaID == empresaId && w.Status == 0)
                .Select(s => new ComboBoxMedioID()
                {
                    id = s.ID,
                    nome = s.Nome
                })
                .OrderBy(o => o.nome);
        }

        public void Salvar(Tributo tributo, Usuario usuario)
        {
            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    // Zero counts as missing for Tipo, Competencia and Especie, so none of them
                    // can be saved as zero.
                    if (tributo.Tipo == 0)
                    {
                        throw new Exception("Campo Tipo Obrigatório");
                    }
                    if (tributo.Competencia == 0)
                    {
                        throw new Exception("Campo Competência Obrigatório");
                    }
                    if (tributo.Especie == 0)
                    {
                        throw new Exception("Campo Espécie Obrigatório");
                    }

                    Seguranca.AutorizacaoRepository autorizacaoRepository = new Seguranca.AutorizacaoRepository(context);

                    // ID 0 means a new record and needs the Novo permission; any other ID is an
                    // edit and needs the Editar permission.
                    if (tributo.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/Tributo/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        tributo.EmpresaID = usuario.EmpresaID;
                        Novo(tributo, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/Tributo/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Edits go to the loaded row, not the incoming object, and only Nome,
                        // Tipo, Competencia and Especie are copied; Status and EmpresaID cannot
                        // change here. A row of another company is reported as not found.
                        Tributo tributoBanco = ObterPorId(tributo.ID);
                        if (tributoBanco == null || tributoBanco.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Atenção: Registro não encontrado");
                        tributoBanco.Nome = tributo.Nome;
                        tributoBanco.Tipo = tributo.Tipo;
                        tributoBanco.Competencia = tributo.Competencia;
                        tributoBanco.Especie = tributo.Especie;

                        context.SaveChanges(usuario);
                    }

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // Disposing the uncommitted transaction rolls it back before the error is
                    // rethrown as an Exception holding only the composed message.
                    trans.Dispose();
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
            }
        }

        /// <summary>
        /// Replaces the base deletion with a soft delete: Status 1 hides the record from the active
        /// queries, and an exclusion audit entry records its name. The entity passed in must be
        /// tracked by this context for SaveChangesBasic to save the new Status.
        /// </summary>
        public override void Excluir(Tributo tributo, Usuario usuario)
        {
            try
            {
                tributo.Status = 1;

                string url = "Fiscal/Tributo";
                Seguranca.AuditoriaRepository auditoriaRepository = new Seguranca.AuditoriaRepository(context);
                // The change description is a hand-built JSON-like string with an empty previous
                // value and the current name inserted as is.
                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Tributo", url, url, tributo.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + tributo.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }

        public object GetJson(List<Tributo> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.EmpresaID,
                i.Nome,
                i.Tipo,
                i.Competencia,
                i.Especie
            });
        }
    }
}
