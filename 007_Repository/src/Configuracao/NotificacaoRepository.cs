/*
 * Reads and marks a user's notifications within a company, listing them newest first by Inclusao.
 */
using Models.Configuracao;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Configuracao
{
    public class NotificacaoRepository : GenericRepository<Notificacao>
    {
        public NotificacaoRepository(Models.EntitiesContext context) : base(context)
        {

        }

        public IEnumerable<Notificacao> GetTodos(int empresaId, string usuarioId, int skip, int take)
        {
            // List queries are untracked and deferred; paging applies after sorting, e.g. skip 20,
            // take 10 gives the 21st to 30th newest.
            return context.Notificacao.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.UsuarioID == usuarioId).OrderByDescending(x => x.Inclusao).Skip(skip).Take(take);
        }

        public Notificacao GetPorGuid(int empresaId, Guid guid)
        {
            return context.Notificacao.FirstOrDefault(x => x.EmpresaID == empresaId && x.GUID == guid);
        }

        public IEnumerable<Notificacao> GetTodosNaoLido(int empresaId, string usuarioId)
        {
            return context.Notificacao.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Lido == false && x.UsuarioID == usuarioId).OrderByDescending(x => x.Inclusao);
        }

        public IEnumerable<Notificacao> GetTodosNaoLido(int empresaId, string usuarioId, int skip, int take)
        {
            return context.Notificacao.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Lido == false && x.UsuarioID == usuarioId).OrderByDescending(x => x.Inclusao).Skip(skip).Take(take);
        }

        /// <summary>
        /// Marks the notification read and saves the context; the change is stored only for an
        /// entity this context tracks, such as one from GetPorGuid, not one from the AsNoTracking
        /// lists.
        /// </summary>
        public void AtualizaLido(Notificacao notificacao)
        {
            notificacao.Lido = true;
            context.SaveChanges();
        }
    }
}
