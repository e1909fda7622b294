/*
 * Lists the display formats a dashboard table column can take, numbered without gaps from 0 to 8,
 * each with a Description holding the label shown for it.
 */
using System.ComponentModel;

namespace Enumerador.Bi
{
    /// <summary>Display format of a dashboard table column (DashboardTabItemCampo.Formato).</summary>
    public enum FormatacaoCampo
    {
        [Description("Texto")] Texto = 0,
        [Description("Moeda")] Moeda = 1,
        [Description("Porcentagem")] Porcentagem = 2,
        /// <summary>
        /// The last six labels name date forms, from a full date and time down to the year alone.
        /// </summary>
        [Description("Data e Hora")] DataHora = 3,
        [Description("Data por Extenso")] DataPorExtenso = 4,
        [Description("Dia")] Dia = 5,
        [Description("Mês")] Mes = 6,
        [Description("Mês/Ano")] MesAno = 7,
        [Description("Ano")] CampoAno = 8,
    }
}
