// Part of the ACBrLib.Core stand-in (the library is not served by any package registry): the public
// rules of Brazilian fiscal documents that the stand-in's NF-e and SAT parts share: module-11 check
// digits of access keys and CNPJ / CPF, and the IBGE codes of the states.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ACBrLib.Core.DFe
{
    public static class DocumentoFiscal
    {
        private static readonly Dictionary<string, int> ufs = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["RO"] = 11, ["AC"] = 12, ["AM"] = 13, ["RR"] = 14, ["PA"] = 15, ["AP"] = 16, ["TO"] = 17, ["MA"] = 21, ["PI"] = 22,
            ["CE"] = 23, ["RN"] = 24, ["PB"] = 25, ["PE"] = 26, ["AL"] = 27, ["SE"] = 28, ["BA"] = 29, ["MG"] = 31, ["ES"] = 32,
            ["RJ"] = 33, ["SP"] = 35, ["PR"] = 41, ["SC"] = 42, ["RS"] = 43, ["MS"] = 50, ["MT"] = 51, ["GO"] = 52, ["DF"] = 53
        };

        /// <summary>IBGE code of a state given by its letters ("SP" gives 35) or already by its number; 0 if unknown.</summary>
        public static int CodigoUF(string uf)
        {
            if (string.IsNullOrEmpty(uf))
                return 0;
            if (int.TryParse(uf, out var codigo))
                return codigo;
            return ufs.TryGetValue(uf.Trim(), out codigo) ? codigo : 0;
        }

        /// <summary>Module-11 digit with weights 2 to 9 from the right; a remainder below 2 gives 0.</summary>
        public static int Modulo11(string digitos)
        {
            int soma = 0, peso = 2;
            for (var i = digitos.Length - 1; i >= 0; i--)
            {
                soma += (digitos[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            var resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        /// <summary>Appends the check digit to the 43 digits of an access key.</summary>
        public static string CompletarChave(string chave43)
        {
            return chave43 + Modulo11(chave43);
        }

        public static bool ChaveValida(string chave)
        {
            return chave != null && chave.Length == 44 && chave.All(char.IsDigit) && CompletarChave(chave.Substring(0, 43)) == chave;
        }

        /// <summary>A CNPJ (14 digits) or CPF (11 digits) with valid check digits and not all one digit.</summary>
        public static bool CNPJCPFValido(string documento)
        {
            var d = new string((documento ?? "").Where(char.IsDigit).ToArray());
            if ((d.Length != 14 && d.Length != 11) || d.Distinct().Count() == 1)
                return false;
            return d.Length == 14 ? DigitosCNPJ(d.Substring(0, 12)) == d.Substring(12) : DigitosCPF(d.Substring(0, 9)) == d.Substring(9);
        }

        private static string DigitosCNPJ(string base12)
        {
            var d1 = Modulo11(base12);
            return d1.ToString() + Modulo11(base12 + d1);
        }

        private static string DigitosCPF(string base9)
        {
            string resultado = "", numero = base9;
            for (var n = 0; n < 2; n++)
            {
                int soma = 0;
                for (var i = 0; i < numero.Length; i++)
                    soma += (numero[i] - '0') * (numero.Length + 1 - i);
                var resto = soma % 11;
                var digito = resto < 2 ? 0 : 11 - resto;
                resultado += digito;
                numero += digito;
            }
            return resultado;
        }
    }
}
