/*
 * Copies checkout registers from the server into the local database, matching each record by GUID
 * and either updating it or adding it. Sincroniza maps each register's scalar fields. It then
 * resolves each referenced establishment, operation, printer and financial account through that
 * entity's own service, which may import it first. It then reconciles two child collections, users
 * and configurations. BuscaOuCriacaoPorGuid returns a local register and imports it from the
 * server when it is missing. Every service built here shares this instance's context, server path,
 * guid and token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Models;
using Models.Movimentacao;
using ServiceImport.Configuracao;
using ServiceImport.Financeiro;
using ServiceImport.Fiscal;
using ServiceImport.Seguranca;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace ServiceImport.Movimentacao
{
    /// <summary>
    /// Every dependent service it creates gets the same _context, so all imported rows belong to
    /// one unit of work.
    /// </summary>
    public class FrenteCaixaServico : BaseServico
    {
        public FrenteCaixaServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// The ref overload passes the context on by value, so it behaves the same as the other
        /// constructor.
        /// </summary>
        public FrenteCaixaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }


        /// <summary>
        /// Upserts the given registers, or every register on the server when the list is empty.
        /// Each register is saved as soon as it is processed, so if a later item throws, the
        /// earlier ones stay stored.
        /// </summary>
        public void Sincroniza(Models.dbo.Empresa empresa, List<FrenteCaixa> retornoObjetos)

        {
            try
            {          
                // An empty list means a full sync. A non-empty list is used as given, which is how
                // BuscaOuCriacaoPorGuid imports a single record.
                if (!retornoObjetos.Any())
                {
                    // A failed call is raised with the server's message and then wrapped by the
                    // catch below.
                    GenericSimpleResult resultadoApi = ObterDados("/api/SincronizaFrenteCaixa/GetTodos?guid=");
                    if (resultadoApi.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<FrenteCaixa>>(resultadoApi.Message);
                    else
                        throw new Exception(resultadoApi.Message);
                }

                foreach (var item in retornoObjetos)
                {
                    var vazio = false;
                    // The lookup uses the GUID alone and does not filter by EmpresaID. A matching
                    // row is therefore moved to this empresa by the assignment below.
                    var objetoExiste = _context.FrenteCaixa.FirstOrDefault(x => x.GUID == item.GUID);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new FrenteCaixa();
                        vazio = true;
                    }

                    {
                        // The GUID is set on both new and existing rows. For an existing row it is
                        // the same value it was matched on.
                        objetoExiste.GUID = item.GUID;
                        objetoExiste.EmpresaID = empresa.ID;
                        objetoExiste.Nome = item.Nome;
                        objetoExiste.Ativo = item.Ativo;
                        // TimeSpan.Parse throws on text it cannot read, for example "25:00". That
                        // aborts the whole run through the catch block.
                        objetoExiste.Abertura = TimeSpan.Parse(item.AberturaFormatado);
                        objetoExiste.Fechamento = TimeSpan.Parse(item.FechamentoFormatado);
                        objetoExiste.Numero = item.Numero;
                        objetoExiste.Tipo = item.Tipo;
                        objetoExiste.ValorSangria = item.ValorSangria;
                        objetoExiste.VersaoMobile = item.VersaoMobile;

                        //*Estabelecimento*//
                        {
                            // An empty GUID clears the link. If the lookup returns null, the
                            // previous EstabelecimentoID and EstabelecimentoNome are kept.
                            if (!string.IsNullOrEmpty(item.EstabelecimentoGUID))
                            {
                                var guidEstabelecimento = Guid.Parse(item.EstabelecimentoGUID);
                                var estabelecimentoServico = new EmpresaServico(_context, _caminhoServidor, _guid,_token);
                                var estabelecimento = estabelecimentoServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, guidEstabelecimento);

                                if (estabelecimento != null)
                                {
                                    objetoExiste.EstabelecimentoID = estabelecimento.ID;
                                    objetoExiste.EstabelecimentoNome = estabelecimento.Nome;
                                    
                                }
                            }
                            else
                            {
                                objetoExiste.EstabelecimentoID = null;
                            }
                        }

                        //*Operacao*//
                        {
                            // This follows the same rule as the establishment: an empty GUID sets
                            // null, and a null lookup result keeps the old ID.
                            if (!string.IsNullOrEmpty(item.OperacaoGUID))
                            {
                                var guidOperacao = Guid.Parse(item.OperacaoGUID);
                                var opreacaoServico = new OperacaoServico(_context, _caminhoServidor, _guid, _token);
                                var operacao = opreacaoServico.BuscaOuCriacaoPorGuid(empresa, guidOperacao);

                                if (operacao != null)
                                {
                                    objetoExiste.OperacaoID = operacao.ID;
                                }
                            }
                            else
                            {
                                objetoExiste.OperacaoID = null;
                            }

                            //*operacao Secundaria*//
                            {
                                // The secondary operation is resolved through a second
                                // OperacaoServico in the same way as the primary one.
                                if (!string.IsNullOrEmpty(item.OperacaoSecundariaGUID))
                                {
                                    var guidOperacao = Guid.Parse(item.OperacaoSecundariaGUID);
                                    var opreacaoServico = new OperacaoServico(_context, _caminhoServidor, _guid, _token);
                                    var operacao = opreacaoServico.BuscaOuCriacaoPorGuid(empresa, guidOperacao);

                                    if (operacao != null)
                                    {
                                        objetoExiste.OperacaoSecundariaID = operacao.ID;
                                    }
                                }
                                else
                                {
                                    objetoExiste.OperacaoSecundariaID = null;
                                }
                            }
                        }

                        //*Impressora*//
                        {
                            // An empty printer GUID clears ImpressoraID. A null lookup result
                            // leaves it unchanged.
                            if (!string.IsNullOrEmpty(item.ImpressoraGUID))
                            {
                                var guidImpressora = Guid.Parse(item.ImpressoraGUID);
                                var impressoraServico = new ImpressoraServico(_context, _caminhoServidor, _guid, _token);
                                var impressora = impressoraServico.BuscaOuCriacaoPorGuid(empresa, guidImpressora);
                                if (impressora != null)
                                {
                                    objetoExiste.ImpressoraID = impressora.ID;
                                }
                            }
                            else
                            {
                                objetoExiste.ImpressoraID = null;
                            }
                        }

                        //* Conta Financeira*//
                        {
                            // Unlike the blocks above, an empty account GUID leaves
                            // ContaFinanceiraID and ContaFinanceiraNome untouched rather than
                            // setting null.
                            if (!string.IsNullOrEmpty(item.ContaFinanceiraGUID))
                            {
                                var guid = Guid.Parse(item.ContaFinanceiraGUID);
                                var servico = new ContaFinanceiraServico(_context, _caminhoServidor, _guid, _token);
                                var financeiro = servico.BuscaOuCriacaoPorGuid(empresa, guid);
                                if (financeiro != null)
                                {
                                    objetoExiste.ContaFinanceiraID = financeiro.ID;
                                    objetoExiste.ContaFinanceiraNome = financeiro.Nome;
                                }
                            }
                        }

                        // Usuarios


                        for (var i = objetoExiste.FrenteCaixaUsuario.Count - 1; i >= 0; i--)
                        {
                            // Walking the list from the last index down keeps earlier indexes
                            // valid if a removal shrinks the collection. A local user link whose
                            // GUID is absent from the server list is removed from the context.
                            if (item.FrenteCaixaUsuario.All(x => x.GUID != objetoExiste.FrenteCaixaUsuario.ElementAt(i).GUID))
                            {
                                _context.FrenteCaixaUsuario.Remove(objetoExiste.FrenteCaixaUsuario.ElementAt(i));
                            }


                        }

                        // Each server user link is matched by GUID. A link with no match is
                        // created empty and then filled.
                        foreach (var frenteCaixaUsuario in item.FrenteCaixaUsuario)
                        {
                            var frenteCaixaUsuarioAtualizado = objetoExiste.FrenteCaixaUsuario.FirstOrDefault(x => x.GUID == frenteCaixaUsuario.GUID);
                            if (frenteCaixaUsuarioAtualizado == null)
                                frenteCaixaUsuarioAtualizado = new FrenteCaixaUsuario();

                            // The user is looked up or imported by UsuarioID before the link is
                            // written. The returned object is not used, and UsuarioID is copied as
                            // received.
                            var usuario = new UsuarioServico(_context, _caminhoServidor, _guid, _token);
                            usuario.BuscaOuCriacaoPorGuid(empresa, frenteCaixaUsuario.UsuarioID);


                            frenteCaixaUsuarioAtualizado.GUID = frenteCaixaUsuario.GUID;
                            frenteCaixaUsuarioAtualizado.UsuarioID = frenteCaixaUsuario.UsuarioID;

                            // A link with ID 0 has not been stored yet, so it is attached to the
                            // parent collection. Existing links are already tracked.
                            if (frenteCaixaUsuarioAtualizado.ID == 0)
                                objetoExiste.FrenteCaixaUsuario.Add(frenteCaixaUsuarioAtualizado);

                        }

                        //Configuracoes

                        for (var i = objetoExiste.FrenteCaixaConfiguracao.Count - 1; i >= 0; i--)
                        {
                            // Configurations go through the same reverse-order removal as users,
                            // matched by GUID.
                            if (item.FrenteCaixaConfiguracao.All(x => x.GUID != objetoExiste.FrenteCaixaConfiguracao.ElementAt(i).GUID))
                            {
                                _context.FrenteCaixaConfiguracao.Remove(objetoExiste.FrenteCaixaConfiguracao.ElementAt(i));
                            }


                        }

                        // Each server configuration is matched by GUID. Existing ones may be
                        // skipped, and new ones are always written.
                        foreach (var configuracao in item.FrenteCaixaConfiguracao)
                        {

                            var configuracaoAtualizado = objetoExiste.FrenteCaixaConfiguracao.FirstOrDefault(x => x.GUID == configuracao.GUID);
                            if (configuracaoAtualizado == null)
                                configuracaoAtualizado = new FrenteCaixaConfiguracao();
                            else
                            {
                                // If the local Edicao is later than the server's EdicaoAPI, the
                                // local copy wins and the configuration is skipped entirely.
                                // Convert.ToDateTime throws on unreadable text.
                                DateTime edicaoApi = Convert.ToDateTime(configuracao.EdicaoAPI);
                                if (configuracaoAtualizado.Edicao > edicaoApi)
                                    continue;
                            }

                            configuracaoAtualizado.Ativo = configuracao.Ativo;
                            configuracaoAtualizado.GUID = configuracao.GUID;
                            configuracaoAtualizado.Ambiente = configuracao.Ambiente;
                            configuracaoAtualizado.Modelo = configuracao.Modelo;
                            configuracaoAtualizado.FormaEmissao = configuracao.FormaEmissao;
                            configuracaoAtualizado.Versao = configuracao.Versao;


                            // Numero only moves forward. For example, local 500 and server 480
                            // keeps 500.
                            var configuracaoNumero = Convert.ToInt64(configuracao.Numero);
                            var numeroAtualizado = Convert.ToInt64(configuracaoAtualizado.Numero);

                            if (configuracaoNumero > numeroAtualizado)
                            {
                                configuracaoAtualizado.Numero = configuracao.Numero;
                            }

                            var configuracaoSerie  = Convert.ToInt64(configuracao.Serie);
                            var serieAtualizado = Convert.ToInt64(configuracaoAtualizado.Serie);

                            // A higher Serie replaces both Serie and Numero, so the count restarts
                            // with the new series. For example, local Serie 1 and Numero 500
                            // against server Serie 2 and Numero 1: the check above keeps 500, then
                            // this branch sets Serie to 2 and Numero to 1.
                            if (configuracaoSerie > serieAtualizado)
                            {
                                configuracaoAtualizado.Serie = configuracao.Serie;
                                configuracaoAtualizado.Numero = configuracao.Numero;
                            }

                            // A configuration with ID 0 is new and is attached here, after its
                            // fields are set.
                            if (configuracaoAtualizado.ID == 0)
                                objetoExiste.FrenteCaixaConfiguracao.Add(configuracaoAtualizado);
                        }
                        //Fim

                        if (vazio)
                            _context.FrenteCaixa.Add(objetoExiste);
                    }
                    // Saving happens once per register, after the parent has been added when it
                    // was new. That lets the lookup on the next iteration find rows inserted here.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // Every failure, including server errors and parse errors, is rethrown as a plain
                // Exception whose text starts with "Frente de caixa :".
                throw new Exception("Frente de caixa :" + InnerException.Exception(e));
            }
        }

        /// <summary>
        /// Imoprta localmente caso nao exista na base local
        /// </summary>
        /// <param name="empresa"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public FrenteCaixa BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            // A local hit returns at once with no server call.
            var objeto = _context.FrenteCaixa.FirstOrDefault(x => x.GUID == guid);
            if (objeto != null)
                return objeto;

            // Fetches only the register with this GUID for the company, as a JSON list.
            var json = ObterPorGuid("SincronizaFrenteCaixa", empresa.GUID, guid);
            var objetos = JsonConvert.DeserializeObject<List<FrenteCaixa>>(json);
            // Passing the fetched list stops Sincroniza from downloading every register. If the
            // server returns an empty list, Sincroniza would download all of them instead.
            if (!objetos.Any())
                return null;
            // Sincroniza runs the full upsert for the fetched records, so the register's
            // references and children are imported as well.
            Sincroniza(empresa, objetos.ToList());
            // The register is read again from the context so the caller gets the tracked, saved
            // entity.
            return _context.FrenteCaixa.FirstOrDefault(x => x.GUID == guid);
        }
    
    }
}
