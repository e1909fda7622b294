/*
 * Persists CRM routes and turns a route's participants into dated tasks, both on the
 * EntitiesContext inherited from GenericRepository. Each public method opens its own database
 * transaction and checks the user's permission group against a route path through
 * AutorizacaoRepository. It then works on entities tracked by the context and commits only at the
 * end, so a thrown exception leaves nothing committed. Salvar either hands a new route to the base
 * Novo, or copies fields onto the stored entity and reconciles its participants. GerarTarefas
 * reads the stored route and creates tasks through a TarefaRepository on the same context.
 */
using Models;
using Models.Crm;
using Models.Seguranca;
using Newtonsoft.Json;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Crm
{
    public class RotaRepository : GenericRepository<Rota>
    {
        public RotaRepository(EntitiesContext context) : base(context)
        {

        }


        public void Salvar(Rota rota, Usuario usuario)
        {

            // Opened before the permission check so that the insert or update and its participant
            // changes commit or roll back together.
            using (var transaction = context.Database.BeginTransaction())
                try
                {
                    var repAutorizacao = new AutorizacaoRepository(context);

                    // ID 0 marks a new route; any other value is treated as an existing row to
                    // update, and each branch checks its own permission path.
                    if (rota.ID == 0)
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/Rotas/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(rota, usuario);
                    }
                    else
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/Rotas/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var entity = this.ObterPorId(rota.ID);
                        entity.Nome = rota.Nome;
                        entity.Codigo = rota.Codigo;
                        entity.Segunda = rota.Segunda;
                        entity.Terca = rota.Terca;
                        entity.Quarta = rota.Quarta;
                        entity.Quinta = rota.Quinta;
                        entity.Sexta = rota.Sexta;
                        entity.Sabado = rota.Sabado;
                        entity.Domingo = rota.Domingo;
                        entity.AlocadorID = rota.AlocadorID;
                        entity.FluxoTrabalhoID = rota.FluxoTrabalhoID;
                        entity.ProcessoID = rota.ProcessoID;
                        entity.TarefaNome = rota.TarefaNome;

                        // Deletes stored participants whose ID is absent from the incoming list,
                        // walking from the end so that an item leaving the collection does not
                        // shift indexes still to be visited. Example: with stored IDs 5 and 7 and
                        // incoming IDs 7 and 0, participant 5 is removed.
                        for (var i = entity.RotaParticipantes.Count - 1; i >= 0; i--)
                            if (!rota.RotaParticipantes.Any(x => x.ID == entity.RotaParticipantes.ElementAt(i).ID))
                                context.RotaParticipantes.Remove(entity.RotaParticipantes.ElementAt(i));

                        foreach (var item in rota.RotaParticipantes)
                        {
                            // An incoming ID of 0 becomes a new row appended to the route, and a
                            // nonzero ID is matched against the stored rows. A nonzero ID with no
                            // stored match yields null and is skipped silently. Continuing the
                            // example, 7 is updated in place and the 0 entry is added.
                            var registro = item.ID == 0 ? new RotaParticipantes() : entity.RotaParticipantes.FirstOrDefault(x => x.ID == item.ID);
                            if (registro != null)
                            {
                                registro.RotaID = item.RotaID;
                                registro.PessoaID = item.PessoaID;

                                if (item.ID == 0)
                                    entity.RotaParticipantes.Add(registro);
                            }
                        }

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Disposing the uncommitted transaction rolls it back, and the bare throw
                    // keeps the original stack.
                    transaction.Dispose();
                    throw;
                }
        }

        public List<long> GerarTarefas(Rota rota, DateTime Data, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
                try
                {
                    var repAutorizacao = new AutorizacaoRepository(context);
                    var repTarefa = new TarefaRepository(context);
                    var list = new List<long>();

                    // With ID 0 nothing is read or authorized, and an empty list is returned after
                    // the empty transaction commits.
                    if (rota.ID != 0)
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/RotasMapeamento/GerarTarefas"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var entity = this.ObterPorId(rota.ID);

                        for (var i = entity.RotaParticipantes.Count - 1; i >= 0; i--)
                            if (!rota.RotaParticipantes.Any(x => x.ID == entity.RotaParticipantes.ElementAt(i).ID))
                            {
                                // CriadorID reads usuario.PessoaID.Value, so a user without a
                                // PessoaID throws InvalidOperationException here. The title joins
                                // the route's TarefaNome and the participant's name: "Visita" and
                                // "Norte" give "Visita / Norte".
                                Tarefa task = new Tarefa
                                {
                                    PessoaID = entity.RotaParticipantes.ElementAt(i).PessoaID,
                                    AlocadorID = entity.AlocadorID,
                                    CriadorID = usuario.PessoaID.Value,
                                    Titulo = entity.TarefaNome + " / " + entity.RotaParticipantes.ElementAt(i).Pessoa.Nome,
                                    ProcessoID = entity.ProcessoID,
                                    FluxoTrabalhoID = entity.FluxoTrabalhoID,
                                    Inclusao = DateTime.Now,
                                    Edicao = DateTime.Now,
                                    EmpresaID = usuario.EmpresaID,
                                    RotaID = entity.ID,
                                    DataAtendimento = Data,
                                };

                                // Verifico se existe essa tarefa registrado
                                if (!repTarefa.ObterTodos( x => x.AlocadorID == task.AlocadorID && x.DataAtendimento == Data && x.PessoaID == task.PessoaID).Any())
                                {
                                    // A task is skipped when one already exists with the same
                                    // allocator, the same person and the exact same
                                    // DataAtendimento value. Repeating the call for the same date
                                    // therefore returns only the IDs of tasks created by that
                                    // call.
                                    repTarefa.Salvar(task, usuario, false);
                                    // Records the ID the task holds once Salvar returns; this list
                                    // is the method's result.
                                    list.Add(task.ID);
                                }
                            }

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();

                    return list;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // Also runs on success; after Commit the dispose has nothing left to roll
                    // back.
                    transaction.Dispose();
                }
        }
    }
}
