/*
 * Entity mapped to Financeiro.ContaRateio, where each row assigns part of one Conta to an
 * establishment, a plano de contas and an optional centro de resultado. The row stores its share
 * as Valor and Percentual, plus ValorPago.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ContaRateio")]
    public class ContaRateio
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        [Required]
        public long ContaID { get; set; }

        public long? CentroResultadoID { get; set; }

        [Required]
        public long EstabelecimentoID { get; set; }

        [Required]
        public long PlanoContaID { get; set; }

        [Required]
        public decimal Valor { get; set; }

        public decimal Percentual { get; set; }

        public decimal ValorPago { get; set; }

        public virtual Conta Conta { get; set; }

        public virtual CentroResultado CentroResultado { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        public virtual PlanoConta PlanoConta { get; set; }

        /// <summary>
        /// Returns empty when PlanoContaID is 0 or PlanoConta is not loaded. Otherwise it reads
        /// Estabelecimento.Nome directly, so Estabelecimento must be loaded too. Placeholder {3}
        /// comes first in the text. A null CentroResultado prints as empty, and "N" formats Valor
        /// with two decimals in the current culture, so 1500 shows as 1,500.00 under en-US.
        /// </summary>
        [NotMapped]
        public string Rateamento { get { return PlanoContaID == 0 || this.PlanoConta == null ? "" : string.Format("Estabelecimento: {3} Plano Conta: {0} Centro Resultado: {1} Valor: {2}", this.PlanoConta.CodigoNome, this.CentroResultado == null ? "" : this.CentroResultado.Nome, this.Valor.ToString("N"), Estabelecimento.Nome); } }
    }
}
