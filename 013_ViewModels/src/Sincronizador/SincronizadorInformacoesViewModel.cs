/*
 * Sync status summary with integer counts per cash, sale, fiscal-document, quote and participant
 * event type, plus timestamped log messages. The constructor creates the log list empty, so
 * callers can add entries at once and never get a null list from a new instance.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Sincronizador
{
    public class SincronizadorInformacoesViewModel
    {
        public SincronizadorInformacoesViewModel()
        {
            Logs = new List<SincronizadorInformacoesLogViewModel>();
        }

        public int CaixaQtdeAbertura { get; set; }
        public int CaixaQtdeFechamento { get; set; }
        public int CaixaQtdeSangria { get; set; }
        public int CaixaQtdeSuprimento { get; set; }
        public int CaixaQtdeLancamento { get; set; }
        public int VendaQtdeAutorizada { get; set; }
        public int VendaQtdeEstornado { get; set; }
        public int DocumentoFiscalQtdeAutorizada { get; set; }
        public int DocumentoFiscalQtdeEstornado { get; set; }
        public int OrcamentoQtde { get; set; }
        public int ParticipanteQtde { get; set; }

        public List<SincronizadorInformacoesLogViewModel> Logs { get; set; }
    }

    /// <summary>
    /// One log entry: its inclusion time and its message.
    /// </summary>
    public class SincronizadorInformacoesLogViewModel
    {
        public DateTime Inclusao { get; set; }
        public string Mensagem { get; set; }
    }
}
