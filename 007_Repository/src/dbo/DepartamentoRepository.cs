/*
 * Lists and saves Departamento rows for one company. It builds company-filtered combo items sorted
 * by name and projects a given list to JSON. Salvar checks permission through
 * AutorizacaoRepository inside a transaction, then inserts through Novo or updates only Nome.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using ViewModels.Componente;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.dbo
{
    public class DepartamentoRepository : GenericRepository<Departamento>
    {
        public DepartamentoRepository(EntitiesContext context) : base(context)
        {
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            return this.context.Departamento.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID()
            {
                id = s.ID,
                nome = s.Nome
            })
            .OrderBy(o => o.nome);
        }

        public void Salvar(Departamento departamento, Models.Seguranca.Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new Seguranca.AutorizacaoRepository(context);

                    // ID 0 marks a new row, and any other ID is an edit of a stored row. Each case
                    // has its own permission path.
                    if (departamento.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Departamento/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        this.Novo(departamento, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Departamento/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var departamentoBanco = ObterPorId(departamento.ID);
                        
                        // A row belonging to another company is reported as not found rather than
                        // edited.
                        if (departamentoBanco.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Registro não encontrado");

                        // Only Nome is copied onto the stored row, so other incoming fields are
                        // ignored on edit.
                        departamentoBanco.Nome = departamento.Nome;

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Failures are rethrown as a new Exception with only the text from
                    // InnerException.Exception, and the transaction ends without Commit.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Hides the base GetJson through new. Unlike CargoRepository's version, it leaves out
        /// Codigo.
        /// </summary>
        public new object GetJson(List<Departamento> objetos)
        {
            return objetos.Select(i => new { i.ID, i.GUID, i.InclusaoFormatado, i.EdicaoFormatado, i.EmpresaID, i.Nome});
        }
    }
}
