// Stand-in for ACBrLib.Core.DFe's enums (not served by any package registry): only the members this program
// calls. Values are the codes of the fiscal layouts, so a number cast from the program's own codes
// lands on the same meaning.
namespace ACBrLib.Core.DFe
{
    public enum TipoAmbiente
    {
        taProducao = 1,
        taHomologacao = 2
    }

    public enum TipoEmissao
    {
        teNormal = 1,
        teContingencia = 2,
        teSCAN = 3,
        teDPEC = 4,
        teFSDA = 5,
        teSVCAN = 6,
        teSVCRS = 7,
        teSVCSP = 8,
        teOffLine = 9
    }

    public enum SSLType
    {
        LT_all = 0,
        LT_TLSv1_2 = 5
    }

    public enum SSLCryptLib
    {
        cryNone = 0,
        cryWinCrypt = 3
    }

    public enum SSLHttpLib
    {
        httpNone = 0,
        httpWinINet = 1
    }

    public enum SSLXmlSignLib
    {
        xsNone = 0,
        xsLibXml2 = 4
    }

    /// <summary>CSOSN of the Simples Nacional; csosn500 / csosn900 are the same codes under the lower-case names the program also uses.</summary>
    public enum CSOSNIcms
    {
        CSOSN101 = 101,
        CSOSN102 = 102,
        CSOSN103 = 103,
        CSOSN201 = 201,
        CSOSN202 = 202,
        CSOSN203 = 203,
        CSOSN300 = 300,
        CSOSN400 = 400,
        CSOSN500 = 500,
        CSOSN900 = 900,
        csosn500 = CSOSN500,
        csosn900 = CSOSN900
    }

    public enum CSTIcms
    {
        cst00 = 0,
        cst10 = 10,
        cst20 = 20,
        cst30 = 30,
        cst40 = 40,
        cst41 = 41,
        cst50 = 50,
        cst51 = 51,
        cst60 = 60,
        cst70 = 70,
        cst90 = 90
    }

    public enum CSTPIS
    {
        Pis01 = 1,
        Pis02 = 2,
        Pis03 = 3,
        Pis04 = 4,
        Pis05 = 5,
        Pis06 = 6,
        Pis07 = 7,
        Pis08 = 8,
        Pis09 = 9,
        Pis49 = 49,
        Pis50 = 50,
        Pis51 = 51,
        Pis52 = 52,
        Pis53 = 53,
        Pis54 = 54,
        Pis55 = 55,
        Pis56 = 56,
        Pis60 = 60,
        Pis61 = 61,
        Pis62 = 62,
        Pis63 = 63,
        Pis64 = 64,
        Pis65 = 65,
        Pis66 = 66,
        Pis67 = 67,
        Pis70 = 70,
        Pis71 = 71,
        Pis72 = 72,
        Pis73 = 73,
        Pis74 = 74,
        Pis75 = 75,
        Pis98 = 98,
        Pis99 = 99
    }

    public enum CSTCofins
    {
        Cof01 = 1,
        Cof02 = 2,
        Cof03 = 3,
        Cof04 = 4,
        Cof05 = 5,
        Cof06 = 6,
        Cof07 = 7,
        Cof08 = 8,
        Cof09 = 9,
        Cof49 = 49,
        Cof50 = 50,
        Cof51 = 51,
        Cof52 = 52,
        Cof53 = 53,
        Cof54 = 54,
        Cof55 = 55,
        Cof56 = 56,
        Cof60 = 60,
        Cof61 = 61,
        Cof62 = 62,
        Cof63 = 63,
        Cof64 = 64,
        Cof65 = 65,
        Cof66 = 66,
        Cof67 = 67,
        Cof70 = 70,
        Cof71 = 71,
        Cof72 = 72,
        Cof73 = 73,
        Cof74 = 74,
        Cof75 = 75,
        Cof98 = 98,
        Cof99 = 99
    }

    public enum OrigemMercadoria
    {
        oeNacional = 0,
        oeEstrangeiraImportacaoDireta = 1,
        oeEstrangeiraAdquiridaBrasil = 2,
        oeNacionalConteudoImportacaoSuperior40 = 3,
        oeNacionalProcessosBasicos = 4,
        oeNacionalConteudoImportacaoInferiorIgual40 = 5,
        oeEstrangeiraImportacaoDiretaSemSimilar = 6,
        oeEstrangeiraAdquiridaBrasilSemSimilar = 7,
        oeNacionalConteudoImportacaoSuperior70 = 8
    }

    public enum DeterminacaoBaseIcms
    {
        dbiMargemValorAgregado = 0,
        dbiPauta = 1,
        dbiPrecoTabelado = 2,
        dbiValorOperacao = 3
    }

    public enum DeterminacaoBaseIcmsST
    {
        dbisPrecoTabelado = 0,
        dbisListaNegativa = 1,
        dbisListaPositiva = 2,
        dbisListaNeutra = 3,
        dbisMargemValorAgregado = 4,
        dbisPauta = 5,
        dbisValordaOperacao = 6
    }

    public enum DistSchema
    {
        schNenhum = 0,
        ResNFe = 1,
        ProcNFe = 2,
        ResEvento = 3,
        ProcEventoNFe = 4,
        ResCte = 5
    }
}
