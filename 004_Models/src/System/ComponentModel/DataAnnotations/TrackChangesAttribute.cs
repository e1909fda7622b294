/*
 * Declares two attributes that carry auditing metadata: SkipTrackingAttribute for properties and
 * TrackChangesAttribute for classes. Each constructor only stores values, for other code to read
 * from the type's metadata. The property attribute holds an on/off flag, one flag per module
 * (cleared by a module list), a field kind, an optional query and an optional enum type; the class
 * attribute holds an on/off flag, a description, a route and two default flags. Several overloads
 * take optional parameters, so which constructor C# picks at a use site decides which members keep
 * their defaults.
 */
using System;


namespace System.ComponentModel.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class SkipTrackingAttribute : Attribute
    {
        /// <summary>
        /// Bare [SkipTracking] binds here rather than to an overload with only optional parameters,
        /// because C# prefers a constructor needing no default arguments; so it gives Enabled
        /// false, every module flag false, and ModulosInativos, Query and Enumerador null.
        /// </summary>
        public SkipTrackingAttribute()
        {
            this.Enabled = false;
            this.CampoTipo = global::Enumerador.Seguranca.AuditoriaCampoTipo.Nenhum;
        }

        /// <summary>
        /// A single string binds here, not to the module-list overload, which would need its query
        /// default filled in; e.g. [SkipTracking("2;9;")] sets Query to "2;9;". Module flags are
        /// not assigned, so all stay false.
        /// </summary>
        public SkipTrackingAttribute(string query = null)
        {
            this.Enabled = true;
            this.CampoTipo = global::Enumerador.Seguranca.AuditoriaCampoTipo.Nenhum;
            this.Query = query;
        }

        /// <summary>
        /// A module is marked inactive when its number followed by a semicolon appears in the list,
        /// e.g. "2;9;" clears Imobiliaria and Estoque. Each number is matched as a whole entry, so
        /// "11;" does not clear Administrativo. A null list throws.
        /// </summary>
        public SkipTrackingAttribute(string modulosInativos, string query = null)
        {
            this.Enabled = true;
            this.CampoTipo = global::Enumerador.Seguranca.AuditoriaCampoTipo.Nenhum;
            Administrativo = !(";" + modulosInativos).Contains(";1;");
            Imobiliaria = !modulosInativos.Contains("2;");
            Condominio = !modulosInativos.Contains("3;");
            Financeiro = !modulosInativos.Contains("4;");
            Movimentacao = !modulosInativos.Contains("5;");
            Crm = !modulosInativos.Contains("6;");
            Ecommerce = !modulosInativos.Contains("7;");
            Ponto = !modulosInativos.Contains("8;");
            Estoque = !modulosInativos.Contains("9;");
            Caixa = !modulosInativos.Contains("10;");
            Contabil = !modulosInativos.Contains("11;");
            // Keeps the raw list as given; overloads without a list leave it null.
            this.ModulosInativos = modulosInativos;
            this.Query = query;
        }

        /// <summary>
        /// Reached only with an explicit bool, e.g. [SkipTracking(false)], since the bare form
        /// binds to the parameterless constructor. CampoTipo is not assigned here, so it keeps the
        /// enum's zero value.
        /// </summary>
        public SkipTrackingAttribute(bool skipTracking = true)
        {
            this.Enabled = skipTracking;
            
            Administrativo = true;
            Imobiliaria = true;
            Condominio = true;
            Financeiro = true;
            Movimentacao = true;
            Crm = true;
            Ecommerce = true;
            Ponto = true;
            Estoque = true;
            Caixa = true;
            Contabil = true;
        }

        /// <summary>
        /// Every module flag is set true with no list to parse; ModulosInativos, Query and
        /// Enumerador stay null.
        /// </summary>
        public SkipTrackingAttribute(global::Enumerador.Seguranca.AuditoriaCampoTipo campoTipo)
        {
            this.Enabled = true;
            this.CampoTipo = campoTipo;

            Administrativo = true;
            Imobiliaria = true;
            Condominio = true;
            Financeiro = true;
            Movimentacao = true;
            Crm = true;
            Ecommerce = true;
            Ponto = true;
            Estoque = true;
            Caixa = true;
            Contabil = true;
        }

        /// <summary>
        /// Same module parsing as the (modulosInativos, query) overload plus an explicit field
        /// kind; no parameter has a default, so all three arguments are required.
        /// </summary>
        public SkipTrackingAttribute(global::Enumerador.Seguranca.AuditoriaCampoTipo campoTipo, string modulosInativos, string query)
        {
            this.Enabled = true;
            this.CampoTipo = campoTipo;
            Administrativo = !(";" + modulosInativos).Contains(";1;");
            Imobiliaria = !modulosInativos.Contains("2;");
            Condominio = !modulosInativos.Contains("3;");
            Financeiro = !modulosInativos.Contains("4;");
            Movimentacao = !modulosInativos.Contains("5;");
            Crm = !modulosInativos.Contains("6;");
            Ecommerce = !modulosInativos.Contains("7;");
            Ponto = !modulosInativos.Contains("8;");
            Estoque = !modulosInativos.Contains("9;");
            Caixa = !modulosInativos.Contains("10;");
            Contabil = !modulosInativos.Contains("11;");
            this.ModulosInativos = modulosInativos;
            this.Query = query;
        }

        /// <summary>
        /// Enumerador only records the given type next to the field kind; nothing here checks that
        /// it is an enum.
        /// </summary>
        public SkipTrackingAttribute(global::Enumerador.Seguranca.AuditoriaCampoTipo campoTipo, Type enumerador, string modulosInativos, string query)
        {
            this.Enabled = true;
            this.CampoTipo = campoTipo;
            this.Enumerador = enumerador;
            Administrativo = !(";" + modulosInativos).Contains(";1;");
            Imobiliaria = !modulosInativos.Contains("2;");
            Condominio = !modulosInativos.Contains("3;");
            Financeiro = !modulosInativos.Contains("4;");
            Movimentacao = !modulosInativos.Contains("5;");
            Crm = !modulosInativos.Contains("6;");
            Ecommerce = !modulosInativos.Contains("7;");
            Ponto = !modulosInativos.Contains("8;");
            Estoque = !modulosInativos.Contains("9;");
            Caixa = !modulosInativos.Contains("10;");
            Contabil = !modulosInativos.Contains("11;");
            this.ModulosInativos = modulosInativos;
            this.Query = query;
        }

        /// <summary>
        /// With an enum type but no list, every module flag is true and Query and ModulosInativos
        /// stay null.
        /// </summary>
        public SkipTrackingAttribute(global::Enumerador.Seguranca.AuditoriaCampoTipo campoTipo, Type enumerador)
        {
            this.Enabled = true;
            this.CampoTipo = campoTipo;
            this.Enumerador = enumerador;
            Administrativo = true;
            Imobiliaria = true;
            Condominio = true;
            Financeiro = true;
            Movimentacao = true;
            Crm = true;
            Ecommerce = true;
            Ponto = true;
            Estoque = true;
            Caixa = true;
            Contabil = true;
        }

        public SkipTrackingAttribute(global::Enumerador.Seguranca.AuditoriaCampoTipo campoTipo, Type enumerador, string query)
        {
            this.Enabled = true;
            this.CampoTipo = campoTipo;
            this.Enumerador = enumerador;
            Administrativo = true;
            Imobiliaria = true;
            Condominio = true;
            Financeiro = true;
            Movimentacao = true;
            Crm = true;
            Ecommerce = true;
            Ponto = true;
            Estoque = true;
            Caixa = true;
            Contabil = true;
            this.Query = query;
        }

        /// <summary>
        /// Differs from the three-argument list overload by arity, so [SkipTracking(kind, "x")]
        /// sets Query, not a module list.
        /// </summary>
        public SkipTrackingAttribute(global::Enumerador.Seguranca.AuditoriaCampoTipo campoTipo, string query)
        {
            this.Enabled = true;
            this.CampoTipo = campoTipo;
            Administrativo = true;
            Imobiliaria = true;
            Condominio = true;
            Financeiro = true;
            Movimentacao = true;
            Crm = true;
            Ecommerce = true;
            Ponto = true;
            Estoque = true;
            Caixa = true;
            Contabil = true;
            this.Query = query;
        }

        /// <summary>
        /// False only through the parameterless constructor or the bool overload given false; every
        /// other constructor sets it true.
        /// </summary>
        public bool Enabled { get; set; }

        public string ModulosInativos { get; set; }

        public string Query { get; set; }

        public bool Administrativo { get; set; }
        public bool Imobiliaria { get; set; }
        public bool Condominio { get; set; }
        public bool Financeiro { get; set; }
        public bool Movimentacao { get; set; }
        public bool Crm { get; set; }
        public bool Ecommerce { get; set; }
        public bool Ponto { get; set; }
        public bool Estoque { get; set; }
        public bool Caixa { get; set; }
        public bool Contabil { get; set; }

        /// <summary>
        /// Nenhum in the parameterless and string-only overloads, the enum's zero value in the bool
        /// overload, otherwise the given value.
        /// </summary>
        public global::Enumerador.Seguranca.AuditoriaCampoTipo CampoTipo { get; set; }

        public Type Enumerador { get; set; }

    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class TrackChangesAttribute : Attribute
    {
        /// <summary>
        /// Bare [TrackChanges] binds here, not to the overload with two optional strings, so
        /// TelaPadrao and RotaPadrao stay false and Description and Route stay null.
        /// </summary>
        public TrackChangesAttribute()
        {
            this.Enabled = true;
        }

        /// <summary>
        /// A single string binds here rather than to the two-optional overload, so Route stays null
        /// while both default flags become true.
        /// </summary>
        public TrackChangesAttribute(string description)
        {
            this.Enabled = true;
            this.Description = description;
            this.TelaPadrao = true;
            this.RotaPadrao = true;
        }

        /// <summary>
        /// Reached only when a route is passed too, since zero or one positional string binds
        /// above; the empty description default applies only when just route is given by name.
        /// </summary>
        public TrackChangesAttribute(string description = "", string route="")
        {
            this.Enabled = true;
            this.Description = description;
            this.Route = route;
            this.TelaPadrao = true;
            this.RotaPadrao = true;
        }

        /// <summary>
        /// Description and Route are not assigned here and stay null.
        /// </summary>
        public TrackChangesAttribute(bool tela, bool rota)
        {
            this.Enabled = true;
            this.TelaPadrao = tela;
            this.RotaPadrao = rota;
        }

        public bool Enabled { get; set; }
        public string Description { get; set; }
        public string Route { get; set; }
        public bool TelaPadrao { get; set; }
        public bool RotaPadrao { get; set; }
    }
}
