using System;
using System.Configuration;
using System.IO;

namespace Infra.Resource
{
    /// <summary>
    /// Images a company uploaded, stored in a folder per company under the folder that the
    /// "CaminhoImagens" setting names (the application's "Imagens" folder by default).
    /// </summary>
    public static class Imagem
    {
        /// <summary>The image file's content in base 64; empty when the file is not there.</summary>
        public static string ImageToBase64(Guid empresaGuid, string nomeArquivo)
        {
            return ImageToBase64(empresaGuid.ToString(), nomeArquivo);
        }

        public static string ImageToBase64(string empresaGuid, string nomeArquivo)
        {
            if (string.IsNullOrEmpty(nomeArquivo))
                return "";

            var raiz = ConfigurationManager.AppSettings["CaminhoImagens"];
            if (string.IsNullOrEmpty(raiz))
                raiz = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Imagens");

            var caminho = Path.Combine(raiz, empresaGuid ?? "", Path.GetFileName(nomeArquivo));
            return File.Exists(caminho) ? Convert.ToBase64String(File.ReadAllBytes(caminho)) : "";
        }
    }
}
