/*
 * Entity mapped to Bi.DashboardResultadoCampo: one field of a DashboardResultado, tied to it by
 * DashboardResultadoID. It has a raw name and a display name, Tipo and Modelo bytes, a parameter
 * name and three flags. DashboardTabItemCampo and DashboardTabItemCampoAlerta refer to these rows
 * through DashboardResultadoCampoID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    [Table("Bi.DashboardResultadoCampo")]
    public partial class DashboardResultadoCampo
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
        public byte Modelo { get; set; }
        public string NomeParametro { get; set; }
        public Boolean Exibir { get; set; }
        public Boolean Nulo { get; set; }
        public bool EstaNoSelect { get; set; }

        public virtual DashboardResultado DashboardResultado { get; set; }
    }
}
