/*
 * Reads and writes CEST records, either through the shared entity context or through a raw SQL
 * connection to another database chosen by a BaseDados row. The lookup methods query context.Cest
 * by code, by NCM id or by NCM code. PesquisaBaseDados and SalvarBaseDados both pass that row's
 * Conexao value through Cryptography.Decodificar, put the result into the given connection string
 * as the database, add a timeout and then run plain ADO.NET commands against SPED.CEST. Saving
 * checks three required fields first and inserts only when the code is not yet present.
 */
using Infra.Resource;
using Infra.Security;
using Models;
using Models.Gerencia;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Repository.Sped
{
    using Models.Sped;

    public class CestRepository : GenericRepository<Cest>
    {
        public CestRepository(EntitiesContext context)
            : base(context)
        {

        }
      
        public Cest ObterPorCodigo(string codigo)
        {
            return context.Cest.FirstOrDefault(x => x.Codigo == codigo);
        }

        public List<Cest> ObterTodosPorNCM(int ncmId)
        {
            // Rows whose NCMID is null never match, whatever ncmId is.
            return context.Cest.Where(x => x.NCMID != null && x.NCMID.Value == ncmId).ToList();
        }

        public List<Cest> ObterTodosPorNCMCodigo(string ncmCodigo)
        {
            return context.Cest.Where(x => x.NCM == ncmCodigo).ToList();
        }

        /// <summary>
        /// Despite the name, this returns a single record, the first matching both code and NCM, or
        /// null when none does.
        /// </summary>
        public Cest ObterTodosPorCestNcm(string codigo, string ncmCodigo)
        {
            return context.Cest.FirstOrDefault(x => x.Codigo == codigo && x.NCM == ncmCodigo);
        }

        public List<Cest> PesquisaBaseDados(string codigo, long baseDadosId, string connectionString)
        {
            List<Cest> lista = new List<Cest>();

            var _baseDados = context.BaseDados.FirstOrDefault(x => x.ID == baseDadosId);
            var baseDados = Cryptography.Decodificar(_baseDados.Conexao);

            // The second semicolon-separated segment is taken as the database part, e.g.
            // "Server=s;Database=A;" gives "Database=A", which Replace swaps for "Database=" plus
            // the decoded value wherever that text occurs.
            string database = connectionString.Split(';')[1];
            connectionString = connectionString.Replace(database, "Database=" + baseDados);

            // Appended with no leading separator, so the incoming string is expected to end with a
            // semicolon.
            connectionString += "Connection Timeout=120;";

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = conn;
                    command.CommandTimeout = 360;

                    // A null or empty code leaves out the WHERE clause and returns every row; a
                    // given code is bound as a parameter, not pasted into the SQL.
                    string _codigo = !string.IsNullOrEmpty(codigo) ? "WHERE Codigo = @Codigo" : "";
                    if (!string.IsNullOrEmpty(codigo))
                    {
                        command.Parameters.AddWithValue("@Codigo", codigo);
                    }

                    string sql = string.Format("SELECT * FROM SPED.CEST {0}", _codigo);

                    command.CommandText = sql;

                    SqlDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        Cest item = new Cest();
                        // DBNull columns become 0 or an empty string, so callers never see null in
                        // these four fields.
                        item.ID = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                        item.Codigo = dr["Codigo"] == DBNull.Value ? "" : dr["Codigo"].ToString();
                        item.Descricao = dr["Descricao"] == DBNull.Value ? "" : dr["Descricao"].ToString();
                        item.NCM = dr["NCM"] == DBNull.Value ? "" : dr["NCM"].ToString();

                        lista.Add(item);
                    }
                    dr.Close();
                    command.Dispose();
                }

                conn.Close();
                conn.Dispose();
            }
            return lista;
        }

        public bool SalvarBaseDados(Cest cest, string connectionString)
        {
            try
            {
                // These checks throw before any database access; the catch below rewraps their
                // messages too.
                if (string.IsNullOrEmpty(cest.Codigo))
                {
                    throw new Exception("Campo Código Obrigatório");
                }

                if (string.IsNullOrEmpty(cest.Descricao))
                {
                    throw new Exception("Campo Descrição Obrigatório");
                }

                if (string.IsNullOrEmpty(cest.NCM))
                {
                    throw new Exception("Campo NCM Obrigatório");
                }

                bool retorno = false;
                // The target database comes from the record's own BaseDadosID, not from the
                // connection string passed in.
                var baseDados = context.BaseDados.FirstOrDefault(x => x.ID == cest.BaseDadosID);
                if (baseDados == null)
                {
                    throw new Exception("Base de dados não encontrada");
                }

                var conexao = Cryptography.Decodificar(baseDados.Conexao);

                string database = connectionString.Split(';')[1];
                connectionString = connectionString.Replace(database, "Database=" + conexao);

                connectionString += "Connection Timeout=120;";

                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = conn;
                        command.CommandTimeout = 360;

                        // Insert-if-absent keyed on Codigo: GUID and both timestamps are generated
                        // by the server, and a code that already exists inserts nothing.
                        string sql = @"INSERT INTO SPED.CEST (Codigo, GUID, Inclusao, Edicao, Descricao, NCM) " +
                                    " SELECT @Codigo, NewID(), Getdate(), GETDATE(), @Descricao, @NCM WHERE " +
                                    "   NOT EXISTS(SELECT Codigo FROM SPED.CEST WHERE Codigo = @Codigo) ";

                        command.CommandText = sql;
                        command.Parameters.AddWithValue("@Codigo", cest.Codigo);
                        command.Parameters.AddWithValue("@Descricao", cest.Descricao);
                        command.Parameters.AddWithValue("@NCM", cest.NCM);

                        // True only when a row was inserted, so an existing code yields false
                        // rather than an error.
                        retorno = command.ExecuteNonQuery() > 0;
                        command.Dispose();
                    }

                    conn.Close();
                    conn.Dispose();
                }

                return retorno;
            }
            catch (Exception ex)
            {
                // Every failure, including the validation ones, is rethrown as a new Exception
                // whose text comes from InnerException.Exception.
                throw new Exception(InnerException.Exception(ex, false));
            }
        }
    }
}
