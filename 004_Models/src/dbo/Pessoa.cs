/*
 * Entity Framework model of a participant. It holds mapped columns, validation limits, navigations
 * to company, job, department, schedule, price list, group and situation, and a seller who is
 * another Pessoa, with child collections the constructor starts empty. The role flags are
 * independent, so one row can be both customer and supplier. The unmapped members hold names and
 * GUIDs set from outside, or they derive values: day-first date text, display names, the CNPJ or
 * CPF chosen by Tipo, a phone chosen from PessoaContato and addresses found through the private
 * Endereco helper. The derived members read the collections as loaded and treat a null collection
 * as having no entries.
 */
namespace Models.dbo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    using Enumerador.dbo;
    using Models.Movimentacao;
    using Models.Ponto;

    /// <summary>
    /// A participant of a company: customer, supplier, employee, carrier… at once, as its flags
    /// say. Tipo (PessoaTipo) tells a natural person (CPF) from a company (CNPJ).
    /// </summary>
    [TrackChanges("Participante", "/Cadastro/Participante/")]
    public class Pessoa
    {
        /// <summary>Person kind held in Tipo, numbered as Enumerador.dbo.PessoaTipo.</summary>
        public enum TipoPessoa
        {
            /// <summary>
            /// Same numbers as PessoaTipo, but CNPJCPF compares Tipo with PessoaTipo.Juridica, not
            /// with this enum.
            /// </summary>
            Fisica = 1,
            Juridica = 2
        }

        /// <summary>
        /// Each child collection starts as an empty HashSet, so rows can be added to a new
        /// participant before saving, and the contact and address members find an empty set instead
        /// of null.
        /// </summary>
        public Pessoa()
        {
            PessoaAdministradora = new HashSet<PessoaAdministradora>();
            PessoaAnexo = new HashSet<PessoaAnexo>();
            PessoaBanco = new HashSet<PessoaBanco>();
            PessoaComissao = new HashSet<PessoaComissao>();
            PessoaContato = new HashSet<PessoaContato>();
            PessoaEndereco = new HashSet<PessoaEndereco>();
            PessoaEstabelecimento = new HashSet<PessoaEstabelecimento>();
            PessoaFormaPagamento = new HashSet<PessoaFormaPagamento>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// Nullable beside the non-null EmpresaID: a participant always has a company, but a branch
        /// only when one is set.
        /// </summary>
        public long? EstabelecimentoID { get; set; }
        public byte Status { get; set; }
        public bool Ativo { get; set; }
        public bool Sincronizar { get; set; }
        public bool SincronizacaoExportar { get; set; }

        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only names; 100 characters is the limit for
        /// both Nome and RazaoSocial.
        /// </summary>
        [Required, StringLength(100, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Nome", Name = "Nome")]
        public string Nome { get; set; }

        [StringLength(100, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string RazaoSocial { get; set; }

        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Apelido { get; set; }
        public string Responsavel { get; set; }
        public string Foto { get; set; }
        /// <summary>
        /// CNPJCPF compares this with PessoaTipo.Juridica, and any other value, 0 included, is read
        /// as a natural person.
        /// </summary>
        public byte Tipo { get; set; }
        public byte Origem { get; set; }

        /// <summary>
        /// Independent flags; nothing in the type stops a row from having all of them or none. Only
        /// Administradora is nullable, so null there is not the same as false.
        /// </summary>
        public bool Cliente { get; set; }
        public bool Fornecedor { get; set; }
        public bool Corretor { get; set; }
        public bool Proprietario { get; set; }
        public bool Iquilino { get; set; }
        public bool Colaborador { get; set; }
        public bool Procurador { get; set; }
        public bool Transportador { get; set; }
        public bool Vendedor { get; set; }
        public bool Contador { get; set; }
        public bool Entregador { get; set; }
        public bool Producao { get; set; }
        public bool Crediario { get; set; }
        public bool? Administradora { get; set; }

        /// <summary>
        /// Both numbers are stored; CNPJCPF picks which one to show by Tipo.
        /// </summary>
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string RG { get; set; }
        public string PIS { get; set; }
        public string IE { get; set; }
        public string IM { get; set; }
        public string Suframa { get; set; }
        public string CRC { get; set; }
        public string IdentificaoEstrangeiro { get; set; }
        public string Identificacao { get; set; }
        public string RepresentanteNome { get; set; }
        public string RepresentanteCPF { get; set; }

        public DateTime? Nascimento { get; set; }
        public DateTime? Abertura { get; set; }
        public byte? Sexo { get; set; }
        public byte? EstadoCivil { get; set; }
        public byte? Escolaridade { get; set; }
        public string Filiacao1 { get; set; }
        public string Filiacao2 { get; set; }

        /// <summary>
        /// The four nullable dates each have a day-first text form below.
        /// </summary>
        public DateTime? Admissao { get; set; }
        public DateTime? Desligamento { get; set; }
        public decimal? Salario { get; set; }
        public int? CargoID { get; set; }
        public int? DepartamentoID { get; set; }
        public int? HorarioID { get; set; }
        public string Senha { get; set; }

        public int? PrecoPadraoID { get; set; }
        public long? PessoaGrupoID { get; set; }
        public long? PessoaSituacaoID { get; set; }
        /// <summary>
        /// Points to another Pessoa. Its navigation is named VendedorObjeto because the bool flag
        /// already uses the name Vendedor, and [ForeignKey] ties that navigation to this column.
        /// </summary>
        public long? VendedorID { get; set; }
        public long? PlanoContaCompraID { get; set; }
        public long? PlanoContaVendaID { get; set; }
        public string Observacao { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual Cargo Cargo { get; set; }
        public virtual Departamento Departamento { get; set; }
        public virtual Horario Horario { get; set; }
        /// <summary>
        /// The navigation name differs from its type, so [ForeignKey] names PrecoPadraoID
        /// explicitly.
        /// </summary>
        [ForeignKey("PrecoPadraoID")]
        public virtual Preco PrecoPadrao { get; set; }
        public virtual PessoaGrupo PessoaGrupo { get; set; }
        public virtual PessoaSituacao PessoaSituacao { get; set; }
        [ForeignKey("VendedorID")]
        public virtual Pessoa VendedorObjeto { get; set; }

        public virtual ICollection<PessoaAdministradora> PessoaAdministradora { get; set; }
        public virtual ICollection<PessoaAnexo> PessoaAnexo { get; set; }
        public virtual ICollection<PessoaBanco> PessoaBanco { get; set; }
        public virtual ICollection<PessoaComissao> PessoaComissao { get; set; }
        public virtual ICollection<PessoaContato> PessoaContato { get; set; }
        public virtual ICollection<PessoaEndereco> PessoaEndereco { get; set; }
        public virtual ICollection<PessoaEstabelecimento> PessoaEstabelecimento { get; set; }
        public virtual ICollection<PessoaFormaPagamento> PessoaFormaPagamento { get; set; }

        // Names and GUIDs the screens and the sync fill in, not stored here
        [NotMapped] public string CargoNome { get; set; }
        [NotMapped] public string DepartamentoNome { get; set; }
        [NotMapped] public string HorarioNome { get; set; }
        [NotMapped] public string HorarioGUID { get; set; }
        [NotMapped] public string PrecoPadraoNome { get; set; }
        [NotMapped] public string PrecoPadraoGUID { get; set; }
        [NotMapped] public string PessoaGrupoNome { get; set; }
        [NotMapped] public string PessoaGrupoGUID { get; set; }
        [NotMapped] public string PessoaSituacaoNome { get; set; }
        [NotMapped] public string PessoaSituacaoGUID { get; set; }
        [NotMapped] public string VendedorNome { get; set; }
        [NotMapped] public string VendedorGUID { get; set; }
        [NotMapped] public string PlanoContaCompraNome { get; set; }
        [NotMapped] public string PlanocontaVendaNome { get; set; }

        /// <summary>Phones typed in the quick registration; the save turns them into contacts.</summary>
        [NotMapped] public string Telefone1 { get; set; }
        /// <summary>
        /// Like Telefone1, held only in memory and not mapped.
        /// </summary>
        [NotMapped] public string Telefone2 { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        /// <summary>
        /// Each text form goes through the Data overloads: the getter uses the DateTime? one and
        /// the setter the string one, so setting empty text clears the date.
        /// </summary>
        [NotMapped]
        public string NascimentoFormatado { get { return Data(Nascimento); } set { Nascimento = Data(value); } }
        [NotMapped]
        public string AberturaFormatado { get { return Data(Abertura); } set { Abertura = Data(value); } }
        [NotMapped]
        public string AdmissaoFormatado { get { return Data(Admissao); } set { Admissao = Data(value); } }
        [NotMapped]
        public string DesligamentoFormatado { get { return Data(Desligamento); } set { Desligamento = Data(value); } }

        /// <summary>The nickname when there is one, otherwise the name.</summary>
        [NotMapped]
        public string ApelidoOuNome
        {
            // Uses IsNullOrWhiteSpace, so an Apelido of only spaces counts as none and Nome is
            // returned.
            get { return string.IsNullOrWhiteSpace(Apelido) ? Nome : Apelido; }
        }

        /// <summary>"Codigo - Nome", or the name alone when there is no code.</summary>
        [NotMapped]
        public string CodigoNome
        {
            // Only null or empty counts as no code here. Codigo "10" and Nome "Cliente" give "10 -
            // Cliente", while Codigo " " gives "  - Cliente".
            get { return string.IsNullOrEmpty(Codigo) ? Nome : Codigo + " - " + Nome; }
        }

        /// <summary>The CNPJ of a company, the CPF of a natural person.</summary>
        [NotMapped]
        public string CNPJCPF
        {
            // Tipo 2 returns CNPJ; 1, 0 or any other value returns CPF, even when only CNPJ is
            // filled.
            get { return Tipo == (byte)PessoaTipo.Juridica ? CNPJ : CPF; }
        }

        /// <summary>
        /// Digits of the person's phone: a principal contact before the others, a mobile before a
        /// landline; null when there is none.
        /// </summary>
        [NotMapped]
        public string ContatoTelefoneCelularFormatado
        {
            get
            {
                // A null collection is read as empty, and only mobile and landline contacts with a
                // non-empty Descricao qualify. OrderByDescending puts principal (true) before
                // false, then mobiles (key 0) come before landlines (key 1). Ties keep the
                // collection's enumeration order, since LINQ ordering is stable, so a principal
                // landline beats a non-principal mobile.
                var contato = (PessoaContato ?? new List<PessoaContato>())
                    .Where(c => (c.Tipo == (byte)ContatoTipo.Celular || c.Tipo == (byte)ContatoTipo.Telefone) && !string.IsNullOrEmpty(c.Descricao))
                    .OrderByDescending(c => c.Principal)
                    .ThenBy(c => c.Tipo == (byte)ContatoTipo.Celular ? 0 : 1)
                    .FirstOrDefault();
                // Digits come from DescricaoFormatado, not from Descricao: "(11) 9999-0000" gives
                // "1199990000".
                return contato == null ? null : new string(contato.DescricaoFormatado.Where(char.IsDigit).ToArray());
            }
        }

        /// <summary>The delivery address when there is one, otherwise the main one.</summary>
        [NotMapped]
        public PessoaEndereco EnderecoEntregaOuPrincipalObjeto
        {
            // Falls back to the main address only when there is no delivery address; null when
            // neither kind exists or the collection is null.
            get { return Endereco(EnderecoTipo.Entrega) ?? Endereco(EnderecoTipo.Principal); }
        }

        /// <summary>The delivery address as text (PessoaEndereco.EnderecoFormatado), or null.</summary>
        [NotMapped]
        public string EnderecoEntrega
        {
            // Delivery address only, with no fallback to the main address, unlike
            // EnderecoEntregaOuPrincipalObjeto.
            get { var e = Endereco(EnderecoTipo.Entrega); return e == null ? null : e.EnderecoFormatado; }
        }

        /// <summary>The main address as text (PessoaEndereco.EnderecoFormatado), or null.</summary>
        [NotMapped]
        public string EnderecoPrincipal
        {
            get { var e = Endereco(EnderecoTipo.Principal); return e == null ? null : e.EnderecoFormatado; }
        }

        /// <summary>
        /// Returns the first entry of the given kind in the collection's enumeration order, so with
        /// several of one kind, that order decides which one wins; null when the collection is null
        /// or holds none of that kind.
        /// </summary>
        private PessoaEndereco Endereco(EnderecoTipo tipo)
        {
            return PessoaEndereco == null ? null : PessoaEndereco.FirstOrDefault(e => e.Tipo == (byte)tipo);
        }

        /// <summary>
        /// Date only: the time of day is dropped, and null gives an empty string, never null.
        /// </summary>
        private static string Data(DateTime? data)
        {
            return data.HasValue ? data.Value.ToString("dd/MM/yyyy") : "";
        }

        /// <summary>
        /// Null or empty gives null. Whitespace-only or unreadable text throws FormatException, and
        /// other text is read day first as pt-BR.
        /// </summary>
        private static DateTime? Data(string texto)
        {
            return string.IsNullOrEmpty(texto) ? (DateTime?)null : Convert.ToDateTime(texto, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
        }
    }
}
