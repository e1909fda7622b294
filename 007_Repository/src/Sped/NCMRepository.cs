/*
 * Repository for NCM codes that reads and writes either through the Entity Framework context or,
 * for a chosen client database, through plain ADO.NET. The two BaseDados methods look up a
 * BaseDados row, decode its Conexao value, and build a connection string from it before running
 * SQL against that database's SPED.NCM table. The read method rethrows failures as a new
 * Exception, while the save and create methods catch them and report them through
 * GenericSimpleResult.Message, leaving Success false.
 */
using Infra.Resource;
using Models.Gerencia;
using Models.Sped;
using Repository.Fiscal;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using Dapper;
using Infra.Security;
using Infra;

namespace Repository.Sped
{
    public class NCMRepository : GenericRepository<NCM>
    {
        public NCMRepository(Models.EntitiesContext context) : base(context)
        {

        }

        public NCM ObterPorCodigo(string codigo)
        {
            return context.NCM.Where(x => x.Codigo == codigo).FirstOrDefault();
        }

        /// <summary>
        /// Matches rows whose code equals the argument exactly, or whose name contains it with case
        /// ignored, so a short text can return many rows.
        /// </summary>
        public List<NCM> ObterTodosPorCodigoOuNome(string codigo)
        {
            return context.NCM.Where(x => x.Codigo == codigo || x.Nome.ToLower().Contains(codigo.ToLower())).ToList();
        }

        /// <summary>
        /// An empty or null codigo drops the WHERE clause and returns every row in SPED.NCM of the
        /// target database.
        /// </summary>
        public List<NCM> PesquisaBaseDados(string codigo, long baseDadosId, string connectionString)
        {
            try
            {
                List<NCM> lista = new List<NCM>();
                // Conexao is stored encoded, and the decoded value is used here as a database name
                // only, with no check for a full connection string.
                string nomeBaseDados = Cryptography.Decodificar(context.BaseDados.FirstOrDefault(x => x.ID == baseDadosId).Conexao);
                // Takes the second ';'-separated segment as the database part. For example,
                // "Server=s;Database=A;User Id=u;" yields "Database=A", which is replaced by
                // "Database=" plus the decoded name. Every occurrence of that text is replaced.
                string oldDB = connectionString.Split(';')[1];
                connectionString = connectionString.Replace(oldDB, "Database=" + nomeBaseDados);

                // The timeout is appended with no separator, so the incoming string must already
                // end with ';'.
                connectionString = connectionString + "Connection Timeout=120;";
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandTimeout = 360;
                        string parametroCodigo = !string.IsNullOrEmpty(codigo) ? "WHERE Codigo = @codigo" : "";
                        if (!string.IsNullOrEmpty(codigo))
                            cmd.Parameters.AddWithValue("@codigo", codigo);
                        string sqlquery = string.Format("SELECT * FROM SPED.NCM {0}", parametroCodigo);
                        cmd.CommandText = sqlquery;
                        var sqlReader = cmd.ExecuteReader();
                      
                        while (sqlReader.Read())
                        {
                            NCM obj = new NCM();
                            // A NULL column becomes 0 or "" rather than failing, so each returned
                            // NCM has non-null Codigo and Nome.
                            obj.ID = sqlReader["ID"] == DBNull.Value ? 0 : Convert.ToInt32(sqlReader["ID"]);
                            obj.Codigo = sqlReader["Codigo"] == DBNull.Value ? "" : sqlReader["Codigo"].ToString();
                            obj.Nome = sqlReader["Nome"] == DBNull.Value ? "" : sqlReader["Nome"].ToString();
                            lista.Add(obj);
                        }
                        sqlReader.Close();
                        cmd.Dispose();
                    }
                    conn.Close();
                    conn.Dispose();
                }

                return lista;
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
            }
            
        }

        /// <summary>
        /// Validation failures return early with only Message set, and Success stays false.
        /// </summary>
        public GenericSimpleResult SalvarBaseDados(NCM ncm, string connectionString)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {
                if (string.IsNullOrEmpty(ncm.Codigo))
                {
                    retorno.Message = "Campo Código Obrigatório";
                    return retorno;
                }

                if (string.IsNullOrEmpty(ncm.Nome))
                {
                    retorno.Message = "Campo Nome Obrigatório";
                    return retorno;
                }

                BaseDados objBase = context.BaseDados.FirstOrDefault(x => x.ID == ncm.BaseDadosID);

                if (objBase == null)
                {
                    retorno.Message = "Base de dados não encontrada";
                    return retorno;
                }

                string nomeBaseDados = Cryptography.Decodificar(objBase.Conexao);
                // A decoded value that contains "Server=" is taken as a complete connection string
                // and replaces the incoming one. Any other value is treated as a database name and
                // spliced in as in PesquisaBaseDados.
                if (nomeBaseDados.Contains("Server="))
                {
                    connectionString = nomeBaseDados;
                }
                else
                {
                    string oldDB = connectionString.Split(';')[1];
                    connectionString = connectionString.Replace(oldDB, "Database=" + nomeBaseDados);

                    connectionString = connectionString + "Connection Timeout=120;";
                }

                    using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandTimeout = 360;

                        // The NOT EXISTS guard makes a duplicate code a silent no-op. No row is
                        // inserted, yet Success is still set to true below.
                        string sqlquery = "INSERT INTO SPED.NCM (Codigo, GUID, Inclusao, Edicao, Nome) " +
                            " SELECT @codigo, NewID(), Getdate(), GETDATE(), @nome " +
                            "WHERE " +
                            "    NOT EXISTS(SELECT Codigo FROM SPED.NCM WHERE Codigo = @codigo) ";

                        cmd.CommandText = sqlquery;
                        cmd.Parameters.AddWithValue("@codigo", ncm.Codigo);
                        cmd.Parameters.AddWithValue("@nome", ncm.Nome);

                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    conn.Close();
                    conn.Dispose();
                }
                retorno.Success = true;
            }
            catch(Exception ex)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(ex, false);
            }

            return retorno;
        }

        /// <summary>
        /// Creates the row through the EF context rather than raw SQL, with the fixed name "Outros"
        /// and both timestamps set from the local clock.
        /// </summary>
        public GenericSimpleResult CriaNCM(string codigo)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();
            try
            {
                

                NCM ncmNew = new NCM();

                ncmNew.GUID = System.Guid.NewGuid();
                ncmNew.Inclusao = DateTime.Now;
                ncmNew.Edicao = DateTime.Now;
                ncmNew.Codigo = codigo;
                ncmNew.Nome = "Outros";

                context.NCM.Add(ncmNew);
                context.SaveChangesBasic();

                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            return retorno;
        }
    }
}
