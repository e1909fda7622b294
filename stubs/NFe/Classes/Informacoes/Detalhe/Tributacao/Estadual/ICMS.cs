// Stand-in for the NF-e class library's ICMS groups (one class per tax situation), with the members this program reads.
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual
{
    /// <summary>
    /// Each class derives from ICMSBasico and holds the amounts of one tax situation. The ICMS
    /// wrapper's TipoICMS holds one of these, so a reader has to test its runtime type before
    /// reading any amounts. Plain decimal members such as vBC in ICMS00 read 0 when never set,
    /// while nullable ones, as in ICMS90, read null.
    /// </summary>
    public class ICMS00 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public Csticms CST { get; set; }

        public decimal vBC { get; set; }

        public decimal vICMS { get; set; }

        public decimal pICMS { get; set; }

        public decimal? vFCP { get; set; }

        public decimal? pFCP { get; set; }
    }

    public class ICMS10 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public Csticms CST { get; set; }

        public decimal vBC { get; set; }

        public decimal vICMS { get; set; }

        public decimal vBCST { get; set; }

        public decimal vICMSST { get; set; }

        public decimal pICMS { get; set; }

        public decimal pICMSST { get; set; }

        public decimal? pMVAST { get; set; }

        public decimal? vFCP { get; set; }

        public decimal? pFCP { get; set; }

        public decimal? vFCPST { get; set; }

        public decimal? pFCPST { get; set; }
    }

    public class ICMS20 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public Csticms CST { get; set; }

        public decimal vBC { get; set; }

        public decimal vICMS { get; set; }

        public decimal? vICMSDeson { get; set; }

        public decimal pICMS { get; set; }

        public decimal? vFCP { get; set; }

        public decimal? pFCP { get; set; }
    }

    public class ICMS30 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public Csticms CST { get; set; }

        public decimal vBCST { get; set; }

        public decimal vICMSST { get; set; }

        public decimal pICMSST { get; set; }

        public decimal? pMVAST { get; set; }

        public decimal? vFCPST { get; set; }

        public decimal? pFCPST { get; set; }
    }

    public class ICMS40 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public Csticms CST { get; set; }

        public decimal? vICMSDeson { get; set; }
    }

    public class ICMS51 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public Csticms CST { get; set; }

        public decimal? vBC { get; set; }

        public decimal? vICMS { get; set; }

        public decimal? vICMSDif { get; set; }

        public decimal? vICMSOp { get; set; }

        public decimal? pICMS { get; set; }

        public decimal? vFCP { get; set; }

        public decimal? pFCP { get; set; }
    }

    public class ICMS60 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public Csticms CST { get; set; }

        public decimal? vBCSTRet { get; set; }

        public decimal? vICMSSTRet { get; set; }
    }

    public class ICMS70 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public Csticms CST { get; set; }

        public decimal vBC { get; set; }

        public decimal vBCST { get; set; }

        public decimal vICMS { get; set; }

        public decimal vICMSST { get; set; }

        public decimal? vICMSDeson { get; set; }

        public decimal pICMS { get; set; }

        public decimal pICMSST { get; set; }

        public decimal? vFCP { get; set; }

        public decimal? pFCP { get; set; }

        public decimal? vFCPST { get; set; }

        public decimal? pFCPST { get; set; }
    }

    public class ICMS90 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public Csticms CST { get; set; }

        public decimal? vBC { get; set; }

        public decimal? vBCST { get; set; }

        public decimal? vICMS { get; set; }

        public decimal? vICMSST { get; set; }

        public decimal? vICMSDeson { get; set; }

        public decimal? pMVAST { get; set; }

        public decimal? pICMS { get; set; }

        public decimal? pICMSST { get; set; }

        public decimal? pRedBC { get; set; }

        public decimal? pRedBCST { get; set; }

        public decimal? vFCP { get; set; }

        public decimal? pFCP { get; set; }
    }

    public class ICMSSN202 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public decimal vBCST { get; set; }

        public decimal vICMSST { get; set; }

        public decimal? pMVAST { get; set; }

        public decimal pICMSST { get; set; }

        public decimal? pRedBCST { get; set; }

        public decimal? pFCPST { get; set; }

        public decimal? vFCPST { get; set; }
    }

    public class ICMSSN900 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }

        public decimal? vBCST { get; set; }

        public decimal? vICMSST { get; set; }

        public decimal? pMVAST { get; set; }

        public decimal? pICMSST { get; set; }

        public decimal? pRedBCST { get; set; }

        public decimal? pFCPST { get; set; }

        public decimal? vFCPST { get; set; }
    }
}
