/*
 * Maps a Financeiro.ConciliacaoFinanceiraItemNaoConciliadas row under a ConciliacaoFinanceira. The
 * row carries its own dates, gross and net totals, tax values, identifiers, participant fields and
 * parcel numbers. Unlike the other item rows it has no ContaPagamentoID, so its content rests only
 * on its own columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoFinanceiraItemNaoConciliadas")]
    public class ConciliacaoFinanceiraItemNaoConciliadas
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ConciliacaoFinanceiraID { get; set; }

        public DateTime Emissao { get; set; }
        public DateTime Vencimento { get; set; }

        /// <summary>
        /// The gross and net totals and the two taxes are stored independently; nothing here
        /// computes the net total from gross minus taxes.
        /// </summary>
        public decimal TotalBruto { get; set; }
        public decimal TotalLiquido { get; set; }
        public decimal TaxaAdministrativa { get; set; }
        public decimal TaxaAntecipacao { get; set; }
        public string NSU { get; set; }
        public string CodigoAutorizacao { get; set; }
        public string Observacao { get; set; }
        public string Bandeira { get; set; }
        public string Natureza { get; set; }
        public string ParticipanteCodigo { get; set; }
        public string ParticipanteDocumento { get; set; }
        public string ParticipanteNome { get; set; }
        /// <summary>
        /// Byte-typed, so each of Parcela and Parcelas is limited to 0 through 255.
        /// </summary>
        public byte Parcela { get; set; }
        public byte Parcelas { get; set; }


        public virtual ConciliacaoFinanceira ConciliacaoFinanceira { get; set; }
    }
}
