/*
 * Holds two tests of PessoaRepository, each in its own context. The first edits an existing
 * customer through SalvarParticipantePDVApi, passing a new object that only shares the customer's
 * GUID, and checks that the new Codigo is stored. The second saves a new person through
 * SalvarParticipanteSimples with a punctuated phone number. It then checks that one PessoaContato
 * row keeps the phone exactly as typed.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Models.Seguranca;
using Repository.dbo;
using Xunit;

namespace Enterprise.Tests.Repository.dbo
{
    [Collection("TillDatabase")]
    public class PessoaRepositoryTests
    {
        public PessoaRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void SalvarParticipantePDVApi_de_um_participante_existente_grava_o_codigo_novo()
        {
            using (var ctx = new EntitiesContext())
            {
                // The Matriz helper from PagamentoRepositoryTests returns the store and, through
                // out, its customer, whose Codigo starts as "10".
                var loja = PagamentoRepositoryTests.Matriz(ctx, "Loja do participante", "Cliente", out var cliente);
                cliente.Codigo = "10";
                ctx.SaveChanges();
                var empresa = loja.Empresa;
                var usuario = new Usuario { Email = "caixa@participante.example", EmpresaID = empresa.ID, Empresa = empresa, EstabelecimentoID = loja.ID };

                // The edit is a separate object with the customer's GUID and no ID, so the
                // repository has to find the stored person by GUID.
                var editado = new Pessoa { GUID = cliente.GUID, EmpresaID = empresa.ID, Codigo = "77", Nome = "Cliente", Cliente = true, Ativo = true };
                new PessoaRepository(ctx).SalvarParticipantePDVApi(editado, usuario, true);

                // AsNoTracking reads the stored row rather than the tracked cliente object, which
                // the repository may not have touched.
                Assert.Equal("77", ctx.Pessoa.AsNoTracking().Single(p => p.ID == cliente.ID).Codigo);
            }
        }

        [Fact]
        public void SalvarParticipanteSimples_de_um_participante_novo_com_telefone_pontuado_grava_o_telefone()
        {
            using (var ctx = new EntitiesContext())
            {
                var loja = PagamentoRepositoryTests.Matriz(ctx, "Loja do participante simples", "Cliente", out _);
                var empresa = loja.Empresa;
                var usuario = new Usuario { Email = "caixa@simples.example", EmpresaID = empresa.ID, Empresa = empresa, EstabelecimentoID = loja.ID };

                // The new person has no EmpresaID; the user passed with it carries the company.
                var novo = new Pessoa { Codigo = "501", Nome = "Cliente novo", Cliente = true, Telefone1 = "(11) 98765-4321" };
                new PessoaRepository(ctx).SalvarParticipanteSimples(novo, usuario, true);

                // Single requires exactly one contact row for the new person. novo.ID is the value
                // the save assigned to the object.
                Assert.Equal("(11) 98765-4321", ctx.PessoaContato.AsNoTracking().Single(c => c.PessoaID == novo.ID).Descricao);
            }
        }
    }
}
