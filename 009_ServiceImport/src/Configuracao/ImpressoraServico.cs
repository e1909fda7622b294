/*
 * Copies printer records from the remote sync API into the local context, matching by GUID to
 * update existing rows or insert new ones. Sincroniza uses the given list, or downloads the full
 * list when that list is empty. It then links each printer to the company and to an establishment
 * resolved through EmpresaServico, and saves it. BuscaOuCriacaoPorGuid checks locally first and,
 * on a miss, imports that one record through Sincroniza.
 */
using Infra.Resource;
using Models;
using Models.Configuracao;
using Models.dbo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using ViewModels;

namespace ServiceImport.Configuracao
{
    public class ImpressoraServico : BaseServico
    {
        public ImpressoraServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public ImpressoraServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<Impressora> retornoObjetos)
        {
            try
            {
                // An empty list triggers a full download; reassigning the parameter leaves the
                // caller's list unchanged.
                if (!retornoObjetos.Any())
                {
                    var result = ObterDados($"/api/SincronizaImpressora/GetTodos?guid=");

                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Impressora>>(result.Message);

                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (var retorno in retornoObjetos)
                {

                    var guid = Guid.Parse(retorno.GUID.ToString());

                    var objeto = _context.Impressora.FirstOrDefault(x => x.GUID == guid);

                    if (objeto == null)
                        objeto = new Impressora();

                    objeto.Codigo = retorno.Codigo;
                    // Convert.ToDateTime parses with the current culture, so the server's date
                    // text must suit the culture of the importing machine.
                    objeto.Edicao = Convert.ToDateTime(retorno.EdicaoFormatado);
                    objeto.EmpresaID = empresa.ID;
                    objeto.Nome = retorno.Nome;
                    objeto.Caminho = retorno.Caminho;
                    objeto.Colunas = retorno.Colunas;
                    objeto.EspacoLinhas = retorno.EspacoLinhas;
                    objeto.Formato = retorno.Formato;
                    objeto.ItemUmaLinha = retorno.ItemUmaLinha;
                    objeto.LinhasPular = retorno.LinhasPular;
                    objeto.Modelo = retorno.Modelo;
                    objeto.QtdeVias = retorno.QtdeVias;



                    var estabelacimentoGUid = Guid.Parse(retorno.EstabelecimentoGUID);
                    var objEmpresa = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    var objEstabelecimento = objEmpresa.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelacimentoGUid);

                    // When no establishment is found, EstabelecimentoID keeps its previous value.
                    if (objEstabelecimento != null)
                    {
                        objeto.EstabelecimentoID = objEstabelecimento.ID;
                    }

                    // ID 0 marks an entity not yet stored, and Inclusao and GUID are set only
                    // then, so re-syncs never change the creation date.
                    if (objeto.ID == 0)
                    {
                        objeto.Inclusao = Convert.ToDateTime(retorno.InclusaoFormatado);
                        objeto.GUID = retorno.GUID;
                        _context.Impressora.Add(objeto);
                    }

                    // Each printer is committed on its own: if the third of three records fails,
                    // the first two stay saved.
                    _context.Save();

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Impressora: " + InnerException.Exception(ex, false));
            }
        }

        public Impressora BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var retorno = _context.Impressora.FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            var retornoObjetos = JsonConvert.DeserializeObject<List<Impressora>>(ObterPorGuid("SincronizaImpressora", empresa.GUID, guid));

            if (!retornoObjetos.Any())
            {
                return null;
            }
            // The list is non-empty, so Sincroniza imports only these records without a full
            // download; the printer is then read back from the context.
            Sincroniza(empresa, retornoObjetos.ToList());


            return _context.Impressora.FirstOrDefault(x => x.GUID == guid);

        }
    }
}
