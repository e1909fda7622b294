/*
 * Models call-center setup data: a root with Bairros and Estabelecimentos lists, establishments
 * with weekly hours and Contatos, and Bairro rows with a delivery fee and time. Each weekday
 * repeats one pattern: an open flag, nullable start and end TimeSpans, a TurnoB flag with its own
 * start and end, getters that render each time as hh:mm text, and a summary getter that builds one
 * sentence for the day. All state lives in plain settable properties; the getters compute text on
 * every read and store nothing.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Delivery{
	/// <summary>
	/// Root container. The constructor creates both lists empty so callers can Add or enumerate
	/// without a null check, though a setter can still replace either with null.
	/// </summary>
	public class ConfiguracaoCallCenterViewModel
	{
		public List<ConfiguracaoCallCenterBairroViewModel> Bairros { get; set; }
		public List<ConfiguracaoCallCenterEstabelecimentoViewModel> Estabelecimentos { get; set; }

        public ConfiguracaoCallCenterViewModel()
        {
            Bairros = new List<ConfiguracaoCallCenterBairroViewModel>();
            Estabelecimentos = new List<ConfiguracaoCallCenterEstabelecimentoViewModel>();
        }
    }
    /// <summary>
    /// One establishment: identity fields, seven days of schedule and Contatos. Each day has a main
    /// shift and an optional TurnoB, and the two flags are independent booleans.
    /// </summary>
    public class ConfiguracaoCallCenterEstabelecimentoViewModel
    {
        /// <summary>
        /// Contatos starts empty, so a new instance exposes no null list unless a caller assigns
        /// one.
        /// </summary>
        public ConfiguracaoCallCenterEstabelecimentoViewModel()
        {
            Contatos = new List<ConfiguracaoCallCenterContatoViewModel>();
        }

        /// <summary>
        /// Sequencia is a byte, so it holds 0 to 255.
        /// </summary>
        public byte Sequencia { get; set; }
        public long Id { get; set; }
        public string Nome { get; set; }
        public string Endereco { get; set; }

        /// <summary>
        /// When false, DomingoInicioFormatado, DomingoFimFormatado and DomingoFormatado treat the
        /// day as closed even if times are stored.
        /// </summary>
        public bool Domingo { get; set; }
        public TimeSpan? DomingoInicio { get; set; }
        /// <summary>
        /// Returns the start as two-digit hours and minutes, or an empty string when the day is
        /// closed or no start is set. The format string hh\:mm escapes the colon, which TimeSpan
        /// custom formats require for literal characters. hh is the Hours component, so 08:05 gives
        /// "08:05", while a span of 1 day 02:00 gives "02:00" because days are dropped.
        /// </summary>
        public string DomingoInicioFormatado
        {
            get
            {
                // Both conditions must hold; a stored time on a closed day falls through to the
                // empty string.
                if (Domingo)
                    if (DomingoInicio.HasValue)
                        return DomingoInicio.Value.ToString("hh\\:mm");

                return "";
            }
        }
        public TimeSpan? DomingoFim { get; set; }
        /// <summary>
        /// Mirrors the start getter for DomingoFim, with the same empty-string cases.
        /// </summary>
        public string DomingoFimFormatado
        {
            get
            {
                if (Domingo)
                    if (DomingoFim.HasValue)
                        return DomingoFim.Value.ToString("hh\\:mm");

                return "";
            }
        }    
        /// <summary>
        /// Second-shift flag. Its Formatado getters check only this flag, not Domingo, so with
        /// Domingo false and DomingoTurnoB true they still return times while DomingoFormatado
        /// reports the day closed.
        /// </summary>
        public bool DomingoTurnoB { get; set; }
        public TimeSpan? DomingoTurnoBInicio { get; set; }
        public string DomingoTurnoBInicioFormatado
        {
            get
            {
                if (DomingoTurnoB)
                    if (DomingoTurnoBInicio.HasValue)
                        return DomingoTurnoBInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? DomingoTurnoBFim { get; set; }
        public string DomingoTurnoBFimFormatado
        {
            get
            {
                if (DomingoTurnoB)
                    if (DomingoTurnoBFim.HasValue)
                        return DomingoTurnoBFim.Value.ToString("hh\\:mm");
                return "";
            }
        }    
        /// <summary>
        /// Builds the day sentence. Example: Domingo true, 08:00 to 12:00, DomingoTurnoB true,
        /// 14:00 to 18:00 gives "Domingo - 08:00 às 12:00 e 14:00 às 18:00"; Domingo false gives
        /// "Domingo - Fechado" whatever TurnoB holds.
        /// </summary>
        public string DomingoFormatado
        {
            get
            {
                if (Domingo)
                {
                    // Reads .Value without HasValue checks, so an open day needs both
                    // DomingoInicio and DomingoFim set; a null one makes this getter throw
                    // InvalidOperationException.
                    var formatado = "Domingo - " + DomingoInicio.Value.ToString("hh\\:mm") + " às " + DomingoFim.Value.ToString("hh\\:mm");
                    // The same precondition applies to the TurnoB pair when DomingoTurnoB is true.
                    // The second shift is only appended after the first.
                    if (DomingoTurnoB)
                        formatado += " e " + DomingoTurnoBInicio.Value.ToString("hh\\:mm") + " às " + DomingoTurnoBFim.Value.ToString("hh\\:mm");
                    return formatado;
                }
                return "Domingo - Fechado";
            }
        }

        /// <summary>
        /// Monday follows the Sunday rules: flag-gated field getters and a summary that needs both
        /// times when open.
        /// </summary>
        public bool SegundaFeira { get; set; }
        public TimeSpan? SegundaFeiraInicio { get; set; }
        /// <summary>
        /// This start getter is named SegundaInicioFormatado, without Feira, unlike its siblings;
        /// anything binding to it must use this exact name.
        /// </summary>
        public string SegundaInicioFormatado
        {
            get
            {
                if (SegundaFeira)
                    if (SegundaFeiraInicio.HasValue)
                        return SegundaFeiraInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? SegundaFeiraFim { get; set; }
        public string SegundaFeiraFimFormatado
        {
            get
            {
                if (SegundaFeira)
                    if (SegundaFeiraFim.HasValue)
                        return SegundaFeiraFim.Value.ToString("hh\\:mm");

                return "";
            }
        }
        /// <summary>
        /// As on Sunday, the TurnoB field getters ignore SegundaFeira and depend only on this flag.
        /// </summary>
        public bool SegundaFeiraTurnoB { get; set; }
        public TimeSpan? SegundaFeiraTurnoBInicio { get; set; }
        public string SegundaFeiraTurnoBInicioFormatado
        {
            get
            {
                if (SegundaFeiraTurnoB)
                    if (SegundaFeiraTurnoBInicio.HasValue)
                        return SegundaFeiraTurnoBInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? SegundaFeiraTurnoBFim { get; set; }
        public string SegundaFeiraTurnoBFimFormatado
        {
            get
            {
                if (SegundaFeiraTurnoB)
                    if (SegundaFeiraTurnoBFim.HasValue)
                        return SegundaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                return "";
            }
        }
        /// <summary>
        /// Example: SegundaFeira true, 09:00 to 17:30, TurnoB false gives "Segunda-Feira - 09:00 às
        /// 17:30" with no " e " part.
        /// </summary>
        public string SegundaFeiraFormatado
        {
            get
            {
                if (SegundaFeira)
                {
                    // With SegundaFeira true and SegundaFeiraFim null this line throws, while
                    // SegundaFeiraFimFormatado quietly returns an empty string for the same state.
                    var formatado = "Segunda-Feira - " + SegundaFeiraInicio.Value.ToString("hh\\:mm") + " às " + SegundaFeiraFim.Value.ToString("hh\\:mm");
                    if (SegundaFeiraTurnoB)
                        formatado += " e " + SegundaFeiraTurnoBInicio.Value.ToString("hh\\:mm") + " às " + SegundaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                    return formatado;
                }
                return "Segunda-Feira - Fechado";
            }
        }

        /// <summary>
        /// An open Tuesday with no times shows empty start and end fields but makes
        /// TercaFeiraFormatado throw.
        /// </summary>
        public bool TercaFeira { get; set; }
        public TimeSpan? TercaFeiraInicio { get; set; }
        public string TercaFeiraInicioFormatado
        {
            get
            {
                if (TercaFeira)
                    if (TercaFeiraInicio.HasValue)
                        return TercaFeiraInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? TercaFeiraFim { get; set; }
        public string TercaFeiraFimFormatado
        {
            get
            {
                if (TercaFeira)
                    if (TercaFeiraFim.HasValue)
                        return TercaFeiraFim.Value.ToString("hh\\:mm");
                return "";
            }
        }    
        /// <summary>
        /// Tuesday second shift; set TercaFeiraTurnoBInicio and TercaFeiraTurnoBFim whenever this
        /// is true and TercaFeira is true.
        /// </summary>
        public bool TercaFeiraTurnoB { get; set; }
        public TimeSpan? TercaFeiraTurnoBInicio { get; set; }
        public string TercaFeiraTurnoBInicioFormatado
        {
            get
            {
                if (TercaFeiraTurnoB)
                    if (TercaFeiraTurnoBInicio.HasValue)
                        return TercaFeiraTurnoBInicio.Value.ToString("hh\\:mm");

                return "";
            }
        }
        public TimeSpan? TercaFeiraTurnoBFim { get; set; }
        public string TercaFeiraTurnoBFimFormatado
        {
            get
            {
                if (TercaFeiraTurnoB)
                    if (TercaFeiraTurnoBFim.HasValue)
                        return TercaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                return "";
            }
        }
        /// <summary>
        /// Example: 10:30 to 14:45 with TurnoB 18:00 to 23:00 gives "Terça-Feira - 10:30 às 14:45 e
        /// 18:00 às 23:00".
        /// </summary>
        public string TercaFeiraFormatado
        {
            get
            {
                if (TercaFeira)
                {
                    var formatado = "Terça-Feira - " + TercaFeiraInicio.Value.ToString("hh\\:mm") + " às " + TercaFeiraFim.Value.ToString("hh\\:mm");
                    if (TercaFeiraTurnoB)
                        formatado += " e " + TercaFeiraTurnoBInicio.Value.ToString("hh\\:mm") + " às " + TercaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                    return formatado;
                }
                return "Terça-Feira - Fechado";
            }
        }



        /// <summary>
        /// Wednesday block with the same flag, nullable times and formatting rules.
        /// </summary>
        public bool QuartaFeira { get; set; }
        public TimeSpan? QuartaFeiraInicio { get; set; }
        public string QuartaFeiraInicioFormatado
        {
            get
            {
                if (QuartaFeira)
                    if (QuartaFeiraInicio.HasValue)
                        return QuartaFeiraInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? QuartaFeiraFim { get; set; }
        public string QuartaFeiraFimFormatado
        {
            get
            {
                if (QuartaFeira)
                    if (QuartaFeiraFim.HasValue)
                        return QuartaFeiraFim.Value.ToString("hh\\:mm");
                return "";
            }
        }
        /// <summary>
        /// The TurnoB field getters can return times even while QuartaFeira is false.
        /// </summary>
        public bool QuartaFeiraTurnoB { get; set; }
        public TimeSpan? QuartaFeiraTurnoBInicio { get; set; }
        public string QuartaFeiraTurnoBInicioFormatado
        {
            get
            {
                if (QuartaFeiraTurnoB)
                    if (QuartaFeiraTurnoBInicio.HasValue)
                        return QuartaFeiraTurnoBInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? QuartaFeiraTurnoBFim { get; set; }
        public string QuartaFeiraTurnoBFimFormatado
        {
            get
            {
                if (QuartaFeiraTurnoB)
                    if (QuartaFeiraTurnoBFim.HasValue)
                        return QuartaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                return "";
            }
        }  
        /// <summary>
        /// A TurnoB set while QuartaFeira is false is not read here, so the result is "Quarta-Feira
        /// - Fechado".
        /// </summary>
        public string QuartaFeiraFormatado
        {
            get
            {
                if (QuartaFeira)
                {
                    var formatado = "Quarta-Feira - " + QuartaFeiraInicio.Value.ToString("hh\\:mm") + " às " + QuartaFeiraFim.Value.ToString("hh\\:mm");
                    if (QuartaFeiraTurnoB)
                        formatado += " e " + QuartaFeiraTurnoBInicio.Value.ToString("hh\\:mm") + " às " + QuartaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                    return formatado;
                }
                return "Quarta-Feira - Fechado";
            }
        }

        /// <summary>
        /// Thursday block; TimeSpan values are shown as stored, without rounding.
        /// </summary>
        public bool QuintaFeira { get; set; }
        public TimeSpan? QuintaFeiraInicio { get; set; }
        public string QuintaFeiraInicioFormatado
        {
            get
            {
                if (QuintaFeira)
                    if (QuintaFeiraInicio.HasValue)
                        return QuintaFeiraInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? QuintaFeiraFim { get; set; }
        public string QuintaFeiraFimFormatado
        {
            get
            {
                if (QuintaFeira)
                    if (QuintaFeiraFim.HasValue)
                        return QuintaFeiraFim.Value.ToString("hh\\:mm");
                return "";
            }
        }
        /// <summary>
        /// Thursday second shift, gated only by this flag in its field getters.
        /// </summary>
        public bool QuintaFeiraTurnoB { get; set; }
        public TimeSpan? QuintaFeiraTurnoBInicio { get; set; }
        public string QuintaFeiraTurnoBInicioFormatado
        {
            get
            {
                if (QuintaFeiraTurnoB)
                    if (QuintaFeiraTurnoBInicio.HasValue)
                        return QuintaFeiraTurnoBInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? QuintaFeiraTurnoBFim { get; set; }
        public string QuintaFeiraTurnoBFimFormatado
        {

            get
            {
                if (QuintaFeiraTurnoB)
                    if (QuintaFeiraTurnoBFim.HasValue)
                        return QuintaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                return "";
            }
        }    
        /// <summary>
        /// TimeSpan.Zero renders as "00:00", so a zero start reads as midnight, not as missing:
        /// 00:00 to 06:00 gives "Quinta-Feira - 00:00 às 06:00".
        /// </summary>
        public string QuintaFeiraFormatado
        {
            get
            {
                if (QuintaFeira)
                {
                    var formatado = "Quinta-Feira - " + QuintaFeiraInicio.Value.ToString("hh\\:mm") + " às " + QuintaFeiraFim.Value.ToString("hh\\:mm");
                    if (QuintaFeiraTurnoB)
                        formatado += " e " + QuintaFeiraTurnoBInicio.Value.ToString("hh\\:mm") + " às " + QuintaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                    return formatado;
                }
                return "Quinta-Feira - Fechado";
            }
        }

        /// <summary>
        /// Friday block with the same per-field empty-string rules.
        /// </summary>
        public bool SextaFeira { get; set; }
        public TimeSpan? SextaFeiraInicio { get; set; }
        public string SextaFeiraInicioFormatado
        {
            get
            {
                if (SextaFeira)
                    if (SextaFeiraInicio.HasValue)
                        return SextaFeiraInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? SextaFeiraFim { get; set; }
        public string SextaFeiraFimFormatado
        {
            get
            {
                if (SextaFeira)
                    if (SextaFeiraFim.HasValue)
                        return SextaFeiraFim.Value.ToString("hh\\:mm");
                return "";
            }
        }
        /// <summary>
        /// Friday second shift; the summary appends it only when SextaFeira is also true.
        /// </summary>
        public bool SextaFeiraTurnoB { get; set; }
        public TimeSpan? SextaFeiraTurnoBInicio { get; set; }
        public string SextaFeiraTurnoBInicioFormatado
        {
            get
            {
                if (SextaFeiraTurnoB)
                    if (SextaFeiraTurnoBInicio.HasValue)
                        return SextaFeiraTurnoBInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? SextaFeiraTurnoBFim { get; set; }
        public string SextaFeiraTurnoBFimFormatado
        {
            get
            {
                if (SextaFeiraTurnoB)
                    if (SextaFeiraTurnoBFim.HasValue)
                        return SextaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                return "";
            }
        }  
        /// <summary>
        /// The end is never compared with the start, so 22:00 to 02:00 renders unchanged as
        /// "Sexta-Feira - 22:00 às 02:00".
        /// </summary>
        public string SextaFeiraFormatado
        {
            get
            {
                if (SextaFeira)
                {
                    var formatado = "Sexta-Feira - " + SextaFeiraInicio.Value.ToString("hh\\:mm") + " às " + SextaFeiraFim.Value.ToString("hh\\:mm");
                    if (SextaFeiraTurnoB)
                        formatado += " e " + SextaFeiraTurnoBInicio.Value.ToString("hh\\:mm") + " às " + SextaFeiraTurnoBFim.Value.ToString("hh\\:mm");
                    return formatado;
                }
                return "Sexta-Feira - Fechado";
            }
        }

        /// <summary>
        /// Saturday block, the last of the seven days.
        /// </summary>
        public bool Sabado { get; set; }
        public TimeSpan? SabadoInicio { get; set; }
        public string SabadoInicioFormatado
        {
            get
            {
                if (Sabado)
                    if (SabadoInicio.HasValue)
                        return SabadoInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? SabadoFim { get; set; }
        public string SabadoFimFormatado
        {
            get
            {
                if (Sabado)
                    if (SabadoFim.HasValue)
                        return SabadoFim.Value.ToString("hh\\:mm");
                return "";
            }
        }
        /// <summary>
        /// Saturday second shift, independent of Sabado in its field getters.
        /// </summary>
        public bool SabadoTurnoB { get; set; }
        public TimeSpan? SabadoTurnoBInicio { get; set; }
        public string SabadoTurnoBInicioFormatado
        {
            get
            {
                if (SabadoTurnoB)
                    if (SabadoTurnoBInicio.HasValue)
                        return SabadoTurnoBInicio.Value.ToString("hh\\:mm");
                return "";
            }
        }
        public TimeSpan? SabadoTurnoBFim { get; set; }
        public string SabadoTurnoBFimFormatado
        {
            get
            {
                if (SabadoTurnoB)
                    if (SabadoTurnoBFim.HasValue)
                        return SabadoTurnoBFim.Value.ToString("hh\\:mm");
                return "";
            }
        }  
        /// <summary>
        /// Example: Sabado true, 08:00 to 13:00, SabadoTurnoB false gives "Sábado - 08:00 às
        /// 13:00"; Sabado false gives "Sábado - Fechado".
        /// </summary>
        public string SabadoFormatado
        {
            get
            {
                if (Sabado)
                {
                    // The label and separators are literal text joined by concatenation, so
                    // accents and spacing appear exactly as written.
                    var formatado = "Sábado - " + SabadoInicio.Value.ToString("hh\\:mm") + " às " + SabadoFim.Value.ToString("hh\\:mm");
                    if (SabadoTurnoB)
                        formatado += " e " + SabadoTurnoBInicio.Value.ToString("hh\\:mm") + " às " + SabadoTurnoBFim.Value.ToString("hh\\:mm");
                    return formatado;
                }
                return "Sábado - Fechado";
            }
        }

        /// <summary>
        /// Contacts for this establishment, created empty by the constructor.
        /// </summary>
        public List<ConfiguracaoCallCenterContatoViewModel> Contatos { get; set; }
    }

    /// <summary>
    /// Bairro row with a decimal delivery fee and a free-text delivery time; two getters build
    /// display text from them.
    /// </summary>
    public class ConfiguracaoCallCenterBairroViewModel
    {
        public long Id { get; set; }
        public long IdUnico { get; set; }
        public long EstabelecimentoId { get; set; }
        public string Nome { get; set; }
        public decimal TaxaEntrega { get; set; }
        /// <summary>
        /// Kept as a string and inserted verbatim by NomeTaxaTempoFormatado, so no numeric check
        /// applies.
        /// </summary>
        public string TempoEntrega { get; set; }
        /// <summary>
        /// The N format uses the current culture and two decimals by default: 1234.5 gives
        /// "1,234.50" under en-US and "1.234,50" under pt-BR.
        /// </summary>
        public string TaxaEntregaFormatado { get { return TaxaEntrega.ToString("N"); } }
        /// <summary>
        /// Example: Nome Centro, TaxaEntrega 7.5, TempoEntrega "40" gives "Centro    (Taxa Entrega:
        /// 7.50 - Tempo Entrega: 40 min(s))" under en-US. A null TempoEntrega concatenates as
        /// nothing, leaving "Tempo Entrega:  min(s))".
        /// </summary>
        public string NomeTaxaTempoFormatado { get { return Nome + "    (Taxa Entrega: " + TaxaEntregaFormatado + " - Tempo Entrega: " + TempoEntrega + " min(s))"; } }
    }
    /// <summary>
    /// Contact entry holding only a Nome.
    /// </summary>
    public class ConfiguracaoCallCenterContatoViewModel
    {
        public string Nome { get; set; }
    }
}
