// Stand-in for FiscalBr.Common's SPED code lists (only the members this program uses) and its string-to-number helper.
using FiscalBr.Common.Sped;

namespace FiscalBr.Common
{
    public enum CodigoVersaoLeiaute { versao_0012 = 12, versao_0013 = 13, versao_0014 = 14, versao_0015 = 15, versao_0016 = 16, versao_0017 = 17, versao_0018 = 18, versao_0019 = 19 }

    public enum IndCodFinalidadeArquivo { remessaDoArquivoOriginal = 0, remessaDoArquivoSubstituto = 1 }

    public enum IndPerfilArquivo { [Codigo("A")] A, [Codigo("B")] B, [Codigo("C")] C }

    public enum IndTipoAtividade { industrialOuEquiparado = 0, outros = 1 }

    public enum IndMovimento { BlocoComDados = 0, BlocoSemDados = 1 }

    public enum IndMovFisicaItem { sim = 0, nao = 1 }

    public enum IndPeriodoApuracaoIpi { mensal = 0, decendial = 1 }

    public enum SimOuNao { [Codigo("S")] sim, [Codigo("N")] nao }

    public static class StringExtensions
    {
        /// <summary>The digits of the text as a number (a CST or CFOP code); 0 when it holds none.</summary>
        public static int ToInt(this string texto)
        {
            int valor;
            return int.TryParse(texto == null ? "" : new string(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(texto, char.IsDigit))), out valor) ? valor : 0;
        }
    }
}
