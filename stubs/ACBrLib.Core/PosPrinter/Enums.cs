// Stand-in for ACBrLib.Core.PosPrinter's enums (not served by any package registry): only the members this program
// calls. Values are the codes of the fiscal layouts, so a number cast from the program's own codes
// lands on the same meaning.
namespace ACBrLib.Core.PosPrinter
{
    public enum ACBrPosPrinterModelo
    {
        ppTexto = 0,
        Epson = 1,
        ppEscDaruma = 4
    }

    public enum PosPaginaCodigo
    {
        pcNone = 0,
        pc437 = 1,
        pc850 = 2
    }
}
