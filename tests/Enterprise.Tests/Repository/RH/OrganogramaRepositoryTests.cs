/*
 * Builds a company with a department, Vendas, and two active collaborators, Ana and Bruno, in it.
 * GetPorDepartamento is called twice for that department, with node numbers 1 and 2, and the
 * results are joined. The test requires four distinct ids among the returned nodes, so a
 * collaborator who shows up under both department nodes does not reuse one id.
 */
using System;
using System.Linq;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.dbo;
using Repository.RH;
using Xunit;

namespace Enterprise.Tests.Repository.RH
{
    [Collection("TillDatabase")]
    public class OrganogramaRepositoryTests
    {
        public OrganogramaRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void GetPorDepartamento_de_dois_nos_do_mesmo_departamento_da_a_cada_colaborador_um_id_proprio()
        {
            using (var ctx = new EntitiesContext())
            {
                var empresa = ctx.Empresa.Add(new Empresa { Nome = "Empresa do organograma" });
                var vendas = new Departamento { GUID = Guid.NewGuid(), Empresa = empresa, Nome = "Vendas" };
                foreach (var nome in new[] { "Ana", "Bruno" })
                    ctx.Pessoa.Add(new Pessoa { Empresa = empresa, Nome = nome, Colaborador = true, Ativo = true, Departamento = vendas });
                // One save inserts the company, the department and both people through their
                // navigation properties.
                ctx.SaveChanges();
                var repositorio = new OrganogramaRepository(ctx);

                // Two department nodes, 1 and 2: node 1 with Bruno and node 2 with Ana added up alike.
                var nos = repositorio.GetPorDepartamento(1, vendas.ID, empresa.ID, 0).Concat(repositorio.GetPorDepartamento(2, vendas.ID, empresa.ID, 0));

                // Duplicated ids between the two calls would bring the distinct count below four.
                Assert.Equal(4, nos.Select(n => n.id).Distinct().Count());
            }
        }
    }
}
