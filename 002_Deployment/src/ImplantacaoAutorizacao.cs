/*
 * Builds T-SQL text for the Seguranca schema: it looks up and inserts one role's authorization on
 * an authorizable item, keyed by role id, key and item id, and lists authorizable items by module.
 * Nothing here runs the SQL.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoAutorizacao
    {
        public static string Select(string grupoPermissaoId, string chave, long autorizavelId)
        {
            // Each string input is null-coalesced to empty and has its single quotes doubled, so
            // O'Brien becomes 'O''Brien' inside the literal. The long id is written bare.
            return string.Format(@"SELECT Id FROM Seguranca.Autorizacao WHERE AspNetRolesId = '{0}' AND AutorizavelChave =  '{1}' AND AutorizavelID = {2}", (grupoPermissaoId ?? string.Empty).Replace("'", "''"), (chave ?? string.Empty).Replace("'", "''"), autorizavelId);
        }

        public static string Insert(string grupoPermissaoId, string chave, long id)
        {
            return string.Format(@"INSERT INTO Seguranca.Autorizacao  (GUID, Inclusao, Edicao, AspNetRolesId, AutorizavelChave, AutorizavelID)  VALUES(NEWID(), GETDATE(), GETDATE(), '{0}', '{1}', {2})", (grupoPermissaoId ?? string.Empty).Replace("'", "''"), (chave ?? string.Empty).Replace("'", "''"), id);
        }

        public static string SelectByModulos(string modulos)
        {
            // modulos goes into IN (...) verbatim, so the caller passes a ready list such as
            // 1,2,5.
            return string.Format(@"SELECT * FROM Seguranca.Autorizavel WHERE ModuloID IN ({0})", modulos);
        }
    }
}
