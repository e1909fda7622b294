/*
 * Checks that AtendimentoRepository.Salvar, on a new service record, keeps the AtendenteID that
 * was set on it instead of replacing it with the saving user's person.
 */
using System;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Crm;
using Models.dbo;
using Models.Seguranca;
using Repository.Crm;
using Xunit;

namespace Enterprise.Tests.Repository.Crm
{
    [Collection("TillDatabase")]
    public class AtendimentoRepositoryTests
    {
        public AtendimentoRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_de_atendimento_novo_guarda_o_atendente_escolhido()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Atendimentos", "Operador", out var operador);
                var e = estabelecimento.EmpresaID;
                var atendente = ctx.Pessoa.Add(new Pessoa { EmpresaID = e, Nome = "Atendente" });
                var cliente = ctx.Pessoa.Add(new Pessoa { EmpresaID = e, Nome = "Cliente" });
                ctx.SaveChanges();
                var atendimento = new Atendimento { EmpresaID = e, AtendenteID = atendente.ID, PessoaID = cliente.ID, DataAtendimento = DateTime.Today, Observacao = "Visita" };

                // The user's PessoaID is the operator, a different person from the attendant, so
                // the assertion can tell the two apart.
                new AtendimentoRepository(ctx).Salvar(atendimento, new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = operador.ID });

                // atendimento.ID is read after the call, so the match relies on Salvar having
                // inserted the record.
                Assert.Equal(atendente.ID, ctx.Atendimento.AsNoTracking().Single(x => x.ID == atendimento.ID).AtendenteID);
            }
        }
    }
}
