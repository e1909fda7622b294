/*
 * Holds three Entity Framework entities: the card, its invoices (CartaoCreditoFatura) and the
 * invoice lines (CartaoCreditoFaturaItem). Each invoice points to its card by CartaoCreditoID and
 * owns a set of lines, and each line points to one Conta with its own amount. The card has no
 * collection of invoices, so reaching them from a card means querying by that key. Byte codes such
 * as Bandeira and Situacao are stored raw and turned into text on read through GenericEnum.
 */
using Enumerador;
using Enumerador.Financeiro;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    #region Cartão de Crédito
    [TrackChanges("Cartão de Crédito","/Financeiro/CartaoCredito")]
    [Table("Financeiro.CartaoCredito")]
    public class CartaoCredito
    {
        #region Campos

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Boleano)]
        public bool Ativo { get; set; }
        /// <summary>
        /// Required rejects null, empty and whitespace-only names, and StringLength caps them at
        /// 80. In the message, {0} becomes the field name and {1} becomes 80.
        /// </summary>
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Monetario)]
        public decimal Limite { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Enumerador, typeof(CartaoCreditoBandeira))]
        public byte Bandeira { get; set; }
        /// <summary>
        /// DiaFechamento and DiaPagamento are plain bytes, so any value from 0 to 255 fits, and no
        /// range attribute here limits them.
        /// </summary>
        public byte DiaFechamento { get; set; }
        public byte DiaPagamento { get; set; }
        /// <summary>
        /// This key is nullable and has no navigation property, so EF stores the number but loads
        /// no ContaFinanceira for it.
        /// </summary>
        public int? ContaFinanceiraID { get; set; }

        #endregion

        #region Navegação

        public virtual Models.dbo.Empresa Empresa { get; set; }

        #endregion

        #region Extra

        [NotMapped]
        public string BandeiraNome { get { return GenericEnum<CartaoCreditoBandeira>.GetDescription(Bandeira); } }
        /// <summary>
        /// The four NotMapped values from here down are neither stored nor filled by loading. They
        /// read 0 or false until other code sets them.
        /// </summary>
        [NotMapped]
        public decimal ValorTotal { get; set; }
        [NotMapped]
        public int Percentual { get; set; }
        [NotMapped]
        public decimal ValorFaturaAnterior { get; set; }
        [NotMapped]
        public bool FaturaFechado { get; set; }

        #endregion
    }
    #endregion
    #region Fatura
    [Table("Financeiro.CartaoCreditoFatura")]
    public class CartaoCreditoFatura
    {
        public CartaoCreditoFatura()
        {
            // Starting the line set empty keeps it non-null on new invoices, so lines can be added
            // before saving.
            CartaoCreditoFaturaItem = new HashSet<CartaoCreditoFaturaItem>();
        }

        #region Campos

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long CartaoCreditoID { get; set; }
        public int ContaFinanceiraID { get; set; }
        public int? FormaPagamentoID { get; set; }
        public DateTime Competencia { get; set; }
        public DateTime DataPagamento { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorPago { get; set; }
        /// <summary>
        /// Valor, ValorPago and Saldo are three separate stored columns. Nothing in this class
        /// derives one from the others, so code that records a payment sets each of them itself.
        /// </summary>
        public decimal Saldo { get; set; }
        public byte Situacao { get; set; }
        /// <summary>
        /// FormaPagamentoID and PagamentoID are nullable numbers without navigations, so EF neither
        /// loads nor links the related rows.
        /// </summary>
        public long? PagamentoID { get; set; }

        #endregion
        #region Navegação

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual CartaoCredito CartaoCredito { get; set; }
        public virtual ContaFinanceira ContaFinanceira { get; set; }
        public virtual ICollection<CartaoCreditoFaturaItem> CartaoCreditoFaturaItem { get; set; }

        #endregion
        #region Extra

        /// <summary>
        /// Read-only text for Situacao, computed through GenericEnum with
        /// CartaoCreditoFaturaSituacao and never stored.
        /// </summary>
        [NotMapped]
        public string SituacaoNome { get { return GenericEnum<CartaoCreditoFaturaSituacao>.GetDescription(Situacao); } }

        #endregion
    }
    #endregion
    #region Fatura Item
    /// <summary>
    /// Each line carries its own Valor, and nothing here adds the lines into the parent invoice's
    /// Valor.
    /// </summary>
    [Table("Financeiro.CartaoCreditoFaturaItem")]
    public class CartaoCreditoFaturaItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long CartaoCreditoFaturaID { get; set; }
        public long ContaID { get; set; }
        public decimal Valor { get; set; }

        //NAVEGAÇÃO

        public virtual CartaoCreditoFatura CartaoCreditoFatura { get; set; }
        public virtual Conta Conta { get; set; }
    }
    #endregion
}
