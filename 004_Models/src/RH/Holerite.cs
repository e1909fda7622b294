/*
 * Groups the payslips of one company for one competence date, with counts of payslips and
 * employees and the set of its HoleriteItem rows.
 */
namespace Models.RH
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("RH.Holerite")]
    public class Holerite
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public System.Int32 EmpresaID { get; set; }
        public System.DateTime Competencia { get; set; }
        public System.Int16 QtdeHolerites { get; set; }
        public System.Int16 QtdeColaboradores { get; set; }

        public virtual ICollection<HoleriteItem> HoleriteItem { get; set; }

        /// <summary>
        /// Starts with an empty HashSet so items can be added to a new Holerite before it is saved.
        /// </summary>
        public Holerite()
        { 
            this.HoleriteItem = new HashSet<HoleriteItem>();
        }
    }
}
