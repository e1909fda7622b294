/*
 * Maps one Financeiro.ConciliacaoFinanceiraItem row that ties a required ContaPagamento to its
 * ConciliacaoFinanceira. The row stores Valor, ValorExtrato, ValorDiferenca, tax and receivable
 * amounts, identifying strings and parcel numbers. SituacaoConciliadoFormatado turns the byte
 * SituacaoConciliado into one of five fixed labels.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoFinanceiraItem")]
    public class ConciliacaoFinanceiraItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ConciliacaoFinanceiraID { get; set; }
        /// <summary>
        /// Non-nullable here, unlike the optional account links on the header.
        /// </summary>
        public long ContaPagamentoID { get; set; }

        public decimal Valor { get; set; }
        public decimal ValorExtrato { get; set; }
        /// <summary>
        /// ValorDiferenca is a stored column; this class does not compute it from Valor and
        /// ValorExtrato.
        /// </summary>
        public decimal ValorDiferenca { get; set; }
        public decimal TaxaAdministrativaValor { get; set; }
        public decimal TaxaAdministrativaPercentual { get; set; }
        public decimal TaxaAntecipacaoValor { get; set; }
        public decimal ValorReceber { get; set; }
        public string NSU { get; set; }
        public string CodigoAutorizacao { get; set; }
        public string Observacao { get; set; }
        public string Bandeira { get; set; }
        /// <summary>
        /// Parcela and Parcelas are bytes, so each ranges from 0 to 255.
        /// </summary>
        public byte Parcela { get; set; }
        public byte Parcelas { get; set; }
        public byte SituacaoConciliado { get; set; }

        public virtual ContaPagamento ContaPagamento { get; set; }
        public virtual ConciliacaoFinanceira ConciliacaoFinanceira { get; set; }

        [NotMapped]
        public string SituacaoConciliadoFormatado
        {
            get
            {
                // A chain of ifs maps the codes 0 to 3 to fixed labels; for example, 1 returns
                // "NSU". Any other value, such as 4 or 255, falls through to "Manualmente".
                if (SituacaoConciliado == 0)
                { return "Código Autorização"; }
                if (SituacaoConciliado == 1)
                { return "NSU"; }
                if (SituacaoConciliado == 2)
                { return "Emissão/Valor"; }
                if (SituacaoConciliado == 3)
                { return "Vencimento/Valor"; }
                return "Manualmente";
            }
        }
    }
}
