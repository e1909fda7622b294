// Stand-in for NFe.Classes.Informacoes.Pagamento of the NF-e class library (not served by any package
// registry): the payment group in both layouts (one payment per group, or a list of detPag) and
// the payment means codes this program compares.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NFe.Classes.Informacoes.Pagamento
{
    public class pag
    {
        public FormaPagamento? tPag { get; set; }
        public decimal? vPag { get; set; }
        [XmlElement("detPag")] public List<detPag> detPag { get; set; }
        public decimal? vTroco { get; set; }
    }

    public class detPag
    {
        public FormaPagamento? tPag { get; set; }
        public decimal vPag { get; set; }
    }

    public enum FormaPagamento
    {
        [XmlEnum("01")] fpDinheiro = 1,
        [XmlEnum("02")] fpCheque = 2,
        [XmlEnum("05")] fpCreditoLoja = 5,
        [XmlEnum("15")] fpBoletoBancario = 15,
        [XmlEnum("17")] fpPagamentoInstantaneoPIX = 17,
        [XmlEnum("18")] fpTransferenciabancario = 18,
        [XmlEnum("19")] fpProgramadefidelidade = 19,
        [XmlEnum("90")] fpSemPagamento = 90
    }
}
