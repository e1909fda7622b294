/*
 * Maps one time window of a RegraPromocaoDia, made of two TimeSpan values De and Ate, with a
 * navigation back to the day.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Movimentacao.RegraPromocaoDiaHorario")]
    public class RegraPromocaoDiaHorario
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long RegraPromocaoDiaID { get; set; }
        /// <summary>
        /// No check in this class keeps De before Ate.
        /// </summary>
        public TimeSpan De { get; set; }
        public TimeSpan Ate { get; set; }
    
        public virtual RegraPromocaoDia RegraPromocaoDia { get; set; }
    }
}
