/*
 * Runs a raw SQL string against the shared context's database. Any failure is rethrown as a new
 * exception whose message puts "Executar Script SQL: " in front of the text that
 * InnerException.Exception builds from the original error.
 */
using Models;
using System;
using Newtonsoft.Json;
using Repository.dbo;
using Models.dbo;
using Repository.Seguranca;
using ViewModels;
using Infra.Resource;

namespace ServiceImport.Pdv
{
    public class ParametroServico : BaseServico
    {
        public ParametroServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public ParametroServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
                
        public void ExecutarScriptSQL(string sql)
        {
            try
            {
                _context.Database.ExecuteSqlCommand(sql);
            }
            catch (Exception ex)
            {
                throw new Exception("Executar Script SQL: " + InnerException.Exception(ex));
            }
        }
    }
}
