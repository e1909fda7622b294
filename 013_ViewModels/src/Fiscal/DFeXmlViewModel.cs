/*
 * Gathers what is needed to present one fiscal document: the issuer's names and address, the
 * consumer, totals, date, number, QR code, key, the delivery address, and the Homologacao and
 * Cancelamento flags. The constructor creates the lists of items, payments and both kinds of
 * observations empty. A document with no entries therefore reads as empty lists, not null. The
 * item, payment and observation classes are plain rows that fill those lists.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Fiscal
{
    public class DFeXmlViewModel
    {
        public DFeXmlViewModel()
        {
            this.Itens = new List<DFeItemXmlViewModel>();
            this.Pagamentos = new List<DFePagamentoXmlViewModel>();
            this.ObservacoesFisco = new List<DFeObservacoesFiscoXmlViewModel>();
            this.ObservacoesContribuinte = new List<DFeObservacoesContribuinteXmlViewModel>();
        }
        public bool Homologacao { get; set; }
        public bool Cancelamento { get; set; }
        /// <summary>
        /// Nothing in this class parses XML. The fields below are set independently of this text.
        /// </summary>
        public string XML { get; set; }
        public string NomeFantasia { get; set; }
        public string Nome { get; set; }
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string EnderecoLogradouro { get; set; }
        public string EnderecoBairro { get; set; }
        public string EnderecoNumero { get; set; }
        public string EnderecoComplemento { get; set; }
        public string EnderecoMunicipio { get; set; }
        public string EnderecoCEP { get; set; }
        public string ConsumidorCNPJCPF { get; set; }
        public string ConsumidorNome { get; set; }
        /// <summary>
        /// Stored on its own rather than computed from Itens, so it is not kept in step with
        /// Itens.Count.
        /// </summary>
        public int QuantidadeItens { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Desconto { get; set; }
        /// <summary>
        /// Total is a stored value, not computed from SubTotal, Acrescimo, Desconto or Troco, so
        /// whoever fills the model must keep them consistent.
        /// </summary>
        public decimal Total { get; set; }
        public decimal Troco { get; set; }
        public decimal ValorLei { get; set; }
        public DateTime DataHora { get; set; }
        public string Numero { get; set; }
        public string ExtratoNumero { get; set; }
        public string QrCode { get; set; }
        public string Chave { get; set; }
        public string EntregaEnderecoLogradouro { get; set; }
        public string EntregaEnderecoBairro { get; set; }
        public string EntregaEnderecoNumero { get; set; }
        public string EntregaEnderecoComplemento { get; set; }
        public string EntregaEnderecoMunicipio { get; set; }
        public string EntregaEnderecoUF { get; set; }
        public string EntregaEnderecoCEP { get; set; }
        public List<DFeItemXmlViewModel> Itens { get; set; }
        public List<DFePagamentoXmlViewModel> Pagamentos { get; set; }
        public List<DFeObservacoesFiscoXmlViewModel> ObservacoesFisco { get; set; }
        public List<DFeObservacoesContribuinteXmlViewModel> ObservacoesContribuinte { get; set; }
    }

    public class DFeItemXmlViewModel
    {
        /// <summary>
        /// Sequencia is a stored number, and the order of entries in Itens is not tied to it.
        /// </summary>
        public int Sequencia { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public string EAN { get; set; }
        public string Medida { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Desconto { get; set; }
        public decimal Valor { get; set; }
        /// <summary>
        /// ValorTotal is stored, not derived from Quantidade, Valor, Acrescimo and Desconto.
        /// </summary>
        public decimal ValorTotal { get; set; }
    }

    public class DFePagamentoXmlViewModel
    {
        public string Descricao { get; set; }
        public decimal Valor { get; set; }
    }

    /// <summary>
    /// Unlike DFeObservacoesContribuinteXmlViewModel, each entry here pairs a Campo name with its
    /// Texto.
    /// </summary>
    public class DFeObservacoesFiscoXmlViewModel
    {
        public string Campo { get; set; }
        public string Texto { get; set; }
    }

    public class DFeObservacoesContribuinteXmlViewModel
    {
        public string Texto { get; set; }
    }
}
