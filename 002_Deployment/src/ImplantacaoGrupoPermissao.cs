/*
 * Builds SQL to list a company's role ids in AspNetRoles and to create an administrators role for
 * it.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoGrupoPermissao
    {
        public static string Select(int empresaId)
        {
            return string.Format(@"SELECT Id FROM dbo.AspNetRoles WHERE EmpresaID = {0}", empresaId);
        }

        public static string Insert(string grupoPermissaoId, int empresaId)
        {
            // The escaped id is used twice, so id abc yields Name Administradoresabc. Start and
            // end hours are both midnight, and all seven weekday flags are set to 1.
            return string.Format(@"INSERT INTO AspNetRoles  (Id, Name, Discriminator, Descricao, AcessoHoraInicio, AcessoHoraFim, AcessoDomingo, AcessoSegunda,  AcessoTerca, AcessoQuarta, AcessoQuinta, AcessoSexta, AcessoSabado, EmpresaID) VALUES('{0}', 'Administradores{0}', 'GrupoPermissao','Administradores', '00:00:00.0000000', '00:00:00.0000000', 1, 1, 1, 1, 1, 1, 1, {1})", (grupoPermissaoId ?? string.Empty).Replace("'", "''"), empresaId);
        }
    }
}
