/*
 * Holds the data for a production schedule report. The root object has the company, the filter
 * text, a print size byte and four independent lists (summary, inputs, detail and production
 * items), each beside a boolean with a matching name. Detail entries nest items, which nest
 * assembly entries, giving three levels; the other lists are flat. Every list is created empty in
 * its constructor, so a producer only appends and a consumer can iterate without null checks
 * unless a list is replaced.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    public class AgendaProducaoViewModel
    {
        public AgendaProducaoViewModel()
        {
            Resumo = new List<AgendaProducaoResumoViewModel>();
            Insumo = new List<AgendaProducaoInsumoViewModel>();
            Detalhamento = new List<AgendaProducaoDetalhamentoViewModel>();
            Producao = new List<AgendaProducaoItemViewModel>();
        }

        public string Empresa { get; set; }
        public string Filtro { get; set; }
        public bool MostrarResumo { get; set; }
        public bool MostrarInsumo { get; set; }
        public bool MostrarDetalhamento { get; set; }
        public bool MostrarProducao { get; set; }
        public byte ImpressaoTamanho { get; set; }
        public List<AgendaProducaoResumoViewModel> Resumo { get; set; }
        public List<AgendaProducaoInsumoViewModel> Insumo { get; set; }
        public List<AgendaProducaoDetalhamentoViewModel> Detalhamento { get; set; }
        public List<AgendaProducaoItemViewModel> Producao { get; set; }
    }

    public class AgendaProducaoResumoViewModel
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string CodigoFormatado { get; set; }
        public decimal Qtde { get; set; }
        public string QtdeFormatada
        {
            get
            {
                // The "N" format uses the current culture's group and decimal separators and its
                // default decimal count, so on a pt-BR thread 1234.5 prints as 1.234,50.
                return Qtde.ToString("N");
            }
        }
        public string Medida { get; set; }
        public string Observacao { get; set; }
        public bool QuantidadeFracionada { get; set; }
    }

    public class AgendaProducaoInsumoViewModel
    {
        public string Codigo { get; set; }
        public string CodigoFormatado { get; set; }
        public string Descricao { get; set; }
        public decimal Qtde { get; set; }
        public string QtdeFormatada
        {
            get
            {
                // Uses the same formatting as the summary quantity; QuantidadeFracionada sits
                // beside it and does not change this text.
                return Qtde.ToString("N");
            }
        }
        public string Medida { get; set; }
        public string Observacao { get; set; }
        public bool QuantidadeFracionada { get; set; }
    }

    public class AgendaProducaoDetalhamentoViewModel
    {
        public AgendaProducaoDetalhamentoViewModel()
        {
            Itens = new List<AgendaProducaoDetalhamentoItemViewModel>();
        }

        public DateTime DataHora { get; set; }
        public string Requisicao { get; set; }
        public string Participante { get; set; }
        public string Atendente { get; set; }
        public string Observacao { get; set; }
        public string Medida { get; set; }
        public List<AgendaProducaoDetalhamentoItemViewModel> Itens { get; set; }
    }

    public class AgendaProducaoDetalhamentoItemViewModel
    {
        public AgendaProducaoDetalhamentoItemViewModel()
        {
            // Montagens is created empty, so an item with no assembly entries still exposes an
            // empty list.
            Montagens = new List<AgendaProducaoDetalhamentoItemMontagemViewModel>();
        }

        public string Codigo { get; set; }
        public string CodigoFormatado { get; set; }
        public string Descricao { get; set; }
        public decimal Qtde { get; set; }
        public string Medida { get; set; }
        public string Observacao { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public List<AgendaProducaoDetalhamentoItemMontagemViewModel> Montagens { get; set; }
    }

    public class AgendaProducaoDetalhamentoItemMontagemViewModel
    {
        public string Codigo { get; set; }
        public string CodigoFormatado { get; set; }
        public string Descricao { get; set; }
        public decimal Qtde { get; set; }
        public string Medida { get; set; }
        public string Observacao { get; set; }
        public bool QuantidadeFracionada { get; set; }
    }

    public class AgendaProducaoItemViewModel
    {
        public string Categoria { get; set; }
        public DateTime DataHora { get; set; }
        public string Participante { get; set; }
        public string Codigo { get; set; }
        public string CodigoFormatado { get; set; }
        public string Descricao { get; set; }
        public decimal Qtde { get; set; }
        public string Medida { get; set; }
        public string Observacao { get; set; }
        public bool QuantidadeFracionada { get; set; }

        public string DataHoraFormatado
        {
            get
            {
                // Shows day and month only, with no year, on the 24-hour clock, for example 05/03
                // 14:30.
                return DataHora.ToString("dd/MM HH:mm");
            }
        }
    }

}
