using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Threading;
using Enterprise.Tests.TillDatabase;
using Enumerador.Fiscal;
using Library.Utils;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Fiscal;
using Xunit;

namespace Enterprise.Tests.Repository.Fiscal
{
    [Collection("TillDatabase")]
    public class DocumentoRepositoryTests
    {
        public DocumentoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void validarDocumento_exige_o_CST_do_ICMS_no_regime_normal_e_nao_no_Simples()
        {
            using (var ctx = new EntitiesContext())
            {
                var nota = SPEDFiscalRepositoryTests.NotaDeSaida();
                nota.FinalidadeEmissao = 1;
                nota.Estabelecimento.Municipio.UF.ID = 41;
                nota.DocumentoItem.First().DocumentoItemTributo.Single().CST = null;
                ctx.Documento.Add(nota);
                ctx.SaveChanges();
                Func<Regime, List<string>> validar = regime =>
                {
                    nota.Estabelecimento.Regime = (byte)regime;
                    return new DocumentoRepository(ctx).validarDocumento(nota, new Usuario { EmpresaID = nota.EmpresaID }, new List<string>());
                };

                const string semCST = "Campo CSTB/CSOSN Obrigatório, Item: 1 - Produto";
                Assert.Contains(semCST, validar(Regime.TributacaoNormal));
                Assert.DoesNotContain(semCST, validar(Regime.SimplesNacional));
            }
        }

        [Fact]
        public void SalvarInformacoesXML_autoriza_e_depois_cancela_a_nota_com_a_sua_propria_serie_e_numero()
        {
            using (var ctx = new EntitiesContext())
            {
                var nota = SPEDFiscalRepositoryTests.NotaDeSaida();
                nota.Estabelecimento.Municipio.UF.ID = 151;
                nota.Situacao = (byte)Documento.SituacaoEnum.Pendente;
                nota.Ambiente = 2;
                ctx.Documento.Add(nota);
                ctx.SaveChanges();
                var repositorio = new DocumentoRepository(ctx);
                var retorno = new RetornoDFeViewModel { Serie = "1", Numero = 10, Ambiente = 2, Chave = "35230312345678000195550010000000101000000107", XML = "<nfeProc/>" };

                var autorizacao = repositorio.SalvarInformacoesXML(nota.ID, retorno, false);
                Assert.True(autorizacao.Success, autorizacao.Message);
                var cancelamento = repositorio.SalvarInformacoesXML(nota.ID, retorno, true);
                Assert.True(cancelamento.Success, cancelamento.Message);
                Assert.Equal((byte)Documento.SituacaoEnum.Cancelado, ctx.Documento.AsNoTracking().Single(x => x.ID == nota.ID).Situacao);
            }
        }

        [Fact]
        public void Listagens_por_periodo_acham_a_nota_do_dia_31_numa_cultura_que_le_o_mes_primeiro()
        {
            var cultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                using (var ctx = new EntitiesContext())
                {
                    var nota = SPEDFiscalRepositoryTests.NotaDeSaida();
                    nota.Estabelecimento.Municipio.UF.ID = 152;
                    nota.Emissao = new DateTime(2023, 3, 31, 15, 0, 0);
                    ctx.Documento.Add(nota);
                    ctx.SaveChanges();
                    var repositorio = new DocumentoRepository(ctx);

                    Assert.Equal(nota.ID, repositorio.GetDFEPeriodoPorEmissao(new DateTime(2023, 3, 1), new DateTime(2023, 3, 31), nota.EmpresaID, nota.EstabelecimentoID).Single().ID);

                    nota.Operacao.Modelo = "54";
                    ctx.SaveChanges();
                    Assert.Equal(nota.ID, repositorio.GetNFSEePeriodoPorInclusao(nota.Inclusao, nota.Inclusao, nota.EmpresaID, nota.EstabelecimentoID).Single().ID);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }
    }
}
