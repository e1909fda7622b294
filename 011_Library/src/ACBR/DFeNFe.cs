/*
 * Wraps an ACBrNFe component to run the NFe and NFCe workflows: emission (online or offline
 * signing), status and receipt queries, cancellation, correction letters, voiding of number
 * ranges, recipient manifestation, distribution queries by NSU or key, PDF generation and receipt
 * printing. Each public operation reads the shared DFeViewModel and usually converts it with
 * DFeConverte into a NotaFiscal. It then clears the component's list, loads that note, calls the
 * component and maps the returned status codes into a RetornoDFeViewModel. Configurar and
 * ConfigurarImpressao write settings into the component's configuration store, so configuration
 * has to happen before the calls that depend on it. The operations catch every exception and copy
 * its text into Message, and disposing the wrapper disposes the component.
 */
using ACBrLib.Core;
using ACBrLib.Core.Config;
using ACBrLib.Core.DFe;
using ACBrLib.Core.Mail;
using ACBrLib.Core.NFe;
using ACBrLib.Core.PosPrinter;
using ACBrLib.NFe;
using Library.Utils;
using NFe.Classes;
using NFe.Classes.Protocolo;
using NFe.Utils.NFe;
using ServicoViewModels.DFe;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Library.ACBR
{
    public class DFeNFe : IDisposable
    {
        /// <summary>
        /// The underlying component, exposed so callers can reach it directly. Dispose releases it
        /// through DisposeUnmanaged. That includes a component handed in through the second
        /// constructor, so the caller must not keep using that instance after this wrapper is
        /// disposed.
        /// </summary>
        public ACBrNFe NFe { get; }
        /// <summary>
        /// Source of every value the operations send: certificate, paths, keys, event data,
        /// manifest state and the XML to print. It is read on every call and never changed by this
        /// class, so one wrapper can run several operations against the same model.
        /// </summary>
        DFeViewModel model { get; }
        /// <summary>
        /// Creates a fresh component but reads and writes no configuration. The component keeps
        /// whatever it starts with until Configurar, ConfigurarImpressao or direct access to NFe
        /// sets something.
        /// </summary>
        public DFeNFe(DFeViewModel dFeViewModel)
        {
            NFe = new ACBrNFe("", "");
            model = dFeViewModel;
        }
        /// <summary>
        /// Reuses a component supplied by the caller; this wrapper then owns it for disposal. With
        /// configuracao true, INI responses, UTF-8 encoding, the most detailed log level and a
        /// fixed log folder are assigned. After that the stored configuration is read and
        /// Configurar applies the model and saves.
        /// </summary>
        public DFeNFe(ACBrNFe nfe, DFeViewModel dFeViewModel, bool configuracao)
        {
            NFe = nfe;
            model = dFeViewModel;
            if (configuracao)
            {
                NFe.Config.Principal.TipoResposta = TipoResposta.INI;
                NFe.Config.Principal.CodificacaoResposta = CodResposta.UTF8;
                NFe.Config.Principal.LogNivel = NivelLog.logParanoico;
                NFe.Config.Principal.LogPath = "C:\\LanroVia\\Clientes\\ServicosDFe\\Logs";
                NFe.ConfigLer();
                Configurar();
            }
        }
        /// <summary>
        /// Usual entry point. It creates its own component and, unless configuracao is false, reads
        /// the stored configuration first and then lets Configurar overwrite it from the model and
        /// save it. Reading first means settings that Configurar never touches keep their stored
        /// values.
        /// </summary>
        public DFeNFe(DFeViewModel dFeViewModel, bool configuracao = true)
        {
            NFe = new ACBrNFe("", "");
            model = dFeViewModel;
            if (configuracao)
            {
                NFe.ConfigLer();
                Configurar();
            }
        }

        /// <summary>
        /// Copies the model's certificate, emission mode, web-service, document model and version,
        /// folder and DANFE settings onto the component, then saves everything with ConfigGravar.
        /// Saved values stay in the configuration store, so the next ConfigLer on any instance sees
        /// the last model configured here.
        /// </summary>
        public void Configurar()
        {
            // Applied only when a log folder is given. The block just before ConfigGravar
            // reassigns the response type, encoding and log level anyway, so these values are
            // replaced before saving.
            if (!String.IsNullOrEmpty(model.CaminhoLogs))
            {
                NFe.Config.Principal.LogNivel = NivelLog.logParanoico;
                NFe.Config.Principal.TipoResposta = TipoResposta.INI;
                NFe.Config.Principal.CodificacaoResposta = CodResposta.UTF8;
                NFe.Config.Principal.LogNivel = NivelLog.logParanoico;
            }
            // Fixes the transport and signing stack on every call: TLS 1.2, Windows crypto for
            // certificates, WinINet for HTTP and libxml2 for XML signatures.
            NFe.Config.SSLType = SSLType.LT_TLSv1_2;
            NFe.Config.DFe.SSLCryptLib = ACBrLib.Core.DFe.SSLCryptLib.cryWinCrypt;
            NFe.Config.DFe.SSLHttpLib = ACBrLib.Core.DFe.SSLHttpLib.httpWinINet;
            NFe.Config.DFe.SSLXmlSignLib = ACBrLib.Core.DFe.SSLXmlSignLib.xsLibXml2;
            // An empty certificate path means the certificate is chosen by serial number.
            // Otherwise a PFX file is used with the model's password, and the serial number is
            // left as stored.
            if (String.IsNullOrEmpty(model.CaminhoCertificado))
            {
                NFe.Config.DFe.NumeroSerie = model.SerieCertificado;
            }
            else
            {
                NFe.Config.DFe.ArquivoPFX = model.CaminhoCertificado;
                NFe.Config.DFe.Senha = model.SenhaCertificado;
            }
            NFe.Config.AtualizarXMLCancelado = true;
            NFe.Config.ExibirErroSchema = true;
            NFe.Config.FormatoAlerta = "TAG:%TAGNIVEL% ID:%ID%/%TAG%(%DESCRICAO%) - %MSG%.";
            NFe.Config.SalvarApenasNFeProcessadas = false;
            NFe.Config.TagNT2018005 = TagNT2018005.Producao;
            // FormaEmissao 1 to 9 maps in order onto the component's emission types. Any other
            // value, including 0, adds no assignment, so the mode read by ConfigLer or set earlier
            // stays. NFeNFCe tests for teOffLine, the value 9 maps to, to sign locally instead of
            // sending.
            switch (model.FormaEmissao)
            {
                case 1:
                    NFe.Config.FormaEmissao = TipoEmissao.teNormal;
                    break;
                case 2:
                    NFe.Config.FormaEmissao = TipoEmissao.teContingencia;
                    break;
                case 3:
                    NFe.Config.FormaEmissao = TipoEmissao.teSCAN;
                    break;
                case 4:
                    NFe.Config.FormaEmissao = TipoEmissao.teDPEC;
                    break;
                case 5:
                    NFe.Config.FormaEmissao = TipoEmissao.teFSDA;
                    break;
                case 6:
                    NFe.Config.FormaEmissao = TipoEmissao.teSVCAN;
                    break;
                case 7:
                    NFe.Config.FormaEmissao = TipoEmissao.teSVCRS;
                    break;
                case 8:
                    NFe.Config.FormaEmissao = TipoEmissao.teSVCSP;
                    break;
                case 9:
                    NFe.Config.FormaEmissao = TipoEmissao.teOffLine;
                    break;
            }
            NFe.Config.DFe.UF = model.WebServiceUFDestino;
            NFe.Config.Timeout = model.WebServiceTimeOut;
            // Homologacao true selects the homologation environment and false selects production.
            // GerarPdfNFe and GerarPdfNFCe set the same flag again from the model before printing.
            NFe.Config.Ambiente = model.Homologacao ? TipoAmbiente.taHomologacao : TipoAmbiente.taProducao;
            NFe.Config.Visualizar = false;
            NFe.Config.SalvarWS = true;
            NFe.Config.AjustaAguardaConsultaRet = true;
            NFe.Config.AguardarConsultaRet = model.WebServiceAguardar;
            NFe.Config.Tentativas = model.WebServiceTentativas;
            NFe.Config.IntervaloTentativas = model.WebServiceIntervaloTentativas;
            // The proxy server, port, user and password are blanked on every configuration. Any
            // proxy saved earlier in the configuration store does not survive a call to
            // Configurar.
            NFe.Config.Proxy.Servidor = "";
            NFe.Config.Proxy.Porta = "";
            NFe.Config.Proxy.Usuario = "";
            NFe.Config.Proxy.Senha = "";
            // Modelo "55", "00" or "11" selects NFe. Every other value, for example "65" or null,
            // selects NFCe, and only NFCe then receives the CSC settings in the next block.
            NFe.Config.ModeloDF = model.Modelo == "55" || model.Modelo == "00" || model.Modelo == "11" ? ModeloNFe.moNFe : ModeloNFe.moNFCe;
            NFe.Config.VersaoDF = Util.GetVersaoNFe(model.Versao);
            NFe.Config.RetirarAcentos = true;
            NFe.Config.PathSalvar = model.CaminhoEnvio;
            NFe.Config.PathSchemas = model.CaminhoSchema;
            // For NFCe the CSC id and token come from the model. The QR code version is set to
            // 2.00 only when the layout version is 4.00; for other versions the stored QR setting
            // is kept.
            if (NFe.Config.ModeloDF == ModeloNFe.moNFCe)
            {
                NFe.Config.IdCSC = model.CSCId;
                NFe.Config.CSC = model.CSC;
                if (NFe.Config.VersaoDF == VersaoNFe.ve400)
                    NFe.Config.VersaoQRCode = VersaoQrCode.veqr200;
            }
            // Saved files go into folders split by month, CNPJ and model. PathNFe, PathEvento and
            // PathSalvar all point to CaminhoEnvio, so sent notes, events and web-service files
            // share that root. Voiding and downloads use their own model folders.
            NFe.Config.SalvarGer = true;
            NFe.Config.SepararPorMes = true;
            NFe.Config.AdicionarLiteral = true;
            NFe.Config.EmissaoPathNFe = true;
            NFe.Config.SalvarArq = true;
            NFe.Config.SepararPorCNPJ = true;
            NFe.Config.SepararPorModelo = true;
            NFe.Config.PathNFe = model.CaminhoEnvio;
            NFe.Config.PathInu = model.CaminhoInutilizacao;
            NFe.Config.PathEvento = model.CaminhoEnvio;
            NFe.Config.Download.PathDownload = model.CaminhoDownload;
            NFe.Config.CamposFatObrigatorios = false;
            // No printer name, setup dialog, preview or status window, so DANFE generation never
            // waits for a user. The portrait layout and logo set here can be changed again by
            // GerarPdfNFe.
            NFe.Config.DANFe.Impressora = "";
            NFe.Config.DANFe.MostraSetup = false;
            NFe.Config.DANFe.MostraPreview = false;
            NFe.Config.DANFe.MostraStatus = false;
            NFe.Config.DANFe.PathLogo = model.CaminhoLogo;
            NFe.Config.DANFe.TipoDANFE = ACBrLib.Core.NFe.TipoDANFE.tiRetrato;
            // These three assignments run after everything else, including the constructor's
            // choices and the log-folder block. Whatever was set before, the configuration saved
            // below has INI responses, ANSI encoding and the complete log level.
            NFe.Config.Principal.TipoResposta = TipoResposta.INI;
            NFe.Config.Principal.CodificacaoResposta = CodResposta.ANSI;
            NFe.Config.Principal.LogNivel = NivelLog.logCompleto;
            NFe.Config.QuebradeLinha = ";";
            // Writes all the settings above to the configuration store. ImprimirNFCe relies on
            // this, because it calls ConfigLer before adding its printer settings.
            NFe.ConfigGravar();
        }
        /// <summary>
        /// A stored receipt number means the note was already submitted, so its state is queried
        /// instead of sending it again. Without a receipt the note is built and sent, or signed
        /// locally in offline mode.
        /// </summary>
        public RetornoDFeViewModel Emitir()
        {
            if (!String.IsNullOrEmpty(model.Recibo))
            {
                return NFeNFCeConsultar();
            }
            else
            {
                return NFeNFCe();
            }
        }
        /// <summary>
        /// Always queries the current state, whether or not a receipt is stored. NFeNFCeConsultar
        /// only falls back to the receipt query when one exists.
        /// </summary>
        public RetornoDFeViewModel Consultar()
        {
            return NFeNFCeConsultar();
        }
        /// <summary>
        /// Builds and loads the note from the model, then requests cancellation of model.Chave in
        /// batch 1 with the model's justification and CNPJ. Only the cancellation response fills
        /// the result.
        /// </summary>
        public RetornoDFeViewModel Cancelar()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                DFeConverte dFeConverte = new();
                NotaFiscal notaFiscal = dFeConverte.ToNFeNFCe(model, NFe);
                NFe.LimparLista();
                NFe.CarregarNota(notaFiscal);
                int loteCancelamento = 1;
                CancelamentoNFeResposta resposta = NFe.Cancelar(model.Chave, model.CancelamentoJustificativa, model.EmpresaCNPJ, loteCancelamento);
                // Statuses 128, 135, 136, 155 and 573 count as success and copy the key, reason,
                // XML and receipt time. Any other status leaves Success unset and returns XMotivo
                // when present, otherwise the raw response text.
                if (resposta.CStat == 128 || resposta.CStat == 135 || resposta.CStat == 136 || resposta.CStat == 155 || resposta.CStat == 573)
                {
                    retorno.Chave = resposta.chNFe;
                    retorno.Message = resposta.XMotivo;
                    retorno.XML = resposta.XML;
                    retorno.DataAutorizacao = resposta.DhRecbto;
                    retorno.Success = true;
                }
                else
                {
                    //xMotivo
                    retorno.Message = resposta.Resposta;
                    if (resposta.XMotivo != null)
                    {
                        retorno.Message = resposta.XMotivo;
                        retorno.XML = resposta.XML;
                    }
                    return retorno;
                }
            }
            catch (Exception e)
            {
                retorno.Message = e.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Sends a correction-letter event for model.Chave. The description, sequence number and
        /// event time come from the model, and the note is loaded first from the converted model.
        /// </summary>
        public RetornoDFeViewModel CartaCorrecao()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                DFeConverte dFeConverte = new();
                NotaFiscal notaFiscal = dFeConverte.ToNFeNFCe(model, NFe);
                NFe.LimparLista();
                NFe.CarregarNota(notaFiscal);
                // cOrgao comes from int.Parse of the company's UF code. A missing or non-numeric
                // code throws before anything is sent, and the parse error ends up in Message
                // through the catch.
                EventoCCe evento = new EventoCCe
                {
                    cOrgao = int.Parse(model.EmpresaUFCodigo),
                    CNPJ = model.EmpresaCNPJ,
                    chNFe = model.Chave,
                    dhEvento = model.EventoData,
                    nSeqEvento = model.EventoSequencia,
                    versaoEvento = "1.0",
                    xCorrecao = model.EventoDescricao
                };
                NFe.CarregarEvento(evento);
                int loteEvento = 1;
                EventoResposta resposta = NFe.EnviarEvento(loteEvento);
                if (resposta.CStat == 128)
                {
                    // Only the first item of the batch is read. The batch status 128 alone sets
                    // Success and the current time. When that item's status is neither 135 nor
                    // 573, Chave, IdEvento, Message and XML stay unset.
                    if (resposta.Items != null && (resposta.Items[0].CStat == 135 || resposta.Items[0].CStat == 573))
                    {
                        retorno.Chave = resposta.Items[0].chNFe;
                        if (!String.IsNullOrEmpty(resposta.Items[0].Id))
                            retorno.IdEvento = resposta.Items[0].Id;
                        else
                        {
                            // Builds an event id when the item has none. It finds "tpEvento" in
                            // the raw response, skips its 8 characters plus one more, and takes
                            // the next 6 characters. Those 6 characters are followed by the
                            // 44-character key and the sequence padded to two digits. Example:
                            // sequence 1 gives "01", so the id has 6 + 44 + 2 = 52 characters.
                            string tipoe = resposta.Resposta.Substring(resposta.Resposta.IndexOf("tpEvento") + 9, 6);
                            retorno.IdEvento = tipoe + resposta.Items[0].chNFe + resposta.Items[0].nSeqEvento.ToString().PadLeft(2, '0');
                        }
                        retorno.Message = resposta.XMotivo;
                        retorno.XML = resposta.Items[0].XML;
                    }
                    retorno.DataAutorizacao = DateTime.Now;
                    retorno.Success = true;
                }
                else
                {
                    //xMotivo
                    retorno.Message = resposta.Resposta;
                    if (resposta.XMotivo != null)
                    {
                        retorno.Message = resposta.XMotivo;
                        if (resposta.Items != null && resposta.Items.Count() > 0)
                            retorno.XML = resposta.Items[0].XML;
                    }
                    return retorno;
                }
            }
            catch (Exception e)
            {
                retorno.Message = e.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Voids a range of numbers for the company's CNPJ. No note is loaded, only the list is
        /// cleared. The year, model, series, first and last number and justification are passed
        /// straight from model.Inutilizacao.
        /// </summary>
        public RetornoDFeViewModel Inutilizar()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                int loteEvento = 1;
                NFe.LimparLista();
                InutilizarNFeResposta resposta = NFe.Inutilizar(
                    model.EmpresaCNPJ,
                    model.Inutilizacao.Justificativa,
                    model.Inutilizacao.Ano,
                    model.Inutilizacao.Modelo,
                    model.Inutilizacao.Serie,
                    model.Inutilizacao.NumeroInicial,
                    model.Inutilizacao.NumeroFinal
                    );
                // Statuses 102 and 563 count as success. Message then comes from Msg, not XMotivo.
                if (resposta.CStat == 102 || resposta.CStat == 563)
                {
                    retorno.Message = resposta.Msg;
                    // The id is cut from the returned XML. The 11 characters of "infInut Id=" and
                    // the next 3 are skipped, then 41 characters are taken. If the marker is
                    // missing, IndexOf returns -1 and the cut starts at position 13. An XML too
                    // short for that throws into the catch.
                    string id = resposta.Xml.Substring(resposta.Xml.IndexOf("infInut Id=") + 14, 41);
                    retorno.IdEvento = id;
                    retorno.XML = resposta.Xml;
                    retorno.Success = true;
                }
                else
                {
                    //xMotivo
                    retorno.Message = resposta.Resposta;
                    if (resposta.XMotivo != null)
                    {
                        retorno.Message = resposta.XMotivo;
                        retorno.XML = resposta.Xml;
                    }
                    return retorno;
                }
            }
            catch (Exception e)
            {
                retorno.Message = e.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Queries a note already sent. It first checks the note by its rebuilt XML and, when that
        /// is not 100 and a receipt is stored, also checks the receipt. A 100 or 150 from whichever
        /// query decides the outcome yields XML, key, protocol and time. Anything else returns the
        /// reason plus any item or event XML.
        /// </summary>
        private RetornoDFeViewModel NFeNFCeConsultar()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                DFeConverte dFeConverte = new();
                NotaFiscal notaFiscal = dFeConverte.ToNFeNFCe(model, NFe);
                NFe.LimparLista();
                NFe.CarregarNota(notaFiscal);
                // After LimparLista and CarregarNota the note is the only entry, so index 0 is its
                // XML. The query identifies the note by this locally rebuilt XML, not by a stored
                // copy.
                string wsXml = this.NFe.ObterXml(0);

                // Business-rule errors stop before any web-service call, and the error text
                // becomes Message.
                string erroRegrasNegocios = NFe.ValidarRegrasdeNegocios();
                if (!String.IsNullOrEmpty(erroRegrasNegocios))
                {
                    retorno.Message = erroRegrasNegocios;
                    return retorno;
                }
                ConsultaNFeResposta resposta = NFe.Consultar(wsXml, false);
                // The receipt is queried only when the first status is not 100. A first status of
                // 150 therefore still goes to the receipt query whenever a receipt is stored, and
                // only reaches the check below when none is.
                if (resposta.CStat != 100 && !String.IsNullOrEmpty(model.Recibo))
                {
                    RetornoResposta retornoDFeResposta = NFe.ConsultarRecibo(model.Recibo);
                    // On 100 or 150 the XML is taken from the component's entry 0. LerXML then
                    // supplies series, number and environment, with 1 for production and 2 for any
                    // other environment.
                    if (retornoDFeResposta.CStat == 100 || retornoDFeResposta.CStat == 150)
                    {
                        retorno.XML = NFe.ObterXml(0);
                        retorno.Chave = retornoDFeResposta.ChaveDFe;
                        nfeProc nfeProc = LerXML(retorno.XML);
                        if (nfeProc != null)
                        {
                            retorno.Serie = nfeProc.NFe.infNFe.ide.serie.ToString(); ;
                            retorno.Numero = nfeProc.NFe.infNFe.ide.nNF;
                            if (nfeProc.NFe.infNFe.ide.tpAmb == DFe.Classes.Flags.TipoAmbiente.Producao)
                            {
                                retorno.Ambiente = 1;
                            }
                            else
                            {
                                retorno.Ambiente = 2;
                            }
                            try
                            {
                            }
                            catch (Exception) { }
                        }
                        // The protocol and receipt time come from the receipt response, and
                        // Success is returned at once without running the first query's checks
                        // below.
                        retorno.Protocolo = retornoDFeResposta.Protocolo;
                        retorno.DataAutorizacao = retornoDFeResposta.DhRecbto;
                        if (retorno.DataAutorizacao == DateTime.MinValue)
                            retorno.DataAutorizacao = retornoDFeResposta.DhRecbto;
                        retorno.Success = true;
                        return retorno;
                    }
                    else
                    {
                        retorno.Message = retornoDFeResposta.Resposta;
                        retorno.DataAutorizacao = DateTime.Now;
                        // Recibo is returned only when the server reports a receipt number that
                        // differs from the stored one. Otherwise it stays unset, and
                        // DataAutorizacao is set to the current time even though nothing was
                        // authorised.
                        if (!String.IsNullOrEmpty(model.Recibo) && !String.IsNullOrEmpty(retornoDFeResposta.nRec) && model.Recibo != retornoDFeResposta.nRec)
                            retorno.Recibo = retornoDFeResposta.nRec;
                        if (retornoDFeResposta.Items != null && retornoDFeResposta.Items.Any())
                        {
                            foreach (var item in retornoDFeResposta.Items)
                            {
                                // All item XMLs are appended in order into one string with no
                                // separator. If no items come back, XML stays unset.
                                retorno.XML += item.XML;
                            }
                        }
                        return retorno;
                    }
                }
                // This is reached when the first query returned 100, or when no receipt is stored.
                // The outcome here depends on the first query's status, which can replace Message
                // and append event XML.
                if (resposta.CStat == 100 || resposta.CStat == 150)
                {
                    // Same mapping as the receipt branch, except the key, protocol and receipt
                    // time come from the note query response.
                    retorno.XML = NFe.ObterXml(0);
                    retorno.Chave = resposta.ChNFe;
                    nfeProc nfeProc = LerXML(retorno.XML);
                    if (nfeProc != null)
                    {
                        retorno.Serie = nfeProc.NFe.infNFe.ide.serie.ToString(); ;
                        retorno.Numero = nfeProc.NFe.infNFe.ide.nNF;
                        if (nfeProc.NFe.infNFe.ide.tpAmb == DFe.Classes.Flags.TipoAmbiente.Producao)
                        {
                            retorno.Ambiente = 1;
                        }
                        else
                        {
                            retorno.Ambiente = 2;
                        }
                        try
                        {
                        }
                        catch (Exception) { }
                    }
                    retorno.Protocolo = resposta.NProt;
                    retorno.DataAutorizacao = resposta.DhRecbto;
                    if (retorno.DataAutorizacao == DateTime.MinValue)
                        retorno.DataAutorizacao = resposta.DhRecbto;
                    retorno.Success = true;
                }
                else
                {
                    //xMotivo
                    retorno.Message = resposta.Resposta;
                    // Message is set to the raw response first. The XML of every registered event
                    // returned with the query is then appended in order, so a rejected status can
                    // still carry event XML.
                    if (resposta.Eventos != null && resposta.Eventos.Any())
                    {
                        foreach (var evento in resposta.Eventos)
                        {
                            retorno.XML += evento.Xml;
                        }
                    }
                    return retorno;
                }
            }
            catch (Exception e)
            {
                retorno.Message = e.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Sends a new note. It converts and loads the model and validates business rules, then
        /// either signs and validates locally in offline mode or sends batch 1 synchronously.
        /// Success comes only from an authorising send, and every other outcome gathers reasons,
        /// item XML and any receipt number.
        /// </summary>
        private RetornoDFeViewModel NFeNFCe()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                DFeConverte dFeConverte = new();
                NotaFiscal notaFiscal = dFeConverte.ToNFeNFCe(model, NFe);
                NFe.LimparLista();
                NFe.CarregarNota(notaFiscal);
                string wsXml = NFe.ObterXml(0);
                int loteNota = 1;

                // On a business-rule failure the generated XML is returned with the error text.
                // Nothing is signed or sent.
                string erroRegrasNegocios = NFe.ValidarRegrasdeNegocios();
                if (!String.IsNullOrEmpty(erroRegrasNegocios))
                {
                    retorno.Message = erroRegrasNegocios;
                    retorno.XML = wsXml;
                    return retorno;
                }
                bool enviaLote = true;
                // An emitter whose UF is "BA" passes false as the third argument to Enviar below;
                // every other state passes true.
                if (notaFiscal.Emitente.UF == "BA")
                    enviaLote = false;

                // Offline emission contacts no web service. The note is signed and validated
                // locally, and no protocol or receipt exists. Status is set to 138 and Contigencia
                // is flagged so the caller can tell this result apart from an authorised send.
                if (NFe.Config.FormaEmissao == TipoEmissao.teOffLine)
                {
                    NFe.Assinar();
                    NFe.Validar();
                    retorno.XML = NFe.ObterXml(0);
                    retorno.Chave = notaFiscal.InfNFe.ID;
                    nfeProc nfeProc = LerXML(retorno.XML);
                        if (nfeProc != null)
                    {
                        retorno.Serie = nfeProc.NFe.infNFe.ide.serie.ToString(); ;
                        retorno.Numero = nfeProc.NFe.infNFe.ide.nNF;
                        // An Id longer than 44 characters is read as a 3-character prefix plus the
                        // 44-character key. For a 47-character Id, Substring(3, 44) keeps
                        // characters 4 to 47. Shorter ids keep the key taken from
                        // notaFiscal.InfNFe.ID above.
                        if (nfeProc.NFe.infNFe.Id.Length > 44)
                            retorno.Chave = nfeProc.NFe.infNFe.Id.Substring(3, 44);
                        if (nfeProc.NFe.infNFe.ide.tpAmb == DFe.Classes.Flags.TipoAmbiente.Producao)
                        {
                            retorno.Ambiente = 1;
                        }
                        else
                        {
                            retorno.Ambiente = 2;
                        }
                        try
                        {
                        }
                        catch (Exception) { }
                    }
                    retorno.DataAutorizacao = DateTime.Now;
                    retorno.Status = 138;
                    retorno.Contigencia = true;
                    retorno.Success = true;
                    return retorno;
                }

                EnvioRetornoResposta resposta = NFe.Enviar(loteNota, false, enviaLote, false);
                // Only a send status of 100 counts as success. Every other status goes to the
                // failure branch, including one whose receipt is still pending. That branch
                // returns any receipt number, and Emitir queries instead of resending when the
                // model carries one.
                if (resposta.Envio.CStat == 100)
                {
                    retorno.XML = NFe.ObterXml(0);
                    retorno.Chave = resposta.Envio.ItemResposta.chDFe;
                    nfeProc nfeProc = LerXML(retorno.XML);
                    if (nfeProc != null)
                    {
                        retorno.Serie = nfeProc.NFe.infNFe.ide.serie.ToString(); ;
                        retorno.Numero = nfeProc.NFe.infNFe.ide.nNF;
                        if (nfeProc.NFe.infNFe.ide.tpAmb == DFe.Classes.Flags.TipoAmbiente.Producao)
                        {
                            retorno.Ambiente = 1;
                        }
                        else
                        {
                            retorno.Ambiente = 2;
                        }
                        try
                        {
                        }
                        catch (Exception) { }
                    }
                    retorno.Protocolo = resposta.Envio.NProt;
                    retorno.Recibo = resposta.Envio.NRec;
                    // The item's receipt time is preferred. When it is DateTime.MinValue, meaning
                    // the item carried none, the batch-level receipt time is used.
                    retorno.DataAutorizacao = resposta.Envio.ItemResposta.dhRecbto;
                    if (retorno.DataAutorizacao == DateTime.MinValue)
                        retorno.DataAutorizacao = resposta.Envio.DhRecbto;
                    retorno.Success = true;
                }
                else
                {
                    //xMotivo
                    retorno.Message = resposta.Resposta;
                    // Message precedence: the raw response, then the send's XMotivo if not empty,
                    // then the return's XMotivo if the return carries an xMsg. Each later source
                    // replaces the earlier one.
                    if (resposta.Envio != null && !String.IsNullOrEmpty(resposta.Envio.XMotivo))
                    {
                        retorno.Message = resposta.Envio.XMotivo;
                    }
                    if (resposta.Retorno != null && !String.IsNullOrEmpty(resposta.Retorno.xMsg))
                    {
                        retorno.Message = resposta.Retorno.XMotivo;
                    }
                    if (resposta.Retorno != null && resposta.Retorno.Items.Any())
                    {
                        // Each item's XML is appended, and its reason is appended to Message after
                        // ". ". Example: Message "A" with items whose reasons are "B" and "C" ends
                        // as "A. B. C". If Message is empty, the first reason is appended without
                        // a separator.
                        foreach (var item in resposta.Retorno.Items)
                        {
                            retorno.XML += item.XML;
                            if (string.IsNullOrEmpty(retorno.Message))
                                retorno.Message += item.xMotivo;
                            else
                                retorno.Message = retorno.Message + ". " + item.xMotivo;
                        }
                    }
                    // Recibo and Status are filled only when the return carries a receipt number.
                    // Status then holds the send status, not the return's.
                    if (resposta.Retorno != null && !String.IsNullOrEmpty(resposta.Retorno.nRec))
                    {
                        retorno.Recibo = resposta.Retorno.nRec;
                        retorno.Status = resposta.Envio.CStat;
                    }
                    return retorno;
                }
            }
            catch (Exception e)
            {
                retorno.Message = e.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Writes the component's SMTP account, server, port, SSL/TLS, sender and ISO-8859-1
        /// encoding settings, then mails the given XML with a fixed HTML body. Recipient and body
        /// text are constant and take nothing from the model or the note.
        /// </summary>
        private void enviarEmail(string xml)
        {
            NFe.Config.Email.Nome = "Fulano";
            NFe.Config.Email.Conta = "usuario@lanrovia.example";
            NFe.Config.Email.Usuario = "usuario@lanrovia.example";
            NFe.Config.Email.Senha = "<SENHA_SMTP>";
            NFe.Config.Email.Servidor = "smtp.hostinger.com";
            NFe.Config.Email.Porta = "465";
            NFe.Config.Email.SSL = true;
            NFe.Config.Email.TLS = true;
            NFe.Config.Email.SegundoPlano = false;
            NFe.Config.Email.SoftwareHouse.WebSite = "www.lanrovia.example";
            NFe.Config.Email.SoftwareHouse.NomeFantasia = "LanroVia Tecnologia";
            NFe.Config.Email.IsHTML = true;
            NFe.Config.Email.Sistema.Descricao = "ERP LanroVia";
            NFe.Config.Email.Codificacao = MimeChar.ISO_8859_1;

            string emailcorpo = @"<html>
	                            <head>
		                            <meta charset=""windows-1252"">
		                            <meta charset=""UTF-8"">
		                            <style>
			                            body{
				                            width: 			700px;
				                            font:			normal normal normal 14px 'open sans', sans-serif;
			                            }
			
		
			                            .grid{
				                            border-top: 	solid rgb(0, 136, 203) 2px; 
				                            padding-top:	10px;
				                            padding-bottom:	5px;
				                            margin-top:		10px;
			                            }		
		                            </style>		
	                            </head>
	
	                            <body>
	                            <div styele=""width:700px;font:normal normal normal 14px 'open sans', sans-serif;"">
		                            <h1 style=""font:normal normal normal 22px 'open sans', sans-serif; color:rgb(0, 136, 203);padding-top: 	3px;padding-bottom:	3px;"">
			                            Nota Fiscal Eletronica
		                            </h1>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Prezado(a) destinatario</h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Anexo o XML e o DANFE conforme dados abaixo:</h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Remetente:    quem emitiu<h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Destinatário: cnpj | razao social | telefone<h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Logradouro:   RUA<h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Bairro:       BAIRRO<h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Cidade:       CIDADE<h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Estado:       ESTADO<h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Numero da nota:   68156<h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Chave:        3213213212131112311321231323212<h2>
		
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Data saida:   31/10/2022<h2>
		                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Valor nota:   672.67<h2>
	
		                            <div class=""grid"" style=""border-top:solid rgb(0, 136, 203) 2px; padding-top:10px;padding-bottom:5px;margin-top:10px;"">
			                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Para visualizar o arquivo, utilize o ""Visualizador NFe"" disponibilizado no Portal da Nota Fiscal Eletronica:
                            http://www.nfe.fazenda.gov.br/portal<h2>
		                            </div>
		
		                            <div class=""grid"" style=""border-top:solid rgb(0, 136, 203) 2px; padding-top:10px;padding-bottom:5px;margin-top:10px;"">
			                            <h2 style=""font:normal normal normal 14px 'open sans', sans-serif;"">Atenciosamente, EMPRESA QUE EMITIU<h2>
		                            </div>		
	                            </div>
	                            </body>
                            </html>";
            NFe.EnviarEmail("destinatario@mail.example", xml, false, "NFe", emailcorpo);
        }

        /// <summary>
        /// Parses either a processed note (root containing "&lt;nfeproc", matched
        /// case-insensitively) or a bare note. A bare note is wrapped in an nfeProc with an empty
        /// protocol so callers read both through nfeProc.NFe. Malformed XML throws from the parser,
        /// and every caller handles that in its catch.
        /// </summary>
        private nfeProc LerXML(string xml)
        {
            nfeProc nfeProc;
            if (xml.ToLower().Contains("<nfeproc"))
                nfeProc = ExtNfeProc.CarregarDeXmlString(new nfeProc(), xml);
            else
            {
                nfeProc = new nfeProc
                {
                    NFe = global::NFe.Utils.NFe.ExtNFe.CarregarDeXmlString(new global::NFe.Classes.NFe(), xml),
                    protNFe = new protNFe()
                };
            }
            return nfeProc;
        }
        /// <summary>
        /// Renders the A4 DANFE, or an event print when XMLEvento is present, from model.XML into
        /// CaminhoPDF under NomePDF. Success comes only from finding the file afterwards, not from
        /// the print calls.
        /// </summary>
        public RetornoDFeViewModel GerarPdfNFe()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                NFe.CarregarXML(model.XML.ToString());

                NFe.Config.Ambiente = model.Homologacao ? TipoAmbiente.taHomologacao : TipoAmbiente.taProducao;
                NFe.Config.DANFe.MargemInferior = 0.8f;
                NFe.Config.DANFe.MargemSuperior = 0.5f;
                NFe.Config.DANFe.MargemDireita = 0.5f;
                NFe.Config.DANFe.MargemEsquerda = 0.6f;
                NFe.Config.DANFe.QuebraFolhaLayoutRetrato = true;
                NFe.Config.DANFe.ExibirCSTCSOSN = false;
                NFe.Config.DANFe.ExibirCampoFrete = true;
                NFe.Config.DANFe.MargemInferior = 0.8f;
                NFe.Config.DANFe.DuplaColunaDuplicatas = true;
                NFe.Config.DANFe.MostraStatus = false;
                NFe.Config.DANFe.QuebraFolhaLayoutRetrato = true;
                NFe.Config.DANFe.ROLAutomatico = false;
                NFe.Config.DANFe.ExibirCSTCSOSN = false;
                NFe.Config.DANFe.InformarMesAnoVencimento = true;
                NFe.Config.DANFe.MostraSetup = false;
                NFe.Config.DANFe.MostraPreview = false;
                NFe.Config.DANFe.MostraStatus = false;
                NFe.Config.DANFe.PathPDF = model.CaminhoPDF;
                NFe.Config.DANFe.NomeDocumento = model.NomePDF;
                if (!String.IsNullOrEmpty(model.CaminhoLogo))
                    NFe.Config.DANFe.PathLogo = model.CaminhoLogo;
                // TipoDANFE is cast straight from the model's integer, so the model must use the
                // component's enum numbering. Any other value passes through unchecked.
                NFe.Config.DANFe.TipoDANFE = (ACBrLib.Core.NFe.TipoDANFE)model.TipoDANFE;
                // The DANFE is flagged as cancelled only when Situacao is 5; every other value
                // prints it as not cancelled.
                NFe.Config.DANFe.Cancelada = model.Situacao == 5 ? true : false;
                NFe.Config.Sistema.Nome = "ERP LanroVia - www.lanrovia.example";
                // With an event XML the event is printed against the note instead of the DANFE,
                // and the payment-box setting in the other branch applies only to the plain DANFE.
                if (!String.IsNullOrEmpty(model.XMLEvento))
                {
                    NFe.ImprimirEventoPDF(model.XML, model.XMLEvento);
                }
                else
                {
                    NFe.Config.DANFe.NFe.ExibeCampoDePagamento = ExibeCampoDePagamento.eipQuadro;
                    NFe.ImprimirPDF();
                }

                // The expected file is PathPDF, a backslash and NomePDF exactly as given. Example:
                // CaminhoPDF "D" and NomePDF "x.pdf" give "D\x.pdf", so NomePDF must already carry
                // the extension for the check to find the file.
                string pdf = NFe.Config.DANFe.PathPDF + "\\" + model.NomePDF;
                if (System.IO.File.Exists(pdf))
                {
                    retorno.Success = true;
                    // With RetornarFormatoBase64 the file content is returned as Base64; otherwise
                    // PDFBase64 carries the file path instead of content.
                    if (model.RetornarFormatoBase64)
                    {
                        retorno.PDFBase64 = Imagem.CaminhoToBase64(pdf);
                    }
                    else { retorno.PDFBase64 = pdf; }
                }
                else
                {
                    retorno.Message = "Não foi possível gerar impressão.";
                }
            }
            catch (Exception e)
            {
                retorno.Message = e.Message;
            }
            return retorno;
        }
        /// <summary>
        /// NFCe version of the PDF export. It uses fewer DANFE settings and checks for NomePDF with
        /// ".pdf" appended.
        /// </summary>
        public RetornoDFeViewModel GerarPdfNFCe()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            var pdf = "";
            try
            {
                NFe.CarregarXML(model.XML.ToString());
                var ambiente = model.Homologacao ? TipoAmbiente.taHomologacao : TipoAmbiente.taProducao;
                NFe.Config.Ambiente = ambiente;
                NFe.Config.DANFe.MostraSetup = false;
                NFe.Config.DANFe.MostraPreview = false;
                NFe.Config.DANFe.MostraStatus = false;
                NFe.Config.DANFe.PathPDF = model.CaminhoPDF;
                NFe.Config.DANFe.NomeDocumento = model.NomePDF;
                NFe.Config.DANFe.Cancelada = model.Situacao == 5 ? true : false;
                if (!String.IsNullOrEmpty(model.CaminhoLogo))
                    NFe.Config.DANFe.PathLogo = model.CaminhoLogo;
                NFe.Config.Sistema.Nome = "ERP LanroVia - www.lanrovia.example";
                if (!String.IsNullOrEmpty(model.XMLEvento))
                {
                    NFe.ImprimirEventoPDF(model.XML, model.XMLEvento);
                }
                else
                {
                    NFe.ImprimirPDF();
                }
                // The expected file is PathPDF, a backslash, NomePDF and ".pdf". Example:
                // CaminhoPDF "D" and NomePDF "x" give "D\x.pdf".
                pdf = NFe.Config.DANFe.PathPDF + "\\" + model.NomePDF + ".pdf";
                if (File.Exists(pdf))
                {
                    retorno.Success = true;
                    // Without RetornarFormatoBase64, PDFBase64 is left unset, and only Success
                    // tells the caller that the file exists. Both failure messages append the
                    // attempted path.
                    if (model.RetornarFormatoBase64)
                    {
                        retorno.PDFBase64 = Imagem.CaminhoToBase64(pdf);
                    }
                }
                else
                {
                    retorno.Message = "Não foi possível gerar impressão." + pdf;
                }
            }
            catch (Exception e)
            {
                retorno.Message = e.Message + pdf;
            }
            return retorno;
        }
        /// <summary>
        /// Sets ESC/POS receipt output on an EscDaruma-model printer. It uses 48 columns, code page
        /// 850, a paper cut and 6 lines between receipts, with tags translated. The settings are
        /// then saved, so they persist in the configuration store for later ConfigLer calls.
        /// </summary>
        public void ConfigurarImpressao()
        {
            NFe.Config.DANFe.NFCe.TipoRelatorioBobina = TipoRelatorioBobina.tpEscPos;
            NFe.Config.PosPrinter.Modelo = ACBrPosPrinterModelo.ppEscDaruma;
            // The port is the model's printer path prefixed with "RAW:". For a printer path P it
            // becomes "RAW:P". ImprimirNFCe builds the same string again for its print call.
            NFe.Config.PosPrinter.Porta = "RAW:" + model.CaminhoImpressora;
            NFe.Config.PosPrinter.ColunasFonteNormal = 48;
            NFe.Config.PosPrinter.EspacoEntreLinhas = 0;
            NFe.Config.PosPrinter.LinhasBuffer = 0;
            NFe.Config.PosPrinter.LinhasEntreCupons = 6;

            NFe.Config.PosPrinter.ControlePorta = false;
            NFe.Config.PosPrinter.CortaPapel = true;
            NFe.Config.PosPrinter.TraduzirTags = true;
            NFe.Config.PosPrinter.IgnorarTags = false;
            NFe.Config.PosPrinter.PaginaDeCodigo = PosPaginaCodigo.pc850;
            NFe.ConfigGravar();
        }
        /// <summary>
        /// Reloads the stored configuration, applies and saves the printer settings, then loads
        /// model.XML and prints it to the RAW printer. ConfigLer and ConfigurarImpressao run before
        /// the try, so their exceptions reach the caller instead of Message.
        /// </summary>
        public RetornoDFeViewModel ImprimirNFCe()
        {
            NFe.ConfigLer();
            ConfigurarImpressao();
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                string caminhoImpressora = "RAW:" + model.CaminhoImpressora;
                NFe.LimparLista();
                NFe.CarregarXML(model.XML);
                NFe.Imprimir(caminhoImpressora, 1, "", true, null, null, true);
                retorno.Success = true;
            }
            catch (Exception e)
            {
                retorno.Message = e.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Queries the distribution service for the company either by one access key or from the
        /// model's last NSU. It turns the answer into log entries and pending manifest entries,
        /// returning both lists with the server's reason in Message.
        /// </summary>
        public RetornoDFeViewModel DistribuicaoDFe()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                DFeConverte dFeConverte = new();
                NotaFiscal notaFiscal = dFeConverte.ToNFeNFCe(model, NFe);
                var distribuicao = new DistribuicaoDFeResposta<TipoEventoNFe>();
                // A non-empty manifest key asks for that document only; otherwise documents after
                // Manifesto.UltimoNSU are requested. Convert.ToInt32 on a non-numeric UF code
                // throws, which ends in the catch.
                if (!string.IsNullOrEmpty(model.Manifesto.Chave))
                {
                    distribuicao = NFe.DistribuicaoDFePorChave(Convert.ToInt32(model.EmpresaUFCodigo), model.EmpresaCNPJ, model.Manifesto.Chave);
                } else
                    distribuicao = NFe.DistribuicaoDFe(Convert.ToInt32(model.EmpresaUFCodigo), model.EmpresaCNPJ, model.Manifesto.UltimoNSU.ToString());
                // Any positive status creates ManifestoLogs and adds one summary entry for the
                // whole answer. The 138 loops below add to this list and rely on it existing; 138
                // is positive, so it always does when they run.
                if (distribuicao.CStat > 0)
                {
                    retorno.ManifestoLogs = new List<DFeManifestoViewModel>();
                    var manifestolog = new DFeManifestoViewModel();
                    manifestolog.Ambiente = (byte)distribuicao.tpAmb;
                    manifestolog.UltimoNSU = Convert.ToInt64(distribuicao.ultNSU);
                    manifestolog.MaxNSU = Convert.ToInt64(distribuicao.maxNSU);
                    manifestolog.dhResp = distribuicao.dhResp;
                    manifestolog.XMotivo = distribuicao.XMotivo;
                    manifestolog.CStatus = distribuicao.CStat;
                    manifestolog.NSU = Convert.ToInt64(distribuicao.ultNSU);
                    if (!string.IsNullOrEmpty(distribuicao.arquivo))
                        manifestolog.Arquivo = distribuicao.arquivo;
                    // With status 138, or a reported maximum NSU of 0, and at least one summary
                    // present, UltimoNSU is replaced by the NSU of the first summary that has one.
                    // Example: ultNSU 500 with summaries carrying 480 and 481 stores 480.
                    if ((distribuicao.CStat == 138 || manifestolog.MaxNSU == 0) && distribuicao.ResDFeResposta.Any())
                    {
                        var itemNSU = distribuicao.ResDFeResposta.FirstOrDefault(x => !string.IsNullOrEmpty(x.NSU));
                        if (itemNSU != null && itemNSU.NSU != null)
                            manifestolog.UltimoNSU = Convert.ToInt64(itemNSU.NSU);
                    }
                    retorno.ManifestoLogs.Add(manifestolog);
                }
                // Statuses 138, 137 and 656 are the handled outcomes. Every other status returns
                // the reason, or the raw response, plus any file name, with Success unset.
                if ((distribuicao.CStat == 138 || distribuicao.CStat == 137) || distribuicao.CStat == 656)
                {
                    // A 137 whose ultNSU equals the one sent means nothing new is available. The
                    // wait message is returned with Success unset, and ManifestoLogs holds only
                    // the summary entry.
                    if ((distribuicao.CStat == 137 || distribuicao.CStat == 656) && model.Manifesto.UltimoNSU == Convert.ToInt64(distribuicao.ultNSU))
                    {
                        if (distribuicao.CStat == 137)
                        {
                            retorno.Message = "Não existem mais registros disponíveis. Aguarde no mínimo 1h após a última tentativa, para nova consulta.";
                            return retorno;
                        }
                        else if (distribuicao.CStat == 656 && Convert.ToInt64(distribuicao.ultNSU) > 0 && model.Manifesto.UltimoNSU != Convert.ToInt64(distribuicao.ultNSU))
                        {
                            string msg = $"Consumo indevido. ultNSU utilizado nesta consulta [{model.Manifesto.UltimoNSU}] é diferente do ultNSU consultado na Sefaz [{distribuicao.ultNSU}]. Mensagem LanroVia.";
                            retorno.Message = msg;
                            return retorno;
                        }
                    }
                    // Only 138 carries documents. Each summary adds one log entry, and summaries
                    // whose schema is ResNFe or ResCte also add a pending manifest entry built
                    // from the key and the summary's data.
                    if (distribuicao.CStat == 138)
                    {
                        string chave = "";
                        retorno.Manifestos = new List<DFeManifestoViewModel>();

                        foreach (var resDFeResposta in distribuicao.ResDFeResposta)
                        {
                            chave = "";
                            if (resDFeResposta.schema == DistSchema.ResNFe)
                            {
                                chave = resDFeResposta.chDFe;
                            }
                            if (resDFeResposta.schema == DistSchema.ResCte)
                            {
                                chave = resDFeResposta.chDFe;
                            }

                            if (!string.IsNullOrEmpty(chave))
                            {
                                DFeManifestoViewModel manifesto = new();
                                manifesto.Ambiente = (byte)distribuicao.tpAmb;
                                manifesto.Situacao = 1;//pedencia
                                manifesto.Chave = chave;
                                manifesto.DataAutorizacao = resDFeResposta.dhEmi;
                                manifesto.UltimoNSU = Convert.ToInt64(resDFeResposta.NSU);
                                manifesto.CNPJCPF = resDFeResposta.CNPJCPF;
                                manifesto.Nome = resDFeResposta.xNome;
                                manifesto.IE = resDFeResposta.IE;
                                manifesto.Valor = resDFeResposta.vNF;
                                manifesto.Protocolo = resDFeResposta.nProt;
                                // Number and series are cut from the 44-character key: characters
                                // 26 to 34 become Numero and 23 to 25 become Serie. A key shorter
                                // than 34 characters throws, and the error ends up in Message
                                // through the catch.
                                manifesto.Numero = chave.Substring(25, 9);
                                manifesto.Serie = chave.Substring(22, 3);
                                manifesto.Schema = (byte)resDFeResposta.schema;
                                if (!string.IsNullOrEmpty(resDFeResposta.XML))
                                {
                                    manifesto.XML = resDFeResposta.XML;
                                }
                                if (!string.IsNullOrEmpty(resDFeResposta.Arquivo))
                                    manifesto.Arquivo = resDFeResposta.Arquivo;
                                retorno.Manifestos.Add(manifesto);
                            }
                            // This log entry is added for every summary, even when no key was
                            // found. Its NSU is the summary's own, and UltimoNSU is the server's
                            // ultNSU.
                            var manifestolog = new DFeManifestoViewModel();
                            manifestolog.Ambiente = (byte)distribuicao.tpAmb;
                            manifestolog.UltimoNSU = Convert.ToInt64(distribuicao.ultNSU);
                            manifestolog.MaxNSU = Convert.ToInt64(distribuicao.maxNSU);
                            manifestolog.dhResp = distribuicao.dhResp;
                            manifestolog.XMotivo = distribuicao.XMotivo;
                            manifestolog.CStatus = distribuicao.CStat;
                            manifestolog.NSU = Convert.ToInt64(resDFeResposta.NSU);
                            manifestolog.Schema = (byte)resDFeResposta.schema;
                            if (!string.IsNullOrEmpty(resDFeResposta.XML))
                            {
                                manifestolog.XML = resDFeResposta.XML;
                            }
                            if (!string.IsNullOrEmpty(resDFeResposta.Arquivo))
                                manifestolog.Arquivo = resDFeResposta.Arquivo;
                            retorno.ManifestoLogs.Add(manifestolog);
                        }
                        // Each full event returned adds a log entry. Its reason joins the event
                        // reason and description with a space, and its key, protocol, recipient
                        // CNPJ and event type come from the event.
                        foreach (var infEvento in distribuicao.InfEventoResposta)
                        {
                            var manifestolog = new DFeManifestoViewModel();
                            manifestolog.Ambiente = (byte)distribuicao.tpAmb;
                            manifestolog.UltimoNSU = Convert.ToInt64(distribuicao.ultNSU);
                            manifestolog.MaxNSU = Convert.ToInt64(distribuicao.maxNSU);
                            manifestolog.dhResp = infEvento.dhRegEvento;
                            manifestolog.XMotivo = infEvento.xMotivo + " " + infEvento.xEvento;
                            manifestolog.CStatus = infEvento.CStat;
                            manifestolog.NSU = Convert.ToInt64(infEvento.NSU);
                            manifestolog.Chave = infEvento.chDFe;
                            manifestolog.Schema = (byte)infEvento.schema;
                            manifestolog.Protocolo = infEvento.nProt;
                            manifestolog.CNPJCPF = infEvento.CNPJDest;
                            manifestolog.EventoTipo = (byte)infEvento.tpEvento;
                            if (!string.IsNullOrEmpty(infEvento.XML))
                            {
                                manifestolog.XML = infEvento.XML;
                            }
                            // Same UltimoNSU override as the summary entry. Inside this 138 block
                            // the condition holds whenever any summary exists, so each event entry
                            // then takes the first summary NSU instead of the server's ultNSU.
                            if ((distribuicao.CStat == 138 || manifestolog.MaxNSU == 0) && distribuicao.ResDFeResposta.Any())
                            {
                                manifestolog.UltimoNSU = Convert.ToInt64(distribuicao.ResDFeResposta.FirstOrDefault(x => !string.IsNullOrEmpty(x.NSU)).NSU);
                            }//if
                            if (!string.IsNullOrEmpty(infEvento.Arquivo))
                                manifestolog.Arquivo = infEvento.Arquivo;
                            retorno.ManifestoLogs.Add(manifestolog);
                        }
                        // Event summaries add log entries in the same way. Their status is the
                        // batch status, since a summary carries no status of its own, and their
                        // reason is the event description.
                        foreach (var resEveResposta in distribuicao.ResEveResposta)
                        {
                            var manifestolog = new DFeManifestoViewModel();
                            manifestolog.Ambiente = (byte)distribuicao.tpAmb;
                            manifestolog.UltimoNSU = Convert.ToInt64(distribuicao.ultNSU);
                            manifestolog.MaxNSU = Convert.ToInt64(distribuicao.maxNSU);
                            manifestolog.dhResp = resEveResposta.dhEvento;
                            manifestolog.XMotivo = resEveResposta.xEvento;
                            manifestolog.CStatus = distribuicao.CStat;
                            manifestolog.NSU = Convert.ToInt64(resEveResposta.NSU);
                            manifestolog.Chave = resEveResposta.chDFe;
                            manifestolog.Schema = (byte)resEveResposta.schema;
                            manifestolog.Protocolo = resEveResposta.nProt;
                            manifestolog.CNPJCPF = resEveResposta.CNPJCPF;
                            manifestolog.EventoTipo = (byte)resEveResposta.tpEvento;
                            if (!string.IsNullOrEmpty(resEveResposta.XML))
                            {
                                manifestolog.XML = resEveResposta.XML;
                            }
                            if ((distribuicao.CStat == 138 || manifestolog.MaxNSU == 0) && distribuicao.ResDFeResposta.Any())
                            {
                                manifestolog.UltimoNSU = Convert.ToInt64(distribuicao.ResDFeResposta.FirstOrDefault(x => !string.IsNullOrEmpty(x.NSU)).NSU);
                            }//if
                            if (!string.IsNullOrEmpty(resEveResposta.Arquivo))
                                manifestolog.Arquivo = resEveResposta.Arquivo;
                            retorno.ManifestoLogs.Add(manifestolog);
                        }//foreach
                    }//if

                    if (distribuicao.DhRecbto != null)
                        retorno.DataAutorizacao = distribuicao.DhRecbto;
                    else
                        retorno.DataAutorizacao = DateTime.Now;

                    // Success also covers 137 and 656 answers that did not return early. Message
                    // is the server's reason in every case.
                    retorno.Success = true;
                    retorno.Message = distribuicao.XMotivo;
                }
                else
                {
                    //xMotivo
                    retorno.Message = distribuicao.Resposta;
                    if (distribuicao.XMotivo != null)
                    {
                        retorno.Message = distribuicao.XMotivo;
                    }
                    if (!string.IsNullOrEmpty(distribuicao.arquivo))
                        retorno.Arquivo = distribuicao.arquivo;
                    return retorno;
                }
            }
            catch (Exception e)
            {
                retorno.Message = e.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Sends a recipient manifestation event for model.Chave in batch 1 after loading the note.
        /// It maps the first returned item into protocol, event id, reason, XML, file name and key.
        /// </summary>
        public RetornoDFeViewModel Manifestar()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                DFeConverte dFeConverte = new();
                NotaFiscal notaFiscal = dFeConverte.ToNFeNFCe(model, NFe);
                NFe.LimparLista();
                NFe.CarregarNota(notaFiscal);
                // EventoTipo 3 is confirmation, 4 awareness, 5 unknown operation and 6 operation
                // not performed. Only type 6 carries the model's description as justification.
                // Values outside 3 to 6 load no event before EnviarEvento.
                if (model.Manifesto.EventoTipo == 3)
                {
                    EventoManifDestConfirmacao evento = new EventoManifDestConfirmacao
                    {
                        CNPJ = model.EmpresaCNPJ,
                        chNFe = model.Chave,
                        dhEvento = model.EventoData,
                        nSeqEvento = model.EventoSequencia,
                        versaoEvento = "1.0"
                    };
                    NFe.CarregarEvento(evento);
                }
                else if (model.Manifesto.EventoTipo == 4)
                {
                    EventoManifDestCiencia evento = new EventoManifDestCiencia
                    {
                        CNPJ = model.EmpresaCNPJ,
                        chNFe = model.Chave,
                        dhEvento = model.EventoData,
                        nSeqEvento = model.EventoSequencia,
                        versaoEvento = "1.0"
                    };
                    NFe.CarregarEvento(evento);
                }
                else if (model.Manifesto.EventoTipo == 5)
                {
                    EventoManifDestDesconhecimento evento = new EventoManifDestDesconhecimento
                    {
                        CNPJ = model.EmpresaCNPJ,
                        chNFe = model.Chave,
                        dhEvento = model.EventoData,
                        nSeqEvento = model.EventoSequencia,
                        versaoEvento = "1.0"
                    };
                    NFe.CarregarEvento(evento);
                }
                else if (model.Manifesto.EventoTipo == 6)
                {
                    EventoManifDestOperNaoRealizada evento = new EventoManifDestOperNaoRealizada
                    {
                        CNPJ = model.EmpresaCNPJ,
                        chNFe = model.Chave,
                        dhEvento = model.EventoData,
                        nSeqEvento = model.EventoSequencia,
                        xJust = model.EventoDescricao,
                        versaoEvento = "1.0"
                    };
                    NFe.CarregarEvento(evento);
                }
                int loteEvento = 1;
                EventoResposta resposta = NFe.EnviarEvento(loteEvento);
                if (resposta.CStat == 128)
                {
                    // Item statuses 135, 136 and 573 on the first item fill the protocol and event
                    // id, using the same fallback construction as CartaCorrecao. The item's reason
                    // is preferred over the batch reason.
                    if (resposta.Items != null && resposta.Items.Count() > 0 && (resposta.Items[0].CStat == 135 || resposta.Items[0].CStat == 136 || resposta.Items[0].CStat == 573))
                    {
                        retorno.Protocolo = resposta.Items[0].nProt;
                        if (!string.IsNullOrEmpty(resposta.Items[0].Id))
                            retorno.IdEvento = resposta.Items[0].Id;
                        else
                        {
                            string tipoe = resposta.Resposta.Substring(resposta.Resposta.IndexOf("tpEvento") + 9, 6);
                            retorno.IdEvento = tipoe + resposta.Items[0].chNFe + resposta.Items[0].nSeqEvento.ToString().PadLeft(2, '0');
                        }
                        if (!string.IsNullOrEmpty(resposta.Items[0].XMotivo))
                            retorno.Message = resposta.Items[0].XMotivo;
                        else
                            retorno.Message = resposta.XMotivo;
                        retorno.XML = resposta.Items[0].XML;
                    }
                    else if (resposta.Items != null)
                    {
                        retorno.Message = resposta.Items[0].XMotivo;
                    }
                    retorno.DataAutorizacao = DateTime.Now;
                    if (!string.IsNullOrEmpty(resposta.Items[0].arquivo))
                        retorno.Arquivo = resposta.Items[0].arquivo;
                    if (!string.IsNullOrEmpty(resposta.Items[0].chNFe))
                        retorno.Chave = resposta.Items[0].chNFe;
                    // Status is reported only for item status 573 or 650 when a key came back;
                    // other item statuses leave Status unset.
                    if ((resposta.Items[0].CStat == 573 || resposta.Items[0].CStat == 650) && !string.IsNullOrEmpty(retorno.Chave))
                    {
                        retorno.Status = resposta.Items[0].CStat;
                    }
                    // Batch status 128 sets Success even when the first item was rejected, so
                    // callers must read Message and Status to know the item's outcome.
                    retorno.Success = true;
                }
                else
                {

                    // On a rejected batch the first item's reason, key and XML are preferred when
                    // the item has a reason. Without items, XMotivo or the raw response is
                    // returned, and an item's file name is copied when present.
                    if (resposta.Items != null && resposta.Items.Count() > 0)
                    {
                        retorno.Message = resposta.Resposta;
                        if (resposta.Items[0].XMotivo != null)
                        {
                            retorno.Message = resposta.Items[0].XMotivo;
                            retorno.Chave = resposta.Items[0].chNFe;
                            retorno.XML = resposta.Items[0].XML;
                        }
                    }
                    else
                    {
                        retorno.Message = resposta.Resposta;
                        if (resposta.XMotivo != null)
                        {
                            retorno.Message = resposta.XMotivo;
                        }
                    }
                    if (resposta.Items != null && resposta.Items.Count() > 0)
                    {
                        if (!string.IsNullOrEmpty(resposta.Items[0].arquivo))
                            retorno.Arquivo = resposta.Items[0].arquivo;
                    }
                    return retorno;
                }
            }
            catch (Exception e)
            {
                retorno.Message = e.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Loads the note from the model and asks the service for its status. Success is set
        /// whenever the call does not throw, whatever status comes back, and Message carries the
        /// raw response text.
        /// </summary>
        public RetornoDFeViewModel StatusServico()
        {
            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                DFeConverte dFeConverte = new();
                NotaFiscal notaFiscal = dFeConverte.ToNFeNFCe(model, NFe);
                NFe.LimparLista();
                NFe.CarregarNota(notaFiscal);
                StatusServicoResposta resposta = NFe.StatusServico();
                retorno.Success = true;
                retorno.Message = resposta.Resposta;
            }
            catch (Exception ex)
            {
                retorno.Message = ex.Message;
            }
            return retorno;
            
        }
        /// <summary>
        /// Runs the managed hook and then disposes the component. GC.SuppressFinalize keeps a
        /// finalizer, if one is added in a subclass, from running afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void DisposeManaged() { }
        /// <summary>
        /// Disposes the component in every path. This includes a component passed to the second
        /// constructor, which this wrapper therefore owns.
        /// </summary>
        protected virtual void DisposeUnmanaged() { NFe.Dispose(); }
        /// <summary>
        /// With disposing true the managed hook runs first; the component is disposed either way,
        /// after the hook.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }

            DisposeUnmanaged();
        }
    }
}
