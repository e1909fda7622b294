/*
 * Imports users from the server into the context's Users set, linking each user to the given
 * company and establishment. For each user it also resolves the permission group and the linked
 * person through GrupoPermissaoServico and ParticipanteServico, which import those records when
 * they are missing, and then it saves the user. BuscaOuCriacaoPorGuid looks up a user by string
 * Id, fetches the user through ObterPorId on a miss, and imports it with the first local
 * establishment. ObterPorId takes the guid as a string and, unlike the base helper, throws on any
 * non-OK response.
 */
using Models;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Infra.Resource;
using Repository.dbo;
using Models.dbo;
using Newtonsoft.Json;
using Repository.Seguranca;
using RestSharp;
using ViewModels;
using ServiceImport.Cadastro;

namespace ServiceImport.Seguranca
{
    public class UsuarioServico : BaseServico
    {
        public UsuarioServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public UsuarioServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<Usuario> retornoObjetos, long estabelecimentoId)
        {
            try
            {
                // An empty list triggers a full fetch; a failed fetch throws the response text,
                // which the catch below wraps with a "Usuário: " prefix.
                if (!retornoObjetos.Any())
                {
                    var result = ObterDados("/api/SincronizaUsuario/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Usuario>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (var item in retornoObjetos)
                {
                    bool add = false;
                    // Users are matched on their string Id, and a new instance is flagged so that
                    // it is added only once.
                    Usuario usuario = _context.Users.FirstOrDefault(x => x.Id == item.Id);
                    if (usuario == null)
                    {
                        usuario = new Usuario();
                        add = true;
                    }

                    usuario.Id = item.Id;
                    usuario.GUID = item.GUID;
                    // Convert.ToDateTime parses the text with the current culture: null gives
                    // DateTime.MinValue, and unparseable text throws and stops the remaining
                    // users.
                    usuario.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                    usuario.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    usuario.EmpresaID = empresa.ID;
                    usuario.EstabelecimentoID = estabelecimentoId;
                    usuario.Email = item.Email;
                    usuario.EmailConfirmed = item.EmailConfirmed;
                    usuario.PasswordHash = item.PasswordHash;
                    usuario.SecurityStamp = item.SecurityStamp;
                    usuario.PhoneNumber = item.PhoneNumber;
                    usuario.PhoneNumberConfirmed = item.PhoneNumberConfirmed;
                    usuario.TwoFactorEnabled = item.TwoFactorEnabled;
                    usuario.LockoutEndDateUtc = item.LockoutEndDateUtc;
                    usuario.LockoutEnabled = item.LockoutEnabled;
                    usuario.AccessFailedCount = item.AccessFailedCount;
                    usuario.UserName = item.UserName;

                    // The group service is built on this same context, so a group it imports is
                    // saved in the context this user is written to.
                    var gpSericce = new GrupoPermissaoServico(_context, _caminhoServidor, _guid, _token);
                    // GrupoPermissaoID must be a parseable guid; a null or malformed value throws.
                    var gpID = Guid.Parse(item.GrupoPermissaoID);
                    // This call imports the group locally when it is missing, before the user is
                    // saved pointing at its Id.
                    var gp = gpSericce.BuscaOuCriacaoPorGuid(empresa, gpID);
                    usuario.GrupoPermissaoID = item.GrupoPermissaoID;

                    // An empty PessoaGUID, or a person the lookup cannot return, leaves the user
                    // with no PessoaID.
                    if (string.IsNullOrEmpty(item.PessoaGUID))
                    {
                        usuario.PessoaID = null;
                    }
                    else
                    {
                        var guidPessoa = Guid.Parse(item.PessoaGUID);
                        var partSericce = new ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                        Pessoa pessoa = partSericce.BuscaOuCriacaoPorGuid(empresa, guidPessoa);
                        if (pessoa != null)
                        {
                            usuario.PessoaID = pessoa.ID;
                        }
                        else
                        {
                            usuario.PessoaID = null;
                        }
                    }

                    usuario.ResponsavelEmpresa = item.ResponsavelEmpresa;
                    usuario.Ativo = item.Ativo;
                    usuario.Portal = item.Portal;
                    usuario.ModuloAcessoID = item.ModuloAcessoID;
                    usuario.ModuloTelaID = item.ModuloTelaID;
                    usuario.MenuID = item.MenuID;
                    usuario.ModuloID = item.ModuloID;
                    
                    if (add)
                    {
                        _context.Users.Add(usuario);
                    }
                    // Each user is saved on its own, after the group and person lookups have
                    // already saved their records.
                    _context.Save();
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Usuário: " + InnerException.Exception(ex));
            }
        }

        public Usuario BuscaOuCriacaoPorGuid(Empresa empresa, string guid)
        {
            Usuario usuario = _context.Users.FirstOrDefault(x => x.Id == guid);
            if (usuario != null)
            {
                return usuario;
            }

            // The first establishment found is the one given to the imported user; if the set is
            // empty, the ID access below throws.
            var estabelecimento = _context.Estabelecimento.FirstOrDefault();
            // ObterPorId throws on a non-OK reply, so a server failure surfaces here instead of as
            // text passed to the JSON parser.
            var objetoRetorno = JsonConvert.DeserializeObject<List<Usuario>>(ObterPorId("SincronizaUsuario", empresa.GUID, guid));
            if (!objetoRetorno.Any())
            {
                return null;
            }
            Sincroniza(empresa, objetoRetorno.ToList(), estabelecimento.ID);
            // Sincroniza returns nothing, so the user is read again here; this is null if nothing
            // with that Id was saved.
            usuario = _context.Users.FirstOrDefault(x => x.Id == guid);
            return usuario;
        }

        public string ObterPorId(string endereco, Guid EmpresaGuid, string guid)
        {
            // Same route as the base ObterPorGuid, but the record id arrives as a string and goes
            // into the query unchanged.
            var client = new RestClient($"{_caminhoServidor}/api/{endereco}" + $"/ObterPorGuid?guidEmpresa={EmpresaGuid.ToString()}&guid={guid}");
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", $"bearer {_token}");
            IRestResponse response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Content;
            }

            // A non-OK status throws, with the status description and the body as the message.
            throw new Exception(response.StatusDescription + " - " + response.Content);
        }
    }
}
