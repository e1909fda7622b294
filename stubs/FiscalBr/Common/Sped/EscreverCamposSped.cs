// Stand-in for FiscalBr's SPED line writer: turns one register into its "|REG|field|...|" line.
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FiscalBr.Common.Sped
{
    public static class EscreverCamposSped
    {
        /// <summary>
        /// Writes the register's fields in layout order; positions without a property, and null values, are
        /// written empty. Text has its pipes and line breaks replaced and is trimmed. With validar set, each
        /// required field left empty and each unset date is named in erros (the line is still returned).
        /// </summary>
        public static string EscreverCampos(RegistroSped registro, out string erros, DateTime dataReferencia, bool validar)
        {
            if (registro == null) throw new ArgumentNullException(nameof(registro));

            var campos = new string[registro.QuantidadeCampos + 1];
            campos[1] = registro.Reg;
            var problemas = new StringBuilder();

            foreach (var prop in registro.GetType().GetProperties())
            {
                var campo = (CampoAttribute)prop.GetCustomAttributes(typeof(CampoAttribute), true).FirstOrDefault();
                if (campo == null) continue;

                var texto = Formatar(prop.GetValue(registro, null), campo);
                campos[campo.Ordem] = texto;

                if (validar && string.IsNullOrEmpty(texto) && (campo.Obrigatorio || prop.PropertyType == typeof(DateTime)))
                    problemas.AppendFormat("Registro {0}: campo {1} ({2}) não informado. ", registro.Reg, campo.Ordem, prop.Name);
            }

            erros = problemas.ToString().Trim();
            return "|" + string.Join("|", campos.Skip(1).Select(c => c ?? "")) + "|";
        }

        private static string Formatar(object valor, CampoAttribute campo)
        {
            if (valor == null) return "";

            if (valor is DateTime data)
                return data == DateTime.MinValue ? "" : data.ToString(campo.Formato ?? "ddMMyyyy", CultureInfo.InvariantCulture);

            if (valor is decimal numero)
                return numero.ToString("F" + campo.Decimais, CultureInfo.InvariantCulture).Replace('.', ',');

            if (valor is Enum)
            {
                var membro = valor.GetType().GetField(valor.ToString());
                var codigo = membro == null ? null : (CodigoAttribute)membro.GetCustomAttributes(typeof(CodigoAttribute), false).FirstOrDefault();
                if (codigo != null) return codigo.Valor;
                valor = Convert.ToInt32(valor);
            }

            if (valor is int inteiro)
                return campo.Digitos > 0 ? inteiro.ToString(CultureInfo.InvariantCulture).PadLeft(campo.Digitos, '0') : inteiro.ToString(CultureInfo.InvariantCulture);

            return Convert.ToString(valor, CultureInfo.InvariantCulture).Replace('|', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
        }
    }

    /// <summary>Code written for an enum member whose SPED code is not its number ("S"/"N", "A"/"B"/"C").</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CodigoAttribute : Attribute
    {
        public CodigoAttribute(string valor) { Valor = valor; }

        public string Valor { get; private set; }
    }
}
