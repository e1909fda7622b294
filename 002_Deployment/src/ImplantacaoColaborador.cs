/*
 * Builds SQL to list a company's Pessoa rows and to insert one as an active collaborator.
 */
using System;

namespace Deployment
{
    public static class ImplantacaoColaborador
    {
        public static string Select(int empresaId)
        {
            return string.Format(@"SELECT ID FROM dbo.Pessoa WHERE EmpresaID = {0}", empresaId);
        }

        public static string Insert(string nome, int empresaId)
        {
            // The escaped name fills both Nome and Apelido. Codigo is fixed at '1' and Admissao
            // takes the insert time.
            return  string.Format(@"INSERT INTO Pessoa(GUID, Inclusao, Edicao, Admissao, Codigo, Nome, Apelido, Ativo, Colaborador , Tipo, Origem, EmpresaID) VALUES(NEWID(), GETDATE(), GETDATE(), GETDATE(), '1', '{0}', '{0}', 1, 1,1,0, {1})", (nome ?? string.Empty).Replace("'", "''"), empresaId);
        }
    }
}
