using System;
using System.Globalization;

namespace Infra.Resource
{
    /// <summary>
    /// SQL operator of a dashboard filter's condition (the numbers of Enumerador.Bi.TipoFiltro).
    /// </summary>
    public static class Condicao
    {
        public static string GetFiltroCondicao(byte tipoFiltro)
        {
            switch (tipoFiltro)
            {
                case 1: return "<>";
                case 2: return ">";
                case 3: return ">=";
                case 4: return "<";
                case 5: return "<=";
                case 6: return "IN";
                case 7: return "IS NULL";
                case 8: return "IS NOT NULL";
                default: return "=";
            }
        }

        /// <summary>
        /// Condition of a date filter over whole days: from the start of inicio's day to the last
        /// second of fim's day, e.g. " Emissao BETWEEN '03-01-2024 00:00:00' AND '03-31-2024 23:59:59'"
        /// (month first, as the dashboard's other date conditions).
        /// </summary>
        public static string GetWhereDataFiltro(string campo, DateTime inicio, DateTime fim)
        {
            return string.Format(" {0} BETWEEN '{1} 00:00:00' AND '{2} 23:59:59'", campo,
                inicio.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), fim.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Condition of a date filter on whether the date is filled (the numbers of
        /// Enumerador.Bi.DataEscolhidoValor): 0 wants it empty, any other value filled.
        /// </summary>
        public static string GetWhereDataFiltroOutroValor(byte tipo, string campo)
        {
            return string.Format(" {0} {1}", campo, tipo == 0 ? "IS NULL" : "IS NOT NULL");
        }
    }
}
