/*
 * Three plain shapes for questionnaire results. One is a row per answer with its QDe count and its
 * question's name, id and type. Another is a filter with text fields plus two groups that each
 * pair a boolean with a start and end date, and the last is a labelled point for a chart.
 */
using System;

namespace ViewModels.CRM.ModeloDocumento
{
    public class ResultadoModeloQuestionarioViewModel
    {
        public String Resposta { get; set; }
        public int QDe { get; set; }
        public String PerguntaNome { get; set; }
        public long PerguntaID { get; set; }
        public byte PerguntaTipo { get; set; }
    }

    public class ResultadoModeloFiltroViewModel
    {
        public String FluxoTrabalho { get; set; }
        public String Processos { get; set; }
        public String Participantes { get; set; }
        public String Alocadores { get; set; }
        public String Prioridades { get; set; }
        public String Questionarios { get; set; }
        public String CheckLists { get; set; }
        public Boolean DataHoraAtendimento { get; set; }
        public DateTime DataHoraAtendimentoInicio { get; set; }
        public DateTime DataHoraAtendimentoFim { get; set; }
        public Boolean Concluido { get; set; }
        public DateTime ConcluidoInicio { get; set; }
        public DateTime ConcluidoFim { get; set; }
    }

    /// <summary>
    /// Each point pairs a label with a decimal value, so fractional values are kept as they are.
    /// </summary>
    public class ResultadoModeloGraficoViewModel
    {
        public String name { get; set; }
        public decimal y { get; set; }
    }
}
