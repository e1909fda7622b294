/*
 * Copies taxes from the server into the local table by GUID, using either the list passed in or,
 * when it is empty, the server's full set. Taxes have only scalar fields and no references, so
 * Sincroniza calls no other service. BuscaOuCriacaoPorGuid checks locally first and only fetches
 * and syncs on a miss.
 */
namespace ServiceImport.Fiscal
{
    using Infra.Resource;
    using Models;
    using Models.dbo;
    using Models.Fiscal;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TributoServico : BaseServico
    {
        public TributoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public TributoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<Tributo> retornoObjetos)
        {
            try
            {
                // An empty list triggers the full download. A failed request throws with the
                // server's message, which the catch wraps with the "Tributo" prefix.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult result = ObterDados("/api/SincronizaTributo/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Tributo>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (Tributo objeto in retornoObjetos)
                {
                    Guid guid = Guid.Parse(objeto.GUID.ToString());
                    Tributo objetoExiste = _context.Tributo.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new Tributo();

                    // Server values overwrite local ones on every pass, and EmpresaID always
                    // becomes the company passed in.
                    objetoExiste.Edicao = Convert.ToDateTime(objeto.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = objeto.Nome;
                    objetoExiste.Tipo = objeto.Tipo;
                    objetoExiste.Especie = objeto.Especie;
                    objetoExiste.Competencia = objeto.Competencia;

                    // Only a tax not yet stored gets Inclusao and GUID, so an existing row keeps
                    // its creation time.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(objeto.InclusaoFormatado);
                        objetoExiste.GUID = objeto.GUID;
                        _context.Tributo.Add(objetoExiste);
                    }

                    // Each tax is saved before the next one, so a later failure does not undo the
                    // earlier ones.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Tributo: {InnerException.Exception(ex, false)}");
            }
        }

        public Tributo BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var tributoExiste = _context.Tributo.FirstOrDefault(x => x.GUID == guid);

            if (tributoExiste != null)
            {
                return tributoExiste;
            }

            var resultado = ObterPorGuid($"SincronizaTributo", empresa.GUID, guid);

            var retornoTributo = JsonConvert.DeserializeObject<List<Tributo>>(resultado);

            // Returns null on an empty answer, because passing an empty list to Sincroniza would
            // start the full download.
            if (!retornoTributo.Any())
            {
                return null;
            }
            Sincroniza(empresa, retornoTributo.ToList());

            return _context.Tributo.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
