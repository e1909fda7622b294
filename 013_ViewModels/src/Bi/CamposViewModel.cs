using System.Collections.Generic;

namespace ViewModels.Bi
{
    /// <summary>
    /// A column of a dashboard table or pivot as the grid shows it: its SQL field, caption, format and
    /// aggregation, and for a calculated column its formula and the fields it is computed from.
    /// </summary>
    public class CamposViewModel
    {
        public CamposViewModel()
        {
            CalculavelFilhos = new List<string>();
        }

        public long CampoID { get; set; }
        public string Nome { get; set; }
        public string FieldName { get; set; }
        public string Display { get; set; }
        public byte Tipo { get; set; }
        public byte Formato { get; set; }
        public byte Agregar { get; set; }
        public string Agregado { get; set; }
        public string CampoAssociado { get; set; }
        public string CellClass { get; set; }
        public string CellTemplate { get; set; }
        public bool Calculavel { get; set; }
        public string CalculavelFormula { get; set; }
        public List<string> CalculavelFilhos { get; set; }
    }
}
