/*
 * Entity mapped to Bi.DashboardResultadoJoin: SQL text plus a Chave and ChaveDependente pair,
 * attached to one DashboardResultado through DashboardResultadoID. The class only stores these
 * values and does not combine them.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    [Table("Bi.DashboardResultadoJoin")]
    public partial class DashboardResultadoJoin
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardResultadoID { get; set; }
        public string SQL { get; set; }
        public string Chave { get; set; }
        public string ChaveDependente { get; set; }

        public virtual DashboardResultado DashboardResultado { get; set; }
    }
}
