/*
 * Brings messaging configuration records from the remote sync API into the local context, updating
 * those whose GUID already exists and inserting the rest. Sincroniza processes a given list or, if
 * it is empty, the full list from the server, and saves each record after copying its fields and
 * company. Unlike the printer and POS imports, the establishment link is optional here. It is
 * cleared whenever the record's establishment GUID is missing or cannot be resolved.
 * BuscaOuCriacaoPorGuid returns a local match or imports the single record on demand.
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
    public class MensageriaServico : BaseServico
    {
        public MensageriaServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public MensageriaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<Mensageria> retornoObjetos)
        {


            try
            {
                if (!retornoObjetos.Any())
                {
                    var result = ObterDados($"/api/SincronizaMensageria/GetTodos?guid=");

                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Mensageria>>(result.Message);

                    }
                    else
                    {
                        // Any failure from the server aborts the sync; the catch wraps it with the
                        // "Mensageria" prefix.
                        throw new Exception(result.Message);
                    }
                }

                foreach (var retorno in retornoObjetos)
                {

                    var guid = Guid.Parse(retorno.GUID.ToString());

                    var objeto = _context.Mensageria.FirstOrDefault(x => x.GUID == guid);

                    if (objeto == null)
                        objeto = new Mensageria();

                    objeto.Edicao = Convert.ToDateTime(retorno.EdicaoFormatado);
                    objeto.EmpresaID = empresa.ID;
                    objeto.Integrador = retorno.Integrador;
                    objeto.Modelo = retorno.Modelo;
                    objeto.Token = retorno.Token;
                    objeto.Url = retorno.Url;
                    objeto.Tipo = retorno.Tipo;

                    // A null or empty establishment GUID skips the lookup. Both that branch and a
                    // failed lookup set EstabelecimentoID to null, so a re-sync removes a stale
                    // link.
                    if (!string.IsNullOrEmpty(retorno.EstabelecimentoGuid))
                    {
                        var estabelacimentoGUid = Guid.Parse(retorno.EstabelecimentoGuid);
                        var objEmpresa = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        var objEstabelecimento = objEmpresa.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelacimentoGUid);

                        if (objEstabelecimento != null)
                        {
                            objeto.EstabelecimentoID = objEstabelecimento.ID;
                        }
                        else {
                            objeto.EstabelecimentoID = null;
                        }
                    }
                    else {
                        objeto.EstabelecimentoID = null;
                    }

                    // ID 0 means the entity is new: Inclusao and GUID are filled only here, so
                    // updates keep the original creation date.
                    if (objeto.ID == 0)
                    {
                        objeto.Inclusao = Convert.ToDateTime(retorno.InclusaoFormatado);
                        objeto.GUID = retorno.GUID;
                        _context.Mensageria.Add(objeto);
                    }

                    // Saving per record means a failure partway through leaves the earlier records
                    // stored.
                    _context.Save();

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Mensageria: " + InnerException.Exception(ex, false));
            }
        }

        public Mensageria BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var retorno = _context.Mensageria.FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            var retornoObjetos = JsonConvert.DeserializeObject<List<Mensageria>>(ObterPorGuid("SincronizaMensageria", empresa.GUID, guid));

            // An empty server list returns null and leaves the context untouched.
            if (!retornoObjetos.Any())
            {
                return null;
            }
            Sincroniza(empresa, retornoObjetos.ToList());


            return _context.Mensageria.FirstOrDefault(x => x.GUID == guid);
        
        }
    }
}
