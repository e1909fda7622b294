/*
 * Tests FormaPagamentoRepository.Salvar on edits of stored payment methods against the shared test
 * database. Editar seeds the methods in one context and copies the last one into a detached
 * object. It then lets the test change that object, saves it in a second context and reads the
 * stored row back, so each assertion sees what Salvar wrote.
 */
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Financeiro;
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Financeiro;
using Xunit;

namespace Enterprise.Tests.Repository.Financeiro
{
    [Collection("TillDatabase")]
    public class FormaPagamentoRepositoryTests
    {
        public FormaPagamentoRepositoryTests(EntitiesDatabase database) { }

        /// <summary>Saves the stored methods, then edits the last one with the user of a group that may edit methods.</summary>
        private static (GenericSimpleResult resultado, FormaPagamento salva) Editar(string loja, System.Func<long, FormaPagamento[]> guardadas, System.Action<FormaPagamento> edicao)
        {
            FormaPagamento editada;
            Usuario usuario;
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, loja, "Administradora", out var pessoa);
                // The seeding delegate gets the person's ID, so a method can point PessoaID at the
                // person Matriz created.
                var formas = guardadas(pessoa.ID);
                foreach (var forma in formas)
                {
                    forma.EmpresaID = estabelecimento.Empresa.ID;
                    ctx.FormaPagamento.Add(forma);
                }
                var grupo = PagamentoRepositoryTests.Grupo(ctx, estabelecimento.Empresa.ID, "/Financeiro/FormaPagamento/Editar");
                ctx.SaveChanges();
                usuario = new Usuario { Id = null, EmpresaID = estabelecimento.Empresa.ID, EstabelecimentoID = estabelecimento.ID, GrupoPermissaoID = grupo.Id };
                var ultima = formas.Last();
                // Only the listed fields are copied. Ativo is set to true whatever the stored
                // value, and collections start empty.
                editada = new FormaPagamento { ID = ultima.ID, EmpresaID = ultima.EmpresaID, Nome = ultima.Nome, Tipo = ultima.Tipo, PessoaID = ultima.PessoaID, TEF = ultima.TEF, Modelo = ultima.Modelo, Ativo = true };
            }
            edicao(editada);
            using (var ctx = new EntitiesContext())
            {
                var resultado = new FormaPagamentoRepository(ctx).Salvar(editada, usuario);
                // The row is read untracked after Salvar, so the test sees the stored state and
                // not the object it passed in.
                return (resultado, ctx.FormaPagamento.AsNoTracking().Single(f => f.ID == editada.ID));
            }
        }

        [Fact]
        public void Salvar_edita_o_dinheiro_atual_quando_um_dinheiro_anterior_foi_excluido()
        {
            // An earlier cash method with Status 1 is stored first. The edit targets the last,
            // active cash method, which must still save under its new name.
            var (resultado, salva) = Editar("Loja Dinheiro Excluído", pessoa => new[]
            {
                new FormaPagamento { Nome = "Dinheiro antigo", Tipo = (byte)FormaPagamentoTipo.Dinheiro, Ativo = true, Status = 1 },
                new FormaPagamento { Nome = "Dinheiro", Tipo = (byte)FormaPagamentoTipo.Dinheiro, Ativo = true },
            }, forma => forma.Nome = "Espécie");

            Assert.True(resultado.Success, resultado.Message);
            Assert.Equal("Espécie", salva.Nome);
        }

        [Fact]
        public void Salvar_de_um_cartao_TEF_editado_guarda_o_modelo_Terminal()
        {
            // The edit asks for the PIX model, but a TEF card is expected to be stored with the
            // Terminal model instead.
            var (resultado, salva) = Editar("Loja Cartão TEF", pessoa => new[]
            {
                new FormaPagamento { Nome = "Cartão TEF", Tipo = (byte)FormaPagamentoTipo.Cartao, PessoaID = pessoa, TEF = true, Ativo = true },
            }, forma => forma.Modelo = (byte)FormaPagamentoModelo.PIX);

            Assert.True(resultado.Success, resultado.Message);
            Assert.Equal((byte)FormaPagamentoModelo.Terminal, salva.Modelo);
        }
    }
}
