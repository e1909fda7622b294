/*
 * Aggregates, in one flat object, the data of a DFe document and the settings used around it.
 * These cover issuer, recipient, totals, transport, child collections, SAT, file paths,
 * certificate, web service, event, inutilizacao and manifesto data. Child types come from both the
 * ServicoViewModels.DFe and ServicoViewModel.DFe namespaces. No member computes or validates
 * another, so consistency between totals, items and payments is left to the code that fills the
 * object.
 */
using ServicoViewModels;
using ServicoViewModels.DFe;
using ServicoViewModel.DFe;
using System;
using System.Collections.Generic;

namespace ServicoViewModels.DFe
{
    public class DFeViewModel
    {
        /// <summary>
        /// Creates the six lists and ConfigEmail, so a fresh instance can be filled with Add calls
        /// directly; the public setters still allow replacing any of them with null.
        /// </summary>
        public DFeViewModel()
        {
            Itens = new List<DFeItemViewModel>();
            Pagamentos = new List<DFePagamentoViewModel>();
            AutorizacaoDownload = new List<DFeAutorizacaoDownloadViewModel>();
            DocumentosReferenciados = new List<DFeDocumentoReferenciadoViewModel>();
            TransporteReboques = new List<DFeTransporteReboqueViewModel>();
            TransporteVolumes = new List<DFeTransporteVolumeViewModel>();
            ConfigEmail = new DFeConfigEmailViewModel();
        }

        public short Situacao { get; set; }
        public string Modelo { get; set; }
        /// <summary>
        /// In the issuer block the address and contact fields are strings, while EmpresaMunicipioID
        /// is an int and EmpresaRegime a byte, unlike the string
        /// DestinatarioEnderecoMunicipioCodigo on the recipient side.
        /// </summary>
        public string EmpresaNome { get; set; }
        public string EmpresaCNPJ { get; set; }
        public string EmpresaIE { get; set; }
        public string EmpresaIM { get; set; }
        public string EmpresaRazaoSocial { get; set; }
        public string EmpresaLogradouro { get; set; }
        public string EmpresaNumero { get; set; }
        public string EmpresaBairro { get; set; }
        public int EmpresaMunicipioID { get; set; }
        public string EmpresaMunicipioNome { get; set; }
        public string EmpresaComplemento { get; set; }
        public string EmpresaCep { get; set; }
        public string EmpresaUF { get; set; }
        public string EmpresaUFCodigo { get; set; }
        public string EmpresaTelefone { get; set; }
        public string EmpresaEmail { get; set; }
        public byte EmpresaRegime { get; set; }
        public short Natureza { get; set; }
        /// <summary>
        /// Serie and Numero are strings here, whereas DFeInutilizacaoViewModel uses int Serie,
        /// NumeroInicial and NumeroFinal, so moving values between them needs parsing or
        /// formatting.
        /// </summary>
        public string Serie { get; set; }
        public string Numero { get; set; }
        public string Chave { get; set; }
        public string CodigoNumericoNF { get; set; }
        public byte Finalidade { get; set; }        
        public byte FormaEmissao { get; set; }
        public string NaturezaOperacao { get; set; }
        public string InformacoesAdicionais { get; set; }
        public string InformacoesComplementares { get; set; }
        public string InformacoesAdicionaisFisco { get; set; }
        /// <summary>
        /// Unset DateTime fields such as DataEmissao, DataEntradaSaida, DataContigencia and
        /// EventoData default to DateTime.MinValue rather than null, so a missing date cannot be
        /// told apart from that value.
        /// </summary>
        public DateTime DataEmissao { get; set; }
        public DateTime DataEntradaSaida { get; set; }
        public byte TipoEmissao { get; set; }
        public string CaixaNumero { get; set; }
        public byte IndicadorFormaPagamento { get; set; }
        /// <summary>
        /// DestinatarioTipo is a raw byte with no enum in this class.
        /// </summary>
        public byte DestinatarioTipo { get; set; }
        public string DestinatarioNome { get; set; }
        public string DestinatarioCNPJCPF { get; set; }
        public string DestinatarioIE { get; set; }
        public string DestinatarioIM { get; set; }
        public string DestinatarioSUFRAMA { get; set; }
        public string DestinatarioRazaoSocial { get; set; }
        public string DestinatarioEnderecoCEP { get; set; }
        public string DestinatarioEnderecoLogradouro { get; set; }
        public string DestinatarioEnderecoNumero { get; set; }
        public string DestinatarioEnderecoComplemento { get; set; }
        public string DestinatarioEnderecoMunicipio { get; set; }
        public string DestinatarioEnderecoMunicipioCodigo { get; set; }
        public string DestinatarioEnderecoBairro { get; set; }
        public string DestinatarioEnderecoUF { get; set; }
        public string DestinatarioTelefone { get; set; }
        public string DestinatarioEmail { get; set; }
        /// <summary>
        /// Document totals are independent decimals, and nothing here sums Itens or Pagamentos into
        /// SubTotal, Total or Troco, so the filler keeps them in step.
        /// </summary>
        public decimal SubTotal { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Frete { get; set; }
        public decimal Seguro { get; set; }
        public decimal Desconto { get; set; }
        public decimal Total { get; set; }
        public decimal Troco { get; set; }
        /// <summary>
        /// Tax totals sit at document level, parallel to per-item fields such as ImpostoTotal and
        /// ValorICMSFCPUFDestino on DFeItemViewModel, and they are stored, not derived.
        /// </summary>
        public decimal ImpostoNacionalFederal { get; set; }
        public decimal ImpostoImportadosFederal { get; set; }
        public decimal ImpostoEstadual { get; set; }
        public decimal ImpostoMunicipal { get; set; }
        public decimal ImpostoTotal { get; set; }
        public decimal ImpostoTotalImpostos { get; set; }
        public decimal ICMSBase { get; set; }
        public decimal ICMSValor { get; set; }
        public decimal ICMSFCPValor { get; set; }
        public decimal ICMSSTBase { get; set; }
        public decimal ICMSSTValor { get; set; }
        public decimal IPIValor { get; set; }
        public decimal PISValor { get; set; }
        public decimal COFINSValor { get; set; }
        public decimal ValorICMSFCPUFDestino { get; set; }
        public decimal ICMSPartilhaDestinatario { get; set; }
        public decimal ICMSPartilhaRemetente { get; set; }
        public decimal ICMSDesonerado { get; set; }
        public bool Acobertamento { get; set; }
        public bool VendaComClientePadrao { get; set; }
        /// <summary>
        /// In the carrier block the byte fields are raw codes; further trailers and volumes go into
        /// TransporteReboques and TransporteVolumes.
        /// </summary>
        public byte TransportadorFretePorConta { get; set; }
        public byte TransportadorTipo { get; set; }
        public string TransportadorCPFCNPJ { get; set; }
        public string TransportadorNome { get; set; }
        public string TransportadorIE { get; set; }
        public string TransportadorLogradouro { get; set; }
        public string TransportadorMunicipioNome { get; set; }
        public string TransportadorUF { get; set; }
        public string TransportadorPlaca { get; set; }
        public string TransportadorVeiculoUF { get; set; }
        public long EquipamentoCFeId { get; set; }
        public List<DFeItemViewModel> Itens { get; set; }
        public List<DFePagamentoViewModel> Pagamentos { get; set; }
        public List<DFeAutorizacaoDownloadViewModel> AutorizacaoDownload { get; set; }
        public List<DFeDocumentoReferenciadoViewModel> DocumentosReferenciados { get; set; }
        public List<DFeTransporteReboqueViewModel> TransporteReboques { get; set; }
        public List<DFeTransporteVolumeViewModel> TransporteVolumes { get; set; }
        /// <summary>
        /// SATModelo is a byte and SATPaginaDeCodigo an int, and nothing here checks that
        /// SATCaminhoDLL points to an existing file.
        /// </summary>
        public string SATCaminhoDLL { get; set; }
        public byte SATModelo { get; set; }
        public string SATCodigoDeAtivacao { get; set; }
        public string SATVersao { get; set; }
        public string SATSignAC { get; set; }
        public int SATPaginaDeCodigo { get; set; }
        /// <summary>
        /// File-system locations are plain strings with no validation or defaults, and an unset one
        /// stays null.
        /// </summary>
        public string CaminhoLogo { get; set; }
        public string CaminhoEnvio { get; set; }
        public string CaminhoEmissao { get; set; }
        public string CaminhoCancelamento { get; set; }
        public string CaminhoLogs { get; set; }
        public string CaminhoPDF { get; set; }
        public string CaminhoCertificado { get; set; }
        public string CaminhoSchema { get; set; }
        public string CaminhoDownload { get; set; }
        public string CaminhoInutilizacao { get; set; }
        public byte TipoDANFE { get; set; }
        public string NomePDF { get; set; }
        /// <summary>
        /// SenhaCertificado and SerieCertificado sit beside CaminhoCertificado; this class holds
        /// all three without preferring any.
        /// </summary>
        public string SenhaCertificado { get; set; }
        public string SerieCertificado { get; set; }
        public int Versao { get; set; }
        public bool Homologacao { get; set; }
        public string XML { get; set; }
        public string XMLEvento { get; set; }
        public string CSCId { get; set; }
        public string CSC { get; set; }
        public string WebServiceUFDestino { get; set; }
        /// <summary>
        /// Retry and timeout settings are ints with no unit or range stated here, and they read
        /// zero when unset.
        /// </summary>
        public int WebServiceTentativas { get; set; }
        public int WebServiceIntervaloTentativas { get; set; }
        public int WebServiceTimeOut { get; set; }
        public int WebServiceAguardar { get; set; }
        public string SoftwareHouseCNPJ { get; set; }
        public DateTime DataContigencia { get; set; }
        public string JustificativaContigencia { get; set; }
        public bool ValidarRegraDeNegocio { get; set; }
        /// <summary>
        /// RetornarFormatoBase64 is a flag and FormatoBase64 a separate string, and setting one
        /// does not change the other.
        /// </summary>
        public bool RetornarFormatoBase64 { get; set; }
        public string FormatoBase64 { get; set; }
        public string CaminhoImpressora { get; set; }
        public string VersaoAplicativo { get; set; }
        /// <summary>
        /// CancelamentoJustificativa and the Evento fields share one object with the document, so a
        /// reused instance keeps old event values unless they are reset.
        /// </summary>
        public string CancelamentoJustificativa { get; set; }
        public DateTime EventoData { get; set; }
        public int EventoSequencia { get; set; }
        public string EventoDescricao { get; set; }
        public string Recibo { get; set; }

        /// <summary>
        /// Inutilizacao and Manifesto start null, unlike ConfigEmail, so read them only after a
        /// caller assigns them.
        /// </summary>
        public DFeInutilizacaoViewModel Inutilizacao { get; set; }
        public DFeManifestoViewModel Manifesto { get; set; }
        public DFeConfigEmailViewModel ConfigEmail { get; set; }
    }
}
