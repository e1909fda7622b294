// Part of the ACBrLib.NFe stand-in (the library is not served by any package registry): the native
// library sends to the tax authority's web services; the stand-in answers in their place, in this
// process, from the documents it is given and from what it was sent before (notes it authorised,
// events, voided ranges). It applies a few public rules of the NF-e manual and nothing more; it signs
// nothing and talks to no server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ACBrLib.Core.DFe;

namespace ACBrLib.NFe
{
    internal static class Autorizador
    {
        internal class Registro
        {
            public string Chave;
            public XDocument Nota;
            public string NProt;
            public DateTime DhRecbto;
            public bool Cancelada;
            public long NSU;
            public readonly List<XElement> Eventos = new List<XElement>();
        }

        internal const string VerAplic = "StandIn-4.00";
        private static readonly object trava = new object();
        /// <summary>
        /// Every record lives only in these static fields. It is shared by all callers in the
        /// process and lost when the process ends, whereas the authority's service keeps notes,
        /// events, receipts and voided ranges across sessions.
        /// </summary>
        private static readonly Dictionary<string, Registro> notas = new Dictionary<string, Registro>();
        private static readonly Dictionary<string, List<string>> recibos = new Dictionary<string, List<string>>();
        private static readonly HashSet<string> eventos = new HashSet<string>();
        private static readonly HashSet<string> inutilizacoes = new HashSet<string>();
        private static readonly Dictionary<string, DateTime> consultasVazias = new Dictionary<string, DateTime>();
        private static long sequencia;
        private static long ultimoNSU;

        private static XNamespace Ns => NFeXml.Ns;

        /// <summary>
        /// The counter starts from zero in each process and is shared with receipts, so protocol
        /// numbers can repeat between runs. The authority never reissues a protocol number.
        /// </summary>
        private static string Numero(int cUF) => "1" + cUF.ToString("D2") + DateTime.Now.ToString("yy") + (++sequencia).ToString("D10");

        /// <summary>Business rules checked before a note is accepted; each broken rule gives one rejection text.</summary>
        internal static List<KeyValuePair<int, string>> Regras(XDocument nota)
        {
            var erros = new List<KeyValuePair<int, string>>();
            var emitente = NFeXml.Valor(nota, "emit", "CNPJ") ?? NFeXml.Valor(nota, "emit", "CPF");
            if (!DocumentoFiscal.CNPJCPFValido(emitente))
                erros.Add(new KeyValuePair<int, string>(207, "Rejeição: CNPJ do emitente inválido"));

            var itens = NFeXml.NFe(nota).Element(Ns + "infNFe").Elements(Ns + "det").ToList();
            if (itens.Count == 0)
                erros.Add(new KeyValuePair<int, string>(215, "Rejeição: Falha no schema XML (NF-e sem itens)"));

            var somaProdutos = itens.Sum(d => NFeXml.Decimal((string)d.Element(Ns + "prod")?.Element(Ns + "vProd")));
            decimal Total(string campo) => NFeXml.Decimal(NFeXml.Valor(nota, "total", "ICMSTot", campo));
            if (somaProdutos != Total("vProd"))
                erros.Add(new KeyValuePair<int, string>(564, "Rejeição: Total do Produto / Serviço difere do somatório dos itens"));

            var vNF = Total("vProd") - Total("vDesc") - Total("vICMSDeson") + Total("vST") + Total("vFCPST") + Total("vFrete") + Total("vSeg")
                      + Total("vOutro") + Total("vII") + Total("vIPI") + Total("vIPIDevol");
            if (vNF != Total("vNF"))
                erros.Add(new KeyValuePair<int, string>(610, "Rejeição: Total da NF difere do somatório dos Valores compõe o valor Total da NF."));
            return erros;
        }

        /// <summary>Authorises a signed note, or rejects it for a broken rule or for a key already used.</summary>
        internal static RetornoItemResposta Autorizar(XDocument nota)
        {
            var chave = NFeXml.Chave(nota);
            lock (trava)
            {
                var item = new RetornoItemResposta { chDFe = chave, dhRecbto = DateTime.Now };
                if (notas.TryGetValue(chave, out var existente))
                {
                    item.CStat = 204;
                    item.xMotivo = "Rejeição: Duplicidade de NF-e [nProt:" + existente.NProt + "]";
                    return item;
                }
                var erro = Regras(nota).FirstOrDefault();
                if (erro.Key != 0)
                {
                    item.CStat = erro.Key;
                    item.xMotivo = erro.Value;
                    return item;
                }
                var registro = new Registro
                {
                    Chave = chave, Nota = new XDocument(NFeXml.NFe(nota)), NProt = Numero(int.Parse(chave.Substring(0, 2))),
                    DhRecbto = item.dhRecbto, NSU = ++ultimoNSU
                };
                notas[chave] = registro;
                item.CStat = 100;
                item.xMotivo = "Autorizado o uso da NF-e";
                item.nProt = registro.NProt;
                item.XML = Processada(registro).ToString(SaveOptions.DisableFormatting);
                return item;
            }
        }

        internal static string NovoRecibo(IEnumerable<string> chaves, int cUF)
        {
            lock (trava)
            {
                var recibo = cUF.ToString("D2") + "1" + (++sequencia).ToString("D12");
                recibos[recibo] = chaves.ToList();
                return recibo;
            }
        }

        internal static List<string> Recibo(string recibo)
        {
            lock (trava)
                return recibo != null && recibos.TryGetValue(recibo, out var chaves) ? chaves : null;
        }

        internal static Registro Consultar(string chave)
        {
            lock (trava)
                return chave != null && notas.TryGetValue(chave, out var registro) ? registro : null;
        }

        /// <summary>The note with its authorisation protocol (nfeProc).</summary>
        internal static XDocument Processada(Registro r)
        {
            var tpAmb = NFeXml.Valor(r.Nota, "ide", "tpAmb");
            return new XDocument(new XElement(Ns + "nfeProc", new XAttribute("versao", "4.00"), new XElement(r.Nota.Root),
                new XElement(Ns + "protNFe", new XAttribute("versao", "4.00"),
                    new XElement(Ns + "infProt", NFeXml.E("tpAmb", tpAmb), NFeXml.E("verAplic", VerAplic), NFeXml.E("chNFe", r.Chave),
                        NFeXml.E("dhRecbto", NFeXml.Data(r.DhRecbto)), NFeXml.E("nProt", r.NProt), NFeXml.E("cStat", 100),
                        NFeXml.E("xMotivo", "Autorizado o uso da NF-e")))));
        }

        /// <summary>Registers an event on a key; the answer is built from the event and from what is on record.</summary>
        internal static EventoItemResposta RegistrarEvento(EventoNFeBase evento, int tpAmb)
        {
            lock (trava)
            {
                var item = new EventoItemResposta
                {
                    chNFe = evento.chNFe, nSeqEvento = evento.nSeqEvento, tpEvento = evento.tpEvento,
                    Id = "ID" + (int)evento.tpEvento + evento.chNFe + evento.nSeqEvento.ToString("D2")
                };
                notas.TryGetValue(evento.chNFe ?? "", out var registro);
                var manifestacao = (int)evento.tpEvento >= 210200;

                if (!DocumentoFiscal.ChaveValida(evento.chNFe))
                    Rejeitar(item, 236, "Rejeição: Chave de Acesso inválida (dígito verificador)");
                else if (eventos.Contains(item.Id))
                    Rejeitar(item, 573, "Rejeição: Duplicidade de Evento");
                else if (!manifestacao && registro == null)
                    Rejeitar(item, 217, "Rejeição: NF-e não consta na base de dados da SEFAZ");
                else if (!manifestacao && registro.Cancelada)
                    Rejeitar(item, 218, "Rejeição: NF-e já está cancelada na base de dados da SEFAZ");
                else if (evento.tpEvento == TipoEventoNFe.teCCe && (evento.Texto ?? "").Trim().Length < 15
                         || evento.tpEvento == TipoEventoNFe.teCancelamento && (evento.Texto ?? "").Trim().Length < 15
                         || evento.tpEvento == TipoEventoNFe.teManifDestOperNaoRealizada && (evento.Texto ?? "").Trim().Length < 15)
                    Rejeitar(item, 215, "Rejeição: Falha no schema XML (texto do evento com menos de 15 caracteres)");
                else
                {
                    item.CStat = registro != null ? 135 : 136;
                    item.XMotivo = registro != null ? "Evento registrado e vinculado a NF-e" : "Evento registrado, mas não vinculado a NF-e";
                    item.nProt = Numero(int.Parse(evento.chNFe.Substring(0, 2)));
                    if (evento.tpEvento == TipoEventoNFe.teCancelamento)
                        registro.Cancelada = true;
                }

                var xml = new XElement(Ns + "procEventoNFe", new XAttribute("versao", "1.00"),
                    new XElement(Ns + "evento", new XAttribute("versao", "1.00"),
                        new XElement(Ns + "infEvento", new XAttribute("Id", item.Id), NFeXml.E("cOrgao", evento.cOrgao), NFeXml.E("tpAmb", tpAmb),
                            NFeXml.Documento(evento.CNPJ), NFeXml.E("chNFe", evento.chNFe), NFeXml.E("dhEvento", NFeXml.Data(evento.dhEvento)),
                            NFeXml.E("tpEvento", (int)evento.tpEvento), NFeXml.E("nSeqEvento", evento.nSeqEvento), NFeXml.E("verEvento", evento.versaoEvento),
                            new XElement(Ns + "detEvento", new XAttribute("versao", evento.versaoEvento ?? "1.00"), NFeXml.E("descEvento", evento.descEvento),
                                evento.tpEvento == TipoEventoNFe.teCCe ? NFeXml.E("xCorrecao", evento.Texto) : NFeXml.E("xJust", evento.Texto)))),
                    new XElement(Ns + "retEvento", new XAttribute("versao", "1.00"),
                        new XElement(Ns + "infEvento", NFeXml.E("tpAmb", tpAmb), NFeXml.E("verAplic", VerAplic), NFeXml.E("cStat", item.CStat),
                            NFeXml.E("xMotivo", item.XMotivo), NFeXml.E("chNFe", evento.chNFe), NFeXml.E("tpEvento", (int)evento.tpEvento),
                            NFeXml.E("nSeqEvento", evento.nSeqEvento), NFeXml.E("dhRegEvento", NFeXml.Data(DateTime.Now)), NFeXml.E("nProt", item.nProt))));
                item.XML = xml.ToString(SaveOptions.DisableFormatting);
                if (item.CStat == 135 || item.CStat == 136)
                {
                    eventos.Add(item.Id);
                    registro?.Eventos.Add(xml);
                }
                return item;
            }
        }

        private static void Rejeitar(EventoItemResposta item, int cStat, string motivo)
        {
            item.CStat = cStat;
            item.XMotivo = motivo;
        }

        /// <summary>Voids a number range; the same range asked again is refused (563).</summary>
        internal static bool Inutilizar(string id, out string nProt)
        {
            lock (trava)
            {
                nProt = null;
                // Only an identical id is refused. The authority also refuses a range that
                // overlaps one already voided or holds a number already used by an authorised
                // note, and neither case is checked here.
                if (!inutilizacoes.Add(id))
                    return false;
                nProt = Numero(int.Parse(id.Substring(2, 2)));
                return true;
            }
        }

        /// <summary>Notes on record addressed to the CNPJ / CPF, after the given NSU.</summary>
        internal static List<Registro> Destinadas(string cnpjcpf, long aposNSU, string chave, out long maxNSU)
        {
            lock (trava)
            {
                var destinadas = notas.Values.Where(r => (NFeXml.Valor(r.Nota, "dest", "CNPJ") ?? NFeXml.Valor(r.Nota, "dest", "CPF")) == cnpjcpf).ToList();
                maxNSU = destinadas.Select(r => r.NSU).DefaultIfEmpty(0).Max();
                return destinadas.Where(r => chave == null ? r.NSU > aposNSU : r.Chave == chave).OrderBy(r => r.NSU).Take(50).ToList();
            }
        }

        /// <summary>
        /// Asking again within an hour after an answer with nothing new is undue use (656); the time of
        /// each empty answer is kept per CNPJ / CPF.
        /// </summary>
        internal static bool ConsumoIndevido(string cnpjcpf)
        {
            // Only the time of the last empty answer is kept, and it is kept only while the
            // process runs. A restart therefore clears the one-hour wait the authority would still
            // enforce.
            lock (trava)
                return consultasVazias.TryGetValue(cnpjcpf, out var quando) && DateTime.Now - quando < TimeSpan.FromHours(1);
        }

        internal static void RespostaVazia(string cnpjcpf)
        {
            lock (trava)
                consultasVazias[cnpjcpf] = DateTime.Now;
        }
    }
}
