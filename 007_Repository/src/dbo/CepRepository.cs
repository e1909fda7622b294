/*
 * Resolves a postal code to a Cep, reading the local table first and falling back to
 * GeolocationService when the code is absent. ObterPorCep ties a service result to a stored
 * Municipio, calling CadastrarMunicipio to insert one when needed. ObterPorCepViaSql only copies
 * the city name and UF from the service and writes nothing. Cep objects built from the service are
 * returned without being added to the context.
 */
using Infra.Resource;
using Integration;
using Models;
using Models.dbo;
using ViewModels.Movimentacao;
using System;
using System.Data.Entity;
using System.Linq;

namespace Repository.dbo
{
    public class CepRepository : GenericRepository<Cep>
    {
        public CepRepository(EntitiesContext context) : base(context)
        {
        }

        public Cep ObterPorCep(string cep)
        {
            var objetoCep = this.context.Cep.FirstOrDefault(x => x.CEP == cep);
            // If the service also fails, null is returned. On success the new Cep gets a Municipio
            // stub even when no municipality is found, and in that case MunicipioID stays unset
            // and the stub stays empty.
            if (objetoCep == null)
            {
                var apiCep = GeolocationService.GetCep(cep);
                if (apiCep.Success)
                {
                    objetoCep = new Cep();
                    objetoCep.Bairro = apiCep.Result.neighborhood;
                    objetoCep.Logradouro = apiCep.Result.street;
                    objetoCep.Municipio = new Municipio();
                    // The city is matched by lower-cased name and UF abbreviation. A miss falls
                    // through to CadastrarMunicipio, which can insert a row.
                    var novoMunicipio = this.context.Municipio.FirstOrDefault(f => f.Nome.ToLower() == apiCep.Result.city.ToLower() && f.UF.Sigla == apiCep.Result.state);
                    if (novoMunicipio == null)
                    {
                        novoMunicipio = CadastrarMunicipio(apiCep.Result.city, apiCep.Result.state);
                    }
                    if (novoMunicipio != null)
                    {
                        objetoCep.MunicipioID = novoMunicipio.ID;
                        objetoCep.Municipio.Nome = apiCep.Result.city;
                        objetoCep.Municipio.UF = new UF();
                        objetoCep.Municipio.UF.Sigla = apiCep.Result.state;
                    }                    
                }
            }
            return objetoCep;
        }

        public Cep ObterPorCepViaSql(string cep)
        {
            // The CEP is passed as a query parameter, with null replaced by an empty string. The
            // rows come back without their Municipio, which is loaded separately by MunicipioID.
            var objetoCep = this.context.Database.SqlQuery<Cep>("SELECT * FROM Cep WHERE CEP = {0}", cep ?? string.Empty).ToList();
            if (objetoCep.Any())
            {
                var primeiro = objetoCep.FirstOrDefault();
                var municipio = this.context.Municipio.FirstOrDefault(x => x.ID == primeiro.MunicipioID);
                if (municipio != null)
                    primeiro.Municipio = municipio;
                return primeiro;
            }
            else
            {
                // This fallback never looks up or registers a municipality, so MunicipioID stays
                // unset.
                var apiCep = GeolocationService.GetCep(cep);
                if (apiCep.Success)
                {
                    var objetoNovo = new Cep();
                    objetoNovo.Bairro = apiCep.Result.neighborhood;
                    objetoNovo.Logradouro = apiCep.Result.street;
                    objetoNovo.Municipio = new Municipio();
                    objetoNovo.Municipio.Nome = apiCep.Result.city;
                    objetoNovo.Municipio.UF = new UF();
                    objetoNovo.Municipio.UF.Sigla = apiCep.Result.state;
                    
                    return objetoNovo;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the UF abbreviation is unknown, the service call fails, or the name is
        /// not in that UF's list. Otherwise the service's codigo_ibge, converted to int, becomes
        /// the Municipio ID. An existing row with that ID is returned instead of inserting a new
        /// one.
        /// </summary>
        public Municipio CadastrarMunicipio(string nome, string ufSigla)
        {
            var ufObjeto = this.context.UF.FirstOrDefault(f => f.Sigla == ufSigla);
            if (ufObjeto == null) return null;
            var municipioApi = GeolocationService.GetMunicipios(ufSigla);
            if (municipioApi.Success)
            {
                var municipioVM = municipioApi.Result.FirstOrDefault(f => f.nome.ToLower() == nome.ToLower());
                if (municipioVM != null)
                {
                    var codigoMunicipio = Convert.ToInt32(municipioVM.codigo_ibge);
                    var municipioObjeto = context.Municipio.FirstOrDefault(f => f.ID == codigoMunicipio);
                    if (municipioObjeto == null)
                    {
                        var novo = new Municipio();
                        novo.ID = codigoMunicipio;
                        novo.Edicao = DateTime.Now;
                        novo.Inclusao = DateTime.Now;
                        novo.GUID = Guid.NewGuid();
                        novo.Nome = nome;
                        novo.UFID = ufObjeto.ID;
                        context.Municipio.Add(novo);
                        // The insert is saved at once through SaveChangesBasic, which takes no
                        // user, so ObterPorCep can read the new row's ID.
                        context.SaveChangesBasic();
                        return novo;
                    }
                    return municipioObjeto;
                }
            }
            return null;
        }
    }
}
