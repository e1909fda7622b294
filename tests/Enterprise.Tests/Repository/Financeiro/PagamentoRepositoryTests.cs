/*
 * Tests PagamentoRepository: spreading a paid amount over allocation lines, the checks on the
 * payment report's grouping and ordering, and saving and authorising a payable's payment. It also
 * holds Grupo and Matriz, which the other repository test classes call to create permission groups
 * and companies. The database tests build a payable of 100 with PagamentoDeContaAPagar and pay it
 * in full with one item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Financeiro;
using ViewModels.Financeiro;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    [Collection("TillDatabase")]
    public class PagamentoRepositoryTests
    {
        public PagamentoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void RatearPagamento_completa_cada_rateio_em_ordem_e_deixa_o_resto_no_seguinte()
        {
            var rateios = new List<ContaRateio>
            {
                new ContaRateio { Valor = 100m, ValorPago = 40m },
                new ContaRateio { Valor = 30m, ValorPago = 30m },
                new ContaRateio { Valor = 80m },
                new ContaRateio { Valor = 50m },
                new ContaRateio { Valor = 20m },
            };

            // The 150 is spread in list order. The first line needs 60 more to reach 100, leaving
            // 90, and the second is already fully paid. The third takes 80, leaving 10, so the
            // fourth gets those 10 and the fifth gets nothing.
            new PagamentoRepository(new EntitiesContext("Host=sem-banco")).RatearPagamento(ref rateios, 150m);

            Assert.Equal(new[] { 100m, 30m, 80m, 10m, 0m }, rateios.ConvertAll(r => r.ValorPago));
        }

        /// <summary>
        /// Runs the payment report grouped and ordered as given and returns the message it stops with:
        /// one it accepts stops at the company's configuration, which the till's database doesn't hold.
        /// </summary>
        static string RelatorioPagamento(string agrupar, string ordenar)
        {
            // The report reads its grouping and ordering from the pAgrupar and pOrdenar entries.
            var parametros = new Dictionary<string, string> { ["pAgrupar"] = agrupar, ["pOrdenar"] = ordenar };
            var repositorio = new PagamentoRepository(new EntitiesContext("Host=sem-banco"));
            // Both outcomes throw, so ThrowsAny returns the exception whose message tells which
            // check stopped the run. The user carries an empty Empresa.
            return Assert.ThrowsAny<Exception>(() => repositorio.RelatorioPagamento(parametros, new Usuario { Empresa = new Empresa() })).Message;
        }

        [Fact]
        public void RelatorioPagamento_agrupa_so_por_uma_coluna_da_consulta()
        {
            // A plain column passes, and the run goes on to the company configuration. An
            // expression over two columns is rejected before that.
            Assert.Equal("Configuração Empresa não encontrado", RelatorioPagamento("Pe.Nome", "C.Vencimento"));
            Assert.Equal("Agrupamento inválido", RelatorioPagamento("C.Valor + C.Total", "C.Vencimento"));
        }

        [Fact]
        public void RelatorioPagamento_ordena_so_por_colunas_da_consulta()
        {
            // A list of columns with a sort direction is accepted, while an arithmetic expression
            // is not.
            Assert.Equal("Configuração Empresa não encontrado", RelatorioPagamento("Pe.Nome", "Grupo, C.Vencimento DESC"));
            Assert.Equal("Ordenação inválida", RelatorioPagamento("Pe.Nome", "C.Valor + C.Total"));
        }

        /// <summary>A permission group granted the keys, in a module of that name (made once).</summary>
        public static GrupoPermissao Grupo(EntitiesContext ctx, int empresaId, params string[] chaves)
        {
            // The name includes the company ID, so each company's group has its own name.
            var grupo = new GrupoPermissao { Name = "Financeiro " + empresaId, Descricao = "Financeiro", EmpresaID = empresaId };
            // The module is reused if the context or database already has it; otherwise it is
            // created with its fixed ID. Nothing is saved here, so callers must call SaveChanges
            // before reading grupo.Id.
            var modulo = ctx.Modulo.Find(Modulo.Financeiro) ?? new Modulo { ID = Modulo.Financeiro, Nome = "Financeiro" };
            foreach (var chave in chaves)
                ctx.Autorizacao.Add(new Autorizacao { GrupoPermissao = grupo, Autorizavel = new Autorizavel { Chave = chave, Modulo = modulo } });
            return grupo;
        }

        /// <summary>A new company of that name with its establishment "Matriz" and a person of that name, saved.</summary>
        public static Estabelecimento Matriz(EntitiesContext ctx, string loja, string nomePessoa, out Pessoa pessoa)
        {
            var estabelecimento = new Estabelecimento { Empresa = new Empresa { Nome = loja }, Nome = "Matriz" };
            // The person shares the establishment's new company, so one SaveChanges stores the
            // company, establishment and person and gives them IDs.
            pessoa = ctx.Pessoa.Add(new Pessoa { Empresa = estabelecimento.Empresa, Nome = nomePessoa });
            ctx.Estabelecimento.Add(estabelecimento);
            ctx.SaveChanges();
            return estabelecimento;
        }

        /// <summary>
        /// A new company with an open payable of 100 and the individual payment of it (by boleto,
        /// into its current account), made by a user whose group holds "/Financeiro/Pagamento/Novo" and the key.
        /// </summary>
        static PagamentoViewModel PagamentoDeContaAPagar(EntitiesContext ctx, string loja, string chave, out Conta conta, out Usuario usuario)
        {
            var estabelecimento = Matriz(ctx, loja, "Fornecedor", out var pessoa);
            var empresa = estabelecimento.Empresa;
            var contaFinanceira = new ContaFinanceira { EmpresaID = empresa.ID, Nome = "Conta corrente", Ativo = true };
            var formaPagamento = new FormaPagamento { EmpresaID = empresa.ID, Nome = "Boleto", Ativo = true };
            conta = new Conta
            {
                EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID,
                Tipo = (byte)ContaTipo.ContaPagar, Valor = 100m, Total = 100m, TotalConta = 100m, Parcela = 1, Parcelas = 1,
                Emissao = new DateTime(2026, 3, 1), Vencimento = new DateTime(2026, 3, 10), Situacao = (byte)ContaSituacao.Aberto
            };
            // The group holds the new-payment key plus the one key each test needs for the action
            // it checks.
            var grupo = Grupo(ctx, empresa.ID, "/Financeiro/Pagamento/Novo", chave);
            ctx.ContaFinanceira.Add(contaFinanceira);
            ctx.FormaPagamento.Add(formaPagamento);
            ctx.Conta.Add(conta);
            ctx.SaveChanges();

            // An individual payment with one item for the payable, paying 100 of 100 on the due
            // date by the boleto method into the current account.
            var modelo = new PagamentoViewModel { PagamentoTipo = (byte)PagamentoTipo.Individual };
            modelo.Itens.Add(new ContaPagamentoViewModel { ID = conta.ID });
            modelo.Itens[0].Items.Add(new ContaPagamentoItemsViewModel { FormaPagamentoID = formaPagamento.ID, ContaFinanceiraID = contaFinanceira.ID, Pagamento = new DateTime(2026, 3, 10), Valor = 100m });
            usuario = new Usuario { Id = null, EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id };
            return modelo;
        }

        [Fact]
        public void Salvar_lanca_o_pagamento_de_uma_conta_a_pagar_na_conferencia_ligado_ao_pagamento()
        {
            using (var ctx = new EntitiesContext())
            {
                var modelo = PagamentoDeContaAPagar(ctx, "Loja Pagamento", "/Financeiro/ContaPagar/Pagar", out _, out var usuario);

                var resultado = new PagamentoRepository(ctx).Salvar(modelo, usuario);

                Assert.True(resultado.Success, resultado.Message);
                var contaFinanceiraID = modelo.Itens[0].Items[0].ContaFinanceiraID;
                // Single proves there is one reconciliation entry on the account. It must be of
                // the payable type, point at the company's only payment and have no reversal.
                var conferencia = ctx.Conferencia.AsNoTracking().Single(c => c.ContaFinanceiraID == contaFinanceiraID);
                Assert.Equal((byte)ConferenciaTipo.ContaPagar, conferencia.Tipo);
                Assert.Equal(ctx.Pagamento.Single(p => p.EmpresaID == usuario.EmpresaID).ID, conferencia.PagamentoID);
                Assert.Null(conferencia.EstornoID);
            }
        }

        [Fact]
        public void Autorizar_o_pagamento_de_uma_conta_a_pagar_pede_o_direito_de_contas_a_pagar()
        {
            using (var ctx = new EntitiesContext())
            {
                var modelo = PagamentoDeContaAPagar(ctx, "Loja Autorizar Pagamento", "/Financeiro/ContaPagar/Autorizar", out var conta, out var usuario);
                var repositorio = new PagamentoRepository(ctx);
                Assert.True(repositorio.Salvar(modelo, usuario).Success);

                // The payment is found by company because each test company has exactly one. After
                // Autorizar, the payable must read as paid.
                repositorio.Autorizar(ctx.Pagamento.Single(p => p.EmpresaID == usuario.EmpresaID).ID, usuario);

                Assert.Equal((byte)ContaSituacao.Pago, ctx.Conta.AsNoTracking().Single(c => c.ID == conta.ID).Situacao);
            }
        }
    }
}
