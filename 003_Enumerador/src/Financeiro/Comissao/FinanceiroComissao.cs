/*
 * Defines the fixed value sets for commission settings: how a commission is calculated, how a
 * closing is grouped, the closing's own status and financial status, which item types it covers,
 * and how it is split among a team. Every member carries a System.ComponentModel Description
 * attribute whose Portuguese text can be read back through reflection as a display label. Every
 * member also has an explicit number, so the numeric values do not depend on declaration order.
 */
using System.ComponentModel;

namespace Enumerador.Financeiro.Comissao
{
    public enum ComissaoCalculo
    {
        [Description("Valor Total")]
        ValorTotal = 0,

        [Description("Quantidade Finalizada")]
        QuantidadeFinalizada = 1
    }

    public enum ComissaoFechamentoPor
    {
        [Description("Normal")]
        Normal = 0,

        [Description("Processo")]
        Processo = 1,

        [Description("Serviços produtivos")]
        ServicosProdutivos = 2
    }

    public enum ComissaoFechamentoSituacao
    {
        [Description("Pendente")]
        Pendente = 0,

        [Description("Encerrado")]
        Encerrado = 1,

        [Description("Gerado Financeiro")]
        GeradoFinanceiro = 2,

        [Description("Cancelado")]
        Cancelado = 3
    }

    public enum ComissaoFechamentoSituacaoFinanceiro
    {
        [Description("Aberto")]
        Aberto = 0,

        [Description("Baixas Parciais")]
        BaixasParciais = 1,

        [Description("Pagas")]
        Pagas = 2
    }

    public enum ComissaoFechamentoTipo
    {
        [Description("Venda")]
        Venda = 0,

        [Description("Ordem de Serviço")]
        OrdemServico = 1,

        [Description("Contrato")]
        Contrato = 2,

        [Description("Financeiro")]
        Financeiro = 3,

        [Description("Todos")]
        Todos = 4,

        [Description("Conta")]
        Conta = 5
    }

    public enum ComissaoItemTipo
    {
        [Description("Venda")]
        Venda = 0,

        [Description("Ordem de Serviço")]
        OrdemServico = 1
    }

    public enum ComissaoOrdemServicoTipo
    {
        [Description("Padrão")]
        Padrao = 0,

        [Description("Processo")]
        Processo = 1
    }

    public enum ComissaoRatear
    {
        [Description("Dividir entre a  equipe")]
        DividirEntreEquipe = 0,

        [Description("Valor pra cada")]
        ValorPraCada = 1
    }

    public enum ComissaoRateioTipo
    {
        [Description("Individual")]
        Individual = 0,

        [Description("Equipe")]
        Equipe = 1
    }

    public enum ComissaoTipo
    {
        [Description("Geral")]
        Geral = 0,

        [Description("Específico")]
        Especifico = 1
    }
}
