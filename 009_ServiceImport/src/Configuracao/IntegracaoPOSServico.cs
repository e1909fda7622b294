/*
 * Imports POS integration records from the remote sync API into the local context, keyed by GUID
 * so a known record is updated and an unknown one inserted. Sincroniza works on a supplied list,
 * or fetches every record when that list is empty. It copies each field, attaches the current
 * company and an establishment looked up or created by EmpresaServico, and saves record by record.
 * BuscaOuCriacaoPorGuid resolves a single GUID locally and falls back to importing it from the
 * server.
 */
using Infra.Resource;
using Models;
using Models.Configuracao;
using Models.dbo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using ViewModels;
namespace ServiceImport.Configuracao
{
    public class IntegracaoPOSServico : BaseServico
    {
        public IntegracaoPOSServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public IntegracaoPOSServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<IntegracaoPOS> retornoObjetos)
        {


            try
            {
                if (!retornoObjetos.Any())
                {
                    var result = ObterDados($"/api/SincronizaIntegracaoPOS/GetTodos?guid=");

                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<IntegracaoPOS>>(result.Message);
                       
                    }
                    else
                    {
                        // A failed download throws before anything is changed; the outer catch
                        // adds the "Integração POS" prefix.
                        throw new Exception(result.Message);
                    }
                }

                foreach (var retorno in retornoObjetos)
                {

                    // The incoming GUID is turned into a Guid value so the query can compare it
                    // against the stored column.
                    var guid = Guid.Parse(retorno.GUID.ToString());

                    var objeto = _context.IntegracaoPOS.FirstOrDefault(x => x.GUID == guid);

                    if (objeto == null)
                        objeto = new IntegracaoPOS();
                     
                    objeto.Codigo = retorno.Codigo;
                    objeto.Edicao = Convert.ToDateTime(retorno.EdicaoFormatado);
                    objeto.EmpresaID = empresa.ID;
                    objeto.Nome = retorno.Nome;
                    objeto.Ativo = retorno.Ativo;
                    objeto.Codigo = retorno.Codigo;
                    objeto.NumeroReferenciaPOS = retorno.NumeroReferenciaPOS;
                    objeto.NumeroSerialPOS = retorno.NumeroSerialPOS;
                    objeto.Tipo = retorno.Tipo;

                    // Guid.Parse throws on a malformed establishment GUID, which ends the loop;
                    // records saved in earlier iterations are kept.
                    var estabelacimentoGUid = Guid.Parse(retorno.EstabelecimentoGUID);
                    // The helper gets this same context and the same credentials, so any
                    // establishment it creates goes through the same context.
                    var objEmpresa = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    var objEstabelecimento = objEmpresa.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelacimentoGUid);

                    if (objEstabelecimento != null)
                    {
                        objeto.EstabelecimentoID = objEstabelecimento.ID;
                    }

                    // Only new entities, whose ID is still 0, receive Inclusao and GUID and are
                    // added to the set.
                    if (objeto.ID == 0)
                    {
                        objeto.Inclusao = Convert.ToDateTime(retorno.InclusaoFormatado);
                        objeto.GUID = retorno.GUID;
                        _context.IntegracaoPOS.Add(objeto);
                    }

                    _context.Save();

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Integração POS: " + InnerException.Exception(ex, false));
            }
        }

        public IntegracaoPOS BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var retorno = _context.IntegracaoPOS.FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            var retornoObjetos = JsonConvert.DeserializeObject<List<IntegracaoPOS>>(ObterPorGuid("SincronizaIntegracaoPOS", empresa.GUID, guid));

            // An empty server answer yields null without calling Sincroniza.
            if (!retornoObjetos.Any())
            {
                return null;
            }
            // Passing a non-empty list keeps Sincroniza from downloading everything; the record is
            // then re-read by GUID.
            Sincroniza(empresa, retornoObjetos.ToList());


            return _context.IntegracaoPOS.FirstOrDefault(x => x.GUID == guid);

        }
    }
}
