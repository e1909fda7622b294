/*
 * Three equipment makers numbered 0 to 2, each carrying its display name in a Description
 * attribute.
 */
using System.ComponentModel;

namespace Enumerador.Fiscal
{
    public enum EquipamentoCFeFabricante
    {
        [Description("Gertec")]
        Gertec = 0,
        [Description("Elgin")]
        Elgin = 1,
        [Description("Tanca")]
	    Tanca = 2
    }
}
