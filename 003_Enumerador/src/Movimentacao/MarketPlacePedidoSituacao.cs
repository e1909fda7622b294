/*
 * Tracks a marketplace order through approval, integration, production, delivery, refusal and
 * cancellation, keeping for most states a second value that also marks it integrated.
 */
using System.ComponentModel;


namespace Enumerador.Movimentacao
{
    public enum MarketPlacePedidoSituacao : int
    {
        [Description("Pendente")]
        Pendente = 0,
        [Description("Aprovado")]
        Aprovado = 1,
        [Description("Integrado")]
        Integrado = 2,
        [Description("Integrado e Criado o Movimento")]
        Integrado_Criado_Movimento = 3,
        /// <summary>
        /// Each state with an integrated twin puts the twin one higher: Recusado 4 pairs with 5,
        /// SaiuParaEntrega 6 with 7, and Cancelado 8 with 9.
        /// </summary>
        [Description("Recusado")]
        Recusado = 4,
        [Description("Recusado e Integrado")]
        Recusado_Integrado = 5,
        [Description("Saiu para Entrega")]
        SaiuParaEntrega = 6,
        [Description("Saiu para Entrega e Integrado")]
        SaiuParaEntrega_Integrado = 7,
        [Description("Cancelado")]
        Cancelado = 8,
        [Description("Cancelado e Integrado")]
        Cancelado_Integrado = 9,
        [Description("Erros")]
        Erros = 10,

        /// <summary>
        /// The pairing resumes after Erros at 10, with 11/12, 13/14 and Pedido_Pronto 17/18, and
        /// Manual 15 and IntegradoComErros 16 in between.
        /// </summary>
        [Description("Em Produção")]
        EmProducao = 11,
        [Description("Em Produção e Integrado")]
        EmProducao_Integrado = 12,
        [Description("Entregue")]
        Entregue = 13,
        [Description("Entregue e Integrado")]
        Entregue_Integrado = 14,
        [Description("Manual")]
        Manual = 15,
        [Description("Integrado com erros")]
        IntegradoComErros = 16,
        [Description("Pedido Pronto")]
        Pedido_Pronto = 17,
        [Description("Pedido Pronto e Integrado")]
        Pedido_Pronto_Integrado = 18

    }
}
