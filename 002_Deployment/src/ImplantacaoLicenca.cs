/*
 * Builds SQL for a company's Gerencia.Licenca rows: lookup, insert, and setting or clearing
 * Conclusao.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoLicenca
    {
        public static string Select(int empresaId)
        {
            return string.Format(@"SELECT ID FROM Gerencia.Licenca WHERE EmpresaID = {0}", empresaId);
        }

        public static string Insert(int empresaId, byte tipo, string representanteId)
        {
            // representanteId is placed without quotes, so the caller must pass text that is
            // already a valid SQL value, such as a number or NULL.
            return string.Format(@" INSERT INTO Gerencia.Licenca(EmpresaID, Inicio, Tipo, RepresentanteID) VALUES({0}, GETDATE(), {1}, {2})", empresaId, tipo, representanteId);
        }

        public static string Desativar(int empresaId, DateTime data)
        {
            // Every licence row of the company gets the date as yyyy-MM-dd, with the time dropped.
            // Ativar later clears it back to NULL for the same rows.
            return string.Format(@" UPDATE Gerencia.Licenca SET Conclusao = '{0}' WHERE EmpresaID = {1}", data.ToString("yyyy-MM-dd"), empresaId);
        }

        public static string Ativar(int empresaId)
        {
            return string.Format(@" UPDATE Gerencia.Licenca SET Conclusao = null WHERE EmpresaID = {0}", empresaId);
        }
    }
}
