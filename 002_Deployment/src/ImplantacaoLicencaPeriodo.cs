/*
 * Builds SQL to find a licence period by GUID and to insert a new one.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoLicencaPeriodo
    {
        public static string Select(Guid guid)
        {
            return string.Format(@"SELECT ID FROM Gerencia.LicencaPeriodo WHERE GUID = '{0}'", guid.ToString());
        }

        public static string Insert(long licencaId, DateTime inicio, string conclusao, Guid guid)
        {
            // conclusao is spliced in unquoted, so the caller supplies a complete SQL value such
            // as NULL or a quoted date.
            return string.Format(@"INSERT INTO Gerencia.LicencaPeriodo(LicencaID, Inicio, Conclusao, GUID, Inclusao, Edicao)  VALUES({0}, '{1}', {2}, '{3}', GETDATE(), GETDATE())", licencaId, inicio.ToString("yyyy-MM-dd"), conclusao, guid.ToString());
        }
    }
}
