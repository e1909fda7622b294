/*
 * Entity mapped to Bi.DashboardGrafico, holding a chart entry: a name, two method strings, a Tipo
 * byte, three boolean flags and an icon file name. The unstored IconNome property combines Icon
 * and Tipo into a relative icon path.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    [Table("Bi.DashboardGrafico")]
    public partial class DashboardGrafico
    {

        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public string Nome { get; set; }
        public string Metodo { get; set; }
        public string MetodoObjeto { get; set; }
        public byte Tipo { get; set; }
        public bool TemCategoria { get; set; }
        public bool TemSubCategoria { get; set; }
        public bool TemDoisValores { get; set; }
        public string Icon { get; set; }

        [NotMapped]
        public string IconNome
        {
            // An empty or null Icon gives "LineCharts/Line chart.svg" whatever Tipo is. Otherwise
            // Tipo 0, 1, 2, 4 and 6 each pick a folder; for example Tipo 2 with Icon "x.svg" gives
            // "ColumnCharts/x.svg". Any other Tipo, such as 3 or 5, keeps the empty string.
            get {
				string icone = "";
                if (string.IsNullOrEmpty(Icon))
                {
                    icone = "LineCharts/Line chart.svg";
                }
                else
                {
                    if (Tipo == 0)
                    {
                        icone = "3D/" + Icon;
                    }
                    else if (Tipo == 1)
                    {
                        icone = "AreaCharts/" + Icon;
                    }
                    else if (Tipo == 2)
                    {
                        icone = "ColumnCharts/" + Icon;
                    }
                    else if (Tipo == 4)
                    {
                        icone = "LineCharts/" + Icon;
                    }
                    else if (Tipo == 6)
                    {
                        icone = "PieCharts/" + Icon;
                    }
                }
				return icone;
            }
        }
    }
}
