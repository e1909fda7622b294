// Stand-in for ACBrLib.Core.Sat's enums (not served by any package registry): only the members this program
// calls. Values are the codes of the fiscal layouts, so a number cast from the program's own codes
// lands on the same meaning.
namespace ACBrLib.Core.Sat
{
    public enum SATModelo
    {
        satNenhum = 0,
        satDinamico_cdecl = 1,
        satDinamico_stdcall = 2,
        mfe_Integrador_XML = 3
    }

    public enum RegTrib
    {
        SN = 1,
        RPA = 3
    }

    public enum RegTribISSQN
    {
        NenhumDeles = 0
    }

    public enum indRatISSQN
    {
        S = 0,
        N = 1
    }

    public enum TipoExtrato
    {
        Normal = 0
    }
}
