/*
 * Wraps one ACBrSat instance and drives it from a DFe view model: it issues and cancels fiscal
 * coupons, renders the sale extract to PDF and prints it. The constructors can copy the model's
 * settings into the SAT config and persist them with ConfigGravar(""). Each operation later
 * reloads that config with ConfigLer("") before acting. Emitir and Cancelar bracket the device
 * call with Inicializar and DesInicializar. The print methods reapply printer settings in memory
 * instead. Every result, including failures reported by the device, is returned as a
 * RetornoDFeViewModel rather than thrown, except errors from setup and from the calls made outside
 * the try blocks.
 */
using ACBr.Net.Core.Extensions;
using OpenAC.Net.Sat;
using ServicoViewModels;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Library.Utils;

namespace Library.ACBR
{
    public class DFeSAT : IDisposable
    {
        /// <summary>
        /// The SAT component this wrapper configures and calls; Dispose disposes it, including an
        /// instance passed into the second constructor.
        /// </summary>
        public ACBrLib.Sat.ACBrSat SAT { get; }
        private ServicoViewModels.DFe.DFeViewModel model { get; }

        /// <summary>
        /// Builds a fresh component from empty strings; with configuracaoExecutar false nothing is
        /// written, so later ConfigLer("") calls load whatever config was saved before.
        /// </summary>
        public DFeSAT(ServicoViewModels.DFe.DFeViewModel dFeViewModel, bool configuracaoExecutar = true)
        {
            SAT = new ACBrLib.Sat.ACBrSat("", "");
            model = dFeViewModel;
            if (configuracaoExecutar)
            {
                Configurar();
                // Persists the values just set so the ConfigLer("") at the start of each operation
                // reads them back; it must follow Configurar, or older settings are saved.
                SAT.ConfigGravar("");
            }
        }
        /// <summary>
        /// Same as the first constructor but reuses a caller-supplied component, which this object
        /// then owns for disposal.
        /// </summary>
        public DFeSAT(ACBrLib.Sat.ACBrSat sat, ServicoViewModels.DFe.DFeViewModel dFeViewModel, bool configuracaoExecutar = true)
        {
            SAT = sat;
            model = dFeViewModel;
            if (configuracaoExecutar)
            {
                Configurar();
                SAT.ConfigGravar("");
            }
        }

        /// <summary>
        /// Copies device, tax, folder, log, extract and identification settings from the model onto
        /// SAT.Config; it only edits memory until ConfigGravar is called.
        /// </summary>
        public void Configurar()
        {
            this.SAT.Config.NomeDLL = this.model.SATCaminhoDLL;
            // The casts assume the model's numeric codes match the library enum values one to one.
            this.SAT.Config.Modelo = (ACBrLib.Core.Sat.SATModelo)this.model.SATModelo;
            this.SAT.Config.CodigoDeAtivacao = this.model.SATCodigoDeAtivacao;
            this.SAT.Config.SatConfig.infCFe_versaoDadosEnt = Convert.ToDecimal(this.model.SATVersao);
            this.SAT.Config.SatConfig.PaginaDeCodigo = (ushort)this.model.SATPaginaDeCodigo;
            this.SAT.Config.SatConfig.ide_CNPJ = this.model.SoftwareHouseCNPJ;
            // Only Regime.SimplesNacional (2) maps to SN; any other value, including
            // TributacaoNormal (1), becomes RPA.
            this.SAT.Config.SatConfig.emit_cRegTrib = this.model.EmpresaRegime == (int)Enumerador.Regime.SimplesNacional ? ACBrLib.Core.Sat.RegTrib.SN : ACBrLib.Core.Sat.RegTrib.RPA;
            this.SAT.Config.SatConfig.emit_cRegTribISSQN = ACBrLib.Core.Sat.RegTribISSQN.NenhumDeles;
            this.SAT.Config.SatConfig.emit_indRatISSQN = ACBrLib.Core.Sat.indRatISSQN.N;
            this.SAT.Config.SatConfig.EhUTF8 = true;
            this.SAT.Config.SignAC = this.model.SATSignAC;

            this.SAT.Config.Arquivos.PastaCFeVenda = this.model.CaminhoEmissao;
            this.SAT.Config.Arquivos.PastaCFeCancelamento = this.model.CaminhoCancelamento;
            this.SAT.Config.Arquivos.PastaEnvio = this.model.CaminhoEnvio;
            // Each of the three folders assigned above goes through ValidaPastas, since the Salvar
            // flags below write files into them.
            Utils.Util.ValidaPastas(model.CaminhoEmissao);
            Utils.Util.ValidaPastas(model.CaminhoCancelamento);
            Utils.Util.ValidaPastas(model.CaminhoEnvio);
            this.SAT.Config.Arquivos.SalvarCFe = true;
            this.SAT.Config.Arquivos.SalvarEnvio = true;
            this.SAT.Config.Arquivos.SalvarCFeCanc = true;
            // Saved files are nested by CNPJ, year, month and model, but not by day.
            this.SAT.Config.Arquivos.SepararPorCNPJ = true;
            this.SAT.Config.Arquivos.SepararPorDia = false;
            this.SAT.Config.Arquivos.SepararPorAno = true;
            this.SAT.Config.Arquivos.SepararPorMes = true;
            this.SAT.Config.Arquivos.SepararPorModelo = true;

            this.SAT.Config.ArqLog = this.model.CaminhoLogs;

            this.SAT.Config.Extrato.Tipo = ACBrLib.Core.Sat.TipoExtrato.Normal;
            this.SAT.Config.Extrato.Copias = 1;
            // A fixed printer name here; ConfigurarImpressao replaces it with
            // model.CaminhoImpressora before printing or PDF output.
            this.SAT.Config.Extrato.Impressora = "ELGIN";
            this.SAT.Config.Extrato.PathLogo = this.model.CaminhoLogo;
            this.SAT.Config.Extrato.MargemSuperior = 8;
            this.SAT.Config.Extrato.MargemInferior = 8;
            this.SAT.Config.Extrato.MargemEsquerda = 8;
            this.SAT.Config.Extrato.MargemDireita = 6;
            this.SAT.Config.Extrato.MostraPreview = false;
            this.SAT.Config.Extrato.MostraSetup = true;
            this.SAT.Config.Extrato.ImprimeCodigoEan = true;
            this.SAT.Config.Extrato.ImprimeEmUmaLinha = true;
            this.SAT.Config.Extrato.ImprimeLogoLateral = true;
            this.SAT.Config.Extrato.ImprimeQRCodeLateral = true;
            this.SAT.Config.Extrato.ExpandeLogoMarca = true;
            this.SAT.Config.Extrato.LogoVisible = false;
            this.SAT.Config.Extrato.PathPDF = this.model.CaminhoPDF;

            // The system, software house and issuer identity is hard-coded and repeated in
            // ConfigurarImpressao, so any change must be made in both places.
            this.SAT.Config.Sistema.Descricao = "LanroVia Tecnologia";
            this.SAT.Config.Sistema.Versao = "";
            this.SAT.Config.Sistema.Nome = "ERP LanroVia - LanroVia Tecnologia";
            this.SAT.Config.SoftwareHouse.CNPJ = "00.000.000/0000-00";
            this.SAT.Config.SoftwareHouse.Email = "contato@softhouse.example";
            this.SAT.Config.SoftwareHouse.NomeFantasia = "LanroVia Tecnologia";
            this.SAT.Config.SoftwareHouse.RazaoSocial = "LanroVia Tecnologia";
            this.SAT.Config.SoftwareHouse.Responsavel = "LanroVia Tecnologia";
            this.SAT.Config.SoftwareHouse.Telefone = "00 0000-0000";
            this.SAT.Config.SoftwareHouse.WebSite = "www.softhouse.example";

            this.SAT.Config.Emissor.CNPJ = "00.000.000/0000-00";
            this.SAT.Config.Emissor.Email = "contato@softhouse.example";
            this.SAT.Config.Emissor.NomeFantasia = "LanroVia Tecnologia";
            this.SAT.Config.Emissor.RazaoSocial = "LanroVia Tecnologia";
            this.SAT.Config.Emissor.Responsavel = "LanroVia Tecnologia";
            this.SAT.Config.Emissor.Telefone = "00 0000-0000";
            this.SAT.Config.Emissor.WebSite = "www.softhouse.example";
        }
        /// <summary>
        /// Reapplies only model, activation code, log, extract and POS printer settings on top of
        /// the loaded config, and saves nothing, so these values last only for this instance.
        /// </summary>
        public void ConfigurarImpressao()
        {
            this.SAT.Config.Modelo = (ACBrLib.Core.Sat.SATModelo)this.model.SATModelo;
            this.SAT.Config.CodigoDeAtivacao = this.model.SATCodigoDeAtivacao;
            
            this.SAT.Config.ArqLog = this.model.CaminhoLogs;

            this.SAT.Config.Extrato.Tipo = ACBrLib.Core.Sat.TipoExtrato.Normal;
            this.SAT.Config.Extrato.Copias = 1;
            this.SAT.Config.Extrato.Impressora = this.model.CaminhoImpressora;
            this.SAT.Config.Extrato.PathLogo = this.model.CaminhoLogo;
            this.SAT.Config.Extrato.MargemSuperior = 8;
            this.SAT.Config.Extrato.MargemInferior = 8;
            this.SAT.Config.Extrato.MargemEsquerda = 8;
            this.SAT.Config.Extrato.MargemDireita = 6;
            this.SAT.Config.Extrato.MostraPreview = false;
            this.SAT.Config.Extrato.MostraSetup = true;
            this.SAT.Config.Extrato.ImprimeCodigoEan = true;
            this.SAT.Config.Extrato.ImprimeEmUmaLinha = true;
            this.SAT.Config.Extrato.ImprimeQRCodeLateral = true;
            // The logo flags are set only when a logo path is given; otherwise the values loaded
            // by ConfigLer stay in effect.
            if (!string.IsNullOrEmpty(this.model.CaminhoLogo))
            {
                this.SAT.Config.Extrato.ExpandeLogoMarca = true;
                this.SAT.Config.Extrato.LogoVisible = false;
                this.SAT.Config.Extrato.ImprimeLogoLateral = true;
            }
            this.SAT.Config.Extrato.PathPDF = this.model.CaminhoPDF;

            this.SAT.Config.PosPrinter.Porta = this.model.CaminhoImpressora;
            this.SAT.Config.PosPrinter.Modelo = ACBrLib.Core.PosPrinter.ACBrPosPrinterModelo.Epson;
            // 48 columns at normal font, with no extra line spacing and a paper cut after each
            // extract.
            this.SAT.Config.PosPrinter.ColunasFonteNormal = 48;
            this.SAT.Config.PosPrinter.EspacoEntreLinhas = 0;
            this.SAT.Config.PosPrinter.CortaPapel = true;
            this.SAT.Config.PosPrinter.TraduzirTags = true;
            Utils.Util.ValidaPastas(model.CaminhoPDF);

            this.SAT.Config.Sistema.Descricao = "LanroVia Tecnologia";
            this.SAT.Config.Sistema.Versao = "";
            this.SAT.Config.Sistema.Nome = "ERP LanroVia - LanroVia Tecnologia";
            this.SAT.Config.SoftwareHouse.CNPJ = "00.000.000/0000-00";
            this.SAT.Config.SoftwareHouse.Email = "contato@softhouse.example";
            this.SAT.Config.SoftwareHouse.NomeFantasia = "LanroVia Tecnologia";
            this.SAT.Config.SoftwareHouse.RazaoSocial = "LanroVia Tecnologia";
            this.SAT.Config.SoftwareHouse.Responsavel = "LanroVia Tecnologia";
            this.SAT.Config.SoftwareHouse.Telefone = "00 0000-0000";
            this.SAT.Config.SoftwareHouse.WebSite = "www.softhouse.example";

            this.SAT.Config.Emissor.CNPJ = "00.000.000/0000-00";
            this.SAT.Config.Emissor.Email = "contato@softhouse.example";
            this.SAT.Config.Emissor.NomeFantasia = "LanroVia Tecnologia";
            this.SAT.Config.Emissor.RazaoSocial = "LanroVia Tecnologia";
            this.SAT.Config.Emissor.Responsavel = "LanroVia Tecnologia";
            this.SAT.Config.Emissor.Telefone = "00 0000-0000";
            this.SAT.Config.Emissor.WebSite = "www.softhouse.example";
        }

        /// <summary>
        /// Converts the model to a coupon and sends it; success is code 6000, and the parsed
        /// response fills key, number, series and date.
        /// </summary>
        public RetornoDFeViewModel Emitir()
        {
            this.SAT.ConfigLer("");
            // Config reading and initialization happen before the try, so the finally runs
            // DesInicializar only after initialization succeeded.
            this.SAT.Inicializar();

            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                DFeConverte converte = new DFeConverte();
                ACBrLib.Sat.CupomFiscal cfe = converte.ToCFe(this.model);
                var resultado = this.SAT.CriarEnviarCFe(cfe);

                // Any code other than 6000 returns with Success left false: 0 adds a connection
                // hint before RetornoStr, 6010 returns RetornoStr plus the XML, and others return
                // Resposta.
                if (resultado.CodigoDeRetorno != 6000)
                {
                    if (resultado.CodigoDeRetorno == 0)
                    {
                        retorno.Message = "Verifique a conexão com equipamento emissor. " + resultado.RetornoStr;
                    }
                    else if (resultado.CodigoDeRetorno == 6010)
                    {
                        retorno.Message = resultado.RetornoStr;
                        retorno.XML = resultado.XML;
                    }
                    else
                    {
                        retorno.Message = resultado.Resposta;
                    }
                    return retorno;
                }

                // Only a non-empty XML is parsed; without one the call still reports success, but
                // key, number, series and date stay unset.
                if (!string.IsNullOrEmpty(resultado.XML))
                {
                    var satDocument = this.LerXML(resultado.XML);
                    if (satDocument != null)
                    {
                        retorno.Chave = satDocument.InfCFe.Id.OnlyNumbers();
                        retorno.Numero = satDocument.InfCFe.Ide.NCFe;
                        retorno.Serie = satDocument.InfCFe.Ide.NSerieSAT.ToString();
                        retorno.DataAutorizacao = satDocument.InfCFe.Ide.DEmi;
                        retorno.XML = satDocument.Xml;
                    }
                }
                retorno.Success = true;
                // Overwrites the XML taken from the parsed document, so callers always receive the
                // raw XML string from the device.
                retorno.XML = resultado.XML;

                return retorno;
            }
            finally
            {
                SAT.DesInicializar();
            }
        }
        /// <summary>
        /// Cancels the coupon whose XML is in model.XML; code 7000 is success.
        /// </summary>
        public RetornoDFeViewModel Cancelar()
        {
            this.SAT.ConfigLer("");
            // As in Emitir, DesInicializar in the finally runs only if these two calls succeeded.
            this.SAT.Inicializar();

            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                var resultado = this.SAT.CancelarCFe(this.model.XML);

                if (resultado.CodigoDeRetorno != 7000)
                {
                    // A result saying the coupon is already cancelled ("já consta como cancelado")
                    // falls through and is treated as a success.
                    if (!string.IsNullOrEmpty(resultado.Resultado) && resultado.Resultado.Contains("já consta como cancelado"))
                    {

                    }
                    else
                    {
                        // 0 gets a fixed connection message, 7007 returns Resultado, and any other
                        // code returns Resposta, all with Success false.
                        if (resultado.CodigoDeRetorno == 0)
                        {
                            retorno.Message = "Verifique a conexão com equipamento emissor.";
                        }
                        else if (resultado.CodigoDeRetorno == 7007)
                        {
                            retorno.Message = resultado.Resultado;
                        }
                        else
                        {
                            retorno.Message = resultado.Resposta;
                        }
                        return retorno;
                    }
                }

                if (!string.IsNullOrEmpty(resultado.XML))
                {
                    var satDocument = this.LerXMLCancelamento(resultado.XML);
                    if (satDocument != null)
                    {
                        // When the cancellation document has no Id, the key comes from ChCanc
                        // instead; both pass through OnlyNumbers.
                        if (string.IsNullOrEmpty(satDocument.InfCFe.Id))
                            retorno.Chave = satDocument.InfCFe.ChCanc.OnlyNumbers();
                        else
                            retorno.Chave = satDocument.InfCFe.Id.OnlyNumbers();
                        retorno.Numero = satDocument.InfCFe.Ide.NCFe;
                        retorno.Serie = satDocument.InfCFe.Ide.NSerieSAT.ToString();
                        retorno.DataAutorizacao = satDocument.InfCFe.Ide.DEmi;
                        retorno.XML = satDocument.Xml;
                    }
                }
                retorno.Success = true;
                retorno.XML = resultado.XML;

                return retorno;
            }
            finally
            {
                SAT.DesInicializar();
            }
        }
        /// <summary>
        /// Renders the sale extract of model.XML to a PDF named model.NomePDF without initializing
        /// the device.
        /// </summary>
        public RetornoDFeViewModel GerarPdf()
        {
            this.SAT.ConfigLer("");
            this.ConfigurarImpressao();

            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                try
                {
                    var resultado = this.SAT.GerarPDFExtratoVenda(this.model.XML, this.model.NomePDF);
                    // Success is set only when the returned path exists on disk; a missing file
                    // yields Success false with no message.
                    if (File.Exists(resultado.Arquivo))
                    {

                        // The Base64 copy of the PDF is filled only when the model asks for it.
                        if (model.RetornarFormatoBase64)
                        {
                            retorno.PDFBase64 = Imagem.CaminhoToBase64(resultado.Arquivo);
                        }
                        retorno.Success = true;
                    }
                }
                catch (Exception ex)
                {
                    retorno.Message = ex.Message;
                }

                return retorno;
            }
            finally
            {
            }
        }
        public RetornoDFeViewModel GerarCancelamentoPdf()
        {
            this.SAT.ConfigLer("");
            this.ConfigurarImpressao();

            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                try
                {
                    retorno.Success = true;
                }
                catch (Exception ex)
                {
                    retorno.Message = ex.Message;
                }

                return retorno;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Prints the sale extract of model.XML to the port in model.CaminhoImpressora; exceptions
        /// become the Message rather than propagating.
        /// </summary>
        public RetornoDFeViewModel Imprimir()
        {
            this.SAT.ConfigLer("");
            this.ConfigurarImpressao();

            RetornoDFeViewModel retorno = new RetornoDFeViewModel();
            try
            {
                this.SAT.ImprimirExtratoVenda(this.model.XML, model.CaminhoImpressora);
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = ex.Message;
            }
            return retorno;
        }

        /// <summary>
        /// Parses the returned XML as UTF-8; on any parse failure it returns an empty CFe, not null
        /// and not an exception.
        /// </summary>
        private CFe LerXML(string xml)
        {
            try
            {
                return OpenAC.Net.DFe.Core.Document.DFeDocument<CFe>.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)), Encoding.UTF8);
            }
            catch
            {
                return new CFe();
            }
        }
        /// <summary>
        /// Same as LerXML for cancellation documents, returning an empty CFeCanc on failure.
        /// </summary>
        private CFeCanc LerXMLCancelamento(string xml)
        {
            try
            {
                return OpenAC.Net.DFe.Core.Document.DFeDocument<CFeCanc>.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)), Encoding.UTF8);
            }
            catch
            {
                return new CFeCanc();
            }
        }

        #region Dispose
        /// <summary>
        /// Disposes the SAT component, then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hook for derived classes; empty here.
        /// </summary>
        protected virtual void DisposeManaged()
        {
        }

        protected virtual void DisposeUnmanaged()
        {
            SAT.Dispose();
        }

        /// <summary>
        /// Runs the managed hook only when disposing is true, and always disposes SAT.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            this.DisposeUnmanaged();
        }
        #endregion
    }
}
