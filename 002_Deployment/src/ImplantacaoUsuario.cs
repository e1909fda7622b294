/*
 * Builds SQL to list a company's users, to insert a user tied to a role, a Pessoa, a company and
 * an establishment, and to list users with their person data.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoUsuario
    {
        public static string Select(int empresaId)
        {
            return string.Format(@"SELECT Id FROM dbo.AspNetUsers WHERE EmpresaID = {0}", empresaId);
        }

        public static string Insert(string usuarioId, string email, string grupoPermissaoId, long colaboradorId, int empresaId, long estabelecimentoId)
        {
            // usuarioId fills both Id and SecurityStamp, and email fills both Email and UserName.
            // The user starts active, as company owner and support, with email and phone
            // unconfirmed, two-factor off and lockout off.
            return string.Format(@"INSERT INTO AspNetUsers(Id, Email, EmailConfirmed, PasswordHash, SecurityStamp, UserName,GUID, Inclusao, Edicao,  GrupoPermissaoID, PessoaID, EmpresaID, EstabelecimentoID, ResponsavelEmpresa, Ativo, PhoneNumberConfirmed, TwoFactorEnabled, LockoutEnabled, AccessFailedCount, Suporte)  VALUES('{0}', '{1}', 0, 'PASSWORD_HASH_PLACEHOLDER', '{0}', '{1}', NEWID(), GETDATE(), GETDATE(),'{2}', {3}, {4}, {5}, 1, 1, 0, 0, 0, 0, 1)", (usuarioId ?? string.Empty).Replace("'", "''"), (email ?? string.Empty).Replace("'", "''"), (grupoPermissaoId ?? string.Empty).Replace("'", "''"), colaboradorId, empresaId, estabelecimentoId);
        }

        public static string SelectUsuariosEColaboradores(int empresaId)
        {
            // The inner join leaves out users whose PessoaID has no matching Pessoa row.
            return string.Format(@"SELECT U.ResponsavelEmpresa, P.Nome , P.Apelido, U.Email, U.Ativo
                                        FROM dbo.AspNetUsers U
                                        INNER JOIN Pessoa P ON U.PessoaID = P.ID  WHERE U.EmpresaID = {0}", empresaId);
        }
    }
}
