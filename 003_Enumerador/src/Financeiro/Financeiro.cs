/*
 * Defines the value sets used by the financial module. These cover receivable and payable
 * accounts, recurrence and payment styles, contract states and adjustment indices, payment methods
 * and card operators, payment and transfer states, chart-of-accounts classes and value kinds. Each
 * member pairs an explicit integer with a Description attribute holding its Portuguese display
 * text, and no type here holds state or runs logic. Several enums start at 1 or leave gaps, so
 * default(T), which is 0, is not always a named member. Casting an arbitrary int still yields a
 * value of the type even when no member matches it.
 */
using System.ComponentModel;

namespace Enumerador.Financeiro
{
    /// <summary>
    /// ContaReceber is 0, so a field of this type that was never assigned reads as a receivable
    /// rather than as an unset state.
    /// </summary>
    public enum ContaTipo
    {
        [Description("Contas a Receber")]
        ContaReceber = 0,

        [Description("Contas a Pagar")]
        ContaPagar = 1
    }

    /// <summary>
    /// Numbered 0 to 7 in declaration order, so default(ContaTipoOcorrencia) is Dia. Quinzenal is 2
    /// here but 1 in TipoPagamento, and Negociacao is 7 here but 4 in ContaTipoPagamento, so
    /// same-named members cannot be converted between these enums by their numbers.
    /// </summary>
    public enum ContaTipoOcorrencia
    {
        [Description("Dia(s)")]
        Dia = 0,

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
        Anual = 6,

        [Description("Negociação")]
        Negociacao = 7
    }

    /// <summary>
    /// UnicaVez is 0 and therefore the default. The remaining six members follow at 1 to 6 with no
    /// gaps.
    /// </summary>
    public enum ContaTipoPagamento
    {
        [Description("Única Vez")]
        UnicaVez = 0,

        [Description("Pago")]
        Pago = 1,

        [Description("Duplicata")]
        Duplicata = 2,

        [Description("Parcelar")]
        Parcelar = 3,

        [Description("Negociação")]
        Negociacao = 4,

        [Description("Contrato")]
        Contrato = 5,

        [Description("Cobrança")]
        Cobranca = 6
    }

    /// <summary>
    /// Values 0 to 5 follow declaration order. Rescisao's display text carries the extra note
    /// "(Cancelado)", so its label is longer than the member name suggests.
    /// </summary>
    public enum ContratoSituacaoTipo
    {
        [Description("Inclusão")]
        Inclusao = 0,

        [Description("Rescisão - (Cancelado)")]
        Rescisao = 1,

        [Description("Constituição")]
        Constituicao = 2,

        [Description("Suspensão")]
        Suspensao = 3,
        
        [Description("Análise")]
        Analise = 4,

        [Description("Encerrado")]
        Encerrado = 5
    }

    /// <summary>
    /// Salario is 0 and therefore the default index, and its display text is the fuller "Salário
    /// Mínimo". The last member, IPCBR, is labelled "IPC_Br", keeping an underscore the identifier
    /// drops. The trailing comma after it is legal C# and adds no member.
    /// </summary>
    public enum ContratoTipoIndice
    {
        [Description("Salário Mínimo")]
        Salario = 0,

        [Description("IGP-M")]
        IGPM = 1,
        
        [Description("IPCA")]
        IPCA = 2,
        
        [Description("INCC")]
        INCC = 3,
        
        [Description("INPC")]
        INPC = 4,
        
        [Description("ICV")]
        ICV = 5,
        
        [Description("IPC_Br")]
        IPCBR = 6,
    }

    /// <summary>
    /// Provisoria at 0 is the default, so a value that was never assigned reads as provisional
    /// rather than as Estornada (1).
    /// </summary>
    public enum EstornoSituacao
    {
        [Description("Provisória")]
        Provisoria = 0,

        [Description("Estornada")]
        Estornada = 1
    }

    /// <summary>
    /// Propria at 0 is the default. The other three members, numbered 1 to 3, use their own names
    /// as display text.
    /// </summary>
    public enum Fintech
    {
        [Description("Própria")]
        Propria = 0,

        [Description("Shipay")]
        Shipay = 1,

        [Description("Stone")]
        Stone = 2,

        [Description("Cielo")]
        Cielo = 3
    }

    /// <summary>
    /// Three members numbered 0 to 2, with Direto as the default value.
    /// </summary>
    public enum FluxoCaixaModelo
    {
        [Description("Direto")]
        Direto = 0,

        [Description("Detalhado")]
        Detalhado = 1,

        [Description("Consolidado")]
        Consolidado = 2
    }

    /// <summary>
    /// Debito is 0 and Credito is 1. The trailing comma after Credito is legal C# and adds no
    /// member.
    /// </summary>
    public enum FormaPagamentoOperacao
    {
        [Description("Débito")]
        Debito = 0,

        [Description("Crédito")]
        Credito = 1,
    }

    /// <summary>
    /// Eleven members numbered 0 to 10 without gaps. Dinheiro is the default, while SemPagamento at
    /// 10 is an explicit member, so "no payment" is distinct from a field left at 0.
    /// </summary>
    public enum FormaPagamentoTipo
    {
        [Description("Dinheiro")]
        Dinheiro = 0,

        [Description("Cartão")]
        Cartao = 1,

        [Description("Cheque")]
        Cheque = 2,

        [Description("Boleto")]
        Boleto = 3,

        [Description("Ticket")]
        Ticket = 4,

        [Description("Crediário")]
        Crediario = 5,

        [Description("Vale Crédito")]
        ValeCredito = 6,

        [Description("Carteira Digital")]
        CarteiraDigital = 7,

        [Description("Cashback/Fidelidade")]
        CashbackFidelidade = 8,

        [Description("Pagamento Online")]
        PagamentoOnline = 9,

        [Description("Sem Pagamento")]
        SemPagamento = 10
    }

    /// <summary>
    /// Numbered 0 to 2, with PlanoConta as the default.
    /// </summary>
    public enum ModeloDRETipo
    {
        [Description("Plano Conta")]
        PlanoConta = 0,

        [Description("Agrupador")]
        Agrupador = 1,

        [Description("Resultado")]
        Resultado = 2
    }

    /// <summary>
    /// Starts at 1, so default(MotivoAjusteOuTarifa), which is 0, matches no member. Values run 1
    /// to 7 and then jump to 103, 146, 148 and 156. Each number is set by hand, and a member
    /// appended without a value would implicitly take 157, one past the last.
    /// </summary>
    public enum MotivoAjusteOuTarifa
    {
        [Description("Aluguel POS Inativo")]
        AluguelPOSInativo = 1,

        [Description("Cancelamento de Venda")]
        CancelamentoDeVenda = 2,

        [Description("Aluguel POS/Taxa Conectividade")]
        AluguelPOSTaxaConectividade = 3,

        [Description("Ajuste Crédito/Débito")]
        AjusteCreditoDebito = 4,

        [Description("Consulta de Cheques")]
        ConsultaDeCheques = 5,

        [Description("Chargeback")]
        Chargeback = 6,

        [Description("Tarifa")]
        NegTarifaociado = 7,

        [Description("Estorno de Cobrança Plano Cielo")]
        EstornoDeCobrancaPlanoCielo = 103,

        [Description("Tarifa de repasse -  DOC")]
        TarifaDeRepasseDOC = 146,

        [Description("Seguros")]
        Seguros = 148,

        [Description("Cobrança Plano Cielo")]
        CobrançaPlanoCielo = 156
    }

    /// <summary>
    /// Numbered from 1 with many gaps; for example 14, 19 and 22 are unused. Zero and the skipped
    /// numbers therefore match no member, and Enum.IsDefined returns false for them. Each label
    /// repeats the name in capitals, with spaces where the identifier has underscores, and several
    /// identifiers keep accented letters, which C# allows in names.
    /// </summary>
    public enum Operadora
    {
        [Description("AMEX")]
        AMEX = 1,

        [Description("CIELO")]
        CIELO = 2,

        [Description("CREDISHOP")]
        CREDISHOP = 3,

        [Description("FORTBRASIL")]
        FORTBRASIL = 4,

        [Description("MAISFACIL")]
        MAISFACIL = 5,

        [Description("REDE")]
        REDE = 6,

        [Description("GETNET")]
        GETNET = 7,

        [Description("GOODCARD")]
        GOODCARD = 8,

        [Description("LIBERCARD")]
        LIBERCARD = 9,

        [Description("ELAVON")]
        ELAVON = 10,

        [Description("BANESECARD")]
        BANESECARD = 11,

        [Description("TICKET")]
        TICKET = 12,

        [Description("FIRSTDATA")]
        FIRSTDATA = 13,

        [Description("TRIBANCO")]
        TRIBANCO = 15,

        [Description("CETELEM")]
        CETELEM = 16,

        [Description("SODEXO")]
        SODEXO = 17,

        [Description("VR BENEFÍCIOS")]
        VR_BENEFÍCIOS = 18,

        [Description("VERO")]
        VERO = 20,

        [Description("LOSANGO")]
        LOSANGO = 21,

        [Description("UP BRASIL")]
        UP_BRASIL = 23,

        [Description("VALECARD")]
        VALECARD = 24,

        [Description("COMPROCARD")]
        COMPROCARD = 25,

        [Description("FANCARD")]
        FANCARD = 26,

        [Description("ECXCARD")]
        ECXCARD = 27,

        [Description("BANESCARD")]
        BANESCARD = 28,

        [Description("CABAL")]
        CABAL = 29,

        [Description("USECRED")]
        USECRED = 30,

        [Description("FITCARD")]
        FITCARD = 31,

        [Description("PLANVALE")]
        PLANVALE = 32,

        [Description("ABRAPETITE")]
        ABRAPETITE = 33,

        [Description("SENFF")]
        SENFF = 34,

        [Description("STONE")]
        STONE = 35,

        [Description("USACARD")]
        USACARD = 36,

        [Description("BNB")]
        BNB = 37,

        [Description("BENVISAVALE")]
        BENVISAVALE = 39,

        [Description("MURY")]
        MURY = 40,

        [Description("BANRICARD")]
        BANRICARD = 41,

        [Description("GREENCARD")]
        GREENCARD = 42,

        [Description("CDCCARD")]
        CDCCARD = 43,

        [Description("CALCARD")]
        CALCARD = 44,

        [Description("CONNECTYPAY")]
        CONNECTYPAY = 45,

        [Description("VALECON")]
        VALECON = 46,

        [Description("PAYPAL")]
        PAYPAL = 47,

        [Description("COOPERCARD")]
        COOPERCARD = 48,

        [Description("MERCADO PAGO")]
        MERCADO_PAGO = 49,

        [Description("SOROCRED")]
        SOROCRED = 50,

        [Description("VOLUS")]
        VOLUS = 58,

        [Description("PERSONALCARD")]
        PERSONALCARD = 59,

        [Description("VALESHOP")]
        VALESHOP = 60,

        [Description("SESIMAX")]
        SESIMAX = 61,

        [Description("REDEUZE")]
        REDEUZE = 62,

        [Description("NUTRICASH")]
        NUTRICASH = 63,

        [Description("VEROCHEQUE")]
        VEROCHEQUE = 65,

        [Description("BIGCARD")]
        BIGCARD = 66,

        [Description("BANPARA")]
        BANPARA = 67,

        [Description("MGCARD")]
        MGCARD = 70,

        [Description("COOPELIFE")]
        COOPELIFE = 71,

        [Description("BRASILCARD")]
        BRASILCARD = 72,

        [Description("CREDSYSTEM")]
        CREDSYSTEM = 73,

        [Description("BOA ALIMENTAÇÃO")]
        BOA_ALIMENTAÇÃO = 74,

        [Description("GLOBAL PAYMENTS")]
        GLOBAL_PAYMENTS = 75,

        [Description("DIGIMODAS")]
        DIGIMODAS = 76,

        [Description("VALEMAIS")]
        VALEMAIS = 77,

        [Description("DMCARD")]
        DMCARD = 78,

        [Description("PAGUE LOGO")]
        PAGUE_LOGO = 79,

        [Description("MAXXCARD")]
        MAXXCARD = 81,

        [Description("PAGSEGURO")]
        PAGSEGURO = 84,

        [Description("LINXPAY")]
        LINXPAY = 87,

        [Description("CREDNOSSO")]
        CREDNOSSO = 88,

        [Description("LECARD")]
        LECARD = 95,

        [Description("VERDECARD")]
        VERDECARD = 100,

        [Description("MAXI CARTÃO")]
        MAXI_CARTÃO = 103,

        [Description("SAFRA PAY")]
        SAFRA_PAY = 105,

        [Description("FAMILLYCARD")]
        FAMILLYCARD = 106,

        [Description("SEICON")]
        SEICON = 107,

        [Description("SIPAG")]
        SIPAG = 110,

        [Description("VEGASCARD")]
        VEGASCARD = 112,

        [Description("PAGOLIVRE")]
        PAGOLIVRE = 117,

        [Description("GOLDENFARMA")]
        GOLDENFARMA = 118,

        [Description("MAXISCARD")]
        MAXISCARD = 119,

        [Description("GRANDCARD")]
        GRANDCARD = 127,

        [Description("ER CARD")]
        ER_CARD = 128,

        [Description("CREDZ")]
        CREDZ = 129,

        [Description("SAFECARD")]
        SAFECARD = 130,

        [Description("PAGSIMPLES")]
        PAGSIMPLES = 131,

        [Description("SOMA CONTA DIGITAL")]
        SOMA_CONTA_DIGITAL = 132,

        [Description("BRASILCONVENIOS")]
        BRASILCONVENIOS = 133,

        [Description("SYSPROCARD")]
        SYSPROCARD = 136,

        [Description("SICRED")]
        SICRED = 137,

        [Description("UNICA")]
        UNICA = 138,

        [Description("CONVCARD")]
        CONVCARD = 139,

        [Description("PICPAY")]
        PICPAY = 149,

        [Description("TESTE")]
        TESTE = 155,

        [Description("TA PAGO")]
        TA_PAGO = 156,

        [Description("ACCREDITO")]
        ACCREDITO = 159,

        [Description("SINDPLUS")]
        SINDPLUS = 173,

        [Description("ITI")]
        ITI = 178,

        [Description("ADYEN")]
        ADYEN = 193,

        [Description("REDEMED")]
        REDEMED = 194,

        [Description("PIX ITAU")]
        PIX_ITAU = 195,

        [Description("AME")]
        AME = 219,

        [Description("PAGARME")]
        PAGARME = 226,

        [Description("LAGOACRED")]
        LAGOACRED = 227,

        /// <summary>
        /// A display text that begins with digits has those digits spelled out in words in its
        /// identifier, because a C# identifier cannot start with a digit; the same applies further
        /// down.
        /// </summary>
        [Description("008CARDS")]
        ZERO_ZERO8CARDS = 228,

        [Description("PITCARD")]
        PITCARD = 229,

        [Description("ALIMENTARE")]
        ALIMENTARE = 230,

        [Description("SEM PARAR")]
        SEM_PARAR = 231,

        [Description("IFOOD")]
        IFOOD = 233,

        [Description("WEBCARD")]
        WEBCARD = 234,

        [Description("FACECARD")]
        FACECARD = 235,

        [Description("IBI CARTOES")]
        IBI_CARTOES = 236,

        [Description("ROMCARD")]
        ROMCARD = 237,

        [Description("NUTRICARD")]
        NUTRICARD = 238,

        [Description("EUCARD")]
        EUCARD = 239,

        [Description("BIQ BENEFICIOS")]
        BIQ_BENEFICIOS = 240,

        [Description("TRUCKPAD")]
        TRUCKPAD = 242,

        [Description("TRIOCARD")]
        TRIOCARD = 244,

        [Description("CROSCARD")]
        CROSCARD = 245,

        [Description("CARTAO PRE")]
        CARTAO_PRE = 246,

        [Description("NEUSFESTECARD")]
        NEUSFESTECARD = 247,

        [Description("USE BLUE")]
        USE_BLUE = 249,

        [Description("RAPPI")]
        RAPPI = 250,

        [Description("WISEPAY")]
        WISEPAY = 251,

        [Description("HELLOTICKET")]
        HELLOTICKET = 252,

        [Description("PAYMEE")]
        PAYMEE = 253,

        [Description("UBER EATS")]
        UBER_EATS = 254,

        [Description("BONUSCRED")]
        BONUSCRED = 255,

        [Description("AVANCARD")]
        AVANCARD = 256,

        [Description("TRUCKPAG")]
        TRUCKPAG = 257,

        [Description("WIZEO")]
        WIZEO = 261,

        [Description("C6")]
        C6 = 262,

        [Description("ALELO")]
        ALELO = 263,

        [Description("SHELLBOX")]
        SHELLBOX = 264,

        [Description("CABOS E SOLDADOS")]
        CABOS_E_SOLDADOS = 265,

        [Description("SERTAOCARD")]
        SERTAOCARD = 266,

        [Description("PIX SANTANDER")]
        PIX_SANTANDER = 267,

        [Description("PIX BRADESCO")]
        PIX_BRADESCO = 268,

        [Description("FIX PAY")]
        FIX_PAY = 269,

        [Description("PIX BB")]
        PIX_BB = 270,

        [Description("99 FOOD")]
        NOVENTA_NOVE_FOOD = 271,

        [Description("CONVENIOSCARD")]
        CONVENIOSCARD = 272,
        
        /// <summary>
        /// This is the highest value, 273, so a member appended after it without a number would
        /// take 274.
        /// </summary>
        [Description("MEGAVALE")]
        MEGAVALE = 273
    }

    /// <summary>
    /// Pendente at 0 is the default. According to their labels, the two paid states at 1 and 2
    /// differ only in whether the payment has been integrated.
    /// </summary>
    public enum PagamentoOnlineSituacao
    {
        [Description("Pendente")]
        Pendente = 0,

        [Description("Pago e Não Integrado")]
        PagoNaoIntegrado = 1,

        [Description("Pago e Integrado")]
        PagoIntegrado = 2,

        [Description("Expirado")]
        Expirado = 3,

        [Description("Excluido")]
        Excluido = 4
    }

    /// <summary>
    /// ContaPagamento's display text is the identifier itself, with no space between the words.
    /// </summary>
    public enum PagamentoRetornoTipo
    {
        [Description("Pagamento")]
        Pagamento = 0,

        [Description("ContaPagamento")]
        ContaPagamento = 1
    }

    /// <summary>
    /// Five states numbered 0 to 4 without gaps, with Aberto as the default.
    /// </summary>
    public enum PagamentoSituacao
    {
        [Description("Aberto")]
        Aberto = 0,

        [Description("Pago")]
        Pago = 1,

        [Description("Cancelado")]
        Cancelado = 2,

        [Description("Negociada")]
        Negociada = 3,

        [Description("Estornada")]
        Estornada = 4
    }

    /// <summary>
    /// Geral is 0 and therefore the default; Individual is 1.
    /// </summary>
    public enum PagamentoTipo
    {
        [Description("Geral")]
        Geral = 0,

        [Description("Individual")]
        Individual = 1
    }

    /// <summary>
    /// Percentual is 0 and the default. ValorFixo is 2, after Saldo at 1.
    /// </summary>
    public enum ParcelaTipo
    {
        [Description("Percentual")]
        Percentual = 0,

        [Description("Saldo")]
        Saldo = 1,

        [Description("Valor Fixo")]
        ValorFixo = 2
    }

    /// <summary>
    /// Starts at 1 with Receita, and Despesa is 2, so a value left at 0 matches neither member.
    /// </summary>
    public enum PlanoContaNatureza
    {
        [Description("Receita")]
        Receita = 1,

        [Description("Despesa")]
        Despesa = 2
    }

    /// <summary>
    /// Seven members numbered 0 to 6. Despesa is 4 here but 2 in PlanoContaNatureza, so same-named
    /// members in different enums do not share numbers.
    /// </summary>
    public enum PlanoContaResultadoTipo
    {
        [Description("Perda Matéria Prima")]
        PerdaMateriaPrima = 0,

        [Description("Perda Recurso")]
        PerdaRecurso = 1,

        [Description("Ganho Matéria Prima")]
        GanhoMateriaPrima = 2,

        [Description("Contas a Pagar/Taxa")]
        ContasPagarTaxa = 3,

        [Description("Despesa")]
        Despesa = 4,

        [Description("Custo")]
        Custo = 5,

        [Description("Custo Indústria")]
        CustoIndustria = 6
    }

    /// <summary>
    /// Like PlanoContaNatureza, this enum starts at 1, so 0 is not a named value.
    /// </summary>
    public enum PlanoContaTipo
    {
        [Description("Financeiro")]
        Financeiro = 1,

        [Description("Contabil")]
        Contabil = 2
    }

    /// <summary>
    /// Fixo is 0 and the default; Dinamico is 1.
    /// </summary>
    public enum RegraRateioTipo
    {
        [Description("Fixo")]
        Fixo = 0,

        [Description("Dinâmico")]
        Dinamico = 1
    }

    /// <summary>
    /// NaoInforma at 0 is labelled "Não Informado", so the default value stands for a period that
    /// was not given. The periods follow at 1 to 4, and Quinzenal is 1 here but 2 in
    /// ContaTipoOcorrencia.
    /// </summary>
    public enum TipoPagamento
    {
        [Description("Não Informado")]
        NaoInforma = 0,

        [Description("Quinzenal")]
        Quinzenal = 1,

        [Description("Mensal")]
        Mensal = 2,

        [Description("Trimestral")]
        Trimestral = 3,

        [Description("Anual")]
        Anual = 4
    }

    /// <summary>
    /// The display texts are the symbols "%" and "R$" rather than words. Porcentagem is 0 and the
    /// default.
    /// </summary>
    public enum TipoValor
    {
        [Description("%")]
        Porcentagem = 0,

        [Description("R$")]
        Valor = 1
    }

    /// <summary>
    /// Transferencia is 0 and the default, followed by Sangria (1) and Suprimento (2).
    /// </summary>
    public enum TransferenciaContaNatureza
    {
        [Description("Transferência")]
        Transferencia = 0,

        [Description("Sangria")]
        Sangria = 1,

        [Description("Suprimento")]
        Suprimento = 2
    }

    /// <summary>
    /// Aberto at 0 is the default, followed by Autorizado (1) and Cancelado (2).
    /// </summary>
    public enum TransferenciaContaSituacao
    {
        [Description("Aberto")]
        Aberto = 0,

        [Description("Autorizado")]
        Autorizado = 1,

        [Description("Cancelado")]
        Cancelado = 2
    }
}
