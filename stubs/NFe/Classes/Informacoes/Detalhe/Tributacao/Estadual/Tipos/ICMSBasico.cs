// Stand-in for the NF-e class library's ICMS group base and its code lists (origin of the goods, ICMS CST),
// with the members this program reads.
namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos
{
    public abstract class ICMSBasico
    {
    }

    public enum OrigemMercadoria
    {
        OmNacional = 0,
        OmEstrangeiraImportacaoDireta = 1,
        OmEstrangeiraAdquiridaBrasil = 2,
        OmNacionalConteudoImportacaoSuperior40 = 3,
        OmNacionalProcessosBasicos = 4,
        OmNacionalConteudoImportacaoInferiorIgual40 = 5,
        OmEstrangeiraImportacaoDiretaSemSimilar = 6,
        OmEstrangeiraAdquiridaBrasilSemSimilar = 7,
        OmNacionalConteudoImportacaoSuperior70 = 8
    }

    /// <summary>ICMS tax situation codes; each member's number is its two-digit code.</summary>
    public enum Csticms
    {
        Cst00 = 0,
        Cst10 = 10,
        Cst20 = 20,
        Cst30 = 30,
        Cst40 = 40,
        Cst41 = 41,
        Cst50 = 50,
        Cst51 = 51,
        Cst60 = 60,
        Cst70 = 70,
        Cst90 = 90
    }
}
