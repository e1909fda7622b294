/*
 * Imports financial accounts from the server into the local database, matched by GUID, together
 * with three child lists: billing agents, establishments and users. Sincroniza upserts each
 * account. It overwrites scalar and bank fields, looks up the bank locally by code, and reconciles
 * each child list by GUID, deleting rows the server no longer lists and updating or adding the
 * rest, before saving the account. Establishments and users are resolved through EmpresaServico
 * and UsuarioServico on the same _context. BuscaOuCriacaoPorGuid checks locally first and, only on
 * a miss, fetches the one account and feeds it to Sincroniza.
 */
using Infra.Resource;
using Infra.Security;
using Models;
using Models.dbo;
using Models.Financeiro;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Financeiro
{
    public class ContaFinanceiraServico : BaseServico
    {
        public ContaFinanceiraServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// The context is taken by ref but only passed on, so this behaves like the constructor
        /// above.
        /// </summary>
        public ContaFinanceiraServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Sincroniza ContaFinanceira entre Servidor-Local
        /// </summary>
        /// <param name="empresa">Empresa que será sincronizada</param>
        /// <param name="retornoObjetos">lista vazia para sincronização</param>
        public void Sincroniza(Empresa empresa, List<ContaFinanceira> retornoObjetos)
        {
            try
            {
                #region Busca Dados Online
                // Only an empty list triggers the GetTodos request. The reassignment is local, so
                // the caller's list is not filled. A failed reply throws with the server's
                // message, which the catch below labels.
                if (!retornoObjetos.Any())
                {
                    var dados = ObterDados("/api/SincronizaContaFinanceira/GetTodos?guid=");

                    //Verifica se retornou com sucesso
                    if (dados.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<ContaFinanceira>>(dados.Message);
                    else
                        throw new Exception(dados.Message);
                }
                #endregion Busca Dados Online
                #region Salva no Banco
                foreach (var item in retornoObjetos)
                {
                    // The GUID is the match key. Without a local row a new account is built, but
                    // it is attached only at the end.
                    var guid = Guid.Parse(item.GUID.ToString());
                    var objetoExiste = _context.ContaFinanceira.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new ContaFinanceira();

                    #region Atributos
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.Nome = item.Nome;
                    // EmpresaID comes from the company passed in, not from the server record.
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Ativo = item.Ativo;
                    objetoExiste.Status = item.Status;
                    if (!string.IsNullOrEmpty(item.BancoCodigo))
                    {
                        // The bank is matched only against the local Banco table by code, with no
                        // server request. An empty code, a null code and a code with no local row
                        // all leave BancoID null. Example: a code known to the server but absent
                        // locally gives null.
                        var objBanco = _context.Banco.FirstOrDefault(f => f.Codigo == item.BancoCodigo);

                        if (objBanco != null)
                            objetoExiste.BancoID = objBanco.ID;
                        else
                            objetoExiste.BancoID = null;
                    }
                    else
                        objetoExiste.BancoID = null;
                    objetoExiste.ContaBancaria = item.ContaBancaria;
                    objetoExiste.ContaBancariaAgencia = item.ContaBancariaAgencia;
                    objetoExiste.ContaBancariaAgenciaDV = item.ContaBancariaAgenciaDV;
                    objetoExiste.ContaBancariaConta = item.ContaBancariaConta;
                    objetoExiste.ContaBancariaContaDV = item.ContaBancariaContaDV;
                    objetoExiste.ContaBancariaGerente = item.ContaBancariaGerente;
                    objetoExiste.ContaBancariaOperacao = item.ContaBancariaOperacao;
                    objetoExiste.ContaBancariaTelefone = item.ContaBancariaTelefone;
                    objetoExiste.ContaBancariaTipo = item.ContaBancariaTipo;
                    objetoExiste.ContaCaixaPDV = item.ContaCaixaPDV;
                    #endregion Atributos

                    #region ContaFinanceiraAgenteCobrador

                    //Deletar
                    for (int i = objetoExiste.ContaFinanceiraAgenteCobrador.Count - 1; i >= 0; i--)
                    {
                        //Não possui mais GUID na lista, pode deletar pois foi deletado em outro local / Conferencia deletar se existir em outro momento
                        if (item.ContaFinanceiraAgenteCobrador.All(x => x.GUID != objetoExiste.ContaFinanceiraAgenteCobrador.ElementAt(i).GUID))
                        {
                            // Billing agents whose GUID is gone from the server record are
                            // removed. Iterating from the last index keeps unvisited indexes valid
                            // if removal shrinks the collection. The same delete-then-upsert
                            // pattern repeats for establishments and users below.
                            _context.ContaFinanceiraAgenteCobrador.Remove(objetoExiste.ContaFinanceiraAgenteCobrador.ElementAt(i));
                        }
                    }

                    //Criar
                    foreach (var agenteCobrador in item.ContaFinanceiraAgenteCobrador)
                    {
                        // The lookup is limited to this account's agents; a miss builds a new row.
                        var contaFinanceiraAgenteCobrador = objetoExiste.ContaFinanceiraAgenteCobrador.FirstOrDefault(x => x.GUID == agenteCobrador.GUID);

                        if (contaFinanceiraAgenteCobrador == null)
                            contaFinanceiraAgenteCobrador = new ContaFinanceiraAgenteCobrador();

                        contaFinanceiraAgenteCobrador.GUID = agenteCobrador.GUID;
                        contaFinanceiraAgenteCobrador.Aceite = agenteCobrador.Aceite;
                        contaFinanceiraAgenteCobrador.Ativo = agenteCobrador.Ativo;
                        contaFinanceiraAgenteCobrador.Carteira = agenteCobrador.Carteira;
                        contaFinanceiraAgenteCobrador.Cedente = agenteCobrador.Cedente;
                        contaFinanceiraAgenteCobrador.CedenteCNPJ = agenteCobrador.CedenteCNPJ;
                        contaFinanceiraAgenteCobrador.CedenteNome = agenteCobrador.CedenteNome;
                        contaFinanceiraAgenteCobrador.Convenio = agenteCobrador.Convenio;
                        contaFinanceiraAgenteCobrador.CustoEmissao = agenteCobrador.CustoEmissao;
                        contaFinanceiraAgenteCobrador.Instrucoes = agenteCobrador.Instrucoes;
                        contaFinanceiraAgenteCobrador.LocalPagamento = agenteCobrador.LocalPagamento;
                        contaFinanceiraAgenteCobrador.Especie = agenteCobrador.Especie;
                        contaFinanceiraAgenteCobrador.Modelo = agenteCobrador.Modelo;
                        contaFinanceiraAgenteCobrador.Tipo = agenteCobrador.Tipo;
                        contaFinanceiraAgenteCobrador.Token = agenteCobrador.Token;

                        // An empty or null Especie from the server is stored as "R$", so every
                        // agent written here has a value.
                        if (string.IsNullOrEmpty(contaFinanceiraAgenteCobrador.Especie))
                        {
                            contaFinanceiraAgenteCobrador.Especie = "R$";
                        }

                        // ID 0 marks an agent not yet stored. Existing agents are tracked and only
                        // need the field updates above.
                        if (contaFinanceiraAgenteCobrador.ID == 0)
                            objetoExiste.ContaFinanceiraAgenteCobrador.Add(contaFinanceiraAgenteCobrador);
                    }
                    #endregion ContaFinanceiraAgenteCobrador

                    #region ContaFinanceiraEstabelecimento

                    //Deletar
                    for (int i = objetoExiste.ContaFinanceiraEstabelecimento.Count - 1; i >= 0; i--)
                    {
                        //Não possui mais GUID na lista, pode deletar pois foi deletado em outro local / Conferencia deletar se existir em outro momento
                        if (item.ContaFinanceiraEstabelecimento.All(x => x.GUID != objetoExiste.ContaFinanceiraEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.ContaFinanceiraEstabelecimento.Remove(objetoExiste.ContaFinanceiraEstabelecimento.ElementAt(i));
                        }
                    }

                    //Criar
                    foreach (var agenteCobrador in item.ContaFinanceiraEstabelecimento)
                    {
                        var contaFinanceiraEstabelecimento = objetoExiste.ContaFinanceiraEstabelecimento.FirstOrDefault(x => x.GUID == agenteCobrador.GUID);

                        if (contaFinanceiraEstabelecimento == null)
                            contaFinanceiraEstabelecimento = new ContaFinanceiraEstabelecimento();

                        contaFinanceiraEstabelecimento.GUID = agenteCobrador.GUID;

                        //Estabelecimento
                        var guidEstabelecimento = System.Guid.Parse(agenteCobrador.EstabelecimentoGUID);
                        // Guid.Parse on the previous line throws for a null or malformed
                        // EstabelecimentoGUID, which ends the loop through the catch.
                        // EmpresaServico finds the establishment locally or pulls it from the
                        // server. When it returns null, EstabelecimentoID is left unchanged.
                        var estabelecimento = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token).BuscaOuCriacaoEstabelecimentoPorGuid(empresa, guidEstabelecimento);
                        if (estabelecimento != null)
                            contaFinanceiraEstabelecimento.EstabelecimentoID = estabelecimento.ID;

                        if (contaFinanceiraEstabelecimento.ID == 0)
                            objetoExiste.ContaFinanceiraEstabelecimento.Add(contaFinanceiraEstabelecimento);
                    }
                    #endregion ContaFinanceiraEstabelecimento

                    #region ContaFinanceiraUsuario

                    //Deletar
                    for (int i = objetoExiste.ContaFinanceiraUsuario.Count - 1; i >= 0; i--)
                    {
                        //Não possui mais GUID na lista, pode deletar pois foi deletado em outro local / Conferencia deletar se existir em outro momento
                        if (item.ContaFinanceiraUsuario.All(x => x.GUID != objetoExiste.ContaFinanceiraUsuario.ElementAt(i).GUID))
                        {
                            // User links missing from the server record are removed the same way.
                            _context.ContaFinanceiraUsuario.Remove(objetoExiste.ContaFinanceiraUsuario.ElementAt(i));
                        }
                    }

                    //Criar
                    foreach (var usuario in item.ContaFinanceiraUsuario)
                    {
                        var contaFinanceiraUsuario = objetoExiste.ContaFinanceiraUsuario.FirstOrDefault(x => x.GUID == usuario.GUID);

                        if (contaFinanceiraUsuario == null)
                            contaFinanceiraUsuario = new ContaFinanceiraUsuario();

                        contaFinanceiraUsuario.GUID = usuario.GUID;
                        // UsuarioID is stored exactly as received; it is not mapped to a local row
                        // the way the establishment is.
                        contaFinanceiraUsuario.UsuarioID = usuario.UsuarioID;

                        // The return value is discarded, so only the call's effect on the shared
                        // context matters here.
                        new Seguranca.UsuarioServico(_context, _caminhoServidor, _guid, _token).BuscaOuCriacaoPorGuid(empresa, usuario.UsuarioID);

                        if (contaFinanceiraUsuario.ID == 0)
                            objetoExiste.ContaFinanceiraUsuario.Add(contaFinanceiraUsuario);
                    }
                    #endregion ContaFinanceiraUsuario

                    #region Outros
                    // Inclusao and GUID are written only for a new account, so later syncs leave
                    // the creation date untouched.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.ContaFinanceira.Add(objetoExiste);
                    }
                    #endregion Outros
                    // Each account is saved before the next, so a failure further on leaves
                    // earlier accounts stored.
                    _context.Save();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Wraps the failure with a 'Conta Financeira' label. The original exception is not
                // attached, only its text from InnerException.Exception.
                throw new Exception($"Conta Financeira: {InnerException.Exception(ex)}");
            }
        }

        /// <summary>
        /// Obtem pelo GUID, e na falta dele solicita ao servidor e depois verifica novamente
        /// </summary>
        /// <param name="empresa"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public ContaFinanceira BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            // A local hit is returned at once with no server call.
            var objeto = _context.ContaFinanceira.FirstOrDefault(x => x.GUID == guid);

            if (objeto != null)
                return objeto;

            // The single account is pulled by GUID and written through Sincroniza. An empty reply
            // would make Sincroniza fetch every account.
            var dadosPessoaServidor = ObterPorGuid("SincronizaContaFinanceira", empresa.GUID, guid);
            var retornoDadosPessoa = JsonConvert.DeserializeObject<List<ContaFinanceira>>(dadosPessoaServidor);

            if (!retornoDadosPessoa.Any())
                return null;
            // Runs the full upsert, children included, for just the returned accounts.
            Sincroniza(empresa, retornoDadosPessoa.ToList());

            // Re-reads so the caller gets the saved entity, or null if the reply did not contain
            // this GUID.
            return _context.ContaFinanceira.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
