/*
 * Builds and runs the participant (Pessoa) search queries for one company, and handles soft
 * removal and restoring of a participant. The listing methods build a T-SQL string clause by
 * clause from a PessoaCondicaoViewModel and collect SqlParameters alongside it. They pass both to
 * the EF context's SqlQuery, which maps result columns onto ParticipanteViewModel by name.
 * ObterParticipantesPorScriptSQLWeb uses an ElasticSearchService instead when the user's company
 * has ConsultaIndexada set, and Excluir updates that same index after saving. Excluir and
 * Recuperar write an audit record through AuditoriaRepository before saving the context, and
 * GetJson flattens Pessoa entities and their child collections into anonymous objects.
 */
using Dapper;
using Infra.Resource;
using Integration;
using Microsoft.AspNet.Identity;
using Models.dbo;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Financeiro;
using Repository.Seguranca;
using RestSharp;
using ServicoViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Cadastro;
using ViewModels.dbo;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Pessoa>
    {
        /// <summary>
        /// Returns participants matching condicoes, either from the search index or from SQL.
        /// limiteRegistros caps the row count: 0 means no TOP clause in the SQL path, but it
        /// becomes 100 in the indexed path.
        /// </summary>
        public IList<ParticipanteViewModel> ObterParticipantesPorScriptSQLWeb(PessoaCondicaoViewModel condicoes, Usuario usuario, int limiteRegistros = 0)
        {
            var lista = new List<ParticipanteViewModel>();

            // The company flag chooses the source. The index branch returns early, so none of the
            // SQL below runs for such companies.
            if (usuario.Empresa.ConsultaIndexada)
            {
                var _elasticSearch = new ElasticSearchService(usuario.Empresa.GUID);
                if (limiteRegistros == 0) limiteRegistros = 100; // default indexação
                var pessoaConsultaIndexada = _elasticSearch.BuscaParticipantes(condicoes, limiteRegistros);
                // Index hits are converted to the same view model, so callers get one shape
                // whichever source answered.
                lista = _elasticSearch.ConverteIndexadaEmViewModelLista(pessoaConsultaIndexada);
                return lista;
            }
            else
            {
                // The query is built by concatenation in a fixed order: SELECT list, contact OUTER
                // APPLY, address OUTER APPLY, joins, WHERE filters, GROUP BY, ORDER BY. Each
                // fragment starts with whitespace so clauses don't run together.
                var sql = $@" SELECT ";
                var parametros = new List<SqlParameter>();

                if (limiteRegistros > 0)
                {
                    // TOP must come right after SELECT and before the column list, which is why it
                    // is appended first. For example, a limit of 50 gives " SELECT  TOP 50 ...
                    // P.ID, ...".
                    sql += " TOP " + limiteRegistros.ToString();
                }

                // The aliases Municipio, UF and ContatoTelefone must match ParticipanteViewModel
                // property names, because SqlQuery maps by column name. The contact APPLY picks at
                // most one contact of type 1, 2 or 3 per person. Its TOP 1 has no ORDER BY, so
                // when several contacts qualify, SQL Server decides which one is returned.
                sql += @"       P.ID,
	                        P.Ativo,
	                        P.Codigo,
	                        P.Nome,
	                        P.CPF,
	                        P.CNPJ,
	                        P.Tipo,
	                        P.Cliente,
	                        P.Fornecedor,
	                        P.Colaborador,
                            P.Transportador,
	                        PE_OA.CEP,
	                        PE_OA.Logradouro,
	                        PE_OA.Numero,
	                        PE_OA.Bairro,
	                        PE_OA.Complemento,
	                        M.Nome Municipio,
	                        UF.Sigla UF,
                            PC_OA.Descricao ContatoTelefone
                        FROM
	                        dbo.Pessoa P
                            OUTER APPLY (
                                            SELECT TOP 1 * FROM dbo.PessoaContato PC 
											WHERE 
												PC.PessoaID = P.ID 
												AND (PC.Tipo = 1 OR PC.Tipo = 2 OR PC.Tipo = 3)";

                // The phone/e-mail filter sits inside the contact APPLY, so the contact picked is
                // one that matches the search. The WHERE repeat further down then drops persons
                // who have no such contact, since their PC_OA columns are NULL.
                if (!string.IsNullOrEmpty(condicoes.ContatoTelefone))
                {
                    // Takes the digits-only form of the input. If it is numeric, the input is
                    // treated as a phone; otherwise the raw input is tried as an e-mail. Input
                    // that is neither adds no contact filter at all, here or in the WHERE.
                    var telefoneNormalizado = Caracteres.RemoverCaracteresEspeciais(condicoes.ContatoTelefone, true);
                    if (Caracteres.IsNumeric(telefoneNormalizado))
                    {
                        // Produces the masked layout some rows store, e.g. 11987654321 becomes
                        // "(11) 98765-4321". A row matches if its digits-stripped description
                        // contains the input digits, or if it equals this masked string exactly.
                        string telefoneFormatado = String.Format("{0:(00) 00000-0000}", Convert.ToInt64(telefoneNormalizado));

                        parametros.Add(new SqlParameter("@TelefoneNormalizado", telefoneNormalizado));
                        parametros.Add(new SqlParameter("@TelefoneFormatado", telefoneFormatado));
                        sql += " AND (dbo.fncRemoveCaracteresEspeciais(PC.Descricao) LIKE '%' + @TelefoneNormalizado + '%' OR PC.Descricao = @TelefoneFormatado )";
                    }
                    else if (Caracteres.IsValidEmail(condicoes.ContatoTelefone))
                    {
                        // For an e-mail, the raw input is used both for the contains match on the
                        // stripped description and for the exact match.
                        parametros.Add(new SqlParameter("@ContatoTelefone", condicoes.ContatoTelefone));
                        sql += " AND (dbo.fncRemoveCaracteresEspeciais(PC.Descricao) LIKE '%' + @ContatoTelefone + '%' OR PC.Descricao = @ContatoTelefone )";
                    }
                }

                sql += @"                     ) pc_oa";

                sql += "         OUTER APPLY (";
                // Only addresses of type 1 are considered, at most one per person.
                sql += @"                            SELECT TOP 1 * FROM dbo.PessoaEndereco PE WHERE PE.PessoaID = P.ID AND PE.Tipo = 1	";

                // Like the contact filter, the street filter sits inside the APPLY to choose a
                // matching address and is repeated in the WHERE to exclude persons without one.
                // That WHERE line reuses the @Logradouro parameter added here.
                if (!string.IsNullOrEmpty(condicoes.Logradouro))
                {
                    parametros.Add(new SqlParameter("@Logradouro", condicoes.Logradouro));
                    sql += " AND PE.Logradouro LIKE '%' + @Logradouro + '%' ";
                }

                if (!string.IsNullOrEmpty(condicoes.Cep))
                {
                    var cep = Caracteres.RemoverCaracteresEspeciais(condicoes.Cep, true);
                    long cepNumerico;
                    // Stored CEPs may be plain or masked, so both forms are compared. Example:
                    // "01310-100" is stripped to "01310100", parsed to 1310100 and formatted back
                    // to "01310-100", which restores the leading zero. Input that doesn't parse is
                    // used unchanged for both parameters.
                    var cepFormatado = long.TryParse(cep, out cepNumerico) ? String.Format("{0:00000-000}", cepNumerico) : cep;
                    parametros.Add(new SqlParameter("@Cep", cep));
                    parametros.Add(new SqlParameter("@CepFormatado", cepFormatado));
                    sql += " AND (PE.CEP = @Cep OR PE.CEP = @CepFormatado )";
                }

                sql += "                     ) pe_oa";

                sql += @"                LEFT JOIN dbo.Municipio M ON pe_oa.MunicipioID = M.ID";
                sql += @"                LEFT JOIN dbo.UF UF ON M.UFID = UF.ID";
                sql += @"            WHERE";
                // EmpresaID and the Status number are written straight into the text. Status here
                // is the record state, separate from the Ativo flag filtered next.
                sql += $@"   P.EmpresaID = { condicoes.EmpresaID.ToString() } AND P.Status = { (byte)Status.Ativo } ";

                if (!condicoes.TodosAtivosInativos)
                {
                    sql += @"        AND P.Ativo = " + (condicoes.Ativo ? 1 : 0).ToString();
                }

                // An ID of 0 or less means no ID filter; Tipo below follows the same convention.
                if (condicoes.ID > 0)
                {
                    sql += " AND P.ID = " + condicoes.ID.ToString();
                }

                if (!string.IsNullOrEmpty(condicoes.Codigo))
                {
                    parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                    sql += " AND P.Codigo = @Codigo";
                }

                if (!string.IsNullOrEmpty(condicoes.Nome) && condicoes.Nome != "*")
                {
                    // Accents are removed here and again by dbo.fncRemoverAcentos on the
                    // parameter. This line also writes the stripped name back into the caller's
                    // condicoes object. A name of "*" means no name filter.
                    condicoes.Nome = Caracteres.RemoverAcentos(condicoes.Nome);
                    parametros.Add(new SqlParameter("@Nome", condicoes.Nome));
                    sql += " AND (P.Nome LIKE '%' + dbo.fncRemoverAcentos(@Nome, 0) + '%' OR P.RazaoSocial LIKE '%' + dbo.fncRemoverAcentos(@Nome, 0) + '%')";
                }

                if (condicoes.Tipo > 0)
                {
                    sql += " AND P.Tipo = " + condicoes.Tipo.ToString();
                }

                // Depends on @Logradouro having been added in the address APPLY section. When no
                // address matched, PE_OA.Logradouro is NULL, the LIKE is not true, and the person
                // is excluded.
                if (!string.IsNullOrEmpty(condicoes.Logradouro))
                {
                    sql += " AND PE_OA.Logradouro LIKE '%' + @Logradouro + '%' ";
                }

                if (!string.IsNullOrEmpty(condicoes.Municipio))
                {
                    parametros.Add(new SqlParameter("@Municipio", condicoes.Municipio));
                    // Prefix match on the municipality name, unlike the contains match used for
                    // names and streets.
                    sql += " AND M.Nome LIKE @Municipio + '%' ";
                }

                // Reuses @Cep and @CepFormatado, which were added in the address APPLY section.
                if (!string.IsNullOrEmpty(condicoes.Cep))
                {
                    sql += " AND (PE_OA.CEP = @Cep OR PE_OA.CEP = @CepFormatado )";
                }

                // CPF and CNPJ share one parenthesised group joined with OR. CPF alone yields "
                // AND ((cpf match))". With a CNPJ too, the CPF part leaves one parenthesis open
                // and the CNPJ part appends " OR (cnpj match))" to close it. CNPJ alone opens with
                // " AND (". Input is stripped to digits and passed to Convert.ToInt64, so
                // non-numeric input throws FormatException.
                if (!string.IsNullOrEmpty(condicoes.CPF) && !string.IsNullOrWhiteSpace(condicoes.CPF))
                {
                    // The mask restores leading zeros, e.g. 12345678909 becomes "123.456.789-09".
                    // It is matched alongside a contains search on the digits-only form.
                    var cpf = String.Format(@"{0:000\.000\.000\-00}", Convert.ToInt64(Caracteres.RemoverCaracteresEspeciais(condicoes.CPF, true)));
                    sql += $@" AND ((P.CPF LIKE '%{ Caracteres.RemoverCaracteresEspeciais(condicoes.CPF, true) }%' OR P.CPF = '{cpf}' )" + (string.IsNullOrWhiteSpace(condicoes.CNPJ) ? ")" : "");
                }

                if (!string.IsNullOrEmpty(condicoes.CNPJ) && !string.IsNullOrWhiteSpace(condicoes.CNPJ))
                {
                    // CNPJ mask with the same dual match as CPF, e.g. 11222333000181 becomes
                    // "11.222.333/0001-81".
                    var cnpj = String.Format(@"{0:00\.000\.000\/0000\-00}", Convert.ToInt64(Caracteres.RemoverCaracteresEspeciais(condicoes.CNPJ, true)));
                    sql += (string.IsNullOrWhiteSpace(condicoes.CPF) ? " AND (" : " OR ") + $@"(P.CNPJ LIKE '%{ Caracteres.RemoverCaracteresEspeciais(condicoes.CNPJ, true) }%' OR P.CNPJ = '{cnpj}' ))";
                }


                // Repeats the branch choice made in the contact APPLY, on the same input, so the
                // parameters this branch references are the ones added there.
                if (!string.IsNullOrEmpty(condicoes.ContatoTelefone))
                {

                    var telefoneNormalizado = Caracteres.RemoverCaracteresEspeciais(condicoes.ContatoTelefone, true);
                    if (Caracteres.IsNumeric(telefoneNormalizado))
                    {
                        sql += " AND (dbo.fncRemoveCaracteresEspeciais(PC_OA.Descricao) LIKE '%' + @TelefoneNormalizado + '%' OR PC_OA.Descricao = @TelefoneFormatado )";
                    }
                    else if (Caracteres.IsValidEmail(condicoes.ContatoTelefone))
                    {
                        sql += " AND (dbo.fncRemoveCaracteresEspeciais(PC_OA.Descricao) LIKE '%' + @ContatoTelefone + '%' OR PC_OA.Descricao = @ContatoTelefone )";
                    }
                }

                // Values other than these four roles add no role filter.
                switch (condicoes.TipoParticipante)
                {
                    case (byte)Enumerador.dbo.TipoParticipante.Cliente:
                        sql += " AND P.Cliente = 1";
                        break;
                    case (byte)Enumerador.dbo.TipoParticipante.Fornecedor:
                        sql += " AND P.Fornecedor = 1";
                        break;
                    case (byte)Enumerador.dbo.TipoParticipante.Transportador:
                        sql += " AND P.Transportador = 1";
                        break;
                    case (byte)Enumerador.dbo.TipoParticipante.Contador:
                        sql += " AND P.Contador = 1";
                        break;

                }

                // Grouping by every selected column collapses identical rows, as DISTINCT would.
                sql += @" GROUP BY";
                sql += @"    P.ID, P.Ativo, P.Codigo, P.Nome, P.CPF, P.CNPJ, P.Tipo, P.Cliente, P.Fornecedor, P.Transportador,";
                sql += @"    P.Colaborador, PE_OA.CEP, PE_OA.Logradouro, PE_OA.Numero, PE_OA.Bairro, PE_OA.Complemento, M.Nome, UF.Sigla, PC_OA.Descricao";
                sql += @" ORDER BY P.Nome  ";

                // A parameter referenced several times in the text needs only one SqlParameter,
                // because parameters are bound by name.
                return context.Database.SqlQuery<ParticipanteViewModel>(sql, parametros.ToArray()).ToList();

            }

        }

        /// <summary>
        /// Lightweight list for combo boxes. It selects only ID, Codigo and Nome, without the
        /// contact and address APPLYs, and applies the same company, status, active, code, name,
        /// type and role filters as the web search.
        /// </summary>
        public IList<ParticipanteViewModel> ObterComboBox(PessoaCondicaoViewModel condicoes, int limiteRegistros = 0)
        {
            var sql = $@" SELECT ";
            var parametros = new List<SqlParameter>();

            if (limiteRegistros > 0)
            {
                sql += " TOP " + limiteRegistros.ToString();
            }

            sql += @"       P.ID,	                        
	                        P.Codigo,
	                        P.Nome
                        FROM
	                        dbo.Pessoa P ";

            sql += @"            WHERE";
            sql += $@"   P.EmpresaID = { condicoes.EmpresaID.ToString() } AND P.Status = { (byte)Status.Ativo } ";

            if (!condicoes.TodosAtivosInativos)
            {
                sql += @"        AND P.Ativo = " + (condicoes.Ativo ? 1 : 0).ToString();
            }

            if (!string.IsNullOrEmpty(condicoes.Codigo))
            {
                parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                sql += " AND P.Codigo = @Codigo";
            }

            // As in the web search, this overwrites condicoes.Nome with the accent-free text, and
            // "*" means no filter.
            if (!string.IsNullOrEmpty(condicoes.Nome) && condicoes.Nome != "*")
            {
                condicoes.Nome = Caracteres.RemoverAcentos(condicoes.Nome);
                parametros.Add(new SqlParameter("@Nome", condicoes.Nome));
                sql += " AND (P.Nome LIKE '%' + dbo.fncRemoverAcentos(@Nome, 0) + '%' OR P.RazaoSocial LIKE '%' + dbo.fncRemoverAcentos(@Nome, 0) + '%')";
            }


            if (condicoes.Tipo > 0)
            {
                sql += " AND P.Tipo = " + condicoes.Tipo.ToString();
            }


            switch (condicoes.TipoParticipante)
            {
                case (byte)Enumerador.dbo.TipoParticipante.Cliente:
                    sql += " AND P.Cliente = 1";
                    break;
                case (byte)Enumerador.dbo.TipoParticipante.Fornecedor:
                    sql += " AND P.Fornecedor = 1";
                    break;
                case (byte)Enumerador.dbo.TipoParticipante.Transportador:
                    sql += " AND P.Transportador = 1";
                    break;
                case (byte)Enumerador.dbo.TipoParticipante.Contador:
                    sql += " AND P.Contador = 1";
                    break;

            }

            sql += @" ORDER BY P.Nome  ";

            return context.Database.SqlQuery<ParticipanteViewModel>(sql, parametros.ToArray()).ToList();

        }

        /// <summary>
        /// Variant that matches name by prefix rather than contains and reaches phones through a
        /// plain LEFT JOIN on contacts of type 1 or 2. A person with several such contacts can
        /// therefore appear once per contact.
        /// </summary>
        public IList<ParticipanteViewModel> ObterParticipantesPorNomeOuTelefoneScriptSQL(PessoaCondicaoViewModel condicoes, int limiteRegistros = 0)
        {
            var sql = $@" SELECT ";
            var parametros = new List<SqlParameter>();

            if (limiteRegistros > 0)
            {
                sql += " TOP " + limiteRegistros.ToString();
            }

            sql += @"       P.ID,
	                        P.Ativo,
	                        P.Codigo,
	                        P.Nome,	                        
                            PC.Descricao ContatoTelefone
                        FROM
	                        dbo.Pessoa P
	                        LEFT JOIN dbo.PessoaContato PC on P.ID = PC.PessoaID AND PC.Tipo IN(1,2)	                        
                        WHERE
	                        P.EmpresaID = " + condicoes.EmpresaID.ToString();
            // Here the record state is the literal 0 and Ativo is always filtered; this method has
            // no option to return both active and inactive participants.
            sql += @"        AND P.Status = 0 AND P.Ativo = " + (condicoes.Ativo ? 1 : 0).ToString();

            if (condicoes.ID > 0)
            {
                sql += " AND P.ID = " + condicoes.ID.ToString();
            }

            if (!string.IsNullOrEmpty(condicoes.Codigo))
            {
                parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
                sql += " AND P.Codigo = @Codigo";
            }

            if (!string.IsNullOrEmpty(condicoes.Nome) && condicoes.Nome != "*")
            {
                parametros.Add(new SqlParameter("@Nome", condicoes.Nome));
                sql += " AND (P.Nome LIKE @Nome + '%' OR P.RazaoSocial LIKE @Nome + '%')";
            }

            if (condicoes.Tipo > 0)
            {
                sql += " AND P.Tipo = " + condicoes.Tipo.ToString();
            }

            // The Cliente and Fornecedor flags combine with AND, so setting both requires a
            // participant with both roles.
            if (condicoes.Cliente) sql += " AND P.Cliente = 1";
            if (condicoes.Fornecedor) sql += " AND P.Fornecedor = 1";
            if (!string.IsNullOrEmpty(condicoes.ContatoTelefone))
            {
                // ContatoTelefone goes to Convert.ToInt64 without stripping, so it must be digits
                // only or the call throws. Example: 11987654321 gives "(11) 98765-4321".
                string telefoneFormatado = String.Format("{0:(00) 00000-0000}", Convert.ToInt64(condicoes.ContatoTelefone));

                parametros.Add(new SqlParameter("@ContatoTelefone", condicoes.ContatoTelefone));
                parametros.Add(new SqlParameter("@TelefoneFormatado", telefoneFormatado));

                // When ContatoTelefoneNormal is also supplied, the match widens to a contains
                // search on digits, several exact forms, and the last nine characters via
                // RIGHT(...,9); for example, "11987654321" also matches a stored "987654321".
                if (!string.IsNullOrEmpty(condicoes.ContatoTelefoneNormal))
                {
                    parametros.Add(new SqlParameter("@ContatoTelefoneNormal", condicoes.ContatoTelefoneNormal));
                    sql += @" AND (dbo.fncRemoveCaracteresEspeciais(PC.Descricao) LIKE '%' + @ContatoTelefoneNormal + '%' OR PC.Descricao = @ContatoTelefoneNormal OR PC.Descricao = @ContatoTelefone OR PC.Descricao = @TelefoneFormatado OR PC.Descricao = RIGHT(@ContatoTelefoneNormal,9) )";
                }
                else
                {
                    sql += @" AND (PC.Descricao = @ContatoTelefone OR PC.Descricao = @TelefoneFormatado )";
                }

            }

            // GROUP BY removes only rows identical in all five columns, so different contact
            // descriptions still produce separate rows.
            sql += @" GROUP BY";
            sql += @"    P.ID, P.Ativo, P.Codigo, P.Nome, PC.Descricao";
            sql += @" ORDER BY P.Nome  ";

            return context.Database.SqlQuery<ParticipanteViewModel>(sql, parametros.ToArray()).ToList();
        }

        /// <summary>
        /// Soft delete that sets Status to Removido instead of deleting the row. A collaborator
        /// linked to an active user of the same company cannot be removed; the check reads
        /// context.Users by PessoaID and EmpresaID and looks only at the first match.
        /// </summary>
        public override void Excluir(Pessoa pessoa, Usuario usuario)
        {
            try
            {
                if (pessoa.Colaborador)
                {
                    var existeColaboradorFuncionario = context.Users.Where(f => f.PessoaID == pessoa.ID && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                    if (existeColaboradorFuncionario != null)
                    {
                        if (existeColaboradorFuncionario.Ativo == true)
                        {
                            throw new Exception("Existe um usuário ativo neste colaborador");
                        }
                    }
                }

                pessoa.Status = (byte)Status.Removido;

                string url = "/Cadastro/Participante", anterior = null;
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                // The audit payload is a JSON-like string built by interpolation. anterior is
                // null, which interpolates as an empty string and gives 'anterior': ''.
                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Participantes", url, url, pessoa.ID.ToString(), $"[{{'campo': 'Nome', 'anterior': '{anterior}', 'atual': '{pessoa.Nome}'}}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                // Runs after the audit is passed to Salvar. If this save throws, the index update
                // below is skipped.
                context.SaveChangesBasic();

                //excluir da indexada
                if (usuario.Empresa.ConsultaIndexada)
                {
                    // The index entry is updated rather than deleted, using a document built from
                    // pessoa, which now carries the Removido status.
                    var _participante = ConvertePessoaEmConsultaIndexada(pessoa);
                    ElasticSearchService _elasticSearch = new ElasticSearchService(usuario.Empresa.GUID);
                    _elasticSearch.UpdateParticipante(_participante);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the active-user check, is rethrown as a plain Exception
                // whose message comes from InnerException.Exception(ex). The original exception is
                // not attached as InnerException, since only a message is passed.
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Reverses Excluir: sets Status back to Ativo, records a Recuperacao audit entry and saves
        /// the context.
        /// </summary>
        public void Recuperar(Pessoa pessoa, Usuario usuario)
        {
            try
            {
                pessoa.Status = (byte)Status.Ativo;

                string url = "/Cadastro/Participante", anterior = null;
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Recuperacao, "Participantes", url, url, pessoa.ID.ToString(), $"[{{'campo': 'Nome', 'anterior': '{anterior}', 'atual': '{pessoa.Nome}'}}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Projects each Pessoa into an anonymous object for JSON. Referenced entities such as
        /// Horario or Departamento become their GUID string, or "" when null, and child collections
        /// are reduced to scalar fields. Those collections must be non-null, because Select on null
        /// throws. The projection is deferred and runs only when the result is enumerated, for
        /// example by a serializer, so the entities must still be readable then.
        /// </summary>
        public object GetJson(List<Pessoa> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Status,
                i.Nome,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.Codigo,
                i.Foto,
                i.Ativo,
                i.EmpresaID,
                i.EstabelecimentoID,
                i.Tipo,
                i.Origem,
                i.RazaoSocial,
                i.Apelido,
                i.Responsavel,
                i.Cliente,
                i.Fornecedor,
                i.Corretor,
                i.Proprietario,
                i.Iquilino,
                i.Colaborador,
                i.Procurador,
                i.Transportador,
                i.Vendedor,
                i.Contador,
                i.Entregador,
                i.CNPJ,
                i.CPF,
                i.RG,
                i.PIS,
                i.IE,
                i.IM,
                i.Suframa,
                i.IdentificaoEstrangeiro,
                i.NascimentoFormatado,
                i.AberturaFormatado,
                i.Sexo,
                i.EstadoCivil,
                i.AdmissaoFormatado,
                i.DesligamentoFormatado,
                Horario = i.Horario != null ? i.Horario.GUID.ToString() : "",
                i.Salario,
                i.DepartamentoID,
                i.CargoID,
                i.Filiacao1,
                i.Filiacao2,
                i.Escolaridade,
                i.PrecoPadraoID,
                i.PessoaGrupoID,
                i.PessoaSituacaoID,
                i.Observacao,
                i.Senha,
                i.Crediario,
                i.Identificacao,
                Departamento = i.Departamento != null ? i.Departamento.GUID.ToString() : "",
                Cargo = i.Cargo != null ? i.Cargo.GUID.ToString() : "",
                PrecoPadrao = i.PrecoPadrao != null ? i.PrecoPadrao.GUID.ToString() : "",
                PessoaGrupo = i.PessoaGrupo != null ? i.PessoaGrupo.GUID.ToString() : "",
                PessoaSituacao = i.PessoaSituacao != null ? i.PessoaSituacao.GUID.ToString() : "",
                PessoaContato = i.PessoaContato.Select(x => new
                {
                    x.ID,
                    x.PessoaID,
                    x.GUID,
                    x.Descricao,
                    x.Observacao,
                    x.Principal,
                    x.Tipo,
                }),
                PessoaEndereco = i.PessoaEndereco.Select(x => new
                {
                    x.ID,
                    x.PessoaID,
                    x.GUID,
                    x.Bairro,
                    x.CEP,
                    x.Complemento,
                    x.PontoReferencia,
                    x.Tipo,
                    x.Logradouro,
                    x.MunicipioID,
                    x.Numero,
                }),                
                PessoaBanco = i.PessoaBanco.Select(x => new
                {
                    x.ID,
                    x.PessoaID,
                    x.GUID,
                    x.Agencia,
                    x.AgenciaDV,
                    x.BancoID,
                    x.Tipo,
                    x.Conta,
                    x.ContaDV,
                    x.Principal,
                }),  
                PessoaComissao = i.PessoaComissao.Select(x => new
                {
                    x.ID,
                    x.PessoaID,
                    x.GUID,
                    x.InclusaoFormatado,
                    x.EdicaoFormatado,
                    Comissao = x.Comissao != null ? x.Comissao.GUID.ToString() : "",
                    x.Domingo,
                    x.Segunda,
                    x.Terca,
                    x.Quarta,
                    x.Quinta,
                    x.Sexta,
                    x.Sabado
                }),
                PessoaEstabelecimento = i.PessoaEstabelecimento.Select(x => new
                {
                    x.ID,
                    x.PessoaID,
                    x.GUID,
                    Estabelecimento = x.Estabelecimento != null ? x.Estabelecimento.GUID.ToString() : "",
                }),
                PessoaFormaPagamento = i.PessoaFormaPagamento.Select(x => new
                {
                    x.ID,
                    x.PessoaID,
                    x.GUID,
                    FormaPagamento = x.FormaPagamento != null ? x.FormaPagamento.GUID.ToString() : ""
                }),                
            });
        }
     
        /// <summary>
        /// Returns every participant of the company with the given Ativo flag, ordered by name. It
        /// applies no Status filter, no row limit and no parameters.
        /// </summary>
        public IList<ParticipanteViewModel> ObterParticipantesPorScriptSQLTodos(PessoaCondicaoViewModel condicoes)
        {
            var sql = $@" SELECT ";

            sql += @"       P.ID,
	                        P.Ativo,
	                        P.Codigo,
	                        P.Nome
                        FROM
	                        dbo.Pessoa P
                        WHERE
	                        P.EmpresaID = " + condicoes.EmpresaID.ToString();
            sql += @"        AND P.Ativo = " + (condicoes.Ativo ? 1 : 0).ToString();
            sql += @" ORDER BY P.Nome  ";

            return context.Database.SqlQuery<ParticipanteViewModel>(sql).ToList();

        }       
    } 
}
