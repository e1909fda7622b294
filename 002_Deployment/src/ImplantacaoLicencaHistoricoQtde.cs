/*
 * Builds SQL to find licence quantity-history rows by GUID, to insert one under a licence period,
 * and to set its Conclusao.
 */
using System;
using System.Globalization;

namespace Deployment
{
    public static class ImplantacaoLicencaHistoricoQtde
    {
        public static string Select(Guid guid)
        {
            return string.Format(@"SELECT ID FROM Gerencia.LicencaHistoricoQtde WHERE GUID = '{0}'", guid.ToString());
        }

        public static string Insert(long licencaPeriodoId, Guid guid, DateTime inicio, short qtde, decimal valor, byte licencaTipoId)
        {
            // valor is formatted with the invariant culture, so the decimal separator is always a
            // dot: 1234.5m becomes '1234.5' on any machine culture. inicio keeps only its date
            // part.
            return string.Format(@"INSERT INTO Gerencia.LicencaHistoricoQtde(LicencaPeriodoID, GUID, Inclusao, Edicao, Inicio, Qtde, Valor, LicencaTipoID)  VALUES({0},'{1}' ,GETDATE(), GETDATE(),'{2}', {3}, '{4}', {5})", licencaPeriodoId, guid, inicio.ToString("yyyy-MM-dd"), qtde, valor.ToString(CultureInfo.InvariantCulture), licencaTipoId);
        }

        public static string Update(long licencaHistoricoId, DateTime conclusao)
        {
            // Only the row with the given ID is closed, and the time part of conclusao is dropped.
            return string.Format(@"UPDATE Gerencia.LicencaHistoricoQtde SET Conclusao = '{0}' WHERE ID = {1}", conclusao.ToString("yyyy-MM-dd"), licencaHistoricoId);
        }
    }
}
