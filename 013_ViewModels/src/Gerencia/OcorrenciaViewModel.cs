/*
 * Occurrence row whose display getters are computed on each read. Tipo is looked up in
 * AssinaturaOcorrenciaTipo, dates are formatted to the minute, and nullable values are mapped to
 * display text.
 */
using Enumerador;
using Enumerador.Gerencia;
using System;

namespace ViewModels.Gerencia
{
    public class OcorrenciaViewModel
    {
        public DateTime Data { get; set; }
        public byte Tipo { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string Cliente { get; set; }
        public string Criador { get; set; }
        public string Alocador { get; set; }
        public bool? Concluido { get; set; }
        public DateTime? Conclusao { get; set; }
        public DateTime? PrevisaoConclusao { get; set; }

        public string TipoNome { get { return GenericEnum<AssinaturaOcorrenciaTipo>.GetDescription((int)Tipo); } }
        public string DataFormatado { get { return Data.ToString("dd/MM/yyyy HH:mm"); } }
        /// <summary>
        /// Gives "" when no conclusion date is set, otherwise day-first date with hours and
        /// minutes, like PrevisaoConclusaoFormatado below.
        /// </summary>
        public string ConclusaoFormatado { get { return Conclusao.HasValue ? Conclusao.Value.ToString("dd/MM/yyyy HH:mm") : ""; } }
        public string PrevisaoConclusaoFormatado { get { return PrevisaoConclusao.HasValue ? PrevisaoConclusao.Value.ToString("dd/MM/yyyy HH:mm") : ""; } }
        /// <summary>
        /// Both null and false show "Não", and only an explicit true shows "Sim", so the three
        /// states collapse into two on display.
        /// </summary>
        public string ConcluidoFormatado { get { return !Concluido.HasValue || !Concluido.Value ? "Não" : "Sim"; } }
    }
}
