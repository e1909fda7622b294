/*
 * Lists a company's fiscal documents that are waiting for synchronization, and turns a document
 * that arrives with GUID and code references into one that holds database IDs. The two list
 * queries start from ParaSincronizar, which eager-loads each line's item and each linked sale, and
 * then filter by company, a Situacao value and the waiting status. ValidacaoJsonParaDocumento
 * works through the header, then the items and their taxes, the payment forms, the linked sales
 * and the complementary information. For each filled reference it looks the record up in the
 * context and writes its ID back into the same objects. It stops at the first reference it cannot
 * find, and it turns exceptions into the result message, so they never reach the caller.
 */
using Infra.Resource;
using Models.dbo;
using Models.Fiscal;
using Models.Seguranca;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Documento>
    {
        /// <summary>
        /// Runs the query when ToList is called and returns a fully loaded list. A company with no
        /// matching documents gives an empty list, not null.
        /// </summary>
        public List<Documento> ObterTodosAutorizadoFaltandoSincronizar(int empresaId)
        {
            // All three conditions must hold: the company matches, Situacao is 4, and the status
            // is the enum's aguardandoSincronizacao value cast to int. Documents in any other
            // status are left out, even when they belong to the company.
            return ParaSincronizar().Where(x => x.EmpresaID == empresaId &&
                                                x.Situacao == 4 &&
                                                x.SincronizacaoStatus == (int)Enumerador.Fiscal.SincronizacaoStatus.aguardandoSincronizacao).ToList();
        }

        /// <summary>
        /// Uses the same query shape as the method above. Only the Situacao value differs, so the
        /// two lists never share a document.
        /// </summary>
        public List<Documento> ObterTodosCanceladosFaltandoSincronizar(int empresaId)
        {
            // Situacao 5 is the only difference from the query above. Company and waiting-status
            // filtering work the same way.
            return ParaSincronizar().Where(x => x.EmpresaID == empresaId &&
                                                x.Situacao == 5 &&
                                                x.SincronizacaoStatus == (int)Enumerador.Fiscal.SincronizacaoStatus.aguardandoSincronizacao).ToList();
        }

        /// <summary>
        /// Documents with what DocumentoObjeto reads without a null check: each line's item and
        /// each linked sale.
        /// </summary>
        private IQueryable<Documento> ParaSincronizar()
        {
            // Each Include with Select loads a whole collection and then one navigation inside
            // each element. This gives every DocumentoItem its Item and every DocumentoMovimento
            // its Movimento in the same query. The result stays an IQueryable, so the callers'
            // Where clauses are still translated to SQL.
            return context.Documento.Include(x => x.DocumentoItem.Select(i => i.Item)).Include(x => x.DocumentoMovimento.Select(m => m.Movimento));
        }

        /// <summary>
        /// Changes documento in place. It sets EmpresaID, the date fields and every ID whose GUID
        /// or code was filled. It can also set usuario.EstabelecimentoID and
        /// usuario.Estabelecimento. Success is true only if every filled reference was found and
        /// nothing threw.
        /// </summary>
        public GenericSimpleResult ValidacaoJsonParaDocumento(ref Documento documento, Usuario usuario)
        {
            // A new result has Success left at its default. Every early return therefore reports
            // failure, with Message naming the reference that was not found.
            GenericSimpleResult result = new GenericSimpleResult();
            // Everything runs inside this try. A GUID string that is not a valid Guid, a date
            // string Convert.ToDateTime cannot read, or a null child collection in a foreach
            // throws an exception. Each ends in the catch below, so the caller receives a message
            // instead.
            try
            {
                #region [VALIDAÇÃO DOCUMENTO]
                // The company comes from the user, never from the payload. Every later lookup
                // filters by this same usuario.EmpresaID, so references to another company's
                // records are reported as not found.
                documento.EmpresaID = usuario.EmpresaID;

                // Null or empty date strings leave the matching DateTime property unchanged.
                // Convert.ToDateTime reads the text using the current culture.
                if (!string.IsNullOrEmpty(documento.DataEmissao))
                {
                    documento.Emissao = Convert.ToDateTime(documento.DataEmissao);
                }

                if (!string.IsNullOrEmpty(documento.DataEntradaSaida))
                {
                    documento.EntradaSaida = Convert.ToDateTime(documento.DataEntradaSaida);
                }

                if (!string.IsNullOrEmpty(documento.DataCancelamento))
                {
                    documento.Cancelamento = Convert.ToDateTime(documento.DataCancelamento);
                }

                // Each header reference follows the same pattern. An empty GUID is skipped, so the
                // existing ID stays as it was. A filled one must exist for this company, or the
                // method returns. If the Estabelecimento lookup fails after Pessoa resolved,
                // PessoaID is already set, but the later IDs are not, and Success stays false.
                if (!string.IsNullOrEmpty(documento.PessoaGUID))
                {
                    Guid pessoaGUID = Guid.Parse(documento.PessoaGUID);
                    // This lookup uses the context without AsNoTracking, so the Pessoa it returns
                    // is tracked by the context afterwards. The same applies to the other tracked
                    // lookups below.
                    var pessoa = context.Pessoa.FirstOrDefault(x => x.GUID == pessoaGUID &&
                                                                    x.EmpresaID == usuario.EmpresaID);
                    if (pessoa == null)
                    {
                        result.Message = $"Participante não encontrado - API: {documento.PessoaGUID}";
                        return result;
                    }
                    else
                    {
                        documento.PessoaID = pessoa.ID;
                    }
                }

                // A string of only spaces is not empty, so it reaches Guid.Parse, which throws,
                // and the catch handles it.
                if (!string.IsNullOrEmpty(documento.EstabelecimentoGUID))
                {
                    Guid EstabelecimentoGUID = Guid.Parse(documento.EstabelecimentoGUID);
                    var estabelecimento = context.Estabelecimento.FirstOrDefault(x => x.GUID == EstabelecimentoGUID &&
                                                                                      x.EmpresaID == usuario.EmpresaID);
                    if (estabelecimento == null)
                    {
                        result.Message = $"Estabelecimento não encontrado - API: {documento.EstabelecimentoGUID}";
                        return result;
                    }
                    else
                    {
                        // Setting both the document's and the user's EstabelecimentoID ties the
                        // caller's usuario to this document's establishment. The change remains
                        // even if a later check fails.
                        documento.EstabelecimentoID = estabelecimento.ID;
                        usuario.EstabelecimentoID = estabelecimento.ID;
                        // The establishment was already loaded tracked above, but here it is
                        // loaded a second time with AsNoTracking and attached to the user. Changes
                        // to usuario.Estabelecimento therefore do not go through the context's
                        // change tracker.
                        usuario.Estabelecimento = context.Estabelecimento.AsNoTracking().FirstOrDefault(x => x.ID == usuario.EstabelecimentoID);
                    }
                }

                if (!string.IsNullOrEmpty(documento.OperacaoGUID))
                {
                    Guid OperacaoGUID = Guid.Parse(documento.OperacaoGUID);
                    var operacao = context.Operacao.FirstOrDefault(x => x.GUID == OperacaoGUID &&
                                                                        x.EmpresaID == usuario.EmpresaID);
                    if (operacao == null)
                    {
                        result.Message = $"Operação não encontrado - API: {documento.OperacaoGUID}";
                        return result;
                    }
                    else
                    {
                        documento.OperacaoID = operacao.ID;
                    }
                }

                if (!string.IsNullOrEmpty(documento.PrecoGUID))
                {
                    Guid PrecoGUID = Guid.Parse(documento.PrecoGUID);
                    var preco = context.Preco.FirstOrDefault(x => x.GUID == PrecoGUID &&
                                                                  x.EmpresaID == usuario.EmpresaID);
                    if (preco == null)
                    {
                        result.Message = $"Preço não encontrado - API: {documento.PrecoGUID}";
                        return result;
                    }
                    else
                    {
                        documento.PrecoID = preco.ID;
                    }
                }

                // Vendedor and Transportador are looked up in the Pessoa table, as the participant
                // is, each with its own GUID.
                if (!string.IsNullOrEmpty(documento.VendedorGUID))
                {
                    Guid VendedorGUID = Guid.Parse(documento.VendedorGUID);
                    var vendedor = context.Pessoa.FirstOrDefault(x => x.GUID == VendedorGUID &&
                                                                      x.EmpresaID == usuario.EmpresaID);
                    if (vendedor == null)
                    {
                        result.Message = $"Vendedor não encontrado - API: {documento.VendedorGUID}";
                        return result;
                    }
                    else
                    {
                        documento.VendedorID = vendedor.ID;
                    }
                }

                if (!string.IsNullOrEmpty(documento.NaturezaOperacaoGUID))
                {
                    Guid NaturezaOperacaoGUID = Guid.Parse(documento.NaturezaOperacaoGUID);
                    var naturezaOperacao = context.NaturezaOperacao.FirstOrDefault(x => x.GUID == NaturezaOperacaoGUID &&
                                                                                        x.EmpresaID == usuario.EmpresaID);
                    if (naturezaOperacao == null)
                    {
                        result.Message = $"Natureza Operação não encontrado - API: {documento.NaturezaOperacaoGUID}";
                        return result;
                    }
                    else
                    {
                        documento.NaturezaOperacaoID = naturezaOperacao.ID;
                    }
                }

                // The fisco and contribuinte references both point into InformacaoAdicional but
                // are resolved separately, so they can name different records.
                if (!string.IsNullOrEmpty(documento.InformacaoAdicionalInteresseFiscoGUID))
                {
                    Guid InformacaoAdicionalInteresseFiscoGUID = Guid.Parse(documento.InformacaoAdicionalInteresseFiscoGUID);
                    var informacaoAdicionalInteresseFisco = context.InformacaoAdicional.FirstOrDefault(x => x.GUID == InformacaoAdicionalInteresseFiscoGUID &&
                                                                                                            x.EmpresaID == usuario.EmpresaID);
                    if (informacaoAdicionalInteresseFisco == null)
                    {
                        result.Message = $"Interesse Fisco não encontrado - API: {documento.InformacaoAdicionalInteresseFiscoGUID}";
                        return result;
                    }
                    else
                    {
                        documento.InformacaoAdicionalInteresseFiscoID = informacaoAdicionalInteresseFisco.ID;
                    }
                }

                if (!string.IsNullOrEmpty(documento.InformacaoAdicionalInteresseContribuinteGUID))
                {
                    Guid InformacaoAdicionalInteresseContribuinteGUID = Guid.Parse(documento.InformacaoAdicionalInteresseContribuinteGUID);
                    var informacaoAdicionalInteresseContribuinte = context.InformacaoAdicional.FirstOrDefault(x => x.GUID == InformacaoAdicionalInteresseContribuinteGUID &&
                                                                                                                   x.EmpresaID == usuario.EmpresaID);
                    if (informacaoAdicionalInteresseContribuinte == null)
                    {
                        result.Message = $"Interesse Contribuinte não encontrado - API: {documento.InformacaoAdicionalInteresseContribuinteGUID}";
                        return result;
                    }
                    else
                    {
                        documento.InformacaoAdicionalInteresseContribuinteID = informacaoAdicionalInteresseContribuinte.ID;
                    }
                }

                if (!string.IsNullOrEmpty(documento.TransportadorGUID))
                {
                    Guid TransportadorGUID = Guid.Parse(documento.TransportadorGUID);
                    var transportador = context.Pessoa.FirstOrDefault(x => x.GUID == TransportadorGUID &&
                                                                           x.EmpresaID == usuario.EmpresaID);
                    if (transportador == null)
                    {
                        result.Message = $"Transportador não encontrado - API: {documento.TransportadorGUID}";
                        return result;
                    }
                    else
                    {
                        documento.TransportadorID = transportador.ID;
                    }
                }
                #endregion
                #region [VALIDAÇÃO DOCUMENTOITEM]
                // Items are checked in order. The first failing item or tax ends the method, and
                // the items before it keep the IDs already written.
                foreach (var item in documento.DocumentoItem)
                {
                    if (!string.IsNullOrEmpty(item.ItemGUID))
                    {
                        Guid ItemGUID = Guid.Parse(item.ItemGUID);
                        // Item, Medida, CFOP and NCM are read with AsNoTracking. Only their ID is
                        // copied into the line.
                        var _item = context.Item.AsNoTracking().FirstOrDefault(x => x.GUID == ItemGUID &&
                                                                                    x.EmpresaID == usuario.EmpresaID);
                        if (_item == null)
                        {
                            result.Message = $"Item não encontrado - API: {item.ItemGUID}";
                            return result;
                        }

                        item.ItemID = _item.ID;
                    }

                    if (!string.IsNullOrEmpty(item.MedidaGUID))
                    {
                        Guid MedidaGUID = Guid.Parse(item.MedidaGUID);
                        var medida = context.Medida.AsNoTracking().FirstOrDefault(x => x.GUID == MedidaGUID &&
                                                                                       x.EmpresaID == usuario.EmpresaID);

                        if (medida == null)
                        {
                            result.Message = $"Medida não encontrado - API: {item.MedidaGUID}";
                            return result;
                        }
                        else
                        {
                            item.MedidaID = medida.ID;
                        }
                    }

                    // CFOP and NCM are found by Codigo alone, without the company filter, so one
                    // code table serves every company. If several rows share a code,
                    // FirstOrDefault takes the first one.
                    if (!string.IsNullOrEmpty(item.CFOPCodigo))
                    {
                        var cfop = context.CFOP.AsNoTracking().FirstOrDefault(x => x.Codigo == item.CFOPCodigo);
                        if (cfop == null)
                        {
                            result.Message = $"CFOP não encontrado - API: {item.CFOPCodigo}";
                            return result;
                        }
                        else
                        {
                            item.CFOPID = cfop.ID;
                        }
                    }

                    if (!string.IsNullOrEmpty(item.NCMCodigo))
                    {
                        var ncm = context.NCM.AsNoTracking().FirstOrDefault(x => x.Codigo == item.NCMCodigo);
                        if (ncm == null)
                        {
                            result.Message = $"NCM não encontrado - API: {item.NCMCodigo}";
                            return result;
                        }
                        else
                        {
                            item.NCMID = ncm.ID;
                        }
                    }

                    // Each line's taxes are resolved inside the item loop, so a failing tax stops
                    // processing before any later item is reached.
                    foreach (var itemTributo in item.DocumentoItemTributo)
                    {
                        if (!string.IsNullOrEmpty(itemTributo.FormulaTributoGUID))
                        {
                            Guid FormulaTributoGUID = Guid.Parse(itemTributo.FormulaTributoGUID);
                            var formulaTributo = context.FormulaTributo.FirstOrDefault(x => x.GUID == FormulaTributoGUID &&
                                                                                            x.EmpresaID == usuario.EmpresaID);
                            if (formulaTributo == null)
                            {
                                result.Message = $"Fórmula de Tributo não encontrado - API: {itemTributo.FormulaTributoGUID}";
                                return result;
                            }
                            else
                            {
                                itemTributo.FormulaTributoID = formulaTributo.ID;
                            }
                        }

                        if (!string.IsNullOrEmpty(itemTributo.TributoGUID))
                        {
                            Guid TributoGUID = Guid.Parse(itemTributo.TributoGUID);
                            var tributo = context.Tributo.FirstOrDefault(x => x.GUID == TributoGUID &&
                                                                              x.EmpresaID == usuario.EmpresaID);
                            if (tributo == null)
                            {
                                result.Message = $"Tributo não encontrado - API: {itemTributo.TributoGUID}";
                                return result;
                            }
                            else
                            {
                                itemTributo.TributoID = tributo.ID;
                            }
                        }

                        // The tax's ItemGUID is resolved on its own, with a tracked query. Nothing
                        // checks that it names the same item as the line that owns the tax.
                        if (!string.IsNullOrEmpty(itemTributo.ItemGUID))
                        {
                            Guid itemGUID = Guid.Parse(itemTributo.ItemGUID);
                            var _item = context.Item.FirstOrDefault(x => x.GUID == itemGUID &&
                                                                         x.EmpresaID == usuario.EmpresaID);
                            if (_item == null)
                            {
                                result.Message = $"Documento Item Tributo não encontrado - API: {itemTributo.ItemGUID}";
                                return result;
                            }
                            else
                            {
                                itemTributo.ItemID = _item.ID;
                            }
                        }
                    }
                }
                #endregion
                #region [VALIDAÇÃO DOCUMENTOFORMAPAGAMENTO]
                // Each payment form's GUID is resolved the same way as the header references.
                // Entries with an empty GUID keep their existing FormaPagamentoID.
                foreach (var documentoFormaPagamento in documento.DocumentoFormaPagamento)
                {
                    if (!string.IsNullOrEmpty(documentoFormaPagamento.FormaPagamentoGUID))
                    {
                        Guid FormaPagamentoGUID = Guid.Parse(documentoFormaPagamento.FormaPagamentoGUID);
                        var formaPagamento = context.FormaPagamento.FirstOrDefault(x => x.GUID == FormaPagamentoGUID &&
                                                                                        x.EmpresaID == usuario.EmpresaID);
                        if (formaPagamento == null)
                        {
                            result.Message = $"Forma Pagamento não encontrado - API: {documentoFormaPagamento.FormaPagamentoGUID}";
                            return result;
                        }
                        else
                        {
                            documentoFormaPagamento.FormaPagamentoID = formaPagamento.ID;
                        }
                    }
                }
                #endregion
                #region [VALIDAÇÃO DOCUMENTOMOVIMENTO]
                // Linked sales resolve to Movimento IDs. A missing one stops the method with a
                // message that calls the record a sale.
                foreach (var documentoMovimento in documento.DocumentoMovimento)
                {
                    if (!string.IsNullOrEmpty(documentoMovimento.MovimentoGUID))
                    {
                        Guid MovimentoGUID = Guid.Parse(documentoMovimento.MovimentoGUID);
                        var movimento = context.Movimento.FirstOrDefault(x => x.GUID == MovimentoGUID &&
                                                                              x.EmpresaID == usuario.EmpresaID);
                        if (movimento == null)
                        {
                            result.Message = $"Venda não encontrado - API: {documentoMovimento.MovimentoGUID}";
                            return result;
                        }
                        else
                        {
                            documentoMovimento.MovimentoID = movimento.ID;
                        }
                    }
                }
                #endregion
                #region [VALIDAÇÃO DOCUMENTOINFORMAÇÃOCOMPLEMENTAR]
                // Complementary information also points at Movimento, so its lookup and message
                // match the loop above.
                foreach (var informacoesComplementares in documento.DocumentoInformacaoComplementar)
                {
                    if (!string.IsNullOrEmpty(informacoesComplementares.MovimentoGUID))
                    {
                        Guid MovimentoGUID = Guid.Parse(informacoesComplementares.MovimentoGUID);
                        var movimento = context.Movimento.FirstOrDefault(x => x.GUID == MovimentoGUID &&
                                                                              x.EmpresaID == usuario.EmpresaID);
                        if (movimento == null)
                        {
                            result.Message = $"Venda não encontrado - API: {informacoesComplementares.MovimentoGUID}";
                            return result;
                        }
                        else
                        {
                            informacoesComplementares.MovimentoID = movimento.ID;
                        }
                    }
                }
                #endregion
                // The method only gets here if every filled reference was found. This is the only
                // place Success is set to true.
                result.Success = true;
            }
            catch (Exception e)
            {
                // The exception text comes from InnerException.Exception, and Success stays false.
                // Changes already made to documento and usuario before the exception are not
                // undone.
                result.Message = InnerException.Exception(e, false);
            }
            // The early returns inside the try skip this line, but they also return the same
            // result object.
            return result;
        }
    }
}
