/*
 * Describes a delivery establishment: identity, address, weekly opening hours and its
 * neighbourhoods, categories, contacts and products. Each weekday uses the same six fields. There
 * is an open flag and a first interval, plus a flag and interval for a second shift. From these a
 * display line is built for each day. EstaAberto reads the same fields for one given day. It
 * checks the current local time against the first interval and then, if needed, the second, and
 * stores the result in Aberto. Aberto is therefore state that EstaAberto writes and callers read
 * afterwards. Its value holds only for the moment of that call.
 */
using Infra.Resource;
using System;
using System.Collections.Generic;

namespace ViewModels.Delivery
{
    public class ConfiguracaoDeliveryEstabelecimentoViewModel
    {
        /// <summary>
        /// All four lists start empty, so callers can add to them or count them without null checks
        /// unless a setter later replaces one with null.
        /// </summary>
        public ConfiguracaoDeliveryEstabelecimentoViewModel()
        {
            this.Bairros = new List<ConfiguracaoDeliveryBairroViewModel>();
            this.Categorias = new List<ConfiguracaoDeliveryCategoriaViewModel>();
            this.Produtos = new List<ConfiguracaoDeliveryProdutoViewModel>();
            this.Contatos = new List<ConfiguracaoDeliveryContatoViewModel>();
        }

        public byte Sequencia { get; set; }
        public string Hash { get; set; }
        public string PrecoHash { get; set; }
        /// <summary>
        /// Written by EstaAberto. Calls to EstaAberto that match no open day leave it untouched, so
        /// it keeps any earlier value.
        /// </summary>
        public bool Aberto { get; set; }

        public string Nome { get; set; }
        public string Endereco { get; set; }

        /// <summary>
        /// When true, DomingoInicio and DomingoFim must hold values, because DomingoFormatado reads
        /// them through .Value, which throws on an empty nullable.
        /// </summary>
        public bool Domingo { get; set; }
        public TimeSpan? DomingoInicio { get; set; }
        public TimeSpan? DomingoFim { get; set; }
        /// <summary>
        /// When true, the second-shift bounds must also be set, for the same .Value reason.
        /// </summary>
        public bool DomingoTurnoB { get; set; }
        public TimeSpan? DomingoTurnoBInicio { get; set; }
        public TimeSpan? DomingoTurnoBFim { get; set; }
        /// <summary>
        /// Builds the Sunday line. With the first shift 08:00–12:00 and the second 14:00–18:00 it
        /// gives "Domingo - 08:00 às 12:00 e 14:00 às 18:00". When the day is off it gives "Domingo
        /// - Fechado", and no time fields are read.
        /// </summary>
        public string DomingoFormatado
        {
            get
            {
                if (this.Domingo)
                {
                    // The "hh" format drops any days component, so only hours and minutes of each
                    // bound appear.
                    string texto = "Domingo - " + this.DomingoInicio.Value.ToString(@"hh\:mm") + " às " + this.DomingoFim.Value.ToString(@"hh\:mm");
                    // The second shift is appended only when the day is open and DomingoTurnoB is
                    // set; with it off, the TurnoB bounds are never read.
                    if (this.DomingoTurnoB)
                        texto += " e " + this.DomingoTurnoBInicio.Value.ToString(@"hh\:mm") + " às " + this.DomingoTurnoBFim.Value.ToString(@"hh\:mm");
                    return texto;
                }
                return "Domingo - Fechado";
            }
        }

        public bool SegundaFeira { get; set; }
        public TimeSpan? SegundaFeiraInicio { get; set; }
        public TimeSpan? SegundaFeiraFim { get; set; }
        public bool SegundaFeiraTurnoB { get; set; }
        public TimeSpan? SegundaFeiraTurnoBInicio { get; set; }
        public TimeSpan? SegundaFeiraTurnoBFim { get; set; }
        /// <summary>
        /// Same shape as DomingoFormatado with the "Segunda-Feira" label. SegundaFeiraInicio/Fim
        /// need values whenever SegundaFeira is true, and the TurnoB pair does too whenever
        /// SegundaFeiraTurnoB is true.
        /// </summary>
        public string SegundaFeiraFormatado
        {
            get
            {
                if (this.SegundaFeira)
                {
                    string texto = "Segunda-Feira - " + this.SegundaFeiraInicio.Value.ToString(@"hh\:mm") + " às " + this.SegundaFeiraFim.Value.ToString(@"hh\:mm");
                    if (this.SegundaFeiraTurnoB)
                        texto += " e " + this.SegundaFeiraTurnoBInicio.Value.ToString(@"hh\:mm") + " às " + this.SegundaFeiraTurnoBFim.Value.ToString(@"hh\:mm");
                    return texto;
                }
                return "Segunda-Feira - Fechado";
            }
        }

        public bool TercaFeira { get; set; }
        public TimeSpan? TercaFeiraInicio { get; set; }
        public TimeSpan? TercaFeiraFim { get; set; }
        public bool TercaFeiraTurnoB { get; set; }
        public TimeSpan? TercaFeiraTurnoBInicio { get; set; }
        public TimeSpan? TercaFeiraTurnoBFim { get; set; }
        /// <summary>
        /// Same pattern for Tuesday; the day's interval fields must be set whenever its flags are
        /// true, or .Value throws.
        /// </summary>
        public string TercaFeiraFormatado
        {
            get
            {
                if (this.TercaFeira)
                {
                    string texto = "Terça-Feira - " + this.TercaFeiraInicio.Value.ToString(@"hh\:mm") + " às " + this.TercaFeiraFim.Value.ToString(@"hh\:mm");
                    if (this.TercaFeiraTurnoB)
                        texto += " e " + this.TercaFeiraTurnoBInicio.Value.ToString(@"hh\:mm") + " às " + this.TercaFeiraTurnoBFim.Value.ToString(@"hh\:mm");
                    return texto;
                }
                return "Terça-Feira - Fechado";
            }
        }

        public bool QuartaFeira { get; set; }
        public TimeSpan? QuartaFeiraInicio { get; set; }
        public TimeSpan? QuartaFeiraFim { get; set; }
        public bool QuartaFeiraTurnoB { get; set; }
        public TimeSpan? QuartaFeiraTurnoBInicio { get; set; }
        public TimeSpan? QuartaFeiraTurnoBFim { get; set; }
        /// <summary>
        /// Same pattern for Wednesday: "Quarta-Feira - Fechado" when closed, otherwise one or two
        /// "hh:mm às hh:mm" ranges.
        /// </summary>
        public string QuartaFeiraFormatado
        {
            get
            {
                if (this.QuartaFeira)
                {
                    string texto = "Quarta-Feira - " + this.QuartaFeiraInicio.Value.ToString(@"hh\:mm") + " às " + this.QuartaFeiraFim.Value.ToString(@"hh\:mm");
                    if (this.QuartaFeiraTurnoB)
                        texto += " e " + this.QuartaFeiraTurnoBInicio.Value.ToString(@"hh\:mm") + " às " + this.QuartaFeiraTurnoBFim.Value.ToString(@"hh\:mm");
                    return texto;
                }
                return "Quarta-Feira - Fechado";
            }
        }

        public bool QuintaFeira { get; set; }
        public TimeSpan? QuintaFeiraInicio { get; set; }
        public TimeSpan? QuintaFeiraFim { get; set; }
        public bool QuintaFeiraTurnoB { get; set; }
        public TimeSpan? QuintaFeiraTurnoBInicio { get; set; }
        public TimeSpan? QuintaFeiraTurnoBFim { get; set; }
        /// <summary>
        /// Same pattern for Thursday, reading the QuintaFeira fields.
        /// </summary>
        public string QuintaFeiraFormatado
        {
            get
            {
                if (this.QuintaFeira)
                {
                    string texto = "Quinta-Feira - " + this.QuintaFeiraInicio.Value.ToString(@"hh\:mm") + " às " + this.QuintaFeiraFim.Value.ToString(@"hh\:mm");
                    if (this.QuintaFeiraTurnoB)
                        texto += " e " + this.QuintaFeiraTurnoBInicio.Value.ToString(@"hh\:mm") + " às " + this.QuintaFeiraTurnoBFim.Value.ToString(@"hh\:mm");
                    return texto;
                }
                return "Quinta-Feira - Fechado";
            }
        }

        public bool SextaFeira { get; set; }
        public TimeSpan? SextaFeiraInicio { get; set; }
        public TimeSpan? SextaFeiraFim { get; set; }
        public bool SextaFeiraTurnoB { get; set; }
        public TimeSpan? SextaFeiraTurnoBInicio { get; set; }
        public TimeSpan? SextaFeiraTurnoBFim { get; set; }
        /// <summary>
        /// Same pattern for Friday, reading the SextaFeira fields.
        /// </summary>
        public string SextaFeiraFormatado
        {
            get
            {
                if (this.SextaFeira)
                {
                    string texto = "Sexta-Feira - " + this.SextaFeiraInicio.Value.ToString(@"hh\:mm") + " às " + this.SextaFeiraFim.Value.ToString(@"hh\:mm");
                    if (this.SextaFeiraTurnoB)
                        texto += " e " + this.SextaFeiraTurnoBInicio.Value.ToString(@"hh\:mm") + " às " + this.SextaFeiraTurnoBFim.Value.ToString(@"hh\:mm");
                    return texto;
                }
                return "Sexta-Feira - Fechado";
            }
        }

        public bool Sabado { get; set; }
        public TimeSpan? SabadoInicio { get; set; }
        public TimeSpan? SabadoFim { get; set; }
        public bool SabadoTurnoB { get; set; }
        public TimeSpan? SabadoTurnoBInicio { get; set; }
        public TimeSpan? SabadoTurnoBFim { get; set; }
        /// <summary>
        /// Same pattern for Saturday; the label is "Sábado".
        /// </summary>
        public string SabadoFormatado
        {
            get
            {
                if (this.Sabado)
                {
                    string texto = "Sábado - " + this.SabadoInicio.Value.ToString(@"hh\:mm") + " às " + this.SabadoFim.Value.ToString(@"hh\:mm");
                    if (this.SabadoTurnoB)
                        texto += " e " + this.SabadoTurnoBInicio.Value.ToString(@"hh\:mm") + " às " + this.SabadoTurnoBFim.Value.ToString(@"hh\:mm");
                    return texto;
                }
                return "Sábado - Fechado";
            }
        }

        public List<ConfiguracaoDeliveryBairroViewModel> Bairros { get; set; }
        public List<ConfiguracaoDeliveryCategoriaViewModel> Categorias { get; set; }
        public List<ConfiguracaoDeliveryContatoViewModel> Contatos { get; set; }
        public List<ConfiguracaoDeliveryProdutoViewModel> Produtos { get; set; }

        /// <summary>
        /// Expects dia from 1 (Sunday) to 7 (Saturday), matching the regions below. At most one
        /// block runs, the one for dia, and only if that day is flagged open. For any other dia
        /// value, or a closed day, Aberto is not assigned at all. Example: dia 3 with TercaFeira
        /// true and TercaFeiraTurnoB true means the first Tuesday interval is checked, then the
        /// second if the first returned false.
        /// </summary>
        public void EstaAberto(byte dia)
        {
            #region DOMINGO
            if (dia == 1 && this.Domingo)
            {
                // Each check passes DateTime.Now, so the result depends on the machine's local
                // clock at the moment of the call.
                this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.DomingoInicio, this.DomingoFim);
                // The second shift is consulted only when the first check gave false and the day
                // has a second shift. A true from the first interval is never overwritten.
                if (!this.Aberto && this.DomingoTurnoB)
                    this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.DomingoTurnoBInicio, this.DomingoTurnoBFim);
            }
            #endregion

            #region SEGUNDA
            if (dia == 2 && this.SegundaFeira)
            {
                // Monday uses the same first-then-second-shift order as Sunday.
                this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.SegundaFeiraInicio, this.SegundaFeiraFim);
                if (!this.Aberto && this.SegundaFeiraTurnoB)
                    this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.SegundaFeiraTurnoBInicio, this.SegundaFeiraTurnoBFim);
            }
            #endregion

            #region TERCA
            if (dia == 3 && this.TercaFeira)
            {
                // Tuesday, same order.
                this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.TercaFeiraInicio, this.TercaFeiraFim);
                if (!this.Aberto && this.TercaFeiraTurnoB)
                    this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.TercaFeiraTurnoBInicio, this.TercaFeiraTurnoBFim);
            }
            #endregion

            #region QUARTA
            if (dia == 4 && this.QuartaFeira)
            {
                // Wednesday, same order.
                this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.QuartaFeiraInicio, this.QuartaFeiraFim);
                if (!this.Aberto && this.QuartaFeiraTurnoB)
                    this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.QuartaFeiraTurnoBInicio, this.QuartaFeiraTurnoBFim);
            }
            #endregion

            #region QUINTA
            if (dia == 5 && this.QuintaFeira)
            {
                // Thursday, same order.
                this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.QuintaFeiraInicio, this.QuintaFeiraFim);
                if (!this.Aberto && this.QuintaFeiraTurnoB)
                    this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.QuintaFeiraTurnoBInicio, this.QuintaFeiraTurnoBFim);
            }
            #endregion

            #region SEXTA
            if (dia == 6 && this.SextaFeira)
            {
                // Friday, same order.
                this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.SextaFeiraInicio, this.SextaFeiraFim);
                if (!this.Aberto && this.SextaFeiraTurnoB)
                    this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.SextaFeiraTurnoBInicio, this.SextaFeiraTurnoBFim);
            }
            #endregion

            #region SABADO
            if (dia == 7 && this.Sabado)
            {
                // Saturday, same order.
                this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.SabadoInicio, this.SabadoFim);
                if (!this.Aberto && this.SabadoTurnoB)
                    this.Aberto = Data.VerificaHoraDentroDeIntervalor(DateTime.Now, this.SabadoTurnoBInicio, this.SabadoTurnoBFim);
            }
            #endregion
        }
    }
}
