/*
 * Turns a received electronic invoice (NF-e) into a purchase preview for the caller. It finds or
 * registers the issuing supplier, then matches each invoice line to a catalogue item, measure, NCM
 * and inbound CFOP, and copies its values and taxes. It then maps the payment groups and rebuilds
 * the invoice totals from the processed lines. Supplier registration runs before the database
 * transaction opens; the remaining work runs inside one transaction, which is committed only after
 * the whole preview is built and is rolled back on any exception. Measures created during the
 * import are pushed to the cash terminals after the commit, and the method returns an anonymous
 * object laid out for the screen.
 */
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Classes.Informacoes.Total;
using ViewModel = ViewModels.Cadastro;
using Models.dbo;
using Models.Fiscal;
using Models.Seguranca;
using Models.Movimentacao;
using Repository.dbo;
using Repository.Configuracao;
using Repository.Financeiro;
using Repository.Fiscal;
using Repository.Sped;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Repository.Movimentacao
{
    public partial class MovimentoRepository : GenericRepository<Models.Movimentacao.Movimento>
    {
        /// <summary>
        /// nfe.emit, nfe.ide, nfe.det and nfe.total are dereferenced without null checks, so the
        /// invoice must carry them. operacao supplies the optional surcharge percentage and the
        /// context for the tax formula, and usuario supplies the company and establishment that
        /// scope every lookup. Any exception inside the transaction is rethrown as a plain
        /// Exception whose message is built from the original error.
        /// </summary>
        public object ImportarXml(infNFe nfe, Operacao operacao, Usuario usuario)
        {
            // pessoaCriado records whether the supplier was built from the invoice instead of
            // found, so that only a new supplier is saved below.
            PessoaRepository pessoaRep = new PessoaRepository(this.context);
            var pessoaCriado = false;
            var fornecedor = new Pessoa();
            // The CNPJ takes priority: when it is present, the supplier is searched by CNPJ within
            // the user's company. When it is empty, the CPF is used instead. In both cases a miss
            // builds a new Pessoa from the emitter block and marks it for saving.
            if (!(string.IsNullOrEmpty(nfe.emit.CNPJ)))
            {
                fornecedor = pessoaRep.ObterPorCnpj(nfe.emit.CNPJ, usuario.EmpresaID);
                if (fornecedor == null)
                {
                    fornecedor = pessoaRep.GetFornecedorAtravesXml(nfe.emit, usuario);
                    pessoaCriado = true;
                }
            }
            else
            {
                fornecedor = pessoaRep.ObterPorCpf(nfe.emit.CPF, usuario.EmpresaID);
                if (fornecedor == null)
                {
                    fornecedor = pessoaRep.GetFornecedorAtravesXml(nfe.emit, usuario);
                    pessoaCriado = true;
                }
            }
            // This is called before the transaction below is opened, so the rollback in the catch
            // block does not cover it.
            if (pessoaCriado)
            {
                pessoaRep.SalvarParticipante(fornecedor, usuario);
            }
            // Every helper repository is built on this same context, so work they do through it
            // falls inside the transaction that is opened next.
            var itemRepository = new ItemRepository(context);
            var ncmRepository = new NCMRepository(context);
            var cfopRepository = new CFOPRepository(context);
            var medidaRepository = new MedidaRepository(context);
            var formulaTributoRepository = new FormulaTributoRepository(context);
            var painelControleRepository = new PainelControleRepository(context);
            var frenteCaixaRepository = new FrenteCaixaRepository(context);
            var iTEMGTINRepository = new ItemGTINRepository(context);
            var formaPagamentoRepository = new FormaPagamentoRepository(context);

            // Everything from here to the commit is one unit. Any throw reaches the catch at the
            // end, which rolls back and rethrows.
            using (var tran = this.context.Database.BeginTransaction())
            {
                try
                {
                    // dEmi is read directly. The entry date prefers dhSaiEnt converted to UTC and
                    // falls back to the emission date when dhSaiEnt is absent or equals
                    // DateTime.MinValue.
                    var dataEmissao = nfe.ide.dEmi;
                    var dataEntradaSaida = nfe.ide.dhSaiEnt != null && nfe.ide.dhSaiEnt.Value.UtcDateTime != DateTime.MinValue ? nfe.ide.dhSaiEnt.Value.UtcDateTime : nfe.ide.dEmi;

                    // DateTime.MinValue means the typed emission date could not be read. The first
                    // ten characters of the raw emission text, the date part of an ISO timestamp,
                    // are then parsed exactly as yyyy-MM-dd with the invariant culture.
                    if (dataEmissao == DateTime.MinValue)
                    {
                        try
                        {
                            dataEmissao = DateTime.ParseExact(nfe.ide.ProxyDhEmi.Substring(0, 10), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                            // The entry date is moved only when it was also unset, so it falls
                            // back to the same parsed emission date.
                            if (dataEntradaSaida == DateTime.MinValue)
                                dataEntradaSaida = dataEmissao;
                        }
                        catch
                        {
                            // If the raw text is null, shorter than ten characters or in another
                            // format, the exception is swallowed and the current local time is
                            // used. In that case the entry date keeps whatever value it already
                            // had.
                            dataEmissao = DateTime.Now;
                        }
                    }
                    // itens and itemPagamentos collect the per-line and per-payment results that
                    // feed the totals and the returned object.
                    var itens = new List<MovimentoItem>();
                    var itemPagamentos = new List<MovimentoFormaPagamento>();
                    var documentoRep = new DocumentoRepository(this.context);
                    var estabelecimentoRep = new EstabelecimentoRepository(this.context);
                    // The establishment's current tax regime decides, at the end of each line,
                    // whether the ICMS and IPI values are zeroed.
                    ViewModel.EstabelecimentoHistoricoAtualViewModel estabelecimentoRegimeViewModel = estabelecimentoRep.RegimeAtual(usuario.Estabelecimento);
                    // painelControle may be null. Every flag read below first checks it and its
                    // PainelControleMovimentacao before using them.
                    var painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);
                    // Lines are numbered from 1 in invoice order, and the number is incremented
                    // after each line is added.
                    short sequencial = 1;
                    // Measures created while importing are kept here so they can be published to
                    // the terminals once the transaction commits.
                    List<Medida> listaMedidaCriada = new List<Medida>();
                    // Each nfe.det entry becomes exactly one MovimentoItem. A throw on any line
                    // aborts the whole import.
                    foreach (var item in nfe.det)
                    {
                        string cfopCodigo = "";
                        // The supplier's outbound CFOP is turned into the matching inbound code by
                        // changing only the first digit: 5 becomes 1, 6 becomes 2 and 7 becomes 3.
                        // For example, 5102 becomes 1102 and 6403 becomes 2403. For any other
                        // first digit cfopCodigo stays empty, and the CFOP fields are filled only
                        // if the lookup below returns a record.
                        var primeiroDigitoCFOP = item.prod.CFOP.ToString().Substring(0, 1);
                        if (primeiroDigitoCFOP == "5")
                            cfopCodigo = "1" + item.prod.CFOP.ToString().Substring(1, item.prod.CFOP.ToString().Length - 1);
                        else if (primeiroDigitoCFOP == "6")
                            cfopCodigo = "2" + item.prod.CFOP.ToString().Substring(1, item.prod.CFOP.ToString().Length - 1);
                        else if (primeiroDigitoCFOP == "7")
                            cfopCodigo = "3" + item.prod.CFOP.ToString().Substring(1, item.prod.CFOP.ToString().Length - 1);

                        // Freight, insurance, other charges and discount are optional in the XML.
                        // Missing values count as zero in the line total.
                        var vFrete = item.prod.vFrete ?? 0;
                        var vSeguro = item.prod.vSeg ?? 0;
                        var vOutros = item.prod.vOutro ?? 0;
                        var vDesconto = item.prod.vDesc ?? 0;

                        // Only the IPITrib, PISAliq and COFINSAliq variants are read. Any other
                        // variant, or a missing group, gives null here, which later yields an
                        // empty CST and zero values.
                        var ipi = item.imposto.IPI != null ? item.imposto.IPI.TipoIPI as NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.IPITrib : null;
                        var pis = item.imposto.PIS != null ? item.imposto.PIS.TipoPIS as NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.PISAliq : null;
                        var cofins = item.imposto.COFINS != null ? item.imposto.COFINS.TipoCOFINS as NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.COFINSAliq : null;

                        var compraItem = new MovimentoItem();
                        // The NCM text is converted to a number and back, so leading zeros are
                        // dropped from the lookup key; for example "01012100" becomes "1012100".
                        // Non-numeric text throws, which rolls back the import.
                        Int64 codigoNCM = Convert.ToInt64(item.prod.NCM);
                        var ncm = ncmRepository.ObterPorCodigo(codigoNCM.ToString());
                        if (ncm != null)
                        {
                            compraItem.NCMID = ncm.ID;
                            compraItem.NCMCodigo = ncm.Codigo;
                            compraItem.NCMNome = ncm.Nome;
                        }
                        else
                        {
                            // When the NCM is unknown it is created and then read back to obtain
                            // its ID. If creation fails or the re-read finds nothing, the line
                            // keeps empty NCM fields.
                            var resultado = ncmRepository.CriaNCM(codigoNCM.ToString());
                            if (resultado.Success)
                            {
                                var novoNCM = ncmRepository.ObterPorCodigo(codigoNCM.ToString());
                                if (novoNCM != null)
                                {
                                    compraItem.NCMID = novoNCM.ID;
                                    compraItem.NCMCodigo = novoNCM.Codigo;
                                    compraItem.NCMNome = novoNCM.Nome;
                                }
                            }
                        }
                        // The CFOP fields are set only when the inbound code exists; otherwise
                        // they are left unset without any error.
                        var cfop = cfopRepository.ObterPorCodigo(cfopCodigo);
                        if (cfop != null)
                        {
                            compraItem.CFOPID = cfop.ID;
                            compraItem.CFOPCodigo = cfop.Codigo;
                            compraItem.CFOPNome = cfop.Nome;
                        }

                        Models.Movimentacao.Item iTEM = new Models.Movimentacao.Item();
                        // The first match attempt uses the supplier's own product code, recorded
                        // as a supplier reference, within the user's company.
                        var iTEMtemp = itemRepository.ObterPorFornecedor(item.prod.cProd, fornecedor.ID, usuario.EmpresaID);
                        if (iTEMtemp != null && iTEMtemp.Any())
                        {
                            // When several items share this supplier code, the line either fails
                            // with a message listing every candidate (when the validation flag is
                            // on) or drops the match. Dropping it leaves the later name and GTIN
                            // searches to decide.
                            if (iTEMtemp.Count > 1)
                            {
                                if (painelControle?.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.CompraValidarProdutoCodigoFornecedorXML)
                                {
                                    var mensagem = "Código do Produto no XML: " + item.prod.cProd + ". Produtos com mesmo código para o mesmo fornecedor no lanrovia: ";

                                    foreach (var det in iTEMtemp)
                                    {
                                        mensagem += string.Format("  ## {0} - {1} ", det.Item.Codigo, det.Item.Nome);
                                    }

                                    throw new Exception(mensagem);
                                }
                                else
                                {
                                    //Para continuar o cadastramento
                                    iTEM = null;
                                }
                            }
                            // A single match is taken as the item for this line.
                            if (iTEMtemp.Count == 1)
                            {
                                iTEM = iTEMtemp.FirstOrDefault().Item;
                            }
                        }
                        else
                        {
                            iTEM = null;
                        }

                        // medidaItem starts as an unsaved placeholder with ID 0. That makes the
                        // repository lookup below run whenever the item's own units give no match.
                        Medida medidaItem = new Medida();
                        if (iTEM != null && iTEM.ItemMedida.Any())
                        {
                            // The matched item's units are searched for one whose abbreviation
                            // equals the XML unit (uCom).
                            var medida = iTEM.ItemMedida.FirstOrDefault(f => f.Medida != null && f.Medida.Sigla == item.prod.uCom);
                            if (medida != null)
                                medidaItem = medida.Medida;
                        }
                        // Otherwise the company's measures are searched by that abbreviation,
                        // which can return null.
                        if (medidaItem == null || medidaItem.ID == 0)
                            medidaItem = medidaRepository.ObterPorSigla(item.prod.uCom, usuario.EmpresaID);

                        // A found measure is copied onto the line directly.
                        if (medidaItem != null)
                        {
                            compraItem.MedidaID = medidaItem.ID;
                            compraItem.MedidaSigla = medidaItem.Sigla;
                        }
                        else if (iTEM != null && iTEM.ID != 0) // Caso o sistema necessite cadastrar a unidade de medida
                        {
                            //painelcontrole de movimentacao
                            if (painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.CompraValidarUnidadeMedidaNoXML)
                            {
                                // With unit validation enabled, an unknown unit on a matched item
                                // stops the import, and the catch rolls everything back.
                                throw new Exception(string.Format("Unidade de Medida {0} do produto (xml) {1} não encontrado. Não consta no produto (lanrovia) {2} - {3}", item.prod.uCom, item.prod.xProd, iTEM.Codigo, iTEM.Nome));
                            }

                            // This branch is reached only when no measure with this abbreviation
                            // exists and the line already matched a persisted item. A new measure
                            // is named and abbreviated after uCom and takes the company's next
                            // code. It is saved at once so that its generated ID can be used on
                            // the line, and it is remembered for synchronisation.
                            Medida novoMedida = new Medida();
                            novoMedida.EmpresaID = usuario.EmpresaID;
                            novoMedida.Codigo = medidaRepository.ObterProximoCodigo(usuario.EmpresaID).ToString();
                            novoMedida.Nome = item.prod.uCom;
                            novoMedida.Sigla = item.prod.uCom;
                            context.Medida.Add(novoMedida);
                            context.SaveChanges(usuario);
                            medidaItem = novoMedida;
                            listaMedidaCriada.Add(novoMedida);
                            compraItem.MedidaID = novoMedida.ID;
                            compraItem.MedidaSigla = novoMedida.Sigla;
                        }
                        // FatorMedida starts as the XML unit. It is replaced later only when the
                        // line's unit is a non-principal unit of the item.
                        compraItem.FatorMedida = item.prod.uCom;

                        // ItemID 0 marks the line as unmatched. Code and name start as the XML
                        // values and are overwritten once an item is found.
                        compraItem.ItemID = 0;
                        compraItem.Sequencial = sequencial;
                        compraItem.XMLItemCodigo = item.prod.cProd;
                        compraItem.XMLItemNome = item.prod.xProd;
                        compraItem.ItemCodigo = item.prod.cProd;
                        compraItem.ItemNome = item.prod.xProd;
                        compraItem.Qde = item.prod.qCom;
                        // Line total = product value + freight + insurance + other charges −
                        // discount. For example, 100 + 10 + 0 + 5 − 3 = 112.
                        var valoItem = item.prod.vProd + vFrete + vSeguro + vOutros - vDesconto;
                        // A positive surcharge raises the line total by that percentage of the
                        // product value only, and it raises the unit price by the same percentage.
                        // For example, with 10%, a unit price of 20 and 5 units (product value
                        // 100, total 112): Valor = 22, ValorBruto = 110 and ValorTotal = 122.
                        if (operacao.AdicionalPercentual != null && operacao.AdicionalPercentual > 0)
                        {
                            valoItem += item.prod.vProd * operacao.AdicionalPercentual.Value / 100;
                            compraItem.Valor = item.prod.vUnCom + (item.prod.vUnCom * operacao.AdicionalPercentual.Value / 100);
                            compraItem.ValorBruto = compraItem.Valor * item.prod.qCom;
                            compraItem.ValorTotal = valoItem;
                        }
                        else
                        {
                            // Without a surcharge the unit price and gross value are taken
                            // straight from the XML.
                            compraItem.Valor = item.prod.vUnCom;
                            compraItem.ValorBruto = item.prod.vUnCom * item.prod.qCom;
                            compraItem.ValorTotal = valoItem;
                        }

                        if (item.imposto.ICMS != null)
                        {
                            // Every ICMS field is read from a separate GetICMS call on the same
                            // TipoICMS object. When the ICMS group is missing, all these fields
                            // keep their defaults.
                            compraItem.ICMSOrigem = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).Origem; ;
                            compraItem.ICMSCST = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).CST;
                            compraItem.ICMSBC = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).BaseCalculo;
                            compraItem.ICMSValor = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).Valor;
                            compraItem.ICMSAliquota = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).Percentual;
                            compraItem.ICMSBaseCalculoST = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).BaseCalculoST;
                            compraItem.ICMSValorST = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).ValorST;
                            compraItem.ICMSAliquotaST = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).PercentualST;
                            compraItem.ICMSSTMVA = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).MvaSTPercentual;
                            compraItem.ICMSFCPBase = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).FCPBase;
                            compraItem.ICMSFCPValor = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).FCPValor;
                            compraItem.ICMSFCPAliquota = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).FCPPercentual;
                            compraItem.ICMSFCPSTBase = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).FCPSTBase;
                            compraItem.ICMSFCPSTValor = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).FCPSTValor;
                            compraItem.ICMSFCPSTAliquota = RegraTributacaoRepository.GetICMS(item.imposto.ICMS.TipoICMS).FCPSTPercentual;
                        }
                        // Each CST enum name has its lowercase tax prefix removed so that only the
                        // code remains. A missing or other variant gives an empty CST and zero
                        // base, value and rate.
                        compraItem.IPICST = ipi == null ? "" : ipi.CST.ToString().Replace("ipi", "");
                        compraItem.IPIBC = ipi != null ? ipi.vBC ?? 0 : 0;
                        compraItem.IPIValor = ipi != null ? ipi.vIPI ?? 0 : 0;
                        compraItem.IPIAliquota = ipi != null ? ipi.pIPI ?? 0 : 0;
                        compraItem.PISCST = pis == null ? "" : pis.CST.ToString().Replace("pis", "");
                        // The PIS and COFINS amounts are copied as they are; for these variants
                        // they are not nullable.
                        compraItem.PISBC = pis != null ? pis.vBC : 0;
                        compraItem.PISValor = pis != null ? pis.vPIS : 0;
                        compraItem.PISAliquota = pis != null ? pis.pPIS : 0;
                        compraItem.COFINSCST = cofins == null ? "" : cofins.CST.ToString().Replace("cofins", "");
                        compraItem.COFINSBC = cofins != null ? cofins.vBC : 0;
                        compraItem.COFINSValor = cofins != null ? cofins.vCOFINS : 0;
                        compraItem.COFINSAliquota = cofins != null ? cofins.pCOFINS : 0;
                        // The line's own charges are stored separately so that the totals and the
                        // screen can show them apart from ValorTotal.
                        compraItem.OutrasDespesasValor = vOutros;
                        compraItem.Desconto = vDesconto;
                        compraItem.Frete = vFrete;
                        compraItem.Seguro = vSeguro;
                        // Second match attempt: the XML product name within the company.
                        if (iTEM == null)
                            iTEM = itemRepository.ObterPorNome(item.prod.xProd, usuario.EmpresaID);

                        // Third match attempt: the barcode, searched as GTIN type 13. Empty codes
                        // and the placeholder "SEM GTIN", compared case-insensitively, are
                        // skipped.
                        if (iTEM == null && !string.IsNullOrEmpty(item.prod.cEAN) && item.prod.cEAN.ToUpper() != "SEM GTIN")
                        {
                            var itemGTIN = iTEMGTINRepository.ObterPorCodigo_Tipo(item.prod.cEAN, usuario.EmpresaID, 13);
                            if (itemGTIN != null)
                                iTEM = itemGTIN.Item;
                        }
                        // The XML abbreviation replaces any abbreviation set from the resolved
                        // measure. Only the new-item branch below sets it again.
                        compraItem.MedidaSigla = item.prod.uCom;
                        if (iTEM != null)
                        {
                            // Matched item: its own ID, code and name replace the XML values shown
                            // on the line.
                            compraItem.ItemID = iTEM.ID;
                            compraItem.ItemCodigo = iTEM.Codigo;
                            compraItem.ItemNome = iTEM.Nome;
                            // The unit link is checked only when a measure ID was resolved above.
                            if (compraItem.MedidaID != null && compraItem.MedidaID > 0)
                            {
                                var itemMedida = iTEM.ItemMedida.FirstOrDefault(x => x.MedidaID == compraItem.MedidaID.Value);
                                if (itemMedida != null)
                                {
                                    compraItem.MedidaID = itemMedida.MedidaID;
                                    // For a non-principal unit, Fator converts the quantity into
                                    // the item's base unit. For example, 3 units with a unit
                                    // factor of 12 give Fator 36.
                                    if (!itemMedida.Principal)
                                    {
                                        compraItem.Fator = compraItem.Qde * itemMedida.Fator;
                                        if (itemMedida.Medida != null) compraItem.FatorMedida = itemMedida.Medida.Sigla;
                                    }
                                }
                                else
                                {
                                    // When the unit is not yet linked to the item, the validation
                                    // flag clears the line's measure so the user has to choose
                                    // one. Otherwise a link is added to the loaded item.
                                    if (painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.CompraValidarUnidadeMedidaNoXML)
                                    {
                                        compraItem.MedidaID = null;

                                    }
                                    else
                                    {
                                        var novoItemMedida = new ItemMedida();
                                        novoItemMedida.MedidaID = compraItem.MedidaID.Value;
                                        // The new link uses the line's Fator when it is positive
                                        // and 1 otherwise.
                                        novoItemMedida.Fator = compraItem.Fator > 0 ? compraItem.Fator : 1;
                                        iTEM.ItemMedida.Add(novoItemMedida);
                                    }
                                }
                            }
                            // The item's tax formula may rewrite the line's tax fields through the
                            // ref argument. Any failure is swallowed, so the values copied from
                            // the XML stay in place.
                            try
                            {
                                var formulaViewModel = formulaTributoRepository.GetFormulaViewModel(iTEM, fornecedor, operacao, usuario);
                                formulaViewModel.Tipo = 1;
                                formulaTributoRepository.AplicarRegra(formulaViewModel, usuario, ref compraItem, true);
                            }
                            catch { }
                        }
                        else
                        {
                            // No match at all: an unsaved Item is built in memory from the XML so
                            // the screen can offer to register it. Its ID stays 0, which the
                            // returned status reflects.
                            iTEM = new Models.Movimentacao.Item();
                            iTEM.Nome = item.prod.xProd;
                            iTEM.Descricao = item.prod.xProd;
                            // The NCM here comes from the first lookup only.
                            if (ncm != null) iTEM.NCMID = ncm.ID;

                            if (medidaItem != null)
                            {
                                // With unit validation on, the line loses its measure. Otherwise
                                // the found measure becomes the new item's principal unit.
                                if (painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.CompraValidarUnidadeMedidaNoXML)
                                {
                                    compraItem.MedidaID = null;
                                }
                                else
                                {
                                    ItemMedida itemMedida = new ItemMedida();
                                    itemMedida.MedidaID = medidaItem.ID;
                                    itemMedida.Principal = true;
                                    iTEM.ItemMedida.Add(itemMedida);

                                    compraItem.MedidaSigla = medidaItem.Sigla;
                                }
                            }

                            // The supplier reference stores the XML product code, which is what
                            // ObterPorFornecedor searches on later imports.
                            ItemFornecedor itemFornecedor = new ItemFornecedor();
                            itemFornecedor.FornecedorID = fornecedor.ID;
                            itemFornecedor.Referencia = item.prod.cProd;
                            iTEM.ItemFornecedor.Add(itemFornecedor);

                            // A real barcode is attached as the principal GTIN, using the same
                            // placeholder check as the search above.
                            if (!string.IsNullOrEmpty(item.prod.cEAN) && item.prod.cEAN.ToUpper() != "SEM GTIN")
                            {
                                Models.Movimentacao.ItemGTIN itm = new Models.Movimentacao.ItemGTIN();
                                itm.Principal = true;
                                itm.Tipo = 13;//EAN 
                                itm.Codigo = item.prod.cEAN;
                                iTEM.ItemGTIN.Add(itm);
                            }
                        }
                        // The item is attached to the line so the totals loop and the returned
                        // projection can read its units, suppliers and GTINs.
                        compraItem.Item = iTEM;
                        // Purchase history and previous cost exist only for persisted items, so
                        // new items skip this block.
                        if (iTEM != null && iTEM.ID != 0)
                        {
                            var ultimoItem = ObterCompraUltimoItem(iTEM.ID, usuario.EmpresaID, usuario.EstabelecimentoID);
                            if (ultimoItem != null)
                            {
                                // Older purchase lines may lack FatorMedida. It is filled from
                                // that line's measure abbreviation so the hint text is never blank
                                // when the measure exists.
                                if (string.IsNullOrEmpty(ultimoItem.FatorMedida))
                                {
                                    var unidadeMedida = medidaRepository.ObterPorId(ultimoItem.MedidaID);
                                    if (unidadeMedida != null)
                                        ultimoItem.FatorMedida = unidadeMedida.Sigla;
                                }
                            }
                            // The last cost entry belonging to the user's establishment is used.
                            var ItemCustoEstabelecimento = iTEM.ItemCusto.LastOrDefault(w => w.EstabelecimentoID == usuario.EstabelecimentoID);

                            // The format string gets the configured number of decimals; for
                            // example, a setting of 4 gives "N4". Without a panel it stays "N".
                            var stringFormatacao = "N";
                            if (painelControle != null && painelControle.PainelControleMovimentacao != null)
                            {
                                stringFormatacao += painelControle.PainelControleMovimentacao.CasaDecimalQdeProdutoCusto;
                            }

                            // Both hints are plain display strings, and each is null when there is
                            // no history or the previous cost is zero.
                            compraItem.UltimaMedida = ultimoItem != null ? "Útima medida: " + ultimoItem.FatorMedida : null;
                            compraItem.CustoAnterior = ItemCustoEstabelecimento != null && ItemCustoEstabelecimento.CustoAnterior != 0 ? "Custo anterior: " + ItemCustoEstabelecimento.CustoAnterior.ToString(stringFormatacao) : null;
                        }
                        //Zera os Impostos caso não seja contribuinte
                        if (!estabelecimentoRegimeViewModel.ContribuinteICMS)
                        {
                            // Only the normal ICMS base, value and rate are zeroed. The ST and FCP
                            // fields keep the invoice values.
                            compraItem.ICMSBC = 0;
                            compraItem.ICMSValor = 0;
                            compraItem.ICMSAliquota = 0;
                        }
                        if (!estabelecimentoRegimeViewModel.ContribuinteIPI)
                        {
                            // IPI is zeroed in the same way when the establishment is not an IPI
                            // contributor.
                            compraItem.IPIBC = 0;
                            compraItem.IPIValor = 0;
                            compraItem.IPIAliquota = 0;
                        }

                        // The line number advances only after the line is complete, so numbering
                        // follows the order of nfe.det.
                        sequencial += 1;
                        itens.Add(compraItem);
                    }

                    // Payments are mapped only when the invoice has a payment group.
                    if (nfe.pag != null && nfe.pag.Count != 0)
                    {
                        MovimentoFormaPagamento itemPagamento = new MovimentoFormaPagamento();

                        var lista = nfe.pag;

                        // When the first payment group carries detail entries, only those details
                        // are read. Any further groups in the list are not used on this path.
                        if (lista[0].detPag != null && lista[0].detPag.Count != 0)
                        {
                            // Each payment detail is paired by position with the installment at
                            // the same index. For example, detail 0 takes duplicate 0.
                            foreach (var (item, i) in lista[0].detPag.Select((item, i) => (item, i)))
                            {
                                itemPagamento = new MovimentoFormaPagamento();
                                // Each supported payment type is mapped to the company's payment
                                // form with a fixed species code. Types without a mapping, or a
                                // species the company lacks, still produce an entry but leave
                                // FormaPagamentoID unset.
                                if (item.tPag == FormaPagamento.fpDinheiro)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 0);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                if (item.tPag == FormaPagamento.fpCheque)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 2);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                if (item.tPag == FormaPagamento.fpCreditoLoja)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 6);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                if (item.tPag == FormaPagamento.fpBoletoBancario)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 3);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                if (item.tPag == FormaPagamento.fpProgramadefidelidade)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 8);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                // Bank transfer and instant payment (PIX) share the same species.
                                if (item.tPag == FormaPagamento.fpTransferenciabancario || item.tPag == FormaPagamento.fpPagamentoInstantaneoPIX)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 7);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }

                                // Entries marked as having no payment are skipped entirely.
                                if (item.tPag != FormaPagamento.fpSemPagamento)
                                {
                                    // The change amount of the first group is subtracted from
                                    // every detail. For example, a payment of 100 with change of
                                    // 20 gives 80.
                                    itemPagamento.Valor = item.vPag - (lista[0].vTroco != null ? lista[0].vTroco.GetValueOrDefault() : 0);
                                    // The installment number is parsed as a byte, so non-numeric
                                    // text or a value above 255 throws, and that rolls back the
                                    // import.
                                    if (i < (nfe.cobr?.dup?.Count ?? 0))
                                    {
                                        itemPagamento.QtdeParcelas = byte.Parse(nfe.cobr.dup[i].nDup);
                                        itemPagamento.Vencimento = nfe.cobr.dup[i].dVenc;
                                    }
                                    itemPagamentos.Add(itemPagamento);
                                }
                            }
                        }
                        else
                        {
                            // Path for groups without details: each group is read as one payment,
                            // is paired by its own position with the installments, and subtracts
                            // its own change.
                            foreach (var (item, i) in lista.Select((item, i) => (item, i)))
                            {
                                itemPagamento = new MovimentoFormaPagamento();
                                if (item.tPag == FormaPagamento.fpDinheiro)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 0);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                if (item.tPag == FormaPagamento.fpCheque)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 2);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                if (item.tPag == FormaPagamento.fpCreditoLoja)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 6);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                if (item.tPag == FormaPagamento.fpBoletoBancario)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 3);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                if (item.tPag == FormaPagamento.fpProgramadefidelidade)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 8);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }
                                if (item.tPag == FormaPagamento.fpTransferenciabancario || item.tPag == FormaPagamento.fpPagamentoInstantaneoPIX)
                                {
                                    var formaPagamento = formaPagamentoRepository.ObterPorEspecie(usuario.EmpresaID, 7);
                                    if (formaPagamento != null)
                                    {
                                        itemPagamento.FormaPagamentoID = formaPagamento.ID;
                                    }
                                }

                                if (item.tPag != FormaPagamento.fpSemPagamento)
                                {
                                    // Missing amounts count as zero here.
                                    itemPagamento.Valor = item.vPag.GetValueOrDefault() - item.vTroco.GetValueOrDefault();
                                    if (i < (nfe.cobr?.dup?.Count ?? 0))
                                    {
                                        itemPagamento.QtdeParcelas = byte.Parse(nfe.cobr.dup[i].nDup);
                                        itemPagamento.Vencimento = nfe.cobr.dup[i].dVenc;
                                    }
                                    itemPagamentos.Add(itemPagamento);
                                }
                            }
                        }
                    }

                    // The invoice's ICMS totals are rebuilt from the processed lines instead of
                    // being trusted from the XML, and the group is created when the invoice lacks
                    // it.
                    if (nfe.total.ICMSTot == null)
                        nfe.total.ICMSTot = new ICMSTot();
                    // Only these fields are reset. The FCP, II, tax-burden and destination-state
                    // fields keep the values read from the XML and are returned as they are.
                    nfe.total.ICMSTot.vBC = 0;
                    nfe.total.ICMSTot.vICMS = 0;
                    nfe.total.ICMSTot.vBCST = 0;
                    nfe.total.ICMSTot.vST = 0;
                    nfe.total.ICMSTot.vFrete = 0;
                    nfe.total.ICMSTot.vSeg = 0;
                    nfe.total.ICMSTot.vDesc = 0;
                    nfe.total.ICMSTot.vOutro = 0;
                    nfe.total.ICMSTot.vIPI = 0;
                    nfe.total.ICMSTot.vProd = 0;
                    nfe.total.ICMSTot.vNF = 0;
                    nfe.total.ICMSTot.vPIS = 0;
                    nfe.total.ICMSTot.vCOFINS = 0;
                    foreach (var item in itens)
                    {
                        nfe.total.ICMSTot.vBC += item.ICMSBC;
                        nfe.total.ICMSTot.vICMS += item.ICMSValor;
                        nfe.total.ICMSTot.vBCST += item.ICMSBaseCalculoST ?? 0;
                        nfe.total.ICMSTot.vST += item.ICMSValorST;
                        nfe.total.ICMSTot.vFrete += item.Frete;
                        nfe.total.ICMSTot.vSeg += item.Seguro;
                        nfe.total.ICMSTot.vDesc += item.Desconto;
                        nfe.total.ICMSTot.vOutro += item.Acrescimo;
                        nfe.total.ICMSTot.vIPI += item.IPIValor;
                        // vProd sums the gross line values, which include the surcharge when one
                        // applies.
                        nfe.total.ICMSTot.vProd += item.ValorBruto;
                        // The invoice total per line is ValorTotal + ST + Acrescimo + IPI, since
                        // ValorTotal already carries freight, insurance and discount.
                        nfe.total.ICMSTot.vNF += item.ValorTotal + item.ICMSValorST + item.Acrescimo + item.IPIValor;
                        nfe.total.ICMSTot.vPIS += item.PISValor;
                        nfe.total.ICMSTot.vCOFINS += item.COFINSValor;

                        // The supplier-specific unit override runs after the line has been added
                        // to the totals, so it changes only the unit that is displayed.
                        if (fornecedor.ID != 0)
                        {
                            var itemFornecedor = item.Item.ItemFornecedor.FirstOrDefault(f => f.FornecedorID == fornecedor.ID);
                            if (itemFornecedor != null)
                            {
                                if (itemFornecedor.MedidaID != null)
                                {
                                    // A unit registered on the item's supplier link takes
                                    // precedence over the unit resolved from the XML.
                                    item.MedidaID = (int)itemFornecedor.MedidaID;
                                    item.MedidaSigla = itemFornecedor.Medida.Sigla;
                                }
                            }
                        }
                    }

                    // The rebuilt totals already carry the surcharge applied on each line.
                    decimal vSubtotal = nfe.total.ICMSTot?.vProd ?? 0;

                    decimal vTotal = nfe.total.ICMSTot?.vNF ?? 0;

                    // These hold the same numbers as vSubtotal and vTotal. The first pair is
                    // returned as numbers and the second as formatted text.
                    decimal vSubtotalItem = nfe.total.ICMSTot?.vProd ?? 0;

                    decimal vTotalItem = nfe.total.ICMSTot?.vNF ?? 0;
                    // The returned object is laid out for the screen. Dates use the short date
                    // format and "N" amounts use the current culture. The key prefix "NFe" is
                    // removed from the invoice Id. The text fallbacks on ICMSTot are not reached,
                    // because the group was ensured above. Each line carries a match status and
                    // message based on ItemID, quantity with 4 decimals and unit price with 10
                    // decimals. It shows the converted quantity when Fator is positive and the raw
                    // quantity otherwise, and it includes the item's GTINs, suppliers and units.
                    var dados = new
                    {
                        Chave = nfe.Id.Replace("NFe", ""),
                        Documento = nfe.ide.nNF,
                        Serie = nfe.ide.serie,
                        DataEmissao = dataEmissao.ToShortDateString(),
                        DataEntradaSaida = dataEntradaSaida.ToShortDateString(),
                        ParticipanteID = fornecedor.ID,
                        ParticipanteCodigo = fornecedor.Codigo,
                        ParticipanteNome = fornecedor.Nome,
                        Natureza = nfe.ide.natOp,
                        Observacao = nfe.infAdic != null ? nfe.infAdic.infAdFisco : "",
                        Complemento = nfe.infAdic != null ? nfe.infAdic.infCpl : "",
                        ICMSBase = nfe.total.ICMSTot?.vBC ?? 0,
                        ICMSValor = nfe.total.ICMSTot?.vICMS ?? 0,
                        ICMSBaseST = nfe.total.ICMSTot?.vBCST ?? 0,
                        ICMSValorST = nfe.total.ICMSTot?.vST ?? 0,
                        ValorFrete = nfe.total.ICMSTot?.vFrete ?? 0,
                        ValorSeguro = nfe.total.ICMSTot?.vSeg ?? 0,
                        ValorDesconto = nfe.total.ICMSTot?.vDesc ?? 0,
                        ValorDescontoF = nfe.total.ICMSTot?.vDesc.ToString("N") ?? "0,00",
                        ValorOutras = nfe.total.ICMSTot?.vOutro ?? 0,
                        ValorOutrasF = nfe.total.ICMSTot?.vOutro.ToString("N") ?? "0,00",
                        ValorIPI = nfe.total.ICMSTot?.vIPI ?? 0,
                        ValorFCP = nfe.total.ICMSTot != null ? nfe.total.ICMSTot.vFCP : 0,
                        ValorFCPST = nfe.total.ICMSTot != null ? nfe.total.ICMSTot.vFCPST : 0,
                        ValorICMSDeson = nfe.total.ICMSTot != null ? nfe.total.ICMSTot.vICMSDeson : 0,
                        ValorNaoDestacado = vSubtotal,
                        ValorDestacado = vTotal,
                        ValorII = nfe.total.ICMSTot?.vII ?? 0,
                        ValorPIS = nfe.total.ICMSTot?.vPIS ?? 0,
                        ValorCOFINS = nfe.total.ICMSTot?.vCOFINS ?? 0,
                        ValorTotalTributos = nfe.total.ICMSTot?.vTotTrib ?? 0,
                        ValorICMSUFDest = nfe.total.ICMSTot != null ? nfe.total.ICMSTot.vICMSUFDest : 0,
                        ValorICMSUFDestino = nfe.total.ICMSTot != null ? nfe.total.ICMSTot.vICMSUFDest : 0,
                        ValorICMSUFRemetente = nfe.total.ICMSTot != null ? nfe.total.ICMSTot.vICMSUFRemet : 0,
                        ValorProdutoF = vSubtotalItem.ToString("N"),
                        ValorTotal = vTotalItem.ToString("N"),
                        valorpagamento = itemPagamentos.Select(x => new { FormaPagamentoID = x.FormaPagamentoID, Vencimento = x.Vencimento?.ToString("dd/MM/yyyy"), Valor = x.Valor }),
                        itens = itens.Select(x => new
                        {
                            Status = x.ItemID == 0 ? "fa fa-thumbs-o-down  fa-2x" : "fa fa-thumbs-o-up  fa-2x",
                            Mensagem = x.ItemID == 0 ? "Produto não encontrado" : "Produto relacionado",
                            ItemID = x.ItemID,
                            Sequencial = x.Sequencial,
                            XMLItemCodigo = x.XMLItemCodigo,
                            XMLItemNome = x.XMLItemNome,
                            ItemCodigo = x.ItemCodigo,
                            ItemNome = x.ItemNome,
                            Quantidade = string.Format("{0:N4}", x.Qde),
                            FatorQuantidade = x.Fator > 0 ? x.Fator.ToString("N") : x.Qde.ToString("N"),
                            FatorMedida = x.FatorMedida,
                            MedidaID = x.MedidaID,
                            MedidaSigla = x.MedidaSigla,
                            Valor = string.Format("{0:N10}", x.Valor),
                            ValorBrutoF = x.ValorBruto.ToString("N"),
                            ValorBrutoDesconto = x.Desconto,
                            ValorBrutoFrete = x.Frete,
                            ValorBrutoSeguro = x.Seguro,
                            ValorBrutoOutrasDespesas = x.OutrasDespesasValor,
                            ValorTotalF = x.ValorTotal.ToString("N"),
                            CustoAnterior = x.CustoAnterior,
                            UltimaMedida = x.UltimaMedida,
                            NCMID = x.NCMID,
                            NCMCodigo = x.NCMCodigo,
                            NCMNome = x.NCMNome,
                            CFOPID = x.CFOPID,
                            CFOPCodigo = x.CFOPCodigo,
                            CFOPNome = x.CFOPNome,
                            ICMSOrigem = x.ICMSOrigem,
                            ICMSCST = x.ICMSCST,
                            ICMSBaseCalculo = x.ICMSBC,
                            ICMSValor = x.ICMSValor,
                            ICMSAliquota = x.ICMSAliquota,
                            ICMSValorST = x.ICMSValorST,
                            ICMSBaseCalculoST = x.ICMSBaseCalculoST,
                            ICMSAliquotaST = x.ICMSAliquotaST,
                            ICMSModalidadeDeterminacaoBaseCalculoST = x.ICMSModalidadeDeterminacaoBaseCalculoST,
                            ICMSSTMVA = x.ICMSSTMVA,
                            ICMSReducaoBCST = x.ICMSReducaoBCST,
                            ICMSFCPBase = x.ICMSFCPBase,
                            ICMSFCPAliquota = x.ICMSFCPAliquota,
                            ICMSFCPValor = x.ICMSFCPValor,
                            ICMSFCPSTBase = x.ICMSFCPSTBase,
                            ICMSFCPSTAliquota = x.ICMSFCPSTAliquota,
                            ICMSFCPSTValor = x.ICMSFCPSTValor,
                            IPICST = x.IPICST,
                            IPIBC = x.IPIBC,
                            IPIValor = x.IPIValor,
                            IPIAliquota = x.IPIAliquota,
                            PISCST = x.PISCST,
                            PISBC = x.PISBC,
                            PISValor = x.PISValor,
                            PISAliquota = x.PISAliquota,
                            COFINSCST = x.COFINSCST,
                            COFINSBC = x.COFINSBC,
                            COFINSValor = x.COFINSValor,
                            COFINSAliquota = x.COFINSAliquota,
                            itenCadastrado = (x.ItemID == 0 || x.Item != null) ? new
                            {
                                Status = true,
                                Mensagem = (byte)1,
                                Nome = x.Item.Nome,
                                Descricao = x.Item.Descricao,
                                PosicaoArquivoLocal = true,
                                TabelaPreco = true,
                                ValorCompra = x.Valor,
                                NCMID = x.NCMID,
                                NCMCodigo = x.NCMCodigo,
                                NCMNome = x.NCMNome,
                                CFOPID = x.CFOPID,
                                CFOPCodigo = x.CFOPCodigo,
                                CFOPNome = x.CFOPNome,
                                Imagem = "produtodefault.png",
                                GTIN = x.Item.ItemGTIN.Select(i => new
                                {
                                    ID = i.ID,
                                    Codigo = i.Codigo,
                                    Tipo = i.Tipo,
                                    Principal = i.Principal
                                }),
                                Fornecedores = x.Item.ItemFornecedor.Select(i => new
                                {
                                    ID = i.ID,
                                    FornecedorID = i.FornecedorID,
                                    Referencia = i.Referencia
                                }),
                                Unidades = x.Item.ItemMedida.Select(i => new
                                {
                                    ID = i.ID,
                                    MedidaID = i.MedidaID,
                                    Principal = i.Principal,
                                    Fator = i.Fator
                                })
                            }
                    : null
                        })
                    };
                    // Pending changes in the context are written inside the transaction so that
                    // they are committed or rolled back together with the earlier saves.
                    this.context.SaveChanges();
                    // After this commit, a failure in the synchronisation below can no longer undo
                    // the import.
                    tran.Commit();

                    // Publishing is best-effort: any error is swallowed so that the committed
                    // import still returns its result.
                    try
                    {
                        // Publishing happens only when this import created measures and automatic
                        // cash synchronisation is enabled.
                        if (listaMedidaCriada.Any() && painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.CaixaSincronizacaoAutomatica)
                        {
                            var jsonMedidas = medidaRepository.GetJson(listaMedidaCriada);
                            List<ViewModels.Configuracao.RabbitPorViewModel> listaDesttino = new List<ViewModels.Configuracao.RabbitPorViewModel>();
                            // Setting 0 sends to the company's establishments flagged for
                            // synchronisation. Any other value sends to the registered desktop
                            // front ends.
                            if (painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor == 0)
                            {
                                listaDesttino = usuario.Empresa.Estabelecimento.Where(e => e.SincronizarRabbit).Select(s => new ViewModels.Configuracao.RabbitPorViewModel() { GUID = s.GUID, Nome = s.Nome }).ToList();
                            }
                            else
                            {
                                listaDesttino = frenteCaixaRepository.ObterTodosDesktopEmpresaParaMensageiro(usuario.EmpresaID);
                            }
                            // The new measures are sent as JSON on the configured channel under
                            // the "medida" type.
                            Messaging.RabbitMQ.Atualiza(jsonMedidas, painelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbit, listaDesttino, "medida");
                        }
                    }
                    catch { }

                    // Returned only after a successful commit.
                    return dados;
                }
                catch (Exception e)
                {
                    // This undoes the work done through this transaction, including the measure
                    // saves above. The supplier saved before the transaction opened is not
                    // included.
                    tran.Rollback();
                    // The original exception is replaced by a new one whose message is built by
                    // the shared helper from the caught error.
                    throw new Exception(Infra.Resource.InnerException.Exception(e, false));
                }
            }
        }
    }
}
