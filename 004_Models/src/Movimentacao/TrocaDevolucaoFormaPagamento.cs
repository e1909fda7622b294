/*
 * Entity for table Movimentacao.TrocaDevolucaoFormaPagamento: a payment form and amount under one
 * TrocaDevolucao, plus two NotMapped values kept only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.TrocaDevolucaoFormaPagamento")]
    public class TrocaDevolucaoFormaPagamento
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int TrocaDevolucaoID { get; set; }
        public int FormaPagamentoID { get; set; }

        public decimal Valor { get; set; }

        public virtual Models.Financeiro.FormaPagamento FormaPagamento { get; set; }

        [NotMapped]
        public string FormaPagamentoGuid { get; set; }

        /// <summary>
        /// Not stored; defaults to false on every newly built instance.
        /// </summary>
        [NotMapped]
        public bool Selecionado { get; set; }
    }
}
