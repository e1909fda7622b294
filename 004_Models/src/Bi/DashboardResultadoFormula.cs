/*
 * Entity mapped to Bi.DashboardResultadoFormula: a named formula string attached to one
 * DashboardResultado through DashboardResultadoID, with a GUID and Inclusao and Edicao timestamps
 * like the other Bi rows.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    [Table("Bi.DashboardResultadoFormula")]
    public partial class DashboardResultadoFormula
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardResultadoID { get; set; }
        public string Nome { get; set; }
        public string Formula { get; set; }

        public virtual DashboardResultado DashboardResultado { get; set; }
    }
}
