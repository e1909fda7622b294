/*
 * Shapes a Statix response. StatixViewModel carries a return code and detail, a request code,
 * optional paging numbers, and lists of lancamentos and vendas, and each venda holds its own list
 * of parcelas. The constructors create all three lists empty, so a response without entries can be
 * iterated without null checks.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Integration
{
    public class StatixViewModel
    {
        public StatixViewModel()
        {
            this.lancamentos = new List<StatixLancamentosViewModel>();
            this.vendas = new List<StatixVendaViewModel>();
        }

        public string codigoRetorno { get; set; }
        public string detalheRetorno { get; set; }
        public int codigoRequisicao { get; set; }

        /// <summary>
        /// Both paging fields are nullable, so a response without paging reads as null, not zero.
        /// </summary>
        public int? nrPaginaAtual { get; set; }
        public int? nrTotalPagina { get; set; }

        public List<StatixLancamentosViewModel> lancamentos { get; set; }
        public List<StatixVendaViewModel> vendas { get; set; }
    }

    public class StatixLancamentosViewModel 
    {
        public DateTime data { get; set; }
        public int codigoLoja { get; set; }
        public string nomeLoja { get; set; }
        public int redeAdquirente { get; set; }
        public int bandeira { get; set; }
        public int banco { get; set; }
        public int agencia { get; set; }
        public int conta { get; set; }
        public int codigoHistorico { get; set; }
        public string descricaoHistorico { get; set; }
        /// <summary>
        /// This flag is kept as text next to valor, and nothing in this class combines the two into
        /// a signed amount.
        /// </summary>
        public string flagDebitoCredito { get; set; }
        public decimal valor { get; set; }
        public int codigoConciliador { get; set; }
    }

    public class StatixVendaViewModel {
        public StatixVendaViewModel()
        {
            this.parcelas = new List<StatixVendaParcelaViewModel>();
        }
        public string nsuOrigem { get; set; }
        public string nsuAdministradora { get; set; }
        public string nrAutorizacao { get; set; }
        public int redeAdquirente { get; set; }
        public int redeCaptura { get; set; }
        public DateTime data { get; set; }
        /// <summary>
        /// Held as a string, so leading zeros and any non-digit characters are preserved.
        /// </summary>
        public string nrCartao { get; set; }
        public string loja { get; set; }
        public int codigoLoja { get; set; }
        public string formaCaptura { get; set; }
        public int codigoEstabelecimento { get; set; }
        public string chaveVenda { get; set; }
        public decimal valor { get; set; }
        public int nrParcelas { get; set; }
        /// <summary>
        /// Text here, while StatixLancamentosViewModel.bandeira is an int. nomeBandeira below is a
        /// separate field, not derived from this one.
        /// </summary>
        public string bandeira { get; set; }
        public int codigoProduto { get; set; }
        public string produto { get; set; }
        public string modalidade { get; set; }
        public int banco { get; set; }
        public int agencia { get; set; }
        public int conta { get; set; }
        public int solucaoTef { get; set; }

        public string nomeBandeira { get; set; }

        public List<StatixVendaParcelaViewModel> parcelas { get; set; }
    }

    public class StatixVendaParcelaViewModel { 
        /// <summary>
        /// Shares its name with StatixVendaViewModel.nsuOrigem. Nothing in this class links an
        /// installment back to its sale.
        /// </summary>
        public string nsuOrigem { get; set; }
        public DateTime dataCredito { get; set; }
        public int status { get; set; }
        public int numero { get; set; }
        public DateTime dataPagamento { get; set; }
        /// <summary>
        /// dataCancelamento is the only nullable date here. dataCredito and dataPagamento read as
        /// DateTime.MinValue when unset, not null.
        /// </summary>
        public DateTime? dataCancelamento { get; set; }
        public decimal valorTaxaAdministracao { get; set; }
        public decimal percTaxaAdministracao { get; set; }
        public decimal valorTaxaAntecipacao { get; set; }
        public decimal percTaxaAntecipacao { get; set; }
        public decimal percTaxaAntecipacaoNominal { get; set; }
        public decimal valorAjuste { get; set; }
        public decimal valorPago { get; set; }
        public decimal valor { get; set; }
        /// <summary>
        /// tarifaPorTransacao and outrasTarifas are strings, unlike the decimal rates and amounts
        /// above, so any arithmetic on them needs parsing first.
        /// </summary>
        public string tarifaPorTransacao { get; set; }
        public string outrasTarifas { get; set; }
        public int chaveParcela { get; set; }
        public string numeroTitulo { get; set; }
        /// <summary>
        /// Optional, unlike numero and chaveParcela, which read as zero when unset.
        /// </summary>
        public int? sequencial { get; set; }
    }
}
