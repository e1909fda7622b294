// Stand-in for ACBrLib.Sat's CupomFiscal (not served by any package registry): the CF-e SAT sale as the
// program fills it before ACBrSat.CriarEnviarCFe turns it into the coupon's XML. Only the groups and
// fields this program sets.
using System.Collections.Generic;
using ACBrLib.Core.DFe;

namespace ACBrLib.Sat
{
    /// <summary>
    /// Holds a CF-e SAT sale as plain data that the program fills in. The constructor creates every
    /// group and both lists empty, so callers set fields and add products and payments without null
    /// checks, and the getter-only group properties keep those instances from being replaced. Each
    /// ProdutoSat likewise starts with its own ICMS, PIS and COFINS groups, and the PIS and COFINS
    /// groups start with CST 49 until a caller sets another. The enums give an item's rounding rule
    /// and the payment means codes.
    /// </summary>
    public class CupomFiscal
    {
        public CupomFiscal()
        {
            Identificacao = new IdentificacaoCFe();
            InfCFe = new InfCFe();
            Emitente = new EmitenteCFe();
            Destinatario = new DestinatarioCFe();
            Entrega = new EntregaCFe();
            Produtos = new List<ProdutoSat>();
            Total = new TotalCFe();
            Pagamentos = new List<PagamentoSat>();
            DadosAdicionais = new DadosAdicionaisCFe();
        }

        public IdentificacaoCFe Identificacao { get; }
        public InfCFe InfCFe { get; }
        public EmitenteCFe Emitente { get; }
        public DestinatarioCFe Destinatario { get; }
        public EntregaCFe Entrega { get; }
        public List<ProdutoSat> Produtos { get; }
        public TotalCFe Total { get; }
        public List<PagamentoSat> Pagamentos { get; }
        public DadosAdicionaisCFe DadosAdicionais { get; }
    }
    public class IdentificacaoCFe
    {
        public string numeroCaixa { get; set; }
    }
    public class InfCFe
    {
        public string versao { get; set; }
    }
    public class EmitenteCFe
    {
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string IM { get; set; }
    }
    public class DestinatarioCFe
    {
        public string CNPJCPF { get; set; }
        public string xNome { get; set; }
    }
    public class EntregaCFe
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
    }
    public class ProdutoSat
    {
        public ProdutoSat()
        {
            ICMS = new ICMSSat();
            PIS = new PISSat();
            COFINS = new COFINSSat();
        }

        public string cProd { get; set; }
        public string xProd { get; set; }
        public decimal qCom { get; set; }
        public decimal vUnCom { get; set; }
        public string cEAN { get; set; }
        public string uCom { get; set; }
        public string NCM { get; set; }
        public string CFOP { get; set; }
        public bool Combustivel { get; set; }
        public IndRegra indRegra { get; set; }
        public decimal vDesc { get; set; }
        public decimal vOutro { get; set; }
        public decimal vItem12741 { get; set; }
        public ICMSSat ICMS { get; }
        public PISSat PIS { get; }
        public COFINSSat COFINS { get; }
    }
    public class ICMSSat
    {
        public OrigemMercadoria orig { get; set; }
        public CSOSNIcms? CSOSN { get; set; }
        public CSTIcms? CST { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
    }
    public class PISSat
    {
        public PISSat()
        {
            CST = CSTPIS.Pis49;
        }

        public CSTPIS CST { get; set; }
        public decimal vBC { get; set; }
        public decimal pPIS { get; set; }
        public decimal vPIS { get; set; }
    }
    public class COFINSSat
    {
        public COFINSSat()
        {
            CST = CSTCofins.Cof49;
        }

        public CSTCofins CST { get; set; }
        public decimal vBC { get; set; }
        public decimal pCOFINS { get; set; }
        public decimal vCOFINS { get; set; }
    }
    public class TotalCFe
    {
        public decimal vCFeLei12741 { get; set; }
        public decimal vTroco { get; set; }
    }
    public class PagamentoSat
    {
        public CodigoMP cMP { get; set; }
        public decimal vMP { get; set; }
        public int cAdmC { get; set; }
    }
    public class DadosAdicionaisCFe
    {
        public string infCpl { get; set; }
    }
    /// <summary>Rounding rule of an item (A = rounding, T = truncation).</summary>
    public enum IndRegra
    {
        Arredondamento = 0,
        Truncamento = 1
    }

    /// <summary>Means of payment (cMP).</summary>
    public enum CodigoMP
    {
        Dinheiro = 1,
        Cheque = 2,
        CartaoCredito = 3,
        CartaoDebito = 4,
        Outros = 99
    }
}
