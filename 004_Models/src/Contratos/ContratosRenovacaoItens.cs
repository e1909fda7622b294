/*
 * Joins a renewal run to one contract: each row belongs to the ContratoRenovacao whose Contratos
 * collection lists it, and carries the value set for that contract in that run.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Contratos
{
    /// <summary>A contract taken into a renewal run, with its new monthly value.</summary>
    [Table("Contrato.ContratoRenovacaoItens")]
    public class ContratosRenovacaoItens
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long ContratoRenovacaoID { get; set; }
        public long ContratoID { get; set; }
        public decimal ValorMensalNovo { get; set; }

        /// <summary>
        /// Binds this navigation to ContratoRenovacaoID; Contrato below has no attribute and pairs
        /// with ContratoID by its name.
        /// </summary>
        [ForeignKey("ContratoRenovacaoID")]
        public virtual ContratoRenovacao ContratoRenovacao { get; set; }
        public virtual Contrato Contrato { get; set; }
    }
}
