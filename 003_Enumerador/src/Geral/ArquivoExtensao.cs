using System.ComponentModel;

namespace Enumerador.Geral
{
    /// <summary>
    /// File kinds numbered 0 to 4, each with Description text. Imagem at 0 is the default value.
    /// </summary>
    public enum ArquivoExtensao
    {
        [Description("Imagem")]
        Imagem = 0,

        [Description("TXT")]
        TXT = 1,

        [Description("Word")]
        Word = 2,

        [Description("Excel")]
        Excel = 3,

        [Description("PDF")]
        PDF = 4
    }
}
