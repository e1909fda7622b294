/*
 * Builds the DFeViewModel that a fiscal document service needs to cancel an issued document or to
 * void a range of invoice numbers, reading the document or void request, its company and
 * establishment from the context without change tracking. Both methods fill a GenericResult,
 * return early with a Portuguese message and Success left false at the first missing record or
 * setting, and turn any exception into the message. Cancellation adds SAT device data for model 59
 * or key and reason for model 65. Voiding adds certificate, folder, web service and range data.
 */
using Dapper;
using Infra.Extensions;
using Models.dbo;
using Models.Fiscal;
using Repository;
using Repository.dbo;
using System;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using ServicoViewModels;
using ServicoViewModels.DFe;
using ViewModels.dbo;
using ViewModels.Fiscal;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Models.Fiscal.Documento>
    {
        #region Converter Documento Fiscal Eletronico Cancelamento em ViewModel

        /// <summary>
        /// Converter Documento Fiscal Eletronico Cancelamento em ViewModel
        /// </summary>
        /// <param name="id">Id do dfe a ser proucurado</param>
        /// <param name="parametros">Informações extras para serem inclusas na ViewModel para aplicação</param>
        /// <returns>Result é quem contem os dados preenchidos da ViewModel</returns>
        public GenericResult<DFeViewModel> ConverterDFeCancelamentoEmViewModel(long id, DFeParametrosConverteViewModel parametros)
        {
            // Result is created before the try, so every early return still hands back a non-null
            // view model.
            GenericResult<DFeViewModel> result = new GenericResult<DFeViewModel>();
            result.Result = new DFeViewModel();
            try
            {
                Models.Fiscal.Documento documento = context.Documento.AsNoTracking().FirstOrDefault(f => f.ID == id);
                if (documento == null)
                {
                    result.Message = "Documento não encontrado";
                    return result;
                }
                // Related entities come from navigation properties first; when those are null they
                // are loaded by their IDs.
                var empresa = documento.Empresa;
                var estabelecimento = documento.Estabelecimento;

                if (empresa == null)
                {
                    empresa = context.Empresa.AsNoTracking().FirstOrDefault(f => f.ID == documento.EmpresaID);
                }

                if (estabelecimento == null)
                {
                    estabelecimento = context.Estabelecimento.AsNoTracking().FirstOrDefault(f => f.ID == documento.EstabelecimentoID);
                }
                result.Result.Modelo = documento.Modelo;
                result.Result.EmpresaRegime = estabelecimento.Regime;
                // When MultiEmpresa is set, CNPJ, name and corporate name come from the
                // establishment, otherwise name and corporate name come from the company and CNPJ
                // from the establishment's short CNPJ.
                result.Result.EmpresaCNPJ = empresa.MultiEmpresa ? estabelecimento.CNPJCompleto : estabelecimento.CNPJ;
                result.Result.EmpresaNome = empresa.MultiEmpresa ? estabelecimento.Nome : empresa.Nome;
                result.Result.EmpresaUF = estabelecimento.Municipio.UF.Sigla;
                result.Result.EmpresaRazaoSocial = empresa.MultiEmpresa ? estabelecimento.RazaoSocial : empresa.RazaoSocial;
                result.Result.EmpresaIE = estabelecimento.IE;
                result.Result.EmpresaIM = estabelecimento.IM;

                // Homologacao stays true for every WebServiceAmbiente value except 1.
                result.Result.Homologacao = true;
                if (estabelecimento.WebServiceAmbiente == 1)
                {
                    result.Result.Homologacao = false;
                }

                result.Result.CaixaNumero = parametros.FrenteCaixaCodigo;
                result.Result.SoftwareHouseCNPJ = "28236686000133"; //CNPJ do dono do certificado
                // Only models 59 and 65 add extra data; any other model returns Success with just
                // the common fields.
                if (documento.Modelo == "59")//SAT - CFE
                {
                    // The SAT equipment may belong to this device or to the device linked through
                    // DispositivoDFeID; the linked one takes precedence when that ID is set.
                    var dispotitivo = context.Dispositivo.FirstOrDefault(f => f.ID == parametros.DispositivoId);
                    if (dispotitivo == null)
                    {
                        result.Message = "Dispositivo não encontrado";
                        return result;
                    }

                    Models.Fiscal.EquipamentoCFe equipamentoCFe = dispotitivo.EquipamentoCFe;
                    if (dispotitivo.DispositivoDFeID != null)
                    {
                        // The linked device is loaded from the context only when its navigation
                        // property was not populated.
                        if (dispotitivo.DispositivoDFe == null)
                        {
                            var dispDfe = context.Dispositivo.FirstOrDefault(f => f.ID == dispotitivo.DispositivoDFeID);
                            if (dispDfe == null)
                            {
                                result.Message = "Dispositivo DFe não encontrado";
                                return result;
                            }
                            if (dispDfe.EquipamentoCFeID == null)
                            {
                                result.Message = "Equipamento CFe do dispositivo Dfe não encontrado";
                                return result;
                            }
                            equipamentoCFe = dispDfe.EquipamentoCFe;
                        }
                        else
                        {
                            if (dispotitivo.DispositivoDFe.EquipamentoCFeID == null)
                            {
                                result.Message = "Equipamento CFe do dispositivo Dfe não encontrado";
                                return result;
                            }
                            equipamentoCFe = dispotitivo.DispositivoDFe.EquipamentoCFe;
                        }
                    }
                    else if (dispotitivo.EquipamentoCFeID == null)
                    {
                        result.Message = "Equipamento CFe do dispositivo não encontrado";
                        return result;
                    }

                    // This catches an equipment navigation that is still null although an
                    // equipment ID check passed.
                    if (equipamentoCFe == null)
                    {
                        result.Message = "Equipamento CFe não encontrado";
                        return result;
                    }

                    result.Result.SATCaminhoDLL = equipamentoCFe.CaminhoDLL;
                    result.Result.CaminhoLogs = equipamentoCFe.CaminhoLog;
                    result.Result.SATModelo = equipamentoCFe.Modelo;
                    // The standard "N" format is used, so the version text follows the current
                    // culture's number format.
                    result.Result.SATVersao = equipamentoCFe.VersaoDadosEntrada.ToString("N");
                    result.Result.SATSignAC = equipamentoCFe.Assinatura;
                    result.Result.SATCodigoDeAtivacao = equipamentoCFe.CodigoAtivacao;
                    result.Result.CaminhoEnvio = "C:\\LanroVia\\Clientes\\ServicosDFE\\Enviados\\";
                    result.Result.CaminhoCancelamento = "C:\\LanroVia\\Clientes\\ServicosDFE\\Cancelados\\";
                    result.Result.CaminhoEmissao = "C:\\LanroVia\\Clientes\\ServicosDFE\\Vendas\\";
                    // In equipment environment 2 the SoftwareHouseCNPJ set above is replaced,
                    // either by a fixed value for two specific company CNPJs or by the equipment
                    // serial number passed through SomenteNumero.
                    if (equipamentoCFe.Ambiente == 2)//Homologacao
                    {
                        if (result.Result.EmpresaCNPJ.SomenteNumero() == "08723218000186")//Empresa que utiliza um SAT de outra empresa
                        {
                            result.Result.SoftwareHouseCNPJ = "16716114000172";
                        }
                        else if (result.Result.EmpresaCNPJ.SomenteNumero() == "14200166000166")//Empresa que utiliza um SAT de outra empresa
                        {
                            result.Result.SoftwareHouseCNPJ = "10615281000140";
                        }
                        else
                        {
                            result.Result.SoftwareHouseCNPJ = equipamentoCFe.NumeroSerial.SomenteNumero();
                        }
                    }
                    // The authorized XML is handed on so the SAT cancellation can refer to the
                    // sale it undoes.
                    result.Result.XML = documento.XMLDocumentoAutorizado;
                }
                else if (documento.Modelo == "65")//NFCE - SEFAZ
                {
                    result.Result.Chave = documento.Chave;
                    result.Result.CancelamentoJustificativa = documento.CancelamentoJustificativa;

                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Success stays false, so callers must check it before using Result.
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            return result;
        }

        #endregion

        #region Inutilizar DFE

        /// <summary>
        /// Builds the view model for voiding a range of invoice numbers from a DFEInutilizar
        /// record, with certificate, folders, address, web service timing and layout version.
        /// </summary>
        public GenericResult<DFeViewModel> InutilizarDFeViewModel(long id, DFeParametrosConverteViewModel parametros)
        {
            GenericResult<DFeViewModel> result = new GenericResult<DFeViewModel>();
            result.Result = new DFeViewModel();
            Models.dbo.Empresa empresa;
            try
            {
                DFEInutilizar dfeInutilizar = context.DFEInutilizar.AsNoTracking().FirstOrDefault(f => f.ID == id);
                if (dfeInutilizar == null)
                {
                    result.Message = "Documento não encontrado";
                    return result;
                }
                // A record that already has a key is rejected unless its Situacao is 4; a record
                // with a null key always goes on.
                if (dfeInutilizar.Chave != null && dfeInutilizar.Situacao != 4)
                {
                    result.Message = "Documento Fiscal já autorizado anteriormente.";
                    return result;
                }
                empresa = dfeInutilizar.Empresa;
                var estabelecimento = dfeInutilizar.Estabelecimento;

                if (empresa == null)
                {
                    empresa = context.Empresa.AsNoTracking().FirstOrDefault(f => f.ID == dfeInutilizar.EmpresaID);
                }

                if (estabelecimento == null)
                {
                    // Establishment is loaded with its company, municipality, state and
                    // certificates, because all of these are read below.
                    estabelecimento = context.Estabelecimento.AsNoTracking()
                        .Include(i => i.Empresa)
                        .Include(i => i.Municipio)
                        .Include(i => i.Municipio.UF)
                        .Include(i => i.EstabelecimentoCertificado)
                        .FirstOrDefault(f => f.ID == dfeInutilizar.EstabelecimentoID);
                }
                // The company found above is attached when the establishment's own company
                // navigation is empty.
                if (estabelecimento.Empresa == null)
                {
                    estabelecimento.Empresa = empresa;
                }

                // Model "00" is the value used for voiding requests.
                result.Result.Modelo = "00"; //padroao para inutilizacao
                result.Result.EmpresaRegime = estabelecimento.Regime;
                result.Result.EmpresaCNPJ = empresa.MultiEmpresa ? estabelecimento.CNPJCompleto : estabelecimento.CNPJ;
                // Here the MultiEmpresa choice for name and corporate name is the reverse of the
                // cancellation method: the company's values are used when it is set.
                result.Result.EmpresaNome = empresa.MultiEmpresa ? empresa.Nome : estabelecimento.Nome;
                result.Result.EmpresaUF = estabelecimento.Municipio.UF.Sigla;
                result.Result.EmpresaUFCodigo = estabelecimento.Municipio.UF.ID.ToString();
                result.Result.EmpresaRazaoSocial = empresa.MultiEmpresa ? empresa.RazaoSocial : estabelecimento.RazaoSocial;
                result.Result.EmpresaIE = estabelecimento.IE;
                result.Result.EmpresaIM = estabelecimento.IM;

                result.Result.SoftwareHouseCNPJ = "28236686000133"; //CNPJ do dono do certificado

                // Only a certificate with Tipo 1 is accepted; the first one found is used.
                var digitalCertificate = estabelecimento.EstabelecimentoCertificado.FirstOrDefault(e => e.Tipo == 1);
                if (digitalCertificate == null)
                {
                    result.Message = "Certificado digital nao encontrado para estabelecimento " + estabelecimento.Nome;
                    return result;
                }

                // With no file name stored, the certificate path is the establishment CNPJ passed
                // through SomenteNumero plus ".pfx".
                if(!string.IsNullOrEmpty(digitalCertificate.NomeArquivo))
                {
                    result.Result.CaminhoCertificado = "C:\\LanroVia\\Certificado\\" + digitalCertificate.NomeArquivo;
                }
                else
                {
                    result.Result.CaminhoCertificado = "C:\\LanroVia\\Certificado\\" + result.Result.EmpresaCNPJ.SomenteNumero() + ".pfx";
                }

                result.Result.SenhaCertificado = digitalCertificate.Senha;
                result.Result.SerieCertificado = digitalCertificate.Numero;
                result.Result.CaminhoSchema = "C:\\LanroVia\\Clientes\\ServicosDFE\\Schemas\\";
                result.Result.CaminhoEmissao = "C:\\LanroVia\\Clientes\\ServicosDFE\\";
                result.Result.CaminhoEnvio = "C:\\LanroVia\\Clientes\\ServicosDFE\\";
                result.Result.CaminhoInutilizacao = "C:\\LanroVia\\Clientes\\ServicosDFE\\Inutilizar\\";
                result.Result.CaminhoCancelamento = "C:\\LanroVia\\Clientes\\ServicosDFE\\";
                result.Result.CaminhoPDF = "C:\\LanroVia\\Clientes\\ServicosDFE\\";
                result.Result.CaminhoLogs = "C:\\LanroVia\\Clientes\\ServicosDFE\\";

                // MunicipioID is checked before the cast to int below; the state was already read
                // through Municipio above.
                if (estabelecimento.MunicipioID == null)
                {
                    result.Message = "Municnipio do  estabelecimento " + estabelecimento.Nome + " nao informado.";
                    return result;
                }
                result.Result.EmpresaCep = estabelecimento.CEP;
                result.Result.EmpresaMunicipioID = (int)estabelecimento.MunicipioID;
                result.Result.EmpresaLogradouro = estabelecimento.Logradouro;
                result.Result.EmpresaBairro = estabelecimento.Bairro;
                result.Result.EmpresaMunicipioNome = estabelecimento.Municipio.Nome;
                result.Result.Homologacao = true;
                if (estabelecimento.WebServiceAmbiente == 1)
                {
                    result.Result.Homologacao = false;
                }

                // Each of these three settings falls back to a default when null or not above
                // zero, e.g. WebServiceTentativas of 0 or null gives 3 retries, 5 gives 5.
                result.Result.WebServiceAguardar = estabelecimento.WebServiceAguardar > 0
                    ? (int)estabelecimento.WebServiceAguardar
                    : 60;

                result.Result.WebServiceTentativas = estabelecimento.WebServiceTentativas > 0
                    ? (int)estabelecimento.WebServiceTentativas
                    : 3;

                result.Result.WebServiceIntervaloTentativas = estabelecimento.WebServiceIntervalo > 0
                    ? (int)estabelecimento.WebServiceIntervalo
                    : 60;


                // The destination state is looked up by the establishment's WebServiceUF ID;
                // without that setting the request stops here.
                if (estabelecimento.WebServiceUF != null)
                {
                    var UFDestino = context.UF.AsNoTracking()
                    .FirstOrDefault(f => f.ID == estabelecimento.WebServiceUF.Value);
                    result.Result.WebServiceUFDestino = UFDestino.Sigla;
                }
                else
                {
                    result.Message = "Web Service no estabecimento " + estabelecimento.Nome + " não configurado.";
                    return result;
                }

                // These checks look only at null, so they replace the values chosen above: a
                // stored WebServiceIntervalo of 0 ends as 0, not 60, and a null WebServiceAguardar
                // ends as 1 with a timeout of 5000.
                if (estabelecimento.WebServiceAguardar != null)
                    result.Result.WebServiceTimeOut = (int)estabelecimento.WebServiceAguardar;
                else
                    result.Result.WebServiceTimeOut = 5000;

                if (estabelecimento.WebServiceIntervalo != null)
                    result.Result.WebServiceIntervaloTentativas = ((int)estabelecimento.WebServiceIntervalo);
                else
                    result.Result.WebServiceIntervaloTentativas = 1000;

                if (estabelecimento.WebServiceAguardar != null)
                    result.Result.WebServiceAguardar = ((int)estabelecimento.WebServiceAguardar);
                else
                    result.Result.WebServiceAguardar = 1;



                // The configuration must match the establishment's web service environment and
                // model "55"; its Versao becomes the layout version.
                var estabelecimentoConfiguracao = estabelecimento.EstabelecimentoConfiguracao
                    .FirstOrDefault(e => e.Ambiente == estabelecimento.WebServiceAmbiente
                                    && e.Modelo == "55");

                if (estabelecimentoConfiguracao == null)
                {
                    result.Message = "Configuracao não encontrado no estabelecimento " + estabelecimento.Nome;
                    return result;
                }

                result.Result.Versao = (int)estabelecimentoConfiguracao.Versao;

                DFeInutilizacaoViewModel Inutilizacao = new DFeInutilizacaoViewModel();
                // The year comes from the record's Inclusao timestamp, so it follows when the
                // request was entered.
                Inutilizacao.Ano = Convert.ToInt32(dfeInutilizar.Inclusao.ToString("yyyy"));
                // Modelo and Serie go through Convert.ToInt32, so stored text such as "065" would
                // become 65; a value that cannot be parsed throws and is caught below.
                Inutilizacao.Modelo = Convert.ToInt32(dfeInutilizar.Modelo);
                Inutilizacao.Serie = Convert.ToInt32(dfeInutilizar.Serie);
                // NFInicio and NFFim are cast to int and copied as they stand; their order and
                // range are not checked here.
                Inutilizacao.NumeroInicial = (int)dfeInutilizar.NFInicio;
                Inutilizacao.NumeroFinal = (int)dfeInutilizar.NFFim;
                Inutilizacao.Justificativa = dfeInutilizar.Motivo;

                result.Result.Inutilizacao = Inutilizacao;

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Unlike cancellation, this call passes true to InnerException.Exception when
                // building the message.
                result.Message = Infra.Resource.InnerException.Exception(ex, true);
            }
            return result;
        }

        #endregion
    }
}
