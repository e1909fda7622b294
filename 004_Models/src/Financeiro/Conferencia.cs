/*
 * Records one checked entry on a financial account: a date, a separate time of day, a value and
 * history text, with optional links to the payment, reversal, account transfer or cash register it
 * came from.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using dbo = Models.dbo;
using Models.Seguranca;
using Enumerador.Financeiro;

namespace Models.Financeiro
{
    [Table("Financeiro.Conferencia")]
    public class Conferencia
    {
        [Key]
        public Int64 ID { get; set; }
        public Int32 EmpresaID { get; set; }
        public Int32 ContaFinanceiraID { get; set; }
        public String UsuarioID { get; set; }
        public Byte Tipo { get; set; }
        /// <summary>
        /// Each of these four keys is nullable, so any of them may be null on a given entry.
        /// </summary>
        public Int64? PagamentoID { get; set; }
        public Int64? EstornoID { get; set; }
        public Int64? TransferenciaContaID { get; set; }
        public Int64? CaixaID { get; set; }
        public DateTime Data { get; set; }
        public TimeSpan Hora { get; set; }
        public Decimal Valor { get; set; }
        public String Historico { get; set; }

        /// <summary>
        /// Unlike the other navigations this one is not virtual, so a lazy-loading proxy does not
        /// fill it and it must be loaded with the query.
        /// </summary>
        public ContaFinanceira ContaFinanceira { get; set; }
        public virtual Pagamento Pagamento { get; set; }
        public virtual Estorno Estorno { get; set; }
        public virtual TransferenciaConta TransferenciaConta { get; set; }
        public virtual Movimentacao.Caixa Caixa { get; set; }
        public virtual Usuario Usuario { get; set; }

        [NotMapped]
        public String TipoNome { get { return GenericEnum<ConferenciaTipo>.GetDescription(Tipo); } }
    }
}
