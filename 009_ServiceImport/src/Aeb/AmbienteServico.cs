/*
 * Copies service areas (Ambiente) from the remote API into the local context for one company,
 * matching records by GUID. Sincroniza creates or updates each item and resolves its establishment
 * and printer through EmpresaServico and ImpressoraServico before saving. BuscaOuCriacaoPorGuid
 * returns a local record, or fetches and syncs it from the server when it is missing, and other
 * services call it to resolve an Ambiente reference.
 */
using Infra.Resource;
using Models;
using Models.Aeb;
using Models.dbo;
using Newtonsoft.Json;
using ServiceImport.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Aeb
{
    public class AmbienteServico : BaseServico
    {
        public AmbienteServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public AmbienteServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        /// <summary>
        /// An empty list means sync everything: it is replaced with the server's full set, and a
        /// failed request throws the server's message.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Ambiente> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult result = ObterDados("/api/SincronizaAmbiente/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Ambiente>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (Ambiente item in retornoObjetos)
                {
                    Guid itemGUID = Guid.Parse(item.GUID.ToString());
                    Ambiente objetoExiste = _context.Ambiente.Where(x => x.GUID == itemGUID).FirstOrDefault();
                    if (objetoExiste == null)
                        objetoExiste = new Ambiente();

                    objetoExiste.Codigo = item.Codigo;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.NumeroVias = item.NumeroVias;
                    // Missing timers on the incoming item are stored as 0.
                    objetoExiste.TemporizadorAlerta = item.TemporizadorAlerta ?? 0;
                    objetoExiste.TemporizadorCritico = item.TemporizadorCritico ?? 0;

                    // Both the establishment and printer GUIDs are required, and either one
                    // missing aborts the whole run; Guid.Parse also throws on text that is not a
                    // GUID.
                    if (String.IsNullOrEmpty(item.EstabelecimentoGuid))
                    {
                        throw new Exception("Ambiente : Estabelecimento não encontrado -> " + item.EstabelecimentoGuid);
                    }

                    var guidEs = Guid.Parse(item.EstabelecimentoGuid);

                    EmpresaServico empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    // The nested service shares this context and credentials; a null result leaves
                    // EstabelecimentoID unchanged.
                    Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, guidEs);

                    if (estabelecimento != null)
                    {
                        objetoExiste.EstabelecimentoID = estabelecimento.ID;
                    }

                    if (String.IsNullOrEmpty(item.ImpressoraGuid))
                    {
                        throw new Exception("Ambiente : Sincronize a impressora primeiro");
                    }

                    var guidAt = Guid.Parse(item.ImpressoraGuid);

                    ImpressoraServico impressoraServico = new ImpressoraServico(_context, _caminhoServidor, _guid, _token);
                    Models.Configuracao.Impressora impressora = impressoraServico.BuscaOuCriacaoPorGuid(empresa, guidAt);

                    if (impressora != null)
                    {
                        objetoExiste.ImpressoraID = impressora.ID;
                    }

                    // A newly built entity still has ID 0, so only new rows get GUID and Inclusao
                    // and are added; existing rows keep their creation time.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = item.GUID;
                        objetoExiste.Inclusao = DateTime.Now;
                        _context.Ambiente.Add(objetoExiste);
                    }

                    // Save runs once per item, so items before a failing one have already been
                    // passed to Save.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown with an "Ambiente: " prefix; when AtendimentoServico gets
                // here through BuscaOuCriacaoPorGuid, its own catch puts "Atendimento: " in front
                // of that.
                throw new Exception("Ambiente: " + InnerException.Exception(ex));
            }
        }

        public Ambiente BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var existe = _context.Ambiente.FirstOrDefault(x => x.GUID == guid);
            if (existe != null)
                return existe;

            string result = ObterPorGuid("SincronizaAmbiente", empresa.GUID, guid);

            List<Ambiente> retorno = JsonConvert.DeserializeObject<List<Ambiente>>(result);


            // An empty server reply would make Sincroniza fetch every service area.
            if (!retorno.Any())
                return null;
            // The last query returns null if the server's reply did not hold the requested GUID.
            Sincroniza(empresa, retorno.ToList());

            return _context.Ambiente.FirstOrDefault(x => x.GUID == guid);
        }

    }
}
