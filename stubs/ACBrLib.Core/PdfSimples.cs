// Part of the ACBrLib.Core stand-in (the library is not served by any package registry): the native
// library renders DANFE and receipt layouts; the stand-in renders none, and writes instead a one-page
// PDF listing the lines it is given from the document.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ACBrLib.Core
{
    public static class PdfSimples
    {
        public static void Gravar(string caminho, IEnumerable<string> linhas)
        {
            var texto = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL\n");
            foreach (var linha in linhas.Where(l => l != null))
                texto.Append('(').Append(linha.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            texto.Append("ET");

            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + Encoding.GetEncoding(1252).GetByteCount(texto.ToString()) + " >>\nstream\n" + texto + "\nendstream"
            };

            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            var codificacao = Encoding.GetEncoding(1252);
            for (var i = 0; i < objetos.Length; i++)
            {
                posicoes.Add(codificacao.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            var xref = codificacao.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objetos.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var p in posicoes)
                pdf.Append(p.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objetos.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(caminho)));
            File.WriteAllBytes(caminho, codificacao.GetBytes(pdf.ToString()));
        }
    }
}
