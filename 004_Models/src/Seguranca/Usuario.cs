/*
 * Extends the ASP.NET Identity user stored in dbo.AspNetUsers with company, establishment, person
 * and permission-group fields, plus many unmapped properties that hold values only in memory. Nome
 * is an alias for UserName, and ToString returns the same name. UsuarioLogado picks a display
 * name, and DadosCriptografado joins it with the Id, the Email and company data into one
 * '|'-separated string that it passes to Infra.Security.Cryptography.Codificar. UsuarioLogado
 * needs Pessoa loaded whenever PessoaID has a value, and DadosCriptografado always needs Empresa
 * loaded.
 */
namespace Models.Seguranca
{
    using Enumerador;
    using Enumerador.Seguranca;
    using Microsoft.AspNet.Identity;
    using Microsoft.AspNet.Identity.EntityFramework;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Security.Claims;
    using System.Threading.Tasks;

    [Table("dbo.AspNetUsers")]
    [TrackChanges("Usuário", "/Seguranca/Usuario")]
    public class Usuario : IdentityUser
    {
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [SkipTracking(false)]
        public Boolean ResponsavelEmpresa { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        public Boolean Ativo { get; set; }
        [SkipTracking(false)]
        public Boolean Portal { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// Non-nullable, unlike PessoaID below, so every user row carries an establishment id.
        /// </summary>
        [SkipTracking(false)]
        public Int64 EstabelecimentoID { get; set; }
        [SkipTracking(false)]
        [Display(Name = "Grupo Permissão")]
        public String GrupoPermissaoID { get; set; }
        [SkipTracking(false)]
        [Display(Name = "Participante")]
        public Int64? PessoaID { get; set; }
        [SkipTracking(false)]
        public String ModuloAcessoID { get; set; }
        [SkipTracking(false)]
        public String ModuloTelaID { get; set; }
        [SkipTracking(false)]
        public Int16? ModuloID { get; set; }
        [SkipTracking(false)]
        public Int32? MenuID { get; set; }
        [SkipTracking(false)]
        public Int64? LogID { get; set; }
        [SkipTracking(false)]
        public String Device { get; set; }
        [SkipTracking(false)]
        public Boolean Touch { get; set; }
        [SkipTracking(false)]
        public Int32 ModuloPDV { get; set; }
        [SkipTracking(false)]
        public Boolean Suporte { get; set; }
        [SkipTracking(false)]
        public String SuporteEmail { get; set; }
        [SkipTracking(false)]
        public String SuporteNome { get; set; }
        [SkipTracking(false)]
        public Boolean? MeuLanroVia { get; set; }
        
        public virtual GrupoPermissao GrupoPermissao { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Reads and writes UserName directly, so it adds no column of its own; its Display name
        /// labels it as Email.
        /// </summary>
        [NotMapped]
        [Display(Name = "Email")]
        public string Nome { get { return this.UserName; } set { this.UserName = value; } }

        /// <summary>
        /// Delegates to manager.CreateIdentityAsync with the application cookie authentication type
        /// and returns that result unchanged.
        /// </summary>
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<Usuario> manager)
        {
            var userIdentity = await manager.CreateIdentityAsync(this, DefaultAuthenticationTypes.ApplicationCookie);
            return userIdentity;
        }

        /// <summary>
        /// Not mapped, so Entity Framework never saves it; the value exists only on the object in
        /// memory.
        /// </summary>
        [NotMapped]
        public String Password { get; set; }

        [NotMapped]
        public String Grupo { get; set; }

        [NotMapped]
        public String CNPJ { get; set; }

        /// <summary>
        /// Returns UserName, which is null until one is assigned.
        /// </summary>
        public override string ToString()
        {
            return this.UserName;
        }

        [NotMapped]
        public String Rota { get; set; }
        [NotMapped]
        public String Tela { get; set; }
        [NotMapped]
        public String Entidade { get; set; }
        [NotMapped]
        public String RegistroID { get; set; }
        /// <summary>
        /// Yields "Não" only when Ativo is false; otherwise it yields "Sim".
        /// </summary>
        [NotMapped]
        public String AtivoFormatado { get { return this.Ativo == false ? "Não" : "Sim"; } }
        [NotMapped]
        public string UsuarioLogado
        {
            get
            {
                // Uses Pessoa.Apelido when PessoaID has a value and the nickname is non-empty, and
                // otherwise falls back to Nome; if PessoaID is set but Pessoa is not loaded,
                // reading Apelido throws NullReferenceException.
                return this.PessoaID.HasValue && !string.IsNullOrEmpty(this.Pessoa.Apelido) ? this.Pessoa.Apelido :
                    this.Nome;
            }
        }
        /// <summary>
        /// The getter always writes day first, and the setter reads the text as pt-BR (day first)
        /// whatever the current culture.
        /// </summary>
        [NotMapped]
        public String InclusaoFormatado { get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        /// <summary>
        /// Same round trip as InclusaoFormatado but on Edicao; a day 7, month 3 value reads back
        /// from text starting 07/03, and text that is not a valid pt-BR date makes
        /// Convert.ToDateTime throw FormatException.
        /// </summary>
        [NotMapped]
        public String EdicaoFormatado { get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public String PessoaGUID { get; set; }
        [NotMapped]
        public String EstabelecimentoGUID { get; set; }
        [NotMapped]
        public String Auditoria { get; set; }

        public string DadosCriptografado()
        {
            // Fields are joined in the order UsuarioLogado, Id, Email, company GUID, company name;
            // Empresa must be loaded, or this throws NullReferenceException.
            return Infra.Security.Cryptography.Codificar(this.UsuarioLogado + "|" + this.Id + "|" + this.Email + "|" + this.Empresa.GUID.ToString() + "|" + this.Empresa.Nome);
        }
    }
}
