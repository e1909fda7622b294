/*
 * Imports Departamento records from a remote sync service into the local EntitiesContext, matching
 * them by GUID and tying each to the given Empresa. Sincroniza takes a ready list, or downloads
 * the full list when handed an empty one, then inserts or updates each entry and saves it.
 * BuscaOuCriacaoPorGuid answers from the local context first and only on a miss fetches that one
 * department, passes it through Sincroniza and reads it back.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Cadastro
{
    public class DepartamentoServico : BaseServico
    {
        public DepartamentoServico(EntitiesContext context, String caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public DepartamentoServico(ref EntitiesContext context, String caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public void Sincroniza(Empresa empresa, List<Departamento> retornoObjetos)
        {
            try
            {
                // An empty list means "sync everything". A failed call's Message becomes the
                // exception text, which the catch below then prefixes.
                if (!retornoObjetos.Any())
                {
                    var retornoServicoConsumido = ObterDados("/api/SincronizaDepartamento/GetTodos?guid=");
                    if (retornoServicoConsumido.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Departamento>>(retornoServicoConsumido.Message);
                    }
                    else
                    {
                        throw new Exception(retornoServicoConsumido.Message);
                    }
                }

                foreach (var cadastro in retornoObjetos)
                {
                    // The GUID is matched against local rows. With no match a fresh Departamento
                    // is built, and its ID stays 0 until it is stored.
                    var guid = Guid.Parse(cadastro.GUID.ToString());
                    var objeto = _context.Departamento.FirstOrDefault(x => x.GUID == guid);

                    if (objeto == null)
                    {
                        objeto = new Departamento();
                    }
		    
                    // Edicao, EmpresaID and Nome are overwritten on every run, including on rows
                    // that already existed.
                    objeto.Edicao = Convert.ToDateTime(cadastro.EdicaoFormatado);
                    objeto.EmpresaID = empresa.ID;
                    objeto.Nome = cadastro.Nome;

                    // Only rows with ID 0 take the remote GUID and inclusion date and are added to
                    // the context. Stored rows keep their original values.
                    if (objeto.ID == 0)
                    {
                        objeto.GUID = cadastro.GUID;
                        objeto.Inclusao = Convert.ToDateTime(cadastro.InclusaoFormatado);
                        _context.Departamento.Add(objeto);
                    }

                    // Save is called once per department inside the loop, so entries before a
                    // failing one have already gone through Save.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Departamento: " + InnerException.Exception(e, false));
            }
        }
        
        public Departamento BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var objeto = _context.Departamento.FirstOrDefault(x => x.GUID == guid);

            if (objeto != null)
            {
                return objeto;
            }

            var jsonDepartamento = ObterPorGuid("SincronizaDepartamento",empresa.GUID, guid);
            var listaDepartamento = JsonConvert.DeserializeObject<List<Departamento>>(jsonDepartamento);

            // An empty server reply would make Sincroniza fetch every department instead.
            if (!listaDepartamento.Any())
            {
                return null;
            }
            Sincroniza(empresa, listaDepartamento.ToList());

            // This reads the row back by GUID, so it still returns null if the reply held no entry
            // with that GUID.
            return _context.Departamento.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
