/*
 * Imports movement reasons from the sync server into the local database, matching records by GUID
 * and saving after each one. BuscaOuCriacaoPorGuid fetches a single reason on demand through the
 * same Sincroniza path.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using Repository;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class MovimentoMotivoServico : BaseServico
    {
        public MovimentoMotivoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public MovimentoMotivoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// Atualiza o objeto pego na retaguarda no banco deste servidor
        /// </summary>
        public void Sincroniza(Empresa empresa, List<MovimentoMotivo> retornoObjetos)
        {
            try
            {
                // An empty list means import every reason from the server. A failed request throws
                // with the server's message before anything is written.
                if (!retornoObjetos.Any())
                {
                    var retorno = ObterDados("/api/SincronizaMovimentoMotivo/GetTodos?guid=");
                    if (retorno.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<MovimentoMotivo>>(retorno.Message);
                    else
                        throw new Exception(retorno.Message);
                }

                foreach (var item in retornoObjetos)
                {
                    // add tracks whether the entity is new, so only new ones are handed to the
                    // context and only they get Inclusao stamped.
                    var add = false;
                    var objeto = _context.MovimentoMotivo.FirstOrDefault(x => x.GUID == item.GUID);
                    if (objeto == null)
                    {
                        objeto = new MovimentoMotivo();
                        add = true;
                        objeto.Inclusao = DateTime.Now;
                    }

                    objeto.GUID = item.GUID;
                    objeto.EmpresaID = empresa.ID;
                    objeto.Nome = item.Nome;
                    objeto.Status = item.Status;
                    objeto.Edicao = DateTime.Now;
                    objeto.Tipo = item.Tipo;
                    // EstabelecimentoID is copied as the server's raw ID, not resolved through a
                    // GUID lookup like the company, which is always the one passed in.
                    objeto.EstabelecimentoID = item.EstabelecimentoID;

                    if (add)
                        _context.MovimentoMotivo.Add(objeto);

                    // Saved per record, so reasons processed before a failing one stay saved.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Any failure surfaces as a plain Exception with this prefix; the original is not
                // attached as InnerException.
                throw new Exception("Motivo de Movimento:" + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Busca o objeto no servidor de sincronização caso não exista no banco local
        /// </summary>
        /// <param name="guid">Guid do objeto</param>
        /// <returns>Dados do objeto no banco de dados</returns>
        public MovimentoMotivo BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var retorno = _context.MovimentoMotivo.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
                return retorno;
            var objeto = JsonConvert.DeserializeObject<List<MovimentoMotivo>>(ObterPorGuid("SincronizaMovimentoMotivo", empresa.GUID, guid));
            // Returning null on an empty reply avoids Sincroniza's full-import fallback.
            if (!objeto.Any())
                return null;
            Sincroniza(empresa, objeto.ToList());
            // Re-reads by GUID after the import; null if the imported record carried a different
            // GUID.
            return _context.MovimentoMotivo.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
