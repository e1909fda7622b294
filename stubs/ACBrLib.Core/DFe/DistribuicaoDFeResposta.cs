// Stand-in for ACBrLib.Core.DFe's DistribuicaoDFeResposta (not served by any package registry): the
// answer to a DF-e distribution query, with the summaries and events it brings. Only the members this
// program reads.
using System;
using System.Collections.Generic;

namespace ACBrLib.Core.DFe
{
    public class DistribuicaoDFeResposta<TTipoEvento>
    {
        /// <summary>
        /// The lists start empty and nothing in this stub fills them or the other fields. In
        /// ACBrLib.Core the object is built by parsing the native library's INI reply.
        /// </summary>
        public DistribuicaoDFeResposta()
        {
            ResDFeResposta = new List<ResDFeResposta>();
            ResEveResposta = new List<ResEveResposta<TTipoEvento>>();
            InfEventoResposta = new List<InfEventoResposta<TTipoEvento>>();
        }

        public int CStat { get; set; }
        public string XMotivo { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public string ultNSU { get; set; }
        public string maxNSU { get; set; }
        public DateTime dhResp { get; set; }
        public DateTime DhRecbto { get; set; }
        public string arquivo { get; set; }
        public string Resposta { get; set; }
        public List<ResDFeResposta> ResDFeResposta { get; }
        public List<ResEveResposta<TTipoEvento>> ResEveResposta { get; }
        public List<InfEventoResposta<TTipoEvento>> InfEventoResposta { get; }
    }

    /// <summary>Summary of a document (resNFe / resCTe).</summary>
    public class ResDFeResposta
    {
        public string NSU { get; set; }
        public DistSchema schema { get; set; }
        public string chDFe { get; set; }
        public DateTime dhEmi { get; set; }
        public string CNPJCPF { get; set; }
        public string xNome { get; set; }
        public string IE { get; set; }
        public decimal vNF { get; set; }
        public string nProt { get; set; }
        public string XML { get; set; }
        public string Arquivo { get; set; }
    }

    /// <summary>Summary of an event (resEvento).</summary>
    public class ResEveResposta<TTipoEvento>
    {
        public string NSU { get; set; }
        public DistSchema schema { get; set; }
        public string chDFe { get; set; }
        public DateTime dhEvento { get; set; }
        public TTipoEvento tpEvento { get; set; }
        public string xEvento { get; set; }
        public string nProt { get; set; }
        public string CNPJCPF { get; set; }
        public string XML { get; set; }
        public string Arquivo { get; set; }
    }

    /// <summary>A full event (procEventoNFe).</summary>
    public class InfEventoResposta<TTipoEvento>
    {
        public string NSU { get; set; }
        public DistSchema schema { get; set; }
        public string chDFe { get; set; }
        public DateTime dhRegEvento { get; set; }
        public TTipoEvento tpEvento { get; set; }
        public string xEvento { get; set; }
        public int CStat { get; set; }
        public string xMotivo { get; set; }
        public string nProt { get; set; }
        public string CNPJDest { get; set; }
        public string XML { get; set; }
        public string Arquivo { get; set; }
    }
}
