/*
 * Reads and writes income-statement templates (DREModelo) with their groupers and grouper items,
 * filtering each query shown here by company. Queries go straight to the EF context. Salvar opens
 * a transaction and checks the user's permission route. A new template is then passed to Novo. An
 * existing one has the posted grouper tree merged into the tracked entity: children missing from
 * the input are deleted, matched ones are updated and those with ID zero are added, followed by
 * one Save and Commit. GetDREDinamico runs raw SQL that joins templates, groupers, items and
 * chart-of-accounts rows with a table-valued function and maps the rows to DREDinamicaViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using System.Linq.Expressions;
using Models.Financeiro;
using ViewModels.Componente;
using System.Data.Entity;
using System.Data.SqlClient;
using ViewModels.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;

namespace Repository.Financeiro
{
    public class DREModeloRepository: GenericRepository<DREModelo>
    {
        public DREModeloRepository(EntitiesContext context): base(context) { }

        /// <summary>
        /// Returns a deferred, untracked query, so it only runs when the caller enumerates it, and
        /// the context must still be open at that point.
        /// </summary>
        public IEnumerable<DREModelo> ObterTodos(int empresaID)
        {
            return context.DREModelo.AsNoTracking().Where(x => x.EmpresaID == empresaID);
        }

        public DREModelo ObterPorId(int empresaID, long id)
        {
            // Groupers and items are loaded through Include by navigation name. Because of
            // AsNoTracking, edits to the returned graph are not persisted by Save. It returns null
            // when the ID belongs to another company.
            return context.DREModelo.AsNoTracking().Include("DREModeloAgrupador").Include("DREModeloAgrupadorItem").Where(x => x.EmpresaID == empresaID && x.ID == id).FirstOrDefault();
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaID)
        {
           
            // Projecting to id/name pairs sorted by name means no entities are materialized or
            // attached.
            return context.DREModelo.Where(x=> x.EmpresaID == empresaID).Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome }).OrderBy(o=> o.nome);
            
        }

        public void Salvar(DREModelo dreModelo, Usuario usuario)
        {
            // All changes below and the single Save at the end share this transaction. An
            // exception thrown before Commit leaves it uncommitted when the using block disposes
            // it.
            using (var tran = context.Database.BeginTransaction())
            {

                AutorizacaoRepository arep = new AutorizacaoRepository(context);

                // ID zero marks a new template and needs the Novo route. Any other ID is an edit
                // and needs the Editar route.
                if (dreModelo.ID == 0)
                {
                    if (!arep.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ModeloDRE/Novo"))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    this.Novo(dreModelo, usuario);

                }
                else
                {

                    if (!arep.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ModeloDRE/Editar"))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    // This one-argument lookup is not the company-scoped overload above, which is
                    // why the company is compared right after.
                    var entity = this.ObterPorId(dreModelo.ID);

                    // A template of another company is reported as not found, the same as a
                    // missing one.
                    if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Modelo de DRE não encontrado");
                    }

                    entity.Nome = dreModelo.Nome;
                    entity.Inicio = dreModelo.Inicio;
                    entity.Conclusao = dreModelo.Conclusao;

                    // Walks backwards so that removing an element cannot shift the positions still
                    // to be visited. A stored grouper whose ID is absent from the posted list is
                    // deleted: stored 5, 7, 9 against posted 5, 9, 0 deletes 7.
                    for (int i = entity.DREModeloAgrupador.Count - 1; i >= 0; i--)
                    {
                        if (dreModelo.DREModeloAgrupador.All(x => x.ID != entity.DREModeloAgrupador.ElementAt(i).ID))
                        {
                            context.DREModeloAgrupador.Remove(entity.DREModeloAgrupador.ElementAt(i));
                        }
                    }

                    foreach (var item in dreModelo.DREModeloAgrupador)
                    {
                        // ID zero creates a new grouper. Any other ID reuses the tracked grouper
                        // with that ID.
                        var dreModeloAgrupador = item.ID == 0 ? new DREModeloAgrupador() : entity.DREModeloAgrupador.Where(x => x.ID == item.ID).FirstOrDefault();
                        dreModeloAgrupador.DREModeloID = entity.ID;
                        dreModeloAgrupador.Nome = item.Nome;
                        dreModeloAgrupador.Ordem = item.Ordem;
                        dreModeloAgrupador.Tipo = item.Tipo;
                        dreModeloAgrupador.PlanoContaID = item.PlanoContaID;
                        dreModeloAgrupador.CMV = item.CMV;

                        // Only a grouper already in the database can have stored items to prune.
                        // The same backward walk deletes items absent from the posted list.
                        if (dreModeloAgrupador.ID != 0)
                        {
                            for (int j = dreModeloAgrupador.DREModeloAgrupadorItem.Count - 1; j >= 0; j--)
                            {
                                if (item.DREModeloAgrupadorItem.All(x => x.ID != dreModeloAgrupador.DREModeloAgrupadorItem.ElementAt(j).ID))
                                {
                                    context.DREModeloAgrupadorItem.Remove(dreModeloAgrupador.DREModeloAgrupadorItem.ElementAt(j));
                                }
                            }
                        }

                        foreach (var item2 in item.DREModeloAgrupadorItem)
                        {
                            // A posted item whose nonzero ID is not among this grouper's items
                            // gives null and is skipped by the check below.
                            var agrupadorItem = item2.ID == 0 ? new DREModeloAgrupadorItem() : dreModeloAgrupador.DREModeloAgrupadorItem.Where(x => x.ID == item2.ID).FirstOrDefault();

                            if (agrupadorItem != null)
                            {
                                // For a new grouper the ID is still zero here. The item is also
                                // attached through the navigation collection, so the key is filled
                                // in when Save inserts the graph.
                                agrupadorItem.DREModeloAgrupadorID = dreModeloAgrupador.ID;
                                agrupadorItem.Operacao = item2.Operacao;
                                agrupadorItem.Ordem = item2.Ordem;
                                agrupadorItem.PlanoContaID = item2.PlanoContaID;
                                agrupadorItem.Tipo = item2.Tipo;
                                agrupadorItem.ResumoTipo = item2.ResumoTipo;
                                // Points the item at another grouper by GUID. The report SQL
                                // resolves this through MAA.GUID.
                                agrupadorItem.DREModeloAgrupadorAgrupadorGUID = item2.DREModeloAgrupadorAgrupadorGUID;
                                agrupadorItem.CMV = item2.CMV;

                                if (item2.ID == 0)
                                {
                                    dreModeloAgrupador.DREModeloAgrupadorItem.Add(agrupadorItem);
                                }
                            }

                        }

                        // A new grouper is added to the template only after its items are filled,
                        // so one Save inserts both.
                        if (item.ID == 0)
                        {
                            entity.DREModeloAgrupador.Add(dreModeloAgrupador);
                        }
                    }

                }
                context.Save();
                tran.Commit();
            }

        }

        public List<DREDinamicaViewModel> GetDREDinamico(int empresaID)
        {

            // The company comes from the caller; the date range is fixed in the SQL text and every
            // template of the company is read.
            string sql = @"SELECT

                            Substring(L.Codigo, 1, 6) Grupo, 
	                        L.Codigo,
	                        L.Codigo + '. ' + L.Nome PlanoContaCodigo, 
	                        REPLICATE(' ', LEN(L.Codigo)) + L.Nome PlanoContaEspacos, 
	                        ISNULL(ABS(SUM(y.Valor)), 0) Total,
	                        MA.Nome Agrupador,
                            sum(z.Valor) TotalAgrupador,
	                        MA.Ordem,
	                        MAI.DREModeloAgrupadorAgrupadorGUID,
	                        MAA.Nome AgrupadorAgrupador,
                            MAI.Ordem OrdemItem,
	                        MAI.Operacao,
	                        MAA.ID,
	                        MAI.ResumoTipo,
	                        MAA.Tipo
                            --MAAP.PlanoContaID
                        FROM
                            Financeiro.DREModelo M
                            INNER JOIN Financeiro.DREModeloAgrupador MA ON M.ID = MA.DREModeloID
                            INNER JOIN Financeiro.DREModeloAgrupadorItem MAI ON MA.ID = MAI.DREModeloAgrupadorID
                            LEFT JOIN Financeiro.DREModeloAgrupador MAA ON MAA.GUID = MAI.DREModeloAgrupadorAgrupadorGUID                            
                            LEFT JOIN Financeiro.PlanoConta L ON L.ID = MAI.PlanoContaID
                        OUTER APPLY(select* from [Financeiro].[fn_dre_PlanoContaValor](@empresaID, M.ID,'20011101', '20181130', '', 0, Substring(L.Codigo, 1, 10) + '%')) y
                        OUTER APPLY(select * from[Financeiro].[fn_dre_PlanoContaValor](@empresaID, M.ID, '20011101', '20181130', '', 0, Substring(L.Codigo, 1, 5) + '%')) Z                        
                        WHERE

                            M.EmpresaID = @empresaID
                            --AND MAA.ID = 9
                        GROUP BY Substring(L.Codigo, 1, 6), L.Codigo, L.Nome, MA.Nome, MAI.DREModeloAgrupadorAgrupadorGUID,
	                        MA.Ordem,
	                        MAI.DREModeloAgrupadorAgrupadorGUID,
	                        MA.Nome,
	                        MAA.Nome,
	                        MAI.Ordem,
	                        MAI.Operacao,
	                        MAA.ID,
	                        MAI.ResumoTipo,
	                        MAA.Tipo
                        ORDER BY

                            MA.Ordem,
	                        MAI.Ordem";


            // The company ID is bound as a SqlParameter. Column aliases must match
            // DREDinamicaViewModel property names for SqlQuery to map them, and ToList runs the
            // query immediately.
            return context.Database.SqlQuery<DREDinamicaViewModel>(sql, new SqlParameter("@empresaID", empresaID)).ToList();
        }
    }
}
