/*
 * Builds SQL to list a company's establishments and to insert a head-office establishment. It
 * picks one of two column sets depending on whether an address was supplied.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoEstabelecimento
    {
        public static string Select(int empresaId)
        {
            return string.Format(@"SELECT ID, GUID, Nome, CNPJ FROM dbo.Estabelecimento WHERE EmpresaID = {0}", empresaId);
        }

        public static string Insert(int empresaId, string nome, string cnpjcpf, string logradouro, string numero, string bairro, string complemento, int municipioId, string cep)
        {
            // A null or empty logradouro takes the short form. CEP, bairro, complemento, numero
            // and municipioId are ignored, and Numero is stored as 0.
            if (string.IsNullOrEmpty(logradouro))
            {
                return string.Format(@"INSERT INTO Estabelecimento(GUID, Inclusao, Edicao, Codigo, EmpresaID, Nome, Matriz, CNPJ, Regime, Numero) VALUES(NEWID(), GETDATE(), GETDATE(), 1, {0}, '{1}', 1, '{2}', 3, 0)", empresaId, (nome ?? string.Empty).Replace("'", "''"), (cnpjcpf ?? string.Empty).Replace("'", "''"));
            }
            else
            { 
            // Here logradouro is known to be non-empty, so it is escaped without a null check.
            // Every other string is coalesced to empty and quote-doubled, and municipioId is
            // written unquoted.
            return string.Format(@"INSERT INTO Estabelecimento(GUID, Inclusao, Edicao, Codigo, EmpresaID, Nome, Matriz, CNPJ, Regime, CEP, Logradouro, Numero, Bairro, Complemento, MunicipioID) VALUES(NEWID(), GETDATE(), GETDATE(), 1, {0}, '{1}', 1, '{2}', 3, '{3}', '{4}', '{5}', '{6}', '{7}', {8})", empresaId, (nome ?? string.Empty).Replace("'", "''"), (cnpjcpf ?? string.Empty).Replace("'", "''"), (cep ?? string.Empty).Replace("'", "''"), logradouro.Replace("'", "''"), (numero ?? string.Empty).Replace("'", "''"), (bairro ?? string.Empty).Replace("'", "''"), (complemento ?? string.Empty).Replace("'", "''"), municipioId);
            }
        }
    }
}
