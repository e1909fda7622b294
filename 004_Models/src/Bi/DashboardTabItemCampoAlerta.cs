/*
 * Entity mapped to Bi.DashboardTabItemCampoAlerta: a rule attached to one DashboardTabItemCampo
 * and to a DashboardResultadoCampo. It holds a Tipo, a start and an end rule byte each paired with
 * a string value, a colour, an order byte, and bar colours with minimum and maximum settings.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    using System;
    
    [Table("Bi.DashboardTabItemCampoAlerta")]
    public partial class DashboardTabItemCampoAlerta
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardTabItemCampoID { get; set; }
        public long DashboardResultadoCampoID { get; set; }
        public byte Tipo { get; set; }
        public byte RegraInicio { get; set; }
        public string ValorInicio { get; set; }
        public byte RegraFim { get; set; }
        public string ValorFim { get; set; }
        public string Cor { get; set; }
        public byte Ordenacao { get; set; }
        public bool BarraMostrarSomente { get; set; }
        public string BarraPositivaCor { get; set; }
        public string BarraNegativaCor { get; set; }
        public byte BarraMinima { get; set; }
        /// <summary>
        /// BarraMinimaValor and BarraMaximoValor are decimals, unlike the string rule values, and
        /// each sits beside a byte setting, BarraMinima or BarraMaximo.
        /// </summary>
        public decimal BarraMinimaValor { get; set; }
        public byte BarraMaximo { get; set; }
        public decimal BarraMaximoValor { get; set; }
    
        public virtual DashboardTabItemCampo DashboardTabItemCampo { get; set; }
        public virtual DashboardResultadoCampo DashboardResultadoCampo { get; set; }
    }
}
