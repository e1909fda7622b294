// Stand-in for ACBrLib.Core.NFe's NotaFiscal (not served by any package registry): the NF-e / NFC-e
// as the program fills it before loading it into ACBrNFe, which turns it into the document's XML.
// Only the groups and fields this program sets.
using System;
using System.Collections.Generic;
using ACBrLib.Core.DFe;
using ACBrLib.NFe;

namespace ACBrLib.Core.NFe
{
    /// <summary>One NF-e or NFC-e; every group starts empty.</summary>
    public class NotaFiscal
    {
        public NotaFiscal()
        {
            InfNFe = new InfNFe();
            Identificacao = new IdentificacaoNFe();
            Emitente = new EmitenteNFe();
            InfRespTec = new InfRespTec();
            Total = new TotalNFe();
            Destinatario = new DestinatarioNFe();
            Entrega = new EntregaNFe();
            AutXML = new List<AutXML>();
            DadosAdicionais = new DadosAdicionaisNFe();
            Transportador = new TransportadorNFe();
            Volumes = new List<VolumeNFe>();
            Produtos = new List<ProdutoNFe>();
            Pagamentos = new List<PagamentoNFe>();
            Fatura = new FaturaNFe();
            Duplicatas = new List<DuplicataNFe>();
        }

        public InfNFe InfNFe { get; }
        public IdentificacaoNFe Identificacao { get; }
        public EmitenteNFe Emitente { get; }
        public InfRespTec InfRespTec { get; }
        public TotalNFe Total { get; }
        public DestinatarioNFe Destinatario { get; }
        public EntregaNFe Entrega { get; }
        public List<AutXML> AutXML { get; }
        public DadosAdicionaisNFe DadosAdicionais { get; }
        public TransportadorNFe Transportador { get; }
        public List<VolumeNFe> Volumes { get; }
        public List<ProdutoNFe> Produtos { get; }
        public List<PagamentoNFe> Pagamentos { get; }
        public FaturaNFe Fatura { get; }
        public List<DuplicataNFe> Duplicatas { get; }
    }
    public class InfNFe
    {
        public string Versao { get; set; }
        public string ID { get; set; }
    }
    public class IdentificacaoNFe
    {
        public IdentificacaoNFe()
        {
            NFref = new List<NFRef>();
            mod = ModeloNFe.moNFe;
            tpNF = TipoNFe.tnSaida;
            tpAmb = TipoAmbiente.taHomologacao;
            tpImp = TipoDANFE.tiRetrato;
            tpEmis = TipoEmissao.teNormal;
            finNFe = FinalidadeNFe.fnNormal;
            idDest = DestinoOperacao.doInterna;
            indIntermed = IndIntermed.iiSemIndicador;
        }

        public IndicadorPagamento indPag { get; set; }
        public ModeloNFe mod { get; set; }
        public string Serie { get; set; }
        public int nNF { get; set; }
        public DateTime dhEmi { get; set; }
        public TipoNFe tpNF { get; set; }
        public IndIntermed indIntermed { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public TipoDANFE tpImp { get; set; }
        public TipoEmissao tpEmis { get; set; }
        public ConsumidorFinal indFinal { get; set; }
        public PresencaComprador indPres { get; set; }
        public string xJust { get; set; }
        public DateTime dhCont { get; set; }
        public string verProc { get; set; }
        public FinalidadeNFe finNFe { get; set; }
        public string natOp { get; set; }
        public int cNF { get; set; }
        public DateTime dhSaiEnt { get; set; }
        public DestinoOperacao idDest { get; set; }
        public List<NFRef> NFref { get; }
    }
    public class EmitenteNFe
    {
        public EmitenteNFe()
        {
            CRT = CRT.RegimeNormal;
        }

        public CRT CRT { get; set; }
        public string CNPJCPF { get; set; }
        public string IE { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public string Fone { get; set; }
        public string CEP { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public int cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
        public string cUF { get; set; }
        public int cMunFG { get; set; }
    }
    public class InfRespTec
    {
        public string CNPJ { get; set; }
        public string xContato { get; set; }
        public string email { get; set; }
        public string fone { get; set; }
    }
    public class TotalNFe
    {
        public decimal vBC { get; set; }
        public decimal vICMS { get; set; }
        public decimal vICMSDeson { get; set; }
        public decimal vBCST { get; set; }
        public decimal vST { get; set; }
        public decimal vProd { get; set; }
        public decimal vFrete { get; set; }
        public decimal vSeg { get; set; }
        public decimal vDesc { get; set; }
        public decimal vIPI { get; set; }
        public decimal vPIS { get; set; }
        public decimal vCOFINS { get; set; }
        public decimal vOutro { get; set; }
        public decimal vNF { get; set; }
        public decimal vFCP { get; set; }
        public decimal vFCPUFDest { get; set; }
        public decimal vICMSUFDest { get; set; }
        public decimal vICMSUFRemet { get; set; }
    }
    public class DestinatarioNFe
    {
        public DestinatarioNFe()
        {
            indIEDest = IndicadorIE.NaoContribuinte;
        }

        public IndicadorIE indIEDest { get; set; }
        public string CNPJCPF { get; set; }
        public string ISUF { get; set; }
        public string xNome { get; set; }
        public string Fone { get; set; }
        public string CEP { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public int cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
        public string IE { get; set; }
    }
    public class EntregaNFe
    {
        public string CEP { get; set; }
        public string xNome { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public int cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
    }
    public class AutXML
    {
        public string CNPJCPF { get; set; }
    }
    public class NFRef
    {
        public TipoRef Tipo { get; set; }
        public string mod { get; set; }
        public string refNFe { get; set; }
        public string cUF { get; set; }
        public string AAMM { get; set; }
        public string CNPJ { get; set; }
        public string Serie { get; set; }
        public string nNF { get; set; }
        public string ModECF { get; set; }
        public string nECF { get; set; }
        public string nCOO { get; set; }
    }
    public class DadosAdicionaisNFe
    {
        public string infCpl { get; set; }
        public string infAdFisco { get; set; }
    }
    public class TransportadorNFe
    {
        public TransportadorNFe()
        {
            Reboque = new List<ReboqueNFe>();
            modFrete = ModalidadeFrete.frSemFrete;
        }

        public ModalidadeFrete modFrete { get; set; }
        public string CNPJCPF { get; set; }
        public string xNome { get; set; }
        public string IE { get; set; }
        public string xEnder { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
        public string Placa { get; set; }
        public string UFPlaca { get; set; }
        public List<ReboqueNFe> Reboque { get; }
    }
    public class ReboqueNFe
    {
        public string placa { get; set; }
        public string UF { get; set; }
        public string RNTC { get; set; }
    }
    public class VolumeNFe
    {
        public int qVol { get; set; }
        public string esp { get; set; }
        public string Marca { get; set; }
        public string nVol { get; set; }
        public decimal pesoL { get; set; }
        public decimal pesoB { get; set; }
    }
    public class ProdutoNFe
    {
        public ProdutoNFe()
        {
            ICMSUFDEST = new ICMSUFDestNFe();
            ICMS = new ICMSNFe();
            PIS = new PISNFe();
            COFINS = new COFINSNFe();
            IPI = new IPINFe();
            indTot = IndicadorTotal.ValorDoItemCompoeTotalNF;
        }

        public string xPed { get; set; }
        public int nItemPed { get; set; }
        public string CFOP { get; set; }
        public string cProd { get; set; }
        public int nItem { get; set; }
        public string cEAN { get; set; }
        public string cEANTrib { get; set; }
        public string xProd { get; set; }
        public string NCM { get; set; }
        public string CEST { get; set; }
        public string uCom { get; set; }
        public string uTrib { get; set; }
        public decimal qCom { get; set; }
        public decimal qTrib { get; set; }
        public decimal vUnCom { get; set; }
        public decimal vDesc { get; set; }
        public decimal vFrete { get; set; }
        public decimal vSeg { get; set; }
        public decimal vOutro { get; set; }
        public decimal vProd { get; set; }
        public decimal vUnTrib { get; set; }
        public IndicadorTotal indTot { get; set; }
        public IndEscala indEscala { get; set; }
        public ICMSUFDestNFe ICMSUFDEST { get; }
        public ICMSNFe ICMS { get; }
        public PISNFe PIS { get; }
        public COFINSNFe COFINS { get; }
        public IPINFe IPI { get; }
    }
    public class ICMSUFDestNFe
    {
        public decimal vBCUFDest { get; set; }
        public decimal vBCFCPUFDest { get; set; }
        public decimal vFCPUFDest { get; set; }
        public decimal vICMSUFRemet { get; set; }
        public decimal vICMSUFDest { get; set; }
        public decimal pICMSInterPart { get; set; }
        public decimal pICMSInter { get; set; }
        public decimal pICMSUFDest { get; set; }
        public decimal pFCPUFDest { get; set; }
    }
    /// <summary>ICMS of an item: CST under the normal regime, CSOSN under the Simples Nacional; null fields are left out of the XML.</summary>
    public class ICMSNFe
    {
        public OrigemMercadoria orig { get; set; }
        public CSTIcms? CST { get; set; }
        public CSOSNIcms? CSOSN { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal? vBC { get; set; }
        public decimal pRedBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal? vICMS { get; set; }
        public DeterminacaoBaseIcmsST modBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vBCST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal pRedBCST { get; set; }
        public decimal vBCFCP { get; set; }
        public decimal pFCP { get; set; }
        public decimal vFCP { get; set; }
        public decimal pCredSN { get; set; }
        public decimal vCredICMSSN { get; set; }
        public decimal? vBCSTRet { get; set; }
        public decimal? pST { get; set; }
        public decimal? vICMSSubstituto { get; set; }
        public decimal? vICMSSTRet { get; set; }
        public MotivoDesoneracaoICMS? motDesICMS { get; set; }
        public decimal vICMSDeson { get; set; }
    }
    public class PISNFe
    {
        public PISNFe()
        {
            CST = CSTPIS.Pis99;
        }

        public CSTPIS CST { get; set; }
        public decimal vBC { get; set; }
        public decimal pPIS { get; set; }
        public decimal vPIS { get; set; }
    }
    public class COFINSNFe
    {
        public COFINSNFe()
        {
            CST = CSTCofins.Cof99;
        }

        public CSTCofins CST { get; set; }
        public decimal vBC { get; set; }
        public decimal pCOFINS { get; set; }
        public decimal vCOFINS { get; set; }
    }
    public class IPINFe
    {
        public CSTIPI? CST { get; set; }
        public decimal vBC { get; set; }
        public decimal pIPI { get; set; }
        public decimal vIPI { get; set; }
        public int qSelo { get; set; }
        public string cEnq { get; set; }
        public string clEnq { get; set; }
    }
    public class PagamentoNFe
    {
        public PagamentoNFe()
        {
            indPag = IndicadorPagamento.ipNenhum;
        }

        public FormaPagamento tPag { get; set; }
        public IndicadorPagamento indPag { get; set; }
        public TpIntegra tpIntegra { get; set; }
        public decimal vPag { get; set; }
        public decimal vTroco { get; set; }
        public string CNPJ { get; set; }
        public string cAut { get; set; }
        public BandeiraCartao? tBand { get; set; }
        public string xPag { get; set; }
    }
    public class FaturaNFe
    {
        public string nFat { get; set; }
        public decimal vOrig { get; set; }
        public decimal vDesc { get; set; }
        public decimal vLiq { get; set; }
    }
    public class DuplicataNFe
    {
        public string nDup { get; set; }
        public DateTime dVenc { get; set; }
        public decimal vDup { get; set; }
    }
}
