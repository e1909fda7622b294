/*
 * Declares the placeholder tokens that each kind of e-mail template accepts, with one enum per
 * document kind and each token held in the member's Description attribute. Member values number
 * tokens only within their own enum. The same token can carry different values in different enums:
 * #Exibir Financeiro# is 9 in the Encomenda and Venda enums, 10 in Orcamento and 7 in
 * OrdemServico. A stored number must therefore be read back through the enum it was saved with. No
 * member is 0, so default(T) of any of these enums matches no token.
 */
using System.ComponentModel;

namespace Enumerador.Email
{
    /// <summary>
    /// Each member's Description is the placeholder token written in an e-mail template. The
    /// numeric values are unique, so a lookup by value selects a single member.
    /// </summary>
    public enum ModeloEmailTipoContaPagar
    {
        [Description("#Participante#")]
        Participante = 1,
        [Description("#Vencimento#")]
        Vencimento = 2,
        /// <summary>
        /// Uses value 10, apart from Vencimento, so the Description read back by value is
        /// "#Emissão#".
        /// </summary>
        [Description("#Emissão#")]
        Emissao = 10,
        /// <summary>
        /// Situacao follows Vencimento by value (2, then 3). Emissao's 10 places it after Acrescimo
        /// (9) in any value-ordered listing such as Enum.GetValues, even though it is declared
        /// third.
        /// </summary>
        [Description("#Situação#")]
        Situacao = 3,
        [Description("#Valor Pago#")]
        ValorPago = 4,
        [Description("#Saldo#")]
        Saldo = 5,
        /// <summary>
        /// The member is named Orcamento but its token is #Total#. Code that reads the Description
        /// gets #Total#, while code that uses the member name gets Orcamento.
        /// </summary>
        [Description("#Total#")]
        Orcamento = 6,
        [Description("#Valor#")]
        Valor = 7,
        [Description("#Desconto#")]
        Desconto = 8,
        [Description("#Acrescimo#")]
        Acrescimo = 9,
    }

    /// <summary>
    /// Same layout and values as ModeloEmailTipoContaPagar, including Emissao being 10. A value
    /// saved for one of the two enums reads back as the same member in the other.
    /// </summary>
    public enum ModeloEmailTipoContaReceber
    {
        [Description("#Participante#")]
        Participante = 1,
        [Description("#Vencimento#")]
        Vencimento = 2,
        /// <summary>
        /// Value 10, as in the payable enum, so a value-based lookup of the Description
        /// selects this token.
        /// </summary>
        [Description("#Emissão#")]
        Emissao = 10,
        [Description("#Situação#")]
        Situacao = 3,
        [Description("#Valor Pago#")]
        ValorPago = 4,
        [Description("#Saldo#")]
        Saldo = 5,
        /// <summary>
        /// As in the payable enum, the name Orcamento pairs with the token #Total#.
        /// </summary>
        [Description("#Total#")]
        Orcamento = 6,
        [Description("#Valor#")]
        Valor = 7,
        [Description("#Desconto#")]
        Desconto = 8,
        [Description("#Acrescimo#")]
        Acrescimo = 9,
    }

    /// <summary>
    /// Tokens here carry no accents (#Observacao#), whereas ModeloEmailTipoOrdemServico spells its
    /// token #Observação#. A template must use the spelling of the enum it is filled from.
    /// </summary>
    public enum ModeloEmailTipoContrato
    {
        [Description("#Numero#")]
        Numero = 1,
        [Description("#Inicio#")]
        Inicio = 2,
        [Description("#Fim#")]
        Fim = 3,
        [Description("#Responsavel#")]
        Responsavel = 4,
        [Description("#ContratoSituacao#")]
        ContratoSituacao = 5,
        [Description("#Pessoa#")]
        Pessoa = 6,
        [Description("#Observacao#")]
        Observacao = 7,
    }

    /// <summary>
    /// This enum has only three tokens. #Responsavel# is 3 here but 4 in the Contrato and Proposta
    /// enums, so the numbers do not line up across those enums.
    /// </summary>
    public enum ModeloEmailTipoCotacaoCompra
    {
        [Description("#Setor#")]
        Setor = 1,
        [Description("#Validade#")]
        Validade = 2,
        [Description("#Responsavel#")]
        Responsavel = 3,
    }

    /// <summary>
    /// Values run from 1 to 10 without gaps, and Anexar_Xml is last at 10.
    /// </summary>
    public enum ModeloEmailTipoDFe
    {
        [Description("#Participante#")]
        Participante = 1,
        [Description("#Emissão#")]
        Emissao = 2,
        [Description("#Situação#")]
        Situacao = 3,
        [Description("#Exibir Produtos#")]
        ExibirProdutos = 4,
        [Description("#Total#")]
        Total = 5,
        [Description("#Valor#")]
        Valor = 6,
        [Description("#Desconto#")]
        Desconto = 7,
        [Description("#Acrescimo#")]
        Acrescimo = 8,
        [Description("#Chave de Acesso#")]
        Chave_Acesso = 9,
        [Description("#Anexar XML#")]
        Anexar_Xml = 10,
    }

    /// <summary>
    /// ExibirFinanceiro uses value 9, apart from ExibirProdutos (4), so parsing or storing by
    /// value tells the two options apart.
    /// </summary>
    public enum ModeloEmailTipoEncomenda
    {
        [Description("#Participante#")]
        Participante = 1,
        [Description("#Emissão#")]
        Emissao = 2,
        [Description("#Situação#")]
        Situacao = 3,
        [Description("#Exibir Produtos#")]
        ExibirProdutos = 4,
        [Description("#Total#")]
        Total = 5,
        [Description("#Valor#")]
        Valor = 6,
        [Description("#Desconto#")]
        Desconto = 7,
        [Description("#Acrescimo#")]
        Acrescimo = 8,
        /// <summary>
        /// Distinct from ExibirProdutos (4), so a stored 9 resolves to this name only.
        /// </summary>
        [Description("#Exibir Financeiro#")]
        ExibirFinanceiro = 9,
    }

    public enum ModeloEmailTipoOrcamento
    {
        [Description("#Participante#")]
        Participante = 1,
        [Description("#Validade#")]
        Validade = 2,
        [Description("#Situação#")]
        Situacao = 3,
        [Description("#Exibir Produtos#")]
        ExibirProdutos = 4,
        [Description("#Total#")]
        Total = 5,
        [Description("#Valor#")]
        Valor = 6,
        [Description("#Desconto#")]
        Desconto = 7,
        [Description("#Acrescimo#")]
        Acrescimo = 8,
        /// <summary>
        /// Value 9 is skipped, so a stored 9 names no member here. Enum.IsDefined returns false for
        /// it, and ToString yields "9" instead of a name.
        /// </summary>
        [Description("#Exibir Financeiro#")]
        ExibirFinanceiro = 10,
    }

    public enum ModeloEmailTipoOrdemServico
    {
        [Description("#Participante#")]
        Participante = 1,
        [Description("#Emissão#")]
        Emissao = 2,
        [Description("#Situação#")]
        Situacao = 3,
        [Description("#Exibir Produtos#")]
        ExibirProdutos = 4,
        [Description("#Exibir Serviços#")]
        ExibirServicos = 5,
        [Description("#Exibir Objetos#")]
        ExibirObjetos = 6,
        [Description("#Exibir Financeiro#")]
        ExibirFinanceiro = 7,
        [Description("#Prioridade#")]
        Prioridade = 8,
        [Description("#Previsão Prazo#")]
        PrevisaoPrazo = 9,
        /// <summary>
        /// #Total# is 10 here, against 5 in the DFe, Encomenda, Orcamento, PedidoCompra and Venda
        /// enums. Values in this enum run from 1 to 17 without gaps.
        /// </summary>
        [Description("#Total#")]
        Total = 10,
        [Description("#Valor#")]
        Valor = 11,
        [Description("#Desconto#")]
        Desconto = 12,
        [Description("#Acrescimo#")]
        Acrescimo = 13,
        [Description("#Defeito Relatado#")]
        DefeitoRelatado = 14,
        /// <summary>
        /// This token is written with accents, unlike #Observacao# in the Contrato and Proposta
        /// enums.
        /// </summary>
        [Description("#Observação#")]
        Observacao = 15,
        [Description("#Total Itens/Pecas#")]
        TotalItensPecas = 16,
        [Description("#Total Servicos#")]
        TotalServicos = 17,
    }

    /// <summary>
    /// Values 1 to 8 carry the same tokens as ModeloEmailTipoVenda, including #SubTotal# at 6. From
    /// 9 on they differ: 9 is #Setor# here but #Exibir Financeiro# in the sale enum, and 10 to 12
    /// exist only here.
    /// </summary>
    public enum ModeloEmailTipoPedidoCompra
    {
        [Description("#Participante#")]
        Participante = 1,
        [Description("#Emissão#")]
        Emissao = 2,
        [Description("#Situação#")]
        Situacao = 3,
        [Description("#Exibir Produtos#")]
        ExibirProdutos = 4,
        [Description("#Total#")]
        Total = 5,
        [Description("#SubTotal#")]
        SubTotal = 6,
        [Description("#Desconto#")]
        Desconto = 7,
        [Description("#Acrescimo#")]
        Acrescimo = 8,
        [Description("#Setor#")]
        Setor = 9,
        [Description("#Nº#")]
        Numero = 10,
        [Description("#Solicitador#")]
        Solicitador = 11,
        [Description("#Aprovador#")]
        Aprovador = 12,
    }

    /// <summary>
    /// Names, values and tokens match ModeloEmailTipoContrato member for member. A stored value
    /// from 1 to 7 therefore means the same thing in both enums, including #ContratoSituacao# at 5.
    /// </summary>
    public enum ModeloEmailTipoProposta
    {
        [Description("#Numero#")]
        Numero = 1,
        [Description("#Inicio#")]
        Inicio = 2,
        [Description("#Fim#")]
        Fim = 3,
        [Description("#Responsavel#")]
        Responsavel = 4,
        [Description("#ContratoSituacao#")]
        ContratoSituacao = 5,
        [Description("#Pessoa#")]
        Pessoa = 6,
        [Description("#Observacao#")]
        Observacao = 7,
    }

    public enum ModeloEmailTipoVenda
    {
        [Description("#Participante#")]
        Participante = 1,
        [Description("#Emissão#")]
        Emissao = 2,
        [Description("#Situação#")]
        Situacao = 3,
        [Description("#Exibir Produtos#")]
        ExibirProdutos = 4,
        [Description("#Total#")]
        Total = 5,
        [Description("#SubTotal#")]
        SubTotal = 6,
        [Description("#Desconto#")]
        Desconto = 7,
        [Description("#Acrescimo#")]
        Acrescimo = 8,
        [Description("#Exibir Financeiro#")]
        ExibirFinanceiro = 9,
    }
}
