/*
 * Imports price tables from the sync server, mirroring each price's establishment, payment-method
 * and user links by GUID. Sincroniza upserts one price at a time: it sets the scalar fields first,
 * then trims each child collection of links the server dropped and fills in new or updated ones.
 * Each price is saved before the next one starts. Establishments are looked up only locally, while
 * payment methods go through FormaPagamentoServico on the same context, which may import them.
 * BuscaOuCriacaoPorGuid returns a local price or imports that single price, and the menu import
 * uses it to resolve prices.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using Repository;
using ServiceImport.Financeiro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class PrecoServico : BaseServico
    {
        public PrecoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public PrecoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// Atualiza o objeto pego na retaguarda no banco deste servidor
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Preco> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    var retorno = ObterDados("/api/SincronizaPreco/GetTodos?guid=");
                    if (retorno.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<Preco>>(retorno.Message);
                    else
                        throw new Exception(retorno.Message);
                }

                foreach (var item in retornoObjetos)
                {
                    // Text that is not a GUID throws and stops the import of this price and all
                    // later ones.
                    var GUID = Guid.Parse(item.GUID.ToString());

                    var objetoExiste = _context.Preco.FirstOrDefault(x => x.GUID == GUID);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Preco();
                        objetoExiste.GUID = GUID;
                    }

                    objetoExiste.Codigo = item.Codigo;
                    // Convert.ToDateTime parses with the current culture: null text gives
                    // DateTime.MinValue and text that doesn't parse throws. Edicao keeps the
                    // server's timestamp, whereas menus stamp local time.
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.Tipo = item.Tipo;
                    objetoExiste.Percentual = item.Percentual;
                    objetoExiste.Status = item.Status;

                    // Removes establishment links whose GUID the server no longer lists, walking
                    // backwards so indexes still to visit stay valid if the collection shrinks.
                    // For example, local X and Y against incoming Y and Z deletes X; the loop
                    // below updates Y and adds Z.
                    for (int i = objetoExiste.PrecoEstabelecimento.Count - 1; i >= 0; i--)
                    {
                        if (item.PrecoEstabelecimento.All(x => x.GUID != objetoExiste.PrecoEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.PrecoEstabelecimento.Remove(objetoExiste.PrecoEstabelecimento.ElementAt(i));
                        }
                    }

                    foreach (var itemPreco in item.PrecoEstabelecimento)
                    {
                        var objetoItemPreco = objetoExiste.PrecoEstabelecimento.FirstOrDefault(x => x.GUID == itemPreco.GUID);
                        if (objetoItemPreco == null)
                        {
                            // A new link takes the server GUID so later imports match it.
                            objetoItemPreco = new PrecoEstabelecimento();
                            objetoItemPreco.GUID = itemPreco.GUID;
                        }

                        // Guid.Parse throws on an empty or malformed establishment GUID. If the
                        // establishment isn't stored locally, the link keeps its previous
                        // EstabelecimentoID, and a new link is still added.
                        var EstabelecimentoGuid = Guid.Parse(itemPreco.EstabelecimentoGuid);
                        var EstabelecimentoID = _context.Estabelecimento.FirstOrDefault(f => f.GUID == EstabelecimentoGuid);
                        if (EstabelecimentoID != null)
                        {
                            objetoItemPreco.EstabelecimentoID = EstabelecimentoID.ID;
                        }

                        // ID 0 marks a link not yet stored, so only new links are attached;
                        // matched ones are already in the collection.
                        if (objetoItemPreco.ID == 0)
                        {
                            objetoExiste.PrecoEstabelecimento.Add(objetoItemPreco);
                        }
                    }

                    // Payment-method links are reconciled the same way as establishment links.
                    for (int i = objetoExiste.PrecoFormaPagamento.Count - 1; i >= 0; i--)
                    {
                        if (item.PrecoFormaPagamento.All(x => x.GUID != objetoExiste.PrecoFormaPagamento.ElementAt(i).GUID))
                        {
                            _context.PrecoFormaPagamento.Remove(objetoExiste.PrecoFormaPagamento.ElementAt(i));
                        }
                    }

                    foreach (var itemPreco in item.PrecoFormaPagamento)
                    {
                        var objetoItemPreco = objetoExiste.PrecoFormaPagamento.FirstOrDefault(x => x.GUID == itemPreco.GUID);
                        if (objetoItemPreco == null)
                        {
                            objetoItemPreco = new PrecoFormaPagamento();
                            objetoItemPreco.GUID = itemPreco.GUID;
                        }

                        // A missing payment method is imported through FormaPagamentoServico
                        // rather than skipped. A null result leaves FormaPagamentoID unchanged.
                        var FormaPagamentoGuid = Guid.Parse(itemPreco.FormaPagamentoGuid);
                        FormaPagamentoServico FormaPagamentoServico = new FormaPagamentoServico(_context, _caminhoServidor, _guid, _token);
                        var FormaPagamentoID = FormaPagamentoServico.BuscaOuCriacaoPorGuid(empresa, FormaPagamentoGuid);
                        if (FormaPagamentoID != null)
                        {
                            objetoItemPreco.FormaPagamentoID = FormaPagamentoID.ID;
                        }

                        if (objetoItemPreco.ID == 0)
                        {
                            objetoExiste.PrecoFormaPagamento.Add(objetoItemPreco);
                        }
                    }

                    for (int i = objetoExiste.PrecoUsuario.Count - 1; i >= 0; i--)
                    {
                        if (item.PrecoUsuario.All(x => x.GUID != objetoExiste.PrecoUsuario.ElementAt(i).GUID))
                        {
                            _context.PrecoUsuario.Remove(objetoExiste.PrecoUsuario.ElementAt(i));
                        }
                    }

                    foreach (var itemPreco in item.PrecoUsuario)
                    {
                        var objetoItemPreco = objetoExiste.PrecoUsuario.FirstOrDefault(x => x.GUID == itemPreco.GUID);
                        if (objetoItemPreco == null)
                        {
                            objetoItemPreco = new PrecoUsuario();
                            objetoItemPreco.GUID = itemPreco.GUID;
                        }
                        // The server's UsuarioID is copied as is, with no lookup or import.
                        objetoItemPreco.UsuarioID = itemPreco.UsuarioID;

                        if (objetoItemPreco.ID == 0)
                        {
                            objetoExiste.PrecoUsuario.Add(objetoItemPreco);
                        }
                    }

                    // Inclusao comes from the server's formatted creation date, parsed like
                    // Edicao, and is set only on a new price.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.Preco.Add(objetoExiste);
                    }

                    // Saved per price, so prices processed before a failing one stay saved.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Rethrown as a plain Exception with a "Preço: " prefix. When the menu import
                // calls this, its own catch wraps the message again under "Menu: ".
                throw new Exception("Preço: " + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Busca o objeto no servidor de sincronização caso não exista no banco local
        /// </summary>
        /// <param name="guid">Guid do objeto</param>
        /// <returns>Dados do objeto no banco de dados</returns>
        public Preco BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            // A local hit returns at once. Only a miss reaches the server, which is passed the
            // company's GUID and the price GUID.
            var retorno = _context.Preco.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
                return retorno;
            var objeto = JsonConvert.DeserializeObject<List<Preco>>(ObterPorGuid("SincronizaPreco", empresa.GUID, guid));
            // An empty server reply would make Sincroniza fall back to a full import.
            if (!objeto.Any())
                return null;
            Sincroniza(empresa, objeto.ToList());
            // Re-reads by GUID after the import; null if the imported record carried a different
            // GUID.
            return _context.Preco.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
