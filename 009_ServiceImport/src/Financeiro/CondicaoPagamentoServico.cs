/*
 * Copies payment conditions and their installment rows from the server into the local database,
 * matched by GUID. Sincroniza upserts one record at a time: fields are overwritten, the
 * discount/charge rule is resolved through DescontoEncargoServico, installments are reconciled by
 * GUID, and the record is saved before the next one. BuscaOuCriacaoPorGuid answers from the local
 * table and, only on a miss, pulls that one record from the server and runs it through Sincroniza.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Financeiro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Financeiro
{
    public class CondicaoPagamentoServico : BaseServico
    {
        public CondicaoPagamentoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// The context is taken by ref but only passed on, so this behaves like the constructor
        /// above.
        /// </summary>
        public CondicaoPagamentoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Sincroniza CondicaoPagamento entre Servidor-Local
        /// </summary>
        /// <param name="empresa">Empresa que será sincronizada</param>
        /// <param name="retornoObjetos">lista vazia para sincronização</param>
        public void Sincroniza(Empresa empresa, List<CondicaoPagamento> retornoObjetos)
        {
            try
            {
                #region Busca Dados Online (Incluindo seu estabelecimento)
                // An empty list means a full sync with whatever GetTodos returns. A non-empty
                // list, such as the one BuscaOuCriacaoPorGuid passes, is used as given and no
                // request is made.
                if (!retornoObjetos.Any())
                {
                    var dados = ObterDados("/api/SincronizaCondicaoPagamento/GetTodos?guid=");

                    //Verifica se retornou com sucesso
                    if (dados.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<CondicaoPagamento>>(dados.Message);
                    else
                        throw new Exception(dados.Message);
                }
                #endregion

                #region Salva no Banco
                foreach (var item in retornoObjetos)
                {
                    var guid = Guid.Parse(item.GUID.ToString());
                    // No local row with this GUID means a new entity, which is attached to the
                    // context only further down.
                    var objetoExiste = _context.CondicaoPagamento.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new CondicaoPagamento();

                    #region Atributos
                    // Convert.ToDateTime uses the current culture. Null text yields
                    // DateTime.MinValue and malformed text throws, which ends the loop while
                    // earlier items stay saved.
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Status = item.Status;
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.Tipo = item.Tipo;
                    objetoExiste.ParcelasQtde = item.ParcelasQtde;
                    objetoExiste.CustoAoMes = item.CustoAoMes;
                    objetoExiste.GerarCustoComoPagoDespesa = item.GerarCustoComoPagoDespesa;
                    // The server's DescontoEncargoID is copied first and is replaced by the local
                    // row's ID when the GUID resolves. It stays as received only if that lookup
                    // returns null.
                    objetoExiste.DescontoEncargoID = item.DescontoEncargoID;
                    if (!string.IsNullOrEmpty(item.DescontoEncargoGUID))
                    {
                        Guid descontoEncargoGuid = System.Guid.Parse(item.DescontoEncargoGUID);
                        var descontoEncargo = new DescontoEncargoServico(_context, _caminhoServidor, _guid, _token).BuscaOuCriacaoPorGuid(empresa, descontoEncargoGuid);
                        if (descontoEncargo != null)
                            objetoExiste.DescontoEncargoID = descontoEncargo.ID;
                    }
                    else
                        objetoExiste.DescontoEncargoID = null;
                    #endregion Atributos

                    #region Parcelas

                    //Deletar
                    for (int i = objetoExiste.CondicaoPagamentoParcela.Count - 1; i >= 0; i--)
                    {
                        //Não possui mais GUID na lista, pode deletar pois foi deletado em outro local / Conferencia deletar se existir em outro momento
                        if (item.CondicaoPagamentoParcela.All(x => x.GUID != objetoExiste.CondicaoPagamentoParcela.ElementAt(i).GUID))
                        {
                            // Installments whose GUID is absent from the server record are
                            // removed. The loop walks backwards so that indexes not yet visited
                            // stay valid if the collection shrinks. Example: local A and B with
                            // incoming B and C removes A, updates B and adds C.
                            _context.CondicaoPagamentoParcela.Remove(objetoExiste.CondicaoPagamentoParcela.ElementAt(i));
                        }
                    }

                    //Criar
                    foreach (var parcela in item.CondicaoPagamentoParcela)
                    {
                        var condicaoPagamentoParcela = objetoExiste.CondicaoPagamentoParcela.FirstOrDefault(x => x.GUID == parcela.GUID);

                        if (condicaoPagamentoParcela == null)
                            condicaoPagamentoParcela = new CondicaoPagamentoParcela();

                        condicaoPagamentoParcela.GUID = parcela.GUID;
                        condicaoPagamentoParcela.NumeroDias = parcela.NumeroDias;
                        condicaoPagamentoParcela.Parametro = parcela.Parametro;
                        condicaoPagamentoParcela.Tipo = parcela.Tipo;

                        // ID 0 marks a row not yet stored, so only new installments are added;
                        // rows that were found are already tracked.
                        if (condicaoPagamentoParcela.ID == 0)
                            objetoExiste.CondicaoPagamentoParcela.Add(condicaoPagamentoParcela);
                    }
                    #endregion Parcelas

                    #region Outros
                    if (objetoExiste.ID == 0)
                    {
                        // Creation date and GUID are set once, so later syncs never change them.
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.CondicaoPagamento.Add(objetoExiste);
                    }
                    #endregion Outros
                    _context.Save();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The original exception is not attached. Only the text from
                // InnerException.Exception is kept, behind a label naming this entity.
                throw new Exception($"Condição Pagamento: {InnerException.Exception(ex)}");
            }
        }

        /// <summary>
        /// Obtem pelo GUID, e na falta dele solicita ao servidor e depois verifica novamente
        /// </summary>
        /// <param name="empresa"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public CondicaoPagamento BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var objeto = _context.CondicaoPagamento.FirstOrDefault(x => x.GUID == guid);

            if (objeto != null)
                return objeto;

            var dadosPessoaServidor = ObterPorGuid("SincronizaCondicaoPagamento", empresa.GUID, guid);
            var retornoDadosPessoa = JsonConvert.DeserializeObject<List<CondicaoPagamento>>(dadosPessoaServidor);

            // The server reply is passed as an explicit list. An empty reply would make
            // Sincroniza fetch every record.
            if (!retornoDadosPessoa.Any())
                return null;
            Sincroniza(empresa, retornoDadosPessoa.ToList());

            // Re-reads from the context so the caller gets the saved entity, or null if the reply
            // held only other GUIDs.
            return _context.CondicaoPagamento.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
