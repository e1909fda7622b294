/*
 * Returns a connection string for another database: a nomeNovoBanco containing "Server=" is taken
 * as a complete connection string and returned as is; otherwise the second ';' segment becomes
 * "Database=" plus that name.
 */
using System;
using System.Security.Cryptography;

namespace Infra.Information
{
    public static class Configuracao
    {
        public static string GetConexao(string connectionString, string nomeNovoBanco)
        {
            if (nomeNovoBanco.Contains("Server="))
                return nomeNovoBanco;

            var dbName = connectionString.Split(';')[1];
            // For example, "Server=x;Database=a;User Id=u" with "b" gives
            // "Server=x;Database=b;User Id=u". Replace swaps every occurrence of that segment, and
            // a string with no ';' throws.
            connectionString = connectionString.Replace(dbName, "Database=" + nomeNovoBanco);
            return connectionString;
        }
    }
}
