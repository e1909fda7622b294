/*
 * Imports CFe equipment records from a remote API into the local EntitiesContext, using each
 * record's GUID to choose between updating an existing row and inserting a new one. Sincroniza
 * works on the records it is given or, when handed an empty list, downloads the full set. It then
 * copies fields, resolves the establishment through EmpresaServico and saves each record in turn.
 * BuscaOuCriacaoPorGuid checks the local table first, and only on a miss fetches that one record
 * remotely, passes it through Sincroniza and reads it back.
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
    public class EquipamentoCFeServico : BaseServico
    {
        #region Construtor
        public EquipamentoCFeServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Behaves like the overload above: the context is only handed to the base constructor and
        /// is never reassigned here.
        /// </summary>
        public EquipamentoCFeServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }
        #endregion

        #region Sincroniza
        public void Sincroniza(Models.dbo.Empresa empresa, List<Models.Fiscal.EquipamentoCFe> retornoObjetos)
        {
            try
            {
                // An empty list means "import everything", and the downloaded set replaces the
                // argument. A null list makes Any throw, and the catch below wraps that error.
                if (!retornoObjetos.Any())
                {
                    var retornoString = ObterDados("/api/SincronizaEquipamentoCFe/GetTodos?guid=");
                    if (retornoString.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Models.Fiscal.EquipamentoCFe>>(retornoString.Message);
                    }
                    else
                    {
                        throw new Exception(retornoString.Message);
                    }
                }
                foreach (var objeto in retornoObjetos)
                {
                    // Guid.Parse throws on a malformed GUID, so one bad record stops the loop for
                    // every record after it.
                    Guid guid = Guid.Parse(objeto.GUID.ToString());
                    var objetoExiste = _context.EquipamentoCFe
                        .FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                        objetoExiste = new Models.Fiscal.EquipamentoCFe();

                    // Edicao and EmpresaID are rewritten on every run for both new and existing
                    // rows. EmpresaID comes from the empresa argument, not from the payload.
                    objetoExiste.Edicao = Convert.ToDateTime(objeto.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    
                    // Nome falls back to the serial number, then to the literal "1". For example,
                    // Nome "" with NumeroSerial "ABC123" gives "ABC123", and both empty gives "1".
                    if(String.IsNullOrEmpty(objeto.Nome))
                    {
                        if(!String.IsNullOrEmpty(objeto.NumeroSerial))
                        {
                            objetoExiste.Nome = objeto.NumeroSerial;
                        }
                        else
                        {
                            objetoExiste.Nome = "1";
                        }
                    }
                    else
                    {
                        objetoExiste.Nome = objeto.Nome;
                    }

                    objetoExiste.Modelo = objeto.Modelo;
                    objetoExiste.Ambiente = objeto.Ambiente;
                    objetoExiste.CaminhoLog = objeto.CaminhoLog;
                    objetoExiste.CaminhoDLL = objeto.CaminhoDLL;
                    objetoExiste.PaginaDeCodigo = objeto.PaginaDeCodigo;
                    objetoExiste.UTF8 = objeto.UTF8;
                    objetoExiste.VersaoDadosEntrada = objeto.VersaoDadosEntrada;
                    objetoExiste.MFEIntegradorInput = objeto.MFEIntegradorInput;
                    objetoExiste.MFEIntegradorOutput = objeto.MFEIntegradorOutput;
                    objetoExiste.MFEIntegradorTimeout = objeto.MFEIntegradorTimeout;
                    objetoExiste.Assinatura = objeto.Assinatura;
                    objetoExiste.NumeroSerial = objeto.NumeroSerial;
                    objetoExiste.CodigoAtivacao = objeto.CodigoAtivacao;
                    objetoExiste.Fabricante = objeto.Fabricante;

                    Guid EstabelecimentoGuid = Guid.Parse(objeto.EstabelecimentoGuid);
                    var empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    // A new EmpresaServico that shares this context is built for each record. If
                    // it returns null, EstabelecimentoID keeps its previous value, or its default
                    // on a new row.
                    var estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, EstabelecimentoGuid);
                    if(estabelecimento != null)
                    {
                        objetoExiste.EstabelecimentoID = estabelecimento.ID;
                    }

                    // ID 0 marks a row that is not yet stored. Only such rows get Inclusao and
                    // GUID, so existing rows keep their original inclusion date.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(objeto.InclusaoFormatado);
                        objetoExiste.GUID = objeto.GUID;
                        _context.EquipamentoCFe.Add(objetoExiste);
                    }
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try is re-raised with the entity name as a prefix. The
                // message-only constructor is used, so the caught exception is not attached as
                // InnerException.
                throw new Exception("Equipamento CFe: " + InnerException.Exception(ex, false));
            }
        }
        #endregion

        #region BuscaOuCriacaoPorGuid
        public Models.Fiscal.EquipamentoCFe BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var retorno = _context.EquipamentoCFe.FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            // On a local miss, only this GUID is requested, scoped by the company GUID. An empty
            // reply returns null here because Sincroniza would treat an empty list as a request
            // for the full download.
            var json = ObterPorGuid("SincronizaEquipamentoCFe", empresa.GUID, guid);
            var lista = JsonConvert.DeserializeObject<List<Models.Fiscal.EquipamentoCFe>>(json);
            if (!lista.Any())
            {
                return null;
            }
            Sincroniza(empresa, lista.ToList());

            // Returns null if the fetched list did not contain this GUID.
            return _context.EquipamentoCFe.FirstOrDefault(x => x.GUID == guid);
        }
        #endregion
    }
}
