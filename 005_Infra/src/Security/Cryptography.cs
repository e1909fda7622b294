using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Infra.Security
{
    /// <summary>
    /// Reversible encryption of the values the program keeps in its own tables and messages
    /// (connection names, tokens, passwords of integrations). Written for this build: AES-256 in
    /// CBC mode, the key derived by SHA-256 from the appSettings value "ChaveCriptografia", the
    /// result being Base64 of the random IV followed by the cipher text. It reads only what it
    /// wrote itself with the same key.
    /// </summary>
    public static class Cryptography
    {
        public const string ChaveConfiguracao = "ChaveCriptografia";

        public static string Codificar(string texto) { return Cifrar(texto); }

        public static string Decodificar(string texto) { return Decifrar(texto); }

        public static string Criptografar(string texto) { return Cifrar(texto); }

        public static string Descriptografar(string texto) { return Decifrar(texto); }

        private static byte[] Chave()
        {
            var chave = ConfigurationManager.AppSettings[ChaveConfiguracao];
            if (string.IsNullOrEmpty(chave))
                throw new InvalidOperationException("Chave de criptografia não configurada (appSettings " + ChaveConfiguracao + ").");
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(chave));
        }

        private static string Cifrar(string texto)
        {
            if (texto == null) return null;
            using (var aes = Aes.Create())
            {
                aes.Key = Chave();
                aes.GenerateIV();
                using (var saida = new MemoryStream())
                {
                    saida.Write(aes.IV, 0, aes.IV.Length);
                    using (var cifra = new CryptoStream(saida, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var dados = Encoding.UTF8.GetBytes(texto);
                        cifra.Write(dados, 0, dados.Length);
                    }
                    return Convert.ToBase64String(saida.ToArray());
                }
            }
        }

        private static string Decifrar(string texto)
        {
            if (texto == null) return null;
            var dados = Convert.FromBase64String(texto);
            using (var aes = Aes.Create())
            {
                aes.Key = Chave();
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(dados, iv, iv.Length);
                aes.IV = iv;
                using (var decifra = aes.CreateDecryptor())
                {
                    var claro = decifra.TransformFinalBlock(dados, iv.Length, dados.Length - iv.Length);
                    return Encoding.UTF8.GetString(claro);
                }
            }
        }
    }
}
