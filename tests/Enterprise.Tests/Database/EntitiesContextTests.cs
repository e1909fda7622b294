/*
 * Saves through EntitiesContext on the shared database and reads the rows back in a new context,
 * so the checks see stored values. On insert the save adds GUID, Inclusao and Edicao stamps and
 * fills company and establishment IDs from CurrentUser only where they are unset. On update it
 * renews Edicao, and it turns validation and database errors into readable exception text.
 */
using System;
using System.Linq;
using Models;
using Models.Movimentacao;
using Models.Pdv;
using Models.Seguranca;
using Xunit;

namespace Enterprise.Tests.TillDatabase
{
    /// <summary>EntitiesContext's save rules, on the database made from the shipped schema.</summary>
    [Collection("TillDatabase")]
    public class EntitiesContextTests
    {
        /// <summary>
        /// Taking the fixture has xUnit rebuild the database before any test here runs.
        /// </summary>
        public EntitiesContextTests(EntitiesDatabase database) { }

        /// <summary>
        /// 7 and 9 are expected on an inserted row that leaves these IDs unset.
        /// </summary>
        static readonly Usuario usuario = new Usuario { EmpresaID = 7, EstabelecimentoID = 9 };

        [Fact]
        public void Inclusao_recebe_carimbos_guid_e_os_ids_do_usuario_onde_faltam()
        {
            // A fresh GUID as the message lets the query find only this test's rows.
            var marca = Guid.NewGuid().ToString();
            using (var ctx = new EntitiesContext { CurrentUser = usuario })
            {
                ctx.SincronizadorLog.Add(new SincronizadorLog { Mensagem = marca });
                ctx.SincronizadorLog.Add(new SincronizadorLog { Mensagem = marca, EmpresaID = 3, EstabelecimentoID = 4 });
                ctx.SaveChanges();
            }
            using (var ctx = new EntitiesContext())
            {
                var logs = ctx.SincronizadorLog.Where(x => x.Mensagem == marca).OrderBy(x => x.ID).ToList();
                Assert.Equal(2, logs.Count);
                Assert.All(logs, l => Assert.NotEqual(Guid.Empty, l.GUID));
                Assert.NotEqual(logs[0].GUID, logs[1].GUID);
                Assert.All(logs, l => Assert.True(Math.Abs((DateTime.Now - l.Inclusao).TotalMinutes) < 5));
                // Every row's Edicao equals the first row's Inclusao, so one time stamps the whole
                // save.
                Assert.All(logs, l => Assert.Equal(logs[0].Inclusao, l.Edicao));
                // The first row takes 7 and 9 from the user, and the second keeps its own 3 and 4.
                Assert.Equal(new[] { 7L, 9L, 3L, 4L }, new[] { logs[0].EmpresaID, logs[0].EstabelecimentoID, logs[1].EmpresaID, logs[1].EstabelecimentoID });
            }
        }

        [Fact]
        public void Alteracao_renova_Edicao_e_guarda_Inclusao_e_GUID()
        {
            // A fixed past time lets the test tell a kept Inclusao from one stamped again on save.
            var antes = new DateTime(2020, 1, 2, 3, 4, 5);
            var guid = Guid.NewGuid();
            long id;
            using (var ctx = new EntitiesContext())
            {
                var log = new SincronizadorLog { GUID = guid, Inclusao = antes, Edicao = antes, EmpresaID = 1, EstabelecimentoID = 1 };
                ctx.SincronizadorLog.Add(log);
                ctx.SaveChanges();
                id = log.ID;
            }
            using (var ctx = new EntitiesContext())
            {
                ctx.SincronizadorLog.Find(id).Mensagem = "alterado";
                ctx.SaveChanges();
            }
            using (var ctx = new EntitiesContext())
            {
                var log = ctx.SincronizadorLog.Find(id);
                Assert.Equal("alterado", log.Mensagem);
                Assert.Equal(antes, log.Inclusao);
                Assert.Equal(guid, log.GUID);
                Assert.True(log.Edicao > DateTime.Now.AddMinutes(-5));
            }
        }

        [Fact]
        public void Erro_de_validacao_vira_texto_por_campo()
        {
            using (var ctx = new EntitiesContext())
            {
                // 81 characters is one over the limit of 80. The Exception lists each error as
                // "Campo: … Erro: …" followed by a newline.
                ctx.Grade.Add(new Grade { Nome = new string('x', 81), EmpresaID = 1 });
                var e = Assert.Throws<Exception>(() => ctx.SaveChanges());
                Assert.Equal("Campo: Nome Erro: Limite do campo Nome é 80 caracteres" + Environment.NewLine, e.Message);
            }
        }

        [Fact]
        public void Erro_do_banco_vira_texto_legivel()
        {
            using (var ctx = new EntitiesContext())
            {
                // No Empresa has this ID, so the foreign key fails and the message names the
                // constraint.
                ctx.Grade.Add(new Grade { Nome = "P/M/G", EmpresaID = 123456 });
                var e = Assert.Throws<Exception>(() => ctx.SaveChanges());
                Assert.Contains("FK_Grade_Empresa", e.Message);
            }
        }

        [Fact]
        public void ReloadContext_solta_o_que_nao_foi_gravado()
        {
            using (var ctx = new EntitiesContext())
            {
                var log = ctx.SincronizadorLog.Add(new SincronizadorLog { Mensagem = "novo" });
                // After ReloadContext the unsaved entity is no longer tracked.
                ctx.ReloadContext();
                Assert.Equal(System.Data.Entity.EntityState.Detached, ctx.Entry(log).State);
            }
        }
    }
}
