// Stand-in for Boleto2Net's slip: its data check, barcode and typeable line (FEBRABAN rules), and the slip list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Boleto2Net
{
    public class Boleto
    {
        private static readonly DateTime BaseFatorVencimento = new DateTime(1997, 10, 7);

        public Boleto(IBanco banco)
        {
            Banco = banco;
        }

        public IBanco Banco { get; set; }
        public Sacado Sacado { get; set; }
        public DateTime DataProcessamento { get; set; }
        public DateTime DataVencimento { get; set; }
        public DateTime DataCredito { get; set; }
        public string Carteira { get; set; }
        public string NossoNumero { get; set; }
        public string NossoNumeroDV { get; set; }
        public string NossoNumeroFormatado { get; set; }
        public string NumeroDocumento { get; set; }
        public TipoEspecieDocumento EspecieDocumento { get; set; }
        public decimal ValorTitulo { get; set; }
        public decimal ValorPago { get; set; }
        public decimal ValorPagoCredito { get; set; }
        public decimal ValorMulta { get; set; }
        public decimal ValorJurosDia { get; set; }
        public decimal ValorTarifas { get; set; }
        public string CodigoOcorrencia { get; set; }
        public string CodigoBarra { get; private set; }
        public string LinhaDigitavel { get; private set; }

        /// <summary>Checks the slip's data, formats the nosso número when not yet done, and computes barcode and typeable line.</summary>
        public void ValidarDados()
        {
            if (Banco == null || Banco.Cedente == null || Banco.Cedente.ContaBancaria == null) throw new InvalidOperationException("Boleto sem banco ou cedente.");
            if (Sacado == null || string.IsNullOrWhiteSpace(Sacado.Nome)) throw new InvalidOperationException("Sacado não informado.");
            if (ValorTitulo <= 0) throw new InvalidOperationException("Valor do título deve ser maior que zero.");
            if (DataVencimento == DateTime.MinValue) throw new InvalidOperationException("Data de vencimento não informada.");
            if (string.IsNullOrEmpty(NossoNumeroDV)) Banco.FormataNossoNumero(this);

            var conta = Banco.Cedente.ContaBancaria;
            // This free field (agency 4, wallet 2, nosso número 11, account 7, then 0) is built
            // the same way for every bank. Boleto2Net takes the free field from each bank's class.
            var campoLivre = Digitos(conta.Agencia, 4) + Digitos(Carteira, 2) + NossoNumero + Digitos(conta.Conta, 7) + "0";
            var semDv = Banco.Codigo.ToString("000") + "9" + FatorVencimento(DataVencimento).ToString("0000")
                        + ((long)Math.Round(ValorTitulo * 100)).ToString("0000000000", CultureInfo.InvariantCulture) + campoLivre;

            var dvGeral = 11 - Soma(semDv) % 11;
            if (dvGeral == 0 || dvGeral >= 10) dvGeral = 1;
            CodigoBarra = semDv.Substring(0, 4) + dvGeral + semDv.Substring(4);

            var campo1 = CodigoBarra.Substring(0, 4) + CodigoBarra.Substring(19, 5);
            var campo2 = CodigoBarra.Substring(24, 10);
            var campo3 = CodigoBarra.Substring(34, 10);
            campo1 += DigitoCampo(campo1);
            campo2 += DigitoCampo(campo2);
            campo3 += DigitoCampo(campo3);
            LinhaDigitavel = string.Format("{0}.{1} {2}.{3} {4}.{5} {6} {7}", campo1.Substring(0, 5), campo1.Substring(5), campo2.Substring(0, 5), campo2.Substring(5),
                campo3.Substring(0, 5), campo3.Substring(5), CodigoBarra[4], CodigoBarra.Substring(5, 14));
        }

        /// <summary>Days from 07/10/1997 to the due date; from 22/02/2025 the count restarts at 1000.</summary>
        public static int FatorVencimento(DateTime vencimento)
        {
            var dias = (int)(vencimento.Date - BaseFatorVencimento).TotalDays;
            while (dias > 9999) dias -= 9000;
            return dias;
        }

        private static int Soma(string numero)
        {
            int soma = 0, peso = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                soma += (numero[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            return soma;
        }

        private static int DigitoCampo(string numero) { return Boleto2Net.Banco.Modulo10(numero); }

        private static string Digitos(string texto, int tamanho)
        {
            var d = new string((texto ?? "").Where(char.IsDigit).ToArray());
            return d.Length > tamanho ? d.Substring(d.Length - tamanho) : d.PadLeft(tamanho, '0');
        }
    }

    public class Boletos : List<Boleto>
    {
        public IBanco Banco { get; set; }
    }
}
