// Stand-in for NFe.Classes.Informacoes.Total of the NF-e class library (not served by any package
// registry): the totals group and its ICMS totals, with the members this program reads and writes.
namespace NFe.Classes.Informacoes.Total
{
    public class total
    {
        public ICMSTot ICMSTot { get; set; }
    }

    public class ICMSTot
    {
        public decimal vBC { get; set; }
        public decimal vICMS { get; set; }
        public decimal vICMSDeson { get; set; }
        public decimal? vFCP { get; set; }
        public decimal? vICMSUFDest { get; set; }
        public decimal? vICMSUFRemet { get; set; }
        public decimal vBCST { get; set; }
        public decimal vST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal vProd { get; set; }
        public decimal vFrete { get; set; }
        public decimal vSeg { get; set; }
        public decimal vDesc { get; set; }
        public decimal vIPI { get; set; }
        public decimal vII { get; set; }
        public decimal vPIS { get; set; }
        public decimal vCOFINS { get; set; }
        public decimal vOutro { get; set; }
        public decimal vNF { get; set; }
        public decimal? vTotTrib { get; set; }
    }
}
