/*
 * Nested input records for paying accounts. PagamentoViewModel holds a type byte, a list of
 * accounts and a list of payment items. Each ContaPagamentoViewModel carries a payment date, a
 * discount, a surcharge and its own list of ContaPagamentoItemsViewModel. Both constructors start
 * their lists empty, so a payment with no entries has empty lists instead of null unless null is
 * assigned later.
 */
using Enumerador.Financeiro;
using System;
using System.Collections.Generic;

namespace ViewModels.Financeiro
{
    public class PagamentoViewModel
    {
        public PagamentoViewModel()
        {
            Itens = new List<ContaPagamentoViewModel>();
            Pagamentos = new List<ContaPagamentoItemsViewModel>();
        }

        public byte PagamentoTipo { get; set; }

        public List<ContaPagamentoViewModel> Itens { get; set; }

        public List<ContaPagamentoItemsViewModel> Pagamentos { get; set; }
    }

    public class ContaPagamentoViewModel
    {
        public ContaPagamentoViewModel()
        {
            Items = new List<ContaPagamentoItemsViewModel>();
        }

        public long ID { get; set; }

        public DateTime Pagamento { get; set; }

        public decimal Desconto { get; set; }

        public decimal Acrescimo { get; set; }

        public List<ContaPagamentoItemsViewModel> Items { get; set; }
    }

    public class ContaPagamentoItemsViewModel
    {
        public long ID { get; set; }

        public DateTime Pagamento { get; set; }

        public int FormaPagamentoID { get; set; }

        public int ContaFinanceiraID { get; set; }

        public int CondicaoPagamentoID { get; set; }

        public decimal Valor { get; set; }
    }
}
