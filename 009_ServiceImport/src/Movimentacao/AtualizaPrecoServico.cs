/*
 * Applies price-update batches received from the server to the local database. Each batch header
 * is upserted by GUID and saved first, so its ID exists before its item lines are written. For
 * each line, the local product is found by GUID within the company. Its ItemPreco row for the
 * batch's price table is created or edited through ItemPrecoRepository, and a new
 * ItemPrecoHistorico row records the previous price and profit. The header's local item lines are
 * then matched to the incoming lines by GUID: missing ones are removed and the others are
 * upserted.
 */
using Infra.Resource;
using Repository.Movimentacao;
using System;
using System.Linq;
using Models;
using Models.Movimentacao;

namespace ServiceImport.Movimentacao
{
    public class AtualizaPrecoServico : BaseServico
    {
        public AtualizaPrecoServico(EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public AtualizaPrecoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        { }

        /// <summary>
        /// Unlike the other sync services, this one never fetches from the server when the list is
        /// empty. An empty list simply does nothing.
        /// </summary>
        public void Sincroniza(Models.dbo.Empresa empresa, System.Collections.Generic.List<AtualizaPreco> retornoObjetos)
        {
            try
            {
                var itemPrecoRepository = new ItemPrecoRepository(_context);
                foreach (var item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    var objetoExiste = _context.AtualizaPreco.FirstOrDefault(x => x.GUID == guid);

                    // A new header takes the server's GUID and creation text, so later syncs of
                    // the same batch find it by GUID.
                    if (objetoExiste == null)
                    {
                        objetoExiste = new AtualizaPreco();
                        objetoExiste.GUID = guid;
                        objetoExiste.InclusaoFormatado = item.InclusaoFormatado;
                    }

                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.NomeArquivo = item.NomeArquivo;
                    objetoExiste.Observacoes = item.Observacoes;
                    objetoExiste.PrecoID = item.PrecoID;

                    // Only a new header is added (Add on a tracked row would insert it again); the
                    // Save right after gives it its ID, which the item lines below need as
                    // AtualizaPrecoID.
                    if (objetoExiste.ID == 0)
                        _context.AtualizaPreco.Add(objetoExiste);
                    _context.Save();

                    // Removes local item lines whose GUID no longer appears in the incoming batch.
                    // The loop runs backwards so that removing an element does not shift the
                    // indices still to be visited.
                    for (int i = objetoExiste.AtualizaPrecoItem.Count - 1; i >= 0; i--)
                    {
                        if (item.AtualizaPrecoItem.All(x => x.GUID != objetoExiste.AtualizaPrecoItem.ElementAt(i).GUID))
                        {
                            _context.AtualizaPrecoItem.Remove(objetoExiste.AtualizaPrecoItem.ElementAt(i));
                        }
                    }

                    foreach (var atPrecoItem in item.AtualizaPrecoItem)
                    {
                        Guid guidProduto = Guid.Parse(atPrecoItem.ItemGuid.ToString());

                        var produto = _context.Item.FirstOrDefault(p => p.EmpresaID == empresa.ID &&
                            p.GUID == guidProduto);

                        // Lines whose product GUID has no local match in this company are skipped
                        // without error.
                        if (produto != null)
                        {
                            // One ItemPreco row exists per product and price table. Its absence
                            // means a new row is created below.
                            var itemPreco = _context.ItemPreco.FirstOrDefault(x => x.ItemID == produto.ID && x.PrecoID == item.PrecoID);
                            if (itemPreco == null)
                            {
                                itemPreco = new ItemPreco();
                            }
                            // A line whose price already equals the stored one is skipped
                            // entirely. No ItemPreco edit, no history row and no AtualizaPrecoItem
                            // is written for it.
                            if (itemPreco.Preco != atPrecoItem.Preco)
                            {

                                itemPreco.Preco = atPrecoItem.Preco;
                                itemPreco.PrecoMinimo = atPrecoItem.Preco;
                                itemPreco.PrecoID = item.PrecoID;
                                if (itemPreco.ID == 0)
                                {
                                    itemPreco.ItemID = produto.ID;
                                    itemPreco.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                                    itemPreco.GUID = atPrecoItem.GUID;
                                    // The first user found in the context is passed as the acting
                                    // user to both Novo and Editar.
                                    itemPrecoRepository.Novo(itemPreco, _context.Users.FirstOrDefault());
                                }
                                else
                                {
                                    // Formatting to a short date and parsing it back drops the
                                    // time part. A call at 14:30 stores midnight of the same day.
                                    itemPreco.Edicao = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                                    itemPrecoRepository.Editar(itemPreco, _context.Users.FirstOrDefault());
                                }
                                _context.Save();

                                // The latest history row is looked up by the local product found
                                // by GUID, not by the server's ItemID.
                                var precoHistoricoAnterior = _context.ItemPrecoHistorico.OrderByDescending(x => x.ID).FirstOrDefault(x => x.ItemID == produto.ID && x.PrecoID == item.PrecoID);
                                // A history row is added on every price change. The minimum price
                                // is set to the new price as well, matching the ItemPreco row
                                // above.
                                var precoHistorico = new ItemPrecoHistorico
                                {
                                    ItemID = produto.ID,
                                    Preco = atPrecoItem.Preco,
                                    PrecoMinimo = atPrecoItem.Preco,
                                    PrecoID = item.PrecoID
                                };

                                if (precoHistoricoAnterior != null)
                                {
                                    // The previous price and profit are that row's current ones.
                                    precoHistorico.PrecoAnterior = precoHistoricoAnterior.Preco;
                                    precoHistorico.LucroAnterior = precoHistoricoAnterior.Lucro;
                                }

                                precoHistorico.Inclusao = Convert.ToDateTime(DateTime.Now);
                                precoHistorico.Edicao = Convert.ToDateTime(DateTime.Now);
                                _context.ItemPrecoHistorico.Add(precoHistorico);

                                // The batch line is looked up among the header's own lines by the
                                // incoming GUID, so a re-sent batch updates its lines instead of
                                // duplicating them.
                                var atualizaPrecoItem = objetoExiste.AtualizaPrecoItem
                                    .FirstOrDefault(x => x.GUID == atPrecoItem.GUID);
                                if (atualizaPrecoItem == null)
                                {
                                    atualizaPrecoItem = new AtualizaPrecoItem();
                                }

                                atualizaPrecoItem.Codigo = atPrecoItem.Codigo;
                                atualizaPrecoItem.ItemID = produto.ID;
                                atualizaPrecoItem.Preco = atPrecoItem.Preco;
                                atualizaPrecoItem.PrecoMinimo = atPrecoItem.PrecoMinimo;
                                // This uses the header ID produced by the Save that runs before
                                // the line loop.
                                atualizaPrecoItem.AtualizaPrecoID = objetoExiste.ID;
                                atualizaPrecoItem.Situacao = atPrecoItem.Situacao;
                                atualizaPrecoItem.Linha = atPrecoItem.Linha;
                                atualizaPrecoItem.Observacoes = atPrecoItem.Observacoes;
                                if (atualizaPrecoItem.ID == 0)
                                {
                                    atualizaPrecoItem.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                                    atualizaPrecoItem.GUID = atPrecoItem.GUID;
                                    _context.AtualizaPrecoItem.Add(atualizaPrecoItem);
                                }
                                _context.Save();
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Preço: " + InnerException.Exception(ex, false));
            }
        }
    }
}
