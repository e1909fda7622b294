// Stand-in for ACBrLib.Core's INI handling (not served by any package registry): the configuration
// of the native library is kept in an INI file; this class reads and writes such a file and moves a
// configuration object (its sections as nested objects) to and from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ACBrLib.Core
{
    public class ArquivoIni
    {
        private readonly Dictionary<string, Dictionary<string, string>> secoes =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static ArquivoIni Ler(string caminho)
        {
            var ini = new ArquivoIni();
            if (!string.IsNullOrEmpty(caminho) && File.Exists(caminho))
                ini.Carregar(File.ReadAllText(caminho, Encoding.UTF8));
            return ini;
        }

        public static ArquivoIni DeTexto(string texto)
        {
            var ini = new ArquivoIni();
            ini.Carregar(texto ?? "");
            return ini;
        }

        private void Carregar(string texto)
        {
            Dictionary<string, string> atual = null;
            foreach (var bruta in texto.Split('\n'))
            {
                var linha = bruta.TrimEnd('\r');
                if (linha.StartsWith("[") && linha.EndsWith("]"))
                {
                    atual = Secao(linha.Substring(1, linha.Length - 2));
                }
                else if (atual != null && linha.Contains("="))
                {
                    var i = linha.IndexOf('=');
                    atual[linha.Substring(0, i)] = linha.Substring(i + 1);
                }
            }
        }

        public Dictionary<string, string> Secao(string nome)
        {
            if (!secoes.TryGetValue(nome, out var secao))
                secoes[nome] = secao = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return secao;
        }

        public string Valor(string secao, string chave)
        {
            return secoes.TryGetValue(secao, out var s) && s.TryGetValue(chave, out var v) ? v : null;
        }

        public void Gravar(string caminho)
        {
            var pasta = Path.GetDirectoryName(Path.GetFullPath(caminho));
            Directory.CreateDirectory(pasta);
            File.WriteAllText(caminho, ToString(), Encoding.UTF8);
        }

        public override string ToString()
        {
            var texto = new StringBuilder();
            foreach (var secao in secoes.Where(s => s.Value.Count > 0))
            {
                texto.Append('[').Append(secao.Key).Append("]\n");
                foreach (var par in secao.Value)
                    texto.Append(par.Key).Append('=').Append((par.Value ?? "").Replace("\r", "").Replace("\n", "|")).Append('\n');
                texto.Append('\n');
            }
            return texto.ToString();
        }

        /// <summary>
        /// Writes the public read-write properties of a configuration object: plain values to the
        /// section named secao, each nested section object to its own section (secao.Propriedade).
        /// </summary>
        public void Escrever(string secao, object origem)
        {
            foreach (var p in Propriedades(origem))
            {
                var valor = p.GetValue(origem, null);
                if (Simples(p.PropertyType))
                    Secao(secao)[p.Name] = Convert.ToString(valor is Enum e ? (object)Convert.ToInt64(e) : valor, CultureInfo.InvariantCulture);
                else if (valor is IEnumerable lista)
                {
                    var i = 0;
                    foreach (var item in lista)
                        Escrever(secao + "." + p.Name + (++i).ToString("000"), item);
                }
                else if (valor != null)
                    Escrever(secao + "." + p.Name, valor);
            }
        }

        /// <summary>Reads back what Escrever wrote; keys the file lacks leave the property as it is.</summary>
        public void LerPara(string secao, object destino)
        {
            foreach (var p in Propriedades(destino))
            {
                if (Simples(p.PropertyType))
                {
                    var texto = Valor(secao, p.Name);
                    if (texto != null && (texto.Length > 0 || p.PropertyType == typeof(string) || Nullable.GetUnderlyingType(p.PropertyType) != null))
                        p.SetValue(destino, Converter(texto, p.PropertyType), null);
                }
                else
                {
                    var valor = p.GetValue(destino, null);
                    if (valor != null && !(valor is IEnumerable))
                        LerPara(secao + "." + p.Name, valor);
                }
            }
        }

        private static IEnumerable<PropertyInfo> Propriedades(object objeto)
        {
            return objeto.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && (p.CanWrite || !Simples(p.PropertyType)));
        }

        private static bool Simples(Type tipo)
        {
            tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
            return tipo.IsPrimitive || tipo.IsEnum || tipo == typeof(string) || tipo == typeof(decimal) || tipo == typeof(DateTime);
        }

        private static object Converter(string texto, Type tipo)
        {
            tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (tipo == typeof(string))
                return texto;
            if (texto.Length == 0)
                return null;
            if (tipo.IsEnum)
                return Enum.ToObject(tipo, long.Parse(texto, CultureInfo.InvariantCulture));
            return Convert.ChangeType(texto, tipo, CultureInfo.InvariantCulture);
        }
    }
}
