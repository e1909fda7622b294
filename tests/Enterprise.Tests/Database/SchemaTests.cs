/*
 * The shipped schema must equal what Esquema generates now. The loaded database's highest
 * Instrucoes version must be that of the last AtualizacaoPDV item with Prioridade 0.
 */
using System.IO;
using System.Linq;
using Models;
using ViewModels.PDV;
using Xunit;

namespace Enterprise.Tests.TillDatabase
{
    [Collection("TillDatabase")]
    public class SchemaTests
    {
        public SchemaTests(EntitiesDatabase database) { }

        [Fact]
        public void O_esquema_entregue_e_o_do_modelo()
        {
            Assert.Equal(EntitiesDatabase.Esquema(), File.ReadAllText(EntitiesDatabase.Arquivo));
        }

        [Fact]
        public void O_esquema_carregado_esta_na_versao_da_ultima_atualizacao()
        {
            using (var ctx = new EntitiesContext())
                Assert.Equal(new AtualizacaoPDV().itens.Last(x => x.Prioridade == 0).Versao, ctx.Instrucoes.Max(x => x.Versao));
        }
    }
}
