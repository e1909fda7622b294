/*
 * Tests MensageriaRepository against the shared test database. Saving an edit that sends back the
 * token as GetJson shows it must leave a stored token that decodes to the plain secret.
 * EnviarWhatsapp must pick the setting with a URL and token over another integrator's empty one,
 * checked against a fake API.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.Services;
using Enterprise.Tests.TillDatabase;
using Infra.Security;
using Models;
using Models.Configuracao;
using Models.Seguranca;
using Repository.Configuracao;
using Xunit;

namespace Enterprise.Tests.Repository.Configuracao
{
    [Collection("TillDatabase")]
    public class MensageriaRepositoryTests
    {
        public MensageriaRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_de_edicao_com_o_token_guardado_que_o_GetJson_devolve_nao_o_codifica_de_novo()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Mensageria", "Cliente", out _);
                var e = estabelecimento.EmpresaID;
                // Grants the Mensageria edit path to the user's permission group.
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Configuracao/Mensageria/Editar");
                var mensageria = ctx.Mensageria.Add(new Mensageria { EmpresaID = e, Url = "http://127.0.0.1:3020", Token = Cryptography.Codificar("segredo") });
                ctx.SaveChanges();
                // GetJson returns plain objects, so the Token property is read by reflection.
                var json = ((IEnumerable<object>)new MensageriaRepository(ctx).GetJson(new List<Mensageria> { mensageria })).Single();
                // The edit carries the token exactly as GetJson returned it.
                var edicao = new Mensageria { ID = mensageria.ID, Url = mensageria.Url, Token = (string)json.GetType().GetProperty("Token").GetValue(json) };

                var result = new MensageriaRepository(ctx).Salvar(edicao, new Usuario { Id = null, EmpresaID = e, GrupoPermissaoID = grupo.Id });

                Assert.True(result.Success, result.Message);
                // Read past the tracked entity: decoding once must give the plain secret, which
                // shows Salvar did not encode the token a second time.
                Assert.Equal("segredo", Cryptography.Decodificar(ctx.Mensageria.AsNoTracking().Single(x => x.ID == mensageria.ID).Token));
            }
        }

        [Fact]
        public void EnviarWhatsapp_usa_a_configuracao_do_integrador_BWS_e_nao_a_de_outro_integrador_sem_url()
        {
            using (var api = new ApiFalsa())
            using (var ctx = new EntitiesContext())
            {
                // The fake route carries the decoded token in its path, so only the BWS setting's
                // URL and token reach it.
                api.Rota("/wappservice/api/tsm/requestsendto/segredo", "{\"sent\":\"SUCESS\"}");
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Mensageria BWS", "Cliente", out _);
                var e = estabelecimento.EmpresaID;
                // Another integrator's setting, saved without URL or token as Salvar allows, then the BWS one.
                ctx.Mensageria.Add(new Mensageria { EmpresaID = e, Integrador = 1 });
                ctx.SaveChanges();
                ctx.Mensageria.Add(new Mensageria { EmpresaID = e, Url = api.Url, Token = Cryptography.Codificar("segredo") });
                ctx.SaveChanges();

                // Success means the message went through the BWS setting's URL and token.
                var result = new MensageriaRepository(ctx).EnviarWhatsapp("11999990000", "Olá", new Usuario { EmpresaID = e, EstabelecimentoID = estabelecimento.ID });

                Assert.True(result.Success, result.Message);
            }
        }
    }
}
