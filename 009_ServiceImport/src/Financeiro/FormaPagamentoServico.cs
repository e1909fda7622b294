/*
 * Synchronizes payment methods (FormaPagamento) from the sync service into the local context,
 * keyed by GUID. For each incoming record, Sincroniza copies the scalar fields and resolves
 * establishment, person, financial account and payment-condition references through the matching
 * services' BuscaOuCriacao methods. The collection agent is looked up only locally. It then merges
 * the two child collections and saves the record. An empty input list triggers a download of every
 * payment method. BuscaOuCriacaoPorGuid returns a local record or pulls that one record from the
 * service through Sincroniza.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Financeiro;
using Newtonsoft.Json;
using ServiceImport.Cadastro;
using ServiceImport.Configuracao;

namespace ServiceImport.Financeiro
{
    public class FormaPagamentoServico : BaseServico
    {
        public FormaPagamentoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public FormaPagamentoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        public void Sincroniza(Empresa empresa, List<FormaPagamento> retornoObjetos)
        {
            try
            {
                // With no records passed in, every payment method is downloaded from the service;
                // a failed request is rethrown with its message.
                if (!retornoObjetos.Any())
                {
                    var getDados = ObterDados("/api/SincronizaFormaPagamento/GetTodos?guid=");

                    if (getDados.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<FormaPagamento>>(getDados.Message);
                    }
                    else
                    {
                        throw new Exception(getDados.Message);
                    }
                }

                foreach (var retorno in retornoObjetos)
                {
                    // A GUID that does not parse throws FormatException and aborts the rest of the
                    // batch. Records handled before it stay saved, because each one is saved on
                    // its own.
                    var guid = Guid.Parse(retorno.GUID.ToString());
                    var objetoExiste = _context.FormaPagamento.FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                    {
                        objetoExiste = new FormaPagamento();
                    }

                    // EdicaoFormatado is text parsed by Convert.ToDateTime under the current
                    // culture, so the service's date format must be readable locally. A null
                    // string gives DateTime.MinValue.
                    objetoExiste.Edicao = Convert.ToDateTime(retorno.EdicaoFormatado);
                    objetoExiste.Codigo = retorno.Codigo;
                    objetoExiste.Nome = retorno.Nome;
                    // EmpresaID is always the local company passed in, not a value from the
                    // incoming record.
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Ativo = retorno.Ativo;
                    objetoExiste.Tipo = retorno.Tipo;
                    objetoExiste.OperacaoTipo = retorno.OperacaoTipo;
                    objetoExiste.PagamentoImediato = retorno.PagamentoImediato;
                    objetoExiste.CartaoTaxa = retorno.CartaoTaxa;
                    objetoExiste.CredenciadoraCartao = retorno.CredenciadoraCartao;
                    objetoExiste.Venda = retorno.Venda;
                    objetoExiste.TEF = retorno.TEF;
                    objetoExiste.EditarParcela = retorno.EditarParcela;
                    objetoExiste.Imagem = retorno.Imagem;
                    objetoExiste.Status = retorno.Status;
                    objetoExiste.Modelo = retorno.Modelo;
                    objetoExiste.Operadora = retorno.Operadora;
                    objetoExiste.Fintech = retorno.Fintech;
                    objetoExiste.ClientID = retorno.ClientID;
                    objetoExiste.ClientSecret = retorno.ClientSecret;
                    objetoExiste.Chave = retorno.Chave;
                    objetoExiste.Dias = retorno.Dias;

                    #region Estabelecimento

                    // The rule for the four references below: an empty GUID clears the foreign
                    // key, while a GUID that resolves to nothing leaves the previous key in place.
                    if (!string.IsNullOrEmpty(retorno.EstabelecimentoGUID))
                    {
                        var estabelecimentoGuid = Guid.Parse(retorno.EstabelecimentoGUID);

                        var servicoEmpresa = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        var estabelecimento = servicoEmpresa.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);

                        if (estabelecimento != null)
                        {
                            objetoExiste.EstabelecimentoID = estabelecimento.ID;
                        }
                    }
                    else
                    {
                        objetoExiste.EstabelecimentoID = null;
                    }

                    #endregion

                    #region Pessoa

                    if (!string.IsNullOrEmpty(retorno.PessoaGUID))
                    {
                        var pessoaGuid = Guid.Parse(retorno.PessoaGUID);
                        var servicoPessoa = new ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                        var pessoa = servicoPessoa.BuscaOuCriacaoPorGuid(empresa, pessoaGuid);

                        if (pessoa != null)
                        {
                            objetoExiste.PessoaID = pessoa.ID;
                        }
                    }
                    else
                    {
                        objetoExiste.PessoaID = null;
                    }

                    #endregion

                    #region Conta Financeira

                    if (!string.IsNullOrEmpty(retorno.ContaFinanceiraGUID))
                    {
                        var contaFinanceiraGuid = Guid.Parse(retorno.ContaFinanceiraGUID);

                        var servicoFinanceiro = new ContaFinanceiraServico(_context, _caminhoServidor, _guid, _token);
                        // Besides its ID, the account's Nome is copied into ContaFinanceiraNome as
                        // a stored display value.
                        var contaFinanceira = servicoFinanceiro.BuscaOuCriacaoPorGuid(empresa, contaFinanceiraGuid);

                        if (contaFinanceira != null)
                        {
                            objetoExiste.ContaFinanceiraID = contaFinanceira.ID;
                            objetoExiste.ContaFinanceiraNome = contaFinanceira.Nome;
                        }
                    }
                    else
                    {
                        objetoExiste.ContaFinanceiraID = null;
                    }

                    #endregion

                    #region ContaFinanceiraAgenteCobrador

                    if (!string.IsNullOrEmpty(retorno.ContaFinanceiraAgenteCobradorGUID))
                    {
                        var ContaFinanceiraAgenteCobradorGUID = Guid.Parse(retorno.ContaFinanceiraAgenteCobradorGUID);

                        // Unlike the other references, the collection agent is searched only in
                        // the local context and is never fetched from the service, so it must
                        // already be stored locally. Its Cedente is kept as the display name.
                        var contaFinanceiraAgenteCobrador = _context.ContaFinanceiraAgenteCobrador.FirstOrDefault(x => x.GUID == ContaFinanceiraAgenteCobradorGUID);

                        if (contaFinanceiraAgenteCobrador != null)
                        {
                            objetoExiste.ContaFinanceiraAgenteCobradorID = contaFinanceiraAgenteCobrador.ID;
                            objetoExiste.ContaFinanceiraAgenteCobradorNome = contaFinanceiraAgenteCobrador.Cedente;
                        }
                    }
                    else
                    {
                        objetoExiste.ContaFinanceiraAgenteCobradorID = null;
                    }
                    #endregion


                    #region FormaPagamentoCondicaoPagamento

                    // Conditions are matched by GUID within this payment method's own collection.
                    // Matches are updated, new ones are appended, and stored conditions missing
                    // from the incoming list are kept.
                    foreach (var condicaoPagamento in retorno.FormaPagamentoCondicaoPagamento)
                    {
                        var formaPagamentoCondicaoPagamento = objetoExiste.FormaPagamentoCondicaoPagamento.FirstOrDefault(x => x.GUID == condicaoPagamento.GUID);

                        if (formaPagamentoCondicaoPagamento == null)
                        {
                            formaPagamentoCondicaoPagamento = new FormaPagamentoCondicaoPagamento();
                        }

                        formaPagamentoCondicaoPagamento.GUID = condicaoPagamento.GUID;
                        formaPagamentoCondicaoPagamento.Status = condicaoPagamento.Status;

                        // CondicaoPagamentoGUID is parsed without an empty check, so every
                        // incoming condition must carry a valid GUID.
                        var condicaoPagamentoGuid = Guid.Parse(condicaoPagamento.CondicaoPagamentoGUID);
                        var servicoFinanceiro = new CondicaoPagamentoServico(_context, _caminhoServidor, _guid, _token);
                        var Condicao = servicoFinanceiro.BuscaOuCriacaoPorGuid(empresa, condicaoPagamentoGuid);

                        if (Condicao != null)
                        {
                            formaPagamentoCondicaoPagamento.CondicaoPagamentoID = Condicao.ID;
                        }

                        // ID 0 means the condition was created in this pass. Adding it to the
                        // navigation collection lets Save insert it linked to this payment method.
                        if (formaPagamentoCondicaoPagamento.ID == 0)
                        {
                            objetoExiste.FormaPagamentoCondicaoPagamento.Add(formaPagamentoCondicaoPagamento);
                        }
                    }
                    #endregion

                    #region FormaPagamentoEstabelecimento
                    // Walks the stored establishment links from the end and removes any whose GUID
                    // is absent from the incoming list. Going backwards keeps the indexes still to
                    // visit valid if a removal shrinks the collection. Example: stored A, B and C
                    // with incoming A and C removes only B.
                    for (var i = objetoExiste.FormaPagamentoEstabelecimento.Count - 1; i >= 0; i--)
                    {
                        if (retorno.FormaPagamentoEstabelecimento.All(x => x.GUID != objetoExiste.FormaPagamentoEstabelecimento.ElementAt(i).GUID))
                        {
                            _context.FormaPagamentoEstabelecimento.Remove(objetoExiste.FormaPagamentoEstabelecimento.ElementAt(i));
                        }
                    }

                    // Then upserts the incoming links by GUID. A link whose establishment cannot
                    // be resolved is still added, with EstabelecimentoID left at its default.
                    foreach (var formaPagamentoEstabelecimento in retorno.FormaPagamentoEstabelecimento)
                    {
                        var formaPagamentoEstabelecimentoExists = objetoExiste.FormaPagamentoEstabelecimento.FirstOrDefault(x => x.GUID == formaPagamentoEstabelecimento.GUID);

                        if (formaPagamentoEstabelecimentoExists == null)
                        {
                            formaPagamentoEstabelecimentoExists = new FormaPagamentoEstabelecimento();
                        }

                        formaPagamentoEstabelecimentoExists.GUID = formaPagamentoEstabelecimento.GUID;

                        var estabelecimentoGuid = Guid.Parse(formaPagamentoEstabelecimento.EstabelecimentoGuid);

                        var servicoEmpresa = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                        var estabelecimento = servicoEmpresa.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);

                        if (estabelecimento != null)
                        {
                            formaPagamentoEstabelecimentoExists.EstabelecimentoID = estabelecimento.ID;
                        }

                        if (formaPagamentoEstabelecimentoExists.ID == 0)
                        {
                            objetoExiste.FormaPagamentoEstabelecimento.Add(formaPagamentoEstabelecimentoExists);
                        }
                    }
                    #endregion

                    // Inclusao and GUID are set only for a new payment method, so a stored record
                    // keeps its original creation time.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(retorno.InclusaoFormatado);
                        objetoExiste.GUID = retorno.GUID;

                        _context.FormaPagamento.Add(objetoExiste);
                    }

                    // Saving per record gives it an ID before the next record, so later GUID
                    // lookups in this batch can find it.
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Forma Pagamento: " + Infra.Resource.InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Returns the local payment method with this GUID, or downloads that single record and
        /// syncs it; returns null when the service has none. The Any check stops an empty result
        /// from becoming a full download inside Sincroniza.
        /// </summary>
        public FormaPagamento BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var formaPagamento = _context.FormaPagamento.FirstOrDefault(x => x.GUID == guid);

            if (formaPagamento != null)
            {
                return formaPagamento;
            }

            var objeto = ObterPorGuid("SincronizaFormaPagamento", empresa.GUID, guid);

            var retornoConvertido = JsonConvert.DeserializeObject<List<FormaPagamento>>(objeto);

            if (!retornoConvertido.Any())
            {
                return null;
            }
            Sincroniza(empresa, retornoConvertido.ToList());

            // Reads the record back by GUID after Sincroniza has saved it, so the returned entity
            // carries its database ID.
            return _context.FormaPagamento.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
