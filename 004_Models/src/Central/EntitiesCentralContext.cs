/*
 * Entity Framework context over the three Gerencia tables. GetNomeBanco goes from an email to the
 * AssinaturaUsuario row, then to its Assinatura row, then to that row's BaseDados entry;
 * GetNomeBancoPorGuid starts from the GUID instead. Both return the decoded Conexao value, or the
 * literal "Empresa" when any link is missing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using Infra.Security;

namespace Models.Central
{
    public partial class EntitiesCentralContext : DbContext
    {
        private string _conexaoAtual = null;

        public EntitiesCentralContext()
            : base("EntitiesContext")
        {
            // Passing null turns off database initialization for this context type, so EF neither
            // creates nor checks the Gerencia tables.
            Database.SetInitializer<EntitiesCentralContext>(null);
        }

        public EntitiesCentralContext(string cnx)
            : base(cnx)
        {
            Database.SetInitializer<EntitiesCentralContext>(null);
            _conexaoAtual = cnx;
        }

        #region Configuração de Conexão e Mapemento de Classes

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // With this convention removed, entity sets that have no Table attribute map to
            // singular class names; the three mapped classes here set their table names by
            // attribute.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            base.OnModelCreating(modelBuilder);
        }

        #region Tabelas Mapeadas
        public DbSet<EmpresaCentral> EmpresaCentral { get; set; }
        public DbSet<EmpresaBaseDadosCentral> EmpresaBaseDadosCentral { get; set; }
        public DbSet<UsuarioCentral> UsuarioCentral { get; set; }
        #endregion

        #region Métodos Solicitados
        public string GetNomeBanco(string email)
        {
            // Each step uses FirstOrDefault, so with duplicate emails or IDs the first row
            // returned wins, and a call can run up to three queries. Every missing link, including
            // an Assinatura with no BaseDadosID, ends at "Empresa".
            var usuario = UsuarioCentral.FirstOrDefault(f => f.UsuarioEmail == email);
            if (usuario != null)
            {
                var empresa = EmpresaCentral.FirstOrDefault(f => f.ID == usuario.AssinaturaID);
                if (empresa == null)
                    return "Empresa";
                else
                {
                    if (empresa.BaseDadosID != null)
                    {
                        var baseDados = EmpresaBaseDadosCentral.FirstOrDefault(f => f.ID == empresa.BaseDadosID);
                        if (baseDados != null)
                            return Cryptography.Decodificar(baseDados.Conexao);
                    }
                }
            }
            return "Empresa";
        }

        public UsuarioCentral GetPorEmail(string email)
        {
            return UsuarioCentral.FirstOrDefault(f => f.UsuarioEmail == email);
        }

        /// <summary>
        /// Follows the same chain as GetNomeBanco without the user step, matching EmpresaGUID
        /// directly.
        /// </summary>
        public string GetNomeBancoPorGuid(Guid guid)
        {
            var empresa = EmpresaCentral.FirstOrDefault(f => f.EmpresaGUID == guid);
            if (empresa != null)
            {
                if (empresa.BaseDadosID != null)
                {
                    var baseDados = EmpresaBaseDadosCentral.FirstOrDefault(f => f.ID == empresa.BaseDadosID);
                    if (baseDados != null)
                        return Cryptography.Decodificar(baseDados.Conexao);
                }
            }
            return "Empresa";
        }
        #endregion

        #endregion


    }
}
