/*
 * Imports return/exchange reasons from the remote sync API, including their optional destination
 * and their per-establishment child rows. Sincroniza matches each reason by GUID, copies its
 * fields, and resolves the destination establishment and sector through EmpresaServico and
 * SetorServico on the same context. It then makes the child collection match the incoming list,
 * adds new reasons to the context, and saves after each reason. An empty list first loads every
 * remote reason. BuscaOuCriacaoPorGuid returns a local row, or imports the single remote record
 * and reads it back.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class TrocaDevolucaoMotivoServico : BaseServico
    {
        public TrocaDevolucaoMotivoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public TrocaDevolucaoMotivoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public void Sincroniza(Models.dbo.Empresa empresa, List<TrocaDevolucaoMotivo> retornoObjetos)
        {
            try
            {
                // An empty list requests the full remote set; a failed request throws with the API
                // message.
                if (!retornoObjetos.Any())
                {
                    //sincroniza todos
                    GenericSimpleResult retorno = ObterDados("/api/SincronizaTrocaDevolucaoMotivo/GetTodos?guid=");
                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<TrocaDevolucaoMotivo>>(retorno.Message);
                    }
                    else
                    {
                        throw new Exception(retorno.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    bool novoObjeto = false;

                    // Matching uses item.GUID directly, without the Guid.Parse round trip the
                    // other imports use.
                    var objetoExiste = _context.TrocaDevolucaoMotivo.FirstOrDefault(x => x.GUID == item.GUID);

                    // novoObjeto records that the entity must be added to the set after its
                    // children are attached. Inclusao here is the local clock, not a date from the
                    // source.
                    if (objetoExiste == null)
                    {
                        objetoExiste = new TrocaDevolucaoMotivo();
                        novoObjeto = true;
                        objetoExiste.Inclusao = DateTime.Now;
                    }

                    // GUID is written on every pass; for an existing row it is the same value it
                    // was found by.
                    objetoExiste.GUID = item.GUID;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.Status = item.Status;
                    // Edicao is stamped with the local time of the import, not taken from the
                    // source record.
                    objetoExiste.Edicao = DateTime.Now;
                    objetoExiste.Destino = item.Destino;
                    // When the reason has a destination, each destination ID is set only if its
                    // GUID is present and resolves. A blank or unresolved GUID leaves any earlier
                    // ID in place.
                    if (item.Destino)
                    {
                        if (!string.IsNullOrEmpty(item.DestinoEstabelecimentoGuid))
                        {
                            Guid guid = Guid.Parse(item.DestinoEstabelecimentoGuid);
                            Configuracao.EmpresaServico empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);
                            // This may import the establishment from the API and save it before
                            // the reason itself is saved.
                            Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, guid);
                            if (estabelecimento != null)
                            {
                                objetoExiste.DestinoEstabelecimentoID = estabelecimento.ID;
                            }
                        }
                        if (!string.IsNullOrEmpty(item.DestinoSetorGuid))
                        {
                            Guid guid = Guid.Parse(item.DestinoSetorGuid);
                            Estoque.SetorServico setorServico = new Estoque.SetorServico(_context, _caminhoServidor, _guid, _token);
                            // The sector is resolved the same way, through SetorServico on the
                            // shared context.
                            Models.Estoque.Setor setor = setorServico.BuscaOuCriacaoPorGuid(empresa, guid);
                            if (setor != null)
                            {
                                objetoExiste.DestinoSetorID = setor.ID;
                            }
                        }
                    }
                    else
                    {
                        // Without a destination, both links are cleared so that an earlier
                        // destination does not linger.
                        objetoExiste.DestinoEstabelecimentoID = null;
                        objetoExiste.DestinoSetorID = null;
                    }

                    // Deletes local child rows that are no longer in the incoming list. The loop
                    // walks from the last index down, so removals do not shift the positions still
                    // to be visited. Example: local A, B, C against incoming B, C, D removes A; B
                    // and C are updated below, and D is added.
                    for (int i = objetoExiste.TrocaDevolucaoMotivoEstabelecimento.Count - 1; i >= 0; i--)
                    {
                        // All() is true when no incoming child has this GUID, including when the
                        // incoming list is empty. In that case every local child is removed.
                        if (item.TrocaDevolucaoMotivoEstabelecimento.All(x => x.GUID != objetoExiste.TrocaDevolucaoMotivoEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.TrocaDevolucaoMotivoEstabelecimento.Remove(objetoExiste.TrocaDevolucaoMotivoEstabelecimento.ElementAt(i));
                        }
                    }

                    foreach (var objetoEstabelecimento in item.TrocaDevolucaoMotivoEstabelecimento)
                    {
                        // Each incoming child is matched to a local child by GUID, and a new child
                        // is created when none matches.
                        TrocaDevolucaoMotivoEstabelecimento estabelecimento = objetoExiste.TrocaDevolucaoMotivoEstabelecimento.FirstOrDefault(x => x.GUID == objetoEstabelecimento.GUID);
                        if (estabelecimento == null)
                        {
                            estabelecimento = new TrocaDevolucaoMotivoEstabelecimento();
                        }
                        estabelecimento.GUID = objetoEstabelecimento.GUID;

                        // Unlike the destination GUIDs, this value is parsed without a blank
                        // check. Null or malformed text throws, and that exception fails the whole
                        // import through the catch.
                        Guid estabelecimentoGuid = Guid.Parse(objetoEstabelecimento.EstabelecimentoGuid);
                        Configuracao.EmpresaServico empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        Estabelecimento e = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);
                        // An establishment that cannot be resolved leaves EstabelecimentoID
                        // unchanged.
                        if (e != null)
                        {
                            estabelecimento.EstabelecimentoID = e.ID;
                        }

                        // Only a newly created child has ID 0, so only new children are appended;
                        // matched ones are already in the collection.
                        if (estabelecimento.ID == 0)
                        {
                            objetoExiste.TrocaDevolucaoMotivoEstabelecimento.Add(estabelecimento);
                        }
                    }

                    // The parent is added only after its children are attached, so the whole graph
                    // goes in with one Add.
                    if (novoObjeto)
                    {
                        _context.TrocaDevolucaoMotivo.Add(objetoExiste);
                    }
                    // Saving per reason means that reasons processed before a failure stay stored.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // Every inner error is rethrown with the "Motivo de Troca/Devolução:" label in
                // front.
                throw new Exception("Motivo de Troca/Devolução:" + InnerException.Exception(e));
            }
        }

        public Models.Movimentacao.TrocaDevolucaoMotivo BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            Models.Movimentacao.TrocaDevolucaoMotivo retorno = _context.TrocaDevolucaoMotivo.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
            {
                return retorno;
            }
            var response = JsonConvert.DeserializeObject<List<TrocaDevolucaoMotivo>>(ObterPorGuid("SincronizaTrocaDevolucaoMotivo", empresa.GUID, guid));
            // An empty response returns null, so Sincroniza never receives the empty list that
            // would mean "import everything".
            if (!response.Any())
            {
                return null;
            }
            Sincroniza(empresa, response.ToList());

            // The row is queried again to return the entity tracked by the context, with its
            // children.
            return _context.TrocaDevolucaoMotivo.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
