/*
 * Builds the settings that DFe web-service calls need (issuer identity, certificate, working
 * folders, environment, retry timing and layout version), and records the outcome of an emission
 * or cancellation on a Documento. ManifestoDFeViewModel and ConsultarStatusServicoDFeViewModel
 * fill a DFeViewModel from the establishment, its certificate and its configuration row, and the
 * first one also adds either an NSU starting point or a manifest event. SalvarInformacoesXML
 * writes the returned key, XML and protocol onto a tracked Documento and saves it, unless another
 * document already holds the same series and number. SalvarProximoNumeroDFe passes the next-number
 * update to either the establishment repository or the front-cash repository. Each method reports
 * through a result object: a failure sets Message and leaves Success false, and an exception is
 * caught and turned into Message.
 */
using Infra.Extensions;
using Infra.Resource;
using Library.Utils;
using Models.dbo;
using Models.Fiscal;
using Repository.dbo;
using Repository.Movimentacao;
using ServicoViewModels.DFe;
using System;
using System.Data.Entity;
using System.Linq;
using ViewModels.Fiscal;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Documento>
    {
        #region Consultar

        /// <summary>
        /// Returns a DFeViewModel for manifest work. With no manifesto argument, it carries the NSU
        /// to continue from and an optional key from parametros. With a manifesto argument, it
        /// carries a single event built from that manifesto. The result is usable only when Success
        /// is true; each early return keeps the fields filled up to that point.
        /// </summary>
        public GenericResult<DFeViewModel> ManifestoDFeViewModel(long estabeleimentoId, DFeParametrosConverteViewModel parametros, Manifesto manifesto = null)
        {
            var genericResult = new GenericResult<DFeViewModel>();
            // Result is created before the try block, so callers get a non-null Result even after
            // an early return or an exception.
            genericResult.Result = new DFeViewModel();
            try
            {
                // The Include calls load the company, the municipality with its UF, and the
                // certificates in the same query, since later lines read all of them. If no
                // establishment matches the ID, Estabelecimento is null, the next line throws, and
                // the catch block turns that into Message.
                var Estabelecimento = context.Estabelecimento.Include(i => i.Empresa).
                    Include(i => i.Municipio).
                    Include(i => i.Municipio.UF).
                    Include(i => i.EstabelecimentoCertificado).AsNoTracking().FirstOrDefault(f => f.ID == estabeleimentoId);

                var Empresa = Estabelecimento.Empresa;
                if (Empresa == null)
                {
                    Empresa = context.Empresa.AsNoTracking().FirstOrDefault(f => f.ID == Estabelecimento.Empresa.ID);
                }
                if (Estabelecimento.Empresa == null)
                {
                    Estabelecimento.Empresa = Empresa;
                }

                genericResult.Result.Modelo = "11";
                genericResult.Result.EmpresaRegime = Estabelecimento.Regime;
                // When the company is MultiEmpresa, the CNPJ comes from CNPJCompleto and the name
                // and corporate name come from the company. Otherwise all three come from the
                // establishment.
                genericResult.Result.EmpresaCNPJ = Empresa.MultiEmpresa ? Estabelecimento.CNPJCompleto : Estabelecimento.CNPJ;
                genericResult.Result.EmpresaNome = Empresa.MultiEmpresa ? Empresa.Nome : Estabelecimento.Nome;
                genericResult.Result.EmpresaUF = Estabelecimento.Municipio.UF.Sigla;
                genericResult.Result.EmpresaUFCodigo = Estabelecimento.Municipio.UF.ID.ToString();
                genericResult.Result.EmpresaRazaoSocial = Empresa.MultiEmpresa ? Empresa.RazaoSocial : Estabelecimento.RazaoSocial;
                genericResult.Result.EmpresaIE = Estabelecimento.IE;
                genericResult.Result.EmpresaIM = Estabelecimento.IM;
                genericResult.Result.SoftwareHouseCNPJ = "00000000000000";
                // Only a certificate whose Tipo is e_cnpj is used. If several match, the first one
                // is taken.
                var certificadoDigital = Estabelecimento.EstabelecimentoCertificado.FirstOrDefault(e => e.Tipo == (int)EstabelecimentoCertificado.TipoEnum.e_cnpj);
                if (certificadoDigital == null)
                {
                    genericResult.Message = "Certificado digital nao encontrado para estabelecimento " + Estabelecimento.Nome;
                    return genericResult;
                }
                // A stored file name wins. Without one, the file name is the CNPJ chosen above,
                // passed through SomenteNumero, followed by ".pfx".
                if (!string.IsNullOrEmpty(certificadoDigital.NomeArquivo))
                {
                    genericResult.Result.CaminhoCertificado = @"C:\LanroVia\Certificado\" + certificadoDigital.NomeArquivo;
                }
                else
                {
                    genericResult.Result.CaminhoCertificado = @"C:\LanroVia\Certificado\" + genericResult.Result.EmpresaCNPJ.SomenteNumero() + ".pfx";
                }
                genericResult.Result.SenhaCertificado = certificadoDigital.Senha;
                genericResult.Result.SerieCertificado = certificadoDigital.Numero;
                genericResult.Result.CaminhoSchema = @"C:\LanroVia\Clientes\ServicosDFE\Schemas\";
                genericResult.Result.CaminhoEmissao = @"C:\LanroVia\Clientes\ServicosDFE\";
                genericResult.Result.CaminhoEnvio = @"C:\LanroVia\Clientes\ServicosDFE\";
                genericResult.Result.CaminhoInutilizacao = @"C:\LanroVia\Clientes\ServicosDFE\Inutilizar\";
                genericResult.Result.CaminhoCancelamento = @"C:\LanroVia\Clientes\ServicosDFE\";
                genericResult.Result.CaminhoPDF = @"C:\LanroVia\Clientes\ServicosDFE\";
                genericResult.Result.CaminhoLogs = @"C:\LanroVia\Clientes\ServicosDFE\";

                // This check runs after the certificate and folder fields are already filled, so a
                // missing municipality returns a partly filled Result with Success false.
                if (Estabelecimento.MunicipioID == null)
                {
                    genericResult.Message = "Municipio do  estabelecimento " + Estabelecimento.Nome + " nao informado.";
                    return genericResult;
                }
                genericResult.Result.EmpresaCep = Estabelecimento.CEP;
                genericResult.Result.EmpresaMunicipioID = Estabelecimento.MunicipioID.Value;
                genericResult.Result.EmpresaLogradouro = Estabelecimento.Logradouro;
                genericResult.Result.EmpresaBairro = Estabelecimento.Bairro;
                genericResult.Result.EmpresaMunicipioNome = Estabelecimento.Municipio.Nome;
                // The default is homologation. Only an ambiente exactly equal to PRODUCAO switches
                // it off, so a null or any other value stays in homologation.
                genericResult.Result.Homologacao = true;
                if (Estabelecimento.WebServiceAmbiente == (int)Estabelecimento.AmbienteEnum.PRODUCAO)
                {
                    genericResult.Result.Homologacao = false;
                }
                // These defaults apply only to values that are greater than zero. The blocks below
                // then assign WebServiceAguardar and WebServiceIntervaloTentativas again from null
                // checks alone. Worked example: WebServiceIntervalo = 0 first gives 60 here, then
                // 0 below; WebServiceAguardar = null gives 60 here, then 1 below.
                // WebServiceTentativas keeps its fallback of 3.
                genericResult.Result.WebServiceAguardar = Estabelecimento.WebServiceAguardar > 0 ? Estabelecimento.WebServiceAguardar.Value : 60;
                genericResult.Result.WebServiceTentativas = Estabelecimento.WebServiceTentativas > 0 ? Estabelecimento.WebServiceTentativas.Value : 3;
                genericResult.Result.WebServiceIntervaloTentativas = Estabelecimento.WebServiceIntervalo > 0 ? Estabelecimento.WebServiceIntervalo.Value : 60;
                // The destination UF is loaded by its own query using the stored ID. A missing
                // WebServiceUF ends the method with a configuration message.
                if (Estabelecimento.WebServiceUF != null)
                {
                    var uf = context.UF.AsNoTracking().FirstOrDefault(f => f.ID == Estabelecimento.WebServiceUF.Value);
                    genericResult.Result.WebServiceUFDestino = uf.Sigla;
                }
                else
                {
                    genericResult.Message = "Web Service no estabecimento " + Estabelecimento.Nome + " não configurado.";
                    return genericResult;
                }
                // The timeout reuses the WebServiceAguardar value and falls back to 5000 only when
                // that value is null.
                if (Estabelecimento.WebServiceAguardar != null)
                {
                    genericResult.Result.WebServiceTimeOut = (int)Estabelecimento.WebServiceAguardar.Value;
                }
                else
                {
                    genericResult.Result.WebServiceTimeOut = 5000;
                }

                if (Estabelecimento.WebServiceIntervalo != null)
                {
                    genericResult.Result.WebServiceIntervaloTentativas = (int)Estabelecimento.WebServiceIntervalo.Value;
                }
                else
                {
                    genericResult.Result.WebServiceIntervaloTentativas = 1000;
                }
                if (Estabelecimento.WebServiceAguardar != null)
                {
                    genericResult.Result.WebServiceAguardar = (int)Estabelecimento.WebServiceAguardar.Value;
                }
                else
                {
                    genericResult.Result.WebServiceAguardar = 1;
                }

                // The layout version comes from the configuration row with model "55" that matches
                // the establishment's ambiente. If there is no such row, the method returns before
                // Versao is set.
                var estabelecimentoConfiguracao = Estabelecimento.EstabelecimentoConfiguracao.FirstOrDefault(e => e.Ambiente == Estabelecimento.WebServiceAmbiente && e.Modelo == "55");
                if (estabelecimentoConfiguracao == null)
                {
                    genericResult.Message = "Configuracao não encontrado no estabelecimento " + Estabelecimento.Nome;
                    return genericResult;
                }
                genericResult.Result.Versao = (int)estabelecimentoConfiguracao.Versao;

                // NSULog holds the highest NSU found in ManifestoLog, and NSU is the value finally
                // sent. Both start at 0 so that an establishment with no history begins from zero.
                long NSULog = 0;
                long NSU = 0;
                var Manifesto = new DFeManifestoViewModel();
                if (manifesto == null)
                {
                    // This takes the log row with the largest NSU for the establishment. A null
                    // NSU on that row counts as 0.
                    var lastManifestoLog = context.ManifestoLog.AsNoTracking().Where(f => f.EstabelecimentoID == Estabelecimento.ID).OrderByDescending(o => o.NSU).FirstOrDefault();
                    if (lastManifestoLog != null)
                        NSULog = lastManifestoLog.NSU != null ? lastManifestoLog.NSU.Value : 0;

                    // The Manifesto table is used only when the log gave 0, and the next step
                    // keeps the larger of the two values. Worked example: log NSU 120 gives 120
                    // without reading UltimoNSU; no log and UltimoNSU 95 gives 95; neither present
                    // gives 0.
                    var lastManifesto = context.Manifesto.AsNoTracking().Where(f => f.EstabelecimentoID == Estabelecimento.ID).OrderByDescending(o => o.UltimoNSU).FirstOrDefault();
                    if (lastManifesto != null && NSULog == 0)
                        NSU = lastManifesto.UltimoNSU;

                    if (NSULog > NSU)
                        NSU = NSULog;

                    // A key from parametros is copied only on the NSU path, and only when it is
                    // not empty.
                    if (!string.IsNullOrEmpty(parametros.Chave))
                    {
                        Manifesto.Chave = parametros.Chave;
                    }
                }
                else
                {
                    // On the event path NSU stays 0, and the event is stamped with the current
                    // time and sequence 1. Evento.Value throws if the manifesto has no event type,
                    // and the catch block turns that into Message.
                    genericResult.Result.EventoData = System.DateTime.Now;
                    genericResult.Result.EventoSequencia = 1;
                    genericResult.Result.Chave = manifesto.Chave;
                    Manifesto.EventoTipo = manifesto.Evento.Value;
                    genericResult.Result.EventoDescricao = manifesto.Justificativa;
                }
                // UltimoNSU is set on both paths, so on the event path it is always 0.
                Manifesto.UltimoNSU = NSU;
                genericResult.Result.Manifesto = Manifesto;
                genericResult.Success = true;
            }
            catch (Exception ex)
            {
                // The true argument is passed through to InnerException.Exception when building
                // the message. SalvarInformacoesXML and SalvarProximoNumeroDFe pass false instead.
                genericResult.Message = InnerException.Exception(ex, true);
            }
            return genericResult;
        }
        #endregion

        #region Ultima Venda / emissao de documento Fiscal

        /// <summary>
        /// Applies a web-service return to the document with ID documentoId. On a cancellation, it
        /// stores the cancellation key and XML and marks the document for sync. Otherwise, it
        /// stores either a contingency key or the authorized key, together with series, number and
        /// ambiente. Changes are saved only if the duplicate check for models 55 and 65 passes.
        /// </summary>
        public GenericSimpleResult SalvarInformacoesXML(long documentoId, RetornoDFeViewModel retornoDFeViewModel, bool cancelado, bool contigencia = false)
        {
            var genericSimpleResult = new GenericSimpleResult();
            try
            {
                // The entity is loaded with tracking, because SaveChangesBasic at the end has to
                // persist the changes made here. An unknown ID leaves documento null, which throws
                // on first use and is reported through the catch block.
                var documento = context.Documento.FirstOrDefault(f => f.ID == documentoId);
                if (cancelado == false)
                {
                    // A contingency emission fills ChaveTemporaria and EmissaoContigencia and
                    // leaves Chave untouched. A normal emission fills Chave and marks the document
                    // as authorized.
                    if (contigencia == true)
                    {
                        documento.ChaveTemporaria = retornoDFeViewModel.Chave;
                        documento.EmissaoContigencia = System.DateTime.Now;
                        documento.Situacao = (byte)Documento.SituacaoEnum.Contigencia;
                    }
                    else
                    {
                        documento.Chave = retornoDFeViewModel.Chave;
                        documento.Situacao = (byte)Documento.SituacaoEnum.Autorizado;
                    }
                    // The first XML stored is kept. A later call never replaces
                    // XMLDocumentoAutorizado once it holds text.
                    if (string.IsNullOrEmpty(documento.XMLDocumentoAutorizado))
                    {
                        documento.XMLDocumentoAutorizado = retornoDFeViewModel.XML;    
                    }
                    // Protocolo and Recibo are overwritten only by non-empty values, so a return
                    // without them keeps whatever values were stored before.
                    if (!string.IsNullOrEmpty(retornoDFeViewModel.Protocolo))
                    {
                        documento.Protocolo = retornoDFeViewModel.Protocolo;
                    }
                    if (!string.IsNullOrEmpty(retornoDFeViewModel.Recibo))
                    {
                        documento.Recibo = retornoDFeViewModel.Recibo;
                    }
                    documento.Serie = retornoDFeViewModel.Serie;
                    documento.NF = retornoDFeViewModel.Numero;
                    documento.MovimentoFiscal = System.DateTime.Now;
                    documento.Ambiente = retornoDFeViewModel.Ambiente;
                }
                else
                {
                    // Cancellation sets SincronizacaoStatus back to Pendente, and the emission
                    // fields above keep their earlier values.
                    documento.Situacao = (byte)Documento.SituacaoEnum.Cancelado;
                    documento.SincronizacaoStatus = (byte)Documento.SincronizacaoStatusEnum.Pendente;
                    documento.ChaveCancelamento = retornoDFeViewModel.Chave;
                    documento.XMLDocumentoCancelado = retornoDFeViewModel.XML;
                    documento.Cancelamento = System.DateTime.Now;
                }

                // For models 55 and 65, this looks for another document of the same company,
                // establishment and model that has the returned series, number and ambiente.
                // Documents with an EmissaoContigencia date are ignored. The check uses the
                // returned values, so it also runs on the cancellation path.
                if (documento.Modelo == "55" || documento.Modelo == "65")
                {
                    var documentoAutorizado = context.Documento.FirstOrDefault(f => f.EmpresaID == documento.EmpresaID && 
                    f.EstabelecimentoID == documento.EstabelecimentoID && 
                    f.ID != documento.ID &&
                    f.Modelo == documento.Modelo &&
                    f.Serie == retornoDFeViewModel.Serie && 
                    f.NF == retornoDFeViewModel.Numero && 
                    f.Ambiente == retornoDFeViewModel.Ambiente && 
                    f.EmissaoContigencia == null);

                    // Returning here skips SaveChangesBasic, so the changes made above are not
                    // written by this method. Success stays false and Message names the duplicate.
                    if (documentoAutorizado != null)
                    {
                        genericSimpleResult.Message = "Número do Documento Fiscal e Série já autorizado para Empresa.";
                        return genericSimpleResult;
                    }
                }
                // Saving happens once, after all field changes and the duplicate check, so both
                // branches are written together or not at all.
                context.SaveChangesBasic();
                genericSimpleResult.Success = true;
            }
            catch (Exception ex)
            {
                genericSimpleResult.Success = false;
                genericSimpleResult.Message = InnerException.Exception(ex, false);
            }
            return genericSimpleResult;
        }

        /// <summary>
        /// Stores the next number for a series, model and ambiente. A frenteCaixaId of 0, the
        /// default, sends the update to the establishment configuration. Any other value sends it
        /// to that front-cash configuration. Both repositories are built on this repository's
        /// context.
        /// </summary>
        public GenericSimpleResult SalvarProximoNumeroDFe(int empresaId, long estabelecimentoId, string serie, string modelo, byte ambiente, int frenteCaixaId = 0)
        {
            var genericSimpleResult = new GenericSimpleResult();
            try
            {
                if (frenteCaixaId == 0)
                {
                    var esabelecimentoRepository = new EstabelecimentoRepository(context);
                    var estabelecimentoConfiguracao = esabelecimentoRepository.SalvarEstabelecimentoConfiguracao(empresaId, estabelecimentoId, serie, modelo, ambiente);
                    // A failure in either repository yields the same fixed message, and the
                    // repository's own message is not passed on.
                    if (estabelecimentoConfiguracao.Success == false)
                    {
                        genericSimpleResult.Message = "Nao foi possivel salvar o proximo numero";
                        return genericSimpleResult;
                    }
                }
                else
                {
                    var frenteCaixaRepository = new FrenteCaixaRepository(context);
                    var frenteCaixaConfiguracao = frenteCaixaRepository.SalvarFrenteCaixaConfiguracao(empresaId, estabelecimentoId, serie, modelo, ambiente, frenteCaixaId);
                    if (frenteCaixaConfiguracao.Success == false)
                    {
                        genericSimpleResult.Message = "Nao foi possivel salvar o proximo numero";
                        return genericSimpleResult;
                    }
                }
                genericSimpleResult.Success = true;
            }
            catch (Exception ex)
            {
                genericSimpleResult.Message = InnerException.Exception(ex, false);
            }
            return genericSimpleResult;
        }
        /// <summary>
        /// Builds the same settings object as ManifestoDFeViewModel for a status check, and puts
        /// the given modelo in place of a fixed one. Company and establishment are loaded by
        /// separate queries and each one is checked for null. No NSU or event data is added.
        /// </summary>
        public GenericResult<DFeViewModel> ConsultarStatusServicoDFeViewModel(int empresaId, long estabelecimentoId, string modelo)
        {
            var genericResult = new GenericResult<DFeViewModel>();
            genericResult.Result = new DFeViewModel();
            try
            {
                var empresa = context.Empresa.AsNoTracking().FirstOrDefault(f => f.ID == empresaId);
                if (empresa == null)
                {
                    genericResult.Message = "Empresa não encontrada";
                    return genericResult;
                }

                // The establishment is queried without Include, so Municipio, UF,
                // EstabelecimentoCertificado and EstabelecimentoConfiguracao are read through
                // navigation properties on the lines below.
                var estabelecimento = context.Estabelecimento.AsNoTracking().FirstOrDefault(f => f.ID == estabelecimentoId);
                if (estabelecimento == null)
                {
                    genericResult.Message = "Estabelecimento não encontrado";
                    return genericResult;
                }

                genericResult.Result.Modelo = modelo;
                genericResult.Result.EmpresaRegime = estabelecimento.Regime;
                // The company comes from empresaId rather than from the establishment. The
                // MultiEmpresa choice between company and establishment data works as in
                // ManifestoDFeViewModel.
                genericResult.Result.EmpresaCNPJ = empresa.MultiEmpresa ? estabelecimento.CNPJCompleto : estabelecimento.CNPJ;
                genericResult.Result.EmpresaNome = empresa.MultiEmpresa ? empresa.Nome : estabelecimento.Nome;
                genericResult.Result.EmpresaUF = estabelecimento.Municipio.UF.Sigla;
                genericResult.Result.EmpresaUFCodigo = estabelecimento.Municipio.UF.ID.ToString();
                genericResult.Result.EmpresaRazaoSocial = empresa.MultiEmpresa ? empresa.RazaoSocial : estabelecimento.RazaoSocial;
                genericResult.Result.EmpresaIE = estabelecimento.IE;
                genericResult.Result.EmpresaIM = estabelecimento.IM;
                genericResult.Result.SoftwareHouseCNPJ = "00000000000000";
                var certificadoDigital = estabelecimento.EstabelecimentoCertificado.FirstOrDefault(e =>
                e.Tipo == (int)EstabelecimentoCertificado.TipoEnum.e_cnpj);
                if (certificadoDigital == null)
                {
                    genericResult.Message = "Certificado digital nao encontrado para estabelecimento " + estabelecimento.Nome;
                    return genericResult;
                }
                if (!string.IsNullOrEmpty(certificadoDigital.NomeArquivo))
                {
                    genericResult.Result.CaminhoCertificado = @"C:\LanroVia\Certificado\" + certificadoDigital.NomeArquivo;
                }
                else
                {
                    genericResult.Result.CaminhoCertificado = @"C:\LanroVia\Certificado\" + genericResult.Result.EmpresaCNPJ.SomenteNumero() + ".pfx";
                }

                genericResult.Result.SenhaCertificado = certificadoDigital.Senha;
                genericResult.Result.SerieCertificado = certificadoDigital.Numero;
                genericResult.Result.CaminhoSchema = @"C:\LanroVia\Clientes\ServicosDFE\Schemas\";
                genericResult.Result.CaminhoEmissao = @"C:\LanroVia\Clientes\ServicosDFE\";
                genericResult.Result.CaminhoEnvio = @"C:\LanroVia\Clientes\ServicosDFE\";
                genericResult.Result.CaminhoInutilizacao = @"C:\LanroVia\Clientes\ServicosDFE\Inutilizar\";
                genericResult.Result.CaminhoCancelamento = @"C:\LanroVia\Clientes\ServicosDFE\";
                genericResult.Result.CaminhoPDF = @"C:\LanroVia\Clientes\ServicosDFE\";
                genericResult.Result.CaminhoLogs = @"C:\LanroVia\Clientes\ServicosDFE\";

                // This check runs after the certificate and folder fields are set, so an early
                // return here leaves those fields filled and Success false.
                if (estabelecimento.MunicipioID == null)
                {
                    genericResult.Message = "Municnipio do  estabelecimento " + estabelecimento.Nome + " nao informado.";
                    return genericResult;
                }
                genericResult.Result.EmpresaCep = estabelecimento.CEP;
                genericResult.Result.EmpresaMunicipioID = estabelecimento.MunicipioID.Value;
                genericResult.Result.EmpresaLogradouro = estabelecimento.Logradouro;
                genericResult.Result.EmpresaBairro = estabelecimento.Bairro;
                genericResult.Result.EmpresaMunicipioNome = estabelecimento.Municipio.Nome;
                genericResult.Result.Homologacao = true;
                if (estabelecimento.WebServiceAmbiente == (int)Estabelecimento.AmbienteEnum.PRODUCAO)
                {
                    genericResult.Result.Homologacao = false;
                }
                // These are the same two steps as in ManifestoDFeViewModel: a fallback for values
                // greater than zero, followed by null-only reassignments of WebServiceAguardar,
                // WebServiceTimeOut and WebServiceIntervaloTentativas. A null WebServiceAguardar
                // ends up as 1, and the timeout ends up as 5000.
                genericResult.Result.WebServiceAguardar = estabelecimento.WebServiceAguardar > 0 ? estabelecimento.WebServiceAguardar.Value : 60;
                genericResult.Result.WebServiceTentativas = estabelecimento.WebServiceTentativas > 0 ? estabelecimento.WebServiceTentativas.Value : 3;
                genericResult.Result.WebServiceIntervaloTentativas = estabelecimento.WebServiceIntervalo > 0 ? estabelecimento.WebServiceIntervalo.Value : 60;
                if (estabelecimento.WebServiceUF != null)
                {
                    var uf = context.UF.AsNoTracking().FirstOrDefault(f => f.ID == estabelecimento.WebServiceUF.Value);
                    genericResult.Result.WebServiceUFDestino = uf.Sigla;
                }
                else
                {
                    genericResult.Message = "Web Service no estabecimento " + estabelecimento.Nome + " não configurado.";
                    return genericResult;
                }
                if (estabelecimento.WebServiceAguardar != null)
                {
                    genericResult.Result.WebServiceTimeOut = (int)estabelecimento.WebServiceAguardar.Value;
                }
                else
                {
                    genericResult.Result.WebServiceTimeOut = 5000;
                }

                if (estabelecimento.WebServiceIntervalo != null)
                {
                    genericResult.Result.WebServiceIntervaloTentativas = (int)estabelecimento.WebServiceIntervalo.Value;
                }
                else
                {
                    genericResult.Result.WebServiceIntervaloTentativas = 1000;
                }
                if (estabelecimento.WebServiceAguardar != null)
                {
                    genericResult.Result.WebServiceAguardar = (int)estabelecimento.WebServiceAguardar.Value;
                }
                else
                {
                    genericResult.Result.WebServiceAguardar = 1;
                }

                // The version is read from the configuration row with model "55" for the
                // establishment's ambiente, whatever the modelo argument is.
                var estabelecimentoConfiguracao = estabelecimento.EstabelecimentoConfiguracao.FirstOrDefault(e => e.Ambiente == estabelecimento.WebServiceAmbiente && e.Modelo == "55");
                if (estabelecimentoConfiguracao == null)
                {
                    genericResult.Message = "Configuração não encontrado no estabelecimento " + estabelecimento.Nome;
                    return genericResult;
                }
                genericResult.Result.Versao = (int)estabelecimentoConfiguracao.Versao;
                // Success is set only after every lookup has passed, so a caller that checks
                // Success never uses a Result without Versao or WebServiceUFDestino.
                genericResult.Success = true;
            }
            catch (Exception ex)
            {
                genericResult.Message = InnerException.Exception(ex, true);
            }
            return genericResult;
        }
        #endregion

    }
}
