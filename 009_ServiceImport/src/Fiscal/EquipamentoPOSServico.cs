/*
 * Synchronises POS equipment from the remote API into the local context. Records are matched by
 * GUID, so a known GUID updates its row and an unknown one inserts a new row. Each record is saved
 * as soon as it has been processed. The establishment is resolved through EmpresaServico, which
 * may fetch it remotely, while the administrator is resolved only against local Pessoa rows.
 * BuscaOuCriacaoPorGuid serves single lookups and runs Sincroniza on a one-record download.
 */
using Infra.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Infra;
using ViewModels.dbo;
using Models;
using ViewModels;
using ServiceImport.Configuracao;

namespace ServiceImport.Fiscal
{
    public class EquipamentoPOSServico : BaseServico
    {
        #region Construtor
        public EquipamentoPOSServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public EquipamentoPOSServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }
        #endregion

        #region Sincroniza
        public void Sincroniza(Models.dbo.Empresa empresa, List<Models.Fiscal.EquipamentoPOS> retornoObjetos)
        {
            try
            {
                // An empty list triggers the full download. A non-empty list is imported exactly
                // as given.
                if (!retornoObjetos.Any())
                {
                    var retornoString = ObterDados("/api/SincronizaEquipamentoPOS/GetTodos?guid=");
                    if (retornoString.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Models.Fiscal.EquipamentoPOS>>(retornoString.Message);
                    }
                    else
                    {
                        throw new Exception(retornoString.Message);
                    }
                }
                foreach (var objeto in retornoObjetos)
                {
                    Guid guid = Guid.Parse(objeto.GUID.ToString());
                    var objetoExiste = _context.EquipamentoPOS
                        .FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                        objetoExiste = new Models.Fiscal.EquipamentoPOS();

                    objetoExiste.Edicao = Convert.ToDateTime(objeto.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    // Nome is copied as sent, with no fallback, unlike the CFe import.
                    objetoExiste.Nome = objeto.Nome;
                    objetoExiste.ChaveRequisicao = objeto.ChaveRequisicao;
                    objetoExiste.Estabelecimento = objeto.Estabelecimento;
                    objetoExiste.SerialPOS = objeto.SerialPOS;
                    objetoExiste.Principal = objeto.Principal;

                    // The administrator is looked up only in the local Pessoa table. No remote
                    // fetch happens, so if that person is missing, AdministradoraID is left
                    // unchanged. A null or malformed AdministradoraGuid makes Guid.Parse throw.
                    Guid AdministradoraGuid = Guid.Parse(objeto.AdministradoraGuid);
                    var administradora = _context.Pessoa.FirstOrDefault(x => x.GUID == AdministradoraGuid);
                    if(administradora != null)
                    {
                        objetoExiste.AdministradoraID = administradora.ID;
                    }

                    Guid EstabelecimentoGuid = Guid.Parse(objeto.EstabelecimentoGuid);
                    var empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    // If no establishment comes back, EstabelecimentoID keeps its previous value.
                    var estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, EstabelecimentoGuid);
                    if (estabelecimento != null)
                    {
                        objetoExiste.EstabelecimentoID = estabelecimento.ID;
                    }

                    // Inclusao and GUID are written only for rows not yet stored (ID 0).
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(objeto.InclusaoFormatado);
                        objetoExiste.GUID = objeto.GUID;
                        _context.EquipamentoPOS.Add(objetoExiste);
                    }
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // The caught error's text is folded into a new message prefixed with "Equipamento
                // POS".
                throw new Exception("Equipamento POS: " + InnerException.Exception(ex, false));
            }
        }
        #endregion

        #region BuscaOuCriacaoPorGuid
        public Models.Fiscal.EquipamentoPOS BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var retorno = _context.EquipamentoPOS.FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            // An empty remote reply yields null before Sincroniza runs, because Sincroniza would
            // otherwise start a full download. The final query returns null if the reply held
            // other GUIDs.
            var json = ObterPorGuid("SincronizaEquipamentoPOS", empresa.GUID, guid);
            var lista = JsonConvert.DeserializeObject<List<Models.Fiscal.EquipamentoPOS>>(json);
            if (!lista.Any())
            {
                return null;
            }
            Sincroniza(empresa, lista.ToList());

            return _context.EquipamentoPOS.FirstOrDefault(x => x.GUID == guid);
        }
        #endregion
    }
}
