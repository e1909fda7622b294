using Models.Contratos;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class ContratoProdutoTests
    {
        /// <summary>
        /// The contract screen sends monthly products among the service lines; the save turns each
        /// into a ContratoProduto.
        /// </summary>
        [Fact]
        public void Linha_de_servico_vira_produto_com_o_nome_e_os_valores()
        {
            var servico = new ContratoServico { ContratoID = 7, Servico = "Licença", TipoOcorrencia = 2, Quantidade = 3, Valor = 10m, Total = 30m, ItemID = 5 };

            var produto = (ContratoProduto)servico;

            Assert.Equal("Licença", produto.Produto);
            Assert.Equal(7, produto.ContratoID);
            Assert.Equal(30m, produto.Total);
            Assert.Equal(5, produto.ItemID);
            Assert.Equal((byte)2, produto.TipoOcorrencia);
        }
    }
}
