/*
 * Tests the EF6 PostgreSQL provider end to end. A class fixture recreates the test database and
 * seeds five clients with their sales. The tests then save, read, update and delete through
 * ProviderContext, or run LINQ queries whose asserted results check the SQL the provider
 * generates. Rows added by the other tests are kept out of those queries by name, because only
 * seeded clients start with Cliente.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Xunit;

namespace Enterprise.Tests.Provider
{
    /// <summary>Makes the test database afresh through the provider, with a few rows.</summary>
    public class ProviderDatabase
    {
        /// <summary>
        /// xUnit builds this once before the class's tests run, so dropping and recreating the
        /// database makes every run start from the same five clients.
        /// </summary>
        public ProviderDatabase()
        {
            using (var db = new ProviderContext())
            {
                if (db.Database.Exists()) db.Database.Delete();
                db.Database.Create();
                for (int i = 1; i <= 5; i++)
                {
                    // Client i gets i sales and is Ativo only when i is odd, so clients 1, 3 and 5
                    // are active. Tipo runs from 201 to 205, and Cadastro falls on day i of
                    // January at 10:30:15.
                    var c = new Cliente { Nome = "Cliente " + i, Cadastro = new DateTime(2026, 1, i, 10, 30, 15), Ativo = i % 2 == 1, Tipo = (byte)(200 + i), Codigo = Guid.NewGuid() };
                    // Sale v totals 10.25 × v and falls on day v of February; only each client's
                    // first sale has an Observacao.
                    for (int v = 1; v <= i; v++)
                        c.Vendas.Add(new Venda { Total = 10.25m * v, Data = new DateTime(2026, 2, v), Observacao = v == 1 ? "primeira" : null });
                    db.Cliente.Add(c);
                }
                db.SaveChanges();
            }
        }
    }

    public class NpgsqlProviderTests : IClassFixture<ProviderDatabase>
    {
        public NpgsqlProviderTests(ProviderDatabase database) { }

        [Fact]
        public void Grava_le_altera_e_apaga_pelo_contexto()
        {
            long id;
            var codigo = Guid.NewGuid();
            using (var db = new ProviderContext())
            {
                // The quote in the name, a byte of 255, a Guid and a nullable TimeSpan each test a
                // value or escape that the provider must round-trip.
                var c = new Cliente { Nome = "O'Brien", Cadastro = new DateTime(2026, 3, 4, 5, 6, 7), Tipo = 255, Codigo = codigo, Horario = new TimeSpan(8, 15, 0) };
                c.Vendas.Add(new Venda { Total = 1234.56m, Data = new DateTime(2026, 3, 4), Cancelada = new DateTime(2026, 3, 5, 12, 0, 0), Observacao = "a" });
                db.Cliente.Add(c);
                db.SaveChanges();
                id = c.ClienteID;
                Assert.True(id > 0);
                // SaveChanges fills in the generated key and copies it into the child sale's
                // foreign key.
                Assert.Equal(id, c.Vendas.Single().ClienteID);
            }
            using (var db = new ProviderContext())
            {
                var c = db.Cliente.Include(x => x.Vendas).Single(x => x.ClienteID == id);
                Assert.Equal("O'Brien", c.Nome);
                Assert.Equal((byte)255, c.Tipo);
                Assert.Equal(codigo, c.Codigo);
                Assert.Equal(new TimeSpan(8, 15, 0), c.Horario);
                var v = c.Vendas.Single();
                Assert.Equal(1234.56m, v.Total);
                Assert.Equal(new DateTime(2026, 3, 5, 12, 0, 0), v.Cancelada);
                c.Nome = "Outro";
                v.Cancelada = null;
                db.SaveChanges();
            }
            using (var db = new ProviderContext())
            {
                Assert.Equal("Outro", db.Cliente.Find(id).Nome);
                Assert.Null(db.Venda.Single(x => x.ClienteID == id).Cancelada);
                // The sales are not loaded: the database's ON DELETE CASCADE removes them.
                db.Cliente.Remove(db.Cliente.Find(id));
                db.SaveChanges();
                Assert.False(db.Venda.Any(x => x.ClienteID == id));
            }
        }

        [Fact]
        public void Alterar_linha_ja_apagada_e_conflito()
        {
            using (var db = new ProviderContext())
            {
                var c = new Cliente { Nome = "Some", Cadastro = DateTime.Today, Codigo = Guid.NewGuid() };
                db.Cliente.Add(c);
                db.SaveChanges();
                // The row is removed behind the context's back, so the UPDATE that follows affects
                // no row, and EF reports a zero-row update as a concurrency conflict.
                db.Database.ExecuteSqlCommand("DELETE FROM \"dbo\".\"Cliente\" WHERE \"ClienteID\" = @p0", c.ClienteID);
                c.Nome = "Nada";
                Assert.Throws<DbUpdateConcurrencyException>(() => db.SaveChanges());
            }
        }

        [Fact]
        public void Consultas_traduzidas()
        {
            using (var db = new ProviderContext())
            {
                // Sorted descending, the names run from Cliente 5 down to Cliente 1; skipping one
                // and taking two leaves 4 and 3, which checks the provider's paging SQL.
                var nomes = db.Cliente.Where(c => c.Nome.StartsWith("Cliente")).OrderByDescending(c => c.Nome).Skip(1).Take(2).Select(c => c.Nome).ToList();
                Assert.Equal(new[] { "Cliente 4", "Cliente 3" }, nomes);

                var parte = "ente 2";
                // The search text comes from a variable, so it goes to the database as a
                // parameter; only Cliente 2 matches it.
                Assert.Equal(1, db.Cliente.Count(c => c.Nome.Contains(parte)));
                Assert.Equal(3, db.Cliente.Count(c => c.Ativo && c.Nome.Contains("Cliente")));
                Assert.True(db.Venda.Any(v => v.Observacao == null && v.Cliente.Nome.EndsWith("5")));
                // The percent sign must be matched literally; treated as a LIKE wildcard it would
                // match every name.
                Assert.False(db.Cliente.Any(c => c.Nome.Contains("%")));

                var ids = new[] { "Cliente 1", "Cliente 3" };
                // A local array becomes an IN list: clients 1 and 3 have 1 + 3 = 4 sales.
                Assert.Equal(4, db.Venda.Count(v => ids.Contains(v.Cliente.Nome)));

                var somas = db.Venda.Where(v => v.Cliente.Nome.StartsWith("Cliente"))
                    .GroupBy(v => v.Cliente.Nome)
                    .Select(g => new { Nome = g.Key, Total = g.Sum(v => v.Total), Vendas = g.Count() })
                    .OrderBy(x => x.Nome).ToList();
                Assert.Equal(5, somas.Count);
                // Sorted by name, index 2 is Cliente 3, whose sales total 10.25 × (1 + 2 + 3) over
                // 3 sales.
                Assert.Equal(10.25m * 6, somas[2].Total);
                Assert.Equal(3, somas[2].Vendas);

                // Only clients 4 and 5 have more than 3 sales, and the earlier Cadastro picks
                // Cliente 4. Its largest sale is 10.25 × 4 = 41, and its earliest sale is the one
                // with an Observacao.
                var ultima = db.Cliente.Where(c => c.Vendas.Count() > 3).OrderBy(c => c.Cadastro)
                    .Select(c => new { c.Nome, Maior = c.Vendas.Max(v => v.Total), Ano = c.Cadastro.Year, Primeira = c.Vendas.OrderBy(v => v.Data).FirstOrDefault() })
                    .First();
                Assert.Equal("Cliente 4", ultima.Nome);
                Assert.Equal(41m, ultima.Maior);
                Assert.Equal(2026, ultima.Ano);
                Assert.Equal("primeira", ultima.Primeira.Observacao);

                // TruncateTime drops Cliente 2's 10:30:15, so its Cadastro equals this day. The
                // left join keeps only its first sale, and Tipo 202 must convert to text.
                var dia = new DateTime(2026, 1, 2);
                var doDia = (from c in db.Cliente
                             where DbFunctions.TruncateTime(c.Cadastro) == dia
                             from v in c.Vendas.Where(v => !string.IsNullOrEmpty(v.Observacao)).DefaultIfEmpty()
                             select new { Nome = c.Nome.ToUpper(), Tipo = c.Tipo.ToString(), v.Observacao }).Distinct().ToList();
                Assert.Equal("CLIENTE 2|202|primeira", string.Join(";", doDia.Select(x => x.Nome + "|" + x.Tipo + "|" + x.Observacao)));
            }
        }
    }
}
