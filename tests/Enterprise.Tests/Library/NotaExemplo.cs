/*
 * Supplies the shared fixtures for the fiscal tests: a fresh DFeViewModel per call, a unique
 * config-file path and an ACBrNFe bound to it. Numbers come from one static counter shared by all
 * callers, so notes built in the same run never repeat a number. The UF and UF code can be
 * overridden for tests that need another issuer state.
 */
using System;
using System.IO;
using System.Threading;
using ACBrLib.NFe;
using ServicoViewModels.DFe;

namespace Enterprise.Tests.Library
{
    /// <summary>A model-55 sale of 20.00 that the stand-in authorises, each one with its own number.</summary>
    internal static class NotaExemplo
    {
        /// <summary>
        /// Seeded once per run from the clock. For example, ticks ending in 12345 give 12345000,
        /// and the first note is 12345001. The largest seed, 99999000, still fits in nine digits,
        /// which the tests use when padding numbers.
        /// </summary>
        private static int numero = (int)(DateTime.Now.Ticks % 100000) * 1000;

        internal static DFeViewModel Modelo(string uf = "SP", string ufCodigo = "35")
        {
            // Interlocked.Increment keeps numbers unique even when xUnit runs test classes in
            // parallel. The totals match the single item: base 20 and ICMS 3.6.
            var model = new DFeViewModel
            {
                Modelo = "55", Serie = "1", Numero = Interlocked.Increment(ref numero).ToString(), DataEmissao = DateTime.Now,
                DataEntradaSaida = DateTime.Now, Natureza = -1, Homologacao = true, FormaEmissao = 1, Versao = 4, Finalidade = 1,
                NaturezaOperacao = "VENDA", SerieCertificado = "1234", WebServiceUFDestino = uf, IndicadorFormaPagamento = 1,
                EmpresaRegime = 1, EmpresaCNPJ = "11.222.333/0001-81", EmpresaIE = "123.456.789", EmpresaRazaoSocial = "EMPRESA TESTE LTDA",
                EmpresaNome = "EMPRESA", EmpresaUF = uf, EmpresaUFCodigo = ufCodigo, EmpresaMunicipioID = 3550308, EmpresaMunicipioNome = "SAO PAULO",
                EmpresaLogradouro = "RUA A", EmpresaBairro = "CENTRO", EmpresaCep = "01001000",
                DestinatarioCNPJCPF = "11444777000161", DestinatarioNome = "CLIENTE", DestinatarioIE = "987654321", VendaComClientePadrao = true,
                SubTotal = 20m, Total = 20m, ICMSBase = 20m, ICMSValor = 3.6m, EventoData = DateTime.Now, EventoSequencia = 1,
                Manifesto = new DFeManifestoViewModel()
            };
            var item = new DFeItemViewModel
            {
                Sequencia = 1, Codigo = "1", Nome = "PRODUTO", NCM = "22021000", CFOP = "5102", Medida = "UN", Quantidade = 2m, Valor = 10m, SubTotal = 20m
            };
            // Eighteen percent of the 20.00 base is 3.6, matching the model's ICMSValor.
            item.Impostos.Add(new DFeItemImpostoViewModel { Tipo = 1, Origem = "0", CST = "00", Aliquota = 18m, BaseCalculoValor = 20m, Valor = 3.6m });
            model.Itens.Add(item);
            model.Pagamentos.Add(new DFePagamentoViewModel { Tipo = 0, Valor = 20m, ValorBruto = 20m });
            return model;
        }

        /// <summary>
        /// A GUID in the name gives each component its own ini file under the temp folder.
        /// </summary>
        internal static string ArquivoConfig() => Path.Combine(Path.GetTempPath(), "acbrlib-" + Guid.NewGuid().ToString("N") + ".ini");

        /// <summary>An ACBrNFe with its own configuration file.</summary>
        internal static ACBrNFe Componente(string arquivoConfig = null) => new ACBrNFe(arquivoConfig ?? ArquivoConfig(), "");
    }
}
