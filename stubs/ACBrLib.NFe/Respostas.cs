// Stand-in for ACBrLib.NFe's answers (not served by any package registry): what the web-service calls
// of ACBrNFe return, each with the INI text of the answer in Resposta. Only the members this program
// reads.
using System;
using System.Collections.Generic;

namespace ACBrLib.NFe
{
    public class StatusServicoResposta
    {
        public int CStat { get; set; }
        public string XMotivo { get; set; }
        public string Resposta { get; set; }
    }

    public class EnvioRetornoResposta
    {
        public EnvioResposta Envio { get; set; }
        public RetornoResposta Retorno { get; set; }
        public string Resposta { get; set; }
    }

    public class EnvioResposta
    {
        public int CStat { get; set; }
        public string XMotivo { get; set; }
        public string NRec { get; set; }
        public string NProt { get; set; }
        public DateTime DhRecbto { get; set; }
        public RetornoItemResposta ItemResposta { get; set; }
    }

    public class RetornoResposta
    {
        public RetornoResposta()
        {
            Items = new List<RetornoItemResposta>();
        }

        public int CStat { get; set; }
        public string XMotivo { get; set; }
        public string xMsg { get; set; }
        public string nRec { get; set; }
        public string ChaveDFe { get; set; }
        public string Protocolo { get; set; }
        public DateTime DhRecbto { get; set; }
        public string Resposta { get; set; }
        public List<RetornoItemResposta> Items { get; }
    }

    /// <summary>Outcome of one note of a batch.</summary>
    public class RetornoItemResposta
    {
        public int CStat { get; set; }
        public string xMotivo { get; set; }
        public string chDFe { get; set; }
        public string nProt { get; set; }
        public DateTime dhRecbto { get; set; }
        public string XML { get; set; }
    }

    public class ConsultaNFeResposta
    {
        public ConsultaNFeResposta()
        {
            Eventos = new List<ConsultaNFeEventoResposta>();
        }

        public int CStat { get; set; }
        public string XMotivo { get; set; }
        public string ChNFe { get; set; }
        public string NProt { get; set; }
        public DateTime DhRecbto { get; set; }
        public string Resposta { get; set; }
        public List<ConsultaNFeEventoResposta> Eventos { get; }
    }

    public class ConsultaNFeEventoResposta
    {
        public string Xml { get; set; }
    }

    public class CancelamentoNFeResposta
    {
        public int CStat { get; set; }
        public string XMotivo { get; set; }
        public string chNFe { get; set; }
        public string nProt { get; set; }
        public DateTime DhRecbto { get; set; }
        public string XML { get; set; }
        public string Resposta { get; set; }
    }

    public class EventoResposta
    {
        public int CStat { get; set; }
        public string XMotivo { get; set; }
        public string Resposta { get; set; }
        public EventoItemResposta[] Items { get; set; }
    }

    public class EventoItemResposta
    {
        public int CStat { get; set; }
        public string XMotivo { get; set; }
        public string Id { get; set; }
        public string chNFe { get; set; }
        public int nSeqEvento { get; set; }
        public TipoEventoNFe tpEvento { get; set; }
        public string nProt { get; set; }
        public string XML { get; set; }
        public string arquivo { get; set; }
    }

    public class InutilizarNFeResposta
    {
        public int CStat { get; set; }
        public string XMotivo { get; set; }
        public string Msg { get; set; }
        public string nProt { get; set; }
        public string Xml { get; set; }
        public string Resposta { get; set; }
    }
}
