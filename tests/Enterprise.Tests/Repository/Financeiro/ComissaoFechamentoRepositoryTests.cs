/*
 * Tests commission calculation in two places. The first test stores a service order whose workflow
 * process pays one fixed person and runs ComissaoFechamentoRepository.Calcular for productive
 * services. The others call PessoaComissaoRepository.CalculaComissao on in-memory objects through
 * the CalculaComissao helper, checking a percentage split with a partner and a per-item bonus
 * under a category rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Enumerador.Financeiro.Comissao;
using Models;
using Models.Configuracao;
using Models.Crm;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.dbo;
using Repository.Financeiro;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    [Collection("TillDatabase")]
    public class ComissaoFechamentoRepositoryTests
    {
        public ComissaoFechamentoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Servicos_produtivos_de_processo_Individual_pagam_a_pessoa_do_processo()
        {
            // The user is filled in step by step as the data gets IDs: the company first, the
            // store after the next save.
            var usuario = new Usuario();
            long colaboradorID;
            using (var ctx = new EntitiesContext())
            {
                var empresa = new Empresa { Nome = "Oficina" };
                ctx.Empresa.Add(empresa);
                ctx.SaveChanges();
                var e = usuario.EmpresaID = empresa.ID;
                var colaborador = new Pessoa { EmpresaID = e, Nome = "Técnica" };
                // The process is set to Individual with IntegracaoPessoa as the person to pay.
                var processo = new Processo { EmpresaID = e, Nome = "Montagem", IntegracaoTipo = (byte)EIntegracaoTipo.FINALIZARPROCESSO,
                    IntegracaoOrdemServicoTipo = (byte)global::Enumerador.CRM.IntegracaoOrdemServicoTipo.Individual, IntegracaoPessoa = colaborador };
                // The workflow links the process, so adding the workflow saves the process and its
                // person with it.
                var fluxo = new FluxoTrabalho { EmpresaID = e, Nome = "Oficina", FluxoTrabalhoProcesso = { new FluxoTrabalhoProcesso { Processo = processo } } };
                var comissao = new Comissao { EmpresaID = e, Nome = "Serviços" };
                // An outbound service-order sale of 100 dated today, inside the today-to-today
                // range given to Calcular; its new store is saved with it.
                var ordem = new Movimento { EmpresaID = e, Estabelecimento = new Estabelecimento { EmpresaID = e, Nome = "Matriz" }, Pessoa = colaborador, Total = 100,
                    Natureza = (short)global::Enumerador.Movimentacao.MovimentoNatureza.Saida, Modalidade = (byte)global::Enumerador.Movimentacao.VendaModalidade.OrdemServico, Emissao = DateTime.Today };
                ctx.FluxoTrabalho.Add(fluxo); ctx.Comissao.Add(comissao); ctx.Movimento.Add(ordem);
                ctx.SaveChanges();
                colaboradorID = colaborador.ID;
                // The store ID only exists after the save above.
                usuario.EstabelecimentoID = ordem.EstabelecimentoID;
                // A fixed value of 25 for this process, applying up to 1000, which covers the
                // order's 100.
                comissao.ComissaoTabela.Add(new ComissaoTabela { ProcessoID = processo.ID, Tipo = (byte)TipoValor.Valor, Ate = 1000, Valor = 25 });
                // A concluded task in the process, tied to the order through IntegracaoID.
                ctx.Tarefa.Add(new Tarefa { EmpresaID = e, Titulo = "OS", Concluido = true, AlocadorID = colaboradorID, CriadorID = colaboradorID, PessoaID = colaboradorID,
                    FluxoTrabalhoID = fluxo.ID, ProcessoID = processo.ID, IntegracaoID = ordem.ID });
                // The panel turns on CRM integration for service orders and points them at this
                // commission and workflow.
                ctx.PainelControle.Add(new PainelControle { EmpresaID = e, PainelControleMovimentacao = new PainelControleMovimentacao
                    { OrdemServicoIntegrarCRM = true, OrdemServicoComissaoID = comissao.ID, OrdemServicoFluxoTrabalhoID = fluxo.ID } });
                ctx.SaveChanges();
            }

            // Calcular runs on a new context, so it only sees what was committed.
            var pagos = new ComissaoFechamentoRepository(new EntitiesContext()).Calcular(DateTime.Today, DateTime.Today, (byte)ComissaoFechamentoTipo.Todos,
                (byte)ComissaoFechamentoSituacaoFinanceiro.Aberto, (byte)ComissaoFechamentoPor.ServicosProdutivos, usuario);

            // Exactly one line: the process's person receives the fixed 25, not an amount taken
            // from the order's 100.
            var pago = Assert.Single(pagos);
            Assert.Equal(new object[] { colaboradorID, 25m }, new object[] { pago.PessoaID, pago.Valor });
        }

        // A Monday counter sale (Modalidade 0) of one commissioned item worth 1000, by a seller whose commission applies on Mondays.
        static List<MovimentoComissao> CalculaComissao(Comissao comissao, Item item, bool criaRateamento)
        {
            // ID 1 keeps the seller apart from the partner with ID 2.
            var vendedora = new Pessoa { ID = 1, Nome = "Vendedora" };
            vendedora.PessoaComissao.Add(new PessoaComissao { Segunda = true, Comissao = comissao });
            var venda = new Movimento { Emissao = new DateTime(2024, 1, 1) };
            // ItemID 5 is the item the bonus test gives a ComissaoItem rule.
            venda.MovimentoItem.Add(new MovimentoItem { ItemID = 5, Item = item, ValorTotal = 1000 });
            return new PessoaComissaoRepository(new EntitiesContext()).CalculaComissao(venda, vendedora, criaRateamento);
        }

        [Fact]
        public void Rateio_percentual_reparte_a_comissao_da_vendedora()
        {
            var comissao = new Comissao();
            // 3 % up to 10000; the 1000 sale falls within the range.
            comissao.ComissaoTabela.Add(new ComissaoTabela { Tipo = (byte)TipoValor.Porcentagem, Ate = 10000, Valor = 3 });
            // The partner takes 50 % of the seller's commission.
            comissao.ComissaoRatear.Add(new global::Models.Financeiro.ComissaoRatear { Pessoa = new Pessoa { ID = 2, Nome = "Parceiro" }, Tipo = (byte)TipoValor.Porcentagem, Valor = 50 });

            // true asks CalculaComissao to create the split lines.
            var linhas = CalculaComissao(comissao, new Item { Comissionado = true }, true);

            // 3 % of 1000 is 30, and the partner takes half of it.
            Assert.Equal(new[] { "Parceiro 15", "Vendedora 15" }, linhas.Select(x => x.PessoaNome + " " + x.Valor.ToString("0.##")).OrderBy(x => x));
        }

        [Fact]
        public void Bonus_de_item_com_toda_a_venda_em_regra_de_categoria_paga_com_percentual_zero()
        {
            var comissao = new Comissao();
            // A category rule for category 7, the same category as the item sold.
            comissao.ComissaoCategoria.Add(new ComissaoCategoria { CategoriaID = 7 });
            // A fixed bonus of 5 for item 5.
            comissao.ComissaoItem.Add(new ComissaoItem { ItemID = 5, Calcula = true, Tipo = (byte)TipoValor.Valor, Valor = 5 });

            // Without splitting, exactly one line is expected.
            var linha = Assert.Single(CalculaComissao(comissao, new Item { Comissionado = true, CategoriaID = 7 }, false));

            // The line must carry the item's fixed 5 with a Percentual of 0, not a figure derived
            // from the 1000 sale.
            Assert.Equal(new object[] { 5m, 0m }, new object[] { linha.Valor, linha.Percentual });
        }
    }
}
