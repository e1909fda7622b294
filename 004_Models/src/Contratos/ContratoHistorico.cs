/*
 * Entity Framework entity for one history entry of a contract, stored in
 * Contrato.ContratoHistorico and tied to its contract through ContratoID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Enumerador;
using Enumerador.Contrato;

namespace Models.Contratos
{
    [Table("Contrato.ContratoHistorico")]
    public class ContratoHistorico
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }

        public long ContratoID { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Holds a ContratoSituacaoTipo value as a raw byte, which TipoNome turns into display
        /// text.
        /// </summary>
        public byte Tipo { get; set; }

        public virtual Contrato Contrato { get; set; }

        /// <summary>
        /// NotMapped keeps TipoNome out of the table, so it is worked out from Tipo on every read.
        /// </summary>
        [NotMapped]
        public string TipoNome {
            get {
                return GenericEnum<ContratoSituacaoTipo>.GetDescription(this.Tipo);
            }
        }

    }
}
