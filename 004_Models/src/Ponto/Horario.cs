/*
 * Describes a company work schedule stored in Ponto.Horario: a byte type, optional entry and exit
 * tolerances, two integer journey totals and, for each of the seven weekdays, a block of two flags
 * and four optional times. The blocks have the same shape and differ only in their three-letter
 * prefix, from Seg through Dom. Every time field is a nullable TimeSpan, so a day can hold any
 * subset of its four times. TipoNome is the only computed member and is not stored.
 */
namespace Models.Ponto
{
    using Enumerador;
    using Enumerador.Seguranca;
    using Enumerador.Ponto;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// This class never reads its TrackChanges or SkipTracking attributes; any behaviour they drive
    /// lives outside it.
    /// </summary>
    [TrackChanges("Horário", "Ponto/Horario")]
    [Table("Ponto.Horario")]
    public class Horario
    {
        /// <summary>
        /// The key is an int here, while the RH entities in this document use long keys.
        /// </summary>
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// A raw byte, not the HorarioTipo enum type, so any byte value can be stored; TipoNome
        /// turns it into text.
        /// </summary>
        [SkipTracking(false)]
        public Byte Tipo { get; set; }
        /// <summary>
        /// Nullable, so a schedule may set either tolerance, both, or neither.
        /// </summary>
        [SkipTracking(false)]
        public TimeSpan? ToleranciaEntrada { get; set; }
        [SkipTracking(false)]
        public TimeSpan? ToleranciaSaida { get; set; }
        /// <summary>
        /// Plain integers; this class does no unit conversion or range check on either journey
        /// total.
        /// </summary>
        [SkipTracking(false)]
        public int JornadaSemanal { get; set; }
        [SkipTracking(false)]
        public int JornadaMensal { get; set; }
        /// <summary>
        /// Monday block; every weekday block keeps this order: the Alternado and IniciaComFolga
        /// flags, then the Entrada, Intervalo, Retorno and Saida times.
        /// </summary>
        [SkipTracking(false)]
        public Boolean SegAlternado { get; set; }
        [SkipTracking(false)]
        public Boolean SegIniciaComFolga { get; set; }
        /// <summary>
        /// A TimeSpan with no date part; null leaves this time unset, and the Display description
        /// supplies the field's label.
        /// </summary>
        [Display(Description = "Segunda-Feira Entrada")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegEntrada { get; set; }
        [Display(Description = "Segunda-Feira Intervalo")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegIntervalo { get; set; }
        [Display(Description = "Segunda-Feira Inicio Retorno")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegRetorno { get; set; }
        [Display(Description = "Segunda-Feira Saída")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegSaida { get; set; }
        /// <summary>
        /// Tuesday block, with the same layout as Monday; a change to one day's fields usually
        /// needs the same change in all seven blocks.
        /// </summary>
        [SkipTracking(false)]
        public Boolean TerAlternado { get; set; }
        [SkipTracking(false)]
        public Boolean TerIniciaComFolga { get; set; }
        [Display(Description = "Terça-Feira Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? TerEntrada { get; set; }
        [Display(Description = "Terça-Feira Intervalo")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? TerIntervalo { get; set; }
        [Display(Description = "Terça-Feira Retorno")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? TerRetorno { get; set; }
        [Display(Description = "Terça-Feira Saída")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? TerSaida { get; set; }
        /// <summary>
        /// Wednesday block, with the same six fields as the other days.
        /// </summary>
        [SkipTracking(false)]
        public Boolean QuaAlternado { get; set; }
        [SkipTracking(false)]
        public Boolean QuaIniciaComFolga { get; set; }
        [Display(Description = "Quarta-Feira Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuaEntrada { get; set; }
        [Display(Description = "Quarta-Feira Intervalo")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuaIntervalo { get; set; }
        [Display(Description = "Quarta-Feira Retorno")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuaRetorno { get; set; }
        [Display(Description = "Quarta-Feira Saída")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuaSaida { get; set; }
        /// <summary>
        /// Thursday block, with the same six fields.
        /// </summary>
        [SkipTracking(false)]
        public Boolean QuiAlternado { get; set; }
        [SkipTracking(false)]
        public Boolean QuiIniciaComFolga { get; set; }
        [Display(Description = "Quinta-Feira Inicio")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuiEntrada { get; set; }
        [Display(Description = "Quinta-Feira Intervalo")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuiIntervalo { get; set; }
        [Display(Description = "Quinta-Feira Retorno")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuiRetorno { get; set; }
        [Display(Description = "Quinta-Feira Saída")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuiSaida { get; set; }
        /// <summary>
        /// Friday block, with the same six fields.
        /// </summary>
        [SkipTracking(false)]
        public Boolean SexAlternado { get; set; }
        [SkipTracking(false)]
        public Boolean SexIniciaComFolga { get; set; }
        [Display(Description = "Sexta-Feira Entrada")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SexEntrada { get; set; }
        [Display(Description = "Sexta-Feira Intervalo")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SexIntervalo { get; set; }
        [Display(Description = "Sexta-Feira Retorno")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SexRetorno { get; set; }
        [Display(Description = "Sexta-Feira Saída")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SexSaida { get; set; }
        /// <summary>
        /// Saturday block, with the same six fields.
        /// </summary>
        [SkipTracking(false)]
        public Boolean SabAlternado { get; set; }
        [SkipTracking(false)]
        public Boolean SabIniciaComFolga { get; set; }
        [Display(Description = "Sábado Entrada")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabEntrada { get; set; }
        [Display(Description = "Sábado Intervalo")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabIntervalo { get; set; }
        [Display(Description = "Sábado Inicio Retorno")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabRetorno { get; set; }
        [Display(Description = "Sábado Fim Saída")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabSaida { get; set; }
        /// <summary>
        /// Sunday block, the last of the seven, with the same six fields.
        /// </summary>
        [SkipTracking(false)]
        public Boolean DomAlternado { get; set; }
        [SkipTracking(false)]
        public Boolean DomIniciaComFolga { get; set; }
        [Display(Description = "Domingo Entrada")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomEntrada { get; set; }
        [Display(Description = "Domingo Intervalo")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomIntervalo { get; set; }
        [Display(Description = "Domingo Inicio Retorno")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomRetorno { get; set; }
        [Display(Description = "Domingo Fim Saída")]
        [SkipTracking(AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomSaida { get; set; }
        
        /// <summary>
        /// The only navigation property; this class declares no link to people or to holidays.
        /// </summary>
        public virtual Models.dbo.Empresa Empresa { get; set; }

        /// <summary>
        /// Not stored; recomputed on each read by passing Tipo to
        /// GenericEnum&lt;HorarioTipo&gt;.GetDescription.
        /// </summary>
        [NotMapped]
        public string TipoNome 
        {
            get { return GenericEnum<HorarioTipo>.GetDescription(this.Tipo); }
        }
    }
}
