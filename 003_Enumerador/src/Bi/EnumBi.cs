using System.ComponentModel;

namespace Enumerador.Bi
{
    /// <summary>
    /// Values the ready-made dashboard templates (DashboardRepository) write into the items they
    /// create: chart kinds, icon sides and layout counts.
    /// </summary>
    public static class EnumBi
    {
        /// <summary>Chart kind fixed by a template (DashboardTabItem.DashboardGraficoTipo).</summary>
        public enum DashboardGraficoTipoFixo
        {
            [Description("Linha")] Linha = 0,
            [Description("Coluna")] Coluna = 1,
            [Description("Barra Horizontal")] BarHorizontal = 2,
            [Description("Torta")] Torta = 3,
            [Description("Barra Mínima")] MinimalBar = 4,
        }

        /// <summary>Side of a widget title's icon.</summary>
        public enum DashboardTabItemIconePosicao
        {
            [Description("Esquerda")] Esquerda = 0,
            [Description("Direita")] Direita = 1,
        }

        /// <summary>Number of records a limited item shows.</summary>
        public enum LimitaQuantidade
        {
            [Description("10")] Dez = 10,
        }

        /// <summary>Rows an item takes in the tab's grid.</summary>
        public enum Linhas
        {
            [Description("1")] Uma = 1,
        }

        /// <summary>Columns an item takes in the tab's grid.</summary>
        public enum Colunas
        {
            [Description("1")] Uma = 1,
        }
    }
}
