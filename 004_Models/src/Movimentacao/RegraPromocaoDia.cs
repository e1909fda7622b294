/*
 * Maps one day entry of a RegraPromocao: a byte Dia with its set of RegraPromocaoDiaHorario time
 * windows. It holds only RegraPromocaoID, with no navigation back to the rule.
 */
namespace Models.Movimentacao
{
    using Enumerador;
    using Enumerador.Geral;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.RegraPromocaoDia")]
    public class RegraPromocaoDia
    {
        public RegraPromocaoDia()
        {
            // Starts empty, so windows can be added to a new day without a null check.
            this.RegraPromocaoDiaHorario = new HashSet<RegraPromocaoDiaHorario>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long RegraPromocaoID { get; set; }
        public byte Dia { get; set; }

        public virtual ICollection<RegraPromocaoDiaHorario> RegraPromocaoDiaHorario { get; set; }

        [NotMapped]
        public string DiaNome
        {
            get
            {
                // The text comes from GenericEnum for the Dia enum, given the stored byte.
                return GenericEnum<Enumerador.Geral.Dia>.GetDescription(Dia);
            }
        }
    }
}
