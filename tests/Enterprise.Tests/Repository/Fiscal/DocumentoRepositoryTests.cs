using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Fiscal;
using Models;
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
    }
}
