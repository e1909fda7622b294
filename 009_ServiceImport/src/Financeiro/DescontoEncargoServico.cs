/*
 * Imports discount and charge rules, meaning fine, interest and early-payment settings, from the
 * server into the local database, matched by GUID. Sincroniza either takes the records it is given
 * or, on an empty list, fetches all of them. It then overwrites each local row's fields and saves
 * it before the next. BuscaOuCriacaoPorGuid returns the local row when present and otherwise
 * imports just that GUID; CondicaoPagamentoServico relies on it to resolve a condition's rule.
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
    public class DescontoEncargoServico : BaseServico
    {
        public DescontoEncargoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public DescontoEncargoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Sincroniza DescontoEncargo entre Servidor-Local
        /// </summary>
        /// <param name="empresa">Empresa que será sincronizada</param>
        /// <param name="retornoObjetos">lista vazia para sincronização</param>
        public void Sincroniza(Empresa empresa, List<DescontoEncargo> retornoObjetos)
        {
            try
            {
                #region Busca Dados Online (Incluindo seu estabelecimento)
                // An empty list triggers the full GetTodos fetch; a failed reply throws with the
                // server's message.
                if (!retornoObjetos.Any())
                {
                    var dados = ObterDados("/api/SincronizaDescontoEncargo/GetTodos?guid=");

                    //Verifica se retornou com sucesso
                    if (dados.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<DescontoEncargo>>(dados.Message);
                    else
                        throw new Exception(dados.Message);
                }
                #endregion

                #region Salva no Banco
                foreach (var item in retornoObjetos)
                {
                    var guid = Guid.Parse(item.GUID.ToString());
                    // No row with this GUID means a new entity, which is attached to the context
                    // only further down.
                    var objetoExiste = _context.DescontoEncargo.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new DescontoEncargo();

                    #region Atributos
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    // EmpresaID comes from the company passed in, not from the server record.
                    objetoExiste.EmpresaID = empresa.ID;
                    objetoExiste.Nome = item.Nome;
                    // Inicio is always parsed, so null text gives DateTime.MinValue and malformed
                    // text throws. Fim is optional, and null or empty text clears it.
                    objetoExiste.Inicio = Convert.ToDateTime(item.InicioFormatado);
                    if (!string.IsNullOrEmpty(item.FimFormatado))
                        objetoExiste.Fim = Convert.ToDateTime(item.FimFormatado);
                    else
                        objetoExiste.Fim = null;
                    objetoExiste.MultaTipo = item.MultaTipo;
                    objetoExiste.JurosComposto = item.JurosComposto;
                    objetoExiste.MultaReferencia = item.MultaReferencia;
                    objetoExiste.MultaDiasCarencia = item.MultaDiasCarencia;
                    objetoExiste.MultaValorMoraTipo = item.MultaValorMoraTipo;
                    objetoExiste.MultaValorMoraReferencia = item.MultaValorMoraReferencia;
                    objetoExiste.DescontoAteVencimentoTipo = item.DescontoAteVencimentoTipo;
                    objetoExiste.DescontoAteVencimentoReferencia = item.DescontoAteVencimentoReferencia;
                    objetoExiste.DescontoAntecipacaoTipo = item.DescontoAntecipacaoTipo;
                    objetoExiste.DescontoAntecipacaoReferencia = item.DescontoAntecipacaoReferencia;
                    objetoExiste.DescontoAntecipacaoDias = item.DescontoAntecipacaoDias;
                    #endregion Atributos

                    #region Outros
                    // Inclusao and GUID are set only for new rows, so later syncs keep the first
                    // creation date.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.DescontoEncargo.Add(objetoExiste);
                    }
                    #endregion Outros
                    // Saving per record means a failure on a later record leaves earlier rules
                    // stored.
                    _context.Save();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Labels the failure 'Desconto/Encargo'. When this is called from
                // CondicaoPagamentoServico, that class's catch wraps this text again.
                throw new Exception($"Desconto/Encargo: {InnerException.Exception(ex)}");
            }
        }

        /// <summary>
        /// Obtem pelo GUID, e na falta dele solicita ao servidor e depois verifica novamente
        /// </summary>
        /// <param name="empresa"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public DescontoEncargo BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            var objeto = _context.DescontoEncargo.FirstOrDefault(x => x.GUID == guid);

            if (objeto != null)
                return objeto;

            var dadosPessoaServidor = ObterPorGuid("SincronizaDescontoEncargo", empresa.GUID, guid);
            var retornoDadosPessoa = JsonConvert.DeserializeObject<List<DescontoEncargo>>(dadosPessoaServidor);

            // An empty server reply would make Sincroniza fall back to a full fetch of all rules.
            if (!retornoDadosPessoa.Any())
                return null;
            Sincroniza(empresa, retornoDadosPessoa.ToList());

            // Re-reads so the caller receives the stored row, or null if the reply lacked this
            // GUID.
            return _context.DescontoEncargo.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
