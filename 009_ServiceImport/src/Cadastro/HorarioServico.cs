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

        public HorarioServico(ref EntitiesContext context, String caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }
        
        /// <summary>
        /// Upserts each work schedule by GUID for the given company. An empty list means the whole
        /// list is fetched from the service.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Horario> retornoObjetos)
        {
            try
            {

                if (!retornoObjetos.Any())
                {
                    var retornoServicoConsumido = ObterDados("/api/SincronizaHorario/GetTodos?guid=");
                    if (retornoServicoConsumido.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Horario>>(retornoServicoConsumido.Message);
                    }
                    else
                    {
                        throw new Exception(retornoServicoConsumido.Message);
                    }
                }

                foreach (var cadastro in retornoObjetos)
                {
                    var guid = Guid.Parse(cadastro.GUID.ToString());
                    var objeto = _context.Horario.FirstOrDefault(x => x.GUID == guid);

                    if (objeto == null)
                    {
                        objeto = new Horario();
                    }

                    objeto.Nome = cadastro.Nome;

                    // Unlike departments, the edit and inclusion times here are the local clock at
                    // import, not the service's values.
                    objeto.Edicao = DateTime.Now;
                    objeto.EmpresaID = empresa.ID;
                    objeto.Nome = cadastro.Nome;
                    // Each day has four nullable times (Entrada, Intervalo, Retorno, Saida). A
                    // null from the service clears the local value, so an update always overwrites
                    // all 28 fields with whatever was sent.
                    objeto.SegEntrada = cadastro.SegEntrada ?? default(TimeSpan?);
                    objeto.SegIntervalo = cadastro.SegIntervalo ?? default(TimeSpan?);
                    objeto.SegRetorno = cadastro.SegRetorno ?? default(TimeSpan?);
                    objeto.SegSaida = cadastro.SegSaida ?? default(TimeSpan?);
                    objeto.TerEntrada = cadastro.TerEntrada ?? default(TimeSpan?);
                    objeto.TerIntervalo = cadastro.TerIntervalo ?? default(TimeSpan?);
                    objeto.TerRetorno = cadastro.TerRetorno ?? default(TimeSpan?);
                    objeto.TerSaida = cadastro.TerSaida ?? default(TimeSpan?);
                    objeto.QuaEntrada = cadastro.QuaEntrada ?? default(TimeSpan?);
                    objeto.QuaIntervalo = cadastro.QuaIntervalo ?? default(TimeSpan?);
                    objeto.QuaRetorno = cadastro.QuaRetorno ?? default(TimeSpan?);
                    objeto.QuaSaida = cadastro.QuaSaida ?? default(TimeSpan?);
                    objeto.QuiEntrada = cadastro.QuiEntrada ?? default(TimeSpan?);
                    objeto.QuiIntervalo = cadastro.QuiIntervalo ?? default(TimeSpan?);
                    objeto.QuiRetorno = cadastro.QuiRetorno ?? default(TimeSpan?);
                    objeto.QuiSaida = cadastro.QuiSaida ?? default(TimeSpan?);
                    objeto.SexEntrada = cadastro.SexEntrada ?? default(TimeSpan?);
                    objeto.SexIntervalo = cadastro.SexIntervalo ?? default(TimeSpan?);
                    objeto.SexRetorno = cadastro.SexRetorno ?? default(TimeSpan?);
                    objeto.SexSaida = cadastro.SexSaida ?? default(TimeSpan?);
                    objeto.SabEntrada = cadastro.SabEntrada ?? default(TimeSpan?);
                    objeto.SabIntervalo = cadastro.SabIntervalo ?? default(TimeSpan?);
                    objeto.SabRetorno = cadastro.SabRetorno ?? default(TimeSpan?);
                    objeto.SabSaida = cadastro.SabSaida ?? default(TimeSpan?);
                    objeto.DomEntrada = cadastro.DomEntrada ?? default(TimeSpan?);
                    objeto.DomIntervalo = cadastro.DomIntervalo ?? default(TimeSpan?);
                    objeto.DomRetorno = cadastro.DomRetorno ?? default(TimeSpan?);
                    objeto.DomSaida = cadastro.DomSaida ?? default(TimeSpan?);

                    // Only new entities, with ID 0, receive the GUID and are added. Existing ones
                    // are tracked and saved through the update.
                    if (objeto.ID == 0)
                    {
                        objeto.GUID = cadastro.GUID;
                        objeto.Inclusao = DateTime.Now;
                        _context.Horario.Add(objeto);
                    }

                    // Each record is committed on its own, so an exception leaves the already
                    // saved schedules in place.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // The rethrow prefixes "Horário:" and wraps the inner exception text, so the
                // original exception type is lost.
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

            var jsonHorario = ObterPorGuid("SincronizaHorario",empresa.GUID, guid);
            var listaHorario = JsonConvert.DeserializeObject<List<Horario>>(jsonHorario);

            // An empty server reply would make Sincroniza import all schedules.
            if (!listaHorario.Any())
            {
                return null;
            }
            Sincroniza(empresa, listaHorario.ToList());

            return _context.Horario.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
