/*
 * Checks how DFeConverte turns a DFeViewModel into ACBr documents. ToNFeNFCe produces the
 * model-55/65 note and ToCFe produces the cupom. Each test starts from the NotaExemplo sample
 * model, changes only the fields under test, converts, and asserts on the output's taxes,
 * identification, payments, recipient, references and additional text. Nothing is sent anywhere;
 * the tests only check the objects that come out.
 */
using System.Linq;
using ACBrLib.Core.DFe;
using ACBrLib.Core.NFe;
using ACBrLib.NFe;
using ACBrLib.Sat;
using Library.ACBR;
using ServicoViewModel.DFe;
using ServicoViewModels.DFe;
using Xunit;

namespace Enterprise.Tests.Library
{
    public class DFeConverteTests
    {
        /// <summary>
        /// Builds a fresh ACBrNFe with its own config file on every call, so one test's ModeloDF
        /// cannot leak into another. The component's configured model, not model.Modelo, is what
        /// this helper varies; it defaults to moNFe.
        /// </summary>
        private static NotaFiscal Converter(DFeViewModel model, ModeloNFe modeloConfigurado = ModeloNFe.moNFe)
        {
            var componente = NotaExemplo.Componente();
            componente.Config.ModeloDF = modeloConfigurado;
            return new DFeConverte().ToNFeNFCe(model, componente);
        }

        [Fact]
        public void Simples_Nacional_com_CSOSN_900_soma_base_e_valor_dos_itens_nos_totais()
        {
            var model = NotaExemplo.Modelo();
            // Regime 2 with CST "900" on the first item. The copied second item uses CST "102"
            // with the same base 20 and value 3.6.
            model.EmpresaRegime = 2;
            model.Itens[0].Impostos[0].CST = "900";
            var segundo = NotaExemplo.Modelo().Itens[0];
            segundo.Sequencia = 2;
            segundo.Impostos[0].CST = "102";
            model.Itens.Add(segundo);

            var nota = Converter(model);

            Assert.Equal(CSOSNIcms.CSOSN900, nota.Produtos[0].ICMS.CSOSN);
            // Both items carry base 20 and ICMS 3.6, yet the expected totals are 20 and 3.6, not
            // 40 and 7.2. Only the CSOSN 900 item feeds vBC and vICMS, and the 102 item adds
            // nothing. The 900 item's own value also comes back as vCredICMSSN.
            Assert.Equal(20m, nota.Total.vBC);
            Assert.Equal(3.6m, nota.Total.vICMS);
            Assert.Equal(3.6m, nota.Produtos[0].ICMS.vCredICMSSN);
        }

        [Fact]
        public void Simples_Nacional_manda_a_reducao_da_base_ST_como_pRedBCST()
        {
            var model = NotaExemplo.Modelo();
            model.EmpresaRegime = 2;
            model.Itens[0].Impostos[0].CST = "201";
            model.Itens[0].Impostos[0].STReducaoBase = 30m;

            // The 30 set as STReducaoBase must land in pRedBCST and leave pRedBC at 0, so the ST
            // reduction does not spill into the ordinary ICMS reduction.
            var icms = Converter(model).Produtos[0].ICMS;

            Assert.Equal(30m, icms.pRedBCST);
            Assert.Equal(0m, icms.pRedBC);
        }

        [Fact]
        public void Producao_sem_nome_de_destinatario_nao_leva_o_texto_de_homologacao()
        {
            var model = NotaExemplo.Modelo();
            model.Homologacao = false;
            // Production on both sides, the model flag off and the component Ambiente taProducao,
            // with no recipient name. The assertion's second argument prints whatever text was
            // filled in, if the check fails.
            model.DestinatarioNome = null;
            var componente = NotaExemplo.Componente();
            componente.Config.Ambiente = TipoAmbiente.taProducao;

            var nota = new DFeConverte().ToNFeNFCe(model, componente);

            Assert.True(string.IsNullOrEmpty(nota.Destinatario.xNome), nota.Destinatario.xNome);
        }

        [Fact]
        public void Modelo_configurado_NFCe_prevalece_e_forca_consumidor_final_presencial_sem_frete()
        {
            var model = NotaExemplo.Modelo();
            model.TransportadorFretePorConta = 0;

            // The sample model says "55" and asks for freight mode 0, but the component is
            // configured for NFCe. The configured model wins, and the output is forced to NFCe
            // printing, final consumer, in-person, internal destination and no freight.
            var nota = Converter(model, ModeloNFe.moNFCe);

            Assert.Equal(ModeloNFe.moNFCe, nota.Identificacao.mod);
            Assert.Equal(TipoDANFE.tiNFCe, nota.Identificacao.tpImp);
            Assert.Equal(ConsumidorFinal.cfConsumidorFinal, nota.Identificacao.indFinal);
            Assert.Equal(PresencaComprador.pcPresencial, nota.Identificacao.indPres);
            Assert.Equal(DestinoOperacao.doInterna, nota.Identificacao.idDest);
            Assert.Equal(ModalidadeFrete.frSemFrete, nota.Transportador.modFrete);
        }

        /// <summary>
        /// With two payments of 10, only the Tipo of the later one counts. The pair 0 then 2 gives
        /// ipPrazo, and 2 then 0 gives ipVista.
        /// </summary>
        [Theory]
        [InlineData(0, 2, IndicadorPagamento.ipPrazo)]
        [InlineData(2, 0, IndicadorPagamento.ipVista)]
        public void O_ultimo_pagamento_decide_o_indicador_da_nota(byte primeiro, byte ultimo, IndicadorPagamento esperado)
        {
            var model = NotaExemplo.Modelo();
            model.Pagamentos.Clear();
            model.Pagamentos.Add(new DFePagamentoViewModel { Tipo = primeiro, Valor = 10m });
            model.Pagamentos.Add(new DFePagamentoViewModel { Tipo = ultimo, Valor = 10m });

            Assert.Equal(esperado, Converter(model).Identificacao.indPag);
        }

        [Fact]
        public void NFe_parcelas_numeradas_em_sequencia_e_dinheiro_inclui_o_troco()
        {
            var model = NotaExemplo.Modelo();
            model.Troco = 10m;
            model.Pagamentos[0].Valor = 50m;
            var boleto = new DFePagamentoViewModel { Tipo = 3, Valor = 30m, ValorBruto = 30m, Codigo = "FAT-1" };
            boleto.Parcelas.Add(new DFePagamentoParcelaViewModel { Valor = 15m });
            boleto.Parcelas.Add(new DFePagamentoParcelaViewModel { Valor = 15m });
            model.Pagamentos[0].Parcelas.Add(new DFePagamentoParcelaViewModel { Valor = 50m });
            model.Pagamentos.Add(boleto);

            // Traced: the cash payment is 50 plus Troco 10, so vPag 60 and vTroco 10. Its one
            // installment plus the boleto's two give three duplicates, numbered 001 to 003 across
            // payments in list order. The boleto's Codigo "FAT-1" becomes nFat, and its 30 becomes
            // vLiq.
            var nota = Converter(model);

            Assert.Equal(new[] { "001", "002", "003" }, nota.Duplicatas.Select(d => d.nDup));
            Assert.Equal("FAT-1", nota.Fatura.nFat);
            Assert.Equal(30m, nota.Fatura.vLiq);
            Assert.Equal(60m, nota.Pagamentos[0].vPag);
            Assert.Equal(10m, nota.Pagamentos[0].vTroco);
        }

        [Fact]
        public void NFe_sem_pagamentos_vai_sem_pagamento()
        {
            var model = NotaExemplo.Modelo();
            model.Pagamentos.Clear();

            var nota = Converter(model);

            // An empty payment list still yields exactly one payment entry, of type
            // fpSemPagamento, and the indicator is ipNenhum.
            Assert.Equal(IndicadorPagamento.ipNenhum, nota.Identificacao.indPag);
            Assert.Equal(FormaPagamento.fpSemPagamento, Assert.Single(nota.Pagamentos).tPag);
        }

        /// <summary>
        /// Rows: a type-1 recipient with an IE is non-contributor and final consumer. Type 0 with
        /// an IE is a contributor and not final. Type 0 without an IE is non-contributor and final
        /// in SP and CE, but exempt and not final in RJ, so the UF decides when the IE is missing.
        /// </summary>
        [Theory]
        [InlineData(1, "123", "SP", IndicadorIE.NaoContribuinte, ConsumidorFinal.cfConsumidorFinal)]
        [InlineData(0, "123", "SP", IndicadorIE.Contribuinte, ConsumidorFinal.cfNao)]
        [InlineData(0, null, "SP", IndicadorIE.NaoContribuinte, ConsumidorFinal.cfConsumidorFinal)]
        [InlineData(0, null, "CE", IndicadorIE.NaoContribuinte, ConsumidorFinal.cfConsumidorFinal)]
        [InlineData(0, null, "RJ", IndicadorIE.Isento, ConsumidorFinal.cfNao)]
        public void Indicador_de_IE_do_destinatario(byte tipo, string ie, string uf, IndicadorIE indIEDest, ConsumidorFinal indFinal)
        {
            var model = NotaExemplo.Modelo();
            // The sample has this flag on; the test turns it off before filling in its own
            // recipient fields.
            model.VendaComClientePadrao = false;
            model.DestinatarioTipo = tipo;
            model.DestinatarioIE = ie;
            model.DestinatarioEnderecoCEP = "01001-000";
            model.DestinatarioEnderecoMunicipioCodigo = "3304557";
            model.DestinatarioEnderecoUF = uf;

            var nota = Converter(model);

            Assert.Equal(indIEDest, nota.Destinatario.indIEDest);
            Assert.Equal(indFinal, nota.Identificacao.indFinal);
            // The CEP "01001-000" loses its hyphen and comes out as "01001000".
            Assert.Equal("01001000", nota.Destinatario.CEP);
        }

        [Fact]
        public void Tributos_aproximados_entram_nas_informacoes_e_quebras_viram_ponto_e_virgula()
        {
            var model = NotaExemplo.Modelo();
            model.InformacoesComplementares = "PEDIDO 10\nENTREGA RAPIDA";
            model.ImpostoNacionalFederal = 3m;
            model.ImpostoEstadual = 2m;
            var componente = NotaExemplo.Componente();
            // With QuebradeLinha "\n", the newline in "PEDIDO 10\nENTREGA RAPIDA" becomes ";". The
            // approximate-tax sentence with 3 federal and 2 state is then appended after "; ", and
            // the sentence ends with a trailing space.
            componente.Config.QuebradeLinha = "\n";

            var nota = new DFeConverte().ToNFeNFCe(model, componente);

            Assert.Equal("PEDIDO 10;ENTREGA RAPIDA; Trib. Aprox. R$ 3, Federal e 2 Estadual. Fonte: IBPT. ", nota.DadosAdicionais.infCpl);
        }

        [Fact]
        public void Referencia_so_em_NFe_e_operacao_5_vai_como_modelo_59()
        {
            var model = NotaExemplo.Modelo();
            // A 44-character key with Operacao 5. As NFe it yields a single RefNFe reference with
            // mod "59". The same model converted as NFCe yields no references at all.
            model.DocumentosReferenciados.Add(new DFeDocumentoReferenciadoViewModel { Chave = new string('1', 44), Operacao = 5 });

            var referencia = Assert.Single(Converter(model).Identificacao.NFref);
            Assert.Equal(TipoRef.RefNFe, referencia.Tipo);
            Assert.Equal("59", referencia.mod);
            Assert.Empty(Converter(model, ModeloNFe.moNFCe).Identificacao.NFref);
        }

        [Fact]
        public void CFe_aliquota_de_PIS_em_fracao_nome_cortado_e_credenciadora_so_quando_positiva()
        {
            var model = NotaExemplo.Modelo();
            model.Itens[0].Nome = new string('X', 130);
            // The PIS rate 1.65 is given in percent and must come out as the fraction 0.0165. CST
            // "1" maps to Pis01.
            model.Itens[0].Impostos.Add(new DFeItemImpostoViewModel { Tipo = 3, CST = "1", Aliquota = 1.65m, Valor = 0.33m, BaseCalculoValor = 20m });
            // The sample's Tipo 0 payment leads the list, followed by two Tipo 1 payments.
            // Operacao 1 becomes credit card and Operacao 2 becomes debit card. The cAdmC values
            // come out as 0, 0 and 4, since the "0" code and the cash payment both stay 0.
            model.Pagamentos.Add(new DFePagamentoViewModel { Tipo = 1, Operacao = 1, CodigoAdminstradora = "0", Valor = 1m });
            model.Pagamentos.Add(new DFePagamentoViewModel { Tipo = 1, Operacao = 2, CodigoAdminstradora = "4", Valor = 1m });

            var cupom = new DFeConverte().ToCFe(model);

            Assert.Equal(0.0165m, cupom.Produtos[0].PIS.pPIS);
            Assert.Equal(CSTPIS.Pis01, cupom.Produtos[0].PIS.CST);
            // The 130-character product name is cut to 120 in xProd.
            Assert.Equal(120, cupom.Produtos[0].xProd.Length);
            Assert.Equal(new[] { CodigoMP.Dinheiro, CodigoMP.CartaoCredito, CodigoMP.CartaoDebito }, cupom.Pagamentos.Select(p => p.cMP).ToArray());
            Assert.Equal(new[] { 0, 0, 4 }, cupom.Pagamentos.Select(p => p.cAdmC).ToArray());
        }
    }
}
