/*
 * Checks that CFOPRepository.ObterTodosPorDestinatario gives a foreign participant only
 * foreign-trade CFOPs. The company's establishment is in SP. The foreign person's main address is
 * in PR. An exit operation (Tipo 2) and an entry operation (Tipo 1) share one price table. Four
 * CFOPs are added, 2102, 3102, 6102 and 7102. The exit must get only codes starting with 7 and the
 * entry only codes starting with 3.
 */
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using Models.Sped;
using Repository.Sped;
using Xunit;

namespace Enterprise.Tests.Repository.Sped
{
    [Collection("TillDatabase")]
    public class CFOPRepositoryTests
    {
        public CFOPRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void ObterTodosPorDestinatario_da_ao_participante_estrangeiro_as_CFOPs_de_fora_do_pais()
        {
            using (var ctx = new EntitiesContext())
            {
                var empresa = new Empresa { Nome = "Loja que exporta" };
                // The UF IDs are given explicitly rather than generated.
                var estabelecimento = new Estabelecimento { Empresa = empresa, Nome = "Matriz", Municipio = new Municipio { Nome = "Santos", UF = new UF { ID = 198, Sigla = "SP", Nome = "São Paulo" } } };
                var estrangeiro = new Pessoa { Empresa = empresa, Nome = "Importadora", Origem = (byte)global::Enumerador.dbo.PessoaOrigem.Estrangeira };
                // In the CFOP table, codes starting with 2 and 6 are interstate entries and exits,
                // so this PR address against an SP establishment puts 2102 and 6102 within reach
                // if the foreign origin is ignored.
                estrangeiro.PessoaEndereco.Add(new PessoaEndereco { Tipo = (byte)global::Enumerador.dbo.EnderecoTipo.Principal, Logradouro = "Rua C", Municipio = new Municipio { Nome = "Curitiba", UF = new UF { ID = 199, Sigla = "PR", Nome = "Paraná" } } });
                var saida = new Operacao { Empresa = empresa, Nome = "Exportação", Modelo = "55", Tipo = 2, Preco = new Preco { Empresa = empresa, Nome = "Tabela" } };
                var entrada = new Operacao { Empresa = empresa, Nome = "Importação", Modelo = "55", Tipo = 1, Preco = saida.Preco };
                ctx.Estabelecimento.Add(estabelecimento);
                ctx.Pessoa.Add(estrangeiro);
                ctx.Operacao.Add(saida);
                ctx.Operacao.Add(entrada);
                // One code per first digit (2, 3, 6 and 7) lets each assertion tell which group
                // the repository chose.
                foreach (var codigo in new[] { "2102", "3102", "6102", "7102" })
                    ctx.CFOP.Add(new CFOP { Codigo = codigo, Nome = "CFOP " + codigo });
                ctx.SaveChanges();
                // The user is not saved; it carries the company ID and the establishment object
                // whose state the repository can compare.
                var usuario = new Usuario { EmpresaID = empresa.ID, Estabelecimento = estabelecimento };
                var repositorio = new CFOPRepository(ctx);

                // Result blocks until the repository's task completes.
                Assert.All(repositorio.ObterTodosPorDestinatario(estrangeiro.ID, saida.ID, usuario).Result, c => Assert.StartsWith("7", c.Codigo));
                Assert.All(repositorio.ObterTodosPorDestinatario(estrangeiro.ID, entrada.ID, usuario).Result, c => Assert.StartsWith("3", c.Codigo));
                // Assert.All passes on an empty list, so this check makes sure the exit actually
                // received codes.
                Assert.NotEmpty(repositorio.ObterTodosPorDestinatario(estrangeiro.ID, saida.ID, usuario).Result);
            }
        }
    }
}
