namespace Infra.Resource
{
    /// <summary>
    /// SQL operator of a dashboard filter's condition (the numbers of Enumerador.Bi.TipoFiltro).
    /// </summary>
    public static class Condicao
    {
        public static string GetFiltroCondicao(byte tipoFiltro)
        {
            switch (tipoFiltro)
            {
                case 1: return "<>";
                case 2: return ">";
                case 3: return ">=";
                case 4: return "<";
                case 5: return "<=";
                case 6: return "IN";
                case 7: return "IS NULL";
                case 8: return "IS NOT NULL";
                default: return "=";
            }
        }
    }
}
