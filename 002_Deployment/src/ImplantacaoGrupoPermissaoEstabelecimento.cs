/*
 * Builds SQL to look up role links for an establishment and to insert one such link.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoGrupoPermissaoEstabelecimento
    {
        public static string Select(long estabelecimentoId)
        {
            return string.Format(@"SELECT ID FROM Seguranca.GrupoPermissaoEstabelecimento WHERE EstabelecimentoID = {0}", estabelecimentoId);
        }

        public static string Insert(string grupoPermissaoId, long estabelecimentoId)
        {
            // Acesso is always written as 1. The role id is quote-escaped and the establishment id
            // is written bare.
            return string.Format(@"INSERT INTO Seguranca.GrupoPermissaoEstabelecimento  (GrupoPermissaoID, EstabelecimentoID, Acesso ) VALUES('{0}', {1}, 1)", (grupoPermissaoId ?? string.Empty).Replace("'", "''"), estabelecimentoId);
        }
    }
}
