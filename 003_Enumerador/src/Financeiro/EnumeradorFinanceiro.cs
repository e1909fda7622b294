using System.ComponentModel;

namespace Enumerador.Financeiro
{
    public enum AgenteCobradorModelo
    {
        [Description("CNAB")]
        CNAB = 0,
        [Description("Integração")]
        Integracao = 1,
    }

    public enum AgenteCobradorTipo
    {
        [Description("Asaas")]
        Asaas = 0,
    }

    /// <summary>
    /// Card brand codes kept as two-digit strings, with 99 for any other brand. They are string
    /// constants, not an enum, so comparisons must use the exact text, including the leading zero.
    /// </summary>
    public static class BandeiraTipo
    {
        public const string VISA = "01";
        public const string MARTER_CARD = "02";
        public const string AMERICAN_EXPRESS = "03";
        public const string SOROCRED = "04";
        public const string DINERS_CLUB = "05";
        public const string ELO = "06";
        public const string HIPER_CARD = "07";
        public const string AURA = "08";
        public const string CABAL = "09";
        public const string OUTROS = "99";
    }

    /// <summary>
    /// Bank slip status. GeradoArquivoRemessa is 3, after Excluido.
    /// </summary>
    public enum BoletoSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Pago")]
        Pago = 1,
        [Description("Excluído")]
        Excluido = 2,
        [Description("Gerado Arquivo Remessa")]
        GeradoArquivoRemessa = 3,
    }

    /// <summary>
    /// The first two member names do not match their labels: Aberto carries "VISA" and Pago carries
    /// "MasterCard". Code must use the value or the Description, not these names. The numbering
    /// also differs from the BandeiraTipo codes.
    /// </summary>
    public enum CartaoCreditoBandeira
    {
        [Description("VISA")]
        Aberto = 0,
        [Description("MasterCard")]
        Pago = 1,
        [Description("HiperCard")]
        HiperCard = 2,
        [Description("American Express")]
        AmericanExpress = 3,
        [Description("SoroCard")]
        SoroCard = 4,
        [Description("BNDES")]
        BNDES = 5,
        [Description("Dinners")]
        Dinners = 6,
        [Description("Outra Bandeira")]
        OutraBandeira = 7,
    }

    public enum CartaoCreditoFaturaSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Pago")]
        Pago = 1,
        [Description("Pago Parcialmente")]
        PagoParcialmente = 2,
        [Description("Estornado")]
        Estornado = 3,
    }

    public enum CartaoModelo
    {
        [Description("Nenhum")]
        Nenhum = 0,
        [Description("Integração POS")]
        IntegracaoPOS = 1,
    }

    /// <summary>
    /// Wallet identifiers with gaps: 5 to 9 and 11 are unused. Stored values must stay exactly as
    /// listed.
    /// </summary>
    public enum CarteiraDigitaShipay
    {
        [Description("Mercado Pago")]
        MercadoPago = 0,
        [Description("Ame")]
        Ame = 1,
        [Description("PicPay")]
        PicPay = 2,
        [Description("PagBank")]
        PagBank = 3,
        [Description("Cielo Pay")]
        CieloPay = 4,
        [Description("PIX - Banco do Brasil")]
        PIXBancoDoBrasil = 10,
        [Description("PIX - Mercado Pago")]
        PIXMercadoPago = 12,
        [Description("PIX - Itaú")]
        PIXItau = 13,
        [Description("PIX - Santander")]
        PIXSantander = 14,
        [Description("PIX - PagSeguro")]
        PIXPagSeguro = 15,
        [Description("PIX - Original")]
        PIXOriginal = 16,
    }

    public enum CarteiraDigitalModelo
    {
        [Description("Fixo")]
        Fixo = 0,
        [Description("Estático")]
        Estatico = 1,
        [Description("Dinâmico")]
        Dinamico = 2,
    }

    public enum CarteiraDigitalPIXBanco
    {
        [Description("Gerencianet")]
        Gerencianet = 0,
        [Description("Fix Pay")]
        Fixpay = 1,
        [Description("Sitef")]
        Sitef = 2,
    }

    public enum CarteiraDigitalTipo
    {
        [Description("PIX")]
        PIX = 0,
    }

    /// <summary>
    /// DefaultAplicativos is 100, placed first but numerically highest. The default value 0 is
    /// NivelCashback, not the default entry.
    /// </summary>
    public enum CashbackTipo
    {
        [Description("Default (Aplicativos)")]
        DefaultAplicativos = 100,
        [Description("Nivel Cashback")]
        NivelCashback = 0,
        [Description("CRM Bônus")]
        CRMBonus = 1,
        [Description("Clube de Pontos")]
        ClubeDePontos = 2,
    }

    public enum ChequeSituacao
    {
        [Description("Encaminhado")]
        Encaminhado = 0,
        [Description("Compensado")]
        Compensado = 1,
        [Description("Devolvido")]
        Devolvido = 2,
        [Description("Excluido")]
        Excluido = 3,
        [Description("Negociado")]
        Negociado = 4,
    }

    public enum ComissaoItemSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Pago")]
        Pago = 1,
        [Description("Vinculado")]
        Vinculado = 2,
    }

    public enum ComissaoRatearPor
    {
        [Description("Colaborador")]
        Colaborador = 0,
        [Description("Equipe")]
        Equipe = 1,
    }

    public enum ConciliacaoBancariaSituacao
    {
        [Description("Pendente")]
        Pendente = 0,
        [Description("Conciliado")]
        Conciliado = 1,
        [Description("Conciliado parcialmente")]
        ConciliadoParcialmente = 2,
        [Description("Não conciliado")]
        NaoConciliado = 3,
        [Description("Estornado")]
        Estornado = 4,
        [Description("Auditoria finalizada")]
        AuditoriaFinalizada = 5,
        [Description("Auditoria pendente")]
        AuditoriaPendente = 6,
    }

    public enum ConciliacaoBancariaTipo
    {
        [Description("Conciliação")]
        Conciliacao = 0,
        [Description("Auditoria")]
        Auditoria = 1,
        [Description("Conta")]
        Conta = 2,
    }

    /// <summary>
    /// Provider or file format used for reconciliation. The two CNAB layouts and the "Modelo 2"
    /// variants are separate values, 4/8, 5/7 and 2/11.
    /// </summary>
    public enum ConciliacaoFinanceiraConciliador
    {
        [Description("Gearman")]
        Gearman = 0,
        [Description("Stone")]
        Stone = 1,
        [Description("GetNet")]
        GetNet = 2,
        [Description("Asaas")]
        Asaas = 3,
        [Description("Boleto CNAB 240")]
        Boleto_CNAB_240 = 4,
        [Description("Rede")]
        Rede = 5,
        [Description("Cielo")]
        Cielo = 6,
        [Description("Rede (Modelo 2)")]
        RedeModelo2 = 7,
        [Description("Boleto CNAB 400")]
        Boleto_CNAB_400 = 8,
        [Description("Mercado Pago")]
        MercadoPago = 9,
        [Description("Boa Vista")]
        BoaVista = 10,
        [Description("GetNet (Modelo 2)")]
        GetNetModelo2 = 11,
        [Description("PagSeguro")]
        PagSeguro = 12,
        [Description("Statix")]
        Statix = 13,
        [Description("FixPay")]
        FixPay = 14,
        [Description("Concil")]
        Concil = 15,
        [Description("Anota Ai")]
        AnotaAi = 16,
        [Description("Conciliador BR")]
        ConciliadorBR = 17,
    }

    public enum ConciliacaoFinanceiraConciliarPor
    {
        [Description("Todos")]
        Todos = 0,
        [Description("Autorização/NSU")]
        AutorizacaoNSU = 1,
        [Description("NossoNumero")]
        NossoNumero = 2,
    }

    public enum ConciliacaoFinanceiraPeriodo
    {
        [Description("Emissão")]
        Emissao = 0,
        [Description("Vencimento")]
        Vencimento = 1,
    }

    public enum ConciliacaoFinanceiraPor
    {
        [Description("Manual")]
        Manual = 0,
        [Description("Arquivo")]
        Arquivo = 1,
    }

    public enum ConciliacaoFinanceiraSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Finalizado")]
        Finalizado = 1,
        [Description("Estornado")]
        Estornado = 2,
    }

    public enum ConciliacaoFinanceiraSituacaoConciliado
    {
        [Description("Conciliados")]
        Conciliados = 0,
        [Description("Não Conciliados")]
        NaoConciliados = 1,
        [Description("Não Encontrado")]
        NaoEncontrado = 2,
        [Description("Paga")]
        Paga = 3,
    }

    public enum ConciliacaoFinanceiraTipo
    {
        [Description("Cartão")]
        Cartao = 0,
        [Description("Cheque")]
        Cheque = 1,
    }

    /// <summary>
    /// Installment amount rule: either set per installment or derived from the installment count.
    /// </summary>
    public enum CondicaoPagamentoParcelaTipo
    {
        [Description("Valor de acordo com as parcelas")]
        ValorAcordoComParcelas = 0,
        [Description("Valor das parcelas de acordo com sua quantidade")]
        ValorParcelaAcordoComSuaQuantidade = 1,
    }

    public enum CondicaoPagamentoTipo
    {
        [Description("Percentual")]
        Percentual = 0,
        [Description("Saldo")]
        Saldo = 1,
        [Description("Valor Fixo")]
        ValorFixo = 2,
    }

    /// <summary>
    /// Per payment method cash check result: Faltando is short, Passando is over. The values match
    /// ConferenciaCaixaValorSituacao, but the member spelling differs (Ok versus OK).
    /// </summary>
    public enum ConferenciaCaixaFormaPagamentoSituacao
    {
        [Description("OK")]
        Ok = 0,
        [Description("Faltando")]
        Faltando = 1,
        [Description("Passando")]
        Passando = 2,
    }

    /// <summary>
    /// Cash check status. Value 0 is Pendente here but OK in the two enums above, so these values
    /// cannot be copied across.
    /// </summary>
    public enum ConferenciaCaixaSituacao
    {
        [Description("Pendente")]
        Pendente = 0,
        [Description("OK")]
        Ok = 1,
        [Description("Com divergências - OK")]
        ComDivergenciaOk = 2,
        [Description("Com divergências - ERRADO")]
        ComDivergenciaErrado = 3,
        [Description("OK - Recalculado")]
        OkRecalculado = 4,
    }

    public enum ConferenciaCaixaValorSituacao
    {
        [Description("OK")]
        OK = 0,
        [Description("Faltando")]
        Faltando = 1,
        [Description("Passando")]
        Passando = 2,
}

    /// <summary>
    /// Entry types in a cash check. Reversals and transfers are kept separate for payables and
    /// receivables.
    /// </summary>
    public enum ConferenciaTipo
    {
        [Description("Valor Inicial")]
        ValorInicial = 0,
        [Description("Contas a Receber")]
        ContaReceber = 1,
        [Description("Contas a Pagar")]
        ContaPagar = 2,
        [Description("Estorno de Contas a Receber")]
        EstornoContaReceber = 3,
        [Description("Estorno de Contas a Pagar")]
        EstornoContaPagar = 4,
        [Description("Transferencia de Conta - Contas a Receber")]
        TransferenciaContaContaReceber = 5,
        [Description("Transferencia de Conta - Contas a Pagar")]
        TransferenciaContaContaPagar = 6,
        [Description("Transferencia - Caixa")]
        TransferenciaCaixa = 7,
    }

    public enum ContaBancariaTipo
    {
        [Description("Poupança")]
        Poupanca = 0,
        [Description("Corrente")]
        Corrente = 1,
        [Description("Jurídica")]
        Juridica = 2,
    }

    public enum ContaConciliacaoBancariaTipo
    {
        [Description("Não Conciliado")]
        NaoConciliado = 0,
        [Description("Parcialmente")]
        Parcialmente = 1,
        [Description("Conciliado")]
        Conciliado = 2,
    }

    public enum ContaPagamentoComoPagou
    {
        [Description("Normal")]
        Normal = 0,
        [Description("Conciliação Financeira")]
        ConciliacaoFinanceira = 1,
        [Description("Compra")]
        Compra = 2,
        [Description("Venda")]
        Venda = 3,
        [Description("Venda Recalculado")]
        VendaRecalculado = 4,
    }

    /// <summary>
    /// Payment status. Estornada is 4 and Negociada is 5 here, the reverse of ContaSituacao, so map
    /// by name, not by value.
    /// </summary>
    public enum ContaPagamentoSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Pago")]
        Pago = 1,
        /// <summary>
        /// A payment in force: the same value as Pago.
        /// </summary>
        [Description("Pago")]
        Ativo = Pago,
        [Description("Cancelado")]
        Cancelado = 2,
        [Description("Provisória")]
        Provisoria = 3,
        [Description("Estornada")]
        Estornada = 4,
        [Description("Negociada")]
        Negociada = 5,
        [Description("Cheque")]
        Cheque = 6,
        [Description("Rateado")]
        Rateado = 7,
        [Description("Rateio Comissão")]
        RateioComissao = 8,
        [Description("Compensado")]
        Compensado = 9,
    }

    /// <summary>
    /// Account status. Negociada (4) and Estornada (5) are swapped relative to
    /// ContaPagamentoSituacao.
    /// </summary>
    public enum ContaSituacao
    {
        [Description("Aberto")]
        Aberto = 0,
        [Description("Pago")]
        Pago = 1,
        [Description("Cancelado")]
        Cancelado = 2,
        [Description("Provisória")]
        Provisoria = 3,
        [Description("Negociada")]
        Negociada = 4,
        [Description("Estornada")]
        Estornada = 5,
        [Description("Amortizado")]
        Amortizado = 6,
        [Description("A Pagar")]
        APagar = 7,
        [Description("A Pagar no Cartão")]
        APagarCartao = 8,
        [Description("Pré-Autorizada")]
        PreAutorizada = 9,
    }
}
