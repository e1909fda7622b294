/*
 * Keeps InformacaoAdicional records for one company. They are read as two lists split by the
 * numeric Tipo field (Tipo 1 and Tipo 2), or as one combo box of every type sorted by name. Salvar
 * runs inside a database transaction and first checks the user's permission on the create or edit
 * route. A new record is validated and stamped with the user's company; for an edit, the company's
 * existing row is loaded and the editable fields are copied onto it. No query here filters on
 * Status, so every row of the company is returned.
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
    public class InformacaoAdicionalRepository : GenericRepository<Models.Fiscal.InformacaoAdicional>
    {
        public InformacaoAdicionalRepository(EntitiesContext context) : base(context) { }

        public List<Models.Fiscal.InformacaoAdicional> ObterTodosInteresseFisco(int empresaId)
        {
            // ToList runs the query here rather than later; this list holds only Tipo 1 rows,
            // while Tipo 2 rows come from ObterTodosInformacaoContribuinte.
            return context.InformacaoAdicional.Where(x => x.Tipo == 1 && x.EmpresaID == empresaId).ToList();
        }
        public List<Models.Fiscal.InformacaoAdicional> ObterTodosInformacaoContribuinte(int empresaId)
        {
            return context.InformacaoAdicional.Where(x => x.Tipo == 2 && x.EmpresaID == empresaId).ToList();
        }

        public IEnumerable<ComboBoxMedioID> ObterComboBox(int empresaId)
        {
            // Every Tipo is included; the result is sorted by Nome and the query runs only when
            // enumerated.
            return context.InformacaoAdicional.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public void Salvar(Models.Fiscal.InformacaoAdicional informacaoAdicional, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizaoDB = new AutorizacaoRepository(context);

                    if (informacaoAdicional.ID == 0)
                    {
                        if (!autorizaoDB.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/InformacaoAdicional/Novo"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        // A Tipo of 0 is rejected only on creation; the edit path copies Tipo
                        // without this check.
                        if (informacaoAdicional.Tipo == 0)
                        {
                            throw new Exception("Selecione o Tipo da Informação Adicional");
                        }
                        // On creation EmpresaID is taken from the user and overwrites any value
                        // sent in, so the record is placed in the caller's company.
                        informacaoAdicional.EmpresaID = usuario.EmpresaID;

                        Novo(informacaoAdicional, usuario);
                    }
                    else
                    {
                        if (!autorizaoDB.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/InformacaoAdicional/Editar"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        var empresaId = usuario.EmpresaID;
                        // Because the lookup also filters on the user's EmpresaID, an ID from
                        // another company is reported as not found.
                        Models.Fiscal.InformacaoAdicional objetoSalvar = context.InformacaoAdicional.FirstOrDefault(x => x.ID == informacaoAdicional.ID && x.EmpresaID == empresaId);
                        if (objetoSalvar == null)
                        {
                            throw new Exception("Registro não encontrado");
                        }
                        // Nome, Tipo and Descricao are the only fields copied onto the tracked
                        // entity before the save.
                        objetoSalvar.Nome = informacaoAdicional.Nome;
                        objetoSalvar.Tipo = informacaoAdicional.Tipo;
                        objetoSalvar.Descricao = informacaoAdicional.Descricao;

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Every failure, including the permission and Tipo errors above, skips Commit
                    // and is rethrown with a message rebuilt by InnerException.Exception.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public object GetJson(List<Models.Fiscal.InformacaoAdicional> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.EdicaoFormatado,
                i.InclusaoFormatado,
                i.Nome,
                i.Descricao,
                i.Tipo
            });
        }
    }
}
