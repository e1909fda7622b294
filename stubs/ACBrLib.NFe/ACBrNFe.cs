// Stand-in for ACBrLib.NFe's ACBrNFe (not served by any package registry). The real class wraps a
// native library that signs NF-e / NFC-e, talks to the tax authority's servers and prints. Here:
// - the configuration is real: kept in Config and saved to / read from the INI file (ConfigGravar / ConfigLer);
// - the notes are real: CarregarNota turns a NotaFiscal into its NF-e XML, CarregarXML loads an XML,
//   ObterXml returns what was loaded (with its protocol once authorised);
// - sending, signing and printing are plain stand-ins: the answers come from Autorizador, which judges
//   the documents given to it, the "signature" is only a digest of the note, and printing writes a
//   one-page PDF listing the note's data or, for a printer, nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using ACBrLib.Core;
using ACBrLib.Core.Config;
using ACBrLib.Core.DFe;
using ACBrLib.Core.NFe;

namespace ACBrLib.NFe
{
    public class ACBrNFe : IDisposable
    {
        private const string SecaoConfig = "NFe";
        private readonly string arquivoConfig;
        private readonly List<XDocument> notas = new List<XDocument>();
        private readonly List<EventoNFeBase> eventos = new List<EventoNFeBase>();

        /// <param name="eArqConfig">INI file of the configuration; empty means ACBrLib.ini beside the program.</param>
        /// <param name="eChaveCrypt">Key of the INI's passwords; the stand-in keeps them in clear.</param>
        public ACBrNFe(string eArqConfig = "", string eChaveCrypt = "")
        {
            arquivoConfig = string.IsNullOrEmpty(eArqConfig) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ACBrLib.ini") : eArqConfig;
            Config = new ACBrNFeConfig();
        }

        public ACBrNFeConfig Config { get; }

        private XNamespace Ns => NFeXml.Ns;

        #region Configuração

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

        #endregion

        #region Documentos

        public void LimparLista()
        {
            notas.Clear();
        }

        public void CarregarNota(NotaFiscal nota)
        {
            notas.Add(NFeXml.Gerar(nota));
        }

        /// <summary>Loads an NF-e or nfeProc given as XML text or as the path of its file.</summary>
        public void CarregarXML(string eArquivoOuXml)
        {
            var texto = (eArquivoOuXml ?? "").TrimStart().StartsWith("<") ? eArquivoOuXml : File.ReadAllText(eArquivoOuXml);
            var documento = XDocument.Parse(texto);
            if (NFeXml.NFe(documento) == null)
                throw new InvalidOperationException("ERRO: o XML não contém uma NF-e.");
            notas.Add(documento);
        }

        public void CarregarEvento(EventoNFeBase evento)
        {
            eventos.Add(evento);
        }

        public string ObterXml(int aIndex)
        {
            return Nota(aIndex).ToString(SaveOptions.DisableFormatting);
        }

        private XDocument Nota(int indice)
        {
            if (indice < 0 || indice >= notas.Count)
                throw new IndexOutOfRangeException("ERRO: nenhuma NF-e carregada no índice " + indice + ".");
            return notas[indice];
        }

        /// <summary>The business rules broken by the loaded notes, one line each; empty when none.</summary>
        public string ValidarRegrasdeNegocios()
        {
            return string.Join(Environment.NewLine, notas.SelectMany(n => Autorizador.Regras(n).Select(e => e.Key + " - " + e.Value)));
        }

        /// <summary>
        /// Needs a certificate in the configuration (serial number or PFX file). The stand-in does not sign:
        /// it adds the Signature block with the digest of infNFe and no signature value.
        /// </summary>
        public void Assinar()
        {
            if (string.IsNullOrEmpty(Config.DFe.NumeroSerie) && string.IsNullOrEmpty(Config.DFe.ArquivoPFX))
                throw new InvalidOperationException("ERRO: certificado digital não informado.");
            if (!string.IsNullOrEmpty(Config.DFe.ArquivoPFX) && !File.Exists(Config.DFe.ArquivoPFX))
                throw new FileNotFoundException("ERRO: arquivo do certificado não encontrado.", Config.DFe.ArquivoPFX);

            XNamespace ds = "http://www.w3.org/2000/09/xmldsig#";
            foreach (var nfe in notas.Select(NFeXml.NFe).Where(n => n.Element(ds + "Signature") == null))
            {
                var infNFe = nfe.Element(Ns + "infNFe");
                string digest;
                using (var sha1 = SHA1.Create())
                    digest = Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(infNFe.ToString(SaveOptions.DisableFormatting))));
                nfe.Add(new XElement(ds + "Signature", new XElement(ds + "SignedInfo",
                    new XElement(ds + "Reference", new XAttribute("URI", "#" + (string)infNFe.Attribute("Id")), new XElement(ds + "DigestValue", digest))),
                    new XElement(ds + "SignatureValue")));
            }
        }

        /// <summary>Fails when a note is not signed or breaks a business rule.</summary>
        public void Validar()
        {
            // No check against the XSD schemas is made here: only the Signature element and the
            // business rules are tested. The real class validates each note against the schemas of
            // its layout.
            XNamespace ds = "http://www.w3.org/2000/09/xmldsig#";
            if (notas.Any(n => NFeXml.NFe(n).Element(ds + "Signature") == null))
                throw new InvalidOperationException("ERRO: NF-e não assinada.");
            var erros = ValidarRegrasdeNegocios();
            if (erros.Length > 0)
                throw new InvalidOperationException(erros);
        }

        #endregion

        #region Serviços (answered by Autorizador)

        public StatusServicoResposta StatusServico()
        {
            // In this stub the answer is always cStat 107 and no server is called. The real class
            // asks the authority's status service, which can answer other codes. The cUF written
            // below comes from Config.DFe.UF as it is, so it is 0 when no UF is set, unlike the UF
            // property, which falls back to SP.
            var resposta = new StatusServicoResposta { CStat = 107, XMotivo = "Serviço em Operação" };
            var ini = new ArquivoIni();
            ini.Escrever("Status", resposta);
            var status = ini.Secao("Status");
            status.Remove("Resposta");
            status["tpAmb"] = ((int)Config.Ambiente).ToString();
            status["cUF"] = DocumentoFiscal.CodigoUF(Config.DFe.UF).ToString();
            status["VerAplic"] = Autorizador.VerAplic;
            status["DhRecbto"] = DateTime.Now.ToString("s");
            resposta.Resposta = ini.ToString();
            return resposta;
        }

        /// <summary>
        /// Signs and sends the loaded notes. Synchronous: Envio carries the outcome of the (first) note.
        /// Asynchronous: Envio says the batch was received (103) with its receipt, and Retorno the batch's outcome.
        /// </summary>
        public EnvioRetornoResposta Enviar(int aLote, bool imprimir = false, bool sincrono = false, bool zipado = false)
        {
            // In this stub aLote and imprimir are not used. In the real class aLote is the number
            // of the batch sent, and imprimir prints the DANFE of the authorised notes.
            if (notas.Count == 0)
                throw new InvalidOperationException("ERRO: nenhuma NF-e carregada.");
            Assinar();

            var itens = new List<RetornoItemResposta>();
            for (var i = 0; i < notas.Count; i++)
            {
                var item = Autorizador.Autorizar(notas[i]);
                if (item.CStat == 100)
                    notas[i] = XDocument.Parse(item.XML);
                itens.Add(item);
            }

            var resposta = new EnvioRetornoResposta { Envio = new EnvioResposta { DhRecbto = DateTime.Now } };
            // The authority accepts synchronous processing only for a batch of one NF-e. This stub
            // accepts several notes, authorises each one, and reports only the first in Envio.
            if (sincrono)
            {
                var item = itens[0];
                resposta.Envio.CStat = item.CStat;
                resposta.Envio.XMotivo = item.xMotivo;
                resposta.Envio.NProt = item.nProt;
                resposta.Envio.ItemResposta = item;
            }
            else
            {
                resposta.Envio.CStat = 103;
                resposta.Envio.XMotivo = "Lote recebido com sucesso";
                resposta.Envio.NRec = Autorizador.NovoRecibo(itens.Select(x => x.chDFe), UF);
                resposta.Retorno = new RetornoResposta { CStat = 104, XMotivo = "Lote processado", nRec = resposta.Envio.NRec, DhRecbto = DateTime.Now };
                resposta.Retorno.Items.AddRange(itens);
            }
            resposta.Resposta = Ini("Envio", resposta.Envio) + (resposta.Retorno == null ? "" : Ini("Retorno", resposta.Retorno));
            return resposta;
        }

        public RetornoResposta ConsultarRecibo(string aRecibo)
        {
            var resposta = new RetornoResposta { nRec = aRecibo, DhRecbto = DateTime.Now };
            var chaves = Autorizador.Recibo(aRecibo);
            if (chaves == null)
            {
                resposta.CStat = 106;
                resposta.XMotivo = "Rejeição: Lote não localizado";
            }
            else
            {
                foreach (var chave in chaves)
                {
                    var registro = Autorizador.Consultar(chave);
                    resposta.Items.Add(registro == null
                        ? new RetornoItemResposta { chDFe = chave, CStat = 217, xMotivo = "Rejeição: NF-e não consta na base de dados da SEFAZ" }
                        : new RetornoItemResposta
                        {
                            chDFe = chave, CStat = 100, xMotivo = "Autorizado o uso da NF-e", nProt = registro.NProt, dhRecbto = registro.DhRecbto,
                            XML = Autorizador.Processada(registro).ToString(SaveOptions.DisableFormatting)
                        });
                    if (registro != null)
                        AnexarProtocolo(registro);
                }
                var primeiro = resposta.Items.First();
                resposta.CStat = primeiro.CStat;
                resposta.XMotivo = primeiro.xMotivo;
                resposta.ChaveDFe = primeiro.chDFe;
                resposta.Protocolo = primeiro.nProt;
                resposta.DhRecbto = primeiro.dhRecbto;
            }
            resposta.Resposta = Ini("Retorno", resposta);
            return resposta;
        }

        /// <summary>Status of a note given by its key or its XML; a cancelled note answers 101 with its events.</summary>
        public ConsultaNFeResposta Consultar(string eChaveOuNFe, bool AExtrairEventos = false)
        {
            var chave = (eChaveOuNFe ?? "").TrimStart().StartsWith("<") ? NFeXml.Chave(XDocument.Parse(eChaveOuNFe)) : NFeXml.Digitos(eChaveOuNFe);
            var resposta = new ConsultaNFeResposta { ChNFe = chave, DhRecbto = DateTime.Now };
            var registro = Autorizador.Consultar(chave);
            if (registro == null)
            {
                resposta.CStat = 217;
                resposta.XMotivo = "Rejeição: NF-e não consta na base de dados da SEFAZ";
            }
            else
            {
                resposta.CStat = registro.Cancelada ? 101 : 100;
                resposta.XMotivo = registro.Cancelada ? "Cancelamento de NF-e homologado" : "Autorizado o uso da NF-e";
                resposta.NProt = registro.NProt;
                resposta.DhRecbto = registro.DhRecbto;
                if (AExtrairEventos || registro.Cancelada)
                    resposta.Eventos.AddRange(registro.Eventos.Select(e => new ConsultaNFeEventoResposta { Xml = e.ToString(SaveOptions.DisableFormatting) }));
                AnexarProtocolo(registro);
            }
            resposta.Resposta = Ini("Consulta", resposta);
            return resposta;
        }

        public CancelamentoNFeResposta Cancelar(string eChave, string eJustificativa, string eCNPJ, int aLote)
        {
            // aLote is not used in this stub. In the real class it numbers the event batch sent to
            // the authority.
            var evento = new EventoCancNFe
            {
                chNFe = eChave, CNPJ = eCNPJ, xJust = eJustificativa, dhEvento = DateTime.Now, nSeqEvento = 1, versaoEvento = "1.00",
                cOrgao = eChave != null && eChave.Length >= 2 ? int.Parse(eChave.Substring(0, 2)) : 0
            };
            var item = Autorizador.RegistrarEvento(evento, (int)Config.Ambiente);
            var resposta = new CancelamentoNFeResposta
            {
                CStat = item.CStat, XMotivo = item.XMotivo, chNFe = eChave, nProt = item.nProt, DhRecbto = DateTime.Now, XML = item.XML
            };
            resposta.Resposta = Ini("Cancelamento", resposta);
            return resposta;
        }

        /// <summary>Sends the loaded events as one batch (128), each with its own outcome; the list is then emptied.</summary>
        public EventoResposta EnviarEvento(int aLote)
        {
            // aLote is not used in this stub. Every loaded event goes into one answer, with no
            // batch number sent.
            if (eventos.Count == 0)
                throw new InvalidOperationException("ERRO: nenhum evento carregado.");
            var resposta = new EventoResposta
            {
                CStat = 128, XMotivo = "Lote de Evento Processado",
                Items = eventos.Select(e => Autorizador.RegistrarEvento(e, (int)Config.Ambiente)).ToArray()
            };
            eventos.Clear();
            resposta.Resposta = Ini("Evento", resposta);
            return resposta;
        }

        public InutilizarNFeResposta Inutilizar(string ACNPJ, string AJustificativa, int Ano, int Modelo, int Serie, int NumeroInicial, int NumeroFinal)
        {
            var cUF = UF;
            var id = "ID" + cUF.ToString("D2") + (Ano % 100).ToString("D2") + NFeXml.Digitos(ACNPJ).PadLeft(14, '0') + Modelo.ToString("D2") +
                     Serie.ToString("D3") + NumeroInicial.ToString("D9") + NumeroFinal.ToString("D9");
            var resposta = new InutilizarNFeResposta();
            string nProt = null;
            if ((AJustificativa ?? "").Trim().Length < 15 || NumeroInicial <= 0 || NumeroFinal < NumeroInicial)
            {
                resposta.CStat = 215;
                resposta.XMotivo = "Rejeição: Falha no schema XML (justificativa ou faixa de numeração)";
            }
            else if (!Autorizador.Inutilizar(id, out nProt))
            {
                resposta.CStat = 563;
                resposta.XMotivo = "Rejeição: Já existe pedido de Inutilização com a mesma faixa de inutilização";
            }
            else
            {
                resposta.CStat = 102;
                resposta.XMotivo = "Inutilização de número homologado";
            }
            resposta.Msg = resposta.XMotivo;
            resposta.nProt = nProt;
            var tpAmb = (int)Config.Ambiente;
            resposta.Xml = new XElement(Ns + "ProcInutNFe", new XAttribute("versao", "4.00"),
                new XElement(Ns + "inutNFe", new XAttribute("versao", "4.00"),
                    new XElement(Ns + "infInut", new XAttribute("Id", id), NFeXml.E("tpAmb", tpAmb), NFeXml.E("xServ", "INUTILIZAR"), NFeXml.E("cUF", cUF),
                        NFeXml.E("ano", (Ano % 100).ToString("D2")), NFeXml.Documento(ACNPJ), NFeXml.E("mod", Modelo), NFeXml.E("serie", Serie),
                        NFeXml.E("nNFIni", NumeroInicial), NFeXml.E("nNFFin", NumeroFinal), NFeXml.E("xJust", AJustificativa))),
                new XElement(Ns + "retInutNFe", new XAttribute("versao", "4.00"),
                    new XElement(Ns + "infInut", NFeXml.E("tpAmb", tpAmb), NFeXml.E("verAplic", Autorizador.VerAplic), NFeXml.E("cStat", resposta.CStat),
                        NFeXml.E("xMotivo", resposta.XMotivo), NFeXml.E("cUF", cUF), NFeXml.E("dhRecbto", NFeXml.Data(DateTime.Now)), NFeXml.E("nProt", nProt))))
                .ToString(SaveOptions.DisableFormatting);
            resposta.Resposta = Ini("Inutilizacao", resposta);
            return resposta;
        }

        /// <summary>Notes on record addressed to the CNPJ / CPF, after the given NSU.</summary>
        public DistribuicaoDFeResposta<TipoEventoNFe> DistribuicaoDFe(int acUFAutor, string eCnpjcpf, string eultNSU)
        {
            // acUFAutor is ignored in this stub. The real class sends it as cUFAutor to the
            // national distribution service. Here the answer depends only on the CNPJ / CPF and
            // the NSU.
            long.TryParse(eultNSU, out var ultNSU);
            return Distribuicao(NFeXml.Digitos(eCnpjcpf), ultNSU, null);
        }

        public DistribuicaoDFeResposta<TipoEventoNFe> DistribuicaoDFePorChave(int acUFAutor, string eCnpjcpf, string echNFe)
        {
            return Distribuicao(NFeXml.Digitos(eCnpjcpf), 0, echNFe);
        }

        private DistribuicaoDFeResposta<TipoEventoNFe> Distribuicao(string cnpjcpf, long ultNSU, string chave)
        {
            var resposta = new DistribuicaoDFeResposta<TipoEventoNFe> { tpAmb = Config.Ambiente, dhResp = DateTime.Now, DhRecbto = DateTime.Now };
            var documentos = Autorizador.Destinadas(cnpjcpf, ultNSU, chave, out var maxNSU);
            if (chave == null && Autorizador.ConsumoIndevido(cnpjcpf))
            {
                resposta.CStat = 656;
                resposta.XMotivo = "Rejeição: Consumo Indevido";
                documentos.Clear();
            }
            else if (documentos.Count == 0)
            {
                resposta.CStat = 137;
                resposta.XMotivo = "Nenhum documento localizado";
                if (chave == null)
                    Autorizador.RespostaVazia(cnpjcpf);
            }
            else
            {
                resposta.CStat = 138;
                resposta.XMotivo = "Documento localizado";
            }

            foreach (var r in documentos)
            {
                string V(params string[] caminho) => NFeXml.Valor(r.Nota, caminho);
                var resumo = new XElement(Ns + "resNFe", new XAttribute("versao", "1.01"), NFeXml.E("chNFe", r.Chave),
                    NFeXml.Documento(V("emit", "CNPJ") ?? V("emit", "CPF")), NFeXml.E("xNome", V("emit", "xNome")), NFeXml.E("IE", V("emit", "IE")),
                    NFeXml.E("dhEmi", V("ide", "dhEmi")), NFeXml.E("tpNF", V("ide", "tpNF")), NFeXml.E("vNF", V("total", "ICMSTot", "vNF")),
                    NFeXml.E("dhRecbto", NFeXml.Data(r.DhRecbto)), NFeXml.E("nProt", r.NProt), NFeXml.E("cSitNFe", r.Cancelada ? 3 : 1));
                resposta.ResDFeResposta.Add(new ResDFeResposta
                {
                    NSU = r.NSU.ToString("D15"), schema = DistSchema.ResNFe, chDFe = r.Chave,
                    dhEmi = DateTimeOffset.TryParse(V("ide", "dhEmi"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var dhEmi) ? dhEmi.DateTime : DateTime.MinValue,
                    CNPJCPF = V("emit", "CNPJ") ?? V("emit", "CPF"), xNome = V("emit", "xNome"), IE = V("emit", "IE"),
                    vNF = NFeXml.Decimal(V("total", "ICMSTot", "vNF")), nProt = r.NProt, XML = resumo.ToString(SaveOptions.DisableFormatting)
                });
            }
            var ultimo = documentos.Count > 0 ? documentos.Max(d => d.NSU) : chave == null ? ultNSU : maxNSU;
            resposta.ultNSU = ultimo.ToString("D15");
            resposta.maxNSU = Math.Max(maxNSU, ultimo).ToString("D15");
            resposta.Resposta = Ini("DistribuicaoDFe", resposta);
            return resposta;
        }

        #endregion

        #region Impressão e e-mail (plain stand-ins)

        /// <summary>Writes one PDF per loaded note in DANFe.PathPDF, named DANFe.NomeDocumento (".pdf" added when missing).</summary>
        public void ImprimirPDF()
        {
            if (notas.Count == 0)
                throw new InvalidOperationException("ERRO: nenhuma NF-e carregada.");
            foreach (var nota in notas)
            {
                string V(params string[] caminho) => NFeXml.Valor(nota, caminho);
                PdfSimples.Gravar(ArquivoPdf(NFeXml.Chave(nota) + "-nfe"), new[]
                {
                    V("ide", "mod") == "65" ? "DANFE NFC-e" : "DANFE", "Chave de acesso: " + NFeXml.Chave(nota),
                    "Numero: " + V("ide", "nNF") + "  Serie: " + V("ide", "serie") + "  Emissao: " + V("ide", "dhEmi"),
                    "Emitente: " + V("emit", "xNome") + " CNPJ/CPF " + (V("emit", "CNPJ") ?? V("emit", "CPF")),
                    "Destinatario: " + V("dest", "xNome"), "Valor total: " + V("total", "ICMSTot", "vNF"),
                    V("ide", "tpAmb") == "2" ? "SEM VALOR FISCAL - HOMOLOGACAO" : null, Config.DANFe.Cancelada ? "NF-e CANCELADA" : null
                });
            }
        }

        /// <summary>Writes a PDF of an event (given as XML text or file) of the given note.</summary>
        public void ImprimirEventoPDF(string eArquivoXmlNFe, string eArquivoXmlEvento)
        {
            var texto = (eArquivoXmlEvento ?? "").TrimStart().StartsWith("<") ? eArquivoXmlEvento : File.ReadAllText(eArquivoXmlEvento);
            var infEvento = XDocument.Parse(texto).Descendants(Ns + "infEvento").First();
            string V(string nome) => (string)infEvento.Element(Ns + nome) ?? (string)infEvento.Descendants(Ns + nome).FirstOrDefault();
            PdfSimples.Gravar(ArquivoPdf(V("chNFe") + "-" + V("tpEvento") + "-evento"), new[]
            {
                "Evento: " + V("descEvento") + " (" + V("tpEvento") + ")", "Chave de acesso: " + V("chNFe"),
                "Sequencia: " + V("nSeqEvento") + "  Data: " + V("dhEvento"), V("xCorrecao") ?? V("xJust")
            });
        }

        private string ArquivoPdf(string nomePadrao)
        {
            var nome = string.IsNullOrEmpty(Config.DANFe.NomeDocumento) ? nomePadrao : Config.DANFe.NomeDocumento;
            if (!nome.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                nome += ".pdf";
            return Path.Combine(string.IsNullOrEmpty(Config.DANFe.PathPDF) ? AppDomain.CurrentDomain.BaseDirectory : Config.DANFe.PathPDF, nome);
        }

        /// <summary>Printing on a device is not rebuilt: it only checks that there is a note to print.</summary>
        public void Imprimir(string cImpressora = "", int nNumCopias = 1, string cProtocolo = "", bool? bMostrarPreview = null,
            string cMarcaDagua = null, bool? bViaConsumidor = null, bool? bSimplificado = null)
        {
            if (notas.Count == 0)
                throw new InvalidOperationException("ERRO: nenhuma NF-e carregada.");
        }

        /// <summary>Sending e-mail is not rebuilt: it only checks the mail server settings.</summary>
        public void EnviarEmail(string ePara, string eXmlNFe, bool aEnviaPDF, string eAssunto, string eMensagem)
        {
            if (string.IsNullOrEmpty(Config.Email.Servidor) || string.IsNullOrEmpty(ePara))
                throw new InvalidOperationException("ERRO: servidor de e-mail ou destinatário não informado.");
        }

        #endregion

        public void Dispose()
        {
            // In this stub Dispose only empties the note and event lists. The real class also
            // releases the native library behind it.
            notas.Clear();
            eventos.Clear();
        }

        /// <summary>IBGE code of the configured state (SP when none is set).</summary>
        private int UF => DocumentoFiscal.CodigoUF(string.IsNullOrEmpty(Config.DFe.UF) ? "SP" : Config.DFe.UF);

        /// <summary>Replaces a loaded note by its authorised envelope, as the library does after a query.</summary>
        private void AnexarProtocolo(Autorizador.Registro registro)
        {
            for (var i = 0; i < notas.Count; i++)
                if (NFeXml.Chave(notas[i]) == registro.Chave && notas[i].Root.Name.LocalName == "NFe")
                    notas[i] = Autorizador.Processada(registro);
        }

        private static string Ini(string secao, object resposta)
        {
            var ini = new ArquivoIni();
            ini.Escrever(secao, resposta);
            ini.Secao(secao).Remove("Resposta");
            return ini.ToString();
        }
    }
}
