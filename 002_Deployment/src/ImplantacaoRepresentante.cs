/*
 * Builds SQL that finds a representative's ID by its GUID.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoRepresentante
    {
        public static string Select(Guid guid)
        {
            return string.Format(@"SELECT ID FROM Gerencia.Representante WHERE GUID = '{0}'", guid.ToString());
        }
    }
}
