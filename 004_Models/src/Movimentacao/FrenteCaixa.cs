/*
 * Maps three tables in the Movimentacao schema to entity classes: a main record with links to
 * company, establishment, financial account, printer and two operations plus opening and closing
 * times, and two child tables that point back to it through FrenteCaixaID, one holding
 * document-model settings and one linking users. NotMapped properties are not stored; they turn
 * dates, times, the type byte and the active flag into text for display, and some of them parse
 * text back into the stored fields.
 */
using Enumerador;
using Enumerador.Movimentacao;
using Enumerador.Seguranca;
using Models.dbo;
using Models.Financeiro;
using Models.Fiscal;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.FrenteCaixa")]
    [TrackChanges("Frente de Caixa", "Movimentacao/FrenteCaixa")]
    public class FrenteCaixa
    {
        /// <summary>
        /// Both collections start empty rather than null, so children can be added to a new
        /// instance and read before anything is loaded.
        /// </summary>
        public FrenteCaixa()
        {
            FrenteCaixaConfiguracao = new HashSet<FrenteCaixaConfiguracao>();
            FrenteCaixaUsuario = new HashSet<FrenteCaixaUsuario>();
        }

        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        [Required]
        [Display(Description = "Número")]
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public String Numero { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public String Nome { get; set; }

        [SkipTracking(false)]
        public long? EstabelecimentoID { get; set; }

        /// <summary>
        /// Lacks NotMapped, so by convention it is a stored column kept beside EstabelecimentoID,
        /// not a value read through the Estabelecimento navigation.
        /// </summary>
        [Display(Description = "Estabelecimento")]
        public String EstabelecimentoNome { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Bolleando)]
        public Boolean Ativo { get; set; }

        /// <summary>
        /// Holds a FrenteCaixaTipo value as a byte; TipoNome passes it to
        /// GenericEnum&lt;FrenteCaixaTipo&gt;.GetDescription for display.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(FrenteCaixaTipo))]
        public Byte Tipo { get; set; }
        [Display(Description = "Valor Sangria")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public Decimal ValorSangria { get; set; }

        [Required]
        [SkipTracking(false)]
        [Display(Name = "Conta Financeira")]
        public int ContaFinanceiraID { get; set; }

        [Display(Description = "Conta Financeira")]
        public String ContaFinanceiraNome { get; set; }

        /// <summary>
        /// Required on a non-nullable TimeSpan never fails validation, because a default zero span
        /// is still a value.
        /// </summary>
        [Required]
        [SkipTracking(false)]
        public TimeSpan Abertura { get; set; }

        [Required]
        [SkipTracking(false)]
        public TimeSpan Fechamento { get; set; }


        [SkipTracking(false)]
        public int? OperacaoID { get; set; }

        [SkipTracking(false)]
        public int? OperacaoSecundariaID { get; set; }

        [SkipTracking(false)]
        public int? ImpressoraID { get; set; }

        [SkipTracking(false)]
        public String VersaoMobile { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual ContaFinanceira ContaFinanceira { get; set; }
        public virtual Configuracao.Impressora Impressora { get; set; }
        /// <summary>
        /// Both navigations are of type Operacao; they pair with OperacaoID and
        /// OperacaoSecundariaID by name, and either link may be empty because both IDs are
        /// nullable.
        /// </summary>
        public virtual Operacao Operacao { get; set; }
        public virtual Operacao OperacaoSecundaria { get; set; }

        public virtual ICollection<FrenteCaixaConfiguracao> FrenteCaixaConfiguracao { get; set; }
        public virtual ICollection<FrenteCaixaUsuario> FrenteCaixaUsuario { get; set; }

        [Display(Name = "Tipo")]
        [NotMapped]
        public string TipoNome { get { return GenericEnum<FrenteCaixaTipo>.GetDescription(Tipo); } }

        [NotMapped]
        public string AtivoNome { get { return Ativo ? "Sim" : "Não"; } }

        /// <summary>
        /// Display uses a fixed day/month pattern, and the setter reads it as pt-BR (day first)
        /// whatever the current culture, so "03/04/2024" comes back as 3 April. A null value
        /// yields DateTime.MinValue instead of an exception.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }

        /// <summary>
        /// Same fixed display pattern and pt-BR, day-first parsing as InclusaoFormatado.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }

        /// <summary>
        /// The "hh\:mm" pattern shows only the hours component and minutes, so 08:30:45 shows
        /// "08:30" and 1.02:00 shows "02:00". The setter uses TimeSpan.Parse: "08:30" gives 8h30m,
        /// a bare "8" gives eight days, and bad or null text throws.
        /// </summary>
        [NotMapped]
        public string AberturaFormatado { get { return Abertura.ToString(@"hh\:mm"); } set { Abertura = TimeSpan.Parse(value); } }

        [NotMapped]
        public string FechamentoFormatado { get { return Fechamento.ToString(@"hh\:mm"); } set { Fechamento = TimeSpan.Parse(value); } }

        /// <summary>
        /// These GUID strings are not stored, and nothing in this class sets or reads them, so
        /// callers must fill them beside the matching int IDs.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }

        [NotMapped]
        public string ContaFinanceiraGUID { get; set; }

        [NotMapped]
        public string ImpressoraGUID { get; set; }

        [NotMapped]
        public string OperacaoGUID { get; set; }

        [NotMapped]
        public string OperacaoSecundariaGUID { get; set; }
    }

    /// <summary>
    /// Child rows tied to a FrenteCaixa through FrenteCaixaID.
    /// </summary>
    [Table("Movimentacao.FrenteCaixaConfiguracao")]
    public class FrenteCaixaConfiguracao
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int FrenteCaixaID { get; set; }

        public Boolean Ativo { get; set; }
        public String Modelo { get; set; }
        public String Numero { get; set; }
        public String Serie { get; set; }
        public Byte Versao { get; set; }
        public Byte Ambiente { get; set; }
        public Byte FormaEmissao { get; set; }
        public DateTime? DataContigencia { get; set; }
        public String JustificativaContigencia { get; set; }
        public Boolean Sincronizar { get; set; }

        public virtual FrenteCaixa FrenteCaixa { get; set; }

        /// <summary>
        /// Not stored, and nothing here fills it.
        /// </summary>
        [NotMapped]
        public String EdicaoAPI { get; set; }

        /// <summary>
        /// "55" maps to "NF-e" and "59" to "CF-e". Any other value, including null or empty, falls
        /// through to "NFC-e".
        /// </summary>
        [NotMapped]
        public String ModeloNome { get { return Modelo == "55" ? "NF-e" : Modelo == "59" ? "CF-e" : "NFC-e"; } }
    }

    /// <summary>
    /// Links a FrenteCaixa to a Usuario. The user key is a string, unlike the int keys used
    /// elsewhere.
    /// </summary>
    [Table("Movimentacao.FrenteCaixaUsuario")]
    public class FrenteCaixaUsuario
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int FrenteCaixaID { get; set; }
        public string UsuarioID { get; set; }

        public virtual FrenteCaixa FrenteCaixa { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
