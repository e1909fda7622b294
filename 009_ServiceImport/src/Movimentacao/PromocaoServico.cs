/*
 * Pulls promotion records from a remote sync API, or takes a list it is given, and upserts them
 * into the local database by GUID. For each promotion it copies the scalar fields, weekday time
 * windows and price link, then reconciles the establishment, item and modality child collections.
 * Sincroniza does the work. BuscaOuCriacaoPorGuid looks a promotion up locally and, on a miss,
 * fetches that one record, runs it through Sincroniza and reads it back. Related prices,
 * establishments and products are resolved through PrecoServico, EmpresaServico and
 * ProdutoServico, which are built with this service's context, server path, guid and token.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using ServiceImport.Configuracao;
using System;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class PromocaoServico : BaseServico
    {
        public PromocaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Takes the context by ref, but nothing here reassigns it, and it is forwarded to the base
        /// exactly as in the other constructor.
        /// </summary>
        public PromocaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Records are matched on GUID and either updated in place or inserted. The context is
        /// saved after each promotion. Any exception is rethrown with a "Promoção: " prefix.
        /// </summary>
        public void Sincroniza(Empresa empresa, System.Collections.Generic.List<Promocao> retornoObjetos)
        {
            try
            {
                // An empty list means "sync everything" and triggers the full download. The list
                // must not be null, because Any on null throws.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult retorno = ObterDados("/api/SincronizaPromocao/GetTodos?guid=");

                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<System.Collections.Generic.List<Promocao>>(retorno.Message);
                    }
                    else
                    {
                        // A failed fetch becomes an exception, which the outer catch wraps again
                        // with the prefix.
                        throw new Exception(retorno.Message);
                    }
                }

                foreach (Promocao promocao in retornoObjetos)
                {
                    // Turns the incoming GUID into a Guid value for the query. Guid.Parse throws
                    // on a malformed value, which aborts the whole run.
                    var guidComparar = Guid.Parse(promocao.GUID.ToString());
                    var objetoExiste = _context.Promocao.FirstOrDefault(x => x.GUID == guidComparar);

                    if (objetoExiste == null)
                    {
                        // A new promotion is only attached to the context at the end of the loop
                        // body, once all its children have been built.
                        objetoExiste = new Promocao();
                    }

                    // Convert.ToDateTime parses the formatted string with the current culture. An
                    // unparseable string throws, while a null string yields DateTime.MinValue.
                    objetoExiste.Edicao = Convert.ToDateTime(promocao.EdicaoFormatado);

                    objetoExiste.Ativo = promocao.Ativo;

                    objetoExiste.Nome = promocao.Nome;
                    objetoExiste.Tipo = promocao.Tipo;
                    objetoExiste.Inicio = Convert.ToDateTime(promocao.InicioFormatado);
                    objetoExiste.Fim = Convert.ToDateTime(promocao.FimFormatado);
                    // The company always comes from the caller's empresa, never from the incoming
                    // record.
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Status = promocao.Status;

                    // Each weekday flag gates its window. When the flag is set, both strings are
                    // parsed with TimeSpan.Parse, so "08:30" becomes 8h30m. When it is clear, both
                    // are nulled so a window from an earlier sync does not linger. A flagged day
                    // with missing times throws.
                    objetoExiste.Domingo = promocao.Domingo;
                    if (objetoExiste.Domingo)
                    {
                        objetoExiste.DomingoInicio = TimeSpan.Parse(promocao.DomingoInicioFormatado);
                        objetoExiste.DomingoFim = TimeSpan.Parse(promocao.DomingoFimFormatado);
                    }
                    else
                    {
                        objetoExiste.DomingoInicio = null;
                        objetoExiste.DomingoFim = null;
                    }

                    objetoExiste.SegundaFeira = promocao.SegundaFeira;
                    if (objetoExiste.SegundaFeira)
                    {
                        objetoExiste.SegundaFeiraInicio = TimeSpan.Parse(promocao.SegundaFeiraInicioFormatado);
                        objetoExiste.SegundaFeiraFim = TimeSpan.Parse(promocao.SegundaFeiraFimFormatado);
                    }
                    else
                    {
                        objetoExiste.SegundaFeiraInicio = null;
                        objetoExiste.SegundaFeiraFim = null;
                    }

                    objetoExiste.TercaFeira = promocao.TercaFeira;
                    if (objetoExiste.TercaFeira)
                    {
                        objetoExiste.TercaFeiraInicio = TimeSpan.Parse(promocao.TercaFeiraInicioFormatado);
                        objetoExiste.TercaFeiraFim = TimeSpan.Parse(promocao.TercaFeiraFimFormatado);
                    }
                    else
                    {
                        objetoExiste.TercaFeiraInicio = null;
                        objetoExiste.TercaFeiraFim = null;
                    }

                    objetoExiste.QuartaFeira = promocao.QuartaFeira;
                    if (objetoExiste.QuartaFeira)
                    {
                        objetoExiste.QuartaFeiraInicio = TimeSpan.Parse(promocao.QuartaFeiraInicioFormatado);
                        objetoExiste.QuartaFeiraFim = TimeSpan.Parse(promocao.QuartaFeiraFimFormatado);
                    }
                    else
                    {
                        objetoExiste.QuartaFeiraInicio = null;
                        objetoExiste.QuartaFeiraFim = null;
                    }

                    objetoExiste.QuintaFeira = promocao.QuintaFeira;
                    if (objetoExiste.QuintaFeira)
                    {
                        objetoExiste.QuintaFeiraInicio = TimeSpan.Parse(promocao.QuintaFeiraInicioFormatado);
                        objetoExiste.QuintaFeiraFim = TimeSpan.Parse(promocao.QuintaFeiraFimFormatado);
                    }
                    else
                    {
                        objetoExiste.QuintaFeiraInicio = null;
                        objetoExiste.QuintaFeiraFim = null;
                    }

                    objetoExiste.SextaFeira = promocao.SextaFeira;
                    if (objetoExiste.SextaFeira)
                    {
                        objetoExiste.SextaFeiraInicio = TimeSpan.Parse(promocao.SextaFeiraInicioFormatado);
                        objetoExiste.SextaFeiraFim = TimeSpan.Parse(promocao.SextaFeiraFimFormatado);
                    }
                    else
                    {
                        objetoExiste.SextaFeiraInicio = null;
                        objetoExiste.SextaFeiraFim = null;
                    }

                    objetoExiste.Sabado = promocao.Sabado;
                    if (objetoExiste.Sabado)
                    {
                        objetoExiste.SabadoInicio = TimeSpan.Parse(promocao.SabadoInicioFormatado);
                        objetoExiste.SabadoFim = TimeSpan.Parse(promocao.SabadoFimFormatado);
                    }
                    else
                    {
                        objetoExiste.SabadoInicio = null;
                        objetoExiste.SabadoFim = null;
                    }

                    // PrecoGuid must be a valid GUID string. If the lookup returns null, PrecoID
                    // keeps its previous value, or the default for a new promotion.
                    var buscaObjeto = Guid.Parse(promocao.PrecoGuid);
                    PrecoServico precoServico = new PrecoServico(_context, _caminhoServidor, _guid, _token);
                    Preco objeto = precoServico.BuscaOuCriacaoPorGuid(empresa, buscaObjeto);
                    if (objeto != null)
                    {
                        objetoExiste.PrecoID = objeto.ID;
                    }

                    // Children whose GUID is missing from the incoming list are deleted. For
                    // example, local A, B and C with incoming B, C and D deletes A, updates B and
                    // C, and adds D below. Walking backwards keeps the remaining indexes valid if
                    // deleting an entity also drops it from the collection.
                    for (int i = objetoExiste.PromocaoEstabelecimento.Count - 1; i >= 0; i--)
                    {
                        if (promocao.PromocaoEstabelecimento.All(x => x.GUID != objetoExiste.PromocaoEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.PromocaoEstabelecimento.Remove(objetoExiste.PromocaoEstabelecimento.ElementAt(i));
                        }
                    }

                    foreach (PromocaoEstabelecimento promocaoEstabelecimento in promocao.PromocaoEstabelecimento)
                    {
                        // The match is made only within this promotion's already loaded children,
                        // by GUID.
                        var objetoFilho = objetoExiste.PromocaoEstabelecimento.FirstOrDefault(x => x.GUID == promocaoEstabelecimento.GUID);
                        if (objetoFilho == null)
                        {
                            objetoFilho = new PromocaoEstabelecimento();
                        }

                        objetoFilho.GUID = promocaoEstabelecimento.GUID;

                        var buscaObjetoFilho = Guid.Parse(promocaoEstabelecimento.EstabelecimentoGuid);
                        EmpresaServico empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        // If the establishment cannot be found or created, EstabelecimentoID is
                        // left unchanged instead of failing.
                        Estabelecimento objetoChildEstabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, buscaObjetoFilho);
                        if (objetoChildEstabelecimento != null)
                        {
                            objetoFilho.EstabelecimentoID = objetoChildEstabelecimento.ID;
                        }

                        // An ID of 0 marks a child not yet persisted. Existing children are
                        // already in the collection, so only new ones are added.
                        if (objetoFilho.ID == 0)
                        {
                            objetoExiste.PromocaoEstabelecimento.Add(objetoFilho);
                        }
                    }

                    for (int i = objetoExiste.PromocaoItem.Count - 1; i >= 0; i--)
                    {
                        if (promocao.PromocaoItem.All(x => x.GUID != objetoExiste.PromocaoItem.ElementAt(i).GUID))
                        {
                            _context.PromocaoItem.Remove(objetoExiste.PromocaoItem.ElementAt(i));
                        }
                    }

                    // Items follow the same delete-then-upsert pattern, but they also copy current
                    // price, promotional price and quantity.
                    foreach (PromocaoItem promocaoItem in promocao.PromocaoItem)
                    {
                        var objetoFilho = objetoExiste.PromocaoItem.FirstOrDefault(x => x.GUID == promocaoItem.GUID);
                        if (objetoFilho == null)
                        {
                            objetoFilho = new PromocaoItem();
                        }

                        objetoFilho.GUID = promocaoItem.GUID;
                        objetoFilho.PrecoAtual = promocaoItem.PrecoAtual;
                        objetoFilho.PrecoPromocao = promocaoItem.PrecoPromocao;
                        objetoFilho.Qtde = promocaoItem.Qtde;

                        var buscaObjetoFilho = Guid.Parse(promocaoItem.ItemGuid);
                        ProdutoServico produtoServico = new ProdutoServico(_context, _caminhoServidor, _guid, _token);
                        Item objetoChildSubItem = produtoServico.BuscaOuCriacaoPorGuid(empresa, buscaObjetoFilho);
                        // Unlike price and establishment, a missing product is fatal. Promotions
                        // saved earlier in the loop stay committed, because each one is saved on
                        // its own.
                        if (objetoChildSubItem != null)
                        {
                            objetoFilho.ItemID = objetoChildSubItem.ID;
                        }
                        else
                        {
                            throw new Exception("Promoção: Produto não existe no banco => " + promocaoItem.ItemGuid);
                        }

                        if (objetoFilho.ID == 0)
                        {
                            objetoExiste.PromocaoItem.Add(objetoFilho);
                        }
                    }

                    // Modalities are reconciled the same way but need no external lookup, only the
                    // Modalidade value.
                    for (int i = objetoExiste.PromocaoModalidade.Count - 1; i >= 0; i--)
                    {
                        if (promocao.PromocaoModalidade.All(x => x.GUID != objetoExiste.PromocaoModalidade.ElementAt(i).GUID))
                        {
                            _context.PromocaoModalidade.Remove(objetoExiste.PromocaoModalidade.ElementAt(i));
                        }
                    }

                    foreach (PromocaoModalidade promocaoModalidade in promocao.PromocaoModalidade)
                    {
                        var objetoFilho = objetoExiste.PromocaoModalidade.FirstOrDefault(x => x.GUID == promocaoModalidade.GUID);
                        if (objetoFilho == null)
                        {
                            objetoFilho = new PromocaoModalidade();
                        }

                        objetoFilho.GUID = promocaoModalidade.GUID;
                        objetoFilho.Modalidade = promocaoModalidade.Modalidade;

                        if (objetoFilho.ID == 0)
                        {
                            objetoExiste.PromocaoModalidade.Add(objetoFilho);
                        }
                    }

                    // Inclusao and GUID are set only on insert, so later syncs never overwrite the
                    // creation timestamp or identity.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(promocao.InclusaoFormatado);
                        objetoExiste.GUID = promocao.GUID;
                        _context.Promocao.Add(objetoExiste);
                    }

                    // Saving inside the loop means a failure on the nth promotion leaves the first
                    // n−1 already committed.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // The new exception does not carry ex as its inner exception, so only the message
                // text built by InnerException.Exception survives.
                throw new Exception("Promoção: " + Infra.Resource.InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Returns the promotion with the given GUID, fetching and syncing it from the remote API
        /// when it is not stored locally. Returns null if the API knows nothing about it.
        /// </summary>
        public Promocao BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var buscaObjeto = _context.Promocao.FirstOrDefault(x => x.GUID == guid);

            if (buscaObjeto != null)
            {
                return buscaObjeto;
            }

            // Asks the API for this single record under the company's GUID, so a miss does not
            // trigger a full download.
            var _listaParse = ObterPorGuid("SincronizaPromocao", empresa.GUID, guid);
            var retornoObjeto = JsonConvert.DeserializeObject<System.Collections.Generic.List<Promocao>>(_listaParse);
            // The empty check here matters. Passing an empty list to Sincroniza would make it
            // download every promotion.
            if (!retornoObjeto.Any())
            {
                return null;
            }
            Sincroniza(empresa, retornoObjeto.ToList());
            // Re-reads the promotion from the context after Sincroniza has saved it, so the caller
            // receives the tracked entity with its assigned ID.
            return _context.Promocao.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
