/*
 * Maps a promotion to Movimentacao.Promocao, with change tracking. It holds a name, an Ativo flag,
 * a type, a required date range, a required price table, and a flag per weekday with optional
 * start and end times. Collections link the promotion to establishments, items and modalidades.
 * NotMapped members describe the type and Ativo flag, and convert the audit dates to and from
 * text. A string slot is also kept for each date and time, but those strings are separate from the
 * typed fields.
 */
using Enumerador.Movimentacao;
using Enumerador.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.Promocao")]
    [TrackChanges("Promoção", "Movimentacao/Promocao")]
    public class Promocao
    {
        /// <summary>
        /// The three link collections start empty, so establishments, items and modalidades can be
        /// added before saving.
        /// </summary>
        public Promocao()
        {
            this.PromocaoEstabelecimento = new HashSet<PromocaoEstabelecimento>();
            this.PromocaoItem = new HashSet<PromocaoItem>();
            this.PromocaoModalidade = new HashSet<PromocaoModalidade>();
        }
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        /// <summary>
        /// Status is a separate byte from the Ativo flag; this class does not relate the two.
        /// </summary>
        public byte Status { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        /// <summary>
        /// Ativo is shown through AtivoNome as "Sim" or "Não".
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Ativo)]
        public bool Ativo { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Lista, typeof(ItemTipo))]
        public byte Tipo { get; set; }
        /// <summary>
        /// Inicio and Fim are non-nullable DateTime values, so both always hold a value. This class
        /// does not compare them with each other.
        /// </summary>
        [Required]
        [SkipTracking(AuditoriaCampoTipo.Data)]
        [Display(Description = "Início")]
        public DateTime Inicio { get; set; }
        [Required]
        [SkipTracking(AuditoriaCampoTipo.Data)]
        [Display(Description = "Fim")]
        public DateTime Fim { get; set; }
        /// <summary>
        /// The audit attribute takes only false here, while the Display name gives the label
        /// "Preço".
        /// </summary>
        [Required]
        [SkipTracking(false)]
        [Display(Name = "Preço")]
        public int PrecoID { get; set; }
        /// <summary>
        /// Each weekday pairs a bool flag with nullable start and end TimeSpans. A null time leaves
        /// that bound empty, and the class does not tie the times to the flag.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Ativo)]
        public bool Domingo { get; set; }
        [Display(Description = "Domingo Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomingoInicio { get; set; }
        [Display(Description = "Domingo Fim")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomingoFim { get; set; }
        /// <summary>
        /// The same pattern repeats for Monday through Saturday, each with its own flag and time
        /// pair.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Ativo)]
        public bool SegundaFeira { get; set; }
        [Display(Description = "Segunda-Feira Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegundaFeiraInicio { get; set; }
        [Display(Description = "Segunda-Feira Fim")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegundaFeiraFim { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Ativo)]
        public bool TercaFeira { get; set; }
        [Display(Description = "Terça-Feira Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? TercaFeiraInicio { get; set; }
        [Display(Description = "Terça-Feira Fim")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? TercaFeiraFim { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Ativo)]
        public bool QuartaFeira { get; set; }
        [Display(Description = "Quarta-Feira Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuartaFeiraInicio { get; set; }
        [Display(Description = "Quarta-Feira Fim")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuartaFeiraFim { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Ativo)]
        public bool QuintaFeira { get; set; }
        [Display(Description = "Quinta-Feira Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuintaFeiraInicio { get; set; }
        [Display(Description = "Quinta-Feira Fim")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuintaFeiraFim { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Ativo)]
        public bool SextaFeira { get; set; }
        [Display(Description = "Sexta-Feira Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SextaFeiraInicio { get; set; }
        [Display(Description = "Sexta-Feira Fim")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SextaFeiraFim { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Ativo)]
        public bool Sabado { get; set; }
        [Display(Description = "Sabado Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabadoInicio { get; set; }
        [Display(Description = "Sabado Fim")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabadoFim { get; set; }

        public virtual ICollection<PromocaoEstabelecimento> PromocaoEstabelecimento { get; set; }
        public virtual ICollection<PromocaoItem> PromocaoItem { get; set; }
        public virtual ICollection<PromocaoModalidade> PromocaoModalidade { get; set; }

        /// <summary>
        /// Fully qualified because the model sits in the Models.dbo namespace, which this file does
        /// not import.
        /// </summary>
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Preco Preco { get; set; }
        /// <summary>
        /// Describes the raw Tipo byte through ItemTipo on every read, matching the enum given to
        /// the audit attribute on Tipo.
        /// </summary>
        [Display(Name = "Tipo")]
        [NotMapped]
        public string TipoNome { get { return Enumerador.GenericEnum<ItemTipo>.GetDescription(this.Tipo); } }
        /// <summary>
        /// Reads "Sim" when Ativo is true and "Não" otherwise.
        /// </summary>
        [NotMapped]
        public string AtivoNome { get => !this.Ativo ? "Não" : "Sim"; }
        /// <summary>
        /// Reads with a fixed pattern that includes seconds. Writes parse with pt-BR, day before
        /// month. Unparsable text throws FormatException, while null sets DateTime.MinValue.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        /// <summary>
        /// Text form of the price reference, kept beside PrecoID and not stored.
        /// </summary>
        [NotMapped]
        public string PrecoGuid { get; set; }
        /// <summary>
        /// A plain string slot: setting it does not change Inicio, and reading it does not format
        /// Inicio. The same holds for FimFormatado.
        /// </summary>
        [NotMapped]
        public string InicioFormatado { get; set; }
        [NotMapped]
        public string FimFormatado { get; set; }
        /// <summary>
        /// Each weekday time string below is independent of its TimeSpan field and is never stored.
        /// </summary>
        [NotMapped]
        public string DomingoInicioFormatado { get; set; }
        [NotMapped]
        public string DomingoFimFormatado { get; set; }
        [NotMapped]
        public string SegundaFeiraInicioFormatado { get; set; }
        [NotMapped]
        public string SegundaFeiraFimFormatado { get; set; }
        [NotMapped]
        public string TercaFeiraInicioFormatado { get; set; }
        [NotMapped]
        public string TercaFeiraFimFormatado { get; set; }
        [NotMapped]
        public string QuartaFeiraInicioFormatado { get; set; }
        [NotMapped]
        public string QuartaFeiraFimFormatado { get; set; }
        [NotMapped]
        public string QuintaFeiraInicioFormatado { get; set; }
        [NotMapped]
        public string QuintaFeiraFimFormatado { get; set; }
        [NotMapped]
        public string SextaFeiraInicioFormatado { get; set; }
        [NotMapped]
        public string SextaFeiraFimFormatado { get; set; }
        [NotMapped]
        public string SabadoInicioFormatado { get; set; }
        [NotMapped]
        public string SabadoFimFormatado { get; set; }
    }
}
