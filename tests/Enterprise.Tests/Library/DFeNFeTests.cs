/*
 * Runs the DFeNFe service end to end through an ACBrNFe component. It covers emission, rejection,
 * offline contingency, the receipt flow, cancellation, correction letter, number-range voiding,
 * distribution, manifest, PDF and configuration. Most tests first emit a note to obtain a key,
 * then build a new service with that key on the model for the next operation. State carried
 * between calls lives only in the returned values the test copies back into the model. Unique
 * numbers from NotaExemplo keep separate tests from colliding.
 */
using System;
using System.IO;
using ACBrLib.Core.DFe;
using ACBrLib.Core.NFe;
using ACBrLib.NFe;
using Library.ACBR;
using ServicoViewModels.DFe;
using Xunit;

namespace Enterprise.Tests.Library
{
    public class DFeNFeTests
    {
        /// <summary>
        /// Every call gets a new component with its own config file. The third constructor argument
        /// is always true here.
        /// </summary>
        private static DFeNFe Servico(DFeViewModel model) => new DFeNFe(NotaExemplo.Componente(), model, true);

        [Fact]
        public void Emitir_autoriza_e_le_numero_serie_e_ambiente_do_xml()
        {
            var model = NotaExemplo.Modelo();

            var retorno = Servico(model).Emitir();

            Assert.True(retorno.Success, retorno.Message);
            Assert.Equal(44, retorno.Chave.Length);
            // Number, series and environment are read back from the returned XML. The number must
            // equal the model's Numero, and the series must be "1".
            Assert.Equal(long.Parse(model.Numero), retorno.Numero);
            Assert.Equal("1", retorno.Serie);
            Assert.Equal(2, retorno.Ambiente);
            Assert.False(string.IsNullOrEmpty(retorno.Protocolo));
            Assert.Contains("<nfeProc", retorno.XML);
        }

        [Fact]
        public void Emitir_de_novo_a_mesma_nota_devolve_a_rejeicao_de_duplicidade()
        {
            var model = NotaExemplo.Modelo();
            // The second service is built from the same model with the same number. The first
            // emission must succeed for the second one to hit the duplicate rejection.
            Assert.True(Servico(model).Emitir().Success);

            var retorno = Servico(model).Emitir();

            Assert.False(retorno.Success);
            Assert.Contains("Duplicidade", retorno.Message);
        }

        [Fact]
        public void Emitir_com_regra_de_negocio_quebrada_nao_envia_e_devolve_o_xml()
        {
            var model = NotaExemplo.Modelo();
            // Only the last digit of the issuer CNPJ differs from the sample. The note is expected
            // to stop before sending, with a message naming the issuer CNPJ. The XML returned is
            // the bare <NFe> document, not an <nfeProc>.
            model.EmpresaCNPJ = "11.222.333/0001-80";

            var retorno = Servico(model).Emitir();

            Assert.False(retorno.Success);
            Assert.Contains("CNPJ do emitente", retorno.Message);
            Assert.StartsWith("<NFe", retorno.XML);
        }

        [Fact]
        public void Emitir_offline_assina_localmente_e_marca_contingencia()
        {
            var model = NotaExemplo.Modelo();
            // FormaEmissao 9 is expected to give status 138 and the contingency flag. It still
            // returns a full 44-character key, but no protocol, since nothing is authorised
            // online.
            model.FormaEmissao = 9;

            var retorno = Servico(model).Emitir();

            Assert.True(retorno.Success, retorno.Message);
            Assert.Equal(138, retorno.Status);
            Assert.True(retorno.Contigencia);
            Assert.Equal(44, retorno.Chave.Length);
            Assert.Null(retorno.Protocolo);
        }

        [Fact]
        public void Emitente_da_BA_recebe_recibo_e_a_nova_emissao_consulta_o_recibo()
        {
            // For a BA issuer (UF code 29), the first Emitir is not a success. It returns status
            // 103 and a receipt number instead of a protocol.
            var model = NotaExemplo.Modelo("BA", "29");

            var envio = Servico(model).Emitir();
            Assert.False(envio.Success);
            Assert.Equal(103, envio.Status);
            Assert.False(string.IsNullOrEmpty(envio.Recibo));

            // Copying the receipt into the model makes the next Emitir query that receipt instead
            // of sending again. The query returns the protocol and the original number.
            model.Recibo = envio.Recibo;
            var consulta = Servico(model).Emitir();

            Assert.True(consulta.Success, consulta.Message);
            Assert.False(string.IsNullOrEmpty(consulta.Protocolo));
            Assert.Equal(long.Parse(model.Numero), consulta.Numero);
        }

        [Fact]
        public void Cancelar_nota_autorizada_e_recusar_chave_desconhecida()
        {
            var model = NotaExemplo.Modelo();
            model.Chave = Servico(model).Emitir().Chave;
            model.CancelamentoJustificativa = "CLIENTE DESISTIU DA COMPRA";

            var cancelamento = Servico(model).Cancelar();
            Assert.True(cancelamento.Success, cancelamento.Message);
            Assert.Equal(model.Chave, cancelamento.Chave);

            // After cancellation, a query of the same key reports no success. The cancellation
            // event shows up as <procEventoNFe> in its XML.
            var consulta = Servico(model).Consultar();
            Assert.False(consulta.Success);
            Assert.Contains("<procEventoNFe", consulta.XML);

            var outra = NotaExemplo.Modelo();
            // Forty-three '3' characters are passed to CompletarChave to build a key no emission
            // produced. Cancelling it must fail with "não consta".
            outra.Chave = DocumentoFiscal.CompletarChave(new string('3', 43));
            outra.CancelamentoJustificativa = model.CancelamentoJustificativa;
            var recusa = Servico(outra).Cancelar();
            Assert.False(recusa.Success);
            Assert.Contains("não consta", recusa.Message);
        }

        [Fact]
        public void CartaCorrecao_devolve_o_id_do_evento()
        {
            var model = NotaExemplo.Modelo();
            model.Chave = Servico(model).Emitir().Chave;
            model.EventoDescricao = "CORRIGE O ENDERECO DO DESTINATARIO";

            var retorno = Servico(model).CartaCorrecao();

            Assert.True(retorno.Success, retorno.Message);
            // The expected id is "ID110110", then the key, then "01". The sample model's
            // EventoSequencia is 1.
            Assert.Equal("ID110110" + model.Chave + "01", retorno.IdEvento);
        }

        [Fact]
        public void Inutilizar_tira_o_id_do_xml_e_aceita_a_faixa_ja_inutilizada()
        {
            var model = NotaExemplo.Modelo();
            var numero = int.Parse(model.Numero);
            model.Inutilizacao = new DFeInutilizacaoViewModel
            {
                Ano = 2026, Modelo = 55, Serie = 7, NumeroInicial = numero, NumeroFinal = numero + 2, Justificativa = "NUMERACAO PULADA POR FALHA"
            };

            var retorno = Servico(model).Inutilizar();
            var repetido = Servico(model).Inutilizar();

            Assert.True(retorno.Success, retorno.Message);
            // The expected id is built from the inputs. It starts with "35", the sample's
            // EmpresaUFCodigo, then the two-digit year from Ano, and the issuer CNPJ digits
            // without punctuation. Then come model 55, series 7 padded to "007", and the first and
            // last numbers each padded to nine digits.
            Assert.Equal("352611222333000181" + "55" + "007" + numero.ToString("D9") + (numero + 2).ToString("D9"), retorno.IdEvento);
            Assert.True(repetido.Success);
            // Voiding the same range twice still reports success, with a message that it is the
            // same range.
            Assert.Contains("mesma faixa", repetido.Message);
        }

        [Fact]
        public void DistribuicaoDFe_le_numero_e_serie_da_chave_e_sem_novidade_pede_espera()
        {
            var destinatario = "04252011000110";
            var emitida = NotaExemplo.Modelo();
            // The note is addressed to a fixed CNPJ. The second model then acts as that company,
            // so distribution returns this note as its single manifest.
            emitida.DestinatarioCNPJCPF = destinatario;
            var chave = Servico(emitida).Emitir().Chave;

            var model = NotaExemplo.Modelo();
            model.EmpresaCNPJ = destinatario;
            // Starting from NSU 0, the manifest's number is the emitted number padded to nine
            // digits, and the series is "001".
            model.Manifesto.UltimoNSU = 0;
            var retorno = Servico(model).DistribuicaoDFe();

            Assert.True(retorno.Success, retorno.Message);
            var manifesto = Assert.Single(retorno.Manifestos);
            Assert.Equal(chave, manifesto.Chave);
            Assert.Equal(long.Parse(emitida.Numero).ToString("D9"), manifesto.Numero);
            Assert.Equal("001", manifesto.Serie);

            // Feeding back the last NSU from the first query leaves nothing new. That query is
            // expected to fail with a message asking to wait.
            model.Manifesto.UltimoNSU = retorno.ManifestoLogs[0].UltimoNSU;
            var espera = Servico(model).DistribuicaoDFe();
            Assert.False(espera.Success);
            Assert.Contains("Aguarde", espera.Message);
        }

        [Fact]
        public void Manifestar_ciencia_de_nota_de_terceiro()
        {
            var model = NotaExemplo.Modelo();
            // Forty-three characters are passed to CompletarChave: UF "35", "2612", another
            // company's CNPJ, "55", series "001", the nine-digit number, "1" and "12345678". The
            // key therefore names a third party's note rather than one this issuer emitted.
            model.Chave = DocumentoFiscal.CompletarChave("35" + "2612" + "11444777000161" + "55" + "001" + model.Numero.PadLeft(9, '0') + "1" + "12345678");
            // EventoTipo 4 chooses the event. The result must echo the key and carry a protocol.
            model.Manifesto.EventoTipo = 4;

            var retorno = Servico(model).Manifestar();

            Assert.True(retorno.Success, retorno.Message);
            Assert.Equal(model.Chave, retorno.Chave);
            Assert.False(string.IsNullOrEmpty(retorno.Protocolo));
        }

        [Fact]
        public void GerarPdfNFCe_sem_o_arquivo_no_caminho_esperado_nao_da_sucesso()
        {
            var model = NotaExemplo.Modelo();
            model.XML = Servico(model).Emitir().XML;
            // The temp folder path has its trailing separator removed, and the file name is a
            // fresh GUID. No PDF can be present at the expected place, so the call must fail with
            // the print error message.
            model.CaminhoPDF = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
            model.NomePDF = Guid.NewGuid().ToString("N") + ".pdf";

            var retorno = Servico(model).GerarPdfNFCe();

            Assert.False(retorno.Success);
            Assert.StartsWith("Não foi possível gerar impressão.", retorno.Message);
        }

        [Fact]
        public void Configurar_grava_o_que_ConfigLer_devolve_e_forma_emissao_fora_da_lista_mantem_a_gravada()
        {
            // Both components share one config file, so the second one reads what the first wrote.
            var arquivo = NotaExemplo.ArquivoConfig();
            var model = NotaExemplo.Modelo();
            model.Modelo = "65";
            model.FormaEmissao = 9;
            // The first service writes model "65" and FormaEmissao 9 into the file. The second
            // passes FormaEmissao 0, which does not replace the stored value. The second component
            // ends with NFCe, teOffLine and ";" as QuebradeLinha.
            new DFeNFe(NotaExemplo.Componente(arquivo), model, true);

            model.FormaEmissao = 0;
            var outro = NotaExemplo.Componente(arquivo);
            new DFeNFe(outro, model, true);

            Assert.Equal(ModeloNFe.moNFCe, outro.Config.ModeloDF);
            Assert.Equal(TipoEmissao.teOffLine, outro.Config.FormaEmissao);
            Assert.Equal(";", outro.Config.QuebradeLinha);
        }
    }
}
