// Stand-in for Boleto2Net's banks: the bank by its code, the payee's account check and the nosso número with its check digit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Boleto2Net
{
    public interface IBanco
    {
        int Codigo { get; }
        string Digito { get; }
        string Nome { get; }
        Cedente Cedente { get; set; }
        void FormataCedente();
        void FormataNossoNumero(Boleto boleto);
    }

    public class Banco : IBanco
    {
        private static readonly Dictionary<int, Tuple<string, string>> Conhecidos = new Dictionary<int, Tuple<string, string>>
        {
            { 1, Tuple.Create("Banco do Brasil", "9") },
            { 33, Tuple.Create("Santander", "7") },
            { 104, Tuple.Create("Caixa Econômica Federal", "0") },
            { 237, Tuple.Create("Bradesco", "2") },
            { 341, Tuple.Create("Itaú", "7") },
            { 748, Tuple.Create("Sicredi", "X") },
            { 756, Tuple.Create("Sicoob", "0") },
        };

        /// <summary>Digits of the nosso número before its check digit.</summary>
        public const int TamanhoNossoNumero = 11;

        private Banco(int codigo, string nome, string digito)
        {
            Codigo = codigo;
            Nome = nome;
            Digito = digito;
        }

        public int Codigo { get; private set; }
        public string Digito { get; private set; }
        public string Nome { get; private set; }
        public Cedente Cedente { get; set; }

        public static IBanco Instancia(int codigo)
        {
            Tuple<string, string> banco;
            // All seven codes share this one Banco class and its rules. Boleto2Net returns a
            // separate class for each bank it supports.
            if (!Conhecidos.TryGetValue(codigo, out banco))
                throw new NotImplementedException(string.Format("Banco {0} não implementado.", codigo));
            return new Banco(codigo, banco.Item1, banco.Item2);
        }

        /// <summary>Checks the payee's agency and account and writes the payee code as agency-digit/account-digit.</summary>
        public void FormataCedente()
        {
            if (Cedente == null || Cedente.ContaBancaria == null)
                throw new InvalidOperationException("Cedente e conta bancária são obrigatórios.");

            var conta = Cedente.ContaBancaria;
            // The same limits hold for every bank here: agency up to 4 digits, account up to 7,
            // and no check of the digits. Boleto2Net checks the payee in each bank's own class.
            if (string.IsNullOrWhiteSpace(conta.Agencia) || !conta.Agencia.All(char.IsDigit) || conta.Agencia.Length > 4)
                throw new InvalidOperationException("Agência inválida: deve ter até 4 dígitos.");
            if (string.IsNullOrWhiteSpace(conta.Conta) || !conta.Conta.All(char.IsDigit) || conta.Conta.Length > 7)
                throw new InvalidOperationException("Conta inválida: deve ter até 7 dígitos.");

            Cedente.CodigoFormatado = string.Format("{0}-{1}/{2}-{3}", conta.Agencia.PadLeft(4, '0'), conta.DigitoAgencia, conta.Conta.PadLeft(7, '0'), conta.DigitoConta);
        }

        /// <summary>Pads the nosso número to its size and computes its modulo-11 check digit over wallet and number.</summary>
        public void FormataNossoNumero(Boleto boleto)
        {
            var numero = new string((boleto.NossoNumero ?? "").Where(char.IsDigit).ToArray());
            if (numero.Length == 0 || numero.Length > TamanhoNossoNumero)
                throw new InvalidOperationException(string.Format("Nosso número deve ter de 1 a {0} dígitos.", TamanhoNossoNumero));

            // Every bank gets 11 digits and this modulo-11 digit. In Boleto2Net the size and the
            // digit rule depend on the bank.
            boleto.NossoNumero = numero.PadLeft(TamanhoNossoNumero, '0');
            var carteira = (boleto.Carteira ?? "").PadLeft(2, '0');
            boleto.NossoNumeroDV = Modulo11(carteira + boleto.NossoNumero, 7).ToString();
            boleto.NossoNumeroFormatado = string.Format("{0}/{1}-{2}", carteira, boleto.NossoNumero, boleto.NossoNumeroDV);
        }

        /// <summary>Modulo 11 with weights 2..pesoMaximo from the right; a result of 10 or 11 gives 0.</summary>
        internal static int Modulo11(string numero, int pesoMaximo)
        {
            int soma = 0, peso = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                soma += (numero[i] - '0') * peso;
                peso = peso == pesoMaximo ? 2 : peso + 1;
            }
            var dv = 11 - soma % 11;
            return dv >= 10 ? 0 : dv;
        }

        /// <summary>Modulo 10 with weights 2,1 from the right (digits of each product summed).</summary>
        internal static int Modulo10(string numero)
        {
            int soma = 0, peso = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                var produto = (numero[i] - '0') * peso;
                soma += produto / 10 + produto % 10;
                peso = peso == 2 ? 1 : 2;
            }
            return (10 - soma % 10) % 10;
        }
    }
}
