/*
 * Saves price-update headers with their item lines and shapes them for JSON. Salvar passes a new
 * header to Novo. For an existing header it copies the header fields onto the stored record and
 * reconciles the items: stored items missing from the input are removed, matching IDs are updated
 * and zero IDs are added. All of this runs in one transaction that is committed only when no step
 * throws. GetJson keeps only the items whose Situacao is 1.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;

namespace Repository.Movimentacao
{
    public class AtualizaPrecoRepository : GenericRepository<AtualizaPreco>
    {
        public AtualizaPrecoRepository(EntitiesContext context)
            : base(context)
        {
        }


        public void Salvar(AtualizaPreco atualizapreco, Usuario usuario)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    if (atualizapreco.ID == 0)
                    {
                        Novo(atualizapreco, usuario);
                    }
                    else
                    {
                        var entity = ObterPorId(atualizapreco.ID);
                        entity.EmpresaID = atualizapreco.EmpresaID;
                        entity.NomeArquivo = atualizapreco.NomeArquivo;
                        entity.PrecoID = atualizapreco.PrecoID;
                        entity.Situacao = atualizapreco.Situacao;
                        entity.Observacoes = atualizapreco.Observacoes;

                        // Walks the stored items backwards so removing one does not shift the
                        // index of those still to be checked. For example, with stored IDs 5, 6
                        // and 7 and incoming IDs 5 and 7, only 6 is removed.
                        for (int i = entity.AtualizaPrecoItem.Count - 1; i >= 0; i--)
                            if (atualizapreco.AtualizaPrecoItem.All(x => x.ID != entity.AtualizaPrecoItem.ElementAt(i).ID))
                                context.AtualizaPrecoItem.Remove(entity.AtualizaPrecoItem.ElementAt(i));

                        foreach (var item in atualizapreco.AtualizaPrecoItem)
                        {
                            // Se o ID do model for 0, instancie uma nova instância da Model AtualizaPrecoItem. Caso contrário busque na coleção para edição.
                            AtualizaPrecoItem eu = item.ID == 0 ? new AtualizaPrecoItem() : entity.AtualizaPrecoItem.FirstOrDefault(x => x.ID == item.ID);
                            
                            // An incoming nonzero ID that matches no stored item yields null here,
                            // and that line is skipped rather than added.
                            if (eu != null)
                            {
                                eu.AtualizaPrecoID = entity.ID;
                                eu.Codigo = item.Codigo;
                                eu.ItemID = item.ItemID;
                                eu.Preco = item.Preco;
                                eu.PrecoMinimo = item.PrecoMinimo;
                                eu.Situacao = item.Situacao;
                                eu.Observacoes = item.Observacoes;
                                eu.Edicao = Convert.ToDateTime(DateTime.Now);
                                // Inclusao is set only for new lines, so edited lines keep their
                                // creation time while Edicao is refreshed on every save.
                                if (item.ID == 0)
                                {
                                    eu.Inclusao = Convert.ToDateTime(DateTime.Now);
                                    entity.AtualizaPrecoItem.Add(eu);
                                }
                            }
                        }
                        context.SaveChanges(usuario);
                    }
                    transacao.Commit();
                }

                catch (Exception ex)
                {

                    // The exception is replaced by a new one carrying the text built by
                    // InnerException.Exception, so callers see that message rather than the
                    // original exception type.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transacao.Dispose();
                }
            }
        }

        /// <summary>
        /// Items whose Situacao is not 1 are left out of AtualizaPrecoItens, and each kept item
        /// also reads the GUID of its related Item.
        /// </summary>
        public object GetJson(List<AtualizaPreco> objetos)
        {
            return objetos.Select(i => new
            {
                ID = i.ID,
                GUID = i.GUID.ToString(),
                Inclusao = i.InclusaoFormatado,
                Edicao = i.EdicaoFormatado,
                i.EmpresaID,
                i.NomeArquivo,
                i.PrecoID,
                i.Situacao,
                i.Observacoes,
                AtualizaPrecoItens = i.AtualizaPrecoItem.Where(p => p.Situacao == 1).Select(x => new
                {
                    x.ID,
                    x.GUID,
                    ItemID = x.ItemID,
                    ItemGUID = x.Item.GUID,
                    x.Preco,
                    x.PrecoMinimo,
                    x.Codigo,
                    x.AtualizaPrecoID,
                    x.Linha,
                    x.Observacoes
                })
            });
        }
    }
}
