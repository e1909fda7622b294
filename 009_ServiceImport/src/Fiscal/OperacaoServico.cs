/*
 * Copies fiscal operations from the server into the local database, matching rows by GUID. The
 * rows come from the list passed in or, when that list is empty, from the server's full set.
 * Sincroniza overwrites each operation's scalar fields, resolves its price through the price
 * service, reconciles its user links and then saves it before moving to the next one.
 * BuscaOuCriacaoPorGuid answers from the local table first. Only on a miss does it fetch that
 * single operation, run it through Sincroniza and read it back. The nested services get the same
 * context, so rows they add or save are visible to the lookups that follow.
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

    public class OperacaoServico : BaseServico
    {
        public OperacaoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public OperacaoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<Operacao> retornoObjetos)
        {
            try
            {
                // An empty list means sync everything: the full set is requested and its JSON
                // Message is deserialized. A failed request throws before any operation is
                // touched.
                if (!retornoObjetos.Any())
                {
                    GenericSimpleResult result = ObterDados("/api/SincronizaOperacao/GetTodos?guid=");
                    if (result.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Operacao>>(result.Message);
                    }
                    else
                    {
                        throw new Exception(result.Message);
                    }
                }

                foreach (Operacao objetoRetornado in retornoObjetos)
                {
                    // An existing row is matched by GUID. When none matches, a new detached
                    // instance is filled in and is only added to the context further down, after
                    // its children are in place.
                    Guid guid = Guid.Parse(objetoRetornado.GUID.ToString());
                    Operacao objetoExiste = _context.Operacao.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new Operacao();

                    // Every field is overwritten on each pass, so the server's values win.
                    // EmpresaID always becomes the company passed in, whatever the server row
                    // held.
                    objetoExiste.Edicao = Convert.ToDateTime(objetoRetornado.EdicaoFormatado);
                    objetoExiste.Ativo = objetoRetornado.Ativo;
                    objetoExiste.Nome = objetoRetornado.Nome;
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Modelo = objetoRetornado.Modelo;
                    objetoExiste.Tipo = objetoRetornado.Tipo;
                    objetoExiste.AtualizaEstoque = objetoRetornado.AtualizaEstoque;
                    objetoExiste.GeraFinanceiro = objetoRetornado.GeraFinanceiro;
                    objetoExiste.VenderSemEstoque = objetoRetornado.VenderSemEstoque;
                    objetoExiste.Caixa = objetoRetornado.Caixa;
                    objetoExiste.DescontoTotal = objetoRetornado.DescontoTotal;
                    objetoExiste.EncargoTotal = objetoRetornado.EncargoTotal;
                    objetoExiste.FreteTotal = objetoRetornado.FreteTotal;

                    // If the price cannot be resolved, PrecoID keeps its previous value: the old
                    // price for an existing row, or the default for a new one. Guid.Parse throws
                    // on a malformed PrecoGuid, and the catch below wraps that error.
                    Guid precoGuid = Guid.Parse(objetoRetornado.PrecoGuid);
                    ServiceImport.Movimentacao.PrecoServico precoServico = new Movimentacao.PrecoServico(_context, _caminhoServidor, _guid, _token);
                    var precoExiste = precoServico.BuscaOuCriacaoPorGuid(empresa, precoGuid);
                    if (precoExiste != null)
                    {
                        objetoExiste.PrecoID = precoExiste.ID;
                    }

                    // Deletes local user links whose GUID is absent from the server's list.
                    // Walking backwards keeps the indices still to be visited valid if a removal
                    // also drops the link from the collection. Example: local links A, B and C
                    // against server links A and C removes only B.
                    for (int i = objetoExiste.OperacaoUsuario.Count - 1; i >= 0; i--)
                    {
                        if (objetoRetornado.OperacaoUsuario.All(x => x.GUID != objetoExiste.OperacaoUsuario.ElementAt(i).GUID))
                        {
                            _context.OperacaoUsuario.Remove(objetoExiste.OperacaoUsuario.ElementAt(i));
                        }
                    }

                    ServiceImport.Seguranca.UsuarioServico usuarioServico = new Seguranca.UsuarioServico(_context, _caminhoServidor, _guid, _token);
                    foreach (OperacaoUsuario opUsuario in objetoRetornado.OperacaoUsuario)
                    {
                        // A matched link is updated in place. An unmatched one is created and
                        // attached to the collection only while its ID is still 0, so a link that
                        // is already stored is never added twice.
                        OperacaoUsuario objItemExiste = objetoExiste.OperacaoUsuario.FirstOrDefault(x => x.GUID == opUsuario.GUID);
                        if (objItemExiste == null)
                            objItemExiste = new OperacaoUsuario();

                        objItemExiste.GUID = opUsuario.GUID;

                        var usuarioExiste = usuarioServico.BuscaOuCriacaoPorGuid(empresa, opUsuario.UsuarioID);
                        if (usuarioExiste != null)
                        {
                            objItemExiste.UsuarioID = usuarioExiste.Id;
                        }

                        if (objItemExiste.ID == 0)
                        {
                            objetoExiste.OperacaoUsuario.Add(objItemExiste);
                        }
                    }

                    // Inclusao and GUID are written only for a row not yet stored, so an existing
                    // row keeps its creation time and identity.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(objetoRetornado.InclusaoFormatado);
                        objetoExiste.GUID = objetoRetornado.GUID;
                        _context.Operacao.Add(objetoExiste);
                    }

                    // Because each operation is saved on its own, if a later item throws, the
                    // operations before it have already gone through Save.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the loop is rethrown with the entity name as a prefix, including
                // failures raised by the nested price and user services.
                throw new Exception($"Operação: {InnerException.Exception(ex, false)}");
            }
        }

        public Operacao BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var operacaoExiste = _context.Operacao.FirstOrDefault(x => x.GUID == guid);

            if (operacaoExiste != null)
            {
                return operacaoExiste;
            }

            // This is reached only on a local miss. The server is queried with the company GUID
            // and the requested GUID.
            var resultado = ObterPorGuid($"SincronizaOperacao", empresa.GUID, guid);

            var retornoOperacao = JsonConvert.DeserializeObject<List<Operacao>>(resultado);

            // An empty answer returns null here instead of reaching Sincroniza, because an empty
            // list would make Sincroniza download the full set.
            if (!retornoOperacao.Any())
            {
                return null;
            }
            Sincroniza(empresa, retornoOperacao.ToList());

            // Re-reads the table after Sincroniza, so the result is the stored entity, or null if
            // the server's list did not contain this GUID.
            return _context.Operacao.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
