/*
 * Synchronises distance-based delivery fee rows from the remote sync API into the local context by
 * GUID. Each row is assigned to the given company and to a local establishment that EmpresaServico
 * resolves, or creates, from the record's establishment GUID. Sincroniza upserts a supplied list
 * or, when that list is empty, the full list from GetTodos. BuscaOuCriacaoPorGuid covers a single
 * missing GUID by fetching it and passing it through Sincroniza.
 */
using Infra.Resource;
using Models;
using Models.Delivery;
using Newtonsoft.Json;
using ServiceImport.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class TaxaEntregaDistanciaServico : BaseServico
    {
        public TaxaEntregaDistanciaServico(EntitiesContext context, string caminhoServidor, string guid,
            string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public TaxaEntregaDistanciaServico(ref EntitiesContext context, string caminhoServidor, string guid,
            string token)
            : base(context, caminhoServidor, guid, token)
        { }

        public void Sincroniza(Models.dbo.Empresa empresa, List<TaxaEntregaDistancia> retornoObjetos)
        {
            try
            {
                if (retornoObjetos.Any() == false)
                {
                    GenericSimpleResult apiRetorno = ObterDados("/api/SincronizaTaxaEntregaDistancia/GetTodos?guid=");
                    if (apiRetorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<TaxaEntregaDistancia>>(apiRetorno.Message);
                    }
                    else
                    {
                        throw new Exception(apiRetorno.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    var TaxaEntregaDistancia = _context.TaxaEntregaDistancia.FirstOrDefault(x => x.GUID == guid);

                    if (TaxaEntregaDistancia == null)
                    {
                        TaxaEntregaDistancia = new TaxaEntregaDistancia();
                    }

                    // Edicao is copied from the server value as it is, while Inclusao on insert
                    // takes the local clock.
                    TaxaEntregaDistancia.Edicao = item.Edicao;
                    TaxaEntregaDistancia.EmpresaID = empresa.ID;
                    // The establishment is resolved by its GUID to the local ID, as the other
                    // services do.
                    Guid estabelecimentoGuid = Guid.Parse(item.EstabelecimentoGuid);
                    var estabelecimento = new EmpresaServico(_context, _caminhoServidor, _guid, _token).BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);
                    // If the establishment cannot be resolved, EstabelecimentoID keeps its
                    // previous value, or its default on a new row, and the sync carries on.
                    if (estabelecimento != null)
                    {
                        TaxaEntregaDistancia.EstabelecimentoID = estabelecimento.ID;
                    }
                    TaxaEntregaDistancia.Valor = item.Valor;
                    TaxaEntregaDistancia.De = item.De;
                    TaxaEntregaDistancia.Ate = item.Ate;

                    // Only unsaved rows, with ID 0, are added, and each item is saved on its own
                    // before the next one is processed.
                    if (TaxaEntregaDistancia.ID == 0)
                    {
                        TaxaEntregaDistancia.Inclusao = DateTime.Now;
                        TaxaEntregaDistancia.GUID = item.GUID;
                        _context.TaxaEntregaDistancia.Add(TaxaEntregaDistancia);
                    }
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("TaxaEntregaDistancia: " + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// The local lookup comes first. The server is asked only for a GUID missing locally, and
        /// null is returned when the server has no such row either.
        /// </summary>
        public TaxaEntregaDistancia BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var TaxaEntregaDistancia = _context.TaxaEntregaDistancia.FirstOrDefault(x => x.GUID == guid);
            if (TaxaEntregaDistancia != null)
            {
                return TaxaEntregaDistancia;
            }

            string jsonText = ObterPorGuid("SincronizaTaxaEntregaDistancia", empresa.GUID, guid);
            var objetos = JsonConvert.DeserializeObject<List<TaxaEntregaDistancia>>(jsonText);
            if (!objetos.Any())
            {
                return null;
            }
            Sincroniza(empresa, objetos.ToList());
            return _context.TaxaEntregaDistancia.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
