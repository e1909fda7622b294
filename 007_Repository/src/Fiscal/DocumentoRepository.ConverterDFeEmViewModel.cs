/*
 * Builds the view model that the fiscal emission layer needs to issue, correct or cancel an
 * electronic fiscal document, from a stored document and its related records. The single method
 * loads the document and falls back to explicit queries whenever a navigation property is null. It
 * then fills emitter data, a device and equipment block for model "59" or a certificate, web
 * service and numbering block for the other models, followed by recipient, transport, referenced
 * documents, items with taxes, payments and totals. Each failed check stops the process with a
 * message in the result. For model "59" it also marks the chosen equipment as busy in the
 * database.
 */
namespace Repository.Fiscal
{
    using Infra.Extensions;
    using Infra.Resource;
    using System.Data.Entity;
    using Models.dbo;
    using Models.Fiscal;
    using ServicoViewModel.DFe;
    using ServicoViewModels.DFe;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ViewModels;
    using ViewModels.Fiscal;

    public partial class DocumentoRepository : GenericRepository<Models.Fiscal.Documento>
    {
        /// <summary>
        /// Returns a result whose Result is always non-null but may be only partly filled; callers
        /// must check Success, which is set to true only after every step has passed, and otherwise
        /// read Message. The id selects the document, and parametros supplies the CCe id, the
        /// cancel flag, the till code and the device id.
        /// </summary>
        public GenericResult<DFeViewModel> ConverterDFeEmViewModel(long id, DFeParametrosConverteViewModel parametros)
        {
            GenericResult<DFeViewModel> result = new GenericResult<DFeViewModel>();
            // The view model is created before any check, so early returns still hand back an
            // object whose collections can be filled later.
            result.Result = new DFeViewModel();

            try
            {
                // The document is read without change tracking, so changes made to it further
                // down, such as Ambiente, are not saved by this method.
                Documento documento = context.Documento.AsNoTracking().FirstOrDefault(f => f.ID == id);
                if (documento == null)
                {
                    result.Message = "Documento não encontrado";
                    return result;
                }

                // When the first read shows no items, the document is read again with items, item
                // taxes, payment forms and referenced documents included, so the loops below have
                // the data they need.
                if (!documento.DocumentoItem.Any())
                {
                    documento = context.Documento
                        .Include(i => i.DocumentoItem)
                        .Include(i => i.DocumentoItem.Select(s => s.DocumentoItemTributo))
                        .Include(i => i.DocumentoFormaPagamento)
                        .Include(i => i.DocumentoDocumentoReferenciado)
                        .AsNoTracking()
                        .FirstOrDefault(f => f.ID == id);
                }

                // A document that already has both a key and a protocol is refused unless the call
                // is for a correction letter (CCeID above zero) or a cancellation; only then may
                // an emitted document be converted again.
                if (documento.Chave != null && documento.Protocolo != null && parametros.CCeID == 0 && parametros.Cancelar == false)
                {
                    result.Message = "Documento Fiscal já emitido anteriormente.";
                    return result;
                }

                // Company and establishment come from the navigation properties first, and each
                // one is queried by its foreign key only when that navigation is null.
                Empresa empresa = documento.Empresa;
                Estabelecimento estabelecimento = documento.Estabelecimento;

                if (empresa == null)
                    empresa = context.Empresa.AsNoTracking().FirstOrDefault(f => f.ID == documento.EmpresaID);

                if (estabelecimento == null)
                    estabelecimento = context.Estabelecimento
                        .Include(i => i.Empresa)
                        .Include(i => i.Municipio)
                        .Include(i => i.Municipio.UF)
                        .Include(i => i.EstabelecimentoCertificado)
                        .AsNoTracking().FirstOrDefault(f => f.ID == documento.EstabelecimentoID);

                // The establishment's own company link is filled from the company loaded above, so
                // both references point to the same record.
                if (estabelecimento.Empresa == null)
                    estabelecimento.Empresa = empresa;

                result.Result.Modelo = documento.Modelo;
                result.Result.EmpresaRegime = estabelecimento.Regime;
                // Multi-company setups use the establishment's full CNPJ; otherwise the shorter
                // CNPJ field is used, and an empty result stops the conversion on the next check.
                result.Result.EmpresaCNPJ = (empresa.MultiEmpresa) ? estabelecimento.CNPJCompleto : estabelecimento.CNPJ;

                if (String.IsNullOrEmpty(result.Result.EmpresaCNPJ))
                {
                    result.Message = "Campo CNPJ Obrigatório";
                    return result;
                }

                if (String.IsNullOrEmpty(estabelecimento.IE))
                {
                    result.Message = "Campo IE Obrigatório";
                    return result;
                }

                result.Result.EmpresaNome = estabelecimento.Nome;
                // Requires Municipio and its UF to be loaded on the establishment; the state code
                // is sent as the numeric UF ID written out as text.
                result.Result.EmpresaUF = estabelecimento.Municipio.UF.Sigla;
                result.Result.EmpresaUFCodigo = estabelecimento.Municipio.UF.ID.ToString();
                result.Result.EmpresaRazaoSocial = estabelecimento.RazaoSocial;
                result.Result.EmpresaIE = estabelecimento.IE;
                result.Result.EmpresaIM = estabelecimento.IM;

                result.Result.CaixaNumero = parametros.FrenteCaixaCodigo;
                result.Result.CodigoNumericoNF = documento.CodigoNumericoNF;

                // The stored receipt is copied only when Situacao equals 3; in every other state
                // Recibo stays unset.
                if (documento.Situacao == 3)
                {
                    result.Result.Recibo = documento.Recibo;
                }

                // The till code is cut to its first three characters, so "12345" becomes "123",
                // while codes of three characters or fewer are left as they are.
                if (!string.IsNullOrEmpty(result.Result.CaixaNumero))
                {
                    if (result.Result.CaixaNumero.Length > 3)
                        result.Result.CaixaNumero = result.Result.CaixaNumero.Substring(0, 3);
                }

                // Fixed application version and software house CNPJ; for model "59" the CNPJ may
                // be replaced further down depending on the equipment environment.
                result.Result.VersaoAplicativo = "LanroVia 2.0";
                result.Result.SoftwareHouseCNPJ = "11222333000181";
                result.Result.InformacoesAdicionais = documento.InformacaoAdicionalInteresseContribuinteDescricao;
                // Both the additional and the complementary information receive the same
                // taxpayer-interest description.
                result.Result.InformacoesComplementares = documento.InformacaoAdicionalInteresseContribuinteDescricao;

                // Model "59" takes the equipment path, and every other model takes the certificate
                // path in the else branch.
                if (documento.Modelo == "59")
                {
                    // The IE is padded on the left with zeros to 12 characters, so "12345" becomes
                    // "000000012345"; values of 12 characters or more stay as they are.
                    if (!string.IsNullOrEmpty(result.Result.EmpresaIE))
                        result.Result.EmpresaIE = result.Result.EmpresaIE.PadLeft(12, '0');

                    // The device comes from the caller's DispositivoId; without it, no equipment
                    // can be chosen for this model.
                    Models.Configuracao.Dispositivo dispositivo = context.Dispositivo.AsNoTracking().FirstOrDefault(f => f.ID == parametros.DispositivoId);
                    if (dispositivo == null)
                    {
                        result.Message = "Dispositivo não encontrado";
                        return result;
                    }

                    Models.Fiscal.EquipamentoCFe equipamentoCFe = dispositivo.EquipamentoCFe;
                    // When the device points to a linked DFe device, the equipment comes from that
                    // linked device; otherwise it comes from the device itself.
                    if (dispositivo.DispositivoDFeID.HasValue)
                    {
                        if (dispositivo.DispositivoDFe == null)
                        {
                            // The linked device is queried only when its navigation is null, and
                            // it must exist and have an equipment id before its equipment is used.
                            Models.Configuracao.Dispositivo dispositivoDFe = context.Dispositivo.AsNoTracking().FirstOrDefault(f => f.ID == dispositivo.DispositivoDFeID);
                            if (dispositivoDFe == null)
                            {
                                result.Message = "Dispositivo DFe não encontrado";
                                return result;
                            }

                            if (!dispositivoDFe.EquipamentoCFeID.HasValue)
                            {
                                result.Message = "Equipamento CFe do dispositivo Dfe não encontrado";
                                return result;
                            }

                            // The equipment is taken from the linked device's navigation when
                            // present, or else queried by its id.
                            if (dispositivoDFe.EquipamentoCFe == null)
                                equipamentoCFe = context.EquipamentoCFe.AsNoTracking().FirstOrDefault(f => f.ID == dispositivoDFe.EquipamentoCFeID);
                            else
                                equipamentoCFe = dispositivoDFe.EquipamentoCFe;
                        }
                        else
                        {
                            if (!dispositivo.DispositivoDFe.EquipamentoCFeID.HasValue)
                            {
                                result.Message = "Equipamento CFe do dispositivo Dfe não encontrado";
                                return result;
                            }

                            equipamentoCFe = dispositivo.DispositivoDFe.EquipamentoCFe;
                        }

                        // When no equipment is found in this branch, the block is skipped and the
                        // check after the branches returns "Equipamento CFe não encontrado".
                        if (equipamentoCFe != null)
                        {
                            result.Result.EquipamentoCFeId = equipamentoCFe.ID;

                            // The busy flag serves as a guard: while it is set, every call that
                            // reaches this equipment returns the retry message instead of
                            // converting.
                            if (equipamentoCFe.EmProcessamento)
                            {
                                result.Message = "EM PROCESSAMENTO, TENTE NOVAMENTE!!";
                                return result;
                            }

                            // The equipment is queried again through the tracked context, because
                            // the copy in hand was read without tracking and a change to it would
                            // not be saved; SaveChangesBasic then persists the busy flag at once.
                            context.EquipamentoCFe.FirstOrDefault(f => f.ID == equipamentoCFe.ID).EmProcessamento = true;
                            // This method sets the flag and never clears it, so any later early
                            // return or exception in this call also leaves the equipment marked
                            // busy.
                            context.SaveChangesBasic();
                        }
                    }
                    else
                    {
                        // Without a linked DFe device, the device must carry its own equipment id.
                        if (!dispositivo.EquipamentoCFeID.HasValue)
                        {
                            result.Message = "Equipamento CFe do dispositivo não encontrado";
                            return result;
                        }

                        if (equipamentoCFe == null)
                            equipamentoCFe = context.EquipamentoCFe.AsNoTracking().FirstOrDefault(f => f.ID == dispositivo.EquipamentoCFeID);

                        if (equipamentoCFe != null)
                        {
                            result.Result.EquipamentoCFeId = equipamentoCFe.ID;

                            if (equipamentoCFe.EmProcessamento)
                            {
                                result.Message = "EM PROCESSAMENTO, TENTE NOVAMENTE!!";
                                return result;
                            }

                            // Same busy-flag step as in the linked-device branch: the equipment is
                            // re-read as a tracked entity, flagged and saved before any item is
                            // examined.
                            context.EquipamentoCFe.FirstOrDefault(f => f.ID == equipamentoCFe.ID).EmProcessamento = true;
                            context.SaveChangesBasic();
                        }
                    }
                    if (equipamentoCFe == null)
                    {
                        result.Message = "Equipamento CFe não encontrado";
                        return result;
                    }

                    // When Fabricante is 0 the IE is padded to 12 digits, the same padding already
                    // applied at the start of this branch.
                    if (equipamentoCFe.Fabricante == 0 && !string.IsNullOrEmpty(result.Result.EmpresaIE))
                        result.Result.EmpresaIE = result.Result.EmpresaIE.PadLeft(12, '0');

                    result.Result.SATCaminhoDLL = equipamentoCFe.CaminhoDLL;
                    result.Result.CaminhoLogs = equipamentoCFe.CaminhoLog;
                    result.Result.SATModelo = equipamentoCFe.Modelo;
                    // The "N" format uses the current culture's number format with two decimals by
                    // default, so the text sent can show a comma or a dot as the decimal
                    // separator.
                    result.Result.SATVersao = equipamentoCFe.VersaoDadosEntrada.ToString("N");
                    result.Result.SATSignAC = equipamentoCFe.Assinatura;
                    result.Result.SATCodigoDeAtivacao = equipamentoCFe.CodigoAtivacao;
                    result.Result.SATPaginaDeCodigo = equipamentoCFe.PaginaDeCodigo;
                    // The send, cancel and sale folders are fixed local paths and do not depend on
                    // the establishment or the equipment.
                    result.Result.CaminhoEnvio = "C:\\LanroVia\\Clientes\\ServicosDFE\\Enviados\\";
                    result.Result.CaminhoCancelamento = "C:\\LanroVia\\Clientes\\ServicosDFE\\Cancelados\\";
                    result.Result.CaminhoEmissao = "C:\\LanroVia\\Clientes\\ServicosDFE\\Vendas\\";
                    // Only when the equipment Ambiente equals 2 is the software house CNPJ
                    // replaced: two specific emitter CNPJs map to fixed values, and any other
                    // emitter uses the digits of the equipment serial number.
                    if (equipamentoCFe.Ambiente == 2)
                    {
                        if (result.Result.EmpresaCNPJ.SomenteNumero() == "22333444000155")
                            result.Result.SoftwareHouseCNPJ = "33444555000166";
                        else if (result.Result.EmpresaCNPJ.SomenteNumero() == "44555666000177")
                            result.Result.SoftwareHouseCNPJ = "55666777000188";
                        else
                            result.Result.SoftwareHouseCNPJ = equipamentoCFe.NumeroSerial.SomenteNumero();
                    }
                }
                else
                {
                    // Only an A1 certificate is accepted; an establishment that has only other
                    // certificate types stops here with the establishment name in the message.
                    Models.dbo.EstabelecimentoCertificado certificado = estabelecimento.EstabelecimentoCertificado.FirstOrDefault(e => e.Tipo == (byte)Enumerador.dbo.CertificadoTipo.A1);
                    if (certificado == null)
                    {
                        result.Message = "Certificado digital nao encontrado para estabelecimento " + estabelecimento.Nome;
                        return result;
                    }

                    // The certificate path uses the stored file name when there is one, and
                    // otherwise builds a name from the CNPJ passed through SomenteNumero plus
                    // ".pfx".
                    if (!string.IsNullOrEmpty(certificado.NomeArquivo))
                        result.Result.CaminhoCertificado = "C:\\LanroVia\\Certificado\\" + certificado.NomeArquivo;
                    else
                        result.Result.CaminhoCertificado = "C:\\LanroVia\\Certificado\\" + result.Result.EmpresaCNPJ.SomenteNumero() + ".pfx";

                    result.Result.SenhaCertificado = certificado.Senha;

                    result.Result.CaminhoSchema = "C:\\LanroVia\\Clientes\\ServicosDFE\\Schemas\\";
                    result.Result.CaminhoEmissao = "C:\\LanroVia\\Clientes\\ServicosDFE\\";
                    result.Result.CaminhoEnvio = "C:\\LanroVia\\Clientes\\ServicosDFE\\";
                    result.Result.CaminhoInutilizacao = "C:\\LanroVia\\Clientes\\ServicosDFE\\Inutilizar\\";
                    result.Result.CaminhoCancelamento = "C:\\LanroVia\\Clientes\\ServicosDFE\\";
                    result.Result.CaminhoPDF = "C:\\LanroVia\\Clientes\\ServicosDFE\\";
                    result.Result.CaminhoLogs = "C:\\LanroVia\\Clientes\\ServicosDFE\\";

                    result.Result.NaturezaOperacao = documento.NaturezaOperacaoDescricao;

                    // The razão social was copied from the establishment earlier and is required
                    // only on this path, not for model "59".
                    if (string.IsNullOrEmpty(result.Result.EmpresaRazaoSocial))
                    {
                        result.Message = "Informe a razão social do estabelecimento";
                        return result;
                    }

                    // The municipality id is required because its value and the municipality name
                    // are copied into the emitter address below.
                    if (!estabelecimento.MunicipioID.HasValue)
                    {
                        result.Message = "Municipio do  estabelecimento " + estabelecimento.Nome + " nao informado.";
                        return result;
                    }

                    result.Result.EmpresaCep = estabelecimento.CEP;
                    result.Result.EmpresaMunicipioID = estabelecimento.MunicipioID.Value;
                    result.Result.EmpresaLogradouro = estabelecimento.Logradouro;
                    result.Result.EmpresaComplemento = estabelecimento.Complemento;
                    result.Result.EmpresaNumero = estabelecimento.Numero.ToString();
                    result.Result.EmpresaBairro = estabelecimento.Bairro;
                    result.Result.EmpresaMunicipioNome = estabelecimento.Municipio.Nome;

                    EstabelecimentoContato contato = estabelecimento.EstabelecimentoContato.FirstOrDefault(c => c.Principal || string.IsNullOrEmpty(c.Telefone));
                    if (contato != null)
                        result.Result.EmpresaTelefone = contato.Telefone;

                    // Homologation is the default, and it switches to false only when the
                    // establishment's web service environment equals the production value.
                    result.Result.Homologacao = true;

                    // The environment is copied onto the document first because the configuration
                    // lookups below filter by documento.Ambiente.
                    documento.Ambiente = (byte)estabelecimento.WebServiceAmbiente;

                    if (documento.Ambiente == (byte)Enumerador.Fiscal.Ambiente.Producao)
                        result.Result.Homologacao = false;

                    result.Result.DataEmissao = documento.Emissao;
                    result.Result.DataEntradaSaida = documento.EntradaSaida;
                    result.Result.Natureza = documento.Natureza;
                    result.Result.Finalidade = (byte)documento.FinalidadeEmissao;
                    result.Result.WebServiceAguardar = (estabelecimento.WebServiceAguardar > 0) ? (int)estabelecimento.WebServiceAguardar : 60;
                    result.Result.WebServiceTentativas = (estabelecimento.WebServiceTentativas > 0) ? (int)estabelecimento.WebServiceTentativas : 3;
                    result.Result.WebServiceIntervaloTentativas = (estabelecimento.WebServiceIntervalo > 0) ? (int)estabelecimento.WebServiceIntervalo : 60;

                    // A configured web service state is required; its UF record is queried and its
                    // Sigla is sent as the destination state.
                    if (estabelecimento.WebServiceUF != null)
                    {
                        Models.dbo.UF uf = context.UF.AsNoTracking().FirstOrDefault(f => f.ID == estabelecimento.WebServiceUF.Value);
                        result.Result.WebServiceUFDestino = uf.Sigla;
                    }
                    else
                    {
                        result.Message = "Web Service no estabecimento " + estabelecimento.Nome + " não configurado.";
                        return result;
                    }

                    // When WebServiceAguardar is null the timeout falls back to 5000, and when
                    // WebServiceIntervalo is null the interval falls back to 1000.
                    if (estabelecimento.WebServiceAguardar != null)
                        result.Result.WebServiceTimeOut = (int)estabelecimento.WebServiceAguardar;
                    else
                        result.Result.WebServiceTimeOut = 5000;

                    if (estabelecimento.WebServiceIntervalo != null)
                        result.Result.WebServiceIntervaloTentativas = (int)estabelecimento.WebServiceIntervalo;
                    else
                        result.Result.WebServiceIntervaloTentativas = 1000;

                    // The wait time falls back to 1 when WebServiceAguardar is null.
                    if (estabelecimento.WebServiceAguardar != null)
                        result.Result.WebServiceAguardar = (int)estabelecimento.WebServiceAguardar;
                    else
                        result.Result.WebServiceAguardar = 1;

                    EstabelecimentoConfiguracao configNota = null;
                    // Model "55" requires a configuration matching the environment and model, and
                    // its series, number and version are used as they are.
                    if (documento.Modelo == "55")
                    {
                        configNota = estabelecimento.EstabelecimentoConfiguracao.FirstOrDefault(e => e.Ambiente == documento.Ambiente && e.Modelo == "55");
                        if (configNota == null)
                        {
                            result.Message = "Configuracao não encontrado no estabelecimento " + estabelecimento.Nome;
                            return result;
                        }

                        result.Result.Serie = configNota.Serie;
                        result.Result.Numero = configNota.Numero;
                        result.Result.Versao = (int)configNota.Versao;
                    }
                    else if (documento.Modelo == "65")
                    {
                        // Model "65" requires an active NFC-e configuration for the environment,
                        // which provides the CSC id and CSC used below.
                        EstabelecimentoConfiguracaoNFCe ConfigNFCe = estabelecimento.EstabelecimentoConfiguracaoNFCe
                            .FirstOrDefault(e => e.Ambiente == documento.Ambiente && e.Ativo == true);

                        if (ConfigNFCe == null)
                        {
                            result.Message = "Configuracao de NFCe nao encontrado no estabelecimento " + estabelecimento.Nome;
                            return result;
                        }

                        // A general model "65" configuration is optional here; when present it
                        // gives the first series, number and version, which the till configuration
                        // below may replace.
                        configNota = estabelecimento.EstabelecimentoConfiguracao.FirstOrDefault(e => e.Ambiente == documento.Ambiente && e.Modelo == "65");
                        if (configNota != null)
                        {
                            result.Result.Serie = configNota.Serie;
                            result.Result.Numero = configNota.Numero;
                            result.Result.Versao = (int)configNota.Versao;
                        }

                        result.Result.CSCId = ConfigNFCe.CSCId;
                        result.Result.CSC = ConfigNFCe.CSC;

                        // The device is loaded with its till and the till configurations, since
                        // those can override numbering and the emission mode.
                        Models.Configuracao.Dispositivo dispositivo = context.Dispositivo
                            .Include(i => i.FrenteCaixa)
                            .Include(f => f.FrenteCaixa.FrenteCaixaConfiguracao)
                            .AsNoTracking()
                            .FirstOrDefault(f => f.ID == parametros.DispositivoId);

                        if (dispositivo == null)
                        {
                            result.Message = "Dispositivo não encontrado";
                            return result;
                        }

                        // The till block runs only when the device has a till with at least one
                        // configuration; otherwise series and number come only from the general
                        // configuration.
                        if (dispositivo.FrenteCaixa != null && dispositivo.FrenteCaixa.FrenteCaixaConfiguracao.Any())
                        {
                            Models.Movimentacao.FrenteCaixaConfiguracao configFrenteCaixa = dispositivo.FrenteCaixa.FrenteCaixaConfiguracao.FirstOrDefault(f => f.Ambiente == documento.Ambiente && f.Modelo == documento.Modelo && f.Ativo == true);
                            // A till configuration matching environment, model and active state
                            // supplies the numbering only when the document has no number yet (NF
                            // null or 0); a document that already has a number keeps its own
                            // series and number.
                            if (configFrenteCaixa != null && (documento.NF == 0 || documento.NF == null))
                            {
                                result.Result.Serie = configFrenteCaixa.Serie;
                                result.Result.Numero = configFrenteCaixa.Numero;
                                result.Result.Versao = (int)configFrenteCaixa.Versao;
                            }
                            else
                            {
                                result.Result.Serie = documento.Serie;
                                result.Result.Numero = Convert.ToString(documento.NF);

                                if (configFrenteCaixa != null)
                                    result.Result.Versao = (int)configFrenteCaixa.Versao;
                            }

                            result.Result.FormaEmissao = (byte)Enumerador.Fiscal.FormaEmissaoTipo.Normal;
                            // Contingency is chosen when the document or the matching till
                            // configuration asks for it; the justification and date are then taken
                            // from that configuration when it exists.
                            if (documento.FormaEmissao == (byte)Enumerador.Fiscal.FormaEmissaoTipo.Contingencia || (configFrenteCaixa != null && configFrenteCaixa.FormaEmissao == (byte)Enumerador.Fiscal.FormaEmissaoTipo.Contingencia))
                            {
                                result.Result.FormaEmissao = (byte)Enumerador.Fiscal.FormaEmissaoTipo.Contingencia;
                                if (configFrenteCaixa != null)
                                {
                                    result.Result.JustificativaContigencia = configFrenteCaixa.JustificativaContigencia;
                                    if (configFrenteCaixa.DataContigencia.HasValue)
                                        result.Result.DataContigencia = configFrenteCaixa.DataContigencia.Value;
                                }
                            }
                        }
                    }

                    // The conversion fails only when both series and number are empty; one of them
                    // alone is enough to go on.
                    if (string.IsNullOrEmpty(result.Result.Serie) && string.IsNullOrEmpty(result.Result.Numero))
                    {
                        result.Message = "Configuração de numeração para o estabelecimento " + estabelecimento.Nome + " não informada.";
                        return result;
                    }
                }

                // The recipient comes from the navigation, or is queried with its addresses, their
                // municipalities and states when the navigation is null.
                Pessoa pessoa = documento.Pessoa;

                if (pessoa == null)
                    pessoa = context.Pessoa
                        .Include(i => i.PessoaEndereco)
                        .Include(i => i.PessoaEndereco.Select(s => s.Municipio.UF))
                        .AsNoTracking()
                        .FirstOrDefault(f => f.ID == documento.PessoaID);

                result.Result.DestinatarioTipo = pessoa.Tipo;

                // A CPF/CNPJ stored on the document takes precedence over the recipient's
                // registration; otherwise Tipo 1 uses the CPF, and any other type uses the CNPJ
                // plus SUFRAMA when filled.
                if (!string.IsNullOrEmpty(documento.CPFCNPJ))
                {
                    result.Result.DestinatarioCNPJCPF = documento.CPFCNPJ;
                }
                else
                {
                    if (pessoa.Tipo == 1) // FISICA
                        result.Result.DestinatarioCNPJCPF = pessoa.CPF;
                    else
                    { // JURIDICA
                        result.Result.DestinatarioCNPJCPF = pessoa.CNPJ;

                        if (!String.IsNullOrEmpty(pessoa.Suframa))
                            result.Result.DestinatarioSUFRAMA = pessoa.Suframa;
                    }
                }

                if (!string.IsNullOrEmpty(pessoa.ContatoTelefoneCelularFormatado))
                {
                    result.Result.DestinatarioTelefone = pessoa.ContatoTelefoneCelularFormatado;
                }

                if (!String.IsNullOrEmpty(pessoa.IE))
                {
                    result.Result.DestinatarioIE = pessoa.IE;
                }

                // The razão social is preferred over the plain name as the recipient name.
                if (!String.IsNullOrEmpty(pessoa.RazaoSocial))
                    result.Result.DestinatarioNome = pessoa.RazaoSocial;
                else
                    result.Result.DestinatarioNome = pessoa.Nome;

                if (String.IsNullOrEmpty(result.Result.DestinatarioNome))
                {
                    result.Message = "Nome do Participante Obrigatório";
                    return result;
                }

                // Names shorter than four characters are refused, so "Ana" stops the conversion
                // while "Joao" passes.
                if (result.Result.DestinatarioNome.Length < 4)
                {
                    result.Message = "Nome do Participante não pode ter menos que 4 caracteres";
                    return result;
                }

                // When the document does not say who pays the freight, the value 9 is sent.
                result.Result.TransportadorFretePorConta = documento.TransportadorFretePorConta ?? 9;

                // Transport data is filled only when the document has both a carrier id and a
                // loaded carrier record.
                if (documento.TransportadorID.HasValue && documento.Transportador != null)
                {
                    result.Result.TransportadorPlaca = documento.TransportadorPlaca;
                    // The vehicle state is set only when the transport municipality is both
                    // referenced and loaded.
                    if (documento.TransportadorMunicipioID.HasValue && documento.TransportadorMunicipio != null)
                        result.Result.TransportadorVeiculoUF = documento.TransportadorMunicipio.UF.Sigla;

                    result.Result.TransportadorNome = documento.Transportador.Nome;
                    result.Result.TransportadorIE = documento.Transportador.IE;
                    result.Result.TransportadorCPFCNPJ = documento.Transportador.CNPJCPF;

                    // Carrier address fields come from the carrier's principal address; without
                    // one, those fields stay empty.
                    PessoaEndereco endereco = documento.Transportador.PessoaEndereco.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Principal);
                    if (endereco != null)
                    {
                        result.Result.TransportadorLogradouro = endereco.Logradouro;
                        result.Result.TransportadorMunicipioNome = endereco.Municipio.Nome;
                        result.Result.TransportadorUF = endereco.Municipio.UF.Sigla;
                    }

                    if (documento.DocumentoTransportador != null)
                    {
                        // Each trailer reads Municipio.UF, so every trailer record needs a loaded
                        // municipality with its state.
                        foreach (var reboque in documento.DocumentoTransportador)
                        {
                            DFeTransporteReboqueViewModel reboqueDFe = new DFeTransporteReboqueViewModel();
                            reboqueDFe.Placa = reboque.Placa;
                            reboqueDFe.UF = reboque.Municipio.UF.Sigla;
                            reboqueDFe.RNTC = reboque.RNTC;

                            result.Result.TransporteReboques.Add(reboqueDFe);
                        }
                    }
                }

                if (documento.DocumentoVolume != null)
                {
                    foreach (var volume in documento.DocumentoVolume)
                    {
                        DFeTransporteVolumeViewModel volumeDFe = new DFeTransporteVolumeViewModel();
                        // The volume quantity is cast to int, which drops any fractional part, so
                        // 2.7 becomes 2.
                        volumeDFe.Quantidade = (int)volume.Quantidade;
                        volumeDFe.Especie = volume.Especie;
                        volumeDFe.Marca = volume.Marca;
                        volumeDFe.Numeracao = volume.Numeracao;
                        volumeDFe.PesoLiquido = volume.PesoLiquido;
                        volumeDFe.PesoBruto = volume.PesoBruto;

                        result.Result.TransporteVolumes.Add(volumeDFe);
                    }
                }

                // Download authorizations are read through the document's own establishment
                // navigation, so when that navigation is null this list stays empty even though
                // the establishment was loaded separately above.
                if (documento.Estabelecimento != null && documento.Estabelecimento.EstabelecimentoAutorizacaoDownload != null)
                {
                    foreach (var item in documento.Estabelecimento.EstabelecimentoAutorizacaoDownload)
                    {
                        DFeAutorizacaoDownloadViewModel ado = new DFeAutorizacaoDownloadViewModel();

                        // The CNPJ is used when filled, and otherwise the CPF.
                        if (!string.IsNullOrEmpty(item.CNPJ))
                            ado.CNPJCPF = item.CNPJ;
                        else
                            ado.CNPJCPF = item.CPF;

                        result.Result.AutorizacaoDownload.Add(ado);
                    }
                }

                if (documento.DocumentoDocumentoReferenciado != null)
                {
                    foreach (var item in documento.DocumentoDocumentoReferenciado)
                    {
                        DFeDocumentoReferenciadoViewModel documentoReferenciado = new DFeDocumentoReferenciadoViewModel();
                        documentoReferenciado.Chave = item.Chave;
                        documentoReferenciado.Operacao = item.Operacao;
                        documentoReferenciado.CodigoUF = item.UFID.ToString();
                        documentoReferenciado.CNPJ = item.CNPJ;
                        documentoReferenciado.Modelo = item.Modelo.ToString();
                        documentoReferenciado.Serie = item.Serie;

                        // ECF and COO are copied only when a COO is present; Convert.ToInt32
                        // throws on non-numeric text, and that exception ends up in the catch
                        // below as the result message.
                        if (item.NumeroCOO != null && !String.IsNullOrEmpty(item.NumeroCOO))
                        {
                            documentoReferenciado.ECF = item.ECF;
                            documentoReferenciado.NumeroCOO = Convert.ToInt32(item.NumeroCOO);
                        }

                        result.Result.DocumentosReferenciados.Add(documentoReferenciado);
                    }
                }

                // The recipient address is sent only when the principal address has street,
                // district, municipality and state; a partial address sends no address fields at
                // all.
                PessoaEndereco pessoaEndereco = pessoa.PessoaEndereco.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Principal);
                if (pessoaEndereco != null)
                {
                    if (!String.IsNullOrEmpty(pessoaEndereco.Logradouro)
                        && !String.IsNullOrEmpty(pessoaEndereco.Bairro)
                        && pessoaEndereco.Municipio != null
                        && pessoaEndereco.Municipio.UF != null)
                    {
                        result.Result.DestinatarioEnderecoCEP = pessoaEndereco.CEP.SomenteNumero();
                        result.Result.DestinatarioEnderecoMunicipioCodigo = pessoaEndereco.MunicipioID.ToString().SomenteNumero();
                        result.Result.DestinatarioEnderecoLogradouro = pessoaEndereco.Logradouro;
                        result.Result.DestinatarioEnderecoBairro = pessoaEndereco.Bairro;
                        result.Result.DestinatarioEnderecoComplemento = pessoaEndereco.Complemento;
                        result.Result.DestinatarioEnderecoMunicipio = pessoaEndereco.Municipio.Nome;
                        result.Result.DestinatarioEnderecoUF = pessoaEndereco.Municipio.UF.Sigla;
                        // A missing house number is sent as "SN".
                        if (string.IsNullOrEmpty(pessoaEndereco.Numero))
                            result.Result.DestinatarioEnderecoNumero = "SN";
                        else
                            result.Result.DestinatarioEnderecoNumero = pessoaEndereco.Numero;
                    }
                }

                if (documento.DocumentoItem != null)
                {
                    foreach (Models.Fiscal.DocumentoItem documentoItem in documento.DocumentoItem)
                    {
                        DFeItemViewModel documentoItemDFe = new DFeItemViewModel();

                        // Item, CFOP, NCM and CEST each come from the navigation first and are
                        // queried by their id only when it is null.
                        Models.Movimentacao.Item item = documentoItem.Item;
                        if (item == null)
                            item = context.Item
                                .Include(i => i.Cest)
                                .Include(i => i.ItemGTIN)
                                .AsNoTracking()
                                .FirstOrDefault(f => f.ID == documentoItem.ItemID);

                        Models.Sped.CFOP cfop = documentoItem.CFOP;
                        if (cfop == null)
                            cfop = context.CFOP.AsNoTracking().FirstOrDefault(f => f.ID == documentoItem.CFOPID);

                        Models.Sped.NCM ncm = documentoItem.NCM;
                        if (ncm == null)
                            ncm = context.NCM.AsNoTracking().FirstOrDefault(f => f.ID == documentoItem.NCMID);

                        Models.Sped.Cest cest = item.Cest;
                        if (cest == null)
                            cest = context.Cest.AsNoTracking().FirstOrDefault(f => f.ID == item.CestID);

                        documentoItemDFe.Sequencia = documentoItem.ItemSequencia;
                        documentoItemDFe.Codigo = item.Codigo;
                        documentoItemDFe.Nome = item.Nome;

                        // The unit falls back in order: the item line's own unit, then a query by
                        // MedidaID, then the unit of the item's principal measure.
                        Models.Movimentacao.Medida unidade = documentoItem.Medida;
                        if (unidade == null && documentoItem.MedidaID.HasValue)
                            unidade = context.Medida.AsNoTracking().FirstOrDefault(f => f.ID == documentoItem.MedidaID);

                        if (unidade == null)
                        {
                            if (item.ItemMedida.Any())
                            {
                                Models.Movimentacao.ItemMedida medida = item.ItemMedida.FirstOrDefault(x => x.Principal == true);
                                if (medida != null)
                                    unidade = medida.Medida;
                            }
                        }

                        documentoItemDFe.PedidoCompra = documentoItem.PedidoCompra;
                        // A null or non-positive purchase order item number is sent as 0.
                        documentoItemDFe.PedidoCompraItem = documentoItem.PedidoCompraItem > 0 ? documentoItem.PedidoCompraItem.Value : 0;
                        documentoItemDFe.Medida = unidade.Sigla;
                        documentoItemDFe.CEST = cest != null ? cest.Codigo : "";
                        documentoItemDFe.CFOP = cfop != null ? cfop.Codigo : "";

                        // Dots are removed from the NCM code of the loaded record, and the code is
                        // then padded to eight digits, so "8471.30.12" becomes "84713012" and
                        // "1234567" becomes "01234567"; an item without an NCM gets an empty
                        // string.
                        if (ncm != null && ncm.Codigo.Contains("."))
                            ncm.Codigo = ncm.Codigo.Replace(".", "");

                        documentoItemDFe.NCM = ncm != null ? ncm.Codigo.PadLeft(8, '0') : "";

                        if (documentoItemDFe.NCM == "0")
                        {
                            documentoItemDFe.NCM = "00000000";
                        }
                        else if (documentoItemDFe.NCM.Contains("."))
                            documentoItemDFe.NCM = Infra.Resource.Caracteres.RemoverCaracteresEspeciais(documentoItemDFe.NCM, true);

                        // A principal barcode with a non-zero type is preferred; for model "55"
                        // any principal barcode is accepted when no such code exists.
                        Models.Movimentacao.ItemGTIN gtin = item.ItemGTIN.FirstOrDefault(f => f.Principal && f.Tipo != 0);
                        if (gtin == null && documento.Modelo == "55")
                            gtin = item.ItemGTIN.FirstOrDefault(f => f.Principal);

                        if (gtin != null)
                            documentoItemDFe.CodigoBarras = gtin.Codigo;

                        documentoItemDFe.Valor = documentoItem.Preco;
                        documentoItemDFe.Quantidade = documentoItem.Quantidade;
                        documentoItemDFe.SubTotal = documentoItem.SubTotal;
                        documentoItemDFe.Acrescimo = documentoItem.OutrasDespesasValor;
                        documentoItemDFe.Frete = documentoItem.Frete;
                        documentoItemDFe.Desconto = documentoItem.DescontoValor;
                        documentoItemDFe.Seguro = documentoItem.Seguro;
                        documentoItemDFe.Total = documentoItem.PrecoTotal;
                        documentoItemDFe.ImpostoTotal = documentoItem.ImpostoTotal;

                        // Every item must have an ICMS tax record, and a single missing one aborts
                        // the whole conversion with no partial item list marked as successful.
                        Models.Fiscal.DocumentoItemTributo docIcms = documentoItem.DocumentoItemTributo.FirstOrDefault(f => f.TributoTipo == (byte)Enumerador.Fiscal.TributoTipo.ICMS);

                        if (docIcms == null)
                        {
                            result.Message = "ICMS não encontrado";
                            return result;
                        }

                        DFeItemImpostoViewModel impostoIcms = new DFeItemImpostoViewModel();
                        impostoIcms.CST = docIcms.CST;
                        impostoIcms.Tipo = (byte)Enumerador.Fiscal.TributoTipo.ICMS;
                        // Origem is read through .Value, so the ICMS record is expected to carry
                        // an origin.
                        impostoIcms.Origem = docIcms.Origem.Value.ToString();
                        impostoIcms.Modalidade = docIcms.Modalidade;
                        impostoIcms.BaseCalculoValor = docIcms.BaseCalculo;
                        impostoIcms.Aliquota = docIcms.Aliquota.GetValueOrDefault();
                        impostoIcms.Valor = docIcms.Valor;
                        if (docIcms.MotivoDesoneracaoICMS.HasValue)
                            impostoIcms.MotivoDesoneracaoICMS = docIcms.MotivoDesoneracaoICMS.Value;
                        impostoIcms.ReducaoBase = (docIcms.ReducaoBase.HasValue) ? docIcms.ReducaoBase.Value : 0;
                        impostoIcms.STModalidade = docIcms.STModalidade.GetValueOrDefault();
                        impostoIcms.STAliquota = docIcms.STAliquota.GetValueOrDefault();
                        impostoIcms.STBaseCalculo = docIcms.STBaseCalculo.GetValueOrDefault();
                        impostoIcms.STValor = docIcms.ValorST;
                        impostoIcms.STReducaoBase = docIcms.STReducaoBase.GetValueOrDefault();
                        impostoIcms.ICMSFCPBase = docIcms.ICMSFCPBase;
                        impostoIcms.ICMSFCPAliquota = docIcms.ICMSFCPAliquota;
                        impostoIcms.ICMSFCPValor = docIcms.ICMSFCPValor;

                        documentoItemDFe.BaseCalculoUFDestinatario = documentoItem.BaseCalculoUFDestinatario;
                        documentoItemDFe.ValorICMSFCPUFDestino = documentoItem.ValorICMSFCPUFDestino;
                        documentoItemDFe.ValorICMSUFRemetente = documentoItem.ValorICMSUFRemetente;
                        documentoItemDFe.ValorICMSUFDestinatario = documentoItem.ValorICMSUFDestinatario;
                        documentoItemDFe.PercProvisorio = documentoItem.PercProvisorio;
                        documentoItemDFe.AliquotaInterestadual = documentoItem.AliquotaInterestadual;
                        documentoItemDFe.AliquotaIntUFDestinatario = documentoItem.AliquotaIntUFDestinatario;
                        documentoItemDFe.PercFCPUFDestino = documentoItem.PercFCPUFDestino;

                        // For Simples Nacional emitters on model "59", only CSOSN 102, 300, 400,
                        // 500 and 900 are allowed; any other code stops the conversion and names
                        // the item.
                        if ((estabelecimento.Regime == (byte)Enumerador.Fiscal.Regime.SimplesNacional) && (documento.Modelo == "59"))
                        {
                            if ((documento.Modelo == "59") && (
                                docIcms.CST != "102"
                                && docIcms.CST != "300"
                                && docIcms.CST != "400"
                                && docIcms.CST != "500"
                                && docIcms.CST != "900"
                                ))
                            {
                                result.Message = "Tributação do item " + documentoItem.Item.Nome + ", não permitida para CFe. CSOSN utilizado " + docIcms.CST + ", CSOSN permitidos 102, 300, 500 e 900";
                                return result;
                            }
                        }

                        // Taxes are added in a fixed order: ICMS, IPI only for model "55", then
                        // PIS and COFINS.
                        documentoItemDFe.Impostos.Add(impostoIcms);

                        if (documento.Modelo == "55")
                        {
                            // IPI is required only for model "55"; the other models neither look
                            // it up nor send it.
                            Models.Fiscal.DocumentoItemTributo docIpi = documentoItem.DocumentoItemTributo.FirstOrDefault(f => f.TributoTipo == (byte)Enumerador.Fiscal.TributoTipo.IPI);
                            if (docIpi == null)
                            {
                                result.Message = "IPI não encontrado";
                                return result;
                            }

                            DFeItemImpostoViewModel impostoIpi = new DFeItemImpostoViewModel();
                            impostoIpi.Tipo = (byte)Enumerador.Fiscal.TributoTipo.IPI;
                            impostoIpi.CST = docIpi.CST;
                            impostoIpi.CodigoEnquadramento = docIpi.CodigoEnquadramento.ToString();
                            impostoIpi.BaseCalculoValor = docIpi.BaseCalculo;
                            impostoIpi.Aliquota = docIpi.Aliquota.GetValueOrDefault();
                            impostoIpi.Valor = docIpi.Valor;

                            documentoItemDFe.Impostos.Add(impostoIpi);
                        }

                        // PIS and COFINS are required for every model, and either one missing ends
                        // the conversion with its own message.
                        Models.Fiscal.DocumentoItemTributo docPis = documentoItem.DocumentoItemTributo.FirstOrDefault(f => f.TributoTipo == (byte)Enumerador.Fiscal.TributoTipo.PIS);
                        if (docPis == null)
                        {
                            result.Message = "PIS não encontrado";
                            return result;
                        }

                        DFeItemImpostoViewModel impostoPis = new DFeItemImpostoViewModel();
                        impostoPis.Tipo = (byte)Enumerador.Fiscal.TributoTipo.PIS;
                        impostoPis.CST = docPis.CST;
                        impostoPis.BaseCalculoValor = docPis.BaseCalculo;
                        impostoPis.Aliquota = docPis.Aliquota.GetValueOrDefault();
                        impostoPis.Valor = docPis.Valor;

                        documentoItemDFe.Impostos.Add(impostoPis);

                        Models.Fiscal.DocumentoItemTributo docCofins = documentoItem.DocumentoItemTributo.FirstOrDefault(f => f.TributoTipo == (byte)Enumerador.Fiscal.TributoTipo.COFINS);
                        if (docCofins == null)
                        {
                            result.Message = "COFINS não encontrado";
                            return result;
                        }

                        DFeItemImpostoViewModel impostoCofins = new DFeItemImpostoViewModel();
                        impostoCofins.Tipo = (byte)Enumerador.Fiscal.TributoTipo.COFINS;
                        impostoCofins.CST = docCofins.CST;
                        impostoCofins.BaseCalculoValor = docCofins.BaseCalculo;
                        impostoCofins.Aliquota = docCofins.Aliquota.GetValueOrDefault();
                        impostoCofins.Valor = docCofins.Valor;

                        documentoItemDFe.Impostos.Add(impostoCofins);

                        result.Result.Itens.Add(documentoItemDFe);
                    }
                }

                // Tracks whether the change amount has already been added, so only one payment
                // line receives it.
                bool trocado = false;
                foreach (Models.Fiscal.DocumentoFormaPagamento documentoPagamento in documento.DocumentoFormaPagamento)
                {
                    DFePagamentoViewModel pagamento = new DFePagamentoViewModel();

                    Models.Financeiro.FormaPagamento formaPagamento = documentoPagamento.FormaPagamento;
                    if (formaPagamento == null)
                        formaPagamento = context.FormaPagamento.AsNoTracking().FirstOrDefault(f => f.ID == documentoPagamento.FormaPagamentoID);

                    // When the document has change, the first payment whose form has Tipo 0 gets
                    // the change added to its value; for example, change 5 on a payment of 45
                    // sends 50, and later Tipo 0 payments are left as they are.
                    if (documento.Troco > 0)
                    {
                        if (formaPagamento.Tipo == 0 && !trocado)
                        {
                            // The value is changed on the untracked payment record only to build
                            // the view model, and it is not saved back.
                            documentoPagamento.Valor = documentoPagamento.Valor + documento.Troco;
                            trocado = true;
                        }
                    }

                    pagamento.Tipo = documentoPagamento.FormaPagamentoTipo;
                    pagamento.Descricao = formaPagamento.Nome;
                    pagamento.Operacao = documentoPagamento.FormaPagamentoOperacao;
                    pagamento.CodigoAdminstradora = documentoPagamento.CredenciadoraCartao;
                    pagamento.ValorBruto = documentoPagamento.ValorBruto;
                    pagamento.Desconto = documentoPagamento.Desconto;
                    pagamento.Valor = documentoPagamento.Valor;
                    pagamento.Codigo = documentoPagamento.Codigo;

                    // Installments are copied one by one, with the installment number cast to int.
                    foreach (var item in documentoPagamento.DocumentoFormaPagamentoParcela)
                    {
                        DFePagamentoParcelaViewModel parcela = new DFePagamentoParcelaViewModel();
                        parcela.Parcela = (int)item.Parcela;
                        parcela.Vencimento = item.Vencimento;
                        parcela.Valor = item.Valor;

                        pagamento.Parcelas.Add(parcela);
                    }

                    result.Result.Pagamentos.Add(pagamento);
                }

                // Document totals and tax totals are copied from the header as stored and are not
                // recomputed from the items.
                result.Result.SubTotal = documento.TotalItens;
                result.Result.Acrescimo = documento.TotalOutrasDespesas;
                result.Result.Seguro = documento.TotalSeguro;
                result.Result.Frete = documento.TotalFrete;
                result.Result.Desconto = documento.TotalDesconto;
                result.Result.Total = documento.TotalNota;
                result.Result.ImpostoTotalImpostos = documento.ImpostoTotalImpostos;
                result.Result.ImpostoNacionalFederal = documento.ImpostoNacionalFederal;
                result.Result.ImpostoImportadosFederal = documento.ImpostoImportadosFederal;
                result.Result.ImpostoEstadual = documento.ImpostoEstadual;
                result.Result.ImpostoMunicipal = documento.ImpostoMunicipal;
                result.Result.Troco = documento.Troco;
                result.Result.ICMSBase = documento.ICMSBase;
                result.Result.ICMSValor = documento.ICMSValor;
                result.Result.ICMSSTBase = documento.ICMSSTBase;
                result.Result.ICMSSTValor = documento.ICMSSTValor;
                result.Result.IPIValor = documento.IPIValor;
                result.Result.PISValor = documento.PISValor;
                result.Result.COFINSValor = documento.COFINSValor;
                result.Result.ICMSFCPValor = documento.ICMSFCPValor;
                result.Result.ICMSDesonerado = documento.ICMSDesonerado;
                result.Result.ValorICMSFCPUFDestino = documento.ValorICMSFCPUFDestino;
                result.Result.ICMSPartilhaDestinatario = documento.ICMSPartilhaDestinatario;
                result.Result.ICMSPartilhaRemetente = documento.ICMSPartilhaRemetente;
                result.Result.Chave = documento.Chave;
                result.Result.CancelamentoJustificativa = documento.CancelamentoJustificativa;
                // For a correction letter the event date is the current local time, and the
                // sequence and reason come from the CCe record given by CCeID.
                if (parametros.CCeID > 0)
                {
                    DocumentoCCE documentoCCE = context.DocumentoCCE.AsNoTracking().FirstOrDefault(x => x.ID == parametros.CCeID);
                    result.Result.EventoData = DateTime.Now;
                    result.Result.EventoSequencia = (int)documentoCCE.Sequencia;
                    result.Result.EventoDescricao = documentoCCE.Motivo;
                }

                // Success is set only here, after every check and copy has gone through.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception is turned into a message through InnerException.Exception, and
                // Success stays unset while Result keeps whatever was filled before the failure.
                result.Message = InnerException.Exception(ex, true);
            }

            return result;
        }
    }
}
