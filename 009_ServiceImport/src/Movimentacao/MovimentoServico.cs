/*
 * Applies status changes from the server to movements that already exist locally, matched by GUID.
 * Only Situacao is written, and no record is created or fetched from the server.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Movimentacao;

namespace ServiceImport.Movimentacao
{
    public class MovimentoServico : BaseServico
    {
        public MovimentoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public MovimentoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// Atualiza apenas a situação do movimento em questão.
        /// Por hora, serve para desativar ou ativar o movimento em pauta.
        /// </summary>
        public void AtualizaSituacao(Empresa empresa, List<MovimentoViewModel> retornoObjetos)
        {
            try
            {
                foreach (var item in retornoObjetos)
                {

                    // Guid.Parse throws on malformed text, which aborts the remaining items with a
                    // "Movimento: " prefixed error.
                    var GUID = Guid.Parse(item.GUID.ToString());

                    var objetoExiste = _context.Movimento.FirstOrDefault(x => x.GUID == GUID);

                    // Unknown GUIDs are skipped silently, and each match is saved on its own; an
                    // empty list does nothing.
                    if (objetoExiste != null)
                    {
                        objetoExiste.Situacao = item.Situacao;

                        _context.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Movimento: " + InnerException.Exception(ex, false));
            }
        }
    }
}
