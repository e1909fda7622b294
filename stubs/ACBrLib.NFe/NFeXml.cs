// Part of the ACBrLib.NFe stand-in (the library is not served by any package registry): turns the
// NotaFiscal that the program fills into the NF-e 4.00 XML (unsigned), and reads back from an NF-e XML
// the few values the stand-in needs (key, number, totals).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ACBrLib.Core.DFe;
using ACBrLib.Core.NFe;
using ACBrLib.NFe;

namespace ACBrLib.NFe
{
    internal static class NFeXml
    {
        internal static readonly XNamespace Ns = "http://www.portalfiscal.inf.br/nfe";

        internal static XDocument Gerar(NotaFiscal nota)
        {
            var ide = nota.Identificacao;
            var emit = nota.Emitente;
            var cUF = DocumentoFiscal.CodigoUF(emit.cUF);
            if (cUF == 0)
                cUF = DocumentoFiscal.CodigoUF(emit.UF);
            var serie = Inteiro(ide.Serie);
            var cNF = ide.cNF > 0 ? ide.cNF : CodigoNumerico(ide.nNF, ide.dhEmi);
            var chave = DocumentoFiscal.CompletarChave(
                cUF.ToString("D2") + ide.dhEmi.ToString("yyMM") + Digitos(emit.CNPJCPF).PadLeft(14, '0') + ((int)ide.mod).ToString("D2") +
                serie.ToString("D3") + ide.nNF.ToString("D9") + ((int)ide.tpEmis).ToString() + cNF.ToString("D8"));

            // The procEmi tag is always written as 0 here, while the native library writes the
            // emission process code loaded for the note.
            var infNFe = new XElement(Ns + "infNFe", new XAttribute("versao", "4.00"), new XAttribute("Id", "NFe" + chave),
                new XElement(Ns + "ide",
                    E("cUF", cUF), E("cNF", cNF.ToString("D8")), E("natOp", ide.natOp), E("mod", (int)ide.mod), E("serie", serie),
                    E("nNF", ide.nNF), E("dhEmi", Data(ide.dhEmi)), E("dhSaiEnt", Data(ide.dhSaiEnt)), E("tpNF", (int)ide.tpNF),
                    E("idDest", (int)ide.idDest), E("cMunFG", emit.cMunFG), E("tpImp", (int)ide.tpImp), E("tpEmis", (int)ide.tpEmis),
                    E("cDV", chave.Substring(43)), E("tpAmb", (int)ide.tpAmb), E("finNFe", (int)ide.finNFe), E("indFinal", (int)ide.indFinal),
                    E("indPres", (int)ide.indPres), Codigo("indIntermed", (int)ide.indIntermed), E("procEmi", 0), E("verProc", ide.verProc),
                    E("dhCont", Data(ide.dhCont)), E("xJust", ide.xJust), ide.NFref.Select(Referencia)),
                new XElement(Ns + "emit", Documento(emit.CNPJCPF), E("xNome", emit.xNome), E("xFant", emit.xFant),
                    new XElement(Ns + "enderEmit", E("xLgr", emit.xLgr), E("nro", emit.nro), E("xCpl", emit.xCpl), E("xBairro", emit.xBairro),
                        E("cMun", emit.cMun), E("xMun", emit.xMun), E("UF", emit.UF), E("CEP", emit.CEP), E("fone", emit.Fone)),
                    E("IE", emit.IE), E("CRT", (int)emit.CRT)),
                Destinatario(nota.Destinatario),
                Entrega(nota.Entrega),
                nota.AutXML.Select(a => new XElement(Ns + "autXML", Documento(a.CNPJCPF))),
                nota.Produtos.Select(Item),
                Total(nota.Total),
                Transporte(nota),
                Cobranca(nota),
                Pagamento(nota.Pagamentos),
                string.IsNullOrEmpty(nota.DadosAdicionais.infCpl) && string.IsNullOrEmpty(nota.DadosAdicionais.infAdFisco) ? null :
                    new XElement(Ns + "infAdic", E("infAdFisco", nota.DadosAdicionais.infAdFisco), E("infCpl", nota.DadosAdicionais.infCpl)),
                string.IsNullOrEmpty(nota.InfRespTec.CNPJ) ? null :
                    new XElement(Ns + "infRespTec", E("CNPJ", nota.InfRespTec.CNPJ), E("xContato", nota.InfRespTec.xContato),
                        E("email", nota.InfRespTec.email), E("fone", nota.InfRespTec.fone)));

            return new XDocument(new XElement(Ns + "NFe", infNFe));
        }

        /// <summary>cNF when the note brings none: eight digits drawn from its number and issue time, never equal to nNF.</summary>
        private static int CodigoNumerico(int nNF, DateTime dhEmi)
        {
            // When cNF is zero the native library draws a random code, but here the code comes
            // only from nNF and dhEmi, so the same number and issue time always give the same
            // access key.
            var codigo = (int)(((ulong)nNF * 2654435761UL ^ (ulong)dhEmi.Ticks) % 100000000UL);
            return codigo == nNF ? (codigo + 1) % 100000000 : codigo;
        }

        private static XElement Referencia(NFRef r)
        {
            XElement conteudo;
            if (!string.IsNullOrEmpty(r.refNFe))
                conteudo = E(r.Tipo == TipoRef.RefCTe ? "refCTe" : "refNFe", r.refNFe);
            else if (!string.IsNullOrEmpty(r.nNF))
                conteudo = new XElement(Ns + "refNF", E("cUF", r.cUF), E("AAMM", r.AAMM), E("CNPJ", r.CNPJ), E("mod", r.mod), E("serie", r.Serie), E("nNF", r.nNF));
            else if (!string.IsNullOrEmpty(r.nCOO))
                conteudo = new XElement(Ns + "refECF", E("mod", r.ModECF), E("nECF", r.nECF), E("nCOO", r.nCOO));
            else
                conteudo = null;
            return new XElement(Ns + "NFref", conteudo);
        }

        private static XElement Destinatario(DestinatarioNFe d)
        {
            if (string.IsNullOrEmpty(d.CNPJCPF) && string.IsNullOrEmpty(d.xNome))
                return null;
            return new XElement(Ns + "dest", Documento(d.CNPJCPF), E("xNome", d.xNome),
                string.IsNullOrEmpty(d.xLgr) ? null : new XElement(Ns + "enderDest", E("xLgr", d.xLgr), E("nro", d.nro), E("xCpl", d.xCpl),
                    E("xBairro", d.xBairro), E("cMun", d.cMun), E("xMun", d.xMun), E("UF", d.UF), E("CEP", d.CEP), E("fone", d.Fone)),
                E("indIEDest", (int)d.indIEDest), E("IE", d.IE), E("ISUF", d.ISUF));
        }

        private static XElement Entrega(EntregaNFe e)
        {
            if (string.IsNullOrEmpty(e.xLgr))
                return null;
            return new XElement(Ns + "entrega", E("xNome", e.xNome), E("xLgr", e.xLgr), E("nro", e.nro), E("xCpl", e.xCpl), E("xBairro", e.xBairro),
                E("cMun", e.cMun), E("xMun", e.xMun), E("UF", e.UF), E("CEP", e.CEP));
        }

        private static XElement Item(ProdutoNFe p)
        {
            var prod = new XElement(Ns + "prod", E("cProd", p.cProd), E("cEAN", p.cEAN), E("xProd", p.xProd), E("NCM", p.NCM), E("CEST", p.CEST),
                p.indEscala == IndEscala.Nenhum ? null : E("indEscala", p.indEscala == IndEscala.Relevante ? "S" : "N"),
                E("CFOP", p.CFOP), E("uCom", p.uCom), E("qCom", Quantidade(p.qCom)), E("vUnCom", Unitario(p.vUnCom)), E("vProd", Valor(p.vProd)),
                E("cEANTrib", p.cEANTrib), E("uTrib", p.uTrib), E("qTrib", Quantidade(p.qTrib)), E("vUnTrib", Unitario(p.vUnTrib)),
                Opcional("vFrete", p.vFrete), Opcional("vSeg", p.vSeg), Opcional("vDesc", p.vDesc), Opcional("vOutro", p.vOutro),
                E("indTot", (int)p.indTot), E("xPed", p.xPed), string.IsNullOrEmpty(p.xPed) ? null : E("nItemPed", p.nItemPed));

            var u = p.ICMSUFDEST;
            var imposto = new XElement(Ns + "imposto", Icms(p.ICMS),
                u.vBCUFDest > 0 || u.vICMSUFRemet > 0
                    ? new XElement(Ns + "ICMSUFDest", E("vBCUFDest", Valor(u.vBCUFDest)), E("vBCFCPUFDest", Valor(u.vBCFCPUFDest)),
                        E("pFCPUFDest", Valor(u.pFCPUFDest)), E("pICMSUFDest", Valor(u.pICMSUFDest)), E("pICMSInter", Valor(u.pICMSInter)),
                        E("pICMSInterPart", Valor(u.pICMSInterPart)), E("vFCPUFDest", Valor(u.vFCPUFDest)), E("vICMSUFDest", Valor(u.vICMSUFDest)),
                        E("vICMSUFRemet", Valor(u.vICMSUFRemet)))
                    : null,
                Ipi(p.IPI),
                Contribuicao("PIS", (int)p.PIS.CST, p.PIS.vBC, p.PIS.pPIS, p.PIS.vPIS),
                Contribuicao("COFINS", (int)p.COFINS.CST, p.COFINS.vBC, p.COFINS.pCOFINS, p.COFINS.vCOFINS));

            return new XElement(Ns + "det", new XAttribute("nItem", p.nItem), prod, imposto);
        }

        private static XElement Icms(ICMSNFe i)
        {
            string grupo;
            XElement codigo;
            if (i.CSOSN.HasValue)
            {
                var c = (int)i.CSOSN.Value;
                grupo = "ICMSSN" + (c == 103 || c == 300 || c == 400 ? 102 : c == 203 ? 202 : c);
                codigo = E("CSOSN", c);
            }
            else
            {
                var c = (int)(i.CST ?? CSTIcms.cst90);
                grupo = "ICMS" + (c == 41 || c == 50 ? 40 : c).ToString("D2");
                codigo = E("CST", c.ToString("D2"));
            }
            return new XElement(Ns + "ICMS", new XElement(Ns + grupo, E("orig", (int)i.orig), codigo,
                i.vBC.HasValue ? E("modBC", (int)i.modBC) : null, Opcional("pRedBC", i.pRedBC), Opcional("vBC", i.vBC),
                i.vICMS.HasValue ? E("pICMS", Valor(i.pICMS)) : null, Opcional("vICMS", i.vICMS),
                Opcional("vBCFCP", i.vBCFCP), Opcional("pFCP", i.pFCP), Opcional("vFCP", i.vFCP),
                i.vBCST > 0 ? E("modBCST", (int)i.modBCST) : null, Opcional("pRedBCST", i.pRedBCST), Opcional("vBCST", i.vBCST),
                Opcional("pICMSST", i.pICMSST), Opcional("vICMSST", i.vICMSST),
                Opcional("vBCSTRet", i.vBCSTRet), Opcional("pST", i.pST), Opcional("vICMSSubstituto", i.vICMSSubstituto), Opcional("vICMSSTRet", i.vICMSSTRet),
                Opcional("pCredSN", i.pCredSN), Opcional("vCredICMSSN", i.vCredICMSSN),
                i.vICMSDeson > 0 ? E("vICMSDeson", Valor(i.vICMSDeson)) : null, i.motDesICMS.HasValue ? E("motDesICMS", (int)i.motDesICMS.Value) : null));
        }

        private static XElement Ipi(IPINFe ipi)
        {
            if (!ipi.CST.HasValue)
                return null;
            var c = (int)ipi.CST.Value;
            var tributado = c == 0 || c == 49 || c == 50 || c == 99;
            return new XElement(Ns + "IPI", E("cEnq", ipi.cEnq),
                new XElement(Ns + (tributado ? "IPITrib" : "IPINT"), E("CST", c.ToString("D2")),
                    tributado ? E("vBC", Valor(ipi.vBC)) : null, tributado ? E("pIPI", Valor(ipi.pIPI)) : null, tributado ? E("vIPI", Valor(ipi.vIPI)) : null));
        }

        private static XElement Contribuicao(string tributo, int cst, decimal vBC, decimal aliquota, decimal valor)
        {
            var grupo = cst == 1 || cst == 2 ? "Aliq" : cst == 3 ? "Qtde" : cst <= 9 ? "NT" : "Outr";
            var tributada = grupo == "Aliq" || grupo == "Outr";
            return new XElement(Ns + tributo, new XElement(Ns + (tributo + grupo), E("CST", cst.ToString("D2")),
                tributada ? E("vBC", Valor(vBC)) : null, tributada ? E("p" + tributo, Valor(aliquota)) : null,
                grupo == "NT" ? null : E("v" + tributo, Valor(valor))));
        }

        private static XElement Total(TotalNFe t)
        {
            // vFCPST, vFCPSTRet, vII and vIPIDevol are always written as 0.00 here, while the
            // native library writes the totals loaded for them.
            return new XElement(Ns + "total", new XElement(Ns + "ICMSTot",
                E("vBC", Valor(t.vBC)), E("vICMS", Valor(t.vICMS)), E("vICMSDeson", Valor(t.vICMSDeson)), E("vFCPUFDest", Valor(t.vFCPUFDest)),
                E("vICMSUFDest", Valor(t.vICMSUFDest)), E("vICMSUFRemet", Valor(t.vICMSUFRemet)), E("vFCP", Valor(t.vFCP)), E("vBCST", Valor(t.vBCST)),
                E("vST", Valor(t.vST)), E("vFCPST", Valor(0)), E("vFCPSTRet", Valor(0)), E("vProd", Valor(t.vProd)), E("vFrete", Valor(t.vFrete)),
                E("vSeg", Valor(t.vSeg)), E("vDesc", Valor(t.vDesc)), E("vII", Valor(0)), E("vIPI", Valor(t.vIPI)), E("vIPIDevol", Valor(0)),
                E("vPIS", Valor(t.vPIS)), E("vCOFINS", Valor(t.vCOFINS)), E("vOutro", Valor(t.vOutro)), E("vNF", Valor(t.vNF))));
        }

        private static XElement Transporte(NotaFiscal nota)
        {
            var t = nota.Transportador;
            return new XElement(Ns + "transp", E("modFrete", (int)t.modFrete),
                string.IsNullOrEmpty(t.CNPJCPF) && string.IsNullOrEmpty(t.xNome) ? null :
                    new XElement(Ns + "transporta", Documento(t.CNPJCPF), E("xNome", t.xNome), E("IE", t.IE), E("xEnder", t.xEnder), E("xMun", t.xMun), E("UF", t.UF)),
                string.IsNullOrEmpty(t.Placa) ? null : new XElement(Ns + "veicTransp", E("placa", t.Placa), E("UF", t.UFPlaca)),
                t.Reboque.Select(r => new XElement(Ns + "reboque", E("placa", r.placa), E("UF", r.UF), E("RNTC", r.RNTC))),
                nota.Volumes.Select(v => new XElement(Ns + "vol", E("qVol", v.qVol), E("esp", v.esp), E("marca", v.Marca), E("nVol", v.nVol),
                    E("pesoL", v.pesoL.ToString("0.000", CultureInfo.InvariantCulture)), E("pesoB", v.pesoB.ToString("0.000", CultureInfo.InvariantCulture)))));
        }

        private static XElement Cobranca(NotaFiscal nota)
        {
            var f = nota.Fatura;
            if (string.IsNullOrEmpty(f.nFat) && nota.Duplicatas.Count == 0)
                return null;
            return new XElement(Ns + "cobr",
                string.IsNullOrEmpty(f.nFat) ? null : new XElement(Ns + "fat", E("nFat", f.nFat), E("vOrig", Valor(f.vOrig)), E("vDesc", Valor(f.vDesc)), E("vLiq", Valor(f.vLiq))),
                nota.Duplicatas.Select(d => new XElement(Ns + "dup", E("nDup", d.nDup), E("dVenc", d.dVenc.ToString("yyyy-MM-dd")), E("vDup", Valor(d.vDup)))));
        }

        private static XElement Pagamento(List<PagamentoNFe> pagamentos)
        {
            var troco = pagamentos.Sum(p => p.vTroco);
            return new XElement(Ns + "pag",
                pagamentos.Select(p => new XElement(Ns + "detPag", Codigo("indPag", (int)p.indPag), E("tPag", ((int)p.tPag).ToString("D2")), E("xPag", p.xPag),
                    E("vPag", Valor(p.vPag)),
                    string.IsNullOrEmpty(p.CNPJ) && string.IsNullOrEmpty(p.cAut) && !p.tBand.HasValue ? null :
                        new XElement(Ns + "card", E("tpIntegra", (int)p.tpIntegra), E("CNPJ", p.CNPJ), p.tBand.HasValue ? E("tBand", ((int)p.tBand.Value).ToString("D2")) : null, E("cAut", p.cAut)))),
                troco > 0 ? E("vTroco", Valor(troco)) : null);
        }

        // ----- reading back -----

        /// <summary>The NFe element of a note or of an authorised envelope.</summary>
        internal static XElement NFe(XDocument documento)
        {
            return documento.Root.Name.LocalName == "NFe" ? documento.Root : documento.Root.Element(Ns + "NFe");
        }

        internal static string Chave(XDocument documento)
        {
            var id = (string)NFe(documento)?.Element(Ns + "infNFe")?.Attribute("Id") ?? "";
            return id.StartsWith("NFe") ? id.Substring(3) : id;
        }

        internal static string Valor(XDocument documento, params string[] caminho)
        {
            XElement atual = NFe(documento)?.Element(Ns + "infNFe");
            foreach (var nome in caminho)
                atual = atual?.Element(Ns + nome);
            return atual?.Value;
        }

        internal static decimal Decimal(string texto)
        {
            return decimal.TryParse(texto, NumberStyles.Number, CultureInfo.InvariantCulture, out var valor) ? valor : 0m;
        }

        // ----- helpers -----

        internal static XElement E(string nome, object valor)
        {
            if (valor == null || valor is string s && s.Length == 0)
                return null;
            return new XElement(Ns + nome, Convert.ToString(valor, CultureInfo.InvariantCulture));
        }

        private static XElement Codigo(string nome, int valor) => valor < 0 ? null : E(nome, valor);

        /// <summary>A plain value is left out when zero; a nullable one when null, so an explicit zero is still written.</summary>
        private static XElement Opcional(string nome, decimal valor) => valor != 0 ? E(nome, Valor(valor)) : null;

        private static XElement Opcional(string nome, decimal? valor) => valor.HasValue ? E(nome, Valor(valor.Value)) : null;

        private static string Valor(decimal valor) => valor.ToString("0.00", CultureInfo.InvariantCulture);

        private static string Quantidade(decimal valor) => valor.ToString("0.0000", CultureInfo.InvariantCulture);

        private static string Unitario(decimal valor) => valor.ToString("0.00########", CultureInfo.InvariantCulture);

        /// <summary>
        /// Every date gets a fixed -03:00 offset, whatever the emitter's state or daylight time,
        /// while the native library takes the offset from its time zone settings.
        /// </summary>
        internal static string Data(DateTime data) => data == DateTime.MinValue ? null : data.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "-03:00";

        internal static string Digitos(string texto) => new string((texto ?? "").Where(char.IsDigit).ToArray());

        private static int Inteiro(string texto) => int.TryParse(Digitos(texto), out var n) ? n : 0;

        internal static XElement Documento(string cnpjcpf)
        {
            var d = Digitos(cnpjcpf);
            return d.Length == 0 ? null : E(d.Length == 11 ? "CPF" : "CNPJ", d);
        }
    }
}
