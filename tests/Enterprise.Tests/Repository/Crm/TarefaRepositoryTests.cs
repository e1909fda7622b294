/*
 * Checks that TarefaRepository.Salvar on an existing task replaces its stored attachments with
 * those sent in the edit. The task is saved with antigo.pdf, a detached edit with the same ID
 * carries only novo.pdf, and afterwards the database must hold only novo.pdf for that task.
 */
using System.Linq;
using Enterprise.Tests.Repository.Financeiro;
using Enterprise.Tests.TillDatabase;
using Models;
using Models.Crm;
using Models.Seguranca;
using Repository.Crm;
using Xunit;

namespace Enterprise.Tests.Repository.Crm
{
    [Collection("TillDatabase")]
    public class TarefaRepositoryTests
    {
        public TarefaRepositoryTests(EntitiesDatabase database) { }

        [Fact]
        public void Salvar_de_tarefa_existente_troca_os_anexos_guardados()
        {
            using (var ctx = new EntitiesContext())
            {
                var estabelecimento = PagamentoRepositoryTests.Matriz(ctx, "Loja Tarefas", "Atendente", out var pessoa);
                var e = estabelecimento.EmpresaID;
                // The workflow and process exist so the task can reference them.
                var fluxo = ctx.FluxoTrabalho.Add(new FluxoTrabalho { EmpresaID = e, Nome = "Atendimento", VisivelPara = 1, Ativo = true });
                var processo = ctx.Processo.Add(new Processo { EmpresaID = e, Nome = "Novo" });
                ctx.SaveChanges();
                var tarefa = ctx.Tarefa.Add(new Tarefa { EmpresaID = e, Titulo = "Visita", AlocadorID = pessoa.ID, CriadorID = pessoa.ID, PessoaID = pessoa.ID,
                    FluxoTrabalhoID = fluxo.ID, ProcessoID = processo.ID, TarefaAnexo = { new TarefaAnexo { Nome = "antigo.pdf" } } });
                ctx.SaveChanges();
                var usuario = new Usuario { Id = null, EmpresaID = e, EstabelecimentoID = estabelecimento.ID, PessoaID = pessoa.ID };
                // The edit is a detached object with the saved ID and a single new attachment.
                var edicao = new Tarefa { ID = tarefa.ID, Titulo = "Visita", AlocadorID = pessoa.ID, PessoaID = pessoa.ID, FluxoTrabalhoID = fluxo.ID, ProcessoID = processo.ID,
                    TarefaAnexo = { new TarefaAnexo { TarefaID = tarefa.ID, Nome = "novo.pdf" } } };

                new TarefaRepository(ctx).Salvar(edicao, usuario);

                // Comparing against exactly one name means the old attachment must be removed, not
                // kept beside the new one.
                Assert.Equal(new[] { "novo.pdf" }, ctx.TarefaAnexo.AsNoTracking().Where(x => x.TarefaID == tarefa.ID).Select(x => x.Nome).ToArray());
            }
        }
    }
}
