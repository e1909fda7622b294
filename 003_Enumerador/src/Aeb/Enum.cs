/*
 * Declares six enums whose members each carry a DescriptionAttribute, which GenericEnum<T> reads
 * to turn a stored number into display text and to build combo box lists.
 */
using System.ComponentModel;

namespace Enumerador.Aeb
{
    public enum TipoAtendimento
    {
        [Description("Mesa")]
        Mesa,
        [Description("Comanda")]
        Comanda,
    }

    /// <summary>
    /// Members take the implicit values 0 to 6 in declared order, so a member inserted anywhere but
    /// the end shifts the numbers of those after it; for example GetDescription(4) yields
    /// "Excluído", with the accent that the member name lacks.
    /// </summary>
    public enum PedidoSituacao
    {
        [Description("Aberta")]
        Aberta,
        [Description("Encerrada")]
        Encerrada,
        [Description("Cancelada")]
        Cancelada,
        [Description("Estornada")]
        Estornada,
        [Description("Excluído")]
        Excluido,
        [Description("Agrupar")]
        Agrupar,
        [Description("Bloqueado")]
        Bloqueado,
    }

    public enum PedidoHistoricoTipo
    {
        [Description("Bloqueio")]
        Bloqueio,
        [Description("Desbloqueio")]
        Desbloqueio
    }

    public enum PedidoItemStatus
    {
        [Description("Normal")]
        Normal,
        [Description("Excluido")]
        Excluido,
        [Description("Transferido")]
        Transferido,
    }

    public enum PedidoItemOrigem
    {
        [Description("PDV Desktop")]
        PDV_Desktop,
        [Description("PDV Mobile")]
        PDV_Mobile,
        [Description("Cardápio Digital")]
        CardapioDigital
    }

    public enum PedidoItemTransferenciaTipo
    {
        [Description("Origem")]
        Origem,
        [Description("Destino")]
        Destino
    }
}
