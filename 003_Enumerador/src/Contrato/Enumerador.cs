/*
 * Lists contract addendum kinds, contract statuses and contract types with Portuguese labels.
 * ContratoSituacaoTipo and ContratoTipo start at 1, so 0, their default, is not a named member.
 */
using System.ComponentModel;

namespace Enumerador.Contrato
{
    public enum ContratoAditivoTipo
    {
        [Description("Provento")]
        Provento = 0,
        [Description("Desconto")]
        Desconto = 1,
    }

    public enum ContratoSituacaoTipo
    {
        [Description("Novo")]
        Novo = 1,
        [Description("Renovação")]
        Renovacao = 2,
        [Description("Cancelado")]
        Cancelado = 3,
        [Description("Rescindido")]
        Rescindido = 4,
        [Description("Suspenso")]
        Suspenso = 5,
        [Description("Outros")]
        Outros = 6,
    }

    public enum ContratoTipo
    {
        [Description("Novo Contrato")]
        NovoContrato = 1,
        [Description("Renovado")]
        Renovar = 2,
        [Description("Excluído")]
        Excluido = 3,
        /// <summary>
        /// Cancelado is 4 here but 3 in ContratoSituacaoTipo, so casting by number between the two
        /// enums changes meaning.
        /// </summary>
        [Description("Cancelado")]
        Cancelado = 4,
        [Description("Proposta")]
        Proposta = 5,
    }
}
