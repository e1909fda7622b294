using System;
using System.IO;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Fiscal;
using Xunit;

namespace Enterprise.Tests.Repository.Fiscal
{
    [Collection("TillDatabase")]
    public class SPEDFiscalRepositoryTests
    {
        public SPEDFiscalRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_sem_documentos_escreve_os_blocos_sem_dados_e_o_bloco_9_conta_as_linhas()
        {
            var pasta = Path.Combine(Path.GetTempPath(), "sped-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            try
            {
                using (var ctx = new EntitiesContext())
                {
                    var empresa = new Empresa { Nome = "Loja Teste", RazaoSocial = "Loja Teste Ltda", CNPJBase = "12.345.678" };
                    var uf = new UF { ID = 35, Sigla = "SP", Nome = "São Paulo" };
                    var municipio = new Municipio { ID = 3550308, Nome = "São Paulo", UF = uf };
                    var estabelecimento = new Estabelecimento
                    {
                        Empresa = empresa, Nome = "Matriz", CNPJ = "0001-95", IE = "110.042.490.114", CEP = "01001-000",
                        Logradouro = "Praça da Sé", Numero = "100", Bairro = "Sé", Municipio = municipio, Regime = 2
                    };
                    var contador = new Pessoa { Empresa = empresa, Nome = "Contadora", Tipo = 1, CPF = "529.982.247-25", CRC = "SP-123456", Contador = true };
                    ctx.Estabelecimento.Add(estabelecimento);
                    ctx.Pessoa.Add(contador);
                    ctx.SaveChanges();

                    var usuario = new Usuario { Empresa = empresa, EmpresaID = empresa.ID, Estabelecimento = estabelecimento, EstabelecimentoID = estabelecimento.ID };
                    var sped = new SPEDFiscal
                    {
                        EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, Estabelecimento = estabelecimento,
                        PessoaID = contador.ID, ContadorID = contador.ID, Nome = "Março",
                        Inicio = new DateTime(2023, 3, 1), Fim = new DateTime(2023, 3, 31), Caminho = pasta
                    };

                    new SPEDFiscalRepository(ctx).Salvar(sped, usuario);

                    var linhas = File.ReadAllLines(Path.Combine(pasta, sped.Caminho));
                    Assert.Equal("|0000|017|0|01032023|31032023|Loja Teste Ltda|12345678000195||SP|110042490114|" + estabelecimento.MunicipioID + "|||A|1|", linhas[0]);
                    Assert.StartsWith("|0100|Contadora|52998224725|SP-123456|", linhas[3]);
                    Assert.Contains("|C001|1|", linhas);
                    Assert.Contains("|E001|0|", linhas);
                    Assert.Contains("|1010|N|N|N|N|N|N|N|N|N|N|N|N|N|", linhas);
                    Assert.Contains("|B001|1|", linhas);
                    Assert.Contains("|9900|0000|1|", linhas);
                    Assert.Equal("|9999|" + linhas.Length + "|", linhas.Last());
                    var contados = linhas.Where(l => l.StartsWith("|9900|")).Select(l => l.Split('|')).ToDictionary(c => c[2], c => int.Parse(c[3]));
                    foreach (var registro in contados)
                        Assert.Equal(registro.Value, linhas.Count(l => l.StartsWith("|" + registro.Key + "|")));
                }
            }
            finally
            {
                Directory.Delete(pasta, true);
            }
        }
    }
}
