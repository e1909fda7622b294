/*
 * Stores fiscal operation natures per company and shapes them for UI lists. Salvar checks the
 * user's permission group against a route-style key inside a database transaction. It then either
 * inserts through the inherited Novo, stamping the user's company on the record, or loads the
 * stored row and copies only Codigo and Descricao before saving with the user. ObterTodosComboBox
 * and GetJson project entities into lightweight id/name shapes.
 */
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels;
using ViewModels.Componente;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data;
using ServicoViewModel;
using Enumerador;

namespace Repository.Fiscal
{
    public class NaturezaOperacaoRepository : GenericRepository<NaturezaOperacao>
    {
        public NaturezaOperacaoRepository(EntitiesContext context) : base(context)
        {


        }
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // The query is built, not run: filtering by company and ordering by name happen when
            // the caller enumerates it. A company with no records yields an empty sequence.
            return context.NaturezaOperacao.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID
            {
                id = s.ID,
                nome = s.Descricao
            }).OrderBy(o => o.nome);
        }


        public void Salvar(NaturezaOperacao naturezaOperacao, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autRepository = new AutorizacaoRepository(context);
                    if (naturezaOperacao.ID == 0)
                    {
                        if (!autRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/NaturezaOperacao/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The company always comes from the logged user, so any EmpresaID sent for
                        // a new record is replaced.
                        naturezaOperacao.EmpresaID = usuario.EmpresaID;
                        Novo(naturezaOperacao, usuario);
                    }
                    else
                    {
                        if (!autRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/NaturezaOperacao/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var natureza = ObterPorId(naturezaOperacao.ID);
                        // A missing row and a row of another company fail with the same message,
                        // so this path cannot edit another company's record.
                        if (natureza == null || natureza.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        natureza.Codigo = naturezaOperacao.Codigo;
                        natureza.Descricao = naturezaOperacao.Descricao;

                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure, including the permission checks, skips Commit. It is rethrown
                    // as a plain Exception whose message comes from InnerException.Exception, so
                    // the original type and stack are lost.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public object GetJson(List<NaturezaOperacao> objetos)
        {
            // Codigo is exposed under the key saida, and callers read these exact key names.
            return objetos.Select(i => new { id = i.ID,saida = i.Codigo,inserido =i.InclusaoFormatado,alterado = i.EdicaoFormatado,uid = i.GUID,empresa = i.EmpresaID, descricao = i.Descricao });
        }

    }
}
