/*
 * Log entry row whose Programa and Tipo bytes are turned into names on each read, through lookups
 * in LogEventoPrograma and LogEventoTipo, with the inclusion time formatted to the minute.
 */
using Enumerador;
using Enumerador.Gerencia;
using System;

namespace ViewModels.Gerencia
{
    public class LogEventoViewModel
    {
        public LogEventoViewModel() { }

        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public string PessoaNome { get; set; }
        public byte Programa { get; set; }
        public byte Tipo { get; set; }
        public string Mensagem { get; set; }
        public string Acao { get; set; }
        /// <summary>
        /// Json is kept as raw text, and nothing in this class parses it.
        /// </summary>
        public string Json { get; set; }

        public string ProgramaNome { get { return GenericEnum<LogEventoPrograma>.GetDescription((int)Programa); } }
        public string TipoNome { get { return GenericEnum<LogEventoTipo>.GetDescription((int)Tipo); } }

        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm"); } }
    }
}
