/*
 * Defines the value sets for fiscal documents: interstate tax rates, issuing environment, tax code
 * kinds, electronic invoice purpose, issue mode and status, service type, freight responsibility,
 * queue and batch states, payment form, document nature and layout version. Each member has an
 * explicit number and a Description attribute with its Portuguese label. Many of these enums start
 * at 1, so their default value 0 is not a named member.
 */
using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Each member's value matches the percentage stated in its label: 4, 7 or 12. The identifiers
    /// begin with an underscore because they cannot begin with a digit, and 0, the default, is not
    /// a member.
    /// </summary>
    public enum AliquotaInterestadual
    {
        [Description("4% alíquota interestadual para produtos importados")]
        _4_alíquota_interestadual_para_produtos_importados = 4,

        [Description("7% para os Estados de origem do Sul e Sudeste (exceto ES), destinado para os Estados do Norte e Nordeste ou ES")]
        _7_para_os_Estados_de_origem_do_Sul_e_Sudeste_exceto_ES_destinado_para_os_Estados_do_Norte_e_Nordeste_ou_ES = 7,

        [Description("12% para os demais casos")]
        _12_para_os_demais_casos = 12
    }

    /// <summary>
    /// Producao is 1 and Homologacao is 2, so a default 0 matches neither.
    /// </summary>
    public enum Ambiente
    {
        [Description("Produção")]
        Producao = 1,

        [Description("Homologação")]
        Homologacao = 2
    }

    public enum CstTipo
    {
        [Description("ICMS")]
        ICMS = 1,

        [Description("IPI")]
        IPI = 2,

        [Description("PIS")]
        PIS = 3,

        [Description("COFINS")]
        COFINS = 4
    }

    /// <summary>
    /// Labels put the digit first ("2B") while identifiers reverse the order (B2), since an
    /// identifier cannot start with a digit. Values run from 1 to 3.
    /// </summary>
    public enum CupomFiscalReferenciado
    {
        [Description("2B")]
        B2 = 1,

        [Description("2C")]
        C2 = 2,

        [Description("2D")]
        D2 = 3
    }

    public enum DanfeTipo
    {
        [Description("Retrato")]
        Retrato = 1,

        [Description("Paisagem")]
        Paisagem = 2
    }

    public enum DocumentoDFEFinalidadeEmissao
    {
        [Description("NF-e normal")]
        NF_e_normal = 1,

        [Description("NF-e complementar")]
        NF_e_complementar = 2,

        [Description("NF-e de ajuste")]
        NF_e_de_ajuste = 3,

        [Description("Devolução de mercadoria")]
        Devolucao_de_mercadoria = 4
    }

    public enum DocumentoDFEFormaEmissao
    {
        [Description("Normal")]
        Normal = 1,

        [Description("Contingência FS-1A")]
        Contingencia_FS_1A = 2,

        [Description("Contingência via EPEC")]
        Contingencia_via_EPEC = 3,

        [Description("Contingência FS-DA")]
        Contingencia_FS_DA = 4,

        [Description("Contingência SVC-AN")]
        Contingencia_SVC_AN = 5,

        [Description("Contingência SVC-RS")]
        Contingencia_SVC_RS = 6
    }

    /// <summary>
    /// Values run from 1 to 6. Contigencia at 6 is labelled "Autorizado em contingência", which
    /// makes it an authorised state separate from Autorizado at 4.
    /// </summary>
    public enum DocumentoDFESituacao
    {
        [Description("Pendente")]
        Pendente = 1,

        [Description("Aguardando")]
        Aguardando = 2,

        [Description("Processando")]
        Processando = 3,

        [Description("Autorizado")]
        Autorizado = 4,

        [Description("Cancelado")]
        Cancelado = 5,

        [Description("Autorizado em contingência")]
        Contigencia = 6
    }

    /// <summary>
    /// Nao_se_aplica is 0, so the default means "not applicable". The in-person kind and the three
    /// remote kinds follow at 1 to 4.
    /// </summary>
    public enum DocumentoDFETipoAtendimento
    {
        [Description("Não se aplica")]
        Nao_se_aplica = 0,

        [Description("Operação Presencial")]
        Operacao_Presencial = 1,

        [Description("Operação NÃO presencial, pela INTERNET")]
        Operacao_NAO_presencial_pela_INTERNET = 2,

        [Description("Operação NÃO presencial, pela TELEATENDIMENTO")]
        Operacao_NAO_presencial_pela_TELEATENDIMENTO = 3,

        [Description("Operação NÃO presencial, OUTROS")]
        Operacao_NAO_presencial_OUTROS = 4
    }

    /// <summary>
    /// EmissaoPropria is 0 and the default. SemFrete jumps to 9, leaving 3 to 8 unnamed.
    /// </summary>
    public enum DocumentoEmitente
    {
        [Description("Por conta do emitente")]
        EmissaoPropria = 0,

        [Description("Por conta do destinatário/remetente")]
        PorContaDoDestinatarioRemetente = 1,

        [Description("Por conta de terceiros")]
        PorContaDeTerceiros = 2,

        [Description("Sem Frete")]
        SemFrete = 9
    }

    /// <summary>
    /// Values are 1, 2 and 4, with 3 unused, so neither 0 nor 3 is a named state. Without a Flags
    /// attribute these are separate states, not bits to combine.
    /// </summary>
    public enum DocumentoFiscalFilaSituacao
    {
        [Description("Iniciado requisição")]
        IniciadoRequisicao = 1,

        [Description("Concluído requisição")]
        Concluidorequisicao = 2,

        [Description("Erro na requisição")]
        ErroRequisicao = 4
    }

    /// <summary>
    /// PagamentoAVista is 0 and the default, and Outros closes the set at 2.
    /// </summary>
    public enum DocumentoFormaPagamento
    {
        [Description("Pagamento à vista")]
        PagamentoAVista = 0,

        [Description("Pagamento a prazo")]
        PagamentoAPrazo = 1,

        [Description("Outros")]
        Outros = 2
    }

    public enum DocumentoIntegracaoTipo
    {
        [Description("Transferência de Estoque")]
        TransferenciaEstoque = 0,

        [Description("Acerto/Ajuste de Estoque")]
        AcertoAjusteEstoque = 1
    }

    public enum DocumentoLoteSituacao
    {
        [Description("Pendente")]
        Pendente = 0,

        [Description("Autorizado")]
        Autorizado = 1
    }

    /// <summary>
    /// Uses the same numbers 1 to 5 for the same names as DocumentoDFESituacao and
    /// DocumentoNFSeSituacao. Its 6 is Encerrado, whereas 6 in DocumentoDFESituacao is Contigencia.
    /// </summary>
    public enum DocumentoMDFESituacao
    {
        [Description("Pendente")]
        Pendente = 1,

        [Description("Aguardando")]
        Aguardando = 2,

        [Description("Processando")]
        Processando = 3,

        [Description("Autorizado")]
        Autorizado = 4,

        [Description("Cancelado")]
        Cancelado = 5,

        [Description("Encerrado")]
        Encerrado = 6
    }

    public enum DocumentoNFSeSituacao
    {
        [Description("Pendente")]
        Pendente = 1,

        [Description("Aguardando")]
        Aguardando = 2,

        [Description("Processando")]
        Processando = 3,

        [Description("Autorizado")]
        Autorizado = 4,

        [Description("Cancelado")]
        Cancelado = 5
    }

    /// <summary>
    /// Entrada is 0 and Saida is -1, so default(DocumentoNatureza) is Entrada and Saida sorts first
    /// by value. The negative member means the underlying type cannot be changed to an unsigned one
    /// such as byte.
    /// </summary>
    public enum DocumentoNatureza
    {
        [Description("Entrada")]
        Entrada = 0,

        [Description("Saída")]
        Saida = -1
    }

    public enum DocumentoReferenciadoOperacao
    {
        [Description("NF-e")]
        NFE = 1,

        [Description("CT-e")]
        CTE = 2,

        [Description("Nota Fiscal")]
        NotaFiscal = 3,

        [Description("Cupom Fiscal")]
        CupomFiscal = 4,

        [Description("CF-e")]
        CFe = 5,

        [Description("NFC-e")]
        NFCe = 6
    }

    /// <summary>
    /// Each value equals the version number in its label, 3 or 4, so a default 0 is not a version.
    /// </summary>
    public enum DocumentoVersao
    {
        [Description("3")]
        Tres = 3,

        [Description("4")]
        Quatro = 4
    }
}
