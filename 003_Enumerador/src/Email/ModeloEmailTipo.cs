/*
 * Lists email template kinds with sparse explicit values grouped by region: financial 40 and 41,
 * commercial 43 to 55, and fiscal 130. No member is 0, so a default value names no template, and
 * gaps such as 42 and 44 are unassigned.
 */
using System.ComponentModel;

namespace Enumerador.Email
{
    public enum ModeloEmailTipo
    {
        #region Financeiro
        [Description("Contas a Receber")]
        Contas_a_Receber = 40,
        [Description("Contas a Pagar")]
        Contas_a_Pagar = 41,
        #endregion Financeiro

        #region Comercial
        [Description("Contrato")]
        Contrato = 43,
        [Description("Proposta")]
        Proposta = 45,
        [Description("Venda")]
        Venda = 50,
        [Description("Orçamento")]
        Orcamento = 51,
        [Description("Encomenda")]
        Encomenda = 52,
        [Description("Ordem de Serviço")]
        OrdemServico = 53,
        [Description("Pedido de Compra")]
        PedidoCompra = 54,
        [Description("Cotação de Compra")]
        CotacaoCompra = 55,
        #endregion Comercial

        #region FiscalDocumento
        [Description("DF-e")]
        DFe = 130,
        #endregion FiscalDocumento
    }
}
