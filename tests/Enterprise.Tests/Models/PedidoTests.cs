/*
 * Checks the order commission totals, built from commissioned tickets on the order lines. Linha
 * creates a line with a given status and attaches the given tickets to it.
 */
using Models.Aeb;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class PedidoTests
    {
        private static PedidoItem Linha(byte status, params Comanda[] comandas)
        {
            var item = new PedidoItem { Status = status };
            foreach (var c in comandas)
                item.Comanda.Add(c);
            return item;
        }

        [Fact]
        public void Comissao_vem_das_comandas_comissionadas_das_linhas_ativas()
        {
            var pedido = new Pedido();
            pedido.PedidoItem.Add(Linha(1, new Comanda { Comissionado = true, ComissaoPercentual = 15m, ComissaoValor = 9m }));
            pedido.PedidoItem.Add(Linha(0,
                new Comanda { Comissionado = false, ComissaoPercentual = 12m, ComissaoValor = 7m },
                new Comanda { Comissionado = true, ComissaoPercentual = 10m, ComissaoValor = 5m }));
            pedido.PedidoItem.Add(Linha(0, new Comanda { Comissionado = true, ComissaoPercentual = 10m, ComissaoValor = 2.5m }));

            // The status-1 line is left out despite its commissioned 15%. On the status-0 lines
            // the non-commissioned 12% ticket is skipped. The 5 and 2.5 add up to 7.5, and the
            // remaining tickets are both 10%, so the percentage is 10.
            Assert.Equal(7.5m, pedido.GetComissaoTotal());
            Assert.Equal(10m, pedido.GetComissaoPercentual());
        }

        [Fact]
        public void Sem_comanda_comissionada_a_comissao_e_zero()
        {
            var pedido = new Pedido();
            pedido.PedidoItem.Add(Linha(0, new Comanda { Comissionado = false, ComissaoPercentual = 10m, ComissaoValor = 5m }));
            pedido.PedidoItem.Add(Linha(0));

            // One line has only a non-commissioned ticket and the other has none; both results
            // must be 0 rather than an error.
            Assert.Equal(0m, pedido.GetComissaoTotal());
            Assert.Equal(0m, pedido.GetComissaoPercentual());
        }
    }
}
