/*
 * Copies banks (Banco) from the remote API into the local context, matching them by GUID. It also
 * marks local devices for an app update. Sincroniza sets a creation or edit timestamp on each bank
 * and saves it. BuscaOuCriacaoPorGuid serves a local hit or syncs the server's reply for one GUID.
 * AtualizaAplicativo sets update flags on the Dispositivo rows whose GUIDs are listed.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Configuracao;

namespace ServiceImport.Configuracao
{
    public class BancoServico : BaseServico
    {
        public BancoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public BancoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public void Sincroniza(Empresa empresa, List<Banco> retornoObjetos)
        {
            try
            {
                // An empty list is replaced by the server's full set, and an unsuccessful request
                // throws with the server's message.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult result = ObterDados("/api/SincronizaBanco/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Banco>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (Banco item in retornoObjetos)
                {
                    // The flag records whether this bank was built in this pass; that decides
                    // whether it is added below.
                    bool rtboIncluir = false;
                    Banco rtboExiste = _context.Banco.Where(x => x.GUID == item.GUID).FirstOrDefault();

                    // New banks get Inclusao, and banks that already exist get Edicao set to the
                    // current time.
                    if (rtboExiste == null)
                    {
                        rtboExiste = new Banco();
                        rtboIncluir = true;
                        rtboExiste.Inclusao = DateTime.Now;
                    }
                    else
                    {
                        rtboExiste.Edicao = DateTime.Now;
                    }

                    rtboExiste.GUID = item.GUID;
                    rtboExiste.Sigla = item.Sigla;
                    rtboExiste.Nome = item.Nome;
                    rtboExiste.Codigo = item.Codigo;
                    // The ID is copied from the incoming item as well, together with GUID, Sigla,
                    // Nome and Codigo.
                    rtboExiste.ID = item.ID;

                    

                    if (rtboIncluir)
                    {
                        _context.Banco.Add(rtboExiste);
                    }

                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown with a "Banco: " prefix.
                throw new Exception("Banco: " + InnerException.Exception(ex));
            }
        }

        public Banco BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var existe = _context.Banco.FirstOrDefault(x => x.GUID == guid);
            if (existe != null)
                return existe;

            string result = ObterPorGuid("SincronizaBanco", empresa.GUID, guid);

            List<Banco> retorno = JsonConvert.DeserializeObject<List<Banco>>(result);

            // An empty reply returns null, because Sincroniza would otherwise load every bank.
            if (!retorno.Any())
                return null;
            Sincroniza(empresa, retorno.ToList());

            // This is null when the server's reply lacked the requested GUID.
            return _context.Banco.FirstOrDefault(x => x.GUID == guid);
        }

        /// <summary>
        /// Marks each listed device to update to the given version and link; GUIDs with no local
        /// device are skipped.
        /// </summary>
        public void AtualizaAplicativo(Empresa empresa, List<DispositivoAtualizacaoViewModel> dispositivoAtualizacaoViewModel)
        {
            foreach (DispositivoAtualizacaoViewModel item in dispositivoAtualizacaoViewModel)
            {
                // This loop has no try block, so a GUID that Guid.Parse rejects throws straight to
                // the caller before Save runs.
                Guid itemGUID = Guid.Parse(item.GUID);
                Models.Configuracao.Dispositivo objetoExiste = _context.Dispositivo.Where(x => x.GUID == itemGUID).FirstOrDefault();
                if (objetoExiste != null)
                {
                    objetoExiste.AtualizarVersao = true;
                    objetoExiste.AtualizarVersaoLink = item.Link;
                    objetoExiste.AtualizarVersaoNumero = item.Versao;
                }
            }
            // Save runs once after the loop, so the flags from all listed devices are saved
            // together.
            _context.Save();
        }
        
    }


}
