/*
 * Defines the enumerations for products, delivery manifests, service regions, promotion rules,
 * label sizes, card terminal transactions, exchanges, shelf life and sales. Each member has an
 * integer value, and every member outside SitefTipoPagamento carries a System.ComponentModel
 * Description attribute that holds its display text; that text is read by reflection, not by
 * ToString. All the types except RegraPromocaoTipo give their values explicitly, so reordering
 * their members changes nothing. Changing a number does change what any integer converted to that
 * enum will mean.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
    /// <summary>
    /// Values run from 1 to 21 with no gaps. The default value 0 therefore names no member, and
    /// Enum.IsDefined(typeof(ProdutoTipo), 0) is false.
    /// </summary>
    public enum ProdutoTipo
    {
        [Description("Normal")] Normal = 1,
        [Description("Lote")] Lote = 2,
        [Description("Grade")] Grade = 3,
        [Description("Insumo")] Insumo = 4,
        [Description("Composição")] Composicao = 5,
        [Description("Kit")] Kit = 6,
        [Description("Montagem")] Montagem = 7,
        [Description("Produção")] Producao = 8,
        [Description("Beneficiamento")] Beneficiamento = 9,
        [Description("Imobilizado")] Imobilizado = 10,
        [Description("Consumo")] Consumo = 11,
        [Description("Serviço")] Servico = 12,
        [Description("Extra")] Extra = 13,
        [Description("Revenda")] Revenda = 14,
        [Description("Embalagem")] Embalagem = 15,
        [Description("Serviço Composto")] ServicoComposto = 16,
        [Description("Serviço Prestado")] ServicoPrestado = 17,
        [Description("Serviço de Uso e Consumo")] ServicoUsoConsumo = 18,
        [Description("Devolução")] Devolucao = 19,
        [Description("Sorteio/Brinde")] SorteioBrinde = 20,
        [Description("Armamento")] Armamento = 21,
    }

    /// <summary>
    /// Normal is 0, so a newly created item has this status before anything is assigned.
    /// </summary>
    public enum RomaneioItemStatus
    {
        [Description("Normal")] Normal = 0,
        [Description("Entregue")] Entregue = 1,
        [Description("Contagem Errada")] ContagemErrada = 2,
        [Description("Cancelou")] Cancelou = 3,
        [Description("Não Entregue")] NaoEntregue = 4,
    }

    /// <summary>
    /// Aberto is 0, so an unset manifest reads as open.
    /// </summary>
    public enum RomaneioSituacao
    {
        [Description("Aberto")] Aberto = 0,
        [Description("Saiu para Entrega")] SaiuParaEntrega = 1,
        [Description("Conferido")] Conferido = 2,
        [Description("Retornado")] Retornado = 3,
        [Description("Cancelado")] Cancelado = 4,
    }

    public enum RegiaoAtendimentoTipo
    {
        [Description("SolvoLix")] SolvoLix = 0,
        [Description("Call Center")] CallCenter = 1,
        [Description("Área")] Area = 2,
    }

    /// <summary>
    /// Enum com os diferentes modos de comportamento para 'Regras de promoção' do produto.
    /// </summary>
    public enum RegraPromocaoTipo
    {
        /// <summary>
        /// None of these members has an explicit value, so the compiler numbers them by position:
        /// AtacarejoAPartirDe is 0, AtacarejoACada is 1 and MultiplosDe is 2. Inserting or
        /// reordering a member shifts the integers of every member after it.
        /// </summary>
        [Description("Atacarejo - a partir de")] AtacarejoAPartirDe, //A partir de

        [Description("Atacarejo - a cada")] AtacarejoACada, //A cada

        [Description("Múltiplos de (Quantidade)")] MultiplosDe, //Múltiplos de
    }

    public enum TamanhoEtiqueta
    {
        [Description("10 X 3CM")] Etiqueta_10_3cm = 1,
        [Description("2,5 X 3CM")] Etiqueta_2_5_3_cm = 2,
        [Description("A4 5 colunas por 13 linhas")] Etiqueta_A4_5C_13L = 3,
        [Description("10 X 3CM dois preços")] Etiqueta_10_3cm_2Precos = 4,
        [Description("10 X 3CM - Fonte maior")] Etiqueta_10_3cm_FonteMaior = 5,
    }

    public enum TipoProducao
    {
        [Description("Própria")] Propria = 0,
        [Description("Terceiros")] Terceiros = 1,
    }

    /// <summary>
    /// Value 3 covers both copies and equals 1 | 2 in bits, but the enum has no [Flags] attribute.
    /// ToString on 3 therefore returns the single member name, not a combined list.
    /// </summary>
    public enum TEFViasComprovante
    {
        [Description("não há comprovante")] NaoHaComprovante = 0,
        [Description("imprimir somente a via do Cliente")] ImprimirSomenteAViaDoCliente = 1,
        [Description("imprimir somente a via do Estabelecimento")] ImprimirSomenteAViaDoEstabelecimento = 2,
        [Description("imprimir ambas as vias do Cliente e do Estabelecimento")] ImprimirAmbasAsViasDoClienteEDoEstabelecimento = 3,
    }

    /// <summary>
    /// Each cancellation is 50 above the operation it reverses: 1 becomes 51, 2 becomes 52, 10
    /// becomes 60 and 11 becomes 61. Members are declared out of numeric order and 7 is skipped.
    /// Enum.GetValues returns them sorted by value, not in this order.
    /// </summary>
    public enum TEFOperacao
    {
        [Description("venda (pagamento com cartão)")] VendaPagamentoComCartao = 1,
        [Description("cancelamento de venda / reembolso")] CancelamentoDeVendaReembolso = 51,
        [Description("pré-autorização ")] PreAutorização = 2,
        [Description("cancelamento de pré-autorização")] CancelamentoDePreAutorização = 52,
        [Description("consulta do cartão (de saldo, financiamento, etc.)")] ConsultaDoCartaoDeSaldoFinanciamentoEtc = 3,
        [Description("consulta de cheque")] ConsultaDeCheque = 4,
        [Description("garantia de cheque ")] GarantiaDeCheque = 5,
        [Description("saque")] Saque = 6,
        [Description("doação (em dinheiro) ")] DoacaoEmDinheiro = 8,
        [Description("doação (com cartão) ")] DoacaoComCartao = 9,
        [Description("pagamento de conta/boleto/fatura (em dinheiro) ")] PagamentoDeContaBoletoFaturaEmDinheiro = 10,
        [Description("cancelamento de pagamento de conta (dinheiro) ")] CancelamentoDePagamentoDeContaDinheiro = 60,
        [Description("pagamento de conta/boleto/fatura (com cartão) ")] PagamentoDeContaBoletoFaturaComCartao = 11,
        [Description("cancelamento de pagamento de conta (cartão) ")] CancelamentoDePagamentoDeContaCartao = 61,
        [Description("compra de créditos / recarga de celular pré-pago (em dinheiro) ")] CompraDeCreditosRecargaDeCelularPrePagoEmDinheiro = 12,
        [Description("compra de créditos / recarga de celular pré-pago (com cartão)")] VencompraDeCreditosRecargaDeCelularPrePagoComCartao = 13,
        [Description("fechamento/finalização ")] FechamentoFinalizacao = 48,
        [Description("outra operação administrativa")] OutraOperacaoAdministrativaPara = 49,
    }

    /// <summary>
    /// QualquerNaoDefinidoPadrao is 0, so a field that is never set falls to it.
    /// </summary>
    public enum TEFTipoFinanciamento
    {
        [Description("qualquer/não definido (padrão)")] QualquerNaoDefinidoPadrao = 0,
        [Description("à vista")] AVista = 1,
        [Description("parcelado pelo Emissor")] ParceladoPeloEmissor = 2,
        [Description("parcelado pelo Estabelecimento")] ParceladoPeloEstabelecimento = 3,
        [Description("pré-datado")] PreDatado = 4,
        [Description("pré-datado forçado")] PreDatadoForcado = 5,
    }

    /// <summary>
    /// Values start at 4, so default(TEFOperadora) is 0 and matches no member.
    /// </summary>
    public enum TEFOperadora
    {
        [Description("DTEF")] DTEF = 4,
        [Description("SITEF")] SITEF = 5,
    }

    /// <summary>
    /// These members have no Description attribute, so a Description lookup on them finds nothing.
    /// The values 2, 3 and 122 are fixed and not contiguous.
    /// </summary>
    public enum SitefTipoPagamento
    {
        Debito = 2,
        Credito = 3,
        CarteiraDigital = 122,
    }

    public enum TrocaDevolucaoTipo
    {
        [Description("Troca")] Troca = 0,
        [Description("Devolução")] Devolucao = 1,
    }

    public enum ValidadeTipo
    {
        [Description("Dias")] Dias = 1,
        [Description("Meses")] Meses = 2,
        [Description("Anos")] Anos = 3,
    }

    /// <summary>
    /// Several names here also appear in VendaTipo with other numbers: Encomenda is 3 here and 1
    /// there, and Mesa is 5 here and 3 there. Casting an integer from one enum to the other changes
    /// its meaning, except for Balcao (0) and Comanda (2). Value 4 is unused.
    /// </summary>
    public enum VendaModalidade
    {
        [Description("Balcão")] Balcao = 0,
        [Description("Ordem Serviço")] OrdemServico = 1,
        [Description("Comanda")] Comanda = 2,
        [Description("Encomenda")] Encomenda = 3,
        [Description("Mesa")] Mesa = 5,
        [Description("Orçamento")] Orcamento = 6,
        [Description("Compras")] Compras = 7,
        [Description("Ponto de Venda")] PontoDeVenda = 8,
    }

    public enum VendaOrigem
    {
        [Description("iPOS Desktop")] iPOSDesktop = 0,
        [Description("iPOS Web")] iPOSWeb = 1,
        [Description("iPOS Call Center")] iPOSCallCenter = 2,
        [Description("iPOS Mobile")] iPOSMobile = 3,
        [Description("MarketPlace")] MarketPlace = 4,
        [Description("NF-e")] NFe = 5,
    }

    /// <summary>
    /// Aberta is 0, so a sale with no state set reads as open.
    /// </summary>
    public enum VendaSituacao
    {
        [Description("Aberta")] Aberta = 0,
        [Description("Encerrada")] Encerrada = 1,
        [Description("Cancelada")] Cancelada = 2,
        [Description("Estornada")] Estornada = 3,
        [Description("Encerrada - Caixa Web")] EncerradaCaixaWeb = 4,
        [Description("Cancelada - Caixa Web")] CanceladaCaixaWeb = 5,
    }

    public enum VendaTipo
    {
        [Description("Balcão")] Balcao = 0,
        [Description("Encomenda")] Encomenda = 1,
        [Description("Comanda")] Comanda = 2,
        [Description("Mesa")] Mesa = 3,
    }
}
