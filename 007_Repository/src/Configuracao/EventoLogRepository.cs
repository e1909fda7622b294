/*
 * Writes one event log row stamped with the local current time and the given company, title,
 * message and type, and saves it with SaveChangesBasic.
 */
using Models;
using Models.Configuracao;
using System;

namespace Repository.Configuracao
{
    public class EventoLogRepository : GenericRepository<EventoLog>
    {
        public EventoLogRepository(EntitiesContext context) : base(context)
        {
        }

        public void Salvar(int empresaId, string titulo, string mensagem, byte tipo, string usuarioId = "")
        {
            // Any exception while building or saving is caught and discarded, so callers get no
            // signal when the row is not written.
            try
            {
                var log = new EventoLog()
                {
                    Inclusao = DateTime.Now,
                    EmpresaID = empresaId
                };
                // UsuarioID is set only for a non-empty id, so the default empty argument leaves
                // it unset.
                if (!String.IsNullOrEmpty(usuarioId)) {
                    log.UsuarioID = usuarioId;
                }
                log.Titulo = titulo;
                log.Tipo = tipo;
                log.Mensagem = mensagem;

                context.EventoLog.Add(log);
                context.SaveChangesBasic();
            }
            catch (Exception)
            {
            }
        }
    }
}
