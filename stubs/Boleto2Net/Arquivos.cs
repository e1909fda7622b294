// Stand-in for Boleto2Net's CNAB files: the remittance file written from the slips and the bank's return file read into slips.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Boleto2Net
{
    public class ArquivoRemessa
    {
        private readonly IBanco banco;
        private readonly TipoArquivo tipo;
        private readonly int numeroArquivo;

        public ArquivoRemessa(IBanco banco, TipoArquivo tipoArquivo, int numeroArquivoRemessa)
        {
            this.banco = banco;
            tipo = tipoArquivo;
            numeroArquivo = numeroArquivoRemessa;
        }

        /// <summary>Writes header, one detail per slip (CNAB240: segments P and Q) and trailer, then closes the stream.</summary>
        public void GerarArquivoRemessa(Boletos boletos, Stream arquivo)
        {
            if (boletos == null || boletos.Count == 0) throw new InvalidOperationException("Nenhum boleto para a remessa.");
            var cedente = banco.Cedente;
            var hoje = DateTime.Now;
            using (var escritor = new StreamWriter(arquivo, Encoding.ASCII))
            {
                int seq = 0;
                Action<string> linha = l => { escritor.Write(l); escritor.Write("\r\n"); };
                // Both layouts below use one generic form for every bank code. Boleto2Net instead
                // writes the remittance through each bank's own CNAB240 or CNAB400 layout.
                if (tipo == TipoArquivo.CNAB400)
                {
                    linha(Campo("01REMESSA01" + "COBRANCA".PadRight(15) + A(cedente.Codigo, 20) + A(cedente.Nome, 30) + N(banco.Codigo, 3) + A(banco.Nome, 15) + hoje.ToString("ddMMyy"), 394) + N(++seq, 6));
                    foreach (var b in boletos)
                        linha(Campo("1" + (Doc(cedente.CPFCNPJ).Length > 11 ? "02" : "01") + N(Doc(cedente.CPFCNPJ), 14) + A(cedente.Codigo, 20) + A(b.NumeroDocumento, 25)
                            + N(b.NossoNumero, 11) + A(b.NossoNumeroDV, 1) + "01" + A(b.NumeroDocumento, 10) + b.DataVencimento.ToString("ddMMyy") + Valor(b.ValorTitulo, 13)
                            + N(banco.Codigo, 3) + A(b.EspecieDocumento.ToString(), 2) + b.DataProcessamento.ToString("ddMMyy")
                            + (Doc(b.Sacado.CPFCNPJ).Length > 11 ? "02" : "01") + N(Doc(b.Sacado.CPFCNPJ), 14) + A(b.Sacado.Nome, 40) + Endereco(b.Sacado), 394) + N(++seq, 6));
                    linha(Campo("9", 394) + N(++seq, 6));
                }
                else
                {
                    var b3 = N(banco.Codigo, 3);
                    linha(Campo(b3 + "0000" + "0" + new string(' ', 9) + (Doc(cedente.CPFCNPJ).Length > 11 ? "2" : "1") + N(Doc(cedente.CPFCNPJ), 14) + A(cedente.Codigo, 20)
                        + A(cedente.Nome, 30) + A(banco.Nome, 30) + "1" + hoje.ToString("ddMMyyyyHHmmss") + N(numeroArquivo, 6), 240));
                    linha(Campo(b3 + "0001" + "1R01", 240));
                    int registros = 0;
                    foreach (var b in boletos)
                    {
                        linha(Campo(b3 + "0001" + "3" + N(++registros, 5) + "P 01" + A(cedente.Codigo, 20) + N(b.NossoNumero, 11) + A(b.NossoNumeroDV, 1)
                            + A(b.NumeroDocumento, 15) + b.DataVencimento.ToString("ddMMyyyy") + Valor(b.ValorTitulo, 15) + A(b.EspecieDocumento.ToString(), 2) + b.DataProcessamento.ToString("ddMMyyyy"), 240));
                        linha(Campo(b3 + "0001" + "3" + N(++registros, 5) + "Q 01" + (Doc(b.Sacado.CPFCNPJ).Length > 11 ? "2" : "1") + N(Doc(b.Sacado.CPFCNPJ), 15) + A(b.Sacado.Nome, 40) + Endereco(b.Sacado), 240));
                    }
                    linha(Campo(b3 + "0001" + "5" + new string(' ', 9) + N(registros + 2, 6), 240));
                    linha(Campo(b3 + "9999" + "9" + new string(' ', 9) + N(1, 6) + N(registros + 4, 6), 240));
                }
            }
        }

        private static string Endereco(Sacado s)
        {
            var e = s.Endereco ?? new Endereco();
            return A((e.LogradouroEndereco + " " + e.LogradouroNumero).Trim(), 40) + A(e.Bairro, 12) + N(Doc(e.CEP), 8) + A(e.Cidade, 15) + A(e.UF, 2);
        }

        internal static string Doc(string texto) { return new string((texto ?? "").Where(char.IsDigit).ToArray()); }
        private static string A(string texto, int tamanho) { texto = (texto ?? "").Replace("\r", " ").Replace("\n", " "); return texto.Length > tamanho ? texto.Substring(0, tamanho) : texto.PadRight(tamanho); }
        private static string N(long numero, int tamanho) { return N(numero.ToString(CultureInfo.InvariantCulture), tamanho); }
        private static string N(string numero, int tamanho) { numero = Doc(numero); return numero.Length > tamanho ? numero.Substring(numero.Length - tamanho) : numero.PadLeft(tamanho, '0'); }
        private static string Valor(decimal valor, int tamanho) { return N((long)Math.Round(valor * 100), tamanho); }
        private static string Campo(string texto, int tamanho) { return texto.Length > tamanho ? texto.Substring(0, tamanho) : texto.PadRight(tamanho); }
    }

    public class ArquivoRetorno
    {
        private readonly IBanco banco;
        private readonly TipoArquivo tipo;

        public ArquivoRetorno(IBanco banco, TipoArquivo tipoArquivo, bool lerHeaderComoBoleto)
        {
            this.banco = banco;
            tipo = tipoArquivo;
        }

        /// <summary>
        /// Reads the bank's return file: in CNAB400 each detail line (type 1) is one slip; in CNAB240 segment T opens a slip and
        /// the segment U that follows completes its amounts and dates. Header and trailer lines are skipped.
        /// </summary>
        public Boletos LerArquivoRetorno(Stream arquivo)
        {
            var boletos = new Boletos { Banco = banco };
            using (var leitor = new StreamReader(arquivo, Encoding.ASCII))
            {
                string l;
                Boleto atual = null;
                while ((l = leitor.ReadLine()) != null)
                {
                    // Fields are read from the same fixed positions whatever the bank. Boleto2Net
                    // reads the return file with each bank's own layout.
                    if (tipo == TipoArquivo.CNAB400)
                    {
                        if (l.Length < 400 || l[0] != '1') continue;
                        var b = new Boleto(banco)
                        {
                            NossoNumero = Txt(l, 71, 12).Trim(),
                            CodigoOcorrencia = Txt(l, 109, 2),
                            DataProcessamento = Data(Txt(l, 111, 6)),
                            NumeroDocumento = Txt(l, 117, 10).Trim(),
                            DataVencimento = Data(Txt(l, 147, 6)),
                            ValorTitulo = Valor(Txt(l, 153, 13)),
                            ValorTarifas = Valor(Txt(l, 176, 13)),
                            ValorPago = Valor(Txt(l, 254, 13)),
                            ValorJurosDia = Valor(Txt(l, 267, 13)),
                            DataCredito = Data(Txt(l, 296, 6)),
                        };
                        b.ValorPagoCredito = b.ValorPago - b.ValorTarifas;
                        boletos.Add(b);
                    }
                    else
                    {
                        if (l.Length < 240 || l[7] != '3') continue;
                        if (l[13] == 'T')
                        {
                            atual = new Boleto(banco)
                            {
                                CodigoOcorrencia = Txt(l, 16, 2),
                                NossoNumero = Txt(l, 38, 20).Trim(),
                                NumeroDocumento = Txt(l, 59, 15).Trim(),
                                DataVencimento = Data(Txt(l, 74, 8)),
                                ValorTitulo = Valor(Txt(l, 82, 15)),
                                ValorTarifas = Valor(Txt(l, 199, 15)),
                            };
                            boletos.Add(atual);
                        }
                        else if (l[13] == 'U' && atual != null)
                        {
                            atual.ValorJurosDia = Valor(Txt(l, 18, 15));
                            atual.ValorPago = Valor(Txt(l, 78, 15));
                            atual.ValorPagoCredito = Valor(Txt(l, 93, 15));
                            atual.DataProcessamento = Data(Txt(l, 138, 8));
                            atual.DataCredito = Data(Txt(l, 146, 8));
                            atual = null;
                        }
                    }
                }
            }
            return boletos;
        }

        /// <summary>Text at a 1-based position, as the CNAB manuals number them.</summary>
        private static string Txt(string linha, int posicao, int tamanho) { return linha.Substring(posicao - 1, tamanho); }

        private static decimal Valor(string texto) { long v; return long.TryParse(texto, out v) ? v / 100m : 0m; }

        private static DateTime Data(string texto)
        {
            DateTime d;
            var formato = texto.Length == 8 ? "ddMMyyyy" : "ddMMyy";
            return DateTime.TryParseExact(texto, formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
        }
    }
}
