/*
 * A synchronization summary. The root carries a name, long counts of sales, documents, orders,
 * participants and devices, and lists of cash sessions and log lines. Each cash session nests
 * three lists of dated amounts. Those entry classes share the same two fields but are separate
 * types, so each list accepts only its own kind.
 */
using System.Collections.Generic;

namespace ViewModels.PDV
{
    public class SincronizadorViewModel
    {
        public SincronizadorViewModel()
        {
            // Both lists start empty, so a summary with no sessions or logs still exposes empty
            // collections rather than null.
            Caixas = new List<SincronizadorCaixasViewModel>();
            Logs = new List<SincronizadorLogsViewModel>();
        }

        public string Nome { get; set; }
        public long QuantidadeVendasEncerrados { get; set; }
        public long QuantidadeVendasEstornados { get; set; }
        public long QuantidadeDocumentosEncerrados { get; set; }
        public long QuantidadeDocumentosCancelados { get; set; }
        public long QuantidadeOrcamentos { get; set; }
        public long QuantidadePedidos { get; set; }
        public long QuantidadePedidosEstornados { get; set; }
        public long QuantidadePedidosTransferidos { get; set; }
        public long QuantidadeParticipantes { get; set; }
        public long QuantidadeRomaneios { get; set; }
        public long QuantidadeDispositivos { get; set; }
        public long QuantidadeFrenteCaixa { get; set; }
        public List<SincronizadorCaixasViewModel> Caixas { get; set; }
        public List<SincronizadorLogsViewModel> Logs { get; set; }
    }

    public class SincronizadorCaixasViewModel
    {
        public SincronizadorCaixasViewModel()
        {
            Sangrias = new List<SincronizadorCaixasSangriasViewModel>();
            Suprimentos = new List<SincronizadorCaixasSuprimentosViewModel>();
            LancamentosRecebimentos = new List<SincronizadorCaixasLancamentosViewModel>();
        }

        /// <summary>
        /// Dates here and in the entry classes are strings, so they appear exactly as the producer
        /// formatted them and are never parsed or compared as dates.
        /// </summary>
        public string Inicio { get; set; }
        public string Conclusao { get; set; }
        public byte SincronizacaoFecharStatus { get; set; }
        public string PessoaNome { get; set; }
        public string FrenteCaixaNome { get; set; }
        public List<SincronizadorCaixasSangriasViewModel> Sangrias { get; set; }
        public List<SincronizadorCaixasSuprimentosViewModel> Suprimentos { get; set; }
        public List<SincronizadorCaixasLancamentosViewModel> LancamentosRecebimentos { get; set; }
    }

    public class SincronizadorCaixasSangriasViewModel
    {
        public string Data { get; set; }
        public decimal Valor { get; set; }
    }

    public class SincronizadorCaixasSuprimentosViewModel
    {
        public string Data { get; set; }
        public decimal Valor { get; set; }
    }

    public class SincronizadorCaixasLancamentosViewModel
    {
        public string Data { get; set; }
        public decimal Valor { get; set; }
    }

    public class SincronizadorLogsViewModel
    {
        public string Data { get; set; }
        public string Mensagem { get; set; }
    }
}
