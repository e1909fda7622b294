// Stand-in for ACBrLib.Sat's ACBrSat (not served by any package registry). The real class drives a
// CF-e SAT device through its DLL. Here:
// - the configuration is real: kept in Config and saved to / read from the INI file (ConfigGravar / ConfigLer);
// - the coupon is real: CriarEnviarCFe turns the CupomFiscal into its CF-e XML;
// - the device is a plain stand-in in this process: it numbers and keys the coupons it is given, refuses
//   the ones that break a few rules of the layout, cancels within 30 minutes, and "prints" a one-page PDF
//   listing the coupon's data (or, for a printer, nothing).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ACBrLib.Core;
using ACBrLib.Core.Config;
using ACBrLib.Core.DFe;
using ACBrLib.Core.Sat;

namespace ACBrLib.Sat
{
    public class ACBrSat : IDisposable
    {
        private const string SecaoConfig = "SAT";
        private const int cUF = 35;
        private static readonly object trava = new object();
        /// <summary>
        /// The numbering, issued and cancelled coupons live in static collections for this process
        /// only. A coupon issued before the process restarts is answered with 7004 by CancelarCFe,
        /// and numbering starts again from 1 for each serial. A real SAT device keeps its own
        /// records across restarts.
        /// </summary>
        private static readonly Dictionary<string, int> numeracao = new Dictionary<string, int>();
        private static readonly Dictionary<string, DateTime> emitidos = new Dictionary<string, DateTime>();
        private static readonly HashSet<string> cancelados = new HashSet<string>();
        private readonly string arquivoConfig;
        private bool inicializado;

        public ACBrSat(string eArqConfig = "", string eChaveCrypt = "")
        {
            arquivoConfig = string.IsNullOrEmpty(eArqConfig) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ACBrLib.ini") : eArqConfig;
            Config = new ACBrSatConfig();
        }

        public ACBrSatConfig Config { get; }

        public void ConfigLer(string eArqConfig = "")
        {
            ArquivoIni.Ler(string.IsNullOrEmpty(eArqConfig) ? arquivoConfig : eArqConfig).LerPara(SecaoConfig, Config);
        }

        public void ConfigGravar(string eArqConfig = "")
        {
            var caminho = string.IsNullOrEmpty(eArqConfig) ? arquivoConfig : eArqConfig;
            var ini = ArquivoIni.Ler(caminho);
            ini.Escrever(SecaoConfig, Config);
            ini.Gravar(caminho);
        }

        /// <summary>Needs a device model in the configuration.</summary>
        public void Inicializar()
        {
            if (Config.Modelo == SATModelo.satNenhum)
                throw new InvalidOperationException("ERRO: modelo do SAT não informado.");
            inicializado = true;
        }

        public void DesInicializar()
        {
            inicializado = false;
        }

        /// <summary>Serial number of the stand-in device: nine digits drawn from its activation code.</summary>
        private string NumeroSerie => (900000000 + (uint)(Config.CodigoDeAtivacao ?? "").Aggregate(17, (h, c) => h * 31 + c) % 100000000).ToString();

        private void ExigirInicializado()
        {
            if (!inicializado)
                throw new InvalidOperationException("ERRO: SAT não inicializado.");
        }

        public VendaSatResposta CriarEnviarCFe(CupomFiscal cupom)
        {
            ExigirInicializado();
            var resposta = new VendaSatResposta();
            var itens = cupom.Produtos.Select((p, i) => Item(p, i + 1)).ToList();
            var vCFe = itens.Sum(i => (decimal)i.Element("prod").Element("vItem"));
            var pago = cupom.Pagamentos.Sum(p => p.vMP);
            var cnpj = Digitos(cupom.Emitente.CNPJ);

            if (string.IsNullOrEmpty(Config.CodigoDeAtivacao))
                Responder(resposta, 6001, "Código de ativação inválido");
            else if (!DocumentoFiscal.CNPJCPFValido(cnpj) || cnpj.Length != 14)
                Responder(resposta, 6010, "Erro de validação do conteúdo: CNPJ do emitente inválido");
            else if (itens.Count == 0)
                Responder(resposta, 6010, "Erro de validação do conteúdo: cupom sem itens");
            else if (pago < vCFe)
                Responder(resposta, 6010, "Erro de validação do conteúdo: valor pago inferior ao total do cupom");
            else
                Responder(resposta, 6000, "Emitido com sucesso + conteúdo notas");

            var agora = DateTime.Now;
            int nCFe;
            lock (trava)
            {
                numeracao.TryGetValue(NumeroSerie, out nCFe);
                if (resposta.CodigoDeRetorno == 6000)
                    numeracao[NumeroSerie] = ++nCFe;
            }
            var cNF = (int)((uint)agora.Ticks.GetHashCode() % 1000000);
            var chave = DocumentoFiscal.CompletarChave(cUF.ToString("D2") + agora.ToString("yyMM") + cnpj.PadLeft(14, '0') + "59" + NumeroSerie + nCFe.ToString("D6") + cNF.ToString("D6"));

            var cfe = new XElement("CFe", new XElement("infCFe", new XAttribute("Id", "CFe" + chave), new XAttribute("versao", "0.08"),
                new XAttribute("versaoDadosEnt", Config.SatConfig.infCFe_versaoDadosEnt.ToString("0.00", CultureInfo.InvariantCulture)),
                Ide(chave, cNF, nCFe, agora, cupom.Identificacao.numeroCaixa),
                new XElement("emit", E("CNPJ", cnpj), E("IE", Digitos(cupom.Emitente.IE)), E("IM", Digitos(cupom.Emitente.IM)),
                    E("cRegTrib", (int)Config.SatConfig.emit_cRegTrib), E("indRatISSQN", Config.SatConfig.emit_indRatISSQN)),
                new XElement("dest", Documento(cupom.Destinatario.CNPJCPF), E("xNome", cupom.Destinatario.xNome)),
                string.IsNullOrEmpty(cupom.Entrega.xLgr) ? null : new XElement("entrega", E("xLgr", cupom.Entrega.xLgr), E("nro", cupom.Entrega.nro),
                    E("xCpl", cupom.Entrega.xCpl), E("xBairro", cupom.Entrega.xBairro), E("xMun", cupom.Entrega.xMun), E("UF", cupom.Entrega.UF)),
                itens,
                new XElement("total", new XElement("ICMSTot",
                        E("vICMS", V(itens.Sum(i => (decimal?)i.Descendants("vICMS").FirstOrDefault() ?? 0))),
                        E("vProd", V(itens.Sum(i => (decimal)i.Element("prod").Element("vProd")))),
                        E("vDesc", V(cupom.Produtos.Sum(p => p.vDesc))), E("vOutro", V(cupom.Produtos.Sum(p => p.vOutro)))),
                    E("vCFe", V(vCFe)), E("vCFeLei12741", V(cupom.Total.vCFeLei12741))),
                new XElement("pgto", cupom.Pagamentos.Select(p => new XElement("MP", E("cMP", ((int)p.cMP).ToString("D2")), E("vMP", V(p.vMP)),
                    p.cAdmC > 0 ? E("cAdmC", p.cAdmC.ToString("D3")) : null)), E("vTroco", V(Math.Max(0, pago - vCFe)))),
                string.IsNullOrEmpty(cupom.DadosAdicionais.infCpl) ? null : new XElement("infAdic", E("infCpl", cupom.DadosAdicionais.infCpl))));

            if (resposta.CodigoDeRetorno == 6000 || resposta.CodigoDeRetorno == 6010)
                resposta.XML = cfe.ToString(SaveOptions.DisableFormatting);
            if (resposta.CodigoDeRetorno == 6000)
                lock (trava)
                    emitidos[chave] = agora;
            resposta.RetornoStr = string.Join("|", agora.Ticks % 1000000, resposta.CodigoDeRetorno, resposta.Resultado,
                resposta.CodigoDeRetorno == 6000 ? "CFe" + chave : "", V(vCFe));
            resposta.Resposta = Ini("ENVIO", resposta);
            return resposta;
        }

        /// <summary>Cancels a coupon this device issued, within 30 minutes of its issue.</summary>
        public CancelamentoSatResposta CancelarCFe(string eArquivoXml)
        {
            ExigirInicializado();
            var resposta = new CancelamentoSatResposta();
            XElement original = null;
            try
            {
                var texto = (eArquivoXml ?? "").TrimStart().StartsWith("<") ? eArquivoXml : File.ReadAllText(eArquivoXml);
                original = XElement.Parse(texto).DescendantsAndSelf("infCFe").First();
            }
            catch (Exception)
            {
            }
            var chaveOriginal = ((string)original?.Attribute("Id") ?? "").Replace("CFe", "");
            DateTime emissao;
            bool conhecido;
            lock (trava)
                conhecido = emitidos.TryGetValue(chaveOriginal, out emissao);

            if (!conhecido)
                Responder(resposta, 7004, "Dados do cupom inválidos: cupom não emitido por este equipamento");
            else if (cancelados.Contains(chaveOriginal))
                Responder(resposta, 7006, "Cupom " + chaveOriginal + " já consta como cancelado");
            else if (DateTime.Now - emissao > TimeSpan.FromMinutes(30))
                Responder(resposta, 7007, "Cancelamento fora do prazo: o cupom foi emitido há mais de 30 minutos");
            else
            {
                Responder(resposta, 7000, "Cupom cancelado com sucesso + conteúdo CF-e-SAT cancelado");
                var agora = DateTime.Now;
                int nCFe;
                lock (trava)
                {
                    cancelados.Add(chaveOriginal);
                    numeracao.TryGetValue(NumeroSerie, out nCFe);
                    numeracao[NumeroSerie] = ++nCFe;
                }
                var cNF = (int)((uint)agora.Ticks.GetHashCode() % 1000000);
                var chave = DocumentoFiscal.CompletarChave(chaveOriginal.Substring(0, 2) + agora.ToString("yyMM") + chaveOriginal.Substring(6, 14) + "59" +
                                                           NumeroSerie + nCFe.ToString("D6") + cNF.ToString("D6"));
                resposta.XML = new XElement("CFeCanc", new XElement("infCFe", new XAttribute("Id", "CFe" + chave), new XAttribute("chCanc", "CFe" + chaveOriginal),
                    new XAttribute("versao", "0.08"), E("dEmi", emissao.ToString("yyyyMMdd")), E("hEmi", emissao.ToString("HHmmss")),
                    Ide(chave, cNF, nCFe, agora, (string)original.Element("ide")?.Element("numeroCaixa")),
                    new XElement(original.Element("emit")), new XElement("total", new XElement(original.Element("total")?.Element("vCFe"))))).ToString(SaveOptions.DisableFormatting);
            }
            resposta.RetornoStr = string.Join("|", DateTime.Now.Ticks % 1000000, resposta.CodigoDeRetorno, resposta.Resultado);
            resposta.Resposta = Ini("CANCELAMENTO", resposta);
            return resposta;
        }

        /// <summary>Writes the receipt's PDF (a listing of the coupon) to Extrato.PathPDF.</summary>
        public ExtratoSatResposta GerarPDFExtratoVenda(string eArquivoXml, string eNomeArquivo)
        {
            var infCFe = LerCupom(eArquivoXml);
            var id = (string)infCFe.Attribute("Id");
            var nome = string.IsNullOrEmpty(eNomeArquivo) ? id : eNomeArquivo;
            var arquivo = Path.Combine(string.IsNullOrEmpty(Config.Extrato.PathPDF) ? AppDomain.CurrentDomain.BaseDirectory : Config.Extrato.PathPDF,
                nome.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? nome : nome + ".pdf");
            var linhas = new List<string>
            {
                "Extrato CF-e SAT No " + (string)infCFe.Element("ide")?.Element("nCFe"), "Chave: " + id,
                "Emitente CNPJ " + (string)infCFe.Element("emit")?.Element("CNPJ")
            };
            linhas.AddRange(infCFe.Elements("det").Select(d => (string)d.Element("prod").Element("xProd") + "  " + (string)d.Element("prod").Element("vItem")));
            linhas.Add("Total R$ " + (string)infCFe.Element("total")?.Element("vCFe"));
            PdfSimples.Gravar(arquivo, linhas);
            return new ExtratoSatResposta { Arquivo = arquivo };
        }

        /// <summary>Printing on a device is not rebuilt: it only checks that the coupon can be read.</summary>
        public void ImprimirExtratoVenda(string eArquivoXml, string eNomeImpressora = "")
        {
            LerCupom(eArquivoXml);
        }

        public void Dispose()
        {
            inicializado = false;
        }

        private static XElement LerCupom(string eArquivoXml)
        {
            var texto = (eArquivoXml ?? "").TrimStart().StartsWith("<") ? eArquivoXml : File.ReadAllText(eArquivoXml);
            return XElement.Parse(texto).DescendantsAndSelf("infCFe").First();
        }

        private XElement Ide(string chave, int cNF, int nCFe, DateTime data, string numeroCaixa)
        {
            return new XElement("ide", E("cUF", chave.Substring(0, 2)), E("cNF", cNF.ToString("D6")), E("mod", "59"), E("nserieSAT", NumeroSerie),
                E("nCFe", nCFe.ToString("D6")), E("dEmi", data.ToString("yyyyMMdd")), E("hEmi", data.ToString("HHmmss")), E("cDV", chave.Substring(43)),
                E("tpAmb", 2), E("CNPJ", Digitos(Config.SatConfig.ide_CNPJ)), E("signAC", Config.SignAC), E("numeroCaixa", (numeroCaixa ?? "1").PadLeft(3, '0')));
        }

        private static XElement Item(ProdutoSat p, int numero)
        {
            var bruto = p.qCom * p.vUnCom;
            var vProd = p.indRegra == IndRegra.Truncamento ? Math.Truncate(bruto * 100) / 100 : Math.Round(bruto, 2, MidpointRounding.AwayFromZero);
            var icms = p.ICMS.CSOSN.HasValue
                ? new XElement(p.ICMS.CSOSN == CSOSNIcms.CSOSN900 ? "ICMSSN900" : "ICMSSN102", E("Orig", (int)p.ICMS.orig), E("CSOSN", (int)p.ICMS.CSOSN.Value),
                    p.ICMS.CSOSN == CSOSNIcms.CSOSN900 ? E("pICMS", V(p.ICMS.pICMS)) : null)
                : new XElement((int)(p.ICMS.CST ?? CSTIcms.cst90) <= 20 || p.ICMS.CST == CSTIcms.cst90 ? "ICMS00" : "ICMS40", E("Orig", (int)p.ICMS.orig),
                    E("CST", ((int)(p.ICMS.CST ?? CSTIcms.cst90)).ToString("D2")), p.ICMS.vICMS > 0 ? E("pICMS", V(p.ICMS.pICMS)) : null,
                    p.ICMS.vICMS > 0 ? E("vICMS", V(p.ICMS.vICMS)) : null);
            return new XElement("det", new XAttribute("nItem", numero),
                new XElement("prod", E("cProd", p.cProd), E("cEAN", p.cEAN), E("xProd", p.xProd), E("NCM", p.NCM), E("CFOP", p.CFOP), E("uCom", p.uCom),
                    E("qCom", p.qCom.ToString("0.0000", CultureInfo.InvariantCulture)), E("vUnCom", V(p.vUnCom)), E("vProd", V(vProd)),
                    E("indRegra", p.indRegra == IndRegra.Truncamento ? "T" : "A"), E("vItem", V(vProd - p.vDesc + p.vOutro)),
                    p.vDesc > 0 ? E("vDesc", V(p.vDesc)) : null, p.vOutro > 0 ? E("vOutro", V(p.vOutro)) : null),
                new XElement("imposto", E("vItem12741", V(p.vItem12741)), new XElement("ICMS", icms),
                    new XElement("PIS", new XElement("PISAliq", E("CST", ((int)p.PIS.CST).ToString("D2")), E("vBC", V(p.PIS.vBC)),
                        E("pPIS", p.PIS.pPIS.ToString("0.0000", CultureInfo.InvariantCulture)), E("vPIS", V(p.PIS.vPIS)))),
                    new XElement("COFINS", new XElement("COFINSAliq", E("CST", ((int)p.COFINS.CST).ToString("D2")), E("vBC", V(p.COFINS.vBC)),
                        E("pCOFINS", p.COFINS.pCOFINS.ToString("0.0000", CultureInfo.InvariantCulture)), E("vCOFINS", V(p.COFINS.vCOFINS))))));
        }

        private static void Responder(SatResposta resposta, int codigo, string resultado)
        {
            resposta.CodigoDeRetorno = codigo;
            resposta.Resultado = resultado;
        }

        private static XElement E(string nome, object valor)
        {
            var texto = Convert.ToString(valor, CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(texto) ? null : new XElement(nome, texto);
        }

        private static string V(decimal valor) => valor.ToString("0.00", CultureInfo.InvariantCulture);

        private static string Digitos(string texto) => new string((texto ?? "").Where(char.IsDigit).ToArray());

        private static XElement Documento(string cnpjcpf)
        {
            var d = Digitos(cnpjcpf);
            return d.Length == 0 ? null : E(d.Length == 11 ? "CPF" : "CNPJ", d);
        }

        private static string Ini(string secao, object resposta)
        {
            var ini = new ArquivoIni();
            ini.Escrever(secao, resposta);
            ini.Secao(secao).Remove("Resposta");
            return ini.ToString();
        }
    }

    /// <summary>What the device answered: its code, its text, and the whole answer as INI in Resposta.</summary>
    public abstract class SatResposta
    {
        public int CodigoDeRetorno { get; set; }
        public string Resultado { get; set; }
        public string RetornoStr { get; set; }
        public string XML { get; set; }
        public string Resposta { get; set; }
    }

    public class VendaSatResposta : SatResposta
    {
    }

    public class CancelamentoSatResposta : SatResposta
    {
    }

    public class ExtratoSatResposta
    {
        public string Arquivo { get; set; }
    }
}
