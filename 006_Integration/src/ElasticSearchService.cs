/*
 * Wraps an Elasticsearch client bound to one company's person index, which it uses to search,
 * fetch, insert and upsert indexed participant records. The constructor reads the service URL from
 * app settings, falling back to localhost:9200, and derives the index name from the company Guid;
 * every call afterwards targets that index. BuscaParticipantes builds one boolean query from the
 * filled filter fields and returns the first page of matches. UpdateParticipante first fetches the
 * document by ID, then either inserts it or sends a partial update. Search results can be mapped
 * to participant view models for display.
 */
using Elasticsearch.Net;
using Infra.Resource;
using Nest;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ViewModels.Cadastro;
using ViewModels.dbo;
using PessoaConsultaIndexada = ViewModels.dbo.PessoaConsultaIndexada;

namespace Integration
{

    public class ElasticSearchService
    {

        /// <summary>
        /// Created once in the constructor and shared by every search, get, index and update call.
        /// </summary>
        private ElasticClient elasticClient;

        /// <summary>
        /// Set once in the constructor; every request in this class is sent to this index.
        /// </summary>
        private string indicePessoa = "";

        public ElasticSearchService(Guid empresaGuid)
        {
            string urlServico = "http://localhost:9200";

            // The "elasticSearch" setting replaces the default URL only when it exists and is
            // non-empty.
            if (ConfigurationManager.AppSettings["elasticSearch"] != null && !string.IsNullOrEmpty(ConfigurationManager.AppSettings["elasticSearch"].ToString()))
            {
                urlServico = ConfigurationManager.AppSettings["elasticSearch"].ToString();
            }

            // Guid.ToString() gives the lowercase hyphenated form, so the name is "indice", then
            // 36 characters of Guid, then "pessoa". This keeps each company's people in a separate
            // index.
            indicePessoa = "indice" + empresaGuid.ToString() + "pessoa";

            ConnectionSettings connectionSetting = new ConnectionSettings(new Uri(urlServico));

            this.elasticClient = new ElasticClient(connectionSetting);
        }

        public List<ViewModels.dbo.PessoaConsultaIndexada> BuscaParticipantes(PessoaCondicaoViewModel filtros, int registros = 100)
        {

            // These two clauses are always present: Status must match "0" and Ativo must match the
            // filter's flag. Every later clause is joined with &=, so each filled filter narrows
            // the results further.
            var query = new QueryContainer(new MatchQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.Status), Query = "0" });
            query &= new MatchQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.Ativo), Query = (filtros.Ativo) ? "true" : "false" };
            if (!string.IsNullOrEmpty(filtros.Codigo))
            {
                query &= new MatchQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.Codigo), Query = filtros.Codigo };
            }
            if (!string.IsNullOrEmpty(filtros.Nome))
            {
                // A phrase match needs the words in the same order, not just all of them.
                query &= new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.Nome), Query = filtros.Nome };
            }
            if (!string.IsNullOrEmpty(filtros.Logradouro))
            {
                // The path goes through the address collection, so a person matches when any one
                // of their addresses contains the phrase.
                query &= new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.PessoaEndereco.Select(s => s.Logradouro)), Query = filtros.Logradouro };
            }
            if (!string.IsNullOrEmpty(filtros.Cep))
            {
                // The CEP is tried both as typed and without its hyphen. For example, "01310-100"
                // also searches for "01310100". The two forms are joined with OR, and that pair is
                // ANDed into the query as one clause.
                var cep = filtros.Cep.Replace("-","");
                query &= new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.PessoaEndereco.Select(s => s.CEP)), Query = filtros.Cep } || new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.PessoaEndereco.Select(s => s.CEP)), Query = cep };
            }
            if (!string.IsNullOrEmpty(filtros.Municipio))
            {
                query &= new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.PessoaEndereco.Select(s => s.MunicipioNome)), Query = filtros.Municipio };
            }
            // A Tipo of zero or less adds no clause.
            if (filtros.Tipo > 0)
            {
                query &= new MatchQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.Tipo), Query = filtros.Tipo.ToString() };
            }
            // These four checks compare the same value, so at most one of them adds a clause. Any
            // other TipoParticipante value leaves the type flags unfiltered.
            if (filtros.TipoParticipante == (byte)Enumerador.dbo.TipoParticipante.Cliente)
            {
                query &= new MatchQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.Cliente), Query = "true" };
            }
            if (filtros.TipoParticipante == (byte)Enumerador.dbo.TipoParticipante.Fornecedor)
            {
                query &= new MatchQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.Fornecedor), Query = "true" };
            }
            if (filtros.TipoParticipante == (byte)Enumerador.dbo.TipoParticipante.Transportador)
            {
                query &= new MatchQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.Transportador), Query = "true" };
            }
            if (filtros.TipoParticipante == (byte)Enumerador.dbo.TipoParticipante.Contador)
            {
                query &= new MatchQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.Contador), Query = "true" };
            }
            // The length rule decides which document field is searched. Up to 14 characters, such
            // as "123.456.789-01", counts as a CPF, and only then is this clause added.
            if (!string.IsNullOrEmpty(filtros.CPF) && !string.IsNullOrWhiteSpace(filtros.CPF) && filtros.CPF.Length <= 14)
            {
                // The value is matched both as typed and after RemoverCaracteresEspeciais, joined
                // with OR.
                var cpf = Infra.Resource.Caracteres.RemoverCaracteresEspeciais(filtros.CPF, true);
                query &= new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.CPF), Query = filtros.CPF } || new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.CPF), Query = cpf };
            }
            // More than 14 characters, such as "12.345.678/0001-90" with 18, counts as a CNPJ.
            // Shorter input is ignored here.
            if (!string.IsNullOrEmpty(filtros.CNPJ) && !string.IsNullOrWhiteSpace(filtros.CNPJ) && filtros.CNPJ.Length > 14)
            {
                var cnpj = Infra.Resource.Caracteres.RemoverCaracteresEspeciais(filtros.CNPJ, true);
                query &= new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.CNPJ), Query = filtros.CNPJ } || new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.CNPJ), Query = cnpj };
            }
            if (!string.IsNullOrEmpty(filtros.ContatoTelefone))
            {
                if (Infra.Resource.Caracteres.IsNumeric(filtros.ContatoTelefone))
                {
                    // For all-digit input the number is also rendered with the mask. For example,
                    // "11987654321" becomes "(11) 98765-4321", so contacts stored either way can
                    // match.
                    var telefoneFormat = string.Format("{0:" + @"\(00\) 00000\-0000" + "}", long.Parse(filtros.ContatoTelefone));
                    query &= new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.PessoaContato.Select(s => s.Descricao)), Query = filtros.ContatoTelefone } || new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.PessoaContato.Select(s => s.Descricao)), Query = telefoneFormat };
                }
                else
                {
                    // Input that is not numeric is matched against contact descriptions exactly as
                    // typed.
                    query &= new MatchPhraseQuery() { Field = Infer.Field<ViewModels.dbo.PessoaConsultaIndexada>(f => f.PessoaContato.Select(s => s.Descricao)), Query = filtros.ContatoTelefone };
                }
            }

            // Only the first page is read: the results start at 0 and are capped at registros,
            // which defaults to 100.
            var searchResponse = elasticClient.Search<ViewModels.dbo.PessoaConsultaIndexada>(s => s
                   .Index(indicePessoa)
                   .From(0)
                   .Size(registros)
                   .Query(q => query)
                   );

            // On an invalid response, the first exception found is rethrown as a plain Exception
            // carrying only its message. If neither exception is set, execution falls through and
            // returns whatever Documents holds.
            if (!searchResponse.IsValid)
            {
                if (searchResponse.ApiCall.OriginalException != null)
                {
                    throw new Exception(searchResponse.ApiCall.OriginalException.Message);
                }
                else
                {
                    if (searchResponse.OriginalException != null)
                    {
                        throw new Exception(searchResponse.OriginalException.Message);
                    }
                }
            }

            return searchResponse.Documents.ToList();
        }

        public ViewModels.dbo.PessoaConsultaIndexada BuscaParticipantesPorId(string id)
        {
            // The response is not checked for validity here. UpdateParticipante treats a null
            // body, or one with an empty GUID, as "not indexed yet".
            var pessoa = elasticClient.Source<ViewModels.dbo.PessoaConsultaIndexada>(id, s => s.Index(indicePessoa));

            return pessoa.Body;
        }

        public GenericSimpleResult InsertParticipante(ViewModels.dbo.PessoaConsultaIndexada pessoa)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // Unlike the search, failures here are not thrown. They are reported through
                // Success and Message on the returned result.
                var response = elasticClient.Index(pessoa, i => i.Index(indicePessoa));

                if (response.IsValid)
                {
                    result.Success = true;
                }
                else
                {
                    if (response.ApiCall.OriginalException != null)
                    {
                        result.Message = response.ApiCall.OriginalException.Message;
                    }
                    else
                    {
                        // With no exception, the failure came back from the request itself, so the
                        // client's debug text is kept as the message.
                        result.Message = response.ApiCall.DebugInformation;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the client are caught and turned into a message, so callers
                // only see a failed result.
                result.Message = InnerException.Exception(ex, false);
            }

            return result;
        }

        public GenericSimpleResult UpdateParticipante(ViewModels.dbo.PessoaConsultaIndexada pessoa)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // This existence check decides between inserting and updating. The document's ID
                // is passed as a string.
                var p = BuscaParticipantesPorId(pessoa.ID.ToString());

                // An empty GUID is treated the same as a missing document, so the record is
                // indexed from scratch.
                if (p == null || p.GUID == Guid.Empty)
                {
                    // On insert, the result copies only the insertion's success or message.
                    var insercao = InsertParticipante(pessoa);
                    if (insercao.Success)
                    {
                        result.Success = true;
                    }
                    else
                    {
                        result.Message = insercao.Message;
                    }
                }
                else
                {
                    // A partial update merges the given object's fields into the document stored
                    // under pessoa.ID. It needs that document to exist, which is why the lookup
                    // above runs first.
                    var response = elasticClient.Update<ViewModels.dbo.PessoaConsultaIndexada, object>(DocumentPath<ViewModels.dbo.PessoaConsultaIndexada>.Id(pessoa.ID), i => i.Index(indicePessoa).Doc(pessoa));

                    if (response.IsValid)
                    {
                        result.Success = true;
                    }
                    else
                    {
                        if (response.ApiCall.OriginalException != null)
                        {
                            result.Message = response.ApiCall.OriginalException.Message;
                        }
                        else
                        {
                            result.Message = response.ApiCall.DebugInformation;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex, false);
            }

            return result;
        }


        /// <summary>
        /// Flat fields are copied one to one. Address and contact columns come from the indexed
        /// model's BuscaEndereco* and BuscaContato properties, not from the nested collections.
        /// </summary>
        public List<ParticipanteViewModel> ConverteIndexadaEmViewModelLista(List<PessoaConsultaIndexada> itens)
        {
            return itens.Select(s => new ParticipanteViewModel()
            {
                ID = s.ID,
                Codigo = s.Codigo,
                Nome = s.Nome,
                Ativo = s.Ativo,
                CNPJ = s.CNPJ,
                CPF = s.CPF,
                Cliente = s.Cliente,
                Fornecedor = s.Fornecedor,
                Colaborador = s.Colaborador,
                Tipo = s.Tipo,
                Transportador = s.Transportador,
                Logradouro = s.BuscaEnderecoLogradouro,
                Bairro = s.BuscaEnderecoBairro,
                Numero = s.BuscaEnderecoNumero,
                CEP = s.BuscaEnderecoCEP,
                Municipio = s.BuscaEnderecoMunicipio,
                UF = s.BuscaEnderecoUF,
                ContatoTelefone = s.BuscaContato
            }).ToList();
        }

        /// <summary>
        /// Returns the message of the call's exception, or an empty string when the call carries
        /// none.
        /// </summary>
        public string Exception(IApiCallDetails apiCall)
        {
            if (apiCall.OriginalException != null)
            {
                return apiCall.OriginalException.Message;
            }

            return "";
        }
    }
}
