/*
 * Saves RotaMapeamento records inside one transaction. For both insert and edit it checks a
 * permission path and, when Tipo is 1, takes the AlocadorID from the linked Rota. It then rebuilds
 * a Google Maps directions URL from Partida, each item's task address in Sequencia order, and
 * Chegada. Edits also reconcile the RotaMapeamentoItens children by ID. Errors reach the caller
 * and leave the transaction uncommitted.
 */
using Models;
using System;
using System.Data;
using System.Linq;
using Models.Crm;
using System.Collections.Generic;

namespace Repository.Crm
{
    public class RotaMapeamentoRepository : GenericRepository<RotaMapeamento>
    {
        public RotaMapeamentoRepository(EntitiesContext context) : base(context) { }

        public void Salvar(RotaMapeamento rotaMapeamento, Models.Seguranca.Usuario usuario)
        {
            using (var oTrans = context.Database.BeginTransaction())
            {
                try
                {
                    var rpsAutorizacao = new Seguranca.AutorizacaoRepository(context);
                    // The route and task repositories share this context, so their reads run on
                    // the same connection and transaction.
                    var repositoryRota = new RotaRepository(context);                    
                    var repositoryTarefa = new TarefaRepository(context);

                    if (rotaMapeamento.ID == 0)
                    {
                        if (!rpsAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/RotasMapeamento/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // With Tipo 1 the AlocadorID always comes from the referenced Rota,
                        // overriding the posted value; a missing Rota aborts the save.
                        if (rotaMapeamento.Tipo == 1)
                        {
                            var rota = repositoryRota.ObterPorId(rotaMapeamento.RotaID);
                            if (rota == null)
                                throw new Exception("Rota não localizado. Tente novamente");

                            rotaMapeamento.AlocadorID = rota.AlocadorID;
                        }

                        // The URL is the base, then Partida, then one segment per item in
                        // Sequencia order, then Chegada. Example: Partida "A", items with
                        // Sequencia 2 and 1 whose first addresses are X and Y, and Chegada "B"
                        // give ".../A/Y/X/B".
                        var url = @"https://www.google.com/maps/dir/" + rotaMapeamento.Partida + "/";
                        foreach (var item in rotaMapeamento.RotaMapeamentoItens.OrderBy(p => p.Sequencia))
                        {
                            var tarefa = repositoryTarefa.ObterPorId(item.TarefaID);
                            // An item adds no segment if its task is not found or the task's
                            // person has no address; otherwise only that person's first address is
                            // used.
                            if (tarefa != null)
                                if (tarefa.Pessoa.PessoaEndereco.Any())
                                    url += tarefa.Pessoa.PessoaEndereco.First().EnderecoFormatado + "/";
                        }
                        url += rotaMapeamento.Chegada;
                        rotaMapeamento.URL = url;

                        // Novo persists the new record with its URL already set.
                        Novo(rotaMapeamento, usuario);
                    }
                    else
                    {
                        if (!rpsAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/RotasMapeamento/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var entity = ObterPorId(rotaMapeamento.ID);
                        entity.Nome = rotaMapeamento.Nome;
                        entity.Codigo = rotaMapeamento.Codigo;
                        entity.AlocadorID = rotaMapeamento.AlocadorID;
                        entity.Tipo = rotaMapeamento.Tipo;
                        entity.ModoTrafego = rotaMapeamento.ModoTrafego;
                        entity.Inicio = rotaMapeamento.Inicio;
                        entity.Conclusao = rotaMapeamento.Conclusao;
                        entity.Partida = rotaMapeamento.Partida;
                        entity.Chegada = rotaMapeamento.Chegada;
                        entity.RotaID = rotaMapeamento.RotaID;
                        // Tipo is checked after the posted value is copied, so the new Tipo
                        // decides whether the Rota's AlocadorID replaces the one just copied.
                        if (entity.Tipo == 1)
                        {
                            var rota = repositoryRota.ObterPorId(rotaMapeamento.RotaID);
                            if (rota == null)
                                throw new Exception("Rota não localizado. Tente novamente");

                            entity.AlocadorID = rota.AlocadorID;
                        }
                                                
                        // Stored items absent from the posted list are deleted; iterating from the
                        // end keeps the remaining indexes valid if removal shrinks the collection.
                        for (int i = entity.RotaMapeamentoItens.Count - 1; i >= 0; i--)
                            if (rotaMapeamento.RotaMapeamentoItens.All(x => x.ID != entity.RotaMapeamentoItens.ElementAt(i).ID))
                                context.RotaMapeamentoItens.Remove(entity.RotaMapeamentoItens.ElementAt(i));

                        foreach (var item in rotaMapeamento.RotaMapeamentoItens)
                        {
                            // ID 0 creates a new item; a posted nonzero ID not among the stored
                            // items yields null and is skipped.
                            RotaMapeamentoItens itens = item.ID == 0 ? new RotaMapeamentoItens() :
                                entity.RotaMapeamentoItens.FirstOrDefault(x => x.ID == item.ID);
                            if (itens != null)
                            {
                                itens.RotaMapeamentoID = item.RotaMapeamentoID;
                                itens.TarefaID = item.TarefaID;
                                itens.Sequencia = item.Sequencia;

                                if (item.ID == 0)
                                    entity.RotaMapeamentoItens.Add(itens);
                            }
                        }

                        // The URL is rebuilt from the posted items, not from the stored
                        // collection. It uses the Partida and Chegada just copied onto the entity,
                        // so it follows the posted Sequencia order.
                        var url = @"https://www.google.com/maps/dir/" + entity.Partida + "/";
                        foreach (var item in rotaMapeamento.RotaMapeamentoItens.OrderBy(p => p.Sequencia))
                        {
                            var tarefa = repositoryTarefa.ObterPorId(item.TarefaID);
                            if (tarefa != null)
                                if (tarefa.Pessoa.PessoaEndereco.Any())
                                    url += tarefa.Pessoa.PessoaEndereco.First().EnderecoFormatado + "/";
                        }
                        url += entity.Chegada;
                        entity.URL = url;

                        // All edits are saved in this one call; the commit follows only if nothing
                        // threw.
                        context.SaveChanges(usuario);
                    }

                    oTrans.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    oTrans.Dispose();
                }
            }
        }
    }
}
