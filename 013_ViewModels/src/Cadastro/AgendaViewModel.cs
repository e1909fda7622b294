/*
 * Plain data holders for calendar entries and check-in/check-out records. AgendaViewModel keeps
 * each date and its time of day in separate fields and derives display strings from them.
 * AgendaCheckInOut holds its timestamp and coordinates as ready-made strings.
 */
using System;

namespace ViewModels.Cadastro
{
    public class AgendaViewModel
    {
        public long ID { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public DateTime Inicio { get; set; }
        /// <summary>
        /// Formats only the date part using the current culture's short date pattern; the time of
        /// day lives separately in InicioHora.
        /// </summary>
        public string InicioFormatado => this.Inicio.ToShortDateString();
        public TimeSpan InicioHora { get; set; }
        /// <summary>
        /// The "hh" specifier prints only the hours component, so days in the TimeSpan are dropped:
        /// 1 day 02:30 prints "02:30".
        /// </summary>
        public string InicioHoraFormatado => this.InicioHora.ToString(@"hh\:mm");
        public DateTime Fim { get; set; }
        public string FimFormatado => this.Fim.ToShortDateString();
        public TimeSpan FimHora { get; set; }
        public string FimHoraFormatado => this.FimHora.ToString(@"hh\:mm");
        public string Onde { get; set; }
        public long? ClienteID { get; set; }
    }

    public class AgendaCheckInOut
    {
        public long ID { get; set; }
        /// <summary>
        /// Held as text, so no date parsing or formatting happens here.
        /// </summary>
        public string DataHora { get; set; }
        public string Localizacao { get; set; }
        public string LatLon { get; set; }
        public bool CheckIn { get; set; }
        public string Nome { get; set; }
        public string Telefone { get; set; }
        public long AvaliacaoID { get; set; }
        public long ClienteID { get; set; }
        public string Descricao { get; set; }
    }
}
