/*
 * Reads and writes event log entries. GetSQL builds a parameterized raw SQL query over the log
 * joined to the person table and adds optional filters. Inclusao writes a new entry into another
 * database: it rewrites the given connection string, opens its own context there, and looks up the
 * subscription matching the user's company.
 */
using Infra.Resource;
using Models;
using Models.Gerencia;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Gerencia;

namespace Repository.Movimentacao
{
    public class LogEventoRepository : GenericRepository<LogEvento>
    {
        public LogEventoRepository(EntitiesContext context)
            : base(context)
        {
        }

        public IEnumerable<LogEventoViewModel> GetSQL(DateTime inicio, DateTime fim, byte programa, byte tipo, long pessoaId, Int16 qtderegistros)
        {
            DateTime dataInicio = inicio.Date;
            // Widens the range to whole days: the start is midnight of inicio and the end is three
            // milliseconds before the midnight after fim, so any time on the last day falls inside
            // BETWEEN.
            DateTime dataFim = fim.Date.AddDays(1).AddMilliseconds(-3);
            List<object> parametros = new List<object> { qtderegistros, dataInicio, dataFim };
            string sql = @"SELECT 
                                        TOP (@p0) 
                                        L.ID, L.Inclusao, L.Programa, L.Tipo, L.Mensagem, L.Acao, L.Json, P.Nome PessoaNome
                                      FROM 
                                          Gerencia.LogEvento L
                                          INNER JOIN Pessoa P ON L.PessoaID = P.ID
                                      WHERE
                                          L.Inclusao BETWEEN @p1 AND @p2";

            // A value of 100 skips the programa filter; the same rule holds for tipo below, and a
            // pessoaId of 0 skips the person filter.
            if (programa != 100)
            {
                parametros.Add(programa);
                // Each added value takes the next positional placeholder; with programa and
                // pessoaId set and tipo skipped, they become @p3 and @p4.
                sql += " AND L.Programa = @p" + (parametros.Count - 1).ToString();
            }
            if (tipo != 100)
            {
                parametros.Add(tipo);
                sql += " AND L.Tipo = @p" + (parametros.Count - 1).ToString();
            }
            if (pessoaId != 0)
            {
                parametros.Add(pessoaId);
                sql += " AND L.PessoaID = @p" + (parametros.Count - 1).ToString();
            }
            sql += " ORDER BY L.Inclusao DESC";
            // SqlQuery returns a deferred query, so the SQL runs each time the result is
            // enumerated.
            return context.Database.SqlQuery<LogEventoViewModel>(sql, parametros.ToArray());
        }

        public string Inclusao(LogEvento log, Usuario usuario, string connectionString)
        {
            try
            {
                string[] vConexao = connectionString.Split(new[] { ';' });
                // Treats the second semicolon-separated segment as the database part; for
                // "Server=S;Database=D;..." the text "Database=D" is replaced with
                // "Database=Empresa".
                string local = vConexao[1];
                connectionString = connectionString.Replace(local, "Database=Empresa");
                if (usuario.Empresa == null)
                {
                    // Reloads the user from the context when Empresa is not loaded, because its
                    // GUID is needed for the lookup below.
                    usuario = context.Users.FirstOrDefault(x => x.Id == usuario.Id); //Para carregar a propriedade Empresa
                }

                EntitiesContext contextAssinatura = new EntitiesContext(connectionString);
                Assinatura assinatura = contextAssinatura.Assinatura.FirstOrDefault(x => x.EmpresaGUID == usuario.Empresa.GUID);
                if (assinatura != null)
                {
                    log.PessoaID = assinatura.PessoaID;
                }
                else
                {
                    // When no subscription matches, the entry is attributed to the fixed person ID
                    // 28.
                    log.PessoaID = 28;
                }
                log.Inclusao = DateTime.Now;
                log.UsuarioID = usuario.Id;
                log.GUID = Guid.NewGuid();
                contextAssinatura.LogEvento.Add(log);
                contextAssinatura.SaveChanges();
                // An empty string means success; on failure the formatted error message is
                // returned instead of throwing.
                return "";
            }
            catch (Exception err)
            {
                return InnerException.Exception(err, false);
            }
        }
    }
}
