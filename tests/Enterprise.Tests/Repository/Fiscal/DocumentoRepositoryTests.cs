/*
 * Tests DocumentoRepository on fiscal notes stored in the shared test database. It covers the
 * messages validarDocumento adds to a list for missing or inconsistent data, saving authorisation
 * and cancellation returns, saving an edited service note with its tax rows, and period listings
 * under a month-first culture. Every test starts from SPEDFiscalRepositoryTests.NotaDeSaida and
 * gives the note's state a UF ID of its own before saving. ValidarComLista holds the common path:
 * store a valid note, change it in memory, then validate it with a message list so each problem
 * comes back as text.
 */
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
                // The stored note lacks its first item's CST, so only the regime decides whether
                // that is reported.
                nota.Estabelecimento.Municipio.UF.ID = 41;
                nota.DocumentoItem.First().DocumentoItemTributo.Single().CST = null;
                ctx.Documento.Add(nota);
                ctx.SaveChanges();
                // Each call changes the regime on the tracked establishment in memory and
                // validates the same note again with a fresh list.
                Func<Regime, List<string>> validar = regime =>
                {
                    nota.Estabelecimento.Regime = (byte)regime;
                    return new DocumentoRepository(ctx).validarDocumento(nota, new Usuario { EmpresaID = nota.EmpresaID }, new List<string>());
                };

                // Under normal taxation the missing CST is reported for item 1; under Simples
                // Nacional it is not.
                const string semCST = "Campo CSTB/CSOSN Obrigatório, Item: 1 - Produto";
                Assert.Contains(semCST, validar(Regime.TributacaoNormal));
                Assert.DoesNotContain(semCST, validar(Regime.SimplesNacional));
            }
        }

        [Fact]
        public void validarDocumento_com_lista_relata_a_operacao_de_outra_empresa_sem_quebrar()
        {
            using (var ctx = new EntitiesContext())
            {
                var nota = SPEDFiscalRepositoryTests.NotaDeSaida();
                nota.FinalidadeEmissao = 1;
                nota.Estabelecimento.Municipio.UF.ID = 42;
                // The operation is moved to a new company, so looking it up for the user's company
                // fails and must come back as a message in the list.
                nota.Operacao.Empresa = new global::Models.dbo.Empresa { Nome = "Outra loja" };
                ctx.Documento.Add(nota);
                ctx.SaveChanges();

                Assert.Contains("Operação não encontrada", new DocumentoRepository(ctx).validarDocumento(nota, new Usuario { EmpresaID = nota.EmpresaID }, new List<string>()));
            }
        }

        /// <summary>Stores a sale note of purpose 1 in a state of its own, applies <paramref name="mudar"/> and validates it with a message list.</summary>
        static List<string> ValidarComLista(byte uf, Action<Documento> mudar)
        {
            using (var ctx = new EntitiesContext())
            {
                var nota = SPEDFiscalRepositoryTests.NotaDeSaida();
                nota.FinalidadeEmissao = 1;
                nota.Estabelecimento.Municipio.UF.ID = uf;
                ctx.Documento.Add(nota);
                ctx.SaveChanges();
                // The change comes after the save, so the stored note stays as built and only the
                // object passed in is altered.
                mudar(nota);
                return new DocumentoRepository(ctx).validarDocumento(nota, new Usuario { EmpresaID = nota.EmpresaID }, new List<string>());
            }
        }

        [Fact]
        public void validarDocumento_com_lista_relata_a_finalidade_que_falta_sem_quebrar()
        {
            Assert.Contains("Finalidade Obrigatório", ValidarComLista(163, nota => nota.FinalidadeEmissao = null));
        }

        [Fact]
        public void validarDocumento_com_lista_relata_o_produto_nao_encontrado_sem_quebrar()
        {
            // Item ID 0 matches no product, and the message names the last item's sequence, 3.
            Assert.Contains("Produto não encontrado: sequencia 3", ValidarComLista(164, nota => nota.DocumentoItem.Last().ItemID = 0));
        }

        [Fact]
        public void validarDocumento_com_lista_relata_o_item_sem_CFOP_sem_quebrar()
        {
            Assert.Contains("Campo CFOP Obrigatório, Item: 1 - Produto", ValidarComLista(165, nota => nota.DocumentoItem.First().CFOPID = null));
        }

        [Fact]
        public void validarDocumento_com_lista_relata_o_participante_que_falta_sem_quebrar()
        {
            Assert.Contains("Participante não encontrado", ValidarComLista(166, nota => nota.PessoaID = 0));
        }

        [Fact]
        public void validarDocumento_com_lista_relata_os_subtotais_dos_itens_diferentes_do_total_dos_itens()
        {
            // The item subtotals no longer add up to the header total of 200, so the mismatch must
            // be reported.
            Assert.Contains("A soma dos valores dos itens está diferente do valor total dos itens do documento.", ValidarComLista(167, nota => nota.TotalItens = 200m));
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
                // The same return, with series 1 and number 10, serves both calls: false saves an
                // authorisation and true saves a cancellation.
                var retorno = new RetornoDFeViewModel { Serie = "1", Numero = 10, Ambiente = 2, Chave = "35230312345678000195550010000000101000000107", XML = "<nfeProc/>" };

                var autorizacao = repositorio.SalvarInformacoesXML(nota.ID, retorno, false);
                Assert.True(autorizacao.Success, autorizacao.Message);
                var cancelamento = repositorio.SalvarInformacoesXML(nota.ID, retorno, true);
                Assert.True(cancelamento.Success, cancelamento.Message);
                // The row is read untracked, so the situation checked is the stored one after both
                // saves.
                Assert.Equal((byte)Documento.SituacaoEnum.Cancelado, ctx.Documento.AsNoTracking().Single(x => x.ID == nota.ID).Situacao);
            }
        }

        [Fact]
        public void SalvarNFSE_na_edicao_grava_e_soma_os_tributos_enviados_com_os_itens()
        {
            var nota = SPEDFiscalRepositoryTests.NotaDeSaida();
            nota.Estabelecimento.Municipio.UF.ID = 197;
            nota.Situacao = (byte)DocumentoNFSeSituacao.Pendente;
            nota.Pessoa.PessoaEndereco.Add(new global::Models.dbo.PessoaEndereco { Logradouro = "Rua B", Municipio = nota.Estabelecimento.Municipio });
            Usuario usuario;
            using (var ctx = new EntitiesContext())
            {
                ctx.Documento.Add(nota);
                ctx.SaveChanges();
                var grupo = Financeiro.PagamentoRepositoryTests.Grupo(ctx, nota.EmpresaID, "/Fiscal/DocumentoNFSE/Editar");
                ctx.SaveChanges();
                usuario = new Usuario { Email = "fiscal@nfse.example", EmpresaID = nota.EmpresaID, EstabelecimentoID = nota.EstabelecimentoID, GrupoPermissaoID = grupo.Id };
            }
            // The stored items come back with their tax rows, the first one's value changed, plus a new item with an ISS row.
            var edicao = new Documento { ID = nota.ID, PessoaID = nota.PessoaID, OperacaoID = nota.OperacaoID, Emissao = nota.Emissao, Prestacao = nota.Emissao };
            // Each stored item is sent back with its own ID and its single tax row's ID, the row
            // now set to ICMS with a value of 1.
            foreach (var item in nota.DocumentoItem)
                edicao.DocumentoItem.Add(new DocumentoItem { ID = item.ID, ItemID = item.ItemID, Quantidade = 1, Preco = item.Preco, SubTotal = item.SubTotal,
                    DocumentoItemTributo = { new DocumentoItemTributo { ID = item.DocumentoItemTributo.Single().ID, TributoTipo = (byte)TributoTipo.ICMS, Valor = 1m } } });
            // The new item has no ID and one ISS row: 5 percent of a base of 100 gives 5.
            edicao.DocumentoItem.Add(new DocumentoItem { ItemID = nota.DocumentoItem.First().ItemID, Quantidade = 1, Preco = 100m, SubTotal = 100m,
                DocumentoItemTributo = { new DocumentoItemTributo { TributoTipo = (byte)TributoTipo.ISS, Aliquota = 5m, BaseCalculo = 100m, Valor = 5m } } });

            using (var ctx = new EntitiesContext())
            {
                new DocumentoRepository(ctx).SalvarNFSE(edicao, usuario);

                // The note's ISS total must equal the ISS rows sent, here only the new item's 5.
                Assert.Equal(5m, ctx.Documento.AsNoTracking().Single(x => x.ID == nota.ID).ISSValor);
                var tributos = ctx.DocumentoItemTributo.AsNoTracking().Where(x => x.DocumentoItem.DocumentoID == nota.ID).ToList();
                // Ordered by tax type and then ID, the three existing ICMS rows of 1 come before
                // the new ISS row of 5. This shows the existing rows were updated and the new one
                // inserted.
                Assert.Equal(new[] { 1m, 1m, 1m, 5m }, tributos.OrderBy(x => x.TributoTipo).ThenBy(x => x.ID).Select(x => x.Valor).ToArray());
            }
        }

        [Fact]
        public void Listagens_por_periodo_acham_a_nota_do_dia_31_numa_cultura_que_le_o_mes_primeiro()
        {
            var cultura = Thread.CurrentThread.CurrentCulture;
            // en-US reads dates month first, so a day of 31 cannot be parsed as a month there. The
            // finally block restores the thread's culture for later tests.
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

                    // The period ends at midnight on the 31st, yet the note issued at 15:00 that
                    // day must be found, so the end must count as the whole day.
                    Assert.Equal(nota.ID, repositorio.GetDFEPeriodoPorEmissao(new DateTime(2023, 3, 1), new DateTime(2023, 3, 31), nota.EmpresaID, nota.EstabelecimentoID).Single().ID);

                    // The inclusion listing is checked only after the operation's model is set to
                    // "54" and saved. Both bounds of the query are the note's own Inclusao.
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
