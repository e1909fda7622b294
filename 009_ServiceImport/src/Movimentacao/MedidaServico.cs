/*
 * Imports units of measure from the cloud service into the local context, matching them by GUID
 * and overwriting code, name, abbreviation, edit time and company. Sincroniza processes the list
 * it receives or, if that list is empty, downloads all units through ObterDados.
 * BuscaOuCriacaoPorGuid looks in the local set, fetches a single unit only on a miss, syncs it and
 * queries again.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using RestSharp;
using ServiceImport.Configuracao;
using ServiceImport.Financeiro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    public class MedidaServico : BaseServico
    {
        public MedidaServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public MedidaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// An empty list switches to a full download. A failed download throws the result's
        /// message, which the catch prefixes with "Medida: ".
        /// </summary>
        public void Sincroniza(Empresa empresa , List<Medida> retornoObjetos)
        {
            try
            {
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult resultado = ObterDados("/api/SincronizaMedida/GetTodos?guid=");
                    if (resultado.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<Medida>>(resultado.Message);
                    else
                        throw new Exception(resultado.Message);
                }
                foreach (Medida objeto in retornoObjetos)
                {
                    Guid guidObjeto = Guid.Parse(objeto.GUID.ToString());                    
                    var objetoExiste = _context.Medida.FirstOrDefault(x => x.GUID == guidObjeto);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new Medida();
                    }
                    //Sobreescreve dados só via nuvem aqui nesse Sincroniza
                    objetoExiste.Codigo = objeto.Codigo;
                    // Convert.ToDateTime parses the formatted text with the current culture, so a
                    // date the culture cannot read throws and aborts the batch.
                    objetoExiste.Edicao = Convert.ToDateTime(objeto.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = objeto.Nome;
                    objetoExiste.Sigla = objeto.Sigla;
                    //Insere o novo k
                    if (objetoExiste.ID == 0)
                    {
                        // Creation time and GUID are set only for new units, and updates leave
                        // them untouched.
                        objetoExiste.Inclusao = Convert.ToDateTime(objeto.InclusaoFormatado);
                        objetoExiste.GUID = objeto.GUID ;
                        _context.Medida.Add(objetoExiste);
                    }
                    //Salva todos as Movientacoes
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Medida: " + InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Returns null when neither the local set nor the cloud has the GUID. Otherwise the unit
        /// is read back from the local set after Sincroniza has added it.
        /// </summary>
        public Medida BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var objetoExiste = _context.Medida.FirstOrDefault(x => x.GUID == guid);
            if(objetoExiste != null)
                return objetoExiste;

            // An empty response would make Sincroniza import all units, not just this one.
            var resultado = JsonConvert.DeserializeObject<List<Medida>>(ObterPorGuid("SincronizaMedida", empresa.GUID, guid));
            //Atualiza os registros conforme os dados do servidor na nuvem
            if (!resultado.Any())
                return null;
            Sincroniza(empresa, resultado.ToList());
            //Procura novamente
            return _context.Medida.FirstOrDefault(x => x.GUID == guid);
        }


    }
}
