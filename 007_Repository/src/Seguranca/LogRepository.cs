/*
 * Records user sessions per company as log rows. Entrada inserts a row stamped with the entry date
 * and time in its own transaction and returns the row's ID. Saida later stamps the exit date and
 * time on the row whose ID the user holds in LogID, then clears that field. The queries read open
 * sessions, the latest login other than a given one, the newest rows, and rows whose entry or exit
 * falls inside whole-day periods.
 */
using Models;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;

namespace Repository.Seguranca
{
    public class LogRepository : GenericRepository<Log>
    {
        public LogRepository(EntitiesContext context) : base(context) { }

        public Log ObterPorUsuarioSemSaida(string usuarioId, int empresaId)
        {
            return context.Log.FirstOrDefault(x => x.EmpresaID == empresaId && x.DataSaida == null && x.UsuarioID == usuarioId);
        }

        public Log ObterUltimoLogin(string usuarioId, int empresaId, long loginAtual = 0)
        {
            // Descending ID order makes the first match the most recent row. Passing the current
            // session's ID as loginAtual skips that row, so the previous login comes back.
            return context.Log.OrderByDescending(o => o.ID).FirstOrDefault(x => x.ID != loginAtual && x.EmpresaID == empresaId && x.UsuarioID == usuarioId);
        }

        public List<Log> ObterTodosPorPeriodoEntrada(DateTime inicio, DateTime fim, int empresaId)
        {
            // Widens the range to whole days: an inicio at 14:20 becomes 00:00:00.000 that day,
            // and fim is pushed to 23:59:59.997, so both end days are fully included.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Logs of the user with that one fixed email are left out of the period reports.
            return context.Log.Where(x => x.Usuario.Email != "todos@lanrovia.com.br" && x.EmpresaID == empresaId && x.DataEntrada.CompareTo(dataInicio) >= 0 && x.DataEntrada.CompareTo(datafim) <= 0).ToList();
        }

        public List<Log> ObterTodosPorPeriodoSaida(DateTime inicio, DateTime fim, int empresaId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // The DataSaida null check drops open sessions before Value is read.
            return context.Log.Where(x => x.Usuario.Email != "todos@lanrovia.com.br" && x.EmpresaID == empresaId && x.DataSaida != null && x.DataSaida.Value.CompareTo(dataInicio) >= 0 && x.DataSaida.Value.CompareTo(datafim) <= 0).ToList();
        }

        public List<Log> ObterTodosPorQuantidadeOrderByDesc(int empresaId, int quantidade)
        {
            // Include loads each row's Usuario and Pessoa. Take after the descending sort keeps
            // only the newest rows, up to quantidade.
            return context.Log.Include(i => i.Usuario.Pessoa).Where(x => x.Usuario.Email != "todos@lanrovia.com.br" && x.EmpresaID == empresaId).OrderByDescending(x => x.ID).Take(quantidade).ToList();
        }

        public int ExiteLog(int empresaId)
        {
            return context.Log.Count(x => x.EmpresaID == empresaId);
        }

        public long Entrada(int empresaId, string usuarioId)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    Log log = new Log();
                    log.DataEntrada = DateTime.Now;
                    // The time is formatted and parsed back, so it is truncated to whole seconds.
                    // DateTime.Now is read separately from the line above.
                    log.HoraEntrada = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                    log.EmpresaID = empresaId;
                    log.UsuarioID = usuarioId;
                    Novo(log);

                    transaction.Commit();

                    return log.ID;
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public void Saida(Usuario usuario)
        {
            if (usuario != null)
            {
                if (usuario.LogID != null)
                {
                    SalvaSaidaComTransacao(usuario);
                }
            }
        }

        private void PreenchaDadosSaida(Usuario usuario)
        {
            // If no row has this ID, nothing changes and LogID stays set.
            var log = ObterPorId(usuario.LogID.Value);
            if (log != null)
            {
                log.DataSaida = DateTime.Now;
                log.HoraSaida = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                // Clearing LogID turns a second Saida on the same user object into a no-op.
                usuario.LogID = null;
            }
        }

        private void SalvaSaidaComTransacao(Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    PreenchaDadosSaida(usuario);
                    context.SaveChanges();

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }


    }
}
