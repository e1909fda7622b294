/*
 * Holds one manifesto record for DFeViewModel.Manifesto, which starts null. It combines the long
 * counters NSU, UltimoNSU and MaxNSU, identifying data of a document, and response fields such as
 * CStatus, XMotivo and dhResp, plus raw XML and a file name in Arquivo. Unset DateTime fields stay
 * at DateTime.MinValue.
 */
using System;

namespace ServicoViewModels.DFe
{
    public class DFeManifestoViewModel
    {
        public long ManifestoID { get; set; }
        public long UltimoNSU { get; set; }
        public long MaxNSU { get; set; }
        public string Chave { get; set; }
        public DateTime DataAutorizacao { get; set; }
        public string CNPJCPF { get; set; }
        public string Nome { get; set; }
        public string IE { get; set; }
        public decimal Valor { get; set; }
        public string Protocolo { get; set; }
        public string Numero { get; set; }
        public string Serie { get; set; }
        public int CStatus { get; set; }
        public DateTime dhResp { get; set; }
        public byte Ambiente { get; set; }
        public string XMotivo { get; set; }
        public int Situacao { get; set; }
        public byte EventoTipo { get; set; }
        public string XML { get; set; }
        public byte Schema { get; set; }
        public long NSU { get; set; }
        public string Arquivo { get; set; }
    }
}
