/*
 * Lists barrel states with Portuguese labels. Values 0 to 8 are explicit, so the listing order can
 * change without changing any member's number, and an unset barrel reads as Normal.
 */
using System.ComponentModel;

namespace Enumerador.Cervejaria
{
    public enum BarrilSituacao
    {
        [Description("Normal")]
        Normal = 0,
        [Description("Limpo")]
        Limpo = 1,
        [Description("Envasado")]
        Envasado = 2,
        [Description("Saida")]
        Saida = 3,
        [Description("Entregue")]
        Entregue = 4,
        [Description("Devolução")]
        Devolucao = 5,
        [Description("Retornado")]
        Retornado = 6,
        [Description("Destilação")]
        Destilacao = 7,
        [Description("Batimento")]
        Batimento = 8,
    }
}
