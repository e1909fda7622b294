/*
 * One installment of an account, with ids, dates, amounts and a forecast form of payment and date.
 * The nullable ids and Pagamento let those values be absent. Total is stored, not computed from
 * Valor, Desconto and Acrescimo, so whoever fills the record sets it.
 */
using System;

namespace ViewModels.Financeiro
{
    public class ContaParcela
    {
        public long ContaID { get; set; }

        public int FormaPagamentoID { get; set; }

        public int? ContaFinanceiraID { get; set; }

        public int? DescontoEncargoID { get; set; }

        public DateTime Emissao { get; set; }

        public DateTime Vencimento { get; set; }

        public DateTime? Pagamento { get; set; }

        public decimal Valor { get; set; }

        public decimal Desconto { get; set; }

        public decimal Acrescimo { get; set; }

        public decimal Total { get; set; }

        public long? PlanoContaID { get; set; }

        public string PlanoContaNome { get; set; }

        public long? CentroResultadoID { get; set; }

        public decimal Comissao { get; set; }

        public int PrevisaoFormaPagamentoID { get; set; }

        public DateTime PrevisaoPagamento { get; set; }
    }
}
