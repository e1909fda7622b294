/*
 * Entity Framework context over the Auditoria table that reads audit rows for one company, either
 * inside a minute-rounded time window or by the ID of the affected record. It also builds new
 * Auditoria rows from a Seguranca audit model plus the acting user. The constructor takes a
 * connection string or name and turns off database initialization, and model building keeps table
 * names singular.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Collections.Generic;

namespace Models.Auditoria
{
    using System;
    using System.Linq;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public class EntitiesAuditoriaContext : DbContext
    {
        public EntitiesAuditoriaContext(string cnx)
            : base(cnx)
        {
            // Passing null disables the initializer, so EF neither creates the database nor checks
            // the model against it; the schema must already exist.
            Database.SetInitializer<EntitiesAuditoriaContext>(null);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF would map the Auditoria set to a pluralized table name instead of
            // the class name.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();

            base.OnModelCreating(modelBuilder);
        }

        public DbSet<Auditoria> Auditoria { get; set; }

        public List<Auditoria> ObterTodosPorPeriodo(DateTime inicio, DateTime fim, Guid empresaguid)
        {
            // The format and parse round trip drops seconds and milliseconds, so a start of
            // 10:15:42 becomes 10:15:00. The text is read as pt-BR (day first) whatever the
            // current culture.
            var dataInicio = Convert.ToDateTime(inicio.ToString("dd/MM/yyyy HH:mm:00.000"), System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            // The end is pushed to the last moment of its minute, so 10:15:20 becomes 10:15:59.997
            // and that whole minute is included.
            var datafim = Convert.ToDateTime(fim.ToString("dd/MM/yyyy HH:mm:59.997"), System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));

            // Both bounds are inclusive; AsNoTracking returns detached rows that a later
            // SaveChanges will not pick up.
            return Auditoria.AsNoTracking().Where(x => x.EmpresaGUID == empresaguid && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0).ToList();
        }

        public List<Auditoria> ObterTodosPorRegistro(string registroId, Guid empresaguid)
        {
            // Unlike the period query, this one tracks the returned rows, so edits to them are
            // saved by a later SaveChanges on this context.
            return Auditoria.Where(x => x.RegistroID == registroId && x.EmpresaGUID == empresaguid).ToList();
        }

        /// <summary>
        /// Company and establishment values come from usuario, so usuario.Empresa and
        /// usuario.Estabelecimento must be loaded and non-null or a NullReferenceException is
        /// thrown; PessoaNome takes usuario.UsuarioLogado. The new row is returned but not added to
        /// the Auditoria set.
        /// </summary>
        public Auditoria DePara(Models.Seguranca.Auditoria model, Models.Seguranca.Usuario usuario)
        {
            return new Auditoria
            {
                Data = model.Data,
                Descricao = model.Descricao,
                Entidade = model.Entidade,
                EmpresaNome = usuario.Empresa.Nome,
                EmpresaGUID = usuario.Empresa.GUID,
                EstabelecimentoGUID = usuario.Estabelecimento.GUID,
                EstabelecimentoID = usuario.EstabelecimentoID,
                EstabelecimentoNome = usuario.Estabelecimento.Nome,
                Hora = model.Hora,
                RegistroID = model.RegistroID,
                Rota = model.Rota,
                Tela = model.Tela,
                Tipo = model.Tipo,
                UsuarioID = model.UsuarioID,
                UsuarioNome = model.UsuarioNome,
                PessoaNome = usuario.UsuarioLogado,
                LogID = model.LogID.HasValue ? model.LogID : null
            };
        }
    }
}
