/*
 * Brings events from the sync service into the local Evento table, matching on GUID. Sincroniza
 * upserts each event, resolving its establishment through EmpresaServico and its responsible
 * person through ParticipanteServico, and saves after every event. An empty input list makes it
 * download the full list from the service first. BuscaOuCriacaoPorGuid returns the local event or,
 * if there is none, fetches that single event, runs it through Sincroniza and reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Evento;
using Enumerador.Evento;
using Models.Financeiro;
using Newtonsoft.Json;
using ServiceImport.Cadastro;
using ServiceImport.Configuracao;
using ServiceImport.Financeiro;

namespace ServiceImport.Evento
{
    public class EventoServico : BaseServico
    {
        public EventoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public EventoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<Models.Evento.Evento> retornoObjetos)
        {
            try
            {
                // An empty list means a full sync: the whole set is downloaded with ObterDados,
                // and a failed request is rethrown with the service's message.
                if (!retornoObjetos.Any())
                {
                    var getDados = ObterDados("/api/SincronizaEvento/GetTodos?guid=");

                    if (getDados.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Models.Evento.Evento>>(getDados.Message);
                    }
                    else
                    {
                        throw new Exception(getDados.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    bool isInsert = false;
                    var evento = _context.Evento.FirstOrDefault(x => x.GUID == item.GUID);

                    if (evento == null)
                    {
                        evento = new Models.Evento.Evento();
                        // Inclusao and Edicao come from the local clock, not from the service, so
                        // Edicao changes on every sync even when no field did.
                        evento.Inclusao = DateTime.Now;

                        isInsert = true;
                    }

                    evento.Edicao = DateTime.Now;
                    evento.GUID = item.GUID;
                    evento.EmpresaID = empresa.ID;
                    evento.Nome = item.Nome;
                    evento.Tipo = item.Tipo;
                    // Start and end are taken from the service's values on every sync.
                    evento.Inicio = item.Inicio;
                    evento.Fim = item.Fim;
                    evento.PessoasQuantidade = item.PessoasQuantidade;
                    evento.PessoasValor = item.PessoasValor;
                    evento.PessoasValorTotal = item.PessoasValorTotal;

                    // Situacao is copied only when the incoming state is Aberto and the local one
                    // is neither Encerrado nor Cancelado. For example, a local Encerrado event
                    // stays Encerrado when the service sends Aberto, and an incoming Encerrado or
                    // Cancelado is never copied here.
                    if (item.Situacao == (int)EventoSituacao.Aberto && evento.Situacao != (int)EventoSituacao.Encerrado && evento.Situacao != (int)EventoSituacao.Cancelado)
                    {
                        evento.Situacao = item.Situacao;
                    }

                    // An empty EstabelecimentoGUID leaves EstabelecimentoID as it is, and so does
                    // a GUID that the lookup cannot resolve. The responsible person below follows
                    // the same rule.
                    if (!string.IsNullOrEmpty(item.EstabelecimentoGUID))
                    {
                        var estabelecimentoGuid = Guid.Parse(item.EstabelecimentoGUID);

                        var servicoEmpresa = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        var estabelecimento = servicoEmpresa.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);

                        if (estabelecimento != null)
                        {
                            evento.EstabelecimentoID = estabelecimento.ID;
                        }
                    }

                    if (!string.IsNullOrEmpty(item.ResponsavelGUID))
                    {
                        var responsavelGuid = Guid.Parse(item.ResponsavelGUID);

                        var servicoParticipante = new ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                        var responsavel = servicoParticipante.BuscaOuCriacaoPorGuid(empresa, responsavelGuid);

                        if (responsavel != null)
                        {
                            evento.ResponsavelID = responsavel.ID;
                        }
                    }

                    if (isInsert)
                    {
                        _context.Evento.Add(evento);
                    }

                    // Each event is saved before the next one, so a new row already has its ID and
                    // can be found by GUID in later iterations or nested lookups.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Evento: " + Infra.Resource.InnerException.Exception(ex));
            }
        }


        /// <summary>
        /// Returns the local event with this GUID; otherwise it fetches that event from the
        /// service, syncs it and re-reads it. Returns null when the service sends no event.
        /// </summary>
        public Models.Evento.Evento BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var eventoExists = _context.Evento.FirstOrDefault(x => x.GUID == guid);

            if (eventoExists != null)
            {
                return eventoExists;
            }

            var objeto = ObterPorGuid("SincronizaEvento", empresa.GUID, guid);

            var retornoConvertido = JsonConvert.DeserializeObject<List<Models.Evento.Evento>>(objeto);

            // This check matters, because an empty list passed to Sincroniza would start a full
            // download instead of doing nothing.
            if (!retornoConvertido.Any())
                return null;
            Sincroniza(empresa, retornoConvertido.ToList());

            return _context.Evento.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
