// Stand-in for ACBrLib.Core.Config (not served by any package registry): the configuration sections of
// the native library, kept in memory and saved to / read from its INI file by ConfigGravar / ConfigLer.
// Only the settings this program touches.
using ACBrLib.Core.DFe;
using ACBrLib.Core.Mail;
using ACBrLib.Core.NFe;
using ACBrLib.Core.PosPrinter;
using ACBrLib.Core.Sat;

namespace ACBrLib.Core.Config
{
    /// <summary>ACBrNFe.Config: the NF-e / NFC-e settings, saved under [NFe] and [NFe.Section] in the INI file.</summary>
    public class ACBrNFeConfig
    {
        /// <summary>
        /// The defaults set here exist only in this object. In ACBrLib.Core the config object is
        /// bound to the native library, and each getter and setter reads or writes that library's
        /// setting directly, so values there come from the library, not from fields.
        /// </summary>
        public ACBrNFeConfig()
        {
            Principal = new PrincipalConfig();
            DFe = new DFeConfig();
            Proxy = new ProxyConfig();
            Download = new DownloadConfig();
            DANFe = new DANFeConfig();
            Email = new EmailConfig();
            Sistema = new SistemaConfig();
            PosPrinter = new PosPrinterConfig();
            FormaEmissao = TipoEmissao.teNormal;
            Ambiente = TipoAmbiente.taHomologacao;
            ModeloDF = ModeloNFe.moNFe;
            VersaoDF = VersaoNFe.ve400;
            QuebradeLinha = "|";
        }

        public PrincipalConfig Principal { get; }
        public SSLType SSLType { get; set; }
        public DFeConfig DFe { get; }
        public bool AtualizarXMLCancelado { get; set; }
        public bool ExibirErroSchema { get; set; }
        public string FormatoAlerta { get; set; }
        public bool SalvarApenasNFeProcessadas { get; set; }
        public TagNT2018005 TagNT2018005 { get; set; }
        public TipoEmissao FormaEmissao { get; set; }
        public int Timeout { get; set; }
        public TipoAmbiente Ambiente { get; set; }
        public bool Visualizar { get; set; }
        public bool SalvarWS { get; set; }
        public bool AjustaAguardaConsultaRet { get; set; }
        public int AguardarConsultaRet { get; set; }
        public int Tentativas { get; set; }
        public int IntervaloTentativas { get; set; }
        public ProxyConfig Proxy { get; }
        public ModeloNFe ModeloDF { get; set; }
        public VersaoNFe VersaoDF { get; set; }
        public bool RetirarAcentos { get; set; }
        public string PathSalvar { get; set; }
        public string PathSchemas { get; set; }
        public string IdCSC { get; set; }
        public string CSC { get; set; }
        public VersaoQrCode VersaoQRCode { get; set; }
        public bool SalvarGer { get; set; }
        public bool SepararPorMes { get; set; }
        public bool AdicionarLiteral { get; set; }
        public bool EmissaoPathNFe { get; set; }
        public bool SalvarArq { get; set; }
        public bool SepararPorCNPJ { get; set; }
        public bool SepararPorModelo { get; set; }
        public string PathNFe { get; set; }
        public string PathInu { get; set; }
        public string PathEvento { get; set; }
        public DownloadConfig Download { get; }
        public bool CamposFatObrigatorios { get; set; }
        public DANFeConfig DANFe { get; }
        public string QuebradeLinha { get; set; }
        public EmailConfig Email { get; }
        public SistemaConfig Sistema { get; }
        public PosPrinterConfig PosPrinter { get; }
    }
    public class PrincipalConfig
    {
        public TipoResposta TipoResposta { get; set; }
        public CodResposta CodificacaoResposta { get; set; }
        public NivelLog LogNivel { get; set; }
        public string LogPath { get; set; }
    }
    public class DFeConfig
    {
        public SSLCryptLib SSLCryptLib { get; set; }
        public SSLHttpLib SSLHttpLib { get; set; }
        public SSLXmlSignLib SSLXmlSignLib { get; set; }
        public string NumeroSerie { get; set; }
        public string ArquivoPFX { get; set; }
        public string Senha { get; set; }
        public string UF { get; set; }
    }
    public class ProxyConfig
    {
        public string Servidor { get; set; }
        public string Porta { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
    }
    public class DownloadConfig
    {
        public string PathDownload { get; set; }
    }
    public class DANFeConfig
    {
        public DANFeConfig()
        {
            NFe = new DANFeNFeConfig();
            NFCe = new DANFeNFCeConfig();
            TipoDANFE = TipoDANFE.tiRetrato;
        }

        public string Impressora { get; set; }
        public bool MostraSetup { get; set; }
        public bool MostraPreview { get; set; }
        public bool MostraStatus { get; set; }
        public string PathLogo { get; set; }
        public TipoDANFE TipoDANFE { get; set; }
        public float MargemInferior { get; set; }
        public float MargemSuperior { get; set; }
        public float MargemDireita { get; set; }
        public float MargemEsquerda { get; set; }
        public bool QuebraFolhaLayoutRetrato { get; set; }
        public bool ExibirCSTCSOSN { get; set; }
        public bool ExibirCampoFrete { get; set; }
        public bool DuplaColunaDuplicatas { get; set; }
        public bool ROLAutomatico { get; set; }
        public bool InformarMesAnoVencimento { get; set; }
        public string PathPDF { get; set; }
        public string NomeDocumento { get; set; }
        public bool Cancelada { get; set; }
        public DANFeNFeConfig NFe { get; }
        public DANFeNFCeConfig NFCe { get; }
    }
    public class DANFeNFeConfig
    {
        public ExibeCampoDePagamento ExibeCampoDePagamento { get; set; }
    }
    public class DANFeNFCeConfig
    {
        public TipoRelatorioBobina TipoRelatorioBobina { get; set; }
    }
    public class EmailConfig
    {
        public EmailConfig()
        {
            SoftwareHouse = new SoftwareHouseConfig();
            Sistema = new SistemaConfig();
        }

        public string Nome { get; set; }
        public string Conta { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public string Servidor { get; set; }
        public string Porta { get; set; }
        public bool SSL { get; set; }
        public bool TLS { get; set; }
        public bool SegundoPlano { get; set; }
        public bool IsHTML { get; set; }
        public MimeChar Codificacao { get; set; }
        public SoftwareHouseConfig SoftwareHouse { get; }
        public SistemaConfig Sistema { get; }
    }
    public class SistemaConfig
    {
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string Versao { get; set; }
    }
    public class SoftwareHouseConfig
    {
        public string CNPJ { get; set; }
        public string Email { get; set; }
        public string NomeFantasia { get; set; }
        public string RazaoSocial { get; set; }
        public string Responsavel { get; set; }
        public string Telefone { get; set; }
        public string WebSite { get; set; }
    }
    public class PosPrinterConfig
    {
        public ACBrPosPrinterModelo Modelo { get; set; }
        public string Porta { get; set; }
        public int ColunasFonteNormal { get; set; }
        public int EspacoEntreLinhas { get; set; }
        public int LinhasBuffer { get; set; }
        public int LinhasEntreCupons { get; set; }
        public bool ControlePorta { get; set; }
        public bool CortaPapel { get; set; }
        public bool TraduzirTags { get; set; }
        public bool IgnorarTags { get; set; }
        public PosPaginaCodigo PaginaDeCodigo { get; set; }
    }
    /// <summary>ACBrSat.Config: the CF-e SAT settings, saved under [SAT] and [SAT.Section] in the INI file.</summary>
    public class ACBrSatConfig
    {
        /// <summary>
        /// The sub-sections are plain objects held here. In ACBrLib.Core each SAT setting is read
        /// from and written to the native library as its property is used.
        /// </summary>
        public ACBrSatConfig()
        {
            SatConfig = new SatConfig();
            Arquivos = new ArquivosConfig();
            Extrato = new ExtratoConfig();
            Sistema = new SistemaConfig();
            SoftwareHouse = new SoftwareHouseConfig();
            Emissor = new SoftwareHouseConfig();
            PosPrinter = new PosPrinterConfig();
        }

        public string NomeDLL { get; set; }
        public SATModelo Modelo { get; set; }
        public string CodigoDeAtivacao { get; set; }
        public SatConfig SatConfig { get; }
        public string SignAC { get; set; }
        public ArquivosConfig Arquivos { get; }
        public string ArqLog { get; set; }
        public ExtratoConfig Extrato { get; }
        public SistemaConfig Sistema { get; }
        public SoftwareHouseConfig SoftwareHouse { get; }
        public SoftwareHouseConfig Emissor { get; }
        public PosPrinterConfig PosPrinter { get; }
    }
    public class SatConfig
    {
        public decimal infCFe_versaoDadosEnt { get; set; }
        public ushort PaginaDeCodigo { get; set; }
        public string ide_CNPJ { get; set; }
        public RegTrib emit_cRegTrib { get; set; }
        public RegTribISSQN emit_cRegTribISSQN { get; set; }
        public indRatISSQN emit_indRatISSQN { get; set; }
        public bool EhUTF8 { get; set; }
    }
    public class ArquivosConfig
    {
        public string PastaCFeVenda { get; set; }
        public string PastaCFeCancelamento { get; set; }
        public string PastaEnvio { get; set; }
        public bool SalvarCFe { get; set; }
        public bool SalvarEnvio { get; set; }
        public bool SalvarCFeCanc { get; set; }
        public bool SepararPorCNPJ { get; set; }
        public bool SepararPorDia { get; set; }
        public bool SepararPorAno { get; set; }
        public bool SepararPorMes { get; set; }
        public bool SepararPorModelo { get; set; }
    }
    public class ExtratoConfig
    {
        public TipoExtrato Tipo { get; set; }
        public int Copias { get; set; }
        public string Impressora { get; set; }
        public string PathLogo { get; set; }
        public int MargemSuperior { get; set; }
        public int MargemInferior { get; set; }
        public int MargemEsquerda { get; set; }
        public int MargemDireita { get; set; }
        public bool MostraPreview { get; set; }
        public bool MostraSetup { get; set; }
        public bool ImprimeCodigoEan { get; set; }
        public bool ImprimeEmUmaLinha { get; set; }
        public bool ImprimeLogoLateral { get; set; }
        public bool ImprimeQRCodeLateral { get; set; }
        public bool ExpandeLogoMarca { get; set; }
        public bool LogoVisible { get; set; }
        public string PathPDF { get; set; }
    }
}
