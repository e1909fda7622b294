/*
 * GetDescription gives the same text for a number and for a member, an empty string for an unknown
 * number, and the caller's default for null. EnumList gives eight entries, and EnumList(true) ends
 * with an entry whose ID is -1.
 */
using Enumerador;
using Enumerador.Estoque;
using Enumerador.Financeiro;
using Xunit;

namespace Enterprise.Tests.Enumerador
{
    public class GenericEnumTests
    {
        [Fact]
        public void GetDescription_por_numero_por_membro_e_padrao()
        {
            Assert.Equal("Contas a Pagar", GenericEnum<ContaTipo>.GetDescription(1));
            Assert.Equal("Contas a Pagar", GenericEnum<ContaTipo>.GetDescription((object)ContaTipo.ContaPagar));
            Assert.Equal("", GenericEnum<ContaTipo>.GetDescription(9));
            Assert.Equal("-", GenericEnum<ContaTipo>.GetDescription(null, "-"));
        }

        [Fact]
        public void EnumList_lista_cada_membro_e_o_todos_quando_pedido()
        {
            var lista = GenericEnum<EstoqueTipo>.EnumList();
            Assert.Equal(8, lista.Length);
            Assert.Contains(lista, l => l.ID == 4 && l.Name == "Venda");
            var comTodos = GenericEnum<EstoqueTipo>.EnumList(true);
            Assert.Equal(-1, comTodos[comTodos.Length - 1].ID);
        }
    }
}
