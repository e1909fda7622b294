/*
 * Builds the ACBr document objects for a sale from one DFeViewModel, either an NF-e/NFC-e
 * NotaFiscal through ToNFeNFCe or a SAT CupomFiscal through ToCFe. The two methods are independent
 * and neither sends, signs or saves anything; each only fills a new object and returns it.
 * ToNFeNFCe also reads the ACBrNFe instance's Config (ModeloDF, FormaEmissao, Ambiente,
 * QuebradeLinha), and those settings override values taken from the model. Order matters in
 * ToNFeNFCe because several fields (indPag, tpNF, mod, tpImp) are assigned more than once, and the
 * last assignment is what the returned note carries.
 */
using System;
using System.Linq;
using ACBr.Net.Core.Extensions;
using ACBrLib.Core.Config;
using ACBrLib.Core.DFe;
using ACBrLib.Core.NFe;
using ACBrLib.NFe;
using ACBrLib.Sat;
using Library.Utils;
using ServicoViewModels.DFe;

namespace Library.ACBR
{
    /// <summary>
    /// Class DFeConvert.
    /// </summary>
    public class DFeConverte
    {
        /// <summary>
        /// Converts to nfenfce.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="NFe">The n fe.</param>
        /// <returns>NotaFiscal.</returns>
        public NotaFiscal ToNFeNFCe(DFeViewModel model, ACBrNFe NFe)
        {
            // Every section below writes into this one instance, which is returned at the end
            // without being validated or transmitted.
            var dfe = new NotaFiscal();

            dfe.InfNFe.Versao = "4.0";

            // First value of indPag from the model code: 1 gives ipVista, 2 or 3 give ipPrazo, and
            // any other value gives ipOutras. Util.GetIndicadorPagamento replaces it further down,
            // and the payment loop at the end can replace it again.
            if (model.IndicadorFormaPagamento == 1)
            {
                dfe.Identificacao.indPag = IndicadorPagamento.ipVista;
            }
            else if (model.IndicadorFormaPagamento == 2 || model.IndicadorFormaPagamento == 3)
            {
                dfe.Identificacao.indPag = IndicadorPagamento.ipPrazo;
            }
            else
            {
                dfe.Identificacao.indPag = IndicadorPagamento.ipOutras;
            }
            // "55", "00" and "11" map to moNFe and "65" to moNFCe. Any other code leaves mod at
            // the NotaFiscal default unless the ACBr config later forces moNFCe.
            if (model.Modelo == "55" || model.Modelo == "00" || model.Modelo == "11")
                dfe.Identificacao.mod = ModeloNFe.moNFe;
            else if (model.Modelo == "65")
                dfe.Identificacao.mod = ModeloNFe.moNFCe;
            dfe.Identificacao.Serie = model.Serie;
            dfe.Identificacao.nNF = Convert.ToInt32(model.Numero);
            dfe.Identificacao.dhEmi = model.DataEmissao;
            // Natureza -1 means saída and every other value means entrada.
            // Util.GetTipoNFe(model.Natureza) reassigns tpNF further down.
            if (model.Natureza == -1)
            {
                dfe.Identificacao.tpNF = TipoNFe.tnSaida;
            }
            else
                dfe.Identificacao.tpNF = TipoNFe.tnEntrada;
            dfe.Identificacao.indIntermed = IndIntermed.iiSemIndicador; //intermediador/marketplace 0=Operação sem intermediador(em site ou plataforma própria) 1=Operação em site ou plataforma de terceiros(intermediadores	/marketplace)
            // The environment code comes from the model flag, while the homologation recipient
            // name further down depends on NFe.Config.Ambiente instead, so the two settings should
            // agree.
            dfe.Identificacao.tpAmb = model.Homologacao ? TipoAmbiente.taHomologacao : TipoAmbiente.taProducao;

            #region Emitente

            // The CRT obtained here decides whether the ICMS base and value totals are copied from
            // the model in the totals block.
            dfe.Emitente.CRT = Util.GetCRT(model.EmpresaRegime);
            // OnlyNumbers strips punctuation so only digits reach CNPJCPF and IE.
            dfe.Emitente.CNPJCPF = model.EmpresaCNPJ.OnlyNumbers();
            dfe.Emitente.IE = model.EmpresaIE.OnlyNumbers();
            dfe.Emitente.xNome = model.EmpresaRazaoSocial;
            dfe.Emitente.xFant = model.EmpresaNome;
            dfe.Emitente.Fone = model.EmpresaTelefone;
            dfe.Emitente.CEP = model.EmpresaCep;
            dfe.Emitente.xLgr = model.EmpresaLogradouro;

            // An empty or null street number is sent as "SN".
            if (!string.IsNullOrEmpty(model.EmpresaNumero))
                dfe.Emitente.nro = model.EmpresaNumero;
            else
                dfe.Emitente.nro = "SN";

            dfe.Emitente.xCpl = model.EmpresaComplemento;
            dfe.Emitente.xBairro = model.EmpresaBairro;
            dfe.Emitente.cMun = model.EmpresaMunicipioID;
            dfe.Emitente.xMun = model.EmpresaMunicipioNome;
            dfe.Emitente.UF = model.EmpresaUF;
            dfe.Emitente.cUF = model.EmpresaUFCodigo;
            // The municipality of the taxable event is taken to be the emitter's own municipality.
            dfe.Emitente.cMunFG = model.EmpresaMunicipioID;

            // The technical-responsible block is filled with fixed values only when the emitter is
            // in one of these six UFs. For any other UF, InfRespTec keeps its defaults.
            if (
                dfe.Emitente.UF == "MS" ||
                dfe.Emitente.UF == "SC" ||
                dfe.Emitente.UF == "RN" ||
                dfe.Emitente.UF == "PR" ||
                dfe.Emitente.UF == "PE" ||
                dfe.Emitente.UF == "AM"
            )
            {
                dfe.InfRespTec.CNPJ = "11222333000181";
                dfe.InfRespTec.xContato = "JOAO EXEMPLO";
                dfe.InfRespTec.email = "COMERCIAL@RESPTEC.EXAMPLE";
                dfe.InfRespTec.fone = "85900000000";
            }

            #endregion

            // Only a CRT.Normal emitter copies the model's ICMS base and value. For other regimes
            // these totals start from their defaults, and items with CSOSN 900 add to them in the
            // item loop.
            if (dfe.Emitente.CRT == CRT.Normal)
            {
                dfe.Total.vBC = model.ICMSBase;
                dfe.Total.vICMS = model.ICMSValor;
            }
            // This zero is replaced a few lines below by model.ICMSDesonerado.
            dfe.Total.vICMSDeson = decimal.Zero;
            dfe.Total.vBCST = model.ICMSSTBase;
            dfe.Total.vST = model.ICMSSTValor;
            // Only the product subtotal is rounded with RoundABNT. The other totals are copied
            // exactly as the model holds them.
            dfe.Total.vProd = model.SubTotal.RoundABNT();
            dfe.Total.vFrete = model.Frete;
            dfe.Total.vSeg = model.Seguro;
            dfe.Total.vDesc = model.Desconto;
            dfe.Total.vIPI = model.IPIValor;
            dfe.Total.vPIS = model.PISValor;
            dfe.Total.vCOFINS = model.COFINSValor;
            dfe.Total.vOutro = model.Acrescimo;
            dfe.Total.vNF = model.Total;
            dfe.Total.vFCP = model.ICMSFCPValor;
            dfe.Total.vICMSDeson = model.ICMSDesonerado;
            dfe.Total.vFCPUFDest = model.ValorICMSFCPUFDestino;
            dfe.Total.vICMSUFDest = model.ICMSPartilhaDestinatario;
            dfe.Total.vICMSUFRemet = model.ICMSPartilhaRemetente;
            // The integer from the model is cast straight to TipoDANFE, and an NFC-e configuration
            // replaces it with tiNFCe.
            dfe.Identificacao.tpImp = (TipoDANFE)model.TipoDANFE;
            // The emission type comes from the ACBr configuration, not from the model.
            dfe.Identificacao.tpEmis = NFe.Config.FormaEmissao;

            // The NFC-e defaults depend on NFe.Config.ModeloDF, so they apply whatever
            // model.Modelo said: final consumer, in person, and NFC-e printing.
            if (NFe.Config.ModeloDF == ModeloNFe.moNFCe)
            {
                dfe.Identificacao.mod = ModeloNFe.moNFCe;
                dfe.Identificacao.tpImp = TipoDANFE.tiNFCe;
                dfe.Identificacao.indFinal = ConsumidorFinal.cfConsumidorFinal;
                dfe.Identificacao.indPres = PresencaComprador.pcPresencial;
            }

            // Contingency data is filled when the configuration is offline or the model's Situacao
            // is 6. The model's justification and date are used when a justification is given;
            // otherwise a fixed text and the current local time are used.
            if (NFe.Config.FormaEmissao == TipoEmissao.teOffLine || model.Situacao == 6)
            {
                if (!string.IsNullOrEmpty(model.JustificativaContigencia))
                {
                    dfe.Identificacao.xJust = model.JustificativaContigencia;
                    dfe.Identificacao.dhCont = model.DataContigencia;
                }
                else
                {
                    dfe.Identificacao.xJust = "SEM ACESSO A INTERNET";
                    dfe.Identificacao.dhCont = DateTime.Now;
                }
            }
            dfe.Identificacao.verProc = model.VersaoAplicativo;

            // A positive Finalidade is cast directly to FinalidadeNFe, and zero or a negative
            // value falls back to fnNormal.
            if (model.Finalidade > 0)
                dfe.Identificacao.finNFe = (FinalidadeNFe)model.Finalidade;
            else
                dfe.Identificacao.finNFe = FinalidadeNFe.fnNormal;

            dfe.Identificacao.natOp = model.NaturezaOperacao;
            // nNF, Serie and dhEmi are written again with the same model values assigned earlier.
            dfe.Identificacao.nNF = Convert.ToInt32(model.Numero);
            dfe.Identificacao.Serie = model.Serie;
            // cNF is set only for a positive code, so zero leaves whatever default the library
            // object holds.
            if (Convert.ToInt32(model.CodigoNumericoNF) > 0)
                dfe.Identificacao.cNF = Convert.ToInt32(model.CodigoNumericoNF);
            dfe.Identificacao.dhEmi = model.DataEmissao;
            // The entry/exit date is left out when mod ended up as NFC-e.
            if (dfe.Identificacao.mod != ModeloNFe.moNFCe)
                dfe.Identificacao.dhSaiEnt = model.DataEntradaSaida;
            // These two helper results replace the tpNF and indPag chosen at the top of the
            // method.
            dfe.Identificacao.tpNF = Util.GetTipoNFe(model.Natureza);
            dfe.Identificacao.indPag = Util.GetIndicadorPagamento(model.IndicadorFormaPagamento);

            #region Destinatario

            // Initial contribuinte status. The recipient-type block further down may change it.
            dfe.Destinatario.indIEDest = IndicadorIE.NaoContribuinte;

            // The recipient document is copied as given, without OnlyNumbers, and SUFRAMA is set
            // only when a document exists.
            if (!string.IsNullOrEmpty(model.DestinatarioCNPJCPF))
            {
                dfe.Destinatario.CNPJCPF = model.DestinatarioCNPJCPF;

                if (!string.IsNullOrEmpty(model.DestinatarioSUFRAMA))
                    dfe.Destinatario.ISUF = model.DestinatarioSUFRAMA;
            }

            dfe.Destinatario.xNome = model.DestinatarioNome;

            // In homologation the name is always replaced by the fixed test text, even when the
            // model has no recipient name.
            if (NFe.Config.Ambiente == TipoAmbiente.taHomologacao)
            {
                dfe.Destinatario.xNome = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";

            }
            else
            {
                // In production a non-empty model name is written again; an empty or null one
                // stays as assigned above.
                if (!string.IsNullOrEmpty(model.DestinatarioNome))
                    dfe.Destinatario.xNome = model.DestinatarioNome;
            }


            dfe.Destinatario.Fone = model.DestinatarioTelefone;


            // The address is filled only for a non-default customer who has a CEP. Otherwise
            // Destinatario.UF stays unset, which steers both the IE rules and the idDest test
            // below.
            if (!model.VendaComClientePadrao)
            {
                if (!string.IsNullOrEmpty(model.DestinatarioEnderecoCEP))
                {
                    dfe.Destinatario.CEP = model.DestinatarioEnderecoCEP.OnlyNumbers();
                    dfe.Destinatario.xLgr = model.DestinatarioEnderecoLogradouro;

                    if (!string.IsNullOrEmpty(model.DestinatarioEnderecoNumero))
                        dfe.Destinatario.nro = model.DestinatarioEnderecoNumero;
                    else
                        dfe.Destinatario.nro = "SN";

                    // RetornaTamanhoCampo limits the complement to 60 characters.
                    dfe.Destinatario.xCpl = Util.RetornaTamanhoCampo(model.DestinatarioEnderecoComplemento, 60);

                    if (!string.IsNullOrEmpty(model.DestinatarioEnderecoBairro))
                        dfe.Destinatario.xBairro = model.DestinatarioEnderecoBairro;
                    else
                        dfe.Destinatario.xBairro = "S BAIRRO";

                    // The municipality code is converted to int here, while the emitter's code is
                    // assigned without conversion.
                    dfe.Destinatario.cMun = Convert.ToInt32(model.DestinatarioEnderecoMunicipioCodigo);
                    dfe.Destinatario.xMun = model.DestinatarioEnderecoMunicipio;
                    dfe.Destinatario.UF = model.DestinatarioEnderecoUF;

                    // For NFC-e the same recipient address, with the recipient's name, is also
                    // copied into the delivery block.
                    if (NFe.Config.ModeloDF == ModeloNFe.moNFCe)
                    {
                        dfe.Entrega.CEP = model.DestinatarioEnderecoCEP.OnlyNumbers();
                        dfe.Entrega.xNome = model.DestinatarioNome;
                        dfe.Entrega.xLgr = model.DestinatarioEnderecoLogradouro;

                        if (!string.IsNullOrEmpty(model.DestinatarioEnderecoNumero))
                            dfe.Entrega.nro = model.DestinatarioEnderecoNumero;
                        else
                            dfe.Entrega.nro = "SN";

                        dfe.Entrega.xCpl = Util.RetornaTamanhoCampo(model.DestinatarioEnderecoComplemento, 60);

                        if (!string.IsNullOrEmpty(model.DestinatarioEnderecoBairro))
                            dfe.Entrega.xBairro = model.DestinatarioEnderecoBairro;
                        else
                            dfe.Entrega.xBairro = "S BAIRRO";

                        dfe.Entrega.cMun = Convert.ToInt32(model.DestinatarioEnderecoMunicipioCodigo);
                        dfe.Entrega.xMun = model.DestinatarioEnderecoMunicipio;
                        dfe.Entrega.UF = model.DestinatarioEnderecoUF;
                    }
                }
            }

            // Recipient type 1 is always treated as a non-contributor final consumer. Other types
            // are classified by IE presence and then by UF.
            if (model.DestinatarioTipo == 1)
            {
                dfe.Destinatario.indIEDest = IndicadorIE.NaoContribuinte;
                dfe.Identificacao.indFinal = ConsumidorFinal.cfConsumidorFinal;
            }
            else
            {
                // A non-empty IE makes the recipient a contributor, and the IE is copied as given.
                if (!string.IsNullOrEmpty(model.DestinatarioIE))
                {
                    dfe.Destinatario.indIEDest = IndicadorIE.Contribuinte;
                    dfe.Destinatario.IE = model.DestinatarioIE;
                }
                else if (
                    dfe.Destinatario.UF == "AM" ||
                    dfe.Destinatario.UF == "BA" ||
                    dfe.Destinatario.UF == "GO" ||
                    dfe.Destinatario.UF == "MG" ||
                    dfe.Destinatario.UF == "MS" ||
                    dfe.Destinatario.UF == "MT" ||
                    dfe.Destinatario.UF == "PE" ||
                    dfe.Destinatario.UF == "RN" ||
                    dfe.Destinatario.UF == "SE" ||
                    dfe.Destinatario.UF == "SP"
                )
                {
                    dfe.Destinatario.indIEDest = IndicadorIE.NaoContribuinte;
                    dfe.Identificacao.indFinal = ConsumidorFinal.cfConsumidorFinal;
                }
                else if (dfe.Destinatario.UF == "CE")
                {
                    dfe.Identificacao.indFinal = ConsumidorFinal.cfConsumidorFinal;
                }
                else if (dfe.Emitente.UF == "AM" && string.IsNullOrEmpty(dfe.Destinatario.UF))
                {
                    dfe.Destinatario.indIEDest = IndicadorIE.NaoContribuinte;
                    dfe.Identificacao.indFinal = ConsumidorFinal.cfConsumidorFinal;
                }
                else
                {
                    // Every remaining recipient without an IE is marked Isento.
                    dfe.Destinatario.indIEDest = IndicadorIE.Isento;
                }
            }

            // The operation is internal when both UFs match, when the recipient name is the empty
            // string, or when the configuration is NFC-e; otherwise it is interstate. Without an
            // address, Destinatario.UF is unset and so differs from the emitter's UF.
            if (dfe.Emitente.UF == dfe.Destinatario.UF || dfe.Destinatario.xNome == "" || NFe.Config.ModeloDF == ModeloNFe.moNFCe)
            {
                dfe.Identificacao.idDest = DestinoOperacao.doInterna;
            }
            else
            {
                dfe.Identificacao.idDest = DestinoOperacao.doInterestadual;
            }
            #endregion

            // BA emitters get one fixed CNPJ added to AutXML before the model's own entries.
            if (dfe.Emitente.UF == "BA")
            {
                var xml = new AutXML();
                xml.CNPJCPF = "13937073000156";
                dfe.AutXML.Add(xml);
            }

            // Each model entry is appended as it is, with no check for duplicates or for the BA
            // entry.
            foreach (var doc in model.AutorizacaoDownload)
            {
                var xml = new AutXML();
                xml.CNPJCPF = doc.CNPJCPF;
                dfe.AutXML.Add(xml);
            }

            #region DocumentosReferenciados

            // Referenced documents are written only when the ACBr configuration is NF-e, so NFC-e
            // ignores model.DocumentosReferenciados.
            if (NFe.Config.ModeloDF == ModeloNFe.moNFe)
            {
                foreach (var item in model.DocumentosReferenciados)
                {
                    NFRef referenciar = new NFRef();
                    // With a key, Operacao picks the reference type: 1 or 6 gives RefNFe, 2
                    // RefCTe, 3 RefECF, 4 RefNF, and 5 gives RefNFe with mod "59". Any other value
                    // leaves Tipo at its default, but the key is still stored.
                    if (!string.IsNullOrEmpty(item.Chave))
                    {
                        if (item.Operacao == 1)
                            referenciar.Tipo = TipoRef.RefNFe;
                        else if (item.Operacao == 2)
                            referenciar.Tipo = TipoRef.RefCTe;
                        else if (item.Operacao == 3)
                            referenciar.Tipo = TipoRef.RefECF;
                        else if (item.Operacao == 4)
                            referenciar.Tipo = TipoRef.RefNF;
                        else if (item.Operacao == 5)
                        {
                            referenciar.Tipo = TipoRef.RefNFe;
                            referenciar.mod = "59";
                        }
                        else if (item.Operacao == 6)
                            referenciar.Tipo = TipoRef.RefNFe;

                        // The key is stored in refNFe whichever reference type was chosen.
                        referenciar.refNFe = item.Chave;

                    }
                    else if (item.Numero > 0)
                    {
                        referenciar.cUF = item.CodigoUF;
                        referenciar.AAMM = item.AAMM;
                        referenciar.CNPJ = item.CNPJ;
                        referenciar.mod = item.Modelo;
                        referenciar.Serie = item.Serie;
                        referenciar.nNF = item.Numero.ToString();
                    }
                    else if (item.NumeroCOO > 0)
                    {
                        referenciar.ModECF = item.Modelo;
                        referenciar.nECF = item.ECF;
                        referenciar.nCOO = item.NumeroCOO.ToString();
                    }
                    dfe.Identificacao.NFref.Add(referenciar);
                }
            }

            #endregion

            dfe.DadosAdicionais.infCpl = model.InformacoesComplementares;
            dfe.DadosAdicionais.infAdFisco = model.InformacoesAdicionaisFisco;

            // A tax-transparency line is added when any of the split amounts or the total is
            // positive.
            if ((model.ImpostoNacionalFederal > decimal.Zero
                 || model.ImpostoImportadosFederal > decimal.Zero
                 || model.ImpostoEstadual > decimal.Zero
                 || model.ImpostoMunicipal > decimal.Zero)
                || model.ImpostoTotal > decimal.Zero)
            {
                // The message shows only ImpostoNacionalFederal and ImpostoEstadual, formatted
                // with the current culture's decimal formatting.
                var msgADproximadaTributo =
                    $" Trib. Aprox. R$ {model.ImpostoNacionalFederal}, Federal e {model.ImpostoEstadual} Estadual. Fonte: IBPT. ";
                // The message replaces an empty infCpl or is appended after the configured line
                // break.
                if (string.IsNullOrEmpty(dfe.DadosAdicionais.infCpl))
                    dfe.DadosAdicionais.infCpl = msgADproximadaTributo;
                else
                    dfe.DadosAdicionais.infCpl +=
                        NFe.Config.QuebradeLinha + msgADproximadaTributo;
            }

            // Every "\n" in infCpl becomes ";", including one brought in by QuebradeLinha if that
            // setting is a newline.
            if (!string.IsNullOrEmpty(dfe.DadosAdicionais.infCpl))
                dfe.DadosAdicionais.infCpl = dfe.DadosAdicionais.infCpl.Replace("\n", ";");

            // NFC-e is always sent without freight. NF-e casts the model's freight code directly
            // to ModalidadeFrete.
            if (NFe.Config.ModeloDF == ModeloNFe.moNFCe)
            {
                dfe.Transportador.modFrete = ModalidadeFrete.frSemFrete;
            }
            else
            {
                dfe.Transportador.modFrete = (ModalidadeFrete)model.TransportadorFretePorConta;

                // Carrier identity, plate and trailers are copied only when there is some freight
                // modality.
                if (dfe.Transportador.modFrete != ModalidadeFrete.frSemFrete)
                {
                    dfe.Transportador.CNPJCPF = model.TransportadorCPFCNPJ;
                    dfe.Transportador.xNome = model.TransportadorNome;
                    dfe.Transportador.IE = model.TransportadorIE;
                    dfe.Transportador.xEnder = model.TransportadorLogradouro;
                    dfe.Transportador.xMun = model.TransportadorMunicipioNome;
                    dfe.Transportador.UF = model.TransportadorUF;

                    // Se existir placa, vai ser uma venda através de Transportadora
                    if (!string.IsNullOrEmpty(model.TransportadorPlaca))
                    {
                        dfe.Transportador.Placa = model.TransportadorPlaca;
                        dfe.Transportador.UFPlaca = model.TransportadorVeiculoUF;
                    }

                    foreach (var transporteReboque in model.TransporteReboques)
                    {
                        var reboque = new ReboqueNFe();
                        reboque.placa = transporteReboque.Placa;
                        reboque.UF = transporteReboque.UF;
                        reboque.RNTC = transporteReboque.RNTC;
                        dfe.Transportador.Reboque.Add(reboque);
                    }
                }

                // Volumes are added for every NF-e, even when modFrete is frSemFrete.
                foreach (var trasnporteVolume in model.TransporteVolumes)
                {
                    var volume = new VolumeNFe();
                    volume.qVol = trasnporteVolume.Quantidade;
                    volume.esp = trasnporteVolume.Especie;
                    volume.Marca = trasnporteVolume.Marca;
                    volume.nVol = trasnporteVolume.Numeracao;
                    volume.pesoL = trasnporteVolume.PesoLiquido;
                    volume.pesoB = trasnporteVolume.PesoBruto;
                    dfe.Volumes.Add(volume);
                }
            }

            #region Itens

            // One ProdutoNFe is built per model item, in the model's order, with nItem taken from
            // item.Sequencia.
            foreach (var item in model.Itens)
            {
                var produto = new ProdutoNFe();

                // The order item number is copied only together with a non-empty order number.
                if (!string.IsNullOrEmpty(item.PedidoCompra))
                {
                    produto.xPed = item.PedidoCompra;
                    produto.nItemPed = item.PedidoCompraItem;
                }

                produto.CFOP = item.CFOP;
                produto.cProd = item.Codigo;
                produto.nItem = item.Sequencia;
                // An empty or null barcode is sent as "SEM GTIN". The taxable EAN, unit, quantity
                // and unit price mirror the commercial ones.
                if (string.IsNullOrEmpty(item.CodigoBarras))
                {
                    produto.cEAN = "SEM GTIN";
                }
                else
                {
                    produto.cEAN = item.CodigoBarras;
                }
                produto.cEANTrib = produto.cEAN;
                produto.xProd = item.Nome;
                // NCM is left-padded with zeros to 8 characters: "1234567" becomes "01234567", and
                // longer values are unchanged. A null NCM throws NullReferenceException.
                produto.NCM = item.NCM.PadLeft(8, '0');
                produto.CEST = item.CEST;
                produto.uCom = item.Medida;
                produto.uTrib = item.Medida;
                produto.qCom = item.Quantidade;
                produto.qTrib = produto.qCom;
                produto.vUnCom = item.Valor;
                produto.vDesc = item.Desconto;
                produto.vFrete = item.Frete;
                produto.vSeg = item.Seguro;
                produto.vOutro = item.Acrescimo;
                produto.vProd = item.SubTotal;
                produto.vUnTrib = item.Valor;
                produto.indTot = IndicadorTotal.ValorDoItemCompoeTotalNF;
                produto.indEscala = IndEscala.Relevante;

                // Only the first ICMS entry of an item is used, and any later ICMS entries are
                // ignored. The same holds for PIS, COFINS and IPI below.
                var icms = item.Impostos.FirstOrDefault(f => f.Tipo == 1); // ICMS
                if (icms != null)
                {
                    #region Partilha ICMS

                    // The interstate sharing group is filled only when the destination base or the
                    // sender's share is positive.
                    if (item.BaseCalculoUFDestinatario > 0 || item.ValorICMSUFRemetente > 0)
                    {
                        produto.ICMSUFDEST.vBCUFDest = item.BaseCalculoUFDestinatario;
                        produto.ICMSUFDEST.vBCFCPUFDest = item.BaseICMSFCPUFDestino;
                        produto.ICMSUFDEST.vFCPUFDest = item.ValorICMSFCPUFDestino;
                        produto.ICMSUFDEST.vICMSUFRemet = item.ValorICMSUFRemetente;
                        produto.ICMSUFDEST.vICMSUFDest = item.ValorICMSUFDestinatario;
                        produto.ICMSUFDEST.pICMSInterPart = item.PercProvisorio;
                        produto.ICMSUFDEST.pICMSInter = item.AliquotaInterestadual;
                        produto.ICMSUFDEST.pICMSUFDest = item.AliquotaIntUFDestinatario;
                        produto.ICMSUFDEST.pFCPUFDest = item.PercFCPUFDestino;
                    }

                    #endregion

                    // Origem goes through Convert.ToByte before the enum cast.
                    produto.ICMS.orig = (OrigemMercadoria)Convert.ToByte(icms.Origem);

                    // EmpresaRegime 2 uses CSOSN codes, and every other regime uses CST codes.
                    if (model.EmpresaRegime == 2)
                    {
                        produto.ICMS.CSOSN = icms.CST.StrToCsosn();

                        // Without an exemption reason, the Simples credit rate and value come from
                        // the ICMS rate and value. With a reason, that value is reported as
                        // desonerated ICMS instead.
                        if (icms.MotivoDesoneracaoICMS == 0)
                        {
                            produto.ICMS.pCredSN = icms.Aliquota;
                            produto.ICMS.vCredICMSSN = icms.Valor;

                            // CSOSN 900 also carries its own ICMS and adds it to the note totals.
                            // For example, two such items with bases 100 and 50 raise Total.vBC by
                            // 150.
                            if (produto.ICMS.CSOSN == CSOSNIcms.csosn900)
                            {
                                produto.ICMS.pICMS = icms.Aliquota;
                                produto.ICMS.vBC = icms.BaseCalculoValor;
                                produto.ICMS.vICMS = icms.Valor;
                                dfe.Total.vBC += produto.ICMS.vBC.Value;
                                dfe.Total.vICMS += produto.ICMS.vICMS.Value;
                            }

                            // CSOSN 500 gets its retained-ST fields explicitly zeroed.
                            if (produto.ICMS.CSOSN == CSOSNIcms.csosn500)
                            {
                                produto.ICMS.vBCSTRet = decimal.Zero;
                                produto.ICMS.pST = decimal.Zero;
                                produto.ICMS.vICMSSubstituto = decimal.Zero;
                                produto.ICMS.vICMSSTRet = decimal.Zero;
                            }
                        }
                        else
                        {
                            produto.ICMS.motDesICMS = icms.MotivoDesoneracaoICMS.byteToMotivoDesoneracaoICMS();
                            produto.ICMS.vICMSDeson = icms.Valor;
                        }

                        // ST and FCP fields are copied for every ICMS entry in this regime,
                        // whether or not the item's code uses them.
                        produto.ICMS.modBCST = (DeterminacaoBaseIcmsST)icms.STModalidade;
                        produto.ICMS.pICMSST = icms.STAliquota;
                        produto.ICMS.vBCST = icms.STBaseCalculo;
                        produto.ICMS.vICMSST = icms.STValor;
                        produto.ICMS.pRedBCST = icms.STReducaoBase;
                        produto.ICMS.vBCFCP = icms.ICMSFCPBase;
                        produto.ICMS.pFCP = icms.ICMSFCPAliquota;
                        produto.ICMS.vFCP = icms.ICMSFCPValor;
                    }
                    else
                    {
                        // For the normal regime, ICMS base and value are filled only when there is
                        // no exemption reason; otherwise the value becomes vICMSDeson.
                        produto.ICMS.CST = icms.CST.StrToCstIcms();

                        if (icms.MotivoDesoneracaoICMS == 0)
                        {
                            produto.ICMS.pICMS = icms.Aliquota;
                            produto.ICMS.vBC = icms.BaseCalculoValor;
                            produto.ICMS.vICMS = icms.Valor;
                        }
                        else
                        {
                            produto.ICMS.motDesICMS = icms.MotivoDesoneracaoICMS.byteToMotivoDesoneracaoICMS();
                            produto.ICMS.vICMSDeson = icms.Valor;
                        }
                        produto.ICMS.modBC = (DeterminacaoBaseIcms)icms.Modalidade;
                        produto.ICMS.pRedBC = icms.ReducaoBase;
                        produto.ICMS.modBCST = (DeterminacaoBaseIcmsST)icms.STModalidade;
                        produto.ICMS.pICMSST = icms.STAliquota;
                        produto.ICMS.vBCST = icms.STBaseCalculo;
                        produto.ICMS.vICMSST = icms.STValor;
                        produto.ICMS.pRedBCST = icms.STReducaoBase;
                        produto.ICMS.vBCFCP = icms.ICMSFCPBase;
                        produto.ICMS.pFCP = icms.ICMSFCPAliquota;
                        produto.ICMS.vFCP = icms.ICMSFCPValor;
                    }
                }

                var pis = item.Impostos.FirstOrDefault(f => f.Tipo == 3); // PIS
                if (pis != null)
                {
                    produto.PIS.CST = pis.CST.StrToCstPis();
                    produto.PIS.pPIS = pis.Aliquota;
                    produto.PIS.vBC = pis.BaseCalculoValor;
                    produto.PIS.vPIS = pis.Valor;
                }

                var cofins = item.Impostos.FirstOrDefault(f => f.Tipo == 4); // COFINS
                if (cofins != null)
                {
                    produto.COFINS.CST = cofins.CST.StrToCstCofins();
                    produto.COFINS.pCOFINS = cofins.Aliquota;
                    produto.COFINS.vBC = cofins.BaseCalculoValor;
                    produto.COFINS.vCOFINS = cofins.Valor;
                }

                var ipi = item.Impostos.FirstOrDefault(f => f.Tipo == 2); // IPI
                if (ipi != null)
                {
                    produto.IPI.CST = ipi.CST.StrToCstIpi();
                    produto.IPI.pIPI = ipi.Aliquota;
                    produto.IPI.vBC = ipi.BaseCalculoValor;
                    produto.IPI.vIPI = ipi.Valor;
                    // qSelo is always zero, and the framing code and class come from the IPI
                    // entry.
                    produto.IPI.qSelo = 0;
                    produto.IPI.cEnq = ipi.CodigoEnquadramento;
                    produto.IPI.clEnq = ipi.ClasseEnquadramento;
                }

                dfe.Produtos.Add(produto);
            }

            #endregion

            // A note with fnAjuste gets a "sem pagamento" entry first, before any payments from
            // the model.
            if (dfe.Identificacao.finNFe == FinalidadeNFe.fnAjuste)
            {
                var pagAux = new PagamentoNFe();
                pagAux.tPag = FormaPagamento.fpSemPagamento;
                dfe.Pagamentos.Add(pagAux);
            }

            // Invoice and installment data exist only for an NF-e configuration.
            if (NFe.Config.ModeloDF == ModeloNFe.moNFe)
            {
                // Every non-cash payment (Tipo other than 0) counts toward the invoice. nFat is
                // the first such payment's Codigo, and the amounts are sums over all of them.
                var faturas = model.Pagamentos.Where(x => x.Tipo != 0).ToList();

                if (faturas != null && faturas.Count > 0)
                {
                    dfe.Fatura.nFat = faturas.FirstOrDefault(x => x.Tipo != 0).Codigo;
                    dfe.Fatura.vOrig = faturas.Sum(x => x.ValorBruto);
                    dfe.Fatura.vDesc = faturas.Sum(x => x.Desconto);
                    dfe.Fatura.vLiq = faturas.Sum(x => x.Valor);
                }

                // Installments are numbered across all payments, not per payment. Payment A with
                // two installments and payment B with one give "001", "002", "003".
                int parcelaID = 0;
                foreach (var item in model.Pagamentos)
                    foreach (var parcelas in item.Parcelas)
                    {
                        parcelaID++;
                        DuplicataNFe duplicatasViewModel = new DuplicataNFe();
                        duplicatasViewModel.nDup = parcelaID.ToString().PadLeft(3, '0');
                        duplicatasViewModel.dVenc = parcelas.Vencimento;
                        duplicatasViewModel.vDup = parcelas.Valor;
                        dfe.Duplicatas.Add(duplicatasViewModel);
                    }

                // Without any payments, indPag becomes ipNenhum and one "sem pagamento" entry is
                // added.
                if (!model.Pagamentos.Any())
                {
                    dfe.Identificacao.indPag = IndicadorPagamento.ipNenhum;
                    var pagAux = new PagamentoNFe();
                    pagAux.tPag = FormaPagamento.fpSemPagamento;
                    dfe.Pagamentos.Add(pagAux);
                }
            }

            // Runs for both models. Because each type updates Identificacao.indPag, the last
            // matching payment decides it: cash then cheque ends as ipPrazo.
            foreach (var item in model.Pagamentos)
            {
                var pagamentoNFeNFCe = new PagamentoNFe();
                pagamentoNFeNFCe.tpIntegra = TpIntegra.tiPagNaoIntegrado;
                pagamentoNFeNFCe.vPag = item.Valor;

                // Cash sets the note to à vista and carries the model's change when positive.
                if (item.Tipo == 0) // Dinheiro
                {
                    dfe.Identificacao.indPag = IndicadorPagamento.ipVista;
                    pagamentoNFeNFCe.indPag = IndicadorPagamento.ipVista;
                    pagamentoNFeNFCe.tPag = FormaPagamento.fpDinheiro;

                    if (model.Troco > decimal.Zero)
                        pagamentoNFeNFCe.vTroco = model.Troco;
                }
                else if (item.Tipo == 1)
                {
                    // Card Operacao 1 is credit and any other value is debit. Only NFC-e records
                    // the acquirer CNPJ, authorization and brand and switches indPag to prazo.
                    if (item.Operacao == 1)
                        pagamentoNFeNFCe.tPag = FormaPagamento.fpCartaoCredito;
                    else
                        pagamentoNFeNFCe.tPag = FormaPagamento.fpCartaoDebito;

                    if (NFe.Config.ModeloDF == ModeloNFe.moNFCe)
                    {
                        dfe.Identificacao.indPag = IndicadorPagamento.ipPrazo;
                        pagamentoNFeNFCe.indPag = IndicadorPagamento.ipPrazo;

                        pagamentoNFeNFCe.CNPJ = item.CNPJ;
                        pagamentoNFeNFCe.cAut = item.Autorizacao;
                        pagamentoNFeNFCe.tBand = (BandeiraCartao)item.Bandeira;
                    }
                }
                else if (item.Tipo == 2)
                {
                    dfe.Identificacao.indPag = IndicadorPagamento.ipPrazo;
                    pagamentoNFeNFCe.indPag = IndicadorPagamento.ipPrazo;
                    pagamentoNFeNFCe.tPag = FormaPagamento.fpCheque;
                }
                else if (item.Tipo == 3)
                {
                    dfe.Identificacao.indPag = IndicadorPagamento.ipPrazo;
                    pagamentoNFeNFCe.indPag = IndicadorPagamento.ipPrazo;
                    pagamentoNFeNFCe.tPag = FormaPagamento.fpTicketRefeicao;
                }
                else if (item.Tipo == 4)
                {
                    // Types 4 and 5 are treated the same: "outro" with the model's description as
                    // the text.
                    dfe.Identificacao.indPag = IndicadorPagamento.ipPrazo;
                    pagamentoNFeNFCe.xPag = item.Descricao;
                    pagamentoNFeNFCe.tPag = FormaPagamento.fpOutro;
                }
                else if (item.Tipo == 5)
                {
                    dfe.Identificacao.indPag = IndicadorPagamento.ipPrazo;
                    pagamentoNFeNFCe.xPag = item.Descricao;
                    pagamentoNFeNFCe.tPag = FormaPagamento.fpOutro;
                }
                else if (item.Tipo == 7)
                {
                    // Type 7 is store credit, and it sets the note's indPag to ipOutras.
                    dfe.Identificacao.indPag = IndicadorPagamento.ipOutras;
                    pagamentoNFeNFCe.tPag = FormaPagamento.fpCreditoLoja;
                }
                else
                {
                    // Any other type, such as 6, becomes fpOutro and leaves the note's indPag
                    // unchanged.
                    pagamentoNFeNFCe.tPag = FormaPagamento.fpOutro;
                }

                // For NF-e, each cash entry's paid amount includes the change, so 90 paid with 10
                // change gives vPag 100 and vTroco 10. NFC-e keeps vPag at the model value.
                if (!(NFe.Config.ModeloDF == ModeloNFe.moNFCe))
                {
                    if (item.Tipo == 0 && model.Troco > decimal.Zero)
                        pagamentoNFeNFCe.vPag = item.Valor + model.Troco;
                    else
                        pagamentoNFeNFCe.vPag = item.Valor;
                }

                dfe.Pagamentos.Add(pagamentoNFeNFCe);
            }

            return dfe;
        }

        /// <summary>
        /// Converts to cfe.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>CupomFiscal.</returns>
        public CupomFiscal ToCFe(DFeViewModel model)
        {
            // Builds the SAT cupom from the same model, without any ACBr configuration. Text
            // fields are cut to the lengths used below.
            var cfe = new CupomFiscal();
            cfe.Identificacao.numeroCaixa = model.CaixaNumero;
            // The layout version comes from the model.
            cfe.InfCFe.versao = model.SATVersao;

            cfe.Emitente.CNPJ = model.EmpresaCNPJ.OnlyNumbers();
            cfe.Emitente.IE = model.EmpresaIE.OnlyNumbers();
            cfe.Emitente.IM = model.EmpresaIM.OnlyNumbers();

            if (!string.IsNullOrEmpty(model.DestinatarioCNPJCPF))
                cfe.Destinatario.CNPJCPF = model.DestinatarioCNPJCPF;

            // Names longer than 60 characters are cut to their first 60.
            if (!string.IsNullOrEmpty(model.DestinatarioNome))
            {
                if (model.DestinatarioNome.Length > 60)
                    cfe.Destinatario.xNome = model.DestinatarioNome.Substring(0, 60);
                else
                    cfe.Destinatario.xNome = model.DestinatarioNome;
            }

            // The delivery address is written only when street, district, city and UF are all
            // present. Otherwise Entrega stays untouched.
            if (!string.IsNullOrEmpty(model.DestinatarioEnderecoLogradouro) && !string.IsNullOrEmpty(model.DestinatarioEnderecoBairro) && !string.IsNullOrEmpty(model.DestinatarioEnderecoMunicipio) && !string.IsNullOrEmpty(model.DestinatarioEnderecoUF))
            {
                if (model.DestinatarioEnderecoLogradouro.Length > 60)
                    cfe.Entrega.xLgr = model.DestinatarioEnderecoLogradouro.Substring(0, 60);
                else
                    cfe.Entrega.xLgr = model.DestinatarioEnderecoLogradouro;

                if (string.IsNullOrEmpty(model.DestinatarioEnderecoNumero))
                    cfe.Entrega.nro = "SN";
                else
                    cfe.Entrega.nro = model.DestinatarioEnderecoNumero;

                // The complement is cut to 60 characters only when longer; a null or empty value
                // is copied as is.
                if (!string.IsNullOrEmpty(model.DestinatarioEnderecoComplemento) && model.DestinatarioEnderecoComplemento.Length > 60)
                    cfe.Entrega.xCpl = model.DestinatarioEnderecoComplemento.Substring(0, 60);
                else
                    cfe.Entrega.xCpl = model.DestinatarioEnderecoComplemento;

                if (model.DestinatarioEnderecoBairro.Length > 60)
                    cfe.Entrega.xBairro = model.DestinatarioEnderecoBairro.Substring(0, 60);
                else
                    cfe.Entrega.xBairro = model.DestinatarioEnderecoBairro;

                if (model.DestinatarioEnderecoMunicipio.Length > 60)
                    cfe.Entrega.xMun = model.DestinatarioEnderecoMunicipio.Substring(0, 60);
                else
                    cfe.Entrega.xMun = model.DestinatarioEnderecoMunicipio;

                cfe.Entrega.UF = model.DestinatarioEnderecoUF;
            }

            foreach (var it in model.Itens)
            {
                // Product names are cut to 120 characters, so a null name throws
                // NullReferenceException here.
                var xProd = it.Nome;
                if (it.Nome.Length > 120)
                    xProd = it.Nome.Substring(0, 120);

                // Unlike the NF-e path, the barcode is copied raw with no "SEM GTIN" fallback.
                // vOutro combines surcharge, freight and insurance: 2 + 5 + 1 gives 8.
                var produtos = new ProdutoSat
                {
                    cProd = it.Codigo,
                    xProd = xProd,
                    qCom = it.Quantidade,
                    vUnCom = it.Valor,
                    cEAN = it.CodigoBarras,
                    uCom = it.Medida,
                    NCM = it.NCM,
                    CFOP = it.CFOP,
                    Combustivel = false,
                    indRegra = IndRegra.Truncamento,
                    vDesc = it.Desconto,
                    vOutro = it.Acrescimo + it.Frete + it.Seguro,
                    vItem12741 = it.ImpostoTotal
                };

                // For SAT only origin, CST or CSOSN, value and rate of the first ICMS entry are
                // copied.
                var icms = it.Impostos.FirstOrDefault(f => f.Tipo == 1); // ICMS
                if (icms != null)
                {
                    produtos.ICMS.orig = (OrigemMercadoria)Convert.ToByte(icms.Origem);

                    if (model.EmpresaRegime == 2)
                    {
                        produtos.ICMS.CSOSN = icms.CST.StrToCsosn();
                    }
                    else
                    {
                        produtos.ICMS.CST = icms.CST.StrToCstIcms();
                    }

                    produtos.ICMS.vICMS = icms.Valor;
                    produtos.ICMS.pICMS = icms.Aliquota;
                }

                var pis = it.Impostos.FirstOrDefault(f => f.Tipo == 3); // PIS
                if (pis != null)
                {
                    produtos.PIS.CST = pis.CST.StrToCstPis();
                    // PIS and COFINS rates are divided by 100, so 1.65 becomes 0.0165, while ICMS
                    // keeps the rate as stored.
                    produtos.PIS.pPIS = pis.Aliquota / 100;
                    produtos.PIS.vPIS = pis.Valor;
                    produtos.PIS.vBC = pis.BaseCalculoValor;
                }

                var cofins = it.Impostos.FirstOrDefault(f => f.Tipo == 4); // COFINS
                if (cofins != null)
                {
                    produtos.COFINS.CST = cofins.CST.StrToCstCofins();
                    produtos.COFINS.pCOFINS = cofins.Aliquota / 100;
                    produtos.COFINS.vCOFINS = cofins.Valor;
                    produtos.COFINS.vBC = cofins.BaseCalculoValor;
                }

                cfe.Produtos.Add(produtos);
            }

            // Sum of the per-item tax estimates, rounded with RoundABNT.
            cfe.Total.vCFeLei12741 = cfe.Produtos.Sum(x => x.vItem12741).RoundABNT();

            foreach (var pa in model.Pagamentos) // Loop para adicionar todas as formas de pagamento
            {
                var pagamentos = new PagamentoSat();

                // Cash, card and cheque are mapped explicitly, and every other type, including 3
                // to 7, becomes CodigoMP.Outros.
                if (pa.Tipo == 0) // Dinheiro
                {
                    pagamentos.cMP = CodigoMP.Dinheiro;
                }
                else if (pa.Tipo == 1)
                {
                    if (pa.Operacao == 1)
                        pagamentos.cMP = CodigoMP.CartaoCredito;
                    else
                        pagamentos.cMP = CodigoMP.CartaoDebito;

                    // The administrator code is sent only when it parses to a positive integer; an
                    // empty or non-numeric value leaves cAdmC unset.
                    int codAdmin = 0;
                    int.TryParse(pa.CodigoAdminstradora, out codAdmin);
                    if (codAdmin > 0)
                        pagamentos.cAdmC = codAdmin;
                }
                else if (pa.Tipo == 2)
                {
                    pagamentos.cMP = CodigoMP.Cheque;
                }
                else
                {
                    pagamentos.cMP = CodigoMP.Outros;
                }

                pagamentos.vMP = pa.Valor;
                cfe.Pagamentos.Add(pagamentos);
            }

            // This assignment replaces the item sum computed above, so the cupom carries the
            // model's ImpostoTotalImpostos.
            cfe.Total.vCFeLei12741 = model.ImpostoTotalImpostos;
            cfe.Total.vTroco = model.Troco;

            // The complementary text is copied raw, without the tax message or the newline
            // replacement used for NF-e.
            cfe.DadosAdicionais.infCpl = model.InformacoesComplementares;

            return cfe;
        }
    }
}
