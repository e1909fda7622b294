/*
 * Builds SQL to find a licence module by GUID, to add a module to a licence at zero value, and to
 * close a licence's open modules.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoLicencaModulo
    {
        public static string Select(Guid guid)
        {
            return string.Format(@"SELECT ID FROM Gerencia.LicencaModulo WHERE GUID = '{0}'", guid.ToString());
        }

        public static string Insert(long licencaId, short moduloId, DateTime inicio, Guid guid)
        {
            // Valor and ValorRepresentante both start at 0, and inicio is written as a date with
            // no time.
            return string.Format(@"INSERT INTO Gerencia.LicencaModulo(LicencaID, ModuloID, Inicio, Inclusao, Edicao, GUID, Valor, ValorRepresentante)  VALUES({0}, {1}, '{2}', GETDATE(), GETDATE(), '{3}', 0, 0)", licencaId, moduloId, inicio.ToString("yyyy-MM-dd"), guid);
        }

        public static string UpdateFinalizaModulosAtivos(long licencaId, DateTime data)
        {
            // The placeholders appear in reverse order of the arguments. Only rows with Conclusao
            // IS NULL are touched, so modules already closed keep their date.
            return string.Format(@"UPDATE Gerencia.LicencaModulo SET Conclusao = '{1}'  WHERE LicencaID = {0} AND Conclusao IS NULL", licencaId, data.ToString("yyyy-MM-dd"));
        }
    }
}
