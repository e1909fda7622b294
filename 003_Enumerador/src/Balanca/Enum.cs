/*
 * Declares the ModeloBalanca and SerialParity enums; every member carries a DescriptionAttribute
 * whose text is its own identifier, so GenericEnum<T> lists show the names unchanged.
 */
using System.ComponentModel;

namespace Enumerador.Balanca
{
    /// <summary>
    /// Nenhum is first, so it takes 0 and is the value of an unset ModeloBalanca field; models
    /// added at the end keep the existing numbers.
    /// </summary>
    public enum ModeloBalanca
    {
        [Description("Nenhum")]
        Nenhum,
        [Description("Filizola")]
        Filizola,
        [Description("Toledo")]
        Toledo,
        [Description("Toledo2090")]
        Toledo2090,
        [Description("Toledo2180")]
        Toledo2180,
        [Description("Urano")]
        Urano,
        [Description("LucasTec")]
        LucasTec,
        [Description("Magna")]
        Magna,
        [Description("Digitron")]
        Digitron,
        [Description("Magellan")]
        Magellan,
        [Description("UranoPOP")]
        UranoPOP,
        [Description("Lider")]
        Lider,
        [Description("Rinnert")]
        Rinnert,
        [Description("Muller")]
        Muller,
        [Description("Saturno")]
        Saturno,
        [Description("AFTS")]
        AFTS,
        [Description("Generica")]
        Generica,
        [Description("Libratek")]
        Libratek
    }

    public enum SerialParity
    {
        [Description("None")]
        None,
        [Description("Odd")]
        Odd,
        [Description("Even")]
        Even,
        [Description("Mark")]
        Mark,
        [Description("Space")]
        Space
    }
}
