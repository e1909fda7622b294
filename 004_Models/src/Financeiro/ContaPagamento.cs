/*
 * Entity mapped to Financeiro.ContaPagamento that records one payment against a Conta through a
 * FormaPagamento. It can also tie that payment to a ContaFinanceira, cheque, caixa, Pagamento,
 * Estorno or comissão. Situacao and ComoPagou are stored as bytes, and unmapped properties turn
 * them into a description and a style class. Card and deposit-account details are plain columns,
 * grouped under the Cartao and Conta Deposito comments, and the class itself computes no amounts.
 */
using Enumerador;
using Enumerador.Financeiro;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ContaPagamento")]
    public class ContaPagamento
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        [Required]
        public byte Situacao { get; set; }

        [Required]
        public long ContaID { get; set; }

        public DateTime Data { get; set; }

        [Required]
        public int FormaPagamentoID { get; set; }

        /// <summary>
        /// Nullable, so a payment does not have to be tied to a financial account.
        /// </summary>
        public int? ContaFinanceiraID { get; set; }

        [Required]
        public decimal Valor { get; set; }

        public decimal Desconto { get; set; }

        public decimal Acrescimo { get; set; }

        /// <summary>
        /// Total is a stored column, and nothing in this class derives it from Valor, Desconto and
        /// Acrescimo.
        /// </summary>
        public decimal Total { get; set; }

        public string Historico { get; set; }

        public decimal? ValorTaxaAdministracao { get; set; }

        public decimal? ValorTaxaAntecipacao { get; set; }

        /// <summary>
        /// PagamentoID and EstornoID are optional links, each backing its own navigation further
        /// down.
        /// </summary>
        public long? PagamentoID { get; set; }

        public long? EstornoID { get; set; }

        public long? CaixaID { get; set; }

        /// <summary>
        /// There is no Caixa navigation, so the cash register is referenced only by CaixaID and
        /// this GUID.
        /// </summary>
        public Guid? CaixaGUID { get; set; }

        public long? ChequeID { get; set; }
        
        public int? ComissaoID { get; set; }
        
        //Cartao
        public string Numero { get; set; }

        public string Nome { get; set; }

        public DateTime? DataValidade { get; set; }

        public string CNPJCPF { get; set; }

        public string CodigoSeguranca { get; set; }

        public string NSU { get; set; }

        public string CodigoAutorizacao { get; set; }

        //Conta Deposito
        public int? BancoID { get; set; }

        public string BancoAgencia { get; set; }

        public string BancoAgenciaDV { get; set; }

        public string BancoConta { get; set; }

        public string BancoContaDV { get; set; }

        /// <summary>
        /// UsuarioPagamentoID backs the UsuarioPagamento navigation. UsuarioEstornoID has no
        /// navigation in this class.
        /// </summary>
        public string UsuarioPagamentoID { get; set; }

        public string UsuarioEstornoID { get; set; }

        public DateTime? EstornoData { get; set; }

        public byte ComoPagou { get; set; }

        public virtual Conta Conta { get; set; }

        public virtual Cheque Cheque { get; set; }

        public virtual FormaPagamento FormaPagamento { get; set; }

        public virtual ContaFinanceira ContaFinanceira { get; set; }
        
        public virtual Models.Financeiro.Pagamento Pagamento { get; set; }

        public virtual Models.Financeiro.Estorno Estorno { get; set; }
        /// <summary>
        /// Not stored, and nothing in this class sets it.
        /// </summary>
        [NotMapped]
        public bool IsTransferencia { get; set; }

        public virtual Models.Seguranca.Usuario UsuarioPagamento { get; set; }
        
        [NotMapped]
        public int? DescontoEncargoID { get; set; }

        [NotMapped]
        public string SituacaoNome { get { return GenericEnum<ContaPagamentoSituacao>.GetDescription(Situacao); } }

        /// <summary>
        /// Checks Situacao in a fixed order: Aberto gives info, Cheque gives warning, Rateado gives
        /// navy, RateioComissao gives primary, and Compensado gives nowrap. Every other code,
        /// including Pago and Cancelado, falls through to success.
        /// </summary>
        [NotMapped]
        public string SituacaoCor { get { return Situacao == (byte)ContaPagamentoSituacao.Aberto ? "info" : Situacao == (byte)ContaPagamentoSituacao.Cheque ? "warning" : Situacao == (byte)ContaPagamentoSituacao.Rateado ? "navy" : Situacao == (byte)ContaPagamentoSituacao.RateioComissao ? "primary" : Situacao == (byte)ContaPagamentoSituacao.Compensado ? "nowrap" : "success"; } }

        [NotMapped]
        public string FormaPagamentoGUID { get; set; }

        [NotMapped]
        public string DataAPI { get; set; } 

        [NotMapped]
        public string ComoPagouNome { get { return GenericEnum<ContaPagamentoComoPagou>.GetDescription(ComoPagou); } }

        /// <summary>
        /// Each member takes the value of the ContaPagamentoSituacao member of the same name, so
        /// casting between the two enums keeps the code. Cheque, Rateado, RateioComissao and
        /// Compensado have no counterpart here.
        /// </summary>
        public enum Situacoes
        {
            Aberto = (int)ContaPagamentoSituacao.Aberto,
            Pago = (int)ContaPagamentoSituacao.Pago,
            Cancelado = (int)ContaPagamentoSituacao.Cancelado,
            Provisoria = (int)ContaPagamentoSituacao.Provisoria,
            Estornada = (int)ContaPagamentoSituacao.Estornada,
            Negociada = (int)ContaPagamentoSituacao.Negociada
        }

        /// <summary>
        /// Byte codes compared with view models' byte SituacaoPagamento: a confirmed payment is a
        /// paid one.
        /// </summary>
        public static class PagamentoSituacao
        {
            public const byte Confirmado = (byte)ContaPagamentoSituacao.Pago;
        }

    }
}
