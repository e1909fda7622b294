/*
 * Groups CRM option sets for workflows, integrations, survey questions, priority time units,
 * check-in requirements, route status and document sub-models. Each enum pairs explicit integer
 * values with a Portuguese label in a Description attribute, so the number and the label can
 * change independently. The enums share no state or methods; they are plain value sets.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Enumerador.CRM
{
    #region FluxoTrabalho

    public enum FluxoTrabalhoLigacaoEscolha
    {
        [Description("Definido")]
        Definido = 0,
        [Description("Escolher")]
        Escolher = 1,
        /// <summary>
        /// Nenhum jumps to 10 and leaves 2 to 9 unnamed, so a zero default means Definido, not
        /// Nenhum.
        /// </summary>
        [Description("Nenhum")]
        Nenhum = 10,
    }

    public enum FluxoTrabalhoVisivelPara
    {
        [Description("Particular")]
        Particular = 0,
        [Description("Público")]
        Publico = 1,
    }

    #endregion FluxoTrabalho

    #region Integracao

    public enum IntegracaoOrdemServicoTipo
    {
        [Description("Individual")]
        Individual = 0,
        [Description("Equipe")]
        Equipe = 1,
    }

    /// <summary>
    /// Another IntegracaoTipo exists in Enumerador.Configuracao with different members, so code
    /// that imports both namespaces has to qualify the name.
    /// </summary>
    public enum IntegracaoTipo
    {
        [Description("Nenhum")]
        Nenhum = 0,
        [Description("Encomenda")]
        Encomenda = 1,
        [Description("Orçamento")]
        Orcamento = 2,
        [Description("Orçamento O.S")]
        OrcamentoOS = 3,
        [Description("Ordem de Serviço")]
        OrdemServico = 4,
        [Description("Venda")]
        Venda = 5,
        [Description("Proposta")]
        Proposta = 6,
        [Description("Contrato")]
        Contrato = 7,
    }

    #endregion Integracao

    #region Pergunta

    public enum PerguntaTipo
    {
        /// <summary>
        /// Member names use underscores where the label has spaces or punctuation, e.g.
        /// Escolha_Unica_com_opcao_Outro_a for "Escolha única com opção 'Outro/a'"; the label, not
        /// the name, holds the accents.
        /// </summary>
        [Description("Multipla Escolha")]
        Multipla_Escolha = 0,
        [Description("Aberta")]
        Aberta = 1,
        [Description("Dicotômicas")]
        Dicotomicas = 2,
        [Description("Seleção Simples")]
        Selecao_Simples = 3,
        [Description("Escolha única com opção 'Outro/a'")]
        Escolha_Unica_com_opcao_Outro_a = 4,
        [Description("Seleção de data")]
        Selecao_de_data = 5,
        [Description("Seleção período de data")]
        Selecao_Periodo_de_data = 6,
        [Description("Seleção de horário")]
        Selecao_de_horario = 7,
        [Description("Seleção período de horário")]
        Selecao_Periodo_de_horario = 8,
        [Description("Seleção de valor monetário")]
        Selecao_de_ValorMonetario = 9,
        [Description("Seleção de Número")]
        Selecao_de_Numero = 10,
    }

    #endregion Pergunta

    public enum PrioridadesTipo
    {
        /// <summary>
        /// Units run from largest to smallest, with Anos = 0 down to Minutos = 4.
        /// </summary>
        [Description("Anos")]
        Anos = 0,
        [Description("Meses")]
        Meses = 1,
        [Description("Dias")]
        Dias = 2,
        [Description("Horas")]
        Horas = 3,
        [Description("Minutos")]
        Minutos = 4,
    }

    public enum ProcessoRequisito
    {
        [Description("Nenhum")]
        Nenhum = 0,

        [Description("Fazer CheckIn")]
        Fazer_CheckIn = 1,

        [Description("Fazer CheckIn/CheckOut")]
        Fazer_CheckIn_CheckOut = 2,

        [Description("Fazer CheckIn/CheckOut com localização")]
        Fazer_CheckIn_CheckOut_com_localizacao = 3,

        /// <summary>
        /// Numeric order does not track how much is required: check-out alone is 4, after the
        /// combined check-in/check-out value 3, and the signature variant comes last at 5.
        /// </summary>
        [Description("Fazer CheckOut")]
        Fazer_CheckOut = 4,

        [Description("Fazer CheckIn/CheckOut com assinatura")]
        Fazer_CheckIn_CheckOut_com_assinatura = 5,
    }

    public enum RotaMapeamentoSituacao
    {
        [Description("Em Curso")]
        EmCurso = 0,
        [Description("Encerrada")]
        Encerrada = 1,
    }

    /// <summary>
    /// SubModeloDocumentoModelo, Por and Tipo each number from 0, so their values overlap and
    /// cannot be told apart by number alone.
    /// </summary>
    public enum SubModeloDocumentoModelo
    {
        [Description("Pizza")]
        Pizza = 0,
        [Description("Barra")]
        Barra = 1,
    }

    public enum SubModeloDocumentoPor
    {
        [Description("Tarefa")]
        Tarefa = 0,
        [Description("Questionário")]
        Questionario = 1,
        [Description("Check-List")]
        CheckList = 2,
    }

    public enum SubModeloDocumentoTipo
    {
        [Description("Formulário")]
        Formulario = 0,
        [Description("Tabela")]
        Tabela = 1,
        [Description("Gráfico")]
        Grafico = 2,
        [Description("Resultado")]
        Resultado = 3,
    }
}
