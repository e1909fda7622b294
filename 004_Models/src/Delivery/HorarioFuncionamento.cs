/*
 * Stores a weekly schedule for an Estabelecimento as one flat row mapped to the table named
 * Delivery.HorarioFuncionamento. Every weekday from SegundaFeira to Domingo gets the same six
 * properties: a day flag, a first Inicio/Fim pair, a TurnoB flag and a second Inicio/Fim pair, so
 * a day can hold two separate time windows. Tipo is a raw byte that the unmapped TipoNome property
 * turns into text through GenericEnum. The class holds data only, and nothing in it checks that
 * the flags and times agree.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Delivery;

namespace Models.Delivery
{
    /// <summary>
    /// TrackChanges receives two strings, "Horário de Funcionamento" and
    /// "Delivery/HorarioFuncionamento"; the class never reads them, so they matter only to code
    /// that reflects over the attribute.
    /// </summary>
    [TrackChanges("Horário de Funcionamento", "Delivery/HorarioFuncionamento")]
    [Table("Delivery.HorarioFuncionamento")]
    public class HorarioFuncionamento
    {
        /// <summary>
        /// Key marks ID as the primary key; nothing in the class assigns ID, GUID, Inclusao or
        /// Edicao, so they hold whatever the code that creates or loads the row sets.
        /// </summary>
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        /// <summary>
        /// EmpresaID is an int while EstabelecimentoID is a long; each pairs with the virtual
        /// navigation property of the same stem at the end of the class.
        /// </summary>
        public int EmpresaID { get; set; }
        /// <summary>
        /// SkipTracking is bare on EstabelecimentoID and Tipo but takes an AuditoriaCampoTipo
        /// argument on every weekday property, so these two fields carry no kind value.
        /// </summary>
        [SkipTracking]
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// Tipo is a byte, so it can hold only 0 to 255; its text form comes from TipoNome below.
        /// </summary>
        [SkipTracking]
        public byte Tipo { get; set; }
        /// <summary>
        /// The day flag is a non-nullable bool, so a day is always on or off, while its times are
        /// nullable: a row can have the flag true with no hours, or keep hours while the flag is
        /// false.
        /// </summary>
        [Display(Description = "Segunda-Feira"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool SegundaFeira { get; set; }
        /// <summary>
        /// Inicio and Fim are tagged with the Hora kind; nothing here relates them, so a pair such
        /// as 18:00 to 02:00, or a span of 25 hours, is stored exactly as set.
        /// </summary>
        [Display(Description = "Segunda-Feira Inicio"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegundaFeiraInicio { get; set; }
        [Display(Description = "Segunda-Feira Fim"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegundaFeiraFim { get; set; }
        /// <summary>
        /// TurnoB is bool? rather than bool, so unlike the day flag it has three states, and any
        /// reader has to treat null separately from false.
        /// </summary>
        [Display(Description = "Segunda-Feira  Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool? SegundaFeiraTurnoB { get; set; }
        /// <summary>
        /// The TurnoB pair holds the day's second window, e.g. 11:00 to 14:00 in the first pair and
        /// 18:00 to 23:00 here; no check keeps the two windows from overlapping.
        /// </summary>
        [Display(Description = "Segunda-Feira Inicio Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegundaFeiraTurnoBInicio { get; set; }
        [Display(Description = "Segunda-Feira Fim Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SegundaFeiraTurnoBFim { get; set; }
        /// <summary>
        /// TercaFeira repeats the SegundaFeira layout with the same types and attribute kinds, so
        /// code that handles weekdays must cover six properties for each of the seven days.
        /// </summary>
        [Display(Description = "Terça-Feira"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool TercaFeira { get; set; }
        [Display(Description = "Terça-Feira Inicio"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? TercaFeiraInicio { get; set; }
        [Display(Description = "Terça-Feira Fim"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? TercaFeiraFim { get; set; }
        [Display(Description = "Terça-Feira Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool? TercaFeiraTurnoB { get; set; }
        [Display(Description = "Terça-Feira Inicio Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? TercaFeiraTurnoBInicio { get; set; }
        [Display(Description = "Terça-Feira Fim Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? TercaFeiraTurnoBFim { get; set; }
        [Display(Description = "Quarta-Feira"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool QuartaFeira { get; set; }
        [Display(Description = "Quarta-Feira Inicio"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuartaFeiraInicio { get; set; }
        [Display(Description = "Quarta-Feira Fim"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuartaFeiraFim { get; set; }
        [Display(Description = "Quarta-Feira Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool? QuartaFeiraTurnoB { get; set; }
        [Display(Description = "Quarta-Feira Inicio Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuartaFeiraTurnoBInicio { get; set; }
        [Display(Description = "Quarta-Feira Fim Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuartaFeiraTurnoBFim { get; set; }
        [Display(Description = "Quinta-Feira"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool QuintaFeira { get; set; }
        [Display(Description = "Quinta-Feira Inicio"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuintaFeiraInicio { get; set; }
        [Display(Description = "Quinta-Feira Fim"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuintaFeiraFim { get; set; }
        [Display(Description = "Quinta-Feira Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool? QuintaFeiraTurnoB { get; set; }
        [Display(Description = "Quinta-Feira Inicio Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuintaFeiraTurnoBInicio { get; set; }
        [Display(Description = "Quinta-Feira Fim Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? QuintaFeiraTurnoBFim { get; set; }
        [Display(Description = "Sexta-Feira"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool SextaFeira { get; set; }
        [Display(Description = "Sexta-Feira Inicio"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SextaFeiraInicio { get; set; }
        [Display(Description = "Sexta-Feira Fim"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SextaFeiraFim { get; set; }
        [Display(Description = "Sexta-Feira Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool? SextaFeiraTurnoB { get; set; }
        [Display(Description = "Sexta-Feira Inicio Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SextaFeiraTurnoBInicio { get; set; }
        [Display(Description = "Sexta-Feira Fim Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SextaFeiraTurnoBFim { get; set; }
        /// <summary>
        /// Sabado and Domingo keep the same six-property layout, but their names lack the Feira
        /// suffix, so a name pattern built on that suffix does not reach them.
        /// </summary>
        [Display(Description = "Sábado"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool Sabado { get; set; }
        [Display(Description = "Sábado Inicio"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabadoInicio { get; set; }
        [Display(Description = "Sábado Fim"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabadoFim { get; set; }
        [Display(Description = "Sábado Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool? SabadoTurnoB { get; set; }
        [Display(Description = "Sábado Inicio Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabadoTurnoBInicio { get; set; }
        [Display(Description = "Sábado Fim Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? SabadoTurnoBFim { get; set; }
        [Display(Description = "Domingo"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool Domingo { get; set; }
        [Display(Description = "Domingo Inicio"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomingoInicio { get; set; }
        [Display(Description = "Domingo Fim"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomingoFim { get; set; }
        [Display(Description = "Domingo Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Booleano)]
        public bool? DomingoTurnoB { get; set; }
        [Display(Description = "Domingo Inicio Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomingoTurnoBInicio { get; set; }
        [Display(Description = "Domingo Fim Turno B"), SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Hora)]
        public TimeSpan? DomingoTurnoBFim { get; set; }

        /// <summary>
        /// Empresa and Estabelecimento are virtual navigation properties for the related dbo
        /// entities; nothing in this class sets them.
        /// </summary>
        public virtual dbo.Empresa Empresa { get; set; }
        public virtual dbo.Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// NotMapped keeps TipoNome out of the table mapping; having no backing field, it repeats
        /// the lookup on every read.
        /// </summary>
        [NotMapped]
        public string TipoNome
        {
            get
            {
                // Passes the byte Tipo to GenericEnum<HorarioFuncionamentoTipo>.GetDescription and
                // returns its result unchanged, so the text for a byte with no matching member
                // depends on that method.
                return GenericEnum<HorarioFuncionamentoTipo>.GetDescription(this.Tipo);
            }
        }
    }
}
