// Stand-in for NFe.Utils.Conversao of the NF-e class library: the code-list conversions this program calls.
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;

namespace NFe.Utils
{
    public static class Conversao
    {
        /// <summary>The two-digit code of an ICMS tax situation ("00", "10", ... "90").</summary>
        public static string CsticmsParaString(Csticms cst)
        {
            return ((int)cst).ToString("00");
        }
    }
}
