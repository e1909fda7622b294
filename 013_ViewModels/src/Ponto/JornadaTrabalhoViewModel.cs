/*
 * Carries the filter, per-person day rows and punch input for a work-schedule screen. The row type
 * holds scheduled times, punched times with location and image strings, and two overtime spans,
 * all as nullable TimeSpan values. Its computed properties store nothing and recompute on every
 * get, so they always reflect the last values set. Minute totals subtract start from end for each
 * complete pair; formatted properties turn single times into hh:mm text and totals into text
 * through Infra.Resource.Data.TempoMinutosParaHoras.
 */
using System;

namespace ViewModels.Ponto
{
    class JornadaTrabalhoViewModel
    {
    }

    public class JornadaTrabalhoFiltroViewModel
    {
        /// <summary>
        /// Period bounds stay raw strings; nothing in this type parses or checks them.
        /// </summary>
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public int CargoID { get; set; }
        public int DepartamentoID { get; set; }
        public int HorarioID { get; set; }
        public Int64 ColaboradorID { get; set; }
    }

    public class JornadaTrabalhoItemViewModel
    {


        public Int64 PessoaID { get; set; }
		public string PessoaCodigo { get; set; }
		public string PessoaNome { get; set; }
		public string Observacao { get; set; }

		public byte DiaSemana { get; set; }

		/// <summary>
		/// Scheduled times; HorasEsperada reads only these four.
		/// </summary>
		public TimeSpan? JornadaEntrada { get; set; }
		public TimeSpan? JornadaIntervalo { get; set; }
		public TimeSpan? JornadaRetorno { get; set; }
		public TimeSpan? JornadaSaida { get; set; }

		/// <summary>
		/// Entrada, Intervalo, Retorno and Saida feed HorasTrabalhada; no computed property here
		/// reads the Ponto, LatLon or Imagem fields.
		/// </summary>
		public TimeSpan? Entrada { get; set; }
		public TimeSpan? EntradaPonto { get; set; }
		public string EntradaLatLon { get; set; }
		public string EntradaImagem { get; set; }

		public TimeSpan? Intervalo { get; set; }
		public TimeSpan? IntervaloPonto { get; set; }
		public string IntervaloLatLon { get; set; }
		public string IntervaloImagem { get; set; }

		public TimeSpan? Retorno { get; set; }
		public TimeSpan? RetornoPonto { get; set; }
		public string RetornoLatLon { get; set; }
		public string RetornoImagem { get; set; }

		public TimeSpan? Saida { get; set; }
		public TimeSpan? SaidaPonto { get; set; }
		public string SaidaLatLon { get; set; }
		public string SaidaImagem { get; set; }

		public TimeSpan? HoraExtraUmInicio { get; set; }
		public TimeSpan? HoraExtraUmFim { get; set; }
		public TimeSpan? HoraExtraDoisInicio { get; set; }
		public TimeSpan? HoraExtraDoisFim { get; set; }

		/// <summary>
		/// Returns an empty string for null, otherwise the hours and minutes components, e.g. 8h05
		/// gives "08:05"; hh drops whole days.
		/// </summary>
		public string EntradaFormatado
        {
            get
            {
                if (!Entrada.HasValue) return "";
                return Entrada.Value.ToString(@"hh\:mm");
            }
        }
        public string IntervaloFormatado
        {
            get
            {
                if (!Intervalo.HasValue) return "";
                return Intervalo.Value.ToString(@"hh\:mm");
            }
        }
        public string RetornoFormatado
        {
            get
            {
                if (!Retorno.HasValue) return "";
                return Retorno.Value.ToString(@"hh\:mm");
            }
        }
        public string SaidaFormatado
        {
            get
            {
                if (!Saida.HasValue) return "";
                return Saida.Value.ToString(@"hh\:mm");
            }
        }

        public string HoraExtraUmInicioFormatado { get {

                if (!HoraExtraUmInicio.HasValue) return "";
                return HoraExtraUmInicio.Value.ToString(@"hh\:mm");
            } }
        public string HoraExtraUmFimFormatado
        {
            get
            {

                if (!HoraExtraUmFim.HasValue) return "";
                return HoraExtraUmFim.Value.ToString(@"hh\:mm");
            }
        }



        /// <summary>
        /// With all four schedule times it adds Intervalo minus Entrada to Saida minus Retorno,
        /// e.g. 08:00, 12:00, 13:00, 17:00 gives 240 + 240 = 480 minutes. With only Entrada and
        /// Intervalo it returns the first span. Any other mix returns 0.
        /// </summary>
        public double HorasEsperada
        {
            get
            {
                if (JornadaEntrada.HasValue && JornadaIntervalo.HasValue && JornadaRetorno.HasValue && JornadaSaida.HasValue)
                {
                    return (JornadaIntervalo.Value.Subtract( JornadaEntrada.Value)).TotalMinutes + (JornadaSaida.Value.Subtract(JornadaRetorno.Value)).TotalMinutes;
                }
                if (JornadaEntrada.HasValue && JornadaIntervalo.HasValue)
                {
                    return (JornadaIntervalo.Value.Subtract(JornadaEntrada.Value)).TotalMinutes;
                }
                return 0;
            }
        }
        
        /// <summary>
        /// Passes the minute count to Infra.Resource.Data.TempoMinutosParaHoras, which decides the
        /// text format.
        /// </summary>
        public string HorasEsperadaFormatado
        {
            get
            {
                return Infra.Resource.Data.TempoMinutosParaHoras(HorasEsperada);
            }
        }


        /// <summary>
        /// Sums every pair with both ends set, including both overtime spans, and skips half-filled
        /// pairs; e.g. 08:00–12:00, 13:00–17:30 and 18:00–19:00 give 240 + 270 + 60 = 570.
        /// </summary>
        public double HorasTrabalhada
        {
            get
            {
                double count = 0;
                if (Entrada.HasValue && Intervalo.HasValue)
                {
                    count += (Intervalo.Value.Subtract(Entrada.Value)).TotalMinutes;
                }
                if (Retorno.HasValue && Saida.HasValue)
                {
                    count += (Saida.Value.Subtract(Retorno.Value)).TotalMinutes;
                }
                if (HoraExtraUmInicio.HasValue && HoraExtraUmFim.HasValue)
                {
                    count += (HoraExtraUmFim.Value.Subtract(HoraExtraUmInicio.Value)).TotalMinutes;
                }
                if (HoraExtraDoisInicio.HasValue && HoraExtraDoisFim.HasValue)
                {
                    count += (HoraExtraDoisFim.Value.Subtract(HoraExtraDoisInicio.Value)).TotalMinutes;
                }

                return count;
            }
        }
        /// <summary>
        /// Counts the same overtime pairs that HorasTrabalhada includes, so it is part of that
        /// total; 18:00–19:00 gives 60.
        /// </summary>
        public double HorasExtra
        {
            get
            {
                double count = 0;
                if (HoraExtraUmInicio.HasValue && HoraExtraUmFim.HasValue)
                {
                    count += (HoraExtraUmFim.Value.Subtract(HoraExtraUmInicio.Value)).TotalMinutes;
                }
                if (HoraExtraDoisInicio.HasValue && HoraExtraDoisFim.HasValue)
                {
                    count += (HoraExtraDoisFim.Value.Subtract(HoraExtraDoisInicio.Value)).TotalMinutes;
                }
                return count;
            }
        }
        public string HorasTrabalhadaFormatado
        {
            get
            {
                return Infra.Resource.Data.TempoMinutosParaHoras(HorasTrabalhada);
            }
        }
        public string HorasExtraFormatado
        {
            get
            {
                return Infra.Resource.Data.TempoMinutosParaHoras(HorasExtra);
            }
        }
    }

    /// <summary>
    /// Input for registering a punch: a CPF string, decimal coordinates and an image string, none
    /// validated here.
    /// </summary>
    public class RegistrarPontoViewModel
    {
        public string CPF { get; set; }
        public Decimal Latitude { get; set; }
        public Decimal Longitude { get; set; }
        public string Imagem { get; set; }
    }
}
