using System;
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
            var usuario = new Usuario();
            long colaboradorID;
            using (var ctx = new EntitiesContext())
            {
                var empresa = new Empresa { Nome = "Oficina" };
                ctx.Empresa.Add(empresa);
                ctx.SaveChanges();
                var e = usuario.EmpresaID = empresa.ID;
                var colaborador = new Pessoa { EmpresaID = e, Nome = "Técnica" };
                var processo = new Processo { EmpresaID = e, Nome = "Montagem", IntegracaoTipo = (byte)EIntegracaoTipo.FINALIZARPROCESSO,
                    IntegracaoOrdemServicoTipo = (byte)global::Enumerador.CRM.IntegracaoOrdemServicoTipo.Individual, IntegracaoPessoa = colaborador };
                var fluxo = new FluxoTrabalho { EmpresaID = e, Nome = "Oficina", FluxoTrabalhoProcesso = { new FluxoTrabalhoProcesso { Processo = processo } } };
                var comissao = new Comissao { EmpresaID = e, Nome = "Serviços" };
                var ordem = new Movimento { EmpresaID = e, Estabelecimento = new Estabelecimento { EmpresaID = e, Nome = "Matriz" }, Pessoa = colaborador, Total = 100,
                    Natureza = (short)global::Enumerador.Movimentacao.MovimentoNatureza.Saida, Modalidade = (byte)global::Enumerador.Movimentacao.VendaModalidade.OrdemServico, Emissao = DateTime.Today };
                ctx.FluxoTrabalho.Add(fluxo); ctx.Comissao.Add(comissao); ctx.Movimento.Add(ordem);
                ctx.SaveChanges();
                colaboradorID = colaborador.ID;
                usuario.EstabelecimentoID = ordem.EstabelecimentoID;
                comissao.ComissaoTabela.Add(new ComissaoTabela { ProcessoID = processo.ID, Tipo = (byte)TipoValor.Valor, Ate = 1000, Valor = 25 });
                ctx.Tarefa.Add(new Tarefa { EmpresaID = e, Titulo = "OS", Concluido = true, AlocadorID = colaboradorID, CriadorID = colaboradorID, PessoaID = colaboradorID,
                    FluxoTrabalhoID = fluxo.ID, ProcessoID = processo.ID, IntegracaoID = ordem.ID });
                ctx.PainelControle.Add(new PainelControle { EmpresaID = e, PainelControleMovimentacao = new PainelControleMovimentacao
                    { OrdemServicoIntegrarCRM = true, OrdemServicoComissaoID = comissao.ID, OrdemServicoFluxoTrabalhoID = fluxo.ID } });
                ctx.SaveChanges();
            }

            var pagos = new ComissaoFechamentoRepository(new EntitiesContext()).Calcular(DateTime.Today, DateTime.Today, (byte)ComissaoFechamentoTipo.Todos,
                (byte)ComissaoFechamentoSituacaoFinanceiro.Aberto, (byte)ComissaoFechamentoPor.ServicosProdutivos, usuario);

            var pago = Assert.Single(pagos);
            Assert.Equal(new object[] { colaboradorID, 25m }, new object[] { pago.PessoaID, pago.Valor });
        }
    }
}
