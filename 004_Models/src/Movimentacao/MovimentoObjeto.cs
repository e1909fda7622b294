/*
 * Maps a row of the Movimentacao.MovimentoObjeto table: an object tied to a movement, with an
 * identification, an optional warranty period and a resolved flag. Two unmapped properties turn
 * the warranty dates and the flag into display text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MovimentoObjeto")]
    public class MovimentoObjeto
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long MovimentoID { get; set; }
        public string Objeto { get; set; }
        public string Identificacao { get; set; }

        public DateTime? GarantiaInicio { get; set; }
        public DateTime? GarantiaFim { get; set; }

        /// <summary>
        /// New instances start as unresolved until the flag is set.
        /// </summary>
        public bool Resolvido { get; set; } = false;

        public virtual Movimento Movimento { get; set; }
        /// <summary>
        /// Only when both dates are present does this join them with " a " using the current
        /// culture's short date; if either one is missing it returns "Sem período".
        /// </summary>
        [NotMapped]
        public string Periodo => GarantiaInicio.HasValue && GarantiaFim.HasValue ? GarantiaInicio.Value.ToShortDateString() + " a " + GarantiaFim.Value.ToShortDateString() : "Sem período";

        [NotMapped]
        public string ResolvidoFormatado => Resolvido ? "Sim" : "Não";
    }
}
