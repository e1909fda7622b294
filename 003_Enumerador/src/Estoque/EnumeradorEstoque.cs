/*
 * Declares the stock-module state and type codes as enums, with the display label in each member's
 * Description attribute, often with accents. Each enum starts at 0, so an unset field of any of
 * them reads as its first declared member, for example Aberto or Pendente. Labels repeat across
 * enums under different numbers, so a stored value must stay with the enum it was saved from.
 */
using System.ComponentModel;

namespace Enumerador.Estoque
{
    public enum AcertoAjusteSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Finalizado")]
        Finalizado = 1,
        [Description("Cancelado")]
        Cancelado = 2
    }

    public enum AtualizaEstoqueTipo
    {
        [Description("Movimento")]
        Movimento = 0,
        /// <summary>
        /// This label is spelled Troca/Devolucao without accents, unlike the Troca/Devolução labels
        /// in EstoqueMovimentacaoTipo and EstoqueTipo.
        /// </summary>
        [Description("Troca/Devolucao")]
        TrocaDevolucao = 1,
        [Description("Ordem Produção")]
        OrdemProducao = 2,
    }

    public enum BalancoItemSituacao
    {
        /// <summary>
        /// The member name and its label are both lower-case "ok". Enum.Parse without ignoreCase
        /// accepts "ok" but rejects "Ok".
        /// </summary>
        [Description("ok")]
        ok = 0,
        [Description("Contagem Diferente")]
        ContagemDiferente = 1
    }

    public enum BalancoSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        /// <summary>
        /// Value order is not a progression here. Excluido is 1 and Concluido is 8, so a test such
        /// as situacao &gt;= Finalizado takes in every state from 2 to 8 but leaves out Excluido.
        /// </summary>
        [Description("Excluido")]
        Excluido = 1,
        [Description("Finalizado")]
        Finalizado = 2,
        [Description("Em Processamento")]
        EmProcessamento = 3,
        [Description("Zerado Estoque e Aguardando Processamento")]
        ZeradoEstoqueeAguardandoProcessamento = 4,
        [Description("Baixa Estoque e Aguardando Processamento")]
        BaixaEstoqueeAguardandoProcessamento = 5,
        [Description("Aguardando Processamento")]
        AguardandoProcessamento = 6,
        [Description("Processado")]
        Processado = 7,
        [Description("Concluído")]
        Concluido = 8,
    }

    public enum ContagemSituacao
    {
        [Description("Pendente")]
        Pendente = 0,
        /// <summary>
        /// The member name contains an accented letter, ComDivergências, so source code and
        /// Enum.Parse input must spell it exactly that way.
        /// </summary>
        [Description("Com Divergëncias")]
        ComDivergências = 1,
        [Description("Associado")]
        Associado = 2,
        [Description("Excluído")]
        Excluido = 3
    }

    public enum ContagemTipo
    {
        [Description("EAN")]
        EAN = 0,
        [Description("Código")]
        Codigo = 1
    }

    public enum CotacaoCompraSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Aprovado")]
        Aprovado = 1,
        [Description("Rejeitado")]
        Rejeitado = 2,
        [Description("Cancelado")]
        Cancelado = 3,
        [Description("Finalizado")]
        Finalizado = 4,
        [Description("Iniciado")]
        Iniciado = 5,
        [Description("Enviado")]
        Enviado = 6,
    }

    public enum CotacaoCompraTipo
    {
        [Description("Própria Empresa")]
        PropriaEmpresa = 0,
        [Description("Fornecedor")]
        Fornecedor = 1,
        [Description("Estoque")]
        Estoque = 2,
    }

    public enum EstoqueBaixaTipo
    {
        [Description("Padrão (Setor de saida do produto principal)")]
        Padrao = 0,
        [Description("Composição (Setor de saida dos itens da composição)")]
        Composicao = 1,
        [Description("Ambientação de Impressão")]
        AmbientacaoImpressao = 2,
    }

    /// <summary>
    /// Shares labels with EstoqueTipo under other numbers. Compra is 0 here and 3 there, and
    /// Balanco is 1 here and 0 there, while Venda is 4 in both. Casting a value from one enum to
    /// the other therefore changes its meaning.
    /// </summary>
    public enum EstoqueMovimentacaoTipo
    {
        [Description("Compra")]
        Compra = 0,
        [Description("Balanço")]
        Balanco = 1,
        [Description("Acerto/Ajuste")]
        AcertoAjuste = 2,
        [Description("Transferência de Estoque")]
        TransferenciaEstoque = 3,
        [Description("Venda")]
        Venda = 4,
        [Description("Encomenda")]
        Encomenda = 5,
        [Description("Comanda")]
        Comanda = 6,
        [Description("Mesa")]
        Mesa = 7,
        [Description("Ordem de Produção")]
        OrdemProducao = 8,
        [Description("Coletagem")]
        Coletagem = 9,
        [Description("Troca/Devolução")]
        TrocaDevolucao = 10,
    }

    public enum EstoqueSituacao
    {
        [Description("Normal")]
        Normal = 0,
        [Description("Cancelado")]
        Cancelado = 1,
        [Description("Reservado")]
        Reservado = 2,
        [Description("Estornado")]
        Estornado = 3,
        [Description("Virtual")]
        Virtual = 4,
        [Description("Contábil/Fiscal")]
        ContabilFiscal = 5,
    }

    public enum EstoqueTipo
    {
        [Description("Balanço")]
        Balanco = 0,
        [Description("Acerto/Ajuste de Estoque")]
        AcertoAjusteEstoque = 1,
        [Description("Transferência de Estoque")]
        TransferenciaEstoque = 2,
        [Description("Compra")]
        Compra = 3,
        [Description("Venda")]
        Venda = 4,
        [Description("Troca/Devolução")]
        TrocaDevolucao = 5,
        [Description("Ordem de Produção")]
        OrdemProducao = 6,
        [Description("Coletagem")]
        Coletagem = 7,
    }

    /// <summary>
    /// Members run by interval length, from Diario at 0 to Anual at 6, so the numeric value grows
    /// with the period.
    /// </summary>
    public enum InventarioTipo
    {
        [Description("Diário")]
        Diario = 0,
        [Description("Semanal")]
        Semanal = 1,
        [Description("Quinzenal")]
        Quinzenal = 2,
        [Description("Mensal")]
        Mensal = 3,
        [Description("Trimestral")]
        Trimestral = 4,
        [Description("Semestral")]
        Semestral = 5,
        [Description("Anual")]
        Anual = 6
    }

    /// <summary>
    /// Same names and values as SolicitacaoCompraSituacao, from 0 to 4. CotacaoCompraSituacao
    /// agrees on 0 to 3, but its 4 is Finalizado rather than Utilizado.
    /// </summary>
    public enum PedidoCompraSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Aprovado")]
        Aprovado = 1,
        [Description("Rejeitado")]
        Rejeitado = 2,
        [Description("Cancelado")]
        Cancelado = 3,
        [Description("Utilizado")]
        Utilizado = 4,
    }

    public enum SolicitacaoCompraSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Aprovado")]
        Aprovado = 1,
        [Description("Rejeitado")]
        Rejeitado = 2,
        [Description("Cancelado")]
        Cancelado = 3,
        [Description("Utilizado")]
        Utilizado = 4,
    }

    /// <summary>
    /// Autorizado is 4 for an item but 1 in TransferenciaEstoqueSituacao, and 2 to 3 mean partial
    /// and full delivery here. Item and transfer states cannot be mapped onto each other by value.
    /// </summary>
    public enum TransferenciaEstoqueItemSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Não Autorizado")]
        NaoAutorizado = 1,
        [Description("Entregue Parcial")]
        EntregueParcial = 2,
        [Description("Entregue Total")]
        EntregueTotal = 3,
        [Description("Autorizado")]
        Autorizado = 4,
    }

    public enum TransferenciaEstoqueSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Autorizado")]
        Autorizado = 1,
        [Description("Cancelado")]
        Cancelado = 2,
        [Description("Saiu para entrega")]
        SaiuParaEntrega = 3,
        [Description("Entregue")]
        Entregue = 4,
        /// <summary>
        /// EmSeparacao is 5, after Entregue at 4, so value order does not follow the sequence that
        /// the labels describe.
        /// </summary>
        [Description("Em Separação")]
        EmSeparacao = 5,
        [Description("Excluído")]
        Excluido = 6,
    }
}
