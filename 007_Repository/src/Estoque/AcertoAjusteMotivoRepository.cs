/*
 * Reads and writes stock adjustment motives for one company. Two queries feed combo boxes with ID
 * and name pairs sorted by name. Salvar creates or edits a motive inside a database transaction,
 * after checking the user's permission group against a route path. The combo box reads and the
 * edit lookup are filtered by company ID. Salvar decides between insert and edit by whether the ID
 * is zero, and it reports every failure by throwing an exception.
 */
using Infra.Resource;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Estoque
{
    public class AcertoAjusteMotivoRepository : GenericRepository<Models.Estoque.AcertoAjusteMotivo>
    {
        public AcertoAjusteMotivoRepository(Models.EntitiesContext context) : base(context) { }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            return context.AcertoAjusteMotivo.AsNoTracking().Where(x => x.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId, short natureza)
        {
            return context.AcertoAjusteMotivo.AsNoTracking().Where(x => x.EmpresaID == empresaId && (x.Natureza == (byte)Enumerador.Movimentacao.AcertoAjusteMotivoNatureza.Todos || x.Natureza == natureza)).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public void Salvar(Models.Estoque.AcertoAjusteMotivo motivo, Models.Seguranca.Usuario usuario, bool contrato = false)
        {
            using (var drt = context.Database.BeginTransaction())
            {
                try
                {
                    var repositorioAutorizacao = new AutorizacaoRepository(context);

                    #region Novo

                    if (motivo.ID == 0)
                    {
                        if (!repositorioAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Estoque/AcertoAjusteMotivo/Novo"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The company comes from the logged-in user, not from the submitted
                        // motive, so a new row belongs to the caller's company.
                        motivo.EmpresaID = usuario.EmpresaID;
                        Novo(motivo, usuario);
                    }
                    #endregion
                    #region Editar

                    else
                    {
                        if (!repositorioAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Estoque/AcertoAjusteMotivo/Editar"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The stored row is found only within the user's company, and only Nome,
                        // Natureza and PlanoContaID are copied onto it; the other columns keep
                        // their saved values.
                        var acertoAjusteMotivoAlterado = context.AcertoAjusteMotivo.FirstOrDefault(f => f.ID == motivo.ID && f.EmpresaID == usuario.EmpresaID);
                        acertoAjusteMotivoAlterado.Nome = motivo.Nome;
                        acertoAjusteMotivoAlterado.Natureza = motivo.Natureza;
                        acertoAjusteMotivoAlterado.PlanoContaID = motivo.PlanoContaID;

                        context.SaveChanges(usuario);
                    }

                    #endregion

                    // Commit runs only after the insert or edit has finished. Any exception above
                    // skips it, and the catch rethrows with a message built from the exception
                    // chain.
                    drt.Commit();
                }
                catch (Exception exc)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(exc));
                }
                finally
                {
                    drt.Dispose();
                }
            }
        }
    }
}
