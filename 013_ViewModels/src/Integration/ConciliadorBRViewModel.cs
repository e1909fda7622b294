/*
 * Describes one page of a receipts response: a return code and detail, a request code, paging
 * counters and a list of receipt rows. The constructor starts that list empty, so an unfilled page
 * reports zero rows instead of null. Each receipt row is a flat record whose dates are DateTime
 * values. Only data_cancelamento is nullable, so it is the only date that can be absent rather
 * than default.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Integration
{
    public class ConciliadorBRViewModel
    {
        public string codigoRetorno { get; set; }
        public string detalheRetorno { get; set; }
        public int codigoRequisicao { get; set; }
        /// <summary>
        /// nrTotalPagina and nrPaginaAtual are plain integers; nothing here ties the current page
        /// to the total or fixes whether counting starts at zero or one.
        /// </summary>
        public int nrTotalPagina { get; set; }
        public int nrPaginaAtual { get; set; }
        public List<ConciliadorBRRecebimentoViewModel> recebimentos { get; set; }

        public ConciliadorBRViewModel()
        {
            recebimentos = new List<ConciliadorBRRecebimentoViewModel>();
        }
    }

    public class ConciliadorBRRecebimentoViewModel
    {
        public DateTime data_venda { get; set; }
        public DateTime datacredito { get; set; }
        public int status { get; set; }
        public int Parcela { get; set; }
        public DateTime DataPagamento { get; set; }
        public DateTime? data_cancelamento { get; set; }
        public decimal valorTaxaAdministracao { get; set; }
        public decimal percTaxaAdministracao { get; set; }
        public decimal valorTaxaAntecipacao { get; set; }
        public decimal percTaxaAntecipacao { get; set; }
        public decimal perTaxaAntecipacaoNominal { get; set; }
        public decimal valorAjuste { get; set; }
        public decimal valorPago { get; set; }
        public decimal valor { get; set; }
        /// <summary>
        /// chaveParcela is nullable, so a row can lack that key entirely. By contrast, nsu is a
        /// non-nullable long and reads as zero when unset, so a zero nsu cannot be told apart from
        /// a missing one.
        /// </summary>
        public long? chaveParcela { get; set; }
        public string loja_cnpj { get; set; }
        public string codTefLoja { get; set; }
        public DateTime dataReferencia { get; set; }
        public long nsu { get; set; }
        public string autorizacao { get; set; }
        public int codigoLoja { get; set; }
        public int cod_adquirente { get; set; }
        public string cartao { get; set; }
        public int captura { get; set; }
        public string captura_desc { get; set; }
        public string terminal { get; set; }
        public int produto_id { get; set; }
        public string produto_desc { get; set; }
        public string banco { get; set; }
        public string agencia { get; set; }
        public string conta { get; set; }
    }
}
