// Stand-in for ACBrLib.Core.Mail's enums (not served by any package registry): only the members this program
// calls. Values are the codes of the fiscal layouts, so a number cast from the program's own codes
// lands on the same meaning.
namespace ACBrLib.Core.Mail
{
    public enum MimeChar
    {
        UTF_8 = 0,
        ISO_8859_1 = 1
    }
}
