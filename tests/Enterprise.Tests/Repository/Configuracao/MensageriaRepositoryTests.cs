using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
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
                var grupo = PagamentoRepositoryTests.Grupo(ctx, e, "/Configuracao/Mensageria/Editar");
                var mensageria = ctx.Mensageria.Add(new Mensageria { EmpresaID = e, Url = "http://127.0.0.1:3020", Token = Cryptography.Codificar("segredo") });
                ctx.SaveChanges();
                var json = ((IEnumerable<object>)new MensageriaRepository(ctx).GetJson(new List<Mensageria> { mensageria })).Single();
                var edicao = new Mensageria { ID = mensageria.ID, Url = mensageria.Url, Token = (string)json.GetType().GetProperty("Token").GetValue(json) };

                var result = new MensageriaRepository(ctx).Salvar(edicao, new Usuario { Id = null, EmpresaID = e, GrupoPermissaoID = grupo.Id });

                Assert.True(result.Success, result.Message);
                Assert.Equal("segredo", Cryptography.Decodificar(ctx.Mensageria.AsNoTracking().Single(x => x.ID == mensageria.ID).Token));
            }
        }
    }
}
