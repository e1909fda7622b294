/*
 * Entity mapped to Bi.DashboardResultadoFiltro: one filter of a DashboardResultado. It holds
 * names, Tipo and TipoNumerico bytes, its own SQL text and flags for required and dependent
 * filters. DashboardTabItemFiltro.Filtro reads Tipo and NomeExibir from this row to choose its
 * text and label it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    using System;
    
    [Table("Bi.DashboardResultadoFiltro")]
    public partial class DashboardResultadoFiltro
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardResultadoID { get; set; }
        public string Nome { get; set; }
        public string NomeExibir { get; set; }
        public byte Tipo { get; set; }
        public byte TipoNumerico { get; set; }
        public string SQL { get; set; }
        public bool Obrigatorio { get; set; }
        public bool Dependencia { get; set; }
        public string DependenciaCampo { get; set; }
    
        public virtual DashboardResultado DashboardResultado { get; set; }
    }
}
