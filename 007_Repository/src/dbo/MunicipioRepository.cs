/*
 * Reads municipalities through the Entity Framework context inherited from
 * GenericRepository<Municipio> and shapes them for lists and combo boxes. Several lists show the
 * state abbreviation as "Nome/Sigla". Name lookups compare upper-cased text. One search runs raw
 * SQL with a row limit and an optional state filter.
 */
using Microsoft.AspNet.Identity;
using Models;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using ViewModels;
using ViewModels.Componente;

namespace Repository.dbo
{    
    public class MunicipioRepository : GenericRepository<Municipio>
    {
        public MunicipioRepository(EntitiesContext context)
            : base(context)
        {

        }

        /// <summary>
        /// ToList runs the query with UF loaded and then projects in memory. The returned Municipio
        /// objects are new instances holding only ID and Nome, where a municipality "Lins" in state
        /// "SP" yields "Lins/SP".
        /// </summary>
        public IList<Municipio> ObterTodosComUf()
        {
            return context.Municipio
                .Include(i => i.UF)
                .ToList()
                .Select(i => new Municipio()
                {
                    ID = i.ID,
                    Nome = i.Nome + "/" + i.UF.Sigla
                })
                .ToList();
        }

        /// <summary>
        /// Returns the first municipality in the given state whose upper-cased name equals or
        /// contains the upper-cased input, so "lin" can match a longer name. No ordering is
        /// applied, so which of several matches comes first is not fixed.
        /// </summary>
        public Municipio ObterPorNome(String nome, String uf)
        {
            return context.Municipio
                .Include(i => i.UF)
                .FirstOrDefault(f => f.UF.Sigla == uf && (f.Nome.ToUpper() == nome.ToUpper() || f.Nome.ToUpper().Contains(nome.ToUpper())));
        }

        /// <summary>
        /// Loads every municipality and copies only ID, Nome and UFID into new objects, so
        /// navigation properties stay unset.
        /// </summary>
        public IList<Municipio> ObterTodosComUfId()
        {
            return context.Municipio
                .ToList()
                .Select(i => new Municipio()
                {
                    ID = i.ID,
                    Nome = i.Nome,
                    UFID = i.UFID
                })
                .ToList();
        }

        /// <summary>
        /// Obtém a lista de municipios em modelo para comboBox
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox()
        {
            // Projection and ordering stay in the query, so the database sorts by name. Execution
            // is deferred until the result is enumerated.
            return context.Municipio.AsNoTracking().Select(s => new ComboBoxMedioID()
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComUFComboBox()
        {
            return context.Municipio
                .Include(i => i.UF)
                .AsNoTracking().Select(s => new ComboBoxMedioID()
                {
                    id = s.ID,
                    nome = s.Nome + "/" + s.UF.Sigla
                }).OrderBy(o => o.nome);
        }

        public IList<Municipio> ObterPorUf(byte ufId)
        {
            return context.Municipio.Where(x => x.UFID == ufId).ToList();
        }

        public Municipio ObterPorNome(string nome)
        {
            // Exact case-insensitive match across all states. If the same name exists in several
            // states, it returns whichever row comes first.
            return context.Municipio.FirstOrDefault(x => x.Nome.ToUpper() == nome.ToUpper());
        }

        public List<Municipio> ObterTodosPorNome(string nome)
        {
            return context.Municipio.Where(x => x.Nome.ToUpper().Contains(nome.ToUpper())).ToList();
        }

        public List<ComboBoxMedioIDUpper> PesquisaPorNome(string nome, int quantidadeRegistros, int ufId = 0)
        {
            var where = "";

            // A non-zero ufId adds a state filter. Zero, the default, searches all states.
            if (ufId != 0)
            {
                where = "AND U.ID = " + ufId;
            }

            // quantidadeRegistros and the filter are formatted into the SQL text, while nome is
            // bound as @nome. For example, nome "ara", quantidadeRegistros 10 and ufId 3 return at
            // most 10 rows from state 3 whose name contains "ara".
            var sql = string.Format(@"SELECT
                                        TOP {0} M.ID, M.Nome + '/' + u.Sigla AS Nome 
                                      FROM
                                        Municipio M
                                        INNER JOIN UF U on M.UFID = U.ID
                                      WHERE
                                        M.Nome LIKE '%' + @nome + '%' {1}
                                    ", quantidadeRegistros, where);

            // A null nome becomes an empty string, so LIKE '%%' matches every name up to the TOP
            // limit.
            return context.Database.SqlQuery<ViewModels.Componente.ComboBoxMedioIDUpper>(sql, new SqlParameter("@nome", nome ?? string.Empty)).ToList();
        }
    }
}
