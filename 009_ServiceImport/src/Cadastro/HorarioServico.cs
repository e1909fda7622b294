/*
 * Imports Horario records from a remote sync service into the local EntitiesContext, keyed by GUID
 * and tied to the given Empresa. Sincroniza accepts a list, or downloads every schedule when the
 * list is empty. It then copies each entry's name and per-day times onto a new or existing local
 * row and saves after each one. BuscaOuCriacaoPorGuid checks the local context first. On a miss it
 * fetches only the requested Horario, runs it through Sincroniza and reads it back.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Ponto;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Cadastro
{
    public class HorarioServico : BaseServico
    {
        public HorarioServico(EntitiesContext context, String caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Both constructor overloads forward the same arguments to BaseServico.
        /// </summary>
        public HorarioServico(ref EntitiesContext context, String caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }
        
        public void Sincroniza(Empresa empresa, List<Horario> retornoObjetos)
        {
            try
            {

                // An empty input list triggers a full download. A caller wanting to sync nothing
                // must not call this with an empty list.
                if (!retornoObjetos.Any())
                {
                    var retornoServicoConsumido = ObterDados("/api/SincronizaHorario/GetTodos?guid=");
                    if (retornoServicoConsumido.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Horario>>(retornoServicoConsumido.Message);
                    }
                    else
                    {
                        // This failure text is caught by the handler below and rethrown with the
                        // "Horário: " prefix.
                        throw new Exception(retornoServicoConsumido.Message);
                    }
                }

                foreach (var cadastro in retornoObjetos)
                {
                    // The GUID is looked up locally. With no match a new Horario is built, and its
                    // ID stays 0 until it is stored.
                    var guid = Guid.Parse(cadastro.GUID.ToString());
                    var objeto = _context.Horario.FirstOrDefault(x => x.GUID == guid);

                    if (objeto == null)
                    {
                        objeto = new Horario();
                    }

                    objeto.Nome = cadastro.Nome;

                    // Edicao comes from the local clock at import time, not from the remote entry.
                    // It therefore changes on every sync even when the remote data did not.
                    objeto.Edicao = DateTime.Now;
                    objeto.EmpresaID = empresa.ID;
                    objeto.Nome = cadastro.Nome;
                    // The 28 assignments below copy four times (Entrada, Intervalo, Retorno,
                    // Saida) for each of the seven prefixes Seg through Dom. Any Horario field not
                    // listed here is never imported.
                    objeto.SegEntrada = cadastro.SegEntrada;
                    objeto.SegIntervalo = cadastro.SegIntervalo;
                    objeto.SegRetorno = cadastro.SegRetorno;
                    objeto.SegSaida = cadastro.SegSaida;
                    objeto.TerEntrada = cadastro.TerEntrada;
                    objeto.TerIntervalo = cadastro.TerIntervalo;
                    objeto.TerRetorno = cadastro.TerRetorno;
                    objeto.TerSaida = cadastro.TerSaida;
                    objeto.QuaEntrada = cadastro.QuaEntrada;
                    objeto.QuaIntervalo = cadastro.QuaIntervalo;
                    objeto.QuaRetorno = cadastro.QuaRetorno;
                    objeto.QuaSaida = cadastro.QuaSaida;
                    objeto.QuiEntrada = cadastro.QuiEntrada;
                    objeto.QuiIntervalo = cadastro.QuiIntervalo;
                    objeto.QuiRetorno = cadastro.QuiRetorno;
                    objeto.QuiSaida = cadastro.QuiSaida;
                    objeto.SexEntrada = cadastro.SexEntrada;
                    objeto.SexIntervalo = cadastro.SexIntervalo;
                    objeto.SexRetorno = cadastro.SexRetorno;
                    objeto.SexSaida = cadastro.SexSaida;
                    objeto.SabEntrada = cadastro.SabEntrada;
                    objeto.SabIntervalo = cadastro.SabIntervalo;
                    objeto.SabRetorno = cadastro.SabRetorno;
                    objeto.SabSaida = cadastro.SabSaida;
                    objeto.DomEntrada = cadastro.DomEntrada;
                    objeto.DomIntervalo = cadastro.DomIntervalo;
                    objeto.DomRetorno = cadastro.DomRetorno;
                    objeto.DomSaida = cadastro.DomSaida;

                    // Only unsaved rows (ID 0) receive the remote GUID and a local-clock Inclusao
                    // and are added. Existing rows keep their first inclusion time.
                    if (objeto.ID == 0)
                    {
                        objeto.GUID = cadastro.GUID;
                        objeto.Inclusao = DateTime.Now;
                        _context.Horario.Add(objeto);
                    }

                    // Saving inside the loop means entries processed before a failing one have
                    // already been passed to Save.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // Every exception in the block is wrapped here, including download and
                // deserialization failures.
                throw new Exception("Horário: " + InnerException.Exception(e, false));
            }
        }

        public Horario BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var objeto = _context.Horario.FirstOrDefault(x => x.GUID == guid);

            if (objeto != null)
            {
                return objeto;
            }

            // The request names the sync controller and carries both the company GUID and the
            // requested schedule GUID.
            var jsonHorario = ObterPorGuid("SincronizaHorario",empresa.GUID, guid);
            var listaHorario = JsonConvert.DeserializeObject<List<Horario>>(jsonHorario);

            // An empty server reply would make Sincroniza import all schedules.
            if (!listaHorario.Any())
            {
                return null;
            }
            Sincroniza(empresa, listaHorario.ToList());

            // The row is re-queried after syncing, so the result is null if the reply did not
            // contain this GUID.
            return _context.Horario.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
