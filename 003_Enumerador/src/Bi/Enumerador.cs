/*
 * Lists the option sets for the BI area: result kinds, how conditions combine, integer widths and
 * widget content. Each member carries a Portuguese display text in a Description attribute from
 * System.ComponentModel, plus an explicit number that keeps its value fixed if members are
 * reordered.
 */
using System;
using System.ComponentModel;

namespace Enumerador.Bi
{
    public enum ResultadoTipo
    {
        [Description("Gráfico")]
        Grafico = 0,
        [Description("Widget")]
        Widget = 1,
        [Description("Tabela")]
        Tabela = 2,
        [Description("Indicador")]
        Indicador = 3,
        [Description("Cartão")]
        Cartao = 4,
        [Description("Pivot")]
        Pivot = 5,
        [Description("Relatório")]
        Relatorio = 6,
        [Description("Texto")]
        Texto = 7,
        [Description("Imagem")]
        Imagem = 8,
        [Description("Lista")]
        ListBox = 9,
    }

    public enum TipoCondicao
    {
        [Description("E")]
        E = 0,
        [Description("Ou")]
        Ou = 1,
    }

    public enum TipoNumerico
    {
        [Description("Long")]
        Long = 0,
        [Description("Int")]
        Int = 1,
        [Description("Short")]
        Short = 2,
        [Description("Byte")]
        Byte = 3,
    }

    public enum WidgetTipo
    {
        [Description("Texto")]
        Texto = 0,
        [Description("Campo")]
        Campo = 1,
        /// <summary>
        /// Nenhum is 2 rather than 0, so an unset WidgetTipo, whose default is 0, reads as Texto.
        /// </summary>
        [Description("Nenhum")]
        Nenhum = 2,
    }
}
