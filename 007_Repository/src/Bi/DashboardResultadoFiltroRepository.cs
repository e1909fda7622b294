/*
 * Loads the option lists for dashboard result filters. Four methods take SQL text, replace the
 * @empresaId and @estabelecimentoId tokens with the given user's company and establishment IDs,
 * run it as a raw query on the context and return the rows as one of four combo-box item types. A
 * fifth method builds its list from an enumerator name instead of SQL.
 */
using Models;
using Models.Bi;
using Models.Seguranca;
using System.Linq;
using ViewModels;
using ViewModels.Componente;
using System.Collections.Generic;
using System;
using ServicoViewModel;
using System.Linq.Expressions;

namespace Repository.Bi
{
    public class DashboardResultadoFiltroRepository : GenericRepository<DashboardResultadoFiltro>
    {
        public DashboardResultadoFiltroRepository(EntitiesContext context) : base(context)
        {
        }

        public List<ComboBoxGrandeIDUpper> GetFiltroGrandeIDSql(string sql, Usuario usuario)
        {
            sql = sql.Replace("@empresaId", usuario.EmpresaID.ToString());
            sql = sql.Replace("@estabelecimentoId", usuario.EstabelecimentoID.ToString());

            return context.Database.SqlQuery<ComboBoxGrandeIDUpper>(sql).ToList();
        }

        public List<ComboBoxMedioIDUpper> GetFiltroMedioIDSql(string sql, Usuario usuario)
        {
            sql = sql.Replace("@empresaId", usuario.EmpresaID.ToString());
            sql = sql.Replace("@estabelecimentoId", usuario.EstabelecimentoID.ToString());

            return context.Database.SqlQuery<ComboBoxMedioIDUpper>(sql).ToList();
        }

        public List<ComboBoxPequenoIDUpper> GetFiltroPequenoIDSql(string sql, Usuario usuario)
        {
            sql = sql.Replace("@empresaId", usuario.EmpresaID.ToString());
            sql = sql.Replace("@estabelecimentoId", usuario.EstabelecimentoID.ToString());

            return context.Database.SqlQuery<ComboBoxPequenoIDUpper>(sql).ToList();
        }

        public List<ComboBoxMuitoPequenoIDUpper> GetFiltroMuitoPequenoIDSql(string sql, Usuario usuario)
        {
            sql = sql.Replace("@empresaId", usuario.EmpresaID.ToString());
            sql = sql.Replace("@estabelecimentoId", usuario.EstabelecimentoID.ToString());

            return context.Database.SqlQuery<ComboBoxMuitoPequenoIDUpper>(sql).ToList();
        }

        /// <summary>
        /// Passes the enumerator name unchanged to EnumeradorDinamicoViewModel.Lista and returns
        /// its list.
        /// </summary>
        public List<ComboBoxGrandeIDUpper> GetFiltroEnumerador(string enumerador)
        {
            return EnumeradorDinamicoViewModel.Lista(enumerador);
        }
    }
}
