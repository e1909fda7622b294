/*
 * Stores one payment line of a movement, with its payment method, optional payment condition, bank
 * and card details, amounts and flags. It owns its instalments and card transactions as child
 * sets, which the constructor creates. FormaPagamentoID and MovimentoID are non-nullable, so each
 * line needs both a payment method and a movement, while CondicaoPagamentoID is optional.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Financeiro;

namespace Models.Movimentacao
{
    /// <summary>
    /// A payment of a movement, with its instalments and card (TEF) transactions.
    /// </summary>
    [Table("Movimentacao.MovimentoFormaPagamento")]
    public class MovimentoFormaPagamento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public string BancoAgencia { get; set; }
        public string BancoAgenciaDV { get; set; }
        public string BancoConta { get; set; }
        public string BancoContaDV { get; set; }
        public int? BancoID { get; set; }
        public string CNPJCPF { get; set; }
        /// <summary>
        /// A plain nullable Guid with no navigation, so Entity Framework keeps no relationship for
        /// it.
        /// </summary>
        public Guid? CaixaAdiantamentoGUID { get; set; }
        public string CodigoAutorizacao { get; set; }
        public string CodigoSeguranca { get; set; }
        public int? CondicaoPagamentoID { get; set; }
        public DateTime? DataValidade { get; set; }
        public int FormaPagamentoID { get; set; }
        public long MovimentoID { get; set; }
        public string NSU { get; set; }
        public bool NaoGerarConta { get; set; }
        public string Nome { get; set; }
        public string Numero { get; set; }
        public bool POS { get; set; }
        public bool Pago { get; set; }
        public bool PagoOnLine { get; set; }
        /// <summary>
        /// A byte, so the instalment count runs from 0 to 255.
        /// </summary>
        public byte QtdeParcelas { get; set; }
        public bool TEF { get; set; }
        /// <summary>
        /// Total and Valor are independent columns, and nothing in this class computes one from the
        /// other.
        /// </summary>
        public decimal Total { get; set; }
        public decimal Valor { get; set; }
        public DateTime? Vencimento { get; set; }

        public virtual CondicaoPagamento CondicaoPagamento { get; set; }
        public virtual FormaPagamento FormaPagamento { get; set; }
        public virtual Movimento Movimento { get; set; }

        public virtual ICollection<MovimentoFormaPagamentoParcela> MovimentoFormaPagamentoParcela { get; set; }
        public virtual ICollection<MovimentoFormaPagamentoTEF> MovimentoFormaPagamentoTEF { get; set; }

        [NotMapped]
        public string CondicaoPagamentoNome { get; set; }
        [NotMapped]
        public string FormaPagamentoNome { get; set; }
        /// <summary>
        /// NotMapped, so this FormaPagamento instance is neither loaded nor saved. Unlike the
        /// FormaPagamento navigation above, it adds no foreign key.
        /// </summary>
        [NotMapped]
        public FormaPagamento FormaPagamentoPDV { get; set; }

        public MovimentoFormaPagamento()
        {
            MovimentoFormaPagamentoParcela = new HashSet<MovimentoFormaPagamentoParcela>();
            MovimentoFormaPagamentoTEF = new HashSet<MovimentoFormaPagamentoTEF>();
        }
    }
}
