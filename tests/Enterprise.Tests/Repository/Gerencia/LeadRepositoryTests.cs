/*
 * Checks LeadRepository.AlterarImplantador on an already saved lead. It saves a lead with one
 * comment, then passes a detached model that carries a new observation, an edited existing comment
 * and a new comment. Afterwards it rereads the lead from the database, bypassing tracked entities.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Gerencia;
using Models.Seguranca;
using Repository.Gerencia;
using Xunit;

namespace Enterprise.Tests.Repository.Gerencia
{
    [Collection("TillDatabase")]
    public class LeadRepositoryTests
    {
        public LeadRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void AlterarImplantador_com_o_mesmo_implantador_salva_observacao_e_comentarios_sem_mudar_a_data_dos_existentes()
        {
            // A fixed creation time lets the test compare the stored Inclusao exactly.
            var criado = new DateTime(2026, 1, 5, 9, 0, 0);
            using (var ctx = new EntitiesContext())
            {
                PagamentoRepositoryTests.Matriz(ctx, "Loja Lead", "Comercial", out var pessoa);
                var lead = new Lead { GUID = Guid.NewGuid(), Inclusao = criado, Nome = "Padaria", Observacao = "antiga", PessoaCriouID = pessoa.ID };
                lead.LeadComentario.Add(new LeadComentario { GUID = Guid.NewGuid(), Inclusao = criado, Edicao = criado, CriadoPorID = pessoa.ID, Descricao = "primeiro contato" });
                ctx.Lead.Add(lead);
                ctx.SaveChanges();

                var modelo = new Lead { ID = lead.ID, GUID = lead.GUID, Observacao = "nova" };
                // Reusing the stored comment's ID makes this entry an edit. The next entry has no
                // ID and is therefore new.
                modelo.LeadComentario.Add(new LeadComentario { ID = lead.LeadComentario.Single().ID, Descricao = "primeiro contato, revisto" });
                modelo.LeadComentario.Add(new LeadComentario { Descricao = "retornar amanha" });

                var resultado = new LeadRepository(ctx).AlterarImplantador(modelo, new Usuario { Email = "comercial@loja.example", PessoaID = pessoa.ID });

                Assert.True(resultado.Success, resultado.Message);
                // AsNoTracking together with Include loads the lead and its comments from the
                // database instead of the context's cached entities.
                var salvo = ctx.Lead.AsNoTracking().Include(l => l.LeadComentario).Single(l => l.ID == lead.ID);
                Assert.Equal("nova", salvo.Observacao);
                // Ordering by ID puts the original comment first, since the new comment receives
                // the higher ID.
                Assert.Equal(new[] { "primeiro contato, revisto", "retornar amanha" }, salvo.LeadComentario.OrderBy(c => c.ID).Select(c => c.Descricao));
                // The edited comment keeps its original Inclusao even though the model sent none.
                Assert.Equal(criado, salvo.LeadComentario.OrderBy(c => c.ID).First().Inclusao);
            }
        }
    }
}
