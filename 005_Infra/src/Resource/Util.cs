/*
 * Shared helpers: result envelopes carrying success, message, raw request and response text and
 * HTTP status; the current hour and minute; the most useful message from an exception chain;
 * decimal rounding checks; text helpers for substrings between markers, name initials, money
 * amounts spelled in Portuguese words, delimited-list membership, '.'-formatted decimals and
 * DataTable expression arithmetic; prefix-plus-GUID key strings; and a fixed-width line formatter
 * with a WhatsApp send link. EscreverExtenso splits an amount into three-digit groups, has
 * Escrever_Valor_Extenso spell each group, then adds scale words and currency names. WhatSap
 * stores one line width that its padding and separator methods use.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using System.Globalization;
using System.Net;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Infra.Resource
{
    /// <summary>
    /// Outcome of an operation: Success and Message for the caller, plus the raw Json, Request and
    /// Response text and the HTTP status code.
    /// </summary>
    public class GenericSimpleResult
    {
        public string Message { get; set; }
        public bool Success { get; set; }
        public string Json { get; set; }
        public string Request { get; set; }
        public string Response { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// The same envelope with a typed payload in Result.
    /// </summary>
    public class GenericResult<TResult> : GenericSimpleResult
    {
        public TResult Result { get; set; }
    }

    public static class Hora
    {
        public static TimeSpan ObterHora()
        {
            // Builds "H:M" from the clock and parses it, so seconds and fractions are dropped; at
            // 9:05:47 the text is "9:5" and the result is 09:05:00.
            return TimeSpan.Parse(DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString());
        }
    }

    public static class InnerException
    {
        /// <summary>
        /// An inner message exactly equal to this text is not used; the method falls back to the
        /// outer message instead.
        /// </summary>
        private const string VALIDATION_FAILED_FOR_ONE_ENTITY_VALIDATION_ERRORS = "Validation failed for one or more entities. See 'EntityValidationErrors' property for more details.";
        private const string AN_ERROR_OCORRED_WHILE_EXECUTING_THE_COMAND_DEFINITION = "An error occurred while executing the command definition. See the inner exception for details.";

        /// <summary>
        /// GetInnerExceptionMessage
        /// </summary>
        public static string Exception(Exception ex, bool stackTrace = false)
        {
            // A message containing "Atenção:" is returned untouched, even when stackTrace is true.
            if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("Atenção:"))
                return ex.Message;

            // Seta a Mensagem
            string strResultado = ex.Message;

            // Caso tenha Exceção Interna e a Menssagem seja diferente de {Validation failed for one or more entities}
            if (ex.InnerException != null && ex.InnerException.Message != VALIDATION_FAILED_FOR_ONE_ENTITY_VALIDATION_ERRORS)
            {
                strResultado = ex.InnerException.Message;
            }

            // Caso tenha Exceção Interna na Interna e a Menssagem seja diferente de {Validation failed for one or more entities}
            if (ex.InnerException != null && ex.InnerException.InnerException != null && ex.InnerException.InnerException.Message != VALIDATION_FAILED_FOR_ONE_ENTITY_VALIDATION_ERRORS)
            {
                // The deepest usable level wins. With messages A, B and C nested in that order,
                // the result is C. If C equals the validation text, the result is B. If only B
                // exists and it equals the validation text, the result stays A.
                strResultado = ex.InnerException.InnerException.Message;
            }

            if (stackTrace)
            {
                // StackTrace(ex, true) reads file and line information when symbols are available;
                // frame 0 is where the exception was thrown, and GetFileLineNumber returns 0 when
                // no line information exists.
                var st = new StackTrace(ex, true);
                // Tenta Capturar o StackFrame
                var frame = st.GetFrame(0);
                var line = frame.GetFileLineNumber();
                string frameStackTrace = string.Format(" St: {0}, Frame: {1}, Linha: {2}", st, frame, line);
                strResultado = strResultado + "\n " + frameStackTrace;
            }
            // Retorna Informação
            return strResultado;
        }

        /// <summary>
        /// GetInnerExceptionMessage
        /// </summary>
        public static string ExceptionThread(ThreadExceptionEventArgs ex)
        {
            // Variant for thread-exception handlers; it always appends the stack details.
            return Exception(ex.Exception, true);
        }
    }

    /// <summary>
    /// Metodos Facilitadores de Monetario
    /// </summary>
    public static class Monetario
    {
        /// <summary>
        /// Rounds up to the next whole number. Math.Round gives the nearest integer, rounding
        /// halves to even, and one is added when that result fell below value. So 2.3 gives 3, 2.5
        /// gives 3, 2.0 gives 2 and -2.3 gives -2. A value outside the Int32 range is caught and
        /// returns 0.
        /// </summary>
        public static int ToIntRoundUp(decimal value)
        {
            try
            {
                decimal d = Math.Round(value, 0);
                if (d < value)
                    d += 1;
                return Convert.ToInt32(d);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Verifica se é Valor Inteiro
        /// </summary>
        public static bool IsInteger(decimal value)
        {
            try
            {
                // value % 1 is the fractional part, so 3.00m gives true and 3.5m gives false.
                return value % 1 == 0;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Classe de Todas as Extensões e Funções Especiais em Textos
    /// </summary>
    public class Texto
    {
        /// <summary>
        /// Obtem String entre StrInicio e StrFinal
        /// </summary>
        public static string StringEntreString(string Texto, string StrInicio, string StrFinal = "")
        {
            try
            {
                int posicaoInicio = Texto.IndexOf(StrInicio);
                // Returns empty when StrInicio does not occur in the text.
                if (posicaoInicio == -1)
                    return "";
                int posicaoFinal = Texto.IndexOf(StrFinal, posicaoInicio);
                // A missing end marker, or one found at the start position, moves the end to the
                // text length, so everything after StrInicio is returned.
                if ((posicaoInicio == posicaoFinal) | posicaoFinal == -1)
                    posicaoFinal = Texto.Length;
                if (posicaoInicio >= 0)
                    posicaoInicio += StrInicio.Length;
                if (posicaoFinal > 0)
                    posicaoFinal += StrFinal.Length;
                // For example, "abc[xy]z" with "[" and "]": start 3 becomes 4, end 6 becomes 7,
                // and length is 7 - 4 - 1 = 2, giving "xy". With no StrFinal, IndexOf("") returns
                // the start position, so the rest of the text after StrInicio is returned.
                int length = posicaoFinal - posicaoInicio - StrFinal.Length;
                return posicaoFinal > posicaoInicio && length > 0 ? Texto.Substring(posicaoInicio, length) : "";
            }
            catch (Exception ex)
            {
                // Any exception, such as a null argument, yields an empty string.
                return "";
            }
        }

        /// <summary>
        /// Extrai as iniciais de um nome, descartando sufixos.
        /// 
        /// @returns As 2 primeiras iniciais de um nome com base em 3 padrões de formatação.
        /// O nome inteiro é convertido em maiúsculas em todos os retornos.
        /// </summary>
        /// <param name="name">a string contendo o nome do qual extrair as iniciais</param>
        /// <returns>as 2 primeiras iniciais do nome com base em 3 padrões de formatação - antes de mudar para maiúsculas.</returns>
        public static string ExtractInitialsFromName(string name)
        {
            // Removes punctuation, symbols, control characters and digits, so "José da Silva Jr."
            // becomes "José da Silva Jr".
            string semSimbolos = Regex.Replace(name, "[\\p{P}\\p{S}\\p{C}\\p{N}]+", "");
            string nomeLimpo = Regex.Replace(Regex.Replace(semSimbolos, "\\p{Z}+", " ").Trim(), "\\s+(?:[JS]R|I{1,3}|I[VX]|VI{0,3})$", "", RegexOptions.IgnoreCase);
            RegexOptions options = RegexOptions.Singleline;
            // For one to three words, this keeps the first letter of the first word and the first
            // letter of the last word: "José da Silva" gives "JS", "Ana Souza" gives "AS" and
            // "Maria" gives "M". Longer names don't match, so Replace keeps them whole and the cut
            // below takes their first two letters.
            string pattern = "^(\\p{L})[^\\s]*(?:\\s+(?:\\p{L}+\\s+(?=\\p{L}))?(?:(\\p{L})\\p{L}*)?)?$";
            string replacement = "$1$2";
            string iniciais = Regex.Replace(nomeLimpo, pattern, replacement, options).Trim();
            if (iniciais.Length > 2)
                iniciais = iniciais.Substring(0, 2);
            return iniciais.ToUpperInvariant();
        }

        /// <summary>
        /// EscreverExtenso
        /// </summary>
        public static string EscreverExtenso(decimal valor)
        {
            // Accepts amounts above zero and below one quadrillion, that is, at most 15 integer
            // digits; anything else returns a fixed message instead of words.
            if (valor <= 0M | valor >= 1000000000000000M)
            {
                return "Valor não suportado pelo sistema.";
            }
            else
            {
                // Fixed 18-character layout: 15 integer digits in five groups of three at
                // positions 0, 3, 6, 9 and 12, the current culture's decimal separator at 15, and
                // cents at 16 and 17. For example, 1234.5 gives "000000000001234", the separator,
                // then "50".
                string strValor = valor.ToString("000000000000000.00");
                string extenso = string.Empty;

                // Each pass spells one group and then appends its scale word. At i = 15 the slice
                // is the separator plus the cents, which Convert.ToDecimal reads as a fraction
                // such as 0.05; Escrever_Valor_Extenso scales that back to 5.
                for (int i = 0; i <= 15; i += 3)
                {
                    extenso += Escrever_Valor_Extenso(Convert.ToDecimal(strValor.Substring(i, 3)));

                    // A scale word follows a group only when that group is non-zero, and " E " is
                    // added only when some lower part of the integer is non-zero.
                    if (i == 0 & extenso != string.Empty)
                    {
                        if (Convert.ToInt32(strValor.Substring(0, 3)) == 1)
                            extenso += " TRILHÃO" + ((Convert.ToDecimal(strValor.Substring(3, 12)) > 0) ? " E " : string.Empty);
                        else if (Convert.ToInt32(strValor.Substring(0, 3)) > 1)
                            extenso += " TRILHÕES" + ((Convert.ToDecimal(strValor.Substring(3, 12)) > 0) ? " E " : string.Empty);
                    }
                    else if (i == 3 & extenso != string.Empty)
                    {
                        if (Convert.ToInt32(strValor.Substring(3, 3)) == 1)
                            extenso += " BILHÃO" + ((Convert.ToDecimal(strValor.Substring(6, 9)) > 0) ? " E " : string.Empty);
                        else if (Convert.ToInt32(strValor.Substring(3, 3)) > 1)
                            extenso += " BILHÕES" + ((Convert.ToDecimal(strValor.Substring(6, 9)) > 0) ? " E " : string.Empty);
                    }
                    else if (i == 6 & extenso != string.Empty)
                    {
                        if (Convert.ToInt32(strValor.Substring(6, 3)) == 1)
                            extenso += " MILHÃO" + ((Convert.ToDecimal(strValor.Substring(9, 6)) > 0) ? " E " : string.Empty);
                        else if (Convert.ToInt32(strValor.Substring(6, 3)) > 1)
                            extenso += " MILHÕES" + ((Convert.ToDecimal(strValor.Substring(9, 6)) > 0) ? " E " : string.Empty);
                    }
                    else if (i == 9 & extenso != string.Empty)
                        if (Convert.ToInt32(strValor.Substring(9, 3)) > 0)
                            extenso += " MIL" + ((Convert.ToDecimal(strValor.Substring(12, 3)) > 0) ? " E " : string.Empty);

                    // After the last integer group, an amount ending exactly on a million, billion
                    // or trillion gets " DE" before the currency name, so 1000000 reads "UM MILHÃO
                    // DE REAIS". The Length > 8 check keeps the suffix tests inside the string.
                    if (i == 12)
                    {
                        if (extenso.Length > 8)
                            if (extenso.Substring(extenso.Length - 6, 6) == "BILHÃO" | extenso.Substring(extenso.Length - 6, 6) == "MILHÃO")
                                extenso += " DE";
                            else if (extenso.Substring(extenso.Length - 7, 7) == "BILHÕES" | extenso.Substring(extenso.Length - 7, 7) == "MILHÕES" | extenso.Substring(extenso.Length - 8, 7) == "TRILHÕES")
                                extenso += " DE";
                            else if (extenso.Substring(extenso.Length - 8, 8) == "TRILHÕES")
                                extenso += " DE";

                        // The currency name depends on the whole integer part: exactly 1 gives
                        // REAL, more gives REAIS, and zero (cents only) gives none.
                        if (Convert.ToInt64(strValor.Substring(0, 15)) == 1)
                            extenso += " REAL";
                        else if (Convert.ToInt64(strValor.Substring(0, 15)) > 1)
                            extenso += " REAIS";

                        // The joining " E " is added only when words already precede it, so 0.50
                        // reads "CINQUENTA CENTAVOS" with no leading E.
                        if (Convert.ToInt32(strValor.Substring(16, 2)) > 0 && extenso != string.Empty)
                            extenso += " E ";
                    }
                    // The cents name is CENTAVO for 1 and CENTAVOS for 2 to 99; with 1.05 the full
                    // result is "UM REAL E CINCO CENTAVOS".
                    if (i == 15)
                    {
                        if (Convert.ToInt32(strValor.Substring(16, 2)) == 1)
                            extenso += " CENTAVO";
                        else if (Convert.ToInt32(strValor.Substring(16, 2)) > 1)
                            extenso += " CENTAVOS";
                    }
                }
                return extenso;
            }
        }

        /// <summary>
        /// Escrever_Valor_Extenso
        /// </summary>
        public static string Escrever_Valor_Extenso(decimal valor)
        {
            // se for menor ou igual a ZERO, retorna VAZIO
            if (valor <= 0)
                return string.Empty;

            // Valor
            string Valor_Retorno = string.Empty;// conterá o valor por extenso

            // A fraction below 1 is read as cents: 0.05 times 100 gives 5.
            if (valor > 0 & valor < 1)
                valor *= 100;

            // Pads to three digits, so 7 becomes "007", and reads hundreds, tens and units from
            // it; only these three digits are spelled.
            string strValor = valor.ToString("000");
            int centena = Convert.ToInt32(strValor.Substring(0, 1));// primeiro digito a esquerda
            int dezena = Convert.ToInt32(strValor.Substring(1, 1));// segundo digito a esquerda
            int unidade = Convert.ToInt32(strValor.Substring(2, 1));// terceiro digito a esquerda

            // CENTENA
            if (centena == 1)
                Valor_Retorno += (dezena + unidade == 0) ? "CEM" : "CENTO"; //se o valor de dezena + o valor de unidade == 0, significa que o valor é 100, então "CEM", senão cento
            else if (centena == 2)
                Valor_Retorno += "DUZENTOS";
            else if (centena == 3)
                Valor_Retorno += "TREZENTOS";
            else if (centena == 4)
                Valor_Retorno += "QUATROCENTOS";
            else if (centena == 5)
                Valor_Retorno += "QUINHENTOS";
            else if (centena == 6)
                Valor_Retorno += "SEISCENTOS";
            else if (centena == 7)
                Valor_Retorno += "SETECENTOS";
            else if (centena == 8)
                Valor_Retorno += "OITOCENTOS";
            else if (centena == 9)
                Valor_Retorno += "NOVECENTOS";

            // DEZENA
            if (dezena == 1)
            {
                // Ten to nineteen are single words, so the units digit is consumed here and
                // skipped below; 115 gives "CENTO E QUINZE".
                if (unidade == 0)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "DEZ";
                else if (unidade == 1)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "ONZE";
                else if (unidade == 2)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "DOZE";
                else if (unidade == 3)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "TREZE";
                else if (unidade == 4)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "QUATORZE";
                else if (unidade == 5)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "QUINZE";
                else if (unidade == 6)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "DEZESSEIS";
                else if (unidade == 7)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "DEZESSETE";
                else if (unidade == 8)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "DEZOITO";
                else if (unidade == 9)
                    Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "DEZENOVE";
            }
            else if (dezena == 2)
                Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "VINTE";
            else if (dezena == 3)
                Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "TRINTA";
            else if (dezena == 4)
                Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "QUARENTA";
            else if (dezena == 5)
                Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "CINQUENTA";
            else if (dezena == 6)
                Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "SESSENTA";
            else if (dezena == 7)
                Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "SETENTA";
            else if (dezena == 8)
                Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "OITENTA";
            else if (dezena == 9)
                Valor_Retorno += (centena > 0 ? " E " : string.Empty) + "NOVENTA";

            // UNIDADE
            if (strValor.Substring(1, 1) != "1" & unidade != 0 & Valor_Retorno != string.Empty)
                Valor_Retorno += " E ";

            // Outside the teens, the units word follows, joined by " E " when anything precedes
            // it: 121 gives "CENTO E VINTE E UM", 100 gives "CEM" and 7 gives "SETE".
            if (strValor.Substring(1, 1) != "1")
            {
                if (unidade == 1)
                    Valor_Retorno += "UM";
                else if (unidade == 2)
                    Valor_Retorno += "DOIS";
                else if (unidade == 3)
                    Valor_Retorno += "TRÊS";
                else if (unidade == 4)
                    Valor_Retorno += "QUATRO";
                else if (unidade == 5)
                    Valor_Retorno += "CINCO";
                else if (unidade == 6)
                    Valor_Retorno += "SEIS";
                else if (unidade == 7)
                    Valor_Retorno += "SETE";
                else if (unidade == 8)
                    Valor_Retorno += "OITO";
                else if (unidade == 9)
                    Valor_Retorno += "NOVE";
            }

            return Valor_Retorno;
        }

        /// <summary>
        /// VerificaValorDentroStringArray
        /// </summary>
        public static bool VerificaValorDentroStringArray(string array, string valor, char tipo = ';')
        {
            // Splits on tipo and compares each part exactly, without trimming or case folding:
            // ("1;2;3", "2") gives true, but ("1; 2", "2") gives false.
            return array.Split(tipo).Any(x => x == valor);
        }

        public static string GetValorFormatadoAmericao(decimal valor)
        {
            // en-US uses '.' as the decimal separator and the general format adds no grouping, so
            // 1234.5m gives "1234.5" whatever the machine's culture.
            var ci = new CultureInfo("en-US");
            return valor.ToString(ci);
        }

        /// <summary>
        /// Evaluates expression with DataColumn.Expression syntax by placing it in a computed
        /// decimal column of a one-row table and reading that row; for example, "2*3+1" gives 7.
        /// </summary>
        public static decimal CalculoFormula(string expression)
        {
            DataTable table = new DataTable();
            DataColumn column = new DataColumn();
            column.ColumnName = "MyColumn";
            column.Expression = expression;
            column.DataType = typeof(decimal);
            table.Columns.Add(column);
            DataRow row = table.NewRow();
            table.Rows.Add(row);
            return (decimal)table.Rows[0]["MyColumn"];
        }
    }

    /// <summary>
    /// Classe de Todas as Extensões e Funções Auxiliares de Hash
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Hash para IposWeb
        /// </summary>
        public static string GetHashIposWeb(Guid guid)
        {
            // Not a digest: the result is a fixed prefix followed by the GUID's 32 hex digits in
            // upper case, without hyphens. The other GUID methods here differ only in their
            // prefix.
            return "<IPOSWEB_HASH_KEY>" + guid.ToString().Replace("-", "").ToUpper();
        }

        /// <summary>
        /// Hash para IzzyGO
        /// </summary>
        public static string GetHashIzzyGO(Guid guid)
        {
            return "<IZZYGO_HASH_KEY>" + guid.ToString().Replace("-", "").ToUpper();
        }


        /// <summary>
        /// Hash para Empresa IzzyGO
        /// </summary>
        public static string GetHashIzzyGOEmpresa(Guid guid)
        {
            return "<IZZYGO_EMPRESA_HASH_KEY>" + guid.ToString().Replace("-", "").ToUpper();
        }

        /// <summary>
        /// Hash para Empresa SolvoLix
        /// </summary>
        public static string GetHashSolvoLixEmpresa(Guid guid)
        {
            return "<SOLVOLIX_EMPRESA_HASH_KEY>" + guid.ToString().Replace("-", "").ToUpper();
        }


        /// <summary>
        /// Hash para Entrada do Cardápio Digital
        /// </summary>
        public static string GetHashCardapioDigitalEntrada(Guid guid)
        {
            return "<CARDAPIO_DIGITAL_ENTRADA_HASH_KEY>" + guid.ToString().Replace("-", "").ToUpper();
        }

        /// <summary>
        /// Hash para Saída do Cardápio Digital
        /// </summary>
        public static string GetHashCardapioDigitalSaida(Guid guid)
        {
            return "<CARDAPIO_DIGITAL_SAIDA_HASH_KEY>" + guid.ToString().Replace("-", "").ToUpper();
        }


        /// <summary>
        /// Hash para Monitoramento
        /// </summary>
        public static string GetHashMonitoramento(string guid)
        {
            // Takes a string, so any text is accepted; both '-' and '+' are removed before
            // upper-casing.
            return "<MONITORAMENTO_HASH_KEY>" + guid.Replace("-", "").Replace("+", "").ToUpper();
        }
    }

    /// <summary>
    /// Classe de Obter Link e Mensagem para o WHatSapp
    /// </summary>
    public class WhatSap
    {
        /// <summary>
        /// Line width in characters, used by PadCenter, NewLine and the separator methods.
        /// </summary>
        private int columnsscaled;
        /// <summary>
        /// Characters repeated across the full width by SingleSep, DoubleSep and UnderlineSep.
        /// </summary>
        private string sepsingle = "-";
        private string sepdouble = "=";
        private string underline = "_";

        /// <summary>
        /// WhatSap
        /// </summary>
        public WhatSap(int columnsScaled)
        {
            columnsscaled = columnsScaled;
        }

        /// <summary>
        /// Link do what sap
        /// </summary>
        public static string Link(string numero, string mensagem)
        {
            // The text parameter is appended only when a message is given; numero is inserted
            // exactly as passed.
            if (!string.IsNullOrEmpty(mensagem))
                mensagem = "&text=" + mensagem;
            return string.Format("https://api.whatsapp.com/send?phone={0}{1}", numero, mensagem);
        }

        /// <summary>
        /// PadCenter
        /// </summary>
        public string PadCenter(string s, int count = -1, char padingchar = ' ')
        {
            // -1 means use the instance's line width.
            if (count == -1)
                count = columnsscaled;
            // Left-pads so the text sits in the middle, with any odd space going to the right.
            // Width 10 with "abc" gives (10 - 3) / 2 + 3 = 6, so three spaces, "abc", then four
            // spaces. Text longer than the width comes back unpadded.
            int larguraAteTexto = (count - s.Length) / 2 + s.Length;
            return NewLine(s.PadLeft(larguraAteTexto, padingchar).PadRight(count, padingchar));
        }

        /// <summary>
        /// NewLine
        /// </summary>
        public string NewLine(string s)
        {
            // '»' splits a line into a left part and a right part, and the right part is pushed to
            // the end of the line. With width 20, "Total»12,50" gives "Total" padded to 14, a
            // space, then "12,50", 20 characters in all. Text without '»' is returned as is.
            if (s.IndexOf('»') >= 0)
            {
                char preenchimento;
                int index = s.IndexOf('»');
                string esquerda = s.Substring(0, index);
                string direita = s.Substring(index + 1);
                // A left part starting with "--" is filled with dashes instead of spaces.
                if (esquerda.StartsWith("--"))
                    preenchimento = '-';
                else
                    preenchimento = ' ';
                int count = columnsscaled - (direita.Length + 1);
                // When the left part is longer than the room left, it is cut to fit; if that left
                // part is empty, only the right part is returned.
                s = count < esquerda.Length ? (!string.IsNullOrEmpty(esquerda) ? esquerda.Substring(0, count) + " " + direita : direita) : esquerda.PadRight(count, preenchimento) + " " + direita;
            }
            return s;
        }

        /// <summary>
        /// SingleSep
        /// </summary>
        public string SingleSep()
        {
            // Repeats the character once per column; the line contains no '»', so NewLine returns
            // it unchanged.
            string linha = "";
            for (int index = 1; index <= columnsscaled; ++index)
                linha += sepsingle;
            return NewLine(linha);
        }

        /// <summary>
        /// DoubleSep
        /// </summary>
        public string DoubleSep()
        {
            string linha = "";
            for (int index = 1; index <= columnsscaled; ++index)
                linha += sepdouble;
            return NewLine(linha);
        }

        /// <summary>
        /// UnderlineSep
        /// </summary>
        public string UnderlineSep()
        {
            string linha = "";
            for (int index = 1; index <= columnsscaled; ++index)
                linha += underline;
            return NewLine(linha);
        }
    }
}
