/*
 * Entity mapped to Financeiro.RegraRateioEstabelecimento that gives one establishment's share of a
 * RegraRateio, as both a Valor and a Percentual.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.RegraRateioEstabelecimento")]
    public class RegraRateioEstabelecimento
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long RegraRateioID { get; set; }

        public long EstabelecimentoID { get; set; }

        public decimal Valor { get; set; }

        public decimal Percentual { get; set; }

        /// <summary>
        /// The navigation to the owning RegraRateio is named ContaFinanceira, so queries and
        /// includes must use that name.
        /// </summary>
        public virtual RegraRateio ContaFinanceira { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
    }
}
