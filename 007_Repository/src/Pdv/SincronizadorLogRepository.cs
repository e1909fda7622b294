/*
 * Reads and writes SincronizadorLog rows through the repository's shared context. Queries return
 * either every log in a whole-day range or the newest logs with Tipo 1 and Situacao 1. Saving goes
 * through a transaction for an existing or new entity, or through a build-and-save overload that
 * never throws.
 */
using Infra.Resource;
using Models;
using Models.Pdv;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;

namespace Repository.Pdv
{
    public class SincronizadorLogRepository : GenericRepository<SincronizadorLog>
    {
        public SincronizadorLogRepository(EntitiesContext context) : base(context)
        {
        }
        /// <summary>
        /// Widens the range to whole days, from midnight at the start to 23:59:59.997 at the end.
        /// </summary>
        public IList<SincronizadorLog> ObterTodosPeriodoInclusao(DateTime inicio, DateTime fim)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // This query is tracked, so entities returned here take part in a later SaveChanges on
            // the same context.
            return context.SincronizadorLog.Where(x => x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0).ToList();
        }
        public IList<SincronizadorLog> ObterUltimosLogsErroMakerPlace(int quantidade)
        {
            // Returns at most quantidade rows, newest Inclusao first, untracked and read-only.
            return context.SincronizadorLog.AsNoTracking().Where(x => x.Tipo == 1 && x.Situacao == 1).OrderByDescending(o => o.Inclusao).Take(quantidade).ToList();
        }
        public void Salvar(SincronizadorLog log, Usuario usuario)
        {
            using (var tran = context.Database.BeginTransaction())
            {
                try
                {
                    // An ID of 0 marks a new log, which goes through the inherited Novo. Any other
                    // ID commits changes already tracked on the context, recorded against usuario.
                    // Errors are rethrown after the transaction is released, so the commit is
                    // skipped.
                    if (log.ID == 0)
                        Novo(log);
                    else
                        context.SaveChanges(usuario);
                    tran.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally { tran.Dispose(); }
            }
        }
        /// <summary>
        /// Stamps both times and a new GUID, takes company and establishment from usuario, and
        /// saves at once. Every exception is swallowed, so a failed log write never reaches the
        /// caller, and a failed entity may remain added on the shared context.
        /// </summary>
        public void Salvar(string mensagem, byte tipo, byte situacao, Usuario usuario)
        {
            try
            {
                SincronizadorLog log = new SincronizadorLog();

                log.Inclusao = DateTime.Now;
                log.Edicao = DateTime.Now;
                log.GUID = Guid.NewGuid();
                log.EmpresaID = usuario.EmpresaID;
                log.EstabelecimentoID = usuario.EstabelecimentoID;
                log.Tipo = tipo;
                log.Situacao = situacao;
                log.Mensagem = mensagem;

                context.SincronizadorLog.Add(log);
                context.SaveChangesBasic();
            }
            catch (Exception)
            {
            }
        }
    }
}
