/*
 * Builds SQL to find a company by GUID, to insert one, and to run the stock-closing procedure for
 * a company and an optional establishment.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoEmpresa
    {
        public static string Select(Guid guid)
        {
            // The interpolated text becomes a format with no arguments. The default Guid text has
            // no braces, so it passes through unchanged.
            return string.Format($"SELECT ID FROM dbo.Empresa WHERE GUID = '{guid.ToString()}'");
        }

        public static string Insert(Guid empresaGuid, string participanteNome, string participanteCnpjCpf)
        {
            // The escaped name fills both Nome and RazaoSocial, and the CNPJ/CPF goes into
            // CNPJBase.
            return string.Format(@"INSERT INTO dbo.Empresa(GUID, Inclusao, Edicao, Codigo, Nome, Ativo, CNPJBase, RazaoSocial, Logo, MultiEmpresa) VALUES('{0}', GETDATE(), GETDATE(), '1', '{1}', 1, '{2}', '{1}', NULL,1)", empresaGuid, (participanteNome ?? string.Empty).Replace("'", "''"), (participanteCnpjCpf ?? string.Empty).Replace("'", "''"));
        }

        public static string FechamentoEstoque(int EmpresaID, Nullable<long> EstabelecimentoID, DateTime data)
        {
            // A null establishment is sent as the literal NULL. The milliseconds are always
            // written as .997, so a time of 14:05:09.123 comes out as 14:05:09.997 after the
            // yyyyMMdd date.
            return string.Format("EXECUTE [Estoque].[sp_FechamentoEstoque] {0}, {1},'{2}'", EmpresaID, EstabelecimentoID.HasValue ? EstabelecimentoID.Value.ToString() : "NULL", data.ToString("yyyyMMdd HH:mm:ss.997"));
        }
    }
}
