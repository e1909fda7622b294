using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// Chart of accounts the first-use wizard creates: none, the four-level manual one (PlanoConta1),
    /// any other value the second template (PlanoConta2).
    /// </summary>
    public enum PlanoContaTipoEnum
    {
        [Description("Nenhum")] Nenhum = 0,
        [Description("Manual 4 Níveis")] Manual4Niveis = 1,
    }
}
