/*
 * Saves inventory counts (Contagem) and their item lines inside one database transaction, after
 * checking the required fields. A new count is tied to the user's establishment and has its zero
 * ids turned into nulls before going to the base Novo. An existing count is reloaded and may be
 * edited only while its Situacao is 0. Its scalar fields are then copied over, and its lines are
 * matched by ID: missing ones are removed, matching ones updated and new ones added. Excluir does
 * not delete rows; it sets Situacao to 3 and writes an audit entry.
 */
using Models;
using Models.Estoque;
using Models.Seguranca;
using System;
using System.Data.Entity;
using System.Linq;

namespace Repository.Estoque
{
    public class ContagemRepository : GenericRepository<Contagem>
    {
        public ContagemRepository(EntitiesContext context) : base(context) { }

        public void Salvar(Contagem contagem, Usuario usuario)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The checks run in this order and throw before anything is written, so the
                    // first missing field is the one reported and the transaction is never
                    // committed.
                    if (string.IsNullOrEmpty(contagem.Nome))
                    {
                        throw new Exception("Campo Nome Obrigatório");
                    }


                    if (contagem.ResponsavelID == 0)
                    {
                        throw new Exception("Campo Responsável Obrigatório");
                    }

                    if (contagem.SetorID == 0)
                    {
                        throw new Exception("Campo Setor Obrigatório");
                    }


                    if (!contagem.ContagemItem.Any())
                    {
                        throw new Exception("Nenhum produto foi adicionado");
                    }

                    Repository.Seguranca.AutorizacaoRepository autorizacaoRepository = new Seguranca.AutorizacaoRepository(context);
                    Repository.Movimentacao.ItemRepository itemRepository = new Movimentacao.ItemRepository(context);

                    if (contagem.ID == 0)
                    {
                        // Every new count starts at Situacao 0, the only state the edit branch
                        // below accepts.
                        contagem.Situacao = 0;
                        contagem.EstabelecimentoID = usuario.EstabelecimentoID;

                        // A device id of 0 is treated as "no device" and stored as null.
                        if (contagem.DispositivoID.HasValue && contagem.DispositivoID == 0)
                        {
                            contagem.DispositivoID = null;
                        }

                        for (int i = 0; i < contagem.ContagemItem.Count; i++)
                        {
                            // ToArray yields the collection's own item objects, so assigning
                            // ItemID here changes the entries that will be saved.
                            if (contagem.ContagemItem.ToArray()[i].ItemID == 0)
                            {
                                contagem.ContagemItem.ToArray()[i].ItemID = null;
                            }
                        }

                        // If any line has no linked item, for example a code typed with ItemID 0,
                        // the count starts at Situacao 1. Because it is not 0, the count can no
                        // longer be edited through this method.
                        if (contagem.ContagemItem.Any(p => !p.ItemID.HasValue))
                        {
                            contagem.Situacao = 1;
                        }

                        base.Novo(contagem, usuario);
                    }
                    else
                    {
                        // Edits are applied to the tracked entity loaded from the context, not to
                        // the incoming object.
                        Contagem contagemOriginal = base.ObterPorId(contagem.ID);
                        if (contagemOriginal.Situacao != 0)
                        {
                            throw new Exception("Só pode editar um contagem caso esteja aberto");
                        }

                        contagemOriginal.Nome = contagem.Nome;
                        contagemOriginal.Observacao = contagem.Observacao;
                        contagemOriginal.Data = contagem.Data;
                        // The device is overwritten only by a nonzero id; null or 0 keeps the
                        // stored device.
                        if (contagem.DispositivoID.HasValue && contagem.DispositivoID.Value != 0)
                        {
                            contagemOriginal.DispositivoID = contagem.DispositivoID.Value;
                        }

                        contagemOriginal.ResponsavelID = contagem.ResponsavelID;
                        contagemOriginal.SetorID = contagem.SetorID;
                        // Situacao is taken from the caller, so an edit can move the count out of
                        // state 0.
                        contagemOriginal.Situacao = contagem.Situacao;

                        // Stored lines whose ID is absent from the incoming list are deleted. For
                        // example, stored IDs 5, 6, 7 against incoming 5, 7, 0 removes 6. Walking
                        // from the end keeps the indices not yet visited valid if a removal
                        // shrinks the collection.
                        for (int i = contagemOriginal.ContagemItem.Count - 1; i >= 0; i--)
                        {
                            if (contagem.ContagemItem.All(x => x.ID != contagemOriginal.ContagemItem.ElementAt(i).ID))
                            {
                                context.ContagemItem.Remove(contagemOriginal.ContagemItem.ElementAt(i));
                            }
                        }

                        foreach (var item in contagem.ContagemItem)
                        {
                            // ID 0 means a new line. A nonzero ID that matches no stored line
                            // gives null and the line is skipped.
                            var contagemItem = item.ID == 0 ? new ContagemItem() : contagemOriginal.ContagemItem.FirstOrDefault(x => x.ID == item.ID);
                            if (contagemItem != null)
                            {
                                contagemItem.ContagemID = contagemOriginal.ID;

                                if (item.ItemID == 0)
                                {
                                    contagemItem.ItemID = null;
                                }
                                else
                                {
                                    contagemItem.ItemID = item.ItemID;
                                }
                                contagemItem.Quantidade = item.Quantidade;
                                contagemItem.Tipo = item.Tipo;
                                contagemItem.Codigo = item.Codigo;
                                contagemItem.Fator = item.Fator;

                                // A null MedidaID leaves the existing measure untouched.
                                if (item.MedidaID.HasValue)
                                {
                                    contagemItem.MedidaID = item.MedidaID;
                                }
                                
                                // Only new lines need adding; matched lines are already tracked
                                // and their changes save with the context.
                                if (item.ID == 0)
                                {
                                    contagemOriginal.ContagemItem.Add(contagemItem);
                                }
                            }
                        }
                        context.SaveChanges(usuario);
                    }

                    // Reached only when every step succeeded; any earlier exception skips the
                    // commit, so disposing the transaction rolls the writes back.
                    dbContextTransaction.Commit();
                }
                catch (Exception e)
                {
                    dbContextTransaction.Dispose();
                    // The caller gets a new exception whose message is produced by
                    // Infra.Resource.InnerException.Exception from the caught error.
                    throw new Exception(Infra.Resource.InnerException.Exception(e, false));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Soft deletion: the count is kept and marked with Situacao 3, and an audit record logs
        /// its Nome as the current value. SaveChangesBasic then persists both, without an explicit
        /// transaction.
        /// </summary>
        public override void Excluir(Contagem contagem, Usuario usuario)
        {
            try
            {
                contagem.Situacao = 3;

                // The same navigation path is passed as both location arguments of the audit
                // entry.
                string localNavegacao = "/Movimentacao/Produto";

                Repository.Seguranca.AuditoriaRepository auditoriaRepository = new Repository.Seguranca.AuditoriaRepository(context);
                Auditoria auditoria = auditoriaRepository.CriarAuditoria(3, "Contagem", localNavegacao, localNavegacao, contagem.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + contagem.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                context.SaveChangesBasic();
            }
            catch (Exception e)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(e, false));
            }

        }

    }
}
