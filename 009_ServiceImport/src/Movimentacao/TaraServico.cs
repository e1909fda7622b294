/*
 * Imports tare (Tara) records from the remote sync API into the local context, matched by GUID.
 * Sincroniza inserts or updates each record's name, weight and dates, and downloads the full
 * remote list first when it receives an empty list. BuscaOuCriacaoPorGuid checks the database
 * first. If the record is missing, it fetches the single record, runs it through Sincroniza and
 * queries the stored row again.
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
    public class TaraServico : BaseServico
    {
        public TaraServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public TaraServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public void Sincroniza(Models.dbo.Empresa empresa, List<Tara> retornoObjetos)
        {
            try
            {
                // With no records supplied, all remote tares are downloaded; a failed response is
                // thrown as an exception.
                if (!retornoObjetos.Any())
                {
                    //sincroniza todos
                    GenericSimpleResult retorno = ObterDados("/api/SincronizaTara/GetTodos?guid=");
                    if (retorno.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Tara>>(retorno.Message);
                    }
                    else
                    {
                        throw new Exception(retorno.Message);
                    }
                }

                foreach (Tara item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID.ToString());
                    // An existing tare with this GUID is updated. Otherwise a new one is created
                    // with ID 0.
                    Tara objetoExiste = _context.Tara.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Tara();
                    }
                    // Unlike the other imports here, no Codigo is copied; Peso is copied instead.
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.Peso = item.Peso;

                    // ID 0 marks the entity created above. Inclusao and GUID are taken from the
                    // source only at that point, so later syncs keep the original values.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.Tara.Add(objetoExiste);
                    }
                    // Each tare is committed as it is processed, so records before a failing one
                    // stay saved.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // Errors from parsing, lookup or saving all surface with the "Tara: " prefix.
                throw new Exception("Tara: " + InnerException.Exception(e));
            }
        }

        public Models.Movimentacao.Tara BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            Models.Movimentacao.Tara retorno = _context.Tara.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
            {
                return retorno;
            }
            var response = JsonConvert.DeserializeObject<List<Tara>>(ObterPorGuid("SincronizaTara", empresa.GUID, guid));
            // Returning null on an empty response keeps Sincroniza from reading the empty list as
            // a request for every tare.
            if (!response.Any())
            {
                return null;
            }
            Sincroniza(empresa, response.ToList());

            // The stored entity is returned, so the caller sees the ID that the context assigned.
            return _context.Tara.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
