/*
 * Entity mapped to Bi.DashboardResultado. It holds a title, a description, a method string, SQL
 * text with a Retorno byte, and optional detail SQL with its own RetornoDetalhe byte. It belongs
 * to one Modulo through ModuloID and owns the field, filter, formula and join rows whose
 * DashboardResultadoID points back at it. TipoNome and Icon are computed from Tipo on each read
 * and are not stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Bi;
using Models.Seguranca;

namespace Models.Bi
{
    [Table("Bi.DashboardResultado")]
    public partial class DashboardResultado
    {
        public DashboardResultado()
        {
            // All four child collections start empty, so a new result can take children before it
            // is saved.
            this.DashboardResultadoCampo = new HashSet<DashboardResultadoCampo>();
            this.DashboardResultadoFiltro = new HashSet<DashboardResultadoFiltro>();
            this.DashboardResultadoFormula = new HashSet<DashboardResultadoFormula>();
            this.DashboardResultadoJoin = new HashSet<DashboardResultadoJoin>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }

        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public short ModuloID { get; set; }
        public byte Tipo { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string Metodo { get; set; }
        public string SQL { get; set; }
        public Byte Retorno { get; set; }
        public bool MostrarDetalhes { get; set; }
        public string SQLDetalhe { get; set; }
        public byte RetornoDetalhe { get; set; }

        public virtual Modulo Modulo { get; set; }
        public virtual ICollection<DashboardResultadoCampo> DashboardResultadoCampo { get; set; }
        public virtual ICollection<DashboardResultadoFiltro> DashboardResultadoFiltro { get; set; }
        public virtual ICollection<DashboardResultadoFormula> DashboardResultadoFormula { get; set; }
        public virtual ICollection<DashboardResultadoJoin> DashboardResultadoJoin { get; set; }

        /// <summary>
        /// Gets the description that GenericEnum gives for the Tipo byte under ResultadoTipo.
        /// </summary>
        [NotMapped]
        public string TipoNome { get { return Enumerador.GenericEnum<ResultadoTipo>.GetDescription(Tipo); } }
        [NotMapped]
        public string Icon
        {
            // Starts from "area-chart"; only ResultadoTipo.Tabela, Widget and Indicador change it,
            // to "bars", "credit-card" and "circle-o-notch". Any other Tipo, including a value
            // outside the enum, keeps the default.
            get
            {
                string icon = "area-chart";

                if (Tipo == (byte)ResultadoTipo.Tabela)
                {
                    icon = "bars";
                }
                else if (Tipo == (byte)ResultadoTipo.Widget)
                {
                    icon = "credit-card";
                }
                else if (Tipo == (byte)ResultadoTipo.Indicador)
                {
                    icon = "circle-o-notch";
                }

                return icon;
            }
        }
    }
}
