/*
 * Lists cancellation reasons keyed by fixed numeric codes, and a status set for reconciliation.
 * The codes are sparse, from 402 to 817, so each value is set explicitly and none is 0. Member
 * names keep the label's words, accents included, joined by underscores.
 */
using System.ComponentModel;

namespace Enumerador.Conciliador
{
    public enum IfoodConciliacaoCancelamento
    {
        [Description("O pedido está errado ou incompleto")]
        O_pedido_está_errado_ou_incompleto = 402,
        [Description("O pedido foi acidental")]
        O_pedido_foi_acidental = 406,
        [Description("O pedido não foi entregue")]
        O_pedido_não_foi_entregue = 410,
        [Description("O pedido veio com todos os itens errados")]
        O_pedido_veio_com_todos_os_itens_errados = 412,
        [Description("Pedido impróprio para consumo/uso")]
        Pedido_impróprio_para_consumo_uso = 414,
        [Description("O tempo de entrega é muito alto")]
        O_tempo_de_entrega_é_muito_alto = 415,
        [Description("Pedido cancelado por atraso com alerta para loja")]
        Pedido_cancelado_por_atraso_com_alerta_para_loja = 416,
        [Description("O pedido veio revirado/violado")]
        O_pedido_veio_revirado_violado = 417,
        [Description("Parte do item ou integrante de um grupo não foi enviado")]
        Parte_do_item_ou_integrante_de_um_grupo_não_foi_enviado = 419,
        [Description("Suspeita de golpe ou trote")]
        Suspeita_de_golpe_ou_trote = 507,
        [Description("O pedido não cabe na bag")]
        O_pedido_não_cabe_na_bag = 616,
        [Description("Item indisponível")]
        Item_indisponível = 803,
        /// <summary>
        /// This member repeats the label of Suspeita_de_golpe_ou_trote under code 808 instead of
        /// 507, so looking up a member by its Description text cannot tell the two apart.
        /// </summary>
        [Description("Suspeita de golpe ou trote")]
        Suspeita_de_golpe_ou_trote2 = 808,
        [Description("O cliente cancelou o pedido pelo restaurante")]
        O_cliente_cancelou_o_pedido_pelo_restaurante = 817,
    }

    public enum IfoodConciliacaoSituacao
    {
        /// <summary>
        /// Pendente is 0, so an unset status reads as pending.
        /// </summary>
        [Description("Pendente")]
        Pendente = 0,
        [Description("EmAndamento")]
        EmAndamento = 1,
        [Description("Sucesso")]
        Sucesso = 2,
        [Description("Erro")]
        Erro = 3,
    }
}
