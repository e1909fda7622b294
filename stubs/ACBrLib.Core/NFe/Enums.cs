// Stand-in for ACBrLib.Core.NFe's enums (not served by any package registry): only the members this program
// calls. Values are the codes of the fiscal layouts, so a number cast from the program's own codes
// lands on the same meaning.
namespace ACBrLib.Core.NFe
{
    public enum VersaoNFe
    {
        ve200 = 0,
        ve300 = 1,
        ve310 = 2,
        ve400 = 3
    }

    /// <summary>Tax regime of the issuer; Normal is the same code as RegimeNormal, under the other name the program uses.</summary>
    public enum CRT
    {
        SimplesNacional = 1,
        SimplesNacionalExcessoSublimite = 2,
        RegimeNormal = 3,
        Normal = RegimeNormal
    }

    public enum TipoNFe
    {
        tnEntrada = 0,
        tnSaida = 1
    }

    public enum ModeloNFe
    {
        moNFe = 55,
        moNFCe = 65
    }

    public enum TipoDANFE
    {
        tiSemGeracao = 0,
        tiRetrato = 1,
        tiPaisagem = 2,
        tiSimplificado = 3,
        tiNFCe = 4,
        tiMsgEletronica = 5
    }

    /// <summary>Intermediary indicator; iiSemIndicador leaves the tag out.</summary>
    public enum IndIntermed
    {
        iiSemIndicador = -1
    }

    public enum ConsumidorFinal
    {
        cfNao = 0,
        cfConsumidorFinal = 1
    }

    public enum PresencaComprador
    {
        pcNao = 0,
        pcPresencial = 1
    }

    public enum FinalidadeNFe
    {
        fnNormal = 1,
        fnComplementar = 2,
        fnAjuste = 3,
        fnDevolucao = 4
    }

    public enum IndicadorIE
    {
        Contribuinte = 1,
        Isento = 2,
        NaoContribuinte = 9
    }

    public enum DestinoOperacao
    {
        doInterna = 1,
        doInterestadual = 2,
        doExterior = 3
    }

    public enum TipoRef
    {
        RefNFe = 0,
        RefNF = 1,
        RefECF = 2,
        RefCTe = 3
    }

    public enum ModalidadeFrete
    {
        frSemFrete = 9
    }

    public enum IndicadorTotal
    {
        ValorDoItemNaoCompoeTotalNF = 0,
        ValorDoItemCompoeTotalNF = 1
    }

    /// <summary>Relevant-scale indicator, written as S or N.</summary>
    public enum IndEscala
    {
        Nenhum = 0,
        Relevante = 1,
        NaoRelevante = 2
    }

    public enum FormaPagamento
    {
        fpDinheiro = 1,
        fpCheque = 2,
        fpCartaoCredito = 3,
        fpCartaoDebito = 4,
        fpCreditoLoja = 5,
        fpTicketRefeicao = 11,
        fpSemPagamento = 90,
        fpOutro = 99
    }

    public enum TpIntegra
    {
        tiPagIntegrado = 1,
        tiPagNaoIntegrado = 2
    }

    public enum BandeiraCartao
    {
        bcOutros = 99
    }

    public enum VersaoQrCode
    {
        veqr000 = 0,
        veqr100 = 1,
        veqr200 = 2
    }

    public enum TagNT2018005
    {
        Nenhuma = 0,
        Homologacao = 1,
        Producao = 2
    }

    public enum TipoRelatorioBobina
    {
        tpFortes = 0,
        tpEscPos = 1
    }

    public enum ExibeCampoDePagamento
    {
        eipNunca = 0,
        eipAdicionais = 1,
        eipQuadro = 2
    }
}
