/*
 * Saves a service item inside one database transaction. It fills in an automatic code when none is
 * given, requires a name and copies the name into the description. It then checks the user's
 * permission and that the code is unique, and either inserts the item through Novo or updates the
 * stored record field by field and reconciles its price rows. Changes are written by
 * SaveChanges(usuario) and committed only if every step succeeds; otherwise the exception is
 * rethrown after the transaction is disposed.
 */
using System;
using Models;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Entity;
using Dapper;
namespace Repository.Movimentacao
{
    public partial class ItemRepository : GenericRepository<Models.Movimentacao.Item>
    {
        public void SalvarServico(Models.Movimentacao.Item item, Models.Seguranca.Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(item.Codigo))
                    {
                        // Any exception from generating or converting the next code is replaced by
                        // a message asking the user to type the code by hand.
                        try { item.Codigo = GetProximoCodigo(usuario.EmpresaID, item.Tipo).ToString(); }
                        catch { throw new Exception("Erro ao gerar código automático do serviço, por favor verifique se foi criado anteriormente serviço com código com letras. Caso tenha, então digite o código do produto."); }
                    }

                    if (string.IsNullOrEmpty(item.Nome))
                    {
                        throw new Exception("Campo Nome Obrigatório");
                    }

                    // The description always mirrors the name, for inserts and for updates, which
                    // copy it again further down.
                    item.Descricao = item.Nome;

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    // An ID of zero marks a new item; each branch checks a different permission
                    // path before touching data.
                    if (item.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Servico/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Uniqueness is judged by code together with GUID, company and item type.
                        if (ExisteCodigo(item.Codigo, item.GUID, usuario.EmpresaID, item.Tipo))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }

                        Novo(item, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Servico/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Models.Movimentacao.Item itemBanco = ObterPorId(item.ID);

                        // The check runs only when the code actually changed, so resaving an item
                        // with its own code does not collide with itself.
                        if (itemBanco.Codigo != item.Codigo && ExisteCodigo(item.Codigo, item.GUID, usuario.EmpresaID, item.Tipo))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }

                        itemBanco.Codigo = item.Codigo;
                        itemBanco.ProdutoTipo = item.ProdutoTipo;
                        itemBanco.Ativo = item.Ativo;
                        itemBanco.Nome = item.Nome;
                        itemBanco.Descricao = item.Descricao;
                        // These nullable references overwrite the stored value only when one is
                        // supplied, so a null keeps the current value; TributacaoInteligente below
                        // is copied even when null.
                        if (item.NBSID != null)
                            itemBanco.NBSID = item.NBSID.Value;
                        if (item.GrupoTributacaoID != null)
                            itemBanco.GrupoTributacaoID = item.GrupoTributacaoID.Value;
                        if (item.GeneroFiscalID != null)
                            itemBanco.GeneroFiscalID = item.GeneroFiscalID.Value;
                        itemBanco.TributacaoInteligente = item.TributacaoInteligente ?? null;
                        itemBanco.ServicoCodigo = item.ServicoCodigo;
                        itemBanco.ServicoCodigoTributacao = item.ServicoCodigoTributacao;
                        itemBanco.ServicoDiscriminacao = item.ServicoDiscriminacao;
                        itemBanco.ServicoAliquotaISS = item.ServicoAliquotaISS;
                        itemBanco.ServicoAliquotaPIS = item.ServicoAliquotaPIS;
                        itemBanco.ServicoAliquotaINSS = item.ServicoAliquotaINSS;
                        itemBanco.ServicoAliquotaCSLL = item.ServicoAliquotaCSLL;
                        itemBanco.ServicoAliquotaCOFINS = item.ServicoAliquotaCOFINS;
                        itemBanco.ServicoAliquotaIR = item.ServicoAliquotaIR;

                        // Walks backward so that removing a row does not shift the indexes still
                        // to be visited. Any stored price whose ID is missing from the incoming
                        // list is deleted; for example, stored IDs 5 and 7 with incoming 7 and a
                        // new row leave 5 removed.
                        for (int i = itemBanco.ItemPreco.Count - 1; i >= 0; i--)
                        {
                            if (item.ItemPreco.All(x => x.ID != itemBanco.ItemPreco.ElementAt(i).ID))
                            {
                                context.ItemPreco.Remove(itemBanco.ItemPreco.ElementAt(i));
                            }
                        }

                        foreach (var itemPreco in item.ItemPreco)
                        {
                            // ID zero means a new price row; a nonzero ID not found among the
                            // stored rows yields null and that entry is skipped.
                            var itemPrecoBanco = itemPreco.ID == 0 ? new ItemPreco() : itemBanco.ItemPreco.FirstOrDefault(x => x.ID == itemPreco.ID);
                            if (itemPrecoBanco != null)
                            {
                                itemPrecoBanco.ItemID = item.ID;
                                itemPrecoBanco.PrecoID = itemPreco.PrecoID;
                                itemPrecoBanco.Lucro = itemPreco.Lucro;
                                itemPrecoBanco.Preco = itemPreco.Preco;

                                // Only new rows need adding, because existing rows are already
                                // part of the stored item's collection.
                                if (itemPreco.ID == 0)
                                {
                                    itemBanco.ItemPreco.Add(itemPrecoBanco);
                                }
                            }
                        }
                    }

                    context.SaveChanges(usuario);
                    transacao.Commit();
                }
                catch (Exception)
                {
                    // Disposing without Commit rolls the work back, and the bare throw keeps the
                    // original stack trace.
                    transacao.Dispose();
                    throw;
                }
            }

        }
    }
}
