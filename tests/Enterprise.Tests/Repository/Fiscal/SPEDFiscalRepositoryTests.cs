/*
 * Runs SPEDFiscalRepository.Salvar against the test database and reads back the text file it
 * writes into a fresh temporary folder. Each line is checked as a pipe-delimited record.
 * NotaDeSaida builds an unsaved outbound NF-e graph. SpedDeMarco saves that graph with an
 * accountant, runs Salvar for the month of March and returns the lines. The tests check the
 * opening 0000 record, participant and document records, and the grouping of item taxes into C190.
 * They also check that the 9900 and 9999 counters agree with the lines actually written.
 */
using System;
using System.IO;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Sped;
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
            // A GUID in the folder name gives each run its own folder. The finally block removes
            // it even when Salvar or an assertion throws.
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

                    // The user is never saved. It only carries the company and establishment that
                    // Salvar reads.
                    var usuario = new Usuario { Empresa = empresa, EmpresaID = empresa.ID, Estabelecimento = estabelecimento, EstabelecimentoID = estabelecimento.ID };
                    var sped = new SPEDFiscal
                    {
                        EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, Estabelecimento = estabelecimento,
                        PessoaID = contador.ID, ContadorID = contador.ID, Nome = "Março",
                        Inicio = new DateTime(2023, 3, 1), Fim = new DateTime(2023, 3, 31), Caminho = pasta
                    };

                    // Salvar changes sped.Caminho. Path.Combine with the folder gives the written
                    // file whether Caminho now holds a bare name or a full path, because a rooted
                    // second argument replaces the first.
                    new SPEDFiscalRepository(ctx).Salvar(sped, usuario);

                    var linhas = File.ReadAllLines(Path.Combine(pasta, sped.Caminho));
                    // The CNPJ is the base "12.345.678" joined with "0001-95" with its punctuation
                    // removed, giving 12345678000195. The IE is likewise written as digits only,
                    // and the municipality is the id assigned when saving.
                    Assert.Equal("|0000|017|0|01032023|31032023|Loja Teste Ltda|12345678000195||SP|110042490114|" + estabelecimento.MunicipioID + "|||A|1|", linhas[0]);
                    // The accountant's CPF is written as digits only, followed by the CRC. The
                    // record is the fourth line of the file.
                    Assert.StartsWith("|0100|Contadora|52998224725|SP-123456|", linhas[3]);
                    // With no documents, block C opens with indicator 1 while block E opens with
                    // 0.
                    Assert.Contains("|C001|1|", linhas);
                    Assert.Contains("|E001|0|", linhas);
                    Assert.Contains("|1010|N|N|N|N|N|N|N|N|N|N|N|N|N|", linhas);
                    Assert.Contains("|B001|1|", linhas);
                    Assert.Contains("|9900|0000|1|", linhas);
                    // The closing 9999 record carries the total number of lines in the file,
                    // itself included.
                    Assert.Equal("|9999|" + linhas.Length + "|", linhas.Last());
                    // Each "|9900|REG|N|" line splits into "", "9900", REG, N and "". For example
                    // "|9900|0000|1|" maps "0000" to 1, and the loop checks that exactly that many
                    // lines begin with "|0000|".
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

        /// <summary>An unsaved NF-e of output of a new company: items of 100 and 50 at CST 00 and 18 %, one of 80 at CST 40.</summary>
        internal static Documento NotaDeSaida()
        {
            // A new Empresa on each call gives every saved note its own company, so repeated calls
            // in one database do not collide.
            var empresa = new Empresa { Nome = "Loja Saída", RazaoSocial = "Loja Saída Ltda", CNPJBase = "12.345.678" };
            var municipio = new Municipio { Nome = "Campinas", UF = new UF { Sigla = "SP", Nome = "São Paulo" } };
            var estabelecimento = new Estabelecimento { Empresa = empresa, Nome = "Matriz", CNPJ = "0001-95", CEP = "13010-000", Logradouro = "Rua A", Numero = "1", Municipio = municipio, Regime = 2 };
            var cliente = new Pessoa { Empresa = empresa, Codigo = "C01", Nome = "Cliente", RazaoSocial = "Cliente SA", Tipo = 2, CNPJ = "11.222.333/0001-81", Cliente = true };
            var operacao = new Operacao { Empresa = empresa, Nome = "Venda", Modelo = "55", Preco = new Preco { Empresa = empresa, Nome = "Tabela" } };
            var un = new Medida { EmpresaID = 0, Codigo = "UN", Sigla = "UN", Nome = "Unidade" };
            var produto = new Item { Codigo = "P1", Nome = "Produto", Descricao = "Produto um" };
            var cfop = new CFOP { Codigo = "5102" };
            // Builds one item whose ICMS base is its value only when the rate is above zero. The
            // tax is value times rate over 100, rounded to 2 places. So 100 at 18 gives 18, 50 at
            // 18 gives 9, and 80 at 0 gives base 0 and tax 0.
            Func<short, decimal, string, decimal?, DocumentoItem> item = (seq, valor, cst, aliquota) => new DocumentoItem
            {
                ItemSequencia = seq, Item = produto, Medida = un, CFOP = cfop, Quantidade = 1, Preco = valor, PrecoTotal = valor, SubTotal = valor,
                DocumentoItemTributo = { new DocumentoItemTributo { Item = produto, TributoTipo = 1, CST = cst, Aliquota = aliquota,
                    BaseCalculo = aliquota > 0 ? valor : 0, Valor = Math.Round(valor * (aliquota ?? 0) / 100, 2) } }
            };
            // The header totals match the items: 100 + 50 + 80 = 230 in total, an ICMS base of 150
            // and ICMS of 18 + 9 = 27.
            return new Documento
            {
                Empresa = empresa, Estabelecimento = estabelecimento, Operacao = operacao, Pessoa = cliente,
                Modelo = "55", Serie = "1", NF = 10, Situacao = 4, Natureza = -1, TipoEmissao = 0,
                Emissao = new DateTime(2023, 3, 15), EntradaSaida = new DateTime(2023, 3, 15),
                TotalItens = 230m, TotalNota = 230m, ICMSBase = 150m, ICMSValor = 27m,
                DocumentoItem = { item(1, 100m, "00", 18m), item(2, 50m, "00", 18m), item(3, 80m, "40", 0m) }
            };
        }

        /// <summary>The lines of the March (2023 unless told) outbound SPED file that Salvar writes for the note (saved first).</summary>
        static string[] SpedDeMarco(Documento nota, int ano = 2023)
        {
            // The lines are read into memory before the finally block deletes the folder, so the
            // returned array stays valid.
            var pasta = Path.Combine(Path.GetTempPath(), "sped-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            try
            {
                using (var ctx = new EntitiesContext())
                {
                    var empresa = nota.Empresa;
                    var estabelecimento = nota.Estabelecimento;
                    var contador = new Pessoa { Empresa = empresa, Nome = "Contador", Tipo = 1, Contador = true };
                    // Adding the note also adds the new company, establishment, client, operation
                    // and items it references, so one SaveChanges stores the whole graph.
                    ctx.Documento.Add(nota);
                    ctx.Pessoa.Add(contador);
                    ctx.SaveChanges();

                    var usuario = new Usuario { Empresa = empresa, EmpresaID = empresa.ID, Estabelecimento = estabelecimento, EstabelecimentoID = estabelecimento.ID };
                    // Saidas is set here, unlike the empty-file test, so that the outbound note is
                    // included in block C.
                    var sped = new SPEDFiscal
                    {
                        EmpresaID = empresa.ID, EstabelecimentoID = estabelecimento.ID, Estabelecimento = estabelecimento, Saidas = true,
                        PessoaID = contador.ID, ContadorID = contador.ID, Nome = "Março",
                        Inicio = new DateTime(ano, 3, 1), Fim = new DateTime(ano, 3, 31), Caminho = pasta
                    };

                    new SPEDFiscalRepository(ctx).Salvar(sped, usuario);

                    return File.ReadAllLines(Path.Combine(pasta, sped.Caminho));
                }
            }
            finally
            {
                Directory.Delete(pasta, true);
            }
        }

        [Fact]
        public void Salvar_com_uma_NFe_de_saida_agrupa_o_ICMS_dos_itens_por_CST_CFOP_e_aliquota_no_C190()
        {
            // Block C now opens with indicator 0, the C100 total is 230,00 and the dates appear in
            // day-month-year order.
            var linhas = SpedDeMarco(NotaDeSaida());

            Assert.Contains("|0150|C01|Cliente SA|1058|11222333000181|", linhas.Single(l => l.StartsWith("|0150|")));
            Assert.Contains("|C001|0|", linhas);
            Assert.StartsWith("|C100|1|0|C01|55|00|1|10||15032023|15032023|230,00|", linhas.Single(l => l.StartsWith("|C100|")));
            var c190 = linhas.Where(l => l.StartsWith("|C190|")).ToList();
            // The two CST "00" items at 18 % merge into one line, while the CST "40" item forms
            // its own line. The result is 2 lines, not 3.
            Assert.Equal(2, c190.Count);
            // The merged line writes CST "00" as "000", with operation value 100 + 50 = 150,00,
            // base 150,00 and ICMS 18 + 9 = 27,00. Amounts use a comma as the decimal separator.
            Assert.StartsWith("|C190|000|5102|18,00|150,00|150,00|27,00|", c190[0]);
            Assert.StartsWith("|C190|040|5102|0,00|80,00|0,00|0,00|", c190[1]);
            Assert.Equal("|9999|" + linhas.Length + "|", linhas.Last());
        }

        [Fact]
        public void Salvar_de_2024_e_2025_escreve_no_0000_a_versao_do_leiaute_de_cada_ano()
        {
            // Each tuple pairs a year with the layout version expected in 0000 and the state id
            // the test sets. A fresh note is built on each pass because SpedDeMarco saves the one
            // it receives.
            foreach (var (ano, versao, uf) in new[] { (2024, "018", (byte)174), (2025, "019", (byte)175) })
            {
                var nota = NotaDeSaida();
                nota.Estabelecimento.Municipio.UF.ID = uf;
                Assert.StartsWith("|0000|" + versao + "|0|0103" + ano + "|3103" + ano + "|", SpedDeMarco(nota, ano)[0]);
            }
        }

        [Fact]
        public void Salvar_poe_o_IPI_de_cada_item_so_no_C190_do_grupo_de_ICMS_do_item()
        {
            var nota = NotaDeSaida();
            nota.Estabelecimento.Municipio.UF.ID = 153;
            // This history entry, which begins before the reported month, marks the establishment
            // as an IPI contributor.
            nota.Estabelecimento.EstabelecimentoHistorico.Add(new EstabelecimentoHistorico { Inicio = new DateTime(2023, 1, 1), Regime = 2, ContribuinteIPI = true });
            var primeiro = nota.DocumentoItem.First();
            // Only the first item, which is in the CST 00 group, receives an IPI of 10.
            primeiro.DocumentoItemTributo.Add(new DocumentoItemTributo { Item = primeiro.Item, TributoTipo = 2, CST = "50", Aliquota = 10m, BaseCalculo = 100m, Valor = 10m });

            var c190 = SpedDeMarco(nota).Where(l => l.StartsWith("|C190|")).ToList();

            // The 000 group's operation value rises from 150 to 160 with the first item's IPI of
            // 10. The 040 group stays at 80.
            Assert.StartsWith("|C190|000|5102|18,00|160,00|", c190[0]);
            Assert.StartsWith("|C190|040|5102|0,00|80,00|", c190[1]);
        }
    }
}
