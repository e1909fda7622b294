/*
 * Reads a whole file of any type into memory and returns it as Base64 text; read errors propagate
 * to the caller.
 */
#region

using System;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

#endregion

namespace Library.Utils
{
    public static class Imagem
    {
        public static string CaminhoToBase64(string caminho)
        {
            var pdfBytes = File.ReadAllBytes(caminho);
            return Convert.ToBase64String(pdfBytes);
        }
    }
}
