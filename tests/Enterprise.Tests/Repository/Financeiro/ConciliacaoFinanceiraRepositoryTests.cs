/*
 * Tests ConciliacaoFinanceiraRepository in two ways. Import tests parse in-memory lists or
 * temporary text files and check the view models that come back. Save, finalize and reverse tests
 * seed a company, a permission group, a financial account and a receivable in one context, using
 * shared helpers on PagamentoRepositoryTests and Sincronizador.ExportacaoTests. They then call
 * Salvar or Estornar in a fresh context and read the results back with AsNoTracking, so what they
 * see comes from the database and not from tracked entities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Financeiro;
using ViewModels.Financeiro;
using ViewModels.Integration;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    /// <summary>
    /// The collection name ties this class to the shared EntitiesDatabase fixture, and xUnit runs
    /// classes of one collection one after another. Each seeding test creates its own company under
    /// a distinct store name.
    /// </summary>
    [Collection("TillDatabase")]
    public class ConciliacaoFinanceiraRepositoryTests
    {
        /// <summary>
        /// The fixture is accepted but not stored; every test opens its own EntitiesContext.
        /// </summary>
        public ConciliacaoFinanceiraRepositoryTests(EntitiesDatabase database) { }

        /// <summary>
        /// Only network, product and NSU vary. Every payment is gross 100, administration 2.5, paid
        /// 97.5, sold 2026-03-10 and paid 2026-04-09, with authorization "A" plus the NSU.
        /// </summary>
        private static BoaVistaViewModelPagamento Pagamento(string rede, string produto, string nsu)
        {
            return new BoaVistaViewModelPagamento
            {
                rede = rede, produto = produto, nsu = nsu, autorizacao = "A" + nsu,
                dataVenda = new DateTime(2026, 3, 10), horaVenda = "10:30:00", dataPagamento = new DateTime(2026, 4, 9),
                valorBruto = 100m, valorAdministracao = 2.5m, valorPago = 97.5m, parcela = 1
            };
        }

        [Fact]
        public void ImportarBoaVistaDados_deixa_fora_a_rede_233_e_marca_debito_so_no_produto_D()
        {
            // The context gets a connection string naming only a host, and the test expects the
            // import to finish on it.
            var repositorio = new ConciliacaoFinanceiraRepository(new EntitiesContext("Host=sem-banco"));
            var dados = new List<ConciliacaoFinanceiraArquivoViewModel>();

            // The target list is passed by ref and filled with one entry per payment that is kept.
            repositorio.ImportarBoaVistaDados(new List<BoaVistaViewModelPagamento>
            {
                Pagamento("001", "D", "1"),
                Pagamento("233", "D", "2"),
                Pagamento("001", "C", "3"),
            }, ref dados);

            // Of NSUs 1, 2 and 3, only the payment on network "233" is missing, and the other two
            // keep their input order.
            Assert.Equal(new[] { "1", "3" }, dados.ConvertAll(d => d.NSU));
            // Product "D" maps to Débito and product "C" maps to Crédito.
            Assert.Equal("Débito", dados[0].Natureza);
            Assert.Equal("Crédito", dados[1].Natureza);
            // The net value comes from valorPago (97.5), not from gross minus administration
            // computed again.
            Assert.Equal(97.5m, dados[0].ValorLiquido);
            // DataCredito is taken from dataPagamento, not from dataVenda.
            Assert.Equal(new DateTime(2026, 4, 9), dados[0].DataCredito);
        }

        [Fact]
        public void ImportarArquivoStone_pula_o_cabecalho_desconta_as_taxas_e_ignora_NSU_zero()
        {
            // GetTempFileName creates an empty file that WriteAllLines then overwrites.
            var caminho = Path.GetTempFileName();
            // The header row is skipped. Fields are semicolon-separated, with authorization in
            // column 0, NSU in column 10, gross in 12, anticipation fee in 14 and administration
            // fee in 15. The empty third line must not become a record.
            File.WriteAllLines(caminho, new[]
            {
                "autorizacao;c1;c2;c3;venda;credito;natureza;c7;plano;bandeira;nsu;cartao;bruto;c13;antecipacao;adm",
                "\"AUT1\";x;x;x;2026-03-10;2026-04-09;Crédito;x;3;Visa;123;****1234;100.00;x;1.50;2.50",
                "",
                "\"AUT2\";x;x;x;2026-03-11;2026-04-10;Débito;x;1;Master;0;****9999;50.00;x;0;1.00",
            });
            try
            {
                // The second argument is passed empty.
                var dados = new ConciliacaoFinanceiraRepository(new EntitiesContext("Host=sem-banco")).ImportarArquivoStone(caminho, "");

                // Two records from four lines show that both the header and the blank line were
                // dropped.
                Assert.Equal(2, dados.Count);
                // The surrounding quotes on the authorization field are stripped.
                Assert.Equal("AUT1", dados[0].Autorizacao);
                // Traced: 100.00 gross minus 1.50 anticipation minus 2.50 administration gives
                // 96.00.
                Assert.Equal(96.00m, dados[0].ValorLiquido);
                // The expected date and the credit date come out the same.
                Assert.Equal(dados[0].DataCredito, dados[0].DataPrevista);
                Assert.Equal("123", dados[0].NSU);
                // An NSU of "0" still yields a record, but with a null NSU rather than the text
                // "0".
                Assert.Null(dados[1].NSU);
            }
            finally
            {
                // The finally block removes the temporary file whether or not an assertion fails.
                File.Delete(caminho);
            }
        }

        [Fact]
        public void Finalizar_sem_administradora_nao_pede_agente_cobrador_a_Stone_e_a_Rede()
        {
            var usuario = new Usuario();
            var conta = new ContaFinanceira { Nome = "Cartões", Ativo = true };
            using (var ctx = new EntitiesContext())
            {
                // The chained assignment puts the user and the account in the same company;
                // Matriz's administradora output is discarded.
                usuario.EmpresaID = conta.EmpresaID = PagamentoRepositoryTests.Matriz(ctx, "Loja Sem Administradora", "Cliente", out _).EmpresaID;
                // The group grants only the Finalizar route.
                usuario.GrupoPermissaoID = PagamentoRepositoryTests.Grupo(ctx, usuario.EmpresaID, "/Financeiro/ConciliacaoFinanceira/Finalizar").Id;
                ctx.ContaFinanceira.Add(conta);
                ctx.SaveChanges();
            }

            // Both conciliators must reject finalizing when AdministradoraID is not set.
            foreach (var conciliador in new[] { ConciliacaoFinanceiraConciliador.Stone, ConciliacaoFinanceiraConciliador.Rede })
            {
                // AdministradoraID is never set here, and the account ID comes from the save
                // above.
                var conciliacao = new ConciliacaoFinanceira { Finalizar = true, Conciliador = (byte)conciliador, ContaFinanceiraID = conta.ID };
                // One empty item is added, so the reconciliation is not itemless.
                conciliacao.ConciliacaoFinanceiraItem.Add(new ConciliacaoFinanceiraItem());
                // A new context per conciliator keeps entities from the failed save of one loop
                // pass out of the next.
                using (var ctx = new EntitiesContext())
                    Assert.Equal("Campo Administradora Obrigatório",
                        Assert.Throws<Exception>(() => new ConciliacaoFinanceiraRepository(ctx).Salvar(conciliacao, usuario)).Message);
            }
        }

        /// <summary>
        /// A Rede reconciliation to finalize, in a new company, whose one item is an open card instalment of valor of a
        /// receivable of 100 in parcelas instalments (ratear may add its allocations, given the store and the chart
        /// account), saved with the user that may finalize it.
        /// </summary>
        static ConciliacaoFinanceira ConciliacaoDeUmRecebimento(string loja, decimal valor, byte parcelas, Action<Conta, Estabelecimento, long> ratear, out Usuario usuario, out ContaPagamento receber)
        {
            // The reconciliation date matches the payment date and the receivable's due date,
            // 2026-04-09.
            var conciliacao = new ConciliacaoFinanceira { Finalizar = true, Conciliador = (byte)ConciliacaoFinanceiraConciliador.Rede, DataConciliacao = new DateTime(2026, 4, 9) };
            using (var ctx = new EntitiesContext())
            {
                // Matriz also returns the administrator, which becomes the receivable's person and
                // the reconciliation's AdministradoraID.
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, loja, "Rede", out var administradora);
                var empresa = estabelecimento.Empresa;
                var conta = new ContaFinanceira { Nome = "Cartões", EmpresaID = empresa.ID, Ativo = true };
                var planoContaID = Sincronizador.ExportacaoTests.PlanoConta(ctx, empresa.ID);
                // The receivable Conta is always 100, while the payment line carries valor. So
                // valor 50 with parcelas 2 is one 50 instalment of the 100, and Parcela stays 1.
                receber = new ContaPagamento { FormaPagamento = new FormaPagamento { EmpresaID = empresa.ID, Nome = "Cartão", Ativo = true }, Data = new DateTime(2026, 4, 9), Valor = valor, Total = valor, Conta = new Conta
                {
                    EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, PessoaID = administradora.ID, Tipo = (byte)ContaTipo.ContaReceber, Valor = 100m, Total = 100m, TotalConta = 100m,
                    Parcela = 1, Parcelas = parcelas, Emissao = new DateTime(2026, 3, 10), Vencimento = new DateTime(2026, 4, 9), Situacao = (byte)ContaSituacao.Aberto
                } };
                // ratear runs before SaveChanges, so any ContaRateio rows it adds are inserted
                // together with the Conta.
                ratear?.Invoke(receber.Conta, estabelecimento, planoContaID);
                // The group grants Finalizar, Novo and Editar, so the same user can also save
                // without finalizing.
                var grupo = PagamentoRepositoryTests.Grupo(ctx, empresa.ID, "/Financeiro/ConciliacaoFinanceira/Finalizar", "/Financeiro/ConciliacaoFinanceira/Novo", "/Financeiro/ConciliacaoFinanceira/Editar");
                ctx.ContaFinanceira.Add(conta);
                ctx.ContaPagamento.Add(receber);
                ctx.SaveChanges();
                // The user has no Id; only company, store and group are set.
                usuario = new Usuario { Id = null, EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id };
                // The IDs are read after SaveChanges, which fills in the generated keys.
                conciliacao.ContaFinanceiraID = conta.ID;
                conciliacao.AdministradoraID = administradora.ID;
                conciliacao.PlanoContaID = planoContaID;
            }
            // The item is added after the context is disposed. It refers to the payment by
            // receber.ID, not by navigation. Valor and ValorReceber both equal valor, so there are
            // no fees unless a test sets them.
            conciliacao.ConciliacaoFinanceiraItem.Add(new ConciliacaoFinanceiraItem { ContaPagamentoID = receber.ID, Valor = valor, ValorReceber = valor });
            return conciliacao;
        }

        [Fact]
        public void Finalizar_lanca_o_recebimento_na_conferencia_como_conta_a_receber_ligado_ao_pagamento()
        {
            // One instalment of 100 with no allocations and no fees.
            var conciliacao = ConciliacaoDeUmRecebimento("Loja Cartões", 100m, 1, null, out var usuario, out var receber);

            using (var ctx = new EntitiesContext())
            {
                new ConciliacaoFinanceiraRepository(ctx).Salvar(conciliacao, usuario);

                // Single requires exactly one conferencia for the account.
                var conferencia = ctx.Conferencia.AsNoTracking().Single(c => c.ContaFinanceiraID == conciliacao.ContaFinanceiraID);
                Assert.Equal((byte)ConferenciaTipo.ContaReceber, conferencia.Tipo);
                // The ContaPagamento is reloaded because its PagamentoID is only known after
                // Salvar has finalized it.
                Assert.Equal(ctx.ContaPagamento.AsNoTracking().Single(p => p.ID == receber.ID).PagamentoID.Value, conferencia.PagamentoID);
            }
        }

        [Fact]
        public void Finalizar_com_a_antecipacao_junto_paga_e_confere_so_a_taxa_de_administracao()
        {
            // Not separate, the anticipation fee gets no payable, so the fee payment is the 2.50 administration fee alone.
            var conciliacao = ConciliacaoDeUmRecebimento("Loja Antecipação Junto", 100m, 1, null, out var usuario, out _);
            // Traced: 100 minus 2.5 administration minus 1 anticipation leaves 96.5 to receive.
            var item = conciliacao.ConciliacaoFinanceiraItem.Single();
            item.TaxaAdministrativaValor = 2.5m;
            item.TaxaAntecipacaoValor = 1m;
            item.ValorReceber = 96.5m;

            using (var ctx = new EntitiesContext())
            {
                new ConciliacaoFinanceiraRepository(ctx).Salvar(conciliacao, usuario);

                // The "Conciliação Financeira - Taxa" history picks out the fee conferencia; its
                // 2.5 excludes the 1.00 anticipation fee.
                Assert.Equal(2.5m, ctx.Conferencia.AsNoTracking().Single(c => c.ContaFinanceiraID == conciliacao.ContaFinanceiraID && c.Historico == "Conciliação Financeira - Taxa").Valor);
            }
        }

        [Fact]
        public void Finalizar_com_a_antecipacao_separada_sem_taxa_paga_so_a_taxa_de_administracao()
        {
            // Separate anticipation with no fee has no payable, so the fee payment holds one item, the 2.50 administration fee.
            var conciliacao = ConciliacaoDeUmRecebimento("Loja Antecipação Sem Taxa", 100m, 1, null, out var usuario, out _);
            // Anticipation is separate, but TaxaAntecipacaoValor stays 0, so 100 minus 2.5 gives
            // 97.5.
            conciliacao.AntecipacaoSeparado = true;
            var item = conciliacao.ConciliacaoFinanceiraItem.Single();
            item.TaxaAdministrativaValor = 2.5m;
            item.ValorReceber = 97.5m;

            using (var ctx = new EntitiesContext())
            {
                new ConciliacaoFinanceiraRepository(ctx).Salvar(conciliacao, usuario);

                // conciliacao.ContaID is read after Salvar, which the test expects to set it. The
                // payment item that pays that account gives the fee payment.
                var pagamentoID = ctx.PagamentoItem.AsNoTracking().Single(i => i.ContaID == conciliacao.ContaID).PagamentoID;
                // Single requires the fee payment to hold one item totaling 2.5.
                Assert.Equal(2.5m, ctx.PagamentoItem.AsNoTracking().Single(i => i.PagamentoID == pagamentoID).Total);
            }
        }

        [Fact]
        public void Finalizar_uma_conciliacao_ja_gravada_grava_nela_a_conta_da_taxa()
        {
            // The only fee is 2.5 administration.
            var conciliacao = ConciliacaoDeUmRecebimento("Loja Conciliação Gravada", 100m, 1, null, out var usuario, out _);
            conciliacao.ConciliacaoFinanceiraItem.Single().TaxaAdministrativaValor = 2.5m;
            // The first save stores the reconciliation without finalizing it.
            conciliacao.Finalizar = false;
            using (var ctx = new EntitiesContext())
                new ConciliacaoFinanceiraRepository(ctx).Salvar(conciliacao, usuario);

            // The same object is saved again, now with the ID from the first save, so the second
            // Salvar finalizes an existing row.
            conciliacao.Finalizar = true;
            using (var ctx = new EntitiesContext())
            {
                new ConciliacaoFinanceiraRepository(ctx).Salvar(conciliacao, usuario);

                // The company's only ContaPagar is the fee account created by finalizing.
                var contaTaxaID = ctx.Conta.AsNoTracking().Single(c => c.EmpresaID == usuario.EmpresaID && c.Tipo == (byte)ContaTipo.ContaPagar).ID;
                // The stored row, not just the object in memory, must carry that ContaID.
                Assert.Equal(contaTaxaID, ctx.ConciliacaoFinanceira.AsNoTracking().Single(c => c.ID == conciliacao.ID).ContaID);
            }
        }

        [Fact]
        public void Editar_uma_conciliacao_ja_gravada_grava_a_taxa_de_antecipacao_do_item()
        {
            var conciliacao = ConciliacaoDeUmRecebimento("Loja Edição Antecipação", 100m, 1, null, out var usuario, out _);
            // The first save stores the reconciliation and its item, giving the item an ID.
            conciliacao.Finalizar = false;
            using (var ctx = new EntitiesContext())
                new ConciliacaoFinanceiraRepository(ctx).Salvar(conciliacao, usuario);

            var item = conciliacao.ConciliacaoFinanceiraItem.Single();
            // Only the item's anticipation fee changes between the two saves.
            item.TaxaAntecipacaoValor = 1m;
            using (var ctx = new EntitiesContext())
            {
                new ConciliacaoFinanceiraRepository(ctx).Salvar(conciliacao, usuario);

                // The item is read back by the ID from the first save, so the edit must update
                // that row.
                Assert.Equal(1m, ctx.ConciliacaoFinanceiraItem.AsNoTracking().Single(i => i.ID == item.ID).TaxaAntecipacaoValor);
            }
        }

        /// <summary>
        /// Traced: with 0 already paid, the 50 goes to the 60 allocation, giving 50 and 0. With 50
        /// paid, 10 fills the 60 allocation and the remaining 40 goes to the 40 allocation, giving
        /// 60 and 40.
        /// </summary>
        [Theory]
        [InlineData(0, 50, 0)]
        [InlineData(50, 60, 40)]
        public void Finalizar_parcela_menor_que_o_primeiro_rateio_soma_o_valor_ao_que_falta_pagar_nos_rateios(int jaPago, int primeiro, int segundo)
        {
            // An instalment of 50 of a receivable of 100 split 60 and 40, with jaPago of the 60 paid by an earlier instalment.
            var conciliacao = ConciliacaoDeUmRecebimento("Loja Rateio Cartões", 50m, 2, (conta, estabelecimento, planoContaID) =>
            {
                // ValorPago = jaPago records what an earlier instalment already paid on this
                // allocation.
                conta.ContaRateio.Add(new ContaRateio { EstabelecimentoID = estabelecimento.ID, PlanoContaID = planoContaID, Valor = 60m, ValorPago = jaPago });
                conta.ContaRateio.Add(new ContaRateio { EstabelecimentoID = estabelecimento.ID, PlanoContaID = planoContaID, Valor = 40m });
            }, out var usuario, out var receber);

            using (var ctx = new EntitiesContext())
            {
                new ConciliacaoFinanceiraRepository(ctx).Salvar(conciliacao, usuario);

                // Ordering by ID returns the allocations in insertion order, the 60 first, then
                // the 40.
                Assert.Equal(new[] { (decimal)primeiro, segundo }, ctx.ContaRateio.AsNoTracking().Where(r => r.ContaID == receber.ContaID).OrderBy(r => r.ID).Select(r => r.ValorPago).ToArray());
            }
        }

        [Fact]
        public void ImportarArquivoPagSeguro_le_o_liquido_com_ponto_decimal_como_o_bruto_e_a_taxa()
        {
            // The temporary file holds a header and one row with dot-decimal amounts.
            var caminho = Path.GetTempFileName();
            File.WriteAllLines(caminho, new[]
            {
                "cartao;c1;venda;natureza;bandeira;c5;autorizacao;bruto;liquido;taxa;situacao;nsu",
                "****1234;x;10/03/2026;Crédito;Visa;x;A1;100.00;97.50;2.50;Paga;123",
            });
            // The culture is pt-BR, where the decimal separator is a comma. It is saved first and
            // restored in finally so later code on this thread is unaffected.
            var cultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                // The second argument is a date string in day/month/year form.
                var dados = new ConciliacaoFinanceiraRepository(new EntitiesContext("Host=sem-banco")).ImportarArquivoPagSeguro(caminho, "09/04/2026");

                // Gross 100.00 must not be read as 10000 under pt-BR.
                Assert.Equal(100m, dados.Single().ValorBruto);
                // The net 97.50 is read with the dot as the decimal point, the same as the gross.
                Assert.Equal(97.50m, dados.Single().ValorLiquido);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
                File.Delete(caminho);
            }
        }

        [Fact]
        public void ImportarArquivoPagSeguro_com_uma_linha_sem_a_coluna_do_NSU_lanca_o_erro_com_o_numero_da_linha()
        {
            // The third line stops after the situation column, so it has no NSU field.
            var caminho = Path.GetTempFileName();
            File.WriteAllLines(caminho, new[]
            {
                "cartao;c1;venda;natureza;bandeira;c5;autorizacao;bruto;liquido;taxa;situacao;nsu",
                "****1234;x;10/03/2026;Crédito;Visa;x;A1;100.00;97.50;2.50;Paga;123",
                "****5678;x;10/03/2026;Crédito;Visa;x;A2;50.00;48.75;1.25;Paga",
            });
            // As in the previous test, the culture is switched to pt-BR and restored afterwards.
            var cultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                var erro = Assert.Throws<Exception>(() => new ConciliacaoFinanceiraRepository(new EntitiesContext("Host=sem-banco")).ImportarArquivoPagSeguro(caminho, "09/04/2026"));

                Assert.Contains("linha 3", erro.Message);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
                File.Delete(caminho);
            }
        }

        [Fact]
        public void ConciliarContas_soma_ao_liquido_do_arquivo_os_ajustes_a_credito_e_tira_os_a_debito()
        {
            // The gross 102.5 is not part of the expected total.
            var extratos = new List<ConciliacaoFinanceiraArquivoViewModel> { new ConciliacaoFinanceiraArquivoViewModel { ValorBruto = 102.5m, ValorLiquido = 100m } };
            // One credit adjustment of 80 and one debit adjustment of 50.
            var ajustes = new List<ConciliacaoFinanceiroArquivoAjustesViewModel>
            {
                new ConciliacaoFinanceiroArquivoAjustesViewModel { ValorCredito = 80m },
                new ConciliacaoFinanceiroArquivoAjustesViewModel { ValorDebito = 50m },
            };

            using (var ctx = new EntitiesContext())
            {
                // Conciliator 14 with no matching payment method in the company returns the file totals only.
                var resultado = new ConciliacaoFinanceiraRepository(ctx).ConciliarContas(extratos, 0, "2026-03-01", "2026-03-31", 0, 14, 0, new Usuario { EmpresaID = 0 }, ajustes);

                // Traced: 100 net plus 80 credit minus 50 debit gives 130.
                Assert.Equal(130m, resultado.TotalArquivoLiquido);
            }
        }

        [Fact]
        public void Estornar_de_uma_conta_ja_estornada_antes_estorna_o_pagamento_desta_conciliacao()
        {
            // These values are carried out of the seeding context into the context that reverses.
            long conciliacaoId, pagamentoAtualId;
            Usuario usuario;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Estorno Cartões", "Rede", out var administradora);
                var empresa = estabelecimento.Empresa;
                var contaFinanceira = new ContaFinanceira { Nome = "Cartões", EmpresaID = empresa.ID, Ativo = true };
                var formaPagamento = new FormaPagamento { EmpresaID = empresa.ID, Nome = "Cartão", Ativo = true };
                // The receivable is already paid because both payments below settle it.
                var conta = new Conta
                {
                    EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, PessoaID = administradora.ID, Tipo = (byte)ContaTipo.ContaReceber, Valor = 100m, Total = 100m, TotalConta = 100m,
                    Parcela = 1, Parcelas = 1, Emissao = new DateTime(2026, 3, 10), Vencimento = new DateTime(2026, 4, 9), Situacao = (byte)ContaSituacao.Pago
                };
                // Paid by an earlier reconciliation that was reversed, then paid again by this one.
                Func<byte, ContaPagamento> pagamento = situacao =>
                {
                    // Each call builds a new Pagamento with one PagamentoItem on the same Conta,
                    // plus a ContaPagamento linked to it. Each saves at once, so the two get
                    // separate IDs.
                    var geral = new Pagamento { EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, Situacao = situacao, Total = 100m };
                    geral.PagamentoItem.Add(new PagamentoItem { Conta = conta, Total = 100m, Recebido = 100m, Situacao = situacao });
                    var item = new ContaPagamento { Conta = conta, Pagamento = geral, FormaPagamento = formaPagamento, ContaFinanceira = contaFinanceira, Data = new DateTime(2026, 4, 9), Valor = 100m, Total = 100m, Situacao = situacao };
                    ctx.ContaPagamento.Add(item);
                    ctx.SaveChanges();
                    return item;
                };
                // The earlier payment is created with situation 4, and its return value is not
                // needed.
                pagamento(4);
                // The current payment has situation 1, and the reconciliation item points to it.
                var atual = pagamento(1);
                // A saved reconciliation in situation 1 covering April, with the payment's
                // financial account.
                var conciliacao = new ConciliacaoFinanceira { EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, Situacao = 1, ContaFinanceiraID = contaFinanceira.ID, Inicio = new DateTime(2026, 4, 1), Fim = new DateTime(2026, 4, 30) };
                conciliacao.ConciliacaoFinanceiraItem.Add(new ConciliacaoFinanceiraItem { ContaPagamento = atual, Valor = 100m, ValorReceber = 100m });
                ctx.ConciliacaoFinanceira.Add(conciliacao);
                // The group grants only the Estornar route and is saved together with the
                // reconciliation.
                var grupo = PagamentoRepositoryTests.Grupo(ctx, empresa.ID, "/Financeiro/ConciliacaoFinanceira/Estornar");
                ctx.SaveChanges();
                usuario = new Usuario { Id = null, EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id };
                conciliacaoId = conciliacao.ID;
                // PagamentoID has a value here because SaveChanges inserted the Pagamento.
                pagamentoAtualId = atual.PagamentoID.Value;
            }

            using (var ctx = new EntitiesContext())
            {
                var resultado = new ConciliacaoFinanceiraRepository(ctx).Estornar(conciliacaoId, usuario);
                // The result's message is passed as the assertion message, so a failure shows why.
                Assert.True(resultado.Success, resultado.Message);

                // The current payment's single item must end in situation 4, the same as the
                // earlier reversed one.
                Assert.Equal((byte)4, ctx.PagamentoItem.AsNoTracking().Single(i => i.PagamentoID == pagamentoAtualId).Situacao);
            }
        }
    }
}
