// Stand-in for the NF-e enums the program names under ACBrLib.NFe; they sit in the core assembly
// because NotaFiscal uses them (not served by any package registry): only the members this program
// calls. Values are the codes of the fiscal layouts, so a number cast from the program's own codes
// lands on the same meaning.
namespace ACBrLib.NFe
{
    /// <summary>Payment indicator; ipNenhum leaves the tag out.</summary>
    public enum IndicadorPagamento
    {
        ipNenhum = -1,
        ipVista = 0,
        ipPrazo = 1,
        ipOutras = 2
    }

    public enum CSTIPI
    {
        ipi00 = 0,
        ipi01 = 1,
        ipi02 = 2,
        ipi03 = 3,
        ipi04 = 4,
        ipi05 = 5,
        ipi49 = 49,
        ipi50 = 50,
        ipi51 = 51,
        ipi52 = 52,
        ipi53 = 53,
        ipi54 = 54,
        ipi55 = 55,
        ipi99 = 99
    }

    public enum MotivoDesoneracaoICMS
    {
        mdiTaxi = 1,
        mdiDeficienteFisico = 2,
        mdiProdutorAgropecuario = 3,
        mdiFrotistaLocadora = 4,
        mdiDiplomaticoConsular = 5,
        mdiAmazoniaLivreComercio = 6,
        mdiSuframa = 7,
        mdiVendaOrgaosPublicos = 8,
        mdiOutros = 9,
        mdiDeficienteCondutor = 10,
        mdiDeficienteNaoCondutor = 11,
        mdiOrgaoFomento = 12,
        mdiOlimpiadaRio2016 = 16,
        mdiSolicitadoFisco = 90
    }
}
