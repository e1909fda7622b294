/*
 * Company-scoped lookups for people (Pessoa): LINQ queries through the EF context for name, phone,
 * document, code and GUID searches, and raw SQL through context.Database for the next code,
 * mailing-list phones and active or inactive counts. Every query filters by EmpresaID, and most
 * also keep only Status == 0. Single-record lookups return the first match or null, and list
 * lookups cap their size with Take. Combo-box methods return name-ordered ComboBoxGrandeID queries
 * that run only when enumerated. The next code can be computed in memory (GetProximoCodigo) or in
 * the database (GetProximoCodigoSQL); both ignore non-numeric codes and add one to the largest.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Infra.Validation;
using Models.dbo;
using Repository;
using ViewModels.Componente;
using ViewModels.PDV;
using System.Data.Entity.Infrastructure;
using NLog;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Models.dbo.Pessoa>
    {
        /// <summary>
        /// The name match is a case-insensitive substring, done by upper-casing both sides. With no
        /// OrderBy, which limiteRegistros rows come back is left to the database.
        /// </summary>
        public List<Pessoa> ObterTodosPorNome(string nome, int empresaId, int limiteRegistro)
        {
            return context.Pessoa.Where(x => x.EmpresaID == empresaId && x.Nome.ToUpper().Contains(nome.ToUpper()) && x.Status == 0)
                          .Take(limiteRegistro)
                          .ToList();
        }

        public List<Pessoa> ObterClientePorNome(string nome, int empresaId, int limiteRegistro)
        {
            return context.Pessoa.Where(x => x.EmpresaID == empresaId && x.Cliente == true && x.Nome.ToUpper().Contains(nome.ToUpper()) && x.Status == 0)
                          .Take(limiteRegistro)
                          .ToList();
        }

        /// <summary>
        /// Several people can contain the same fragment, for example "ana", and with no ordering
        /// any one of them may be returned.
        /// </summary>
        public Pessoa ObterPorNome(string nome, int empresaId)
        {
            return context.Pessoa.FirstOrDefault(f => f.EmpresaID == empresaId && f.Nome.ToUpper().Contains(nome.ToUpper()) && f.Ativo && f.Status == 0);
        }

        public Pessoa ObterPorTelefone(string telefone, int empresaId)
        {
            // ToList loads every contact row before filtering in memory. Both texts go through
            // RemoverCaracteresEspeciais and Trim, then Descricao, or else Observacao, must
            // contain the search text. A contact with an empty Descricao is skipped even when its
            // Observacao would match.
            var c = context.PessoaContato.ToList().FirstOrDefault(x => !String.IsNullOrEmpty(x.Descricao) ? (Infra.Resource.Caracteres.RemoverCaracteresEspeciais(x.Descricao, true).Trim().Contains(Infra.Resource.Caracteres.RemoverCaracteresEspeciais(telefone, true).Trim())
                                                                                                       || (!String.IsNullOrEmpty(x.Observacao) ? Infra.Resource.Caracteres.RemoverCaracteresEspeciais(x.Observacao, true).Trim().Contains(Infra.Resource.Caracteres.RemoverCaracteresEspeciais(telefone, true).Trim()):false)) && x.Pessoa.EmpresaID == empresaId : false);
            // The result is the person who owns the first matching contact.
            if (c != null)
                return c.Pessoa;
            else
                return null;
        }

        public Pessoa ObterColaboradorPorIdentificacao(int empresaId, string identificacao)
        {
            return context.Pessoa.FirstOrDefault(f => f.Identificacao == identificacao && f.Colaborador && f.EmpresaID == empresaId && f.Status == 0);
        }

        public override long GetProximoCodigo(int empresaID)
        {
            // TryParse runs in memory after ToList, and a non-numeric code counts as 0. For codes
            // "7", "12" and "A3" the values are 7, 12 and 0, so the maximum is 12 and the result
            // is 13. A company with no people gets 1.
            return Convert.ToInt64(ObterTodos().Any(x => x.EmpresaID == empresaID) ? ObterTodos().Where(x => x.EmpresaID == empresaID).ToList().Max(x => { long n; return long.TryParse(x.Codigo, out n) ? n : 0L; }) : 0) + 1;
        }

        public Int64 GetProximoCodigoSQL(int empresaId)
        {
            // ISNULL turns an empty result into 0, so the first code is 1, the same as
            // GetProximoCodigo. empresaId is an int and is written straight into the text.
            string sql = string.Format(@"SELECT ISNULL(MAX(Cast(Case When IsNumeric(Codigo) = 1 Then Codigo Else null End AS bigint)), 0) Codigo
                            FROM
	                            Pessoa
                            WHERE
	                            EmpresaID = {0}
                                ", empresaId);

            return Convert.ToInt64(context.Database.SqlQuery<Int64>(sql).FirstOrDefault()) + 1;
        }

        public Pessoa ObterPorCodigo(string codigo, int empresaId)
        {
            return context.Pessoa.FirstOrDefault(f => f.Codigo == codigo && f.EmpresaID == empresaId && f.Ativo && f.Status == 0);
        }

        public Pessoa ObterPorCodigoAtivoDetachado(string codigo, int empresaId)
        {
            // AsNoTracking means the context does not track the returned entity, so SaveChanges
            // ignores changes made to it unless it is attached.
            return context.Pessoa.AsNoTracking().FirstOrDefault(x => x.Ativo && x.Codigo == codigo && x.EmpresaID == empresaId && x.Status == 0);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosContadoresComboBox(int empresaId)
        {
            // The query runs when the caller enumerates it, so the context must still be alive at
            // that point.
            return context.Pessoa
                          .Where(x => x.Contador && x.EmpresaID == empresaId && x.Status == 0)
                          .Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome })
                          .OrderBy(o => o.nome);
        }

        public Pessoa ObterPorCnpj(string cnpj, int empresaId)
        {
            // Both CPF and CNPJ are compared for exact equality after this formatting, so stored
            // values must be in the same format.
            cnpj = DocumentoValidacao.FormatarCpfCnpj(cnpj);
            return context.Pessoa.FirstOrDefault(f => f.CNPJ == cnpj && f.EmpresaID == empresaId && f.Ativo && f.Status == 0);
        }

        public Pessoa ObterPorCpf(string cpf, int empresaId)
        {
            cpf = DocumentoValidacao.FormatarCpfCnpj(cpf);
            return context.Pessoa.FirstOrDefault(f => f.CPF == cpf && f.EmpresaID == empresaId && f.Ativo && f.Status == 0);
        }

        public Pessoa ObterPorPis(string pis, int empresaId)
        {
            // The PIS is compared exactly as given, with no formatting, unlike CPF and CNPJ.
            return context.Pessoa.FirstOrDefault(f => f.PIS == pis && f.EmpresaID == empresaId && f.Ativo && f.Status == 0);
        }

        public Pessoa ObterPorGuid(Guid guid, int empresaId)
        {
            // There is no Status or Ativo filter, so removed and inactive people are found too.
            return context.Pessoa.FirstOrDefault(x => x.GUID == guid && x.EmpresaID == empresaId);
        }

        public bool ExistePessoaComEsseGuid(Guid guid, int empresaId)
        {
            return context.Pessoa.Any(x => x.GUID == guid && x.EmpresaID == empresaId);
        }

        public List<MalaDiretaViewModel> ObterTelefonesMalaDireta(int empresaId, string nome)
        {
            // An empty name makes the LIKE pattern '%%', which matches every name.
            if (nome == "*")
                nome = "";

            // Only Tipo 2 contacts are joined, and a person with several of them yields one row
            // per contact.
            string sql = string.Format(@"SELECT 
	                                P.Nome,
	                                PC.Descricao Telefone
                                FROM 
	                                Pessoa P
	                                INNER JOIN PessoaContato PC ON P.ID = PC.PessoaID AND PC.Tipo = 2
                                WHERE 
	                                P.EmpresaID = {0}
                                    AND P.Nome LIKE '%' + @nome + '%'", empresaId);

            // The aliases Nome and Telefone must match the MalaDiretaViewModel properties for the
            // rows to be filled.
            return context.Database.SqlQuery<MalaDiretaViewModel>(sql, new SqlParameter("@nome", nome ?? "")).ToList();
        }

        public Int32 ObterTodosAtivoInativoCount(int empresaId, bool ativo, string andWhere = "")
        {
            string ativoValue = (ativo) ? "1" : "0";

            // andWhere is appended verbatim after the fixed conditions, so it has to be empty or
            // start with AND. There is no Status filter.
            string sql = string.Format(@"SELECT 
	                                COUNT(*)
                                FROM 
	                                Pessoa P	                                
                                WHERE 
	                                P.EmpresaID = {0} AND P.Ativo = {1} {2}", empresaId, ativoValue, andWhere);

            // COUNT always returns exactly one row.
            return context.Database.SqlQuery<Int32>(sql).FirstOrDefault();
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosFornecedoresToComboBox(int empresaId)
        {
            return context.Pessoa.AsNoTracking()
                .Where(x => x.EmpresaID == empresaId && x.Fornecedor && x.Status == 0 && x.Ativo && x.Status == 0)
                .Select(x => new ComboBoxGrandeID() { id = x.ID, nome = x.Nome })
                .OrderBy(x => x.nome);
        }

        public bool ExisteRegistroComDuplicacaoCpf(string cpf, long id, int empresaId)
        {
            // id is the record being saved, so that record never counts as its own duplicate.
            return context.Pessoa.Any(x => x.CPF.ToLower() == cpf.ToLower() && x.ID != id && x.EmpresaID == empresaId && x.Status == 0);
        }

        public bool ExisteRegistroComDuplicacaoCnpj(string cnpj, long id, int empresaId)
        {
            return context.Pessoa.Any(x => x.CNPJ.ToLower() == cnpj.ToLower() && x.ID != id && x.EmpresaID == empresaId && x.Status == 0);
        }

        public bool ExisteRegistroComDuplicacaoRg(string rg, long id, int empresaId)
        {
            // Unlike the CPF and CNPJ checks, there is no Status filter, so a removed person still
            // counts as a duplicate RG.
            return context.Pessoa.Any(x => x.RG.ToLower() == rg.ToLower() && x.ID != id && x.EmpresaID == empresaId);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosExcluidosToComboBox(int empresaId)
        {
            // Lists Status 1 records, the opposite of the other combos, and adds codigo to each
            // item.
            return context.Pessoa.AsNoTracking()
                .Where(w => w.EmpresaID == empresaId && w.Status == 1)
                .Select(x => new ComboBoxGrandeID() { id = x.ID, nome = x.Nome, codigo = x.Codigo })
                .OrderBy(x => x.nome);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosColaboradoresToComboBox(int empresaId)
        {
            return context.Pessoa.AsNoTracking()
                .Where(w => w.Colaborador && w.EmpresaID == empresaId && w.Status == 0)
                .Select(x => new ComboBoxGrandeID() { id = x.ID, nome = x.Nome })
                .OrderBy(x => x.nome);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosColaboradoresPorDepartamentoToComboBox(int empresaId, int departamentoId)
        {
            // People with no department are excluded by the null test before the value is
            // compared.
            return context.Pessoa.AsNoTracking()
                .Where(w => w.Colaborador && w.EmpresaID == empresaId && w.Status == 0 && w.DepartamentoID != null && w.DepartamentoID.Value == departamentoId)
                .Select(x => new ComboBoxGrandeID() { id = x.ID, nome = x.Nome })
                .OrderBy(x => x.nome);
        }
    }
}
