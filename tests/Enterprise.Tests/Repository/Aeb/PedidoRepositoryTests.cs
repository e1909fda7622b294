/*
 * Checks how PedidoRepository.PedidoParaMovimento turns a table order into a sale. The order's
 * surcharge is carried over, an item's commission is added to it, and the commission becomes a
 * commission line for its vendor.
 */
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Enumerador.Aeb;
using Models;
using Models.Aeb;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Aeb;
using Xunit;

namespace Enterprise.Tests.Repository.Aeb
{
    /// <summary>PedidoParaMovimento reads the company's sale and settings (none here) and builds the sale unsaved.</summary>
    [Collection("TillDatabase")]
    public class PedidoRepositoryTests
    {
        public PedidoRepositoryTests(EntitiesDatabase database) { }

        /// <summary>
        /// Builds a 50.00 table order for company 9361 with one pizza; a commission line for vendor
        /// 7 is attached only when comissao is positive.
        /// </summary>
        private static Pedido Mesa(decimal acrescimo, decimal comissao)
        {
            var pedido = new Pedido
            {
                EmpresaID = 9361, EstabelecimentoID = 1, SubTotal = 50m, Acrescimo = acrescimo,
                Atendimento = new AtendimentoAeb { Codigo = "12", AtendimentoTipo = new AtendimentoTipo { Tipo = (byte)TipoAtendimento.Mesa } }
            };
            var item = new PedidoItem { Status = 0, ItemID = 1, Item = new Item { ID = 1, Codigo = "1", Nome = "Pizza" }, Qde = 1m, Valor = 50m, ValorTotal = 50m };
            if (comissao > 0)
                item.Comanda.Add(new Comanda { VendedorID = 7, Comissionado = true, ComissaoPercentual = 10m, ComissaoValor = comissao });
            pedido.PedidoItem.Add(item);
            return pedido;
        }

        [Fact]
        public void PedidoParaMovimento_soma_a_taxa_de_servico_ao_acrescimo_e_leva_a_comissao()
        {
            var repositorio = new PedidoRepository(new EntitiesContext());
            var usuario = new Usuario { Id = "u1", EmpresaID = 9361, EstabelecimentoID = 1, PessoaID = 7 };

            // Without a commission, 50 plus the 3 surcharge gives a total of 53.
            var semComissao = repositorio.PedidoParaMovimento(Mesa(3m, 0m), usuario);
            Assert.Equal(3m, semComissao.Acrescimo);
            Assert.Equal(53m, semComissao.Total);

            var comComissao = repositorio.PedidoParaMovimento(Mesa(3m, 5m), usuario);
            // With a 5.00 commission the surcharge becomes 3 + 5 = 8 and the total becomes 50 + 8
            // = 58.
            Assert.Equal(8m, comComissao.Acrescimo);
            Assert.Equal(58m, comComissao.Total);
            var comissao = Assert.Single(comComissao.MovimentoComissao);
            // The commission line names the vendor's person, 7, and carries the item's commission
            // value.
            Assert.Equal(7L, comissao.PessoaID);
            Assert.Equal(5m, comissao.Valor);
        }
    }
}
