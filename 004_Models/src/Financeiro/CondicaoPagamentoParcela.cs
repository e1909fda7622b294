/*
 * Maps one installment row of a payment condition, linked through CondicaoPagamentoID, with a
 * type, a decimal parameter and a day count.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Financeiro;

namespace Models.Financeiro
{
    [Table("Financeiro.CondicaoPagamentoParcela")]
    public class CondicaoPagamentoParcela
    {
        [Key]
        public Int64 ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public Int32 CondicaoPagamentoID { get; set; }

        [Required]
        public Byte Tipo { get; set; }

        /// <summary>
        /// Derived on each read from Tipo through GenericEnum with ParcelaTipo; it is not stored.
        /// </summary>
        [Display(Description = "Tipo")]
        [NotMapped]
        public String TipoNome { get { return GenericEnum<ParcelaTipo>.GetDescription(Tipo); } }

        [Display(Description = "Parâmetro")]
        [Required]
        public Decimal Parametro { get; set; }

        /// <summary>
        /// Int16, so the day count is limited to the range -32768 to 32767.
        /// </summary>
        [Display(Description = "Número de Dias")]
        public Int16 NumeroDias { get; set; }

        public virtual CondicaoPagamento CondicaoPagamento { get; set; }
    }
}
