/*
 * Validates and saves an electronic fiscal document (DF-e) with its items, taxes, references,
 * transport, volumes, movements, payments and integration links, all inside one database
 * transaction. SalvarDFE first rejects bad input, then copies the establishment's tax regime onto
 * the document, normalizes its dates, picks the IBPT table for the establishment's state and
 * balances payment lines and installments on the incoming object. A document with ID 0 is created
 * from that object, with header totals computed from its items. Any other ID reloads the stored
 * document and copies fields and child rows onto that tracked entity, then recomputes the totals
 * from the tracked rows. Both paths then mark the linked stock adjustments and transfers as
 * imported, save a second time and commit, with validaDocumento choosing between full and basic
 * saves and sincronizacao skipping permission checks and some audit entries.
 */
using Enumerador;
using Enumerador.Attributes;
using Enumerador.Fiscal;
using Models.dbo;
using Models.Estoque;
using Models.Fiscal;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Models.Sped;
using Repository.dbo;
using Repository.Financeiro;
using Repository.Movimentacao;
using Repository.Seguranca;
using Repository.Sped;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Transactions;
using ViewModels.Cadastro;
using Enumerador.Financeiro;
using Models;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Documento>
    {

        /// <summary>
        /// Saves a fiscal document for the user's company: validates it, totals taxes, balances
        /// payments, then inserts it when ID is 0 or copies its fields onto the stored record
        /// otherwise. Every step runs inside one database transaction, so any exception leaves
        /// nothing written.
        /// </summary>
        public void SalvarDFE(Documento documento, Usuario usuario, bool validaDocumento = true, bool sincronizacao = false)
        {
            // The transaction is opened before any validation, so every lookup, the audit rows,
            // both saves and the imported flags all share it. The using block and the finally
            // below both dispose it, and disposing a DbContextTransaction that was never committed
            // rolls it back. Any exception, from a simple validation throw to a failed save,
            // therefore leaves the database untouched.
            using (var trans = context.Database.BeginTransaction())
            {
                // One try block covers validation, computation and both saves, so the two catch
                // clauses below turn every failure into a plain Exception with a readable message.
                // Callers never see the original exception type.
                try
                {
                    #region Validações
                    // Validation starts with the cheapest checks on the incoming object.
                    // DocumentoItem is read directly through Count, so an empty collection gives
                    // the friendly message here. Nothing has been loaded or changed at this point.
                    if (documento.DocumentoItem.Count == 0)
                        throw new Exception("Não é possível salvar DF-e sem itens");
                    // The comparison includes the time of day, so an emission equal to
                    // EntradaSaida is accepted and only a strictly later emission is rejected. For
                    // example, emission at 10:00 and entry/exit at 09:59 on the same day throws.
                    if (documento.Emissao > documento.EntradaSaida)
                        throw new Exception("Emissão não pode ser maior Entrada/Saída");
                    // A PessoaID of 0 is rejected without a database round trip, and it uses the
                    // same message as a participant that cannot be found, so callers cannot tell
                    // the two cases apart.
                    if (documento.PessoaID == 0)
                        throw new Exception("Participante não encontrado");
                    // The participant lookup is limited to the user's company, so an ID that
                    // belongs to another company returns null and gets the same not-found error.
                    // AsNoTracking keeps this entity out of the change tracker, so it is only read
                    // and never saved by this method.
                    var participante = context.Pessoa.AsNoTracking().FirstOrDefault(x => x.ID == documento.PessoaID && x.EmpresaID == usuario.EmpresaID);
                    if (participante == null)
                        throw new Exception("Participante não encontrado");
                    // The CPF or CNPJ check applies only when validaDocumento is set and Modelo
                    // contains "55". Contains means any model string holding "55" as a substring
                    // also matches.
                    if ((!string.IsNullOrEmpty(documento.Modelo) && documento.Modelo.Contains("55")) && validaDocumento)
                    {
                        // Any Tipo other than Fisica, including a value that was never set, is
                        // treated as a legal entity and must have a CNPJ. A person registered as
                        // Fisica needs only a CPF, and the CNPJ is not checked.
                        if (participante.Tipo == (int)Pessoa.TipoPessoa.Fisica)
                        {
                            // IsNullOrEmpty does not treat whitespace as empty, so a CPF made only
                            // of spaces passes this check. The same holds for the CNPJ below.
                            if (string.IsNullOrEmpty(participante.CPF))
                                throw new Exception("Participante não tem CPF cadastrado");
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(participante.CNPJ))
                                throw new Exception("Participante não tem CNPJ cadastrado");
                        }
                    }
                    // Payment form, operation nature and purpose are mandatory only for own
                    // emission. Documents with any other TipoEmissao may leave all three null, and
                    // they also skip the return rule below.
                    if(documento.TipoEmissao == (byte)Enumerador.Fiscal.TipoEmissao.EmissaoPropria)
                    {
                        if (documento.IndFormaPagamento is null)
                            throw new Exception("Forma de Pagamento Obrigatório");
                    }
                    // This uses the same own-emission condition as the payment-form check and
                    // tests the operation nature separately, so the first missing field decides
                    // which message the caller sees.
                    if (documento.TipoEmissao == (byte)Enumerador.Fiscal.TipoEmissao.EmissaoPropria)
                    {
                        if (documento.NaturezaOperacaoID is null)
                            throw new Exception("Natureza da Operação Obrigatório");
                    }


                    // The operation must exist in the user's company. It is loaded without
                    // tracking, and its Modelo, Tipo and Acobertamento fields drive several later
                    // choices: the return handling below, the model copied on create, Natureza and
                    // the handling of references on edit.
                    var operacao = context.Operacao.AsNoTracking().FirstOrDefault(x => x.ID == documento.OperacaoID && x.EmpresaID == usuario.EmpresaID);
                    if (operacao == null)
                        throw new Exception("Operação não encontrada");
                    // Modelo is stored as text, so the enum value is converted to a string before
                    // it is compared.
                    if (operacao.Modelo == ((int)OperacaoModelo.Normal).ToString())
                        throw new Exception("Modelo de Operação inválida para DF-e");
                    // For own emission the purpose must be set here, before the return check below
                    // compares it with the Devolucao value.
                    if (documento.TipoEmissao == (byte)Enumerador.Fiscal.TipoEmissao.EmissaoPropria)
                    {
                        if (documento.FinalidadeEmissao is null)
                            throw new Exception("Finalidade Obrigatório");
                    }
                    // A return issued as own emission needs at least one referenced document.
                    // References are checked before any key-length validation, so an empty list
                    // fails here first.
                    if (documento.TipoEmissao == (byte)Enumerador.Fiscal.TipoEmissao.EmissaoPropria)
                    {
                        if (documento.FinalidadeEmissao == (byte)Enumerador.Fiscal.DocumentoDFEFinalidadeEmissao.Devolucao_de_mercadoria)
                        {
                            if (documento.DocumentoDocumentoReferenciado.Count == 0)
                                throw new Exception("Nenhum documento referênciado para a devolução da mercadoria");

                            // A model-55 return is saved with no payment lines. Removal runs
                            // backwards by index, so ElementAt stays valid as the collection
                            // shrinks.
                            if (operacao.Modelo == "55")
                                for (int i = documento.DocumentoFormaPagamento.Count - 1; i >= 0; i--)
                                    documento.DocumentoFormaPagamento.Remove(documento.DocumentoFormaPagamento.ElementAt(i));
                        }
                    }
                    #endregion

                    // The tax regime is copied onto the document from the establishment's current
                    // regime, so any regime values sent in by the caller are overwritten.
                    var regimeVM = new EstabelecimentoRepository(context).RegimeAtual(usuario.Estabelecimento);
                    // ContribuinteICMS, ContribuinteIPI and Regime come from RegimeAtual for the
                    // user's establishment. The edit path later copies these three fields onto the
                    // stored header, so editing a document also refreshes its stored regime to the
                    // current one.
                    documento.ContribuinteICMS = regimeVM.ContribuinteICMS;
                    documento.ContribuinteIPI = regimeVM.ContribuinteIPI;
                    documento.Regime = regimeVM.Regime;
                    // One ItemRepository sharing the context serves every product lookup in the
                    // loop below.
                    var itemRepositority = new ItemRepository(context);
                    // Items are validated in the order received. The first item that fails stops
                    // the whole save, with a message that names the item, so later items are never
                    // checked.
                    foreach (var documentoItem in documento.DocumentoItem)
                    {
                        var item = documentoItem.Item;
                        // A null navigation property falls back to a lookup by ItemID. An item
                        // from another company is reported as not found.
                        if (item == null)
                            item = itemRepositority.ObterPorId(documentoItem.ItemID);
                        // The company check applies both to an item reached through the navigation
                        // property and to one looked up by ID, so a product attached from another
                        // company is rejected in either case.
                        if (item == null || item.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Produto não encontrado: sequencia " + documentoItem.ItemSequencia);
                        // CFOPID and NCMID must both be present and non-zero. The edit path later
                        // reads item.CFOPID.Value without its own check, and it relies on this
                        // validation having passed.
                        if (documentoItem.CFOPID == null || documentoItem.CFOPID == 0)
                            throw new Exception("Campo CFOP Obrigatório, Item: " + item.Nome);
                        // The NCM is checked with the same rule as the CFOP. The error names the
                        // product through item.Nome, the registered product's name, not the line's
                        // ItemNome.
                        if (documentoItem.NCMID == null || documentoItem.NCMID == 0)
                            throw new Exception("Campo NCM Obrigatório, Item: " + item.Nome);

                        // Every tax row needs a CST. ICMS rows also need an Origem. A tax row of
                        // any type with an empty CST stops the save.
                        foreach (DocumentoItemTributo tributo in documentoItem.DocumentoItemTributo)
                        {
                            // For ICMS, the CST field holds either a CST B code or a CSOSN code,
                            // so one emptiness check covers both tax regimes. The message names
                            // both.
                            if (tributo.TributoTipo == (byte)TributoTipo.ICMS)
                            {
                                if (string.IsNullOrEmpty(tributo.CST))
                                    throw new Exception("Campo CSTB/CSOSN Obrigatório, Item: " + item.Nome);
                                if (tributo.Origem == null)
                                    throw new Exception("Campo CSTA Obrigatório, Item: " + item.Nome);
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(tributo.CST))
                                    throw new Exception("Campo Situação Tributária Obrigatório, Item: " + item.Nome);
                            }
                        }
                        // Grade and lot rows with zero quantity are removed before saving. ToList
                        // takes a copy first, so removing rows does not disturb the enumeration.
                        foreach (DocumentoItemGrade grade in documentoItem.DocumentoItemGrade.Where(x => x.Qtde == 0).ToList())
                            documentoItem.DocumentoItemGrade.Remove(grade);
                        foreach (DocumentoItemLote lote in documentoItem.DocumentoItemLote.Where(x => x.Qtde == 0).ToList())
                            documentoItem.DocumentoItemLote.Remove(lote);
                        // For this product type, lot, manufacture and series data are appended to
                        // the additional info, unless that text already contains "SERIE" in any
                        // letter case. Each lot ends with ";".
                        if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Armamento)
                        {
                            // ToUpper makes the SERIE test case-insensitive, so "Serie", "serie"
                            // and "SERIE" all stop the append. Once a lot with a non-empty series
                            // has been appended, the text contains " Serie: ", so saving the same
                            // document again does not append the lot data a second time.
                            if (string.IsNullOrEmpty(documentoItem.InformacaoAdicional) || !documentoItem.InformacaoAdicional.ToUpper().Contains("SERIE"))
                            {
                                // Every lot, even one whose lot, manufacture and series are all
                                // empty, adds at least the ";" terminator.
                                foreach (DocumentoItemLote lote in documentoItem.DocumentoItemLote)
                                {
                                    if (!string.IsNullOrEmpty(lote.Lote))
                                        documentoItem.InformacaoAdicional += " Lote: " + lote.Lote;
                                    if (!string.IsNullOrEmpty(lote.Fabricacao))
                                        documentoItem.InformacaoAdicional += " Fabricacao: " + lote.Fabricacao;
                                    if (!string.IsNullOrEmpty(lote.Serie))
                                        documentoItem.InformacaoAdicional += " Serie: " + lote.Serie;
                                    // For example, a lot with Lote A1, Serie 77 and no Fabricacao
                                    // appends " Lote: A1 Serie: 77;" to the item's additional
                                    // information.
                                    documentoItem.InformacaoAdicional += ";";
                                }
                            }
                        }
                    }

                    // References are checked on every save, create or edit, before any of them is
                    // stored. Paper and coupon references skip the key check.
                    foreach (DocumentoDocumentoReferenciado documentoDocumentoReferenciado in documento.DocumentoDocumentoReferenciado)
                    {
                        // Only electronic references (NFe, NFe avulsa, CT-e) need an access key,
                        // and its length must be exactly 44 characters.
                        if (documentoDocumentoReferenciado.Operacao == (byte)Enumerador.Fiscal.DocumentoReferenciadoOperacao.NFE || documentoDocumentoReferenciado.Operacao == (byte)Enumerador.Fiscal.DocumentoReferenciadoOperacao.NotaFiscal || documentoDocumentoReferenciado.Operacao == (byte)Enumerador.Fiscal.DocumentoReferenciadoOperacao.CTE)
                        {
                            // A null or empty key throws before the length check. A key of the
                            // wrong length is reported with its own text and length, for example a
                            // 43-character key gives a message that contains the key and the
                            // number 43.
                            if (string.IsNullOrEmpty(documentoDocumentoReferenciado.Chave))
                                throw new Exception("Digite a chave da nota referenciada");
                            else if (documentoDocumentoReferenciado.Chave.Length != 44)
                                throw new Exception(string.Format("A Chave {0} da nota referenciada não é válido, ela contêm {1} caracteres e o correto seria 44 caracteres!", documentoDocumentoReferenciado.Chave, documentoDocumentoReferenciado.Chave.Length));
                        }
                    }

                    // SincronizacaoTipo Lista is tested again on create, where it forces Situacao
                    // to Pendente.
                    if (documento.SincronizacaoTipo == (byte)Enumerador.Fiscal.SincronizacaoTipo.Lista)
                    {
                        // List-sync documents keep the date they were sent with, but the time of
                        // day is replaced with the current server time. Other documents are
                        // rebuilt from their own date and time, which drops any fractional
                        // seconds. Both paths go through culture-dependent short-date strings.
                        documento.Emissao = Convert.ToDateTime(documento.Emissao.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss"));
                        // EntradaSaida reads DateTime.Now a second time, so if the clock ticks
                        // between the two calls, the emission and entry/exit times can differ by
                        // one second.
                        documento.EntradaSaida = Convert.ToDateTime(documento.EntradaSaida.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss"));
                    }
                    else
                    {
                        documento.Emissao = Convert.ToDateTime(documento.Emissao.ToShortDateString() + " " + documento.Emissao.ToString("HH:mm:ss"));
                        documento.EntradaSaida = Convert.ToDateTime(documento.EntradaSaida.ToShortDateString() + " " + documento.EntradaSaida.ToString("HH:mm:ss"));
                    }

                    #region Sped
                    // MovimentoFiscal defaults to the entry/exit date when no value is given.
                    if (documento.MovimentoFiscal == null)
                        documento.MovimentoFiscal = documento.EntradaSaida;

                    // ibptr and ncmr share the context and are reused by both the create and the
                    // edit item loops for the approximate-tax lookup.
                    IBPTRepository ibptr = new IBPTRepository(context);
                    var ncmr = new NCMRepository(context);

                    // When the establishment has no municipality, ibpt keeps ID 0, and the ibpt.ID
                    // != 0 check below skips the approximate-tax calculation.
                    IBPT ibpt = new IBPT();
                    // The IBPT table is chosen by the state (UFID) of the establishment's
                    // municipality. If ObterPorEstado returns null, the later ibpt != null check
                    // also skips the calculation, just as it does for ID 0.
                    if (usuario.Estabelecimento.MunicipioID != null)
                        ibpt = ibptr.ObterPorEstado(usuario.Estabelecimento.Municipio.UFID);

                    #endregion Sped

                    #region Forma Pagamento
                    // This block runs for both create and edit. It changes the incoming payment
                    // lines in place: form type, operation, code and balanced values. The create
                    // path saves those lines directly, and the edit path copies them onto the
                    // stored rows later.
                    var fpagto = new FormaPagamentoRepository(context);
                    // gpg numbers only the lines that have no Codigo, in order. A line that
                    // already has a Codigo keeps it and does not consume a number.
                    int gpg = 1;
                    // ip counts lines from 1. The line where ip equals totalParcelaNota is the
                    // last one, and only that line receives the rounding difference against
                    // TotalNota.
                    int ip = 1;
                    // The count is taken after the return rule may have emptied the collection.
                    // With zero lines the loop does nothing, and no balancing or code numbering
                    // happens.
                    var totalParcelaNota = documento.DocumentoFormaPagamento.Count;
                    foreach (var formaPagamento in documento.DocumentoFormaPagamento)
                    {
                        var fpa = fpagto.ObterPorId(formaPagamento.FormaPagamentoID);
                        // A payment form from another company is reported with the same not-found
                        // message as a missing one.
                        if (fpa == null || fpa.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Forma Pagamento não encontrado");
                        }
                        // FormaPagamentoOperacao is overwritten only when the registered form has
                        // an operation type. Otherwise the value sent by the caller stays.
                        if (fpa.OperacaoTipo != null)
                        {
                            formaPagamento.FormaPagamentoOperacao = fpa.OperacaoTipo.Value;
                        }
                        // FormaPagamentoTipo always comes from the registered form, and the
                        // model-55 check below reads this copied value, not the one sent in.
                        formaPagamento.FormaPagamentoTipo = fpa.Tipo;

                        // For example, three lines whose Codigo is null, "7" and "" end up with
                        // "1", "7" and "2".
                        if (formaPagamento.Codigo == null || formaPagamento.Codigo == "")
                        {
                            formaPagamento.Codigo = gpg.ToString();
                            gpg++;
                        }

                        // The last payment line takes the rounding difference, so the lines add up
                        // to exactly TotalNota. For example, with TotalNota 100.00 and lines 33.33
                        // and 33.33 and 33.33, the last line becomes 33.34. On create, TotalNota
                        // has not been recomputed yet at this point, so the incoming value is
                        // used.
                        if(ip == totalParcelaNota)
                        {
                            // The sum includes the current line, so the difference found here is
                            // the whole gap between the lines and the note total.
                            decimal somatorioPagamento = documento.DocumentoFormaPagamento.Sum(x => x.Valor);
                            if (documento.TotalNota > somatorioPagamento)
                            {
                                decimal diferenca = documento.TotalNota - somatorioPagamento;
                                formaPagamento.Valor += diferenca;
                            }
                            else if (somatorioPagamento > documento.TotalNota)
                            {
                                decimal diferenca = somatorioPagamento - documento.TotalNota;
                                formaPagamento.Valor -= diferenca;
                            }
                        }

                        // For model 55, installments may fall short of the gross amount minus
                        // discount by up to 0.03 before this throws. Installments above that
                        // amount are not rejected here, and the rebalancing below adjusts them
                        // instead.
                        if (operacao.Modelo == "55" && formaPagamento.FormaPagamentoTipo != (byte)FormaPagamentoTipo.SemPagamento)
                        {
                            // The installment sum is read before the installment rebalancing
                            // further down, so the shortfall check sees the installments as they
                            // were sent.
                            decimal somatorioParcelas = formaPagamento.DocumentoFormaPagamentoParcela.Sum(s => s.Valor);
                            // A payment with no installments, or with installments that sum to
                            // zero, skips the shortfall check entirely.
                            if (somatorioParcelas > 0)
                            {
                                // The reference amount is gross minus discount, not the line's
                                // Valor, which may just have been adjusted. For example,
                                // ValorBruto 100.00 and Desconto 10.00 give 90.00. Installments
                                // summing 89.95 leave a gap of 0.05 and throw, while 89.98 leaves
                                // 0.02 and passes.
                                decimal somatorioDocumento = (formaPagamento.ValorBruto - formaPagamento.Desconto);
                                if (somatorioDocumento > somatorioParcelas)
                                {
                                    if ((somatorioDocumento - somatorioParcelas) > 0.03M)
                                    {
                                        throw new Exception($"Parcelas do pagamento {somatorioParcelas.ToString("N")} menor que o pagamento {somatorioDocumento.ToString("N")} informado!");
                                    }
                                }
                            }
                        }

                        // par and tpar play the same roles for installments that ip and
                        // totalParcelaNota play for payment lines. Only the last installment of
                        // each line is adjusted.
                        int par = 1;
                        int tpar = formaPagamento.DocumentoFormaPagamentoParcela.Count;
                        foreach (var parcela in formaPagamento.DocumentoFormaPagamentoParcela)
                        {
                            // The last installment absorbs the difference between the payment
                            // value and the installment sum, with both sides rounded to 2 places.
                            // For example, with Valor 100.00 and installments 33.33 ×3, the last
                            // one becomes 33.34.
                            if(par == tpar)
                            {
                                // The sum is compared with the line's Valor, which already
                                // includes any payment-level adjustment made above, so
                                // installments are balanced against the adjusted value.
                                decimal somatorioParcelas = formaPagamento.DocumentoFormaPagamentoParcela.Sum(x => x.Valor);
                                if (formaPagamento.Valor > somatorioParcelas)
                                {
                                    // Rounding is applied to both sides before the difference is
                                    // taken. For example, Valor 100.004 and installments summing
                                    // 99.99 give 100.00 − 99.99 = 0.01, which is added to the last
                                    // installment.
                                    decimal diferenca = Math.Round(formaPagamento.Valor, 2) - Math.Round(somatorioParcelas, 2);
                                    parcela.Valor = parcela.Valor + diferenca;
                                }
                                else if (somatorioParcelas > formaPagamento.Valor)
                                {
                                    decimal diferenca = Math.Round(somatorioParcelas, 2) - Math.Round(formaPagamento.Valor, 2);
                                    parcela.Valor = parcela.Valor - diferenca;
                                }
                            }
                            par++;
                        }

                        ip++;
                    }
                    #endregion Forma Pagamento

                    #region Trying to Salve Documento
                    // Both repositories share the context, so the permission checks and the audit
                    // rows take part in the same transaction as the document.
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);

                    {
                        // ID 0 selects creation. Any other ID is treated as an edit of a stored
                        // document, and the stored document must exist in the user's company.
                        if (documento.ID == 0)
                        {
                            #region Criar
                            // valida se o usuario tem autorizacao
                            if (!sincronizacao && !autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoDFE/Novo", ""))
                                throw new Exception("Você não tem autorização para incluir uma DF-e");

                            // gerar data de inclusao e edicao
                            if (documento.GUID == Guid.Empty)
                            {
                                // Inclusao, Edicao and a new GUID are set only when no GUID was
                                // sent. A document that arrives with a GUID keeps whatever
                                // Inclusao and Edicao values it carries.
                                documento.Inclusao = DateTime.Now;
                                documento.Edicao = DateTime.Now;
                                documento.GUID = Guid.NewGuid();
                            }

                            // On create, the model always comes from the operation, replacing
                            // anything sent in.
                            documento.Modelo = operacao.Modelo;

                            // An operation that is both entry and exit cannot produce a DF-e.
                            // Entry maps to Debito and exit maps to Credito.
                            if (operacao.Tipo == (byte)Enumerador.Fiscal.OperacaoTipo.Todos)
                                throw new Exception("Tipo da operação não aceita pra emissão de DFe.");
                            if (operacao.Tipo == (byte)Enumerador.Fiscal.OperacaoTipo.Entrada)
                                documento.Natureza = (short)Enumerador.Fiscal.DocumentoNatureza.Saida;
                            if (operacao.Tipo == (byte)Enumerador.Fiscal.OperacaoTipo.Saida)
                                documento.Natureza = (short)Enumerador.Fiscal.DocumentoNatureza.Entrada;

                            // Company and establishment always come from the user, replacing any
                            // values in the payload. This keeps the new document inside the
                            // company whose participant and operation were validated.
                            documento.EmpresaID = usuario.EmpresaID;
                            documento.EstabelecimentoID = usuario.EstabelecimentoID;

                            // Only list-synchronized documents are forced to Pendente here. Other
                            // documents keep the Situacao they arrived with.
                            if (documento.SincronizacaoTipo == (byte)Enumerador.Fiscal.SincronizacaoTipo.Lista)
                                documento.Situacao = (byte)Enumerador.Fiscal.DocumentoDFESituacao.Pendente;
                            // Every created document becomes own emission, even one that passed
                            // validation under another TipoEmissao, where the own-emission checks
                            // above were skipped.
                            documento.TipoEmissao = (byte)Enumerador.Fiscal.TipoEmissao.EmissaoPropria;
                            // A new Random instance is created for each document created here, and
                            // its single draw becomes CodigoNumericoNF.
                            Random random = new Random();
                            // The numeric code is a random value from 10000000 to 99999999. The
                            // upper bound of Next is exclusive, so the code always has 8 digits.
                            documento.CodigoNumericoNF = random.Next(10000000, 100000000).ToString();

                            // The model-55 attribute is found by its Codigo, so the comparison
                            // below uses the code declared on the enum rather than a literal
                            // string.
                            TabelaAttribute attModelo55 = GenericEnum<OperacaoModelo>.GetTabelaAttributeByField(TabelaField.Codigo, "55");
                            // Model 55 requires the participant to have at least one address. The
                            // PessoaEndereco navigation is read from the participant loaded with
                            // AsNoTracking.
                            if (documento.Modelo == attModelo55.Codigo && participante.PessoaEndereco.Count == 0)
                                throw new Exception("Participante não tem endereço cadastrado no modelo 55");

                            // These accumulators total the tax values of every item and are
                            // written onto the header after the loop, replacing any header tax
                            // values sent in.
                            decimal ICMSBase = 0, ICMSValor = 0, ICMSFCPBase = 0, ICMSFCPValor = 0, ICMSFCPSTBase = 0, ICMSFCPSTValor = 0,
                                    STReducaoBase = 0, STAliquota = 0, IPIValor = 0,
                                    PISValor = 0, COFINSValor = 0, ICMSDesonerado = 0;
                            // Items are renumbered 1, 2, 3 in collection order, so any incoming
                            // ItemSequencia is discarded.
                            short sequencia = 1;

                            foreach (DocumentoItem documentoItem in documento.DocumentoItem)
                            {
                                documentoItem.ItemSequencia = sequencia;
                                sequencia++;
                                // Each item and each of its tax rows gets fresh Inclusao and
                                // Edicao stamps on create. GUIDs are generated only where missing,
                                // so GUIDs supplied by the caller survive.
                                documentoItem.Inclusao = DateTime.Now;
                                documentoItem.Edicao = DateTime.Now;
                                if (documentoItem.GUID == Guid.Empty)
                                    documentoItem.GUID = Guid.NewGuid();

                                foreach (DocumentoItemTributo tributo in documentoItem.DocumentoItemTributo)
                                {
                                    tributo.Inclusao = DateTime.Now;
                                    tributo.Edicao = DateTime.Now;
                                    if (tributo.GUID == Guid.Empty)
                                        tributo.GUID = Guid.NewGuid();

                                    if (tributo.TributoTipo == (byte)TributoTipo.ICMS)
                                    {
                                        // ICMS with an exemption reason counts only toward
                                        // ICMSDesonerado, and that amount is later subtracted from
                                        // TotalNota. FCP amounts accumulate whether or not the
                                        // ICMS is exempt.
                                        if (tributo.MotivoDesoneracaoICMS != null && tributo.MotivoDesoneracaoICMS > 0)
                                            ICMSDesonerado += tributo.Valor;
                                        else
                                        {
                                            ICMSBase += tributo.BaseCalculo;
                                            ICMSValor += tributo.Valor;
                                            // A null STBaseCalculo adds nothing to the ST base,
                                            // while ValorST is always added for non-exempt ICMS.
                                            // These sums become ICMSSTBase and ICMSSTValor on the
                                            // header.
                                            if (tributo.STBaseCalculo != null)
                                                STReducaoBase += tributo.STBaseCalculo.Value;
                                            STAliquota += tributo.ValorST;
                                        }
                                        ICMSFCPBase += tributo.ICMSFCPBase;
                                        ICMSFCPValor += tributo.ICMSFCPValor;
                                        ICMSFCPSTBase += tributo.ICMSFCPSTBase;
                                        ICMSFCPSTValor += tributo.ICMSFCPSTValor;
                                    }
                                    else if (tributo.TributoTipo == (byte)TributoTipo.IPI)
                                        IPIValor += tributo.Valor;
                                    else if (tributo.TributoTipo == (byte)TributoTipo.PIS)
                                        PISValor += tributo.Valor;
                                    else if (tributo.TributoTipo == (byte)TributoTipo.COFINS)
                                        COFINSValor += tributo.Valor;
                                }

                                // SubTotal is rounded to cents. For example, 3 × 1.335 = 4.005
                                // becomes 4.00 under decimal's default banker's rounding.
                                documentoItem.SubTotal = Math.Round(documentoItem.Quantidade * documentoItem.Preco, 2);
                                // PrecoTotal adds freight, insurance and other expenses to
                                // SubTotal and subtracts the discount. For example, 4.00 + 1.00 +
                                // 0.50 + 0.00 − 0.30 = 5.20.
                                documentoItem.PrecoTotal = documentoItem.SubTotal + documentoItem.Frete + documentoItem.Seguro + documentoItem.OutrasDespesasValor - documentoItem.DescontoValor;

                                // The discount may not exceed SubTotal. Because freight, insurance
                                // and other expenses are not included in this check, PrecoTotal
                                // stays non-negative.
                                if (documentoItem.SubTotal < documentoItem.DescontoValor)
                                    throw new Exception("Desconto maior que preço total no item: " + documentoItem.ItemSequencia + " - " + documentoItem.ItemNome);

                                #region Sped
                                // ibpt has ID 0 when the establishment has no municipality, and it
                                // is null when the state lookup finds nothing. Either way, the
                                // item keeps whatever approximate-tax values it arrived with.
                                if (ibpt != null && ibpt.ID != 0)
                                {
                                    if (documentoItem.NCMID != null)
                                    {
                                        // The lookup tries the NCM ID first and then falls back to
                                        // the NCM code, for tables keyed differently. Each share
                                        // is a percentage of PrecoTotal rounded to cents. For
                                        // example, PrecoTotal 200.00 at 13.45% gives 26.90.
                                        IBPTImpostos imposto = ibptr.ObterPorNcm(ibpt.ID, documentoItem.NCMID.Value);

                                        // On create, the NCM fallback uses a detached read, so the
                                        // NCM entity is not tracked. Only its Codigo is used, to
                                        // retry the IBPT lookup.
                                        if (imposto == null)
                                        {
                                            var ncm = ncmr.ObterPorIdDetachado(documentoItem.NCMID.Value);
                                            if (ncm != null)
                                                imposto = ibptr.ObterPorNcmCodigo(ibpt.ID, ncm.Codigo);
                                        }

                                        if (imposto != null)
                                        {
                                            // Each share is rounded to cents on its own, so
                                            // ImpostoTotal is the sum of rounded shares and not a
                                            // rounded combined rate. For example, PrecoTotal 10.00
                                            // at 4.2% federal and 4.2% state gives 0.42 + 0.42 =
                                            // 0.84.
                                            documentoItem.ImpostoNacionalFederal = Math.Round((documentoItem.PrecoTotal * imposto.NacionalFederal) / 100, 2);
                                            documentoItem.ImpostoImportadosFederal = Math.Round((documentoItem.PrecoTotal * imposto.ImportadosFederal) / 100, 2);
                                            documentoItem.ImpostoEstadual = Math.Round((documentoItem.PrecoTotal * imposto.Estadual) / 100, 2);
                                            documentoItem.ImpostoMunicipal = Math.Round((documentoItem.PrecoTotal * imposto.Municipal) / 100, 2);
                                            documentoItem.ImpostoTotal = Math.Round((documentoItem.ImpostoNacionalFederal + documentoItem.ImpostoImportadosFederal + documentoItem.ImpostoEstadual + documentoItem.ImpostoMunicipal), 2);
                                        }
                                    }
                                }
                                #endregion Sped
                            }

                            // The header tax fields are filled only from the rows seen in the
                            // loop, so any values sent on the header itself are overwritten.
                            documento.ICMSBase = ICMSBase;
                            documento.ICMSValor = ICMSValor;
                            documento.ICMSFCPBase = ICMSFCPBase;
                            documento.ICMSFCPValor = ICMSFCPValor;
                            documento.ICMSFCPSTBase = ICMSFCPSTBase;
                            documento.ICMSFCPSTValor = ICMSFCPSTValor;
                            documento.ICMSSTBase = STReducaoBase;
                            documento.ICMSSTValor = STAliquota;
                            documento.IPIValor = IPIValor;
                            documento.COFINSValor = COFINSValor;
                            documento.PISValor = PISValor;
                            documento.ICMSDesonerado = ICMSDesonerado;
                            // Totals are sums over the incoming items after their SubTotal was
                            // recomputed above. TotalNota here may differ from the value the
                            // payment balancing used earlier.
                            documento.TotalItens = documento.DocumentoItem.Sum(x => x.SubTotal);
                            documento.TotalFrete = documento.DocumentoItem.Sum(x => x.Frete);
                            documento.TotalSeguro = documento.DocumentoItem.Sum(x => x.Seguro);
                            documento.TotalOutrasDespesas = documento.DocumentoItem.Sum(x => x.OutrasDespesasValor);
                            documento.TotalDesconto = documento.DocumentoItem.Sum(x => x.DescontoValor);
                            // TotalNota = items + ST + IPI + freight + other expenses + insurance
                            // − discount − exempted ICMS. PIS, COFINS and ICMS itself are not
                            // added. A total of zero or less is rejected.
                            documento.TotalNota = documento.TotalItens + STAliquota + IPIValor + documento.TotalFrete + documento.TotalOutrasDespesas + documento.TotalSeguro - documento.TotalDesconto - documento.ICMSDesonerado;
                            // The interstate ICMS sharing amounts are summed from the item values
                            // as sent. They are not recomputed here.
                            documento.ICMSFCPUFDestino = documento.DocumentoItem.Sum(x => x.ValorICMSFCPUFDestino);
                            documento.ICMSPartilhaDestinatario = documento.DocumentoItem.Sum(x => x.ValorICMSUFDestinatario);
                            documento.ICMSPartilhaRemetente = documento.DocumentoItem.Sum(x => x.ValorICMSUFRemetente);
                            // For example, one item of 50.00 whose ICMS of 50.00 is fully exempted
                            // gives TotalNota 0.00 and fails here.
                            if (documento.TotalNota <= 0)
                            {
                                throw new Exception("Total da Nota não pode ser igual ou menor que zero");
                            }

                            // The approximate-tax totals are summed from the items. An item
                            // skipped by the IBPT lookup contributes whatever values it already
                            // carried.
                            documento.ImpostoNacionalFederal = documento.DocumentoItem.Sum(x => x.ImpostoNacionalFederal);
                            documento.ImpostoImportadosFederal = documento.DocumentoItem.Sum(x => x.ImpostoImportadosFederal);
                            documento.ImpostoEstadual = documento.DocumentoItem.Sum(x => x.ImpostoEstadual);
                            documento.ImpostoMunicipal = documento.DocumentoItem.Sum(x => x.ImpostoMunicipal);
                            documento.ImpostoTotalImpostos = documento.DocumentoItem.Sum(x => x.ImpostoTotal);

                            // The transport collection is cleared when the document has any
                            // transporter type other than none. The edit branch applies the same
                            // condition.
                            if (documento.TransportadorTipo != (byte)Enumerador.Fiscal.OperacaoTransportadorTipo.SemTransportador)
                                documento.DocumentoTransportador = new Collection<DocumentoTransportador>();

                            // validaDocumento chooses between Novo, which is followed by an audit
                            // entry unless this is a synchronization, and NovoBasic, which writes
                            // no audit entry.
                            if (validaDocumento)
                            {
                                // Novo runs only with validation, and the audit entry is written
                                // after it, so documento.ID is the assigned key. Sync calls skip
                                // the audit.
                                Novo(documento, usuario);
                                if (!sincronizacao)
                                {
                                    // The creation audit records only new values, with an empty
                                    // previous value for each field. The total is formatted with
                                    // "N", which follows the current culture.
                                    Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Inclusao
                                        , "Documentos Fiscais Eletrônicos (DFe)"
                                        , "Fiscal/Documento"
                                        , "Fiscal/DocumentoDFE"
                                        , documento.ID.ToString()
                                        , "[{'campo': 'Emissão', 'anterior': '', 'atual': '" + documento.Emissao.ToShortDateString() + "'},{'campo': 'Participante', 'anterior': '', 'atual': '" + documento.PessoaNome + "'},{'campo': 'Modelo', 'anterior': '', 'atual': '" + documento.Modelo + "'},{'campo': 'Natureza Operação', 'anterior': '', 'atual': '" + documento.NaturezaOperacaoDescricao + "'},{'campo': 'Total Nota', 'anterior': '', 'atual': '" + documento.TotalNota.ToString("N") + "'}]"
                                        , usuario);
                                    auditoriaRepository.Salvar(auditoria, usuario);
                                }
                            }
                            else
                            {
                                // NovoBasic takes no user, and this path skips the audit for every
                                // call, synchronized or not.
                                NovoBasic(documento);
                            }

                            #endregion Criar
                        }
                        else
                        {
                            #region Editar
                            // Edit permission is checked against its own route, separate from
                            // creation, and is skipped during synchronization, as on create.
                            if (!sincronizacao && !autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoDFE/Editar", ""))
                                throw new Exception("Você não tem autorização para editar uma DF-e");

                            // The stored document is reloaded and checked against the user's
                            // company. Fields are copied onto this tracked entity, not onto the
                            // incoming object.
                            var doc = ObterPorId(documento.ID);
                            // A document from another company is reported as not found, not as
                            // forbidden, so its existence is not disclosed.
                            if (doc == null || doc.EmpresaID != usuario.EmpresaID)
                                throw new Exception("Registro não encontrado");

                            // Authorized or cancelled notes cannot be edited while TipoEmissao is
                            // Emissao. Other emission types skip this check.
                            if (documento.TipoEmissao == (byte)Enumerador.Fiscal.TipoEmissao.EmissaoPropria && doc.Situacao == (byte)Enumerador.Fiscal.DocumentoDFESituacao.Autorizado)
                                throw new Exception("Nota autorizada, por isso não é permitida editar esse documento");
                            if (documento.TipoEmissao == (byte)Enumerador.Fiscal.TipoEmissao.EmissaoPropria && doc.Situacao == (byte)Enumerador.Fiscal.DocumentoDFESituacao.Cancelado)
                                throw new Exception("Nota cancelada, por isso não é permitida editar esse documento");

                            // The pre-edit audit runs only with validaDocumento, and a second
                            // audit after the save runs whenever sincronizacao is false. A normal
                            // edit with both defaults therefore writes two audit entries.
                            if (validaDocumento)
                            {
                                // This audit entry is built before doc is overwritten, so the
                                // previous values can still be read from doc.
                                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao
                                    , "Documentos Fiscais Eletrônicos (DFe)"
                                    , "Fiscal/Documento"
                                    , "Fiscal/DocumentoDFE"
                                    , documento.ID.ToString()
                                    , "[{'campo': 'Emissão', 'anterior': '" + doc.Emissao.ToShortDateString() + "', 'atual': '" + documento.Emissao.ToShortDateString() + "'},{'campo': 'Participante', 'anterior': '" + doc.PessoaNome + "', 'atual': '" + documento.PessoaNome + "'},{'campo': 'Natureza Operação', 'anterior': '" + doc.NaturezaOperacaoDescricao + "', 'atual': '" + documento.NaturezaOperacaoDescricao + "'},{'campo': 'Total Nota', 'anterior': '" + doc.TotalNota.ToString("N") + "', 'atual': '" + documento.TotalNota.ToString("N") + "'}]"
                                    , usuario);
                                auditoriaRepository.Salvar(auditoria, usuario);
                            }

                            // Edicao takes the current time. Inclusao, GUID, EmpresaID and
                            // EstabelecimentoID of the stored header are left unchanged.
                            doc.Edicao = DateTime.Now;

                            // Participant fields are copied as sent. PessoaID was already checked
                            // against the user's company during validation, but PessoaNome is
                            // taken from the payload without a lookup.
                            doc.PessoaID = documento.PessoaID;
                            doc.PessoaNome = documento.PessoaNome;

                            doc.Emissao = documento.Emissao;
                            doc.EntradaSaida = documento.EntradaSaida;

                            // OperacaoID can change on edit, but Modelo and Natureza, which
                            // creation derives from the operation, are not reassigned here. The
                            // stored document keeps the values it was created with.
                            doc.OperacaoID = documento.OperacaoID;
                            doc.ContribuinteICMS = documento.ContribuinteICMS;
                            doc.ContribuinteIPI = documento.ContribuinteIPI;
                            doc.Regime = documento.Regime;

                            #region NFC-e
                            doc.CaixaID = documento.CaixaID ?? null;
                            doc.MensagemRodape = documento.MensagemRodape;
                            doc.FrenteCaixaNumero = documento.FrenteCaixaNumero;
                            #endregion NFC-e
                            #region InformacaoAdicionais
                            doc.InformacaoAdicionalInteresseFiscoID = documento.InformacaoAdicionalInteresseFiscoID ?? null;
                            doc.InformacaoAdicionalInteresseFiscoDescricao = documento.InformacaoAdicionalInteresseFiscoDescricao;
                            doc.InformacaoAdicionalInteresseContribuinteID = documento.InformacaoAdicionalInteresseContribuinteID ?? null;
                            doc.InformacaoAdicionalInteresseContribuinteDescricao = documento.InformacaoAdicionalInteresseContribuinteDescricao;
                            #endregion InformacaoAdicionais
                            // Emission form, purpose and service type are copied as sent. For own
                            // emission, the validation above already required FinalidadeEmissao,
                            // and the reference section below reads it.
                            doc.FormaEmissao = documento.FormaEmissao ?? null;
                            doc.FinalidadeEmissao = documento.FinalidadeEmissao ?? null;
                            doc.TipoAtendimento = documento.TipoAtendimento ?? null;

                            doc.NaturezaOperacaoID = documento.NaturezaOperacaoID ?? null;
                            doc.NaturezaOperacaoDescricao = documento.NaturezaOperacaoDescricao;
                            doc.IndFormaPagamento = documento.IndFormaPagamento ?? null;

                            #region Itens

                            // New accumulators are rebuilt from the incoming tax rows during the
                            // item sync. Stored tax values that do not appear in the payload play
                            // no part in the totals.
                            decimal ICMSBase = 0, ICMSValor = 0, ICMSFCPBase = 0, ICMSFCPValor = 0, ICMSFCPSTBase = 0, ICMSFCPSTValor = 0,
                                    STReducaoBase = 0, STAliquota = 0, IPIValor = 0,
                                    PISValor = 0, COFINSValor = 0, ICMSDesonerado = 0;
                            // sequencia renumbers the synced items from 1 in input order, as on
                            // create. The same variable is also incremented by the reference and
                            // volume loops further down.
                            short sequencia = 1;

                            // Child sync pattern: stored rows whose ID is absent from the input
                            // are deleted (iterating backwards), rows with ID 0 are created, and
                            // matching IDs are updated in place. The same pattern repeats for each
                            // child collection below.
                            for (int i = doc.DocumentoItem.Count - 1; i >= 0; i--)
                            {
                                // Matching is by ID only at this stage. Each stored item missing
                                // from the payload is removed through the context, so it is
                                // deleted on save and not just detached from the collection.
                                var notaExiste = documento.DocumentoItem.Any(x => x.ID == doc.DocumentoItem.ElementAt(i).ID);
                                if (!notaExiste)
                                    context.DocumentoItem.Remove(doc.DocumentoItem.ElementAt(i));
                            }
                            foreach (var item in documento.DocumentoItem)
                            {
                                DocumentoItem documentoItem = item.ID == 0 ? new DocumentoItem() : doc.DocumentoItem.FirstOrDefault(x => x.ID == item.ID);
                                // Outside model 55, an item is also matched by GUID and otherwise
                                // created. In model 55, an unmatched non-zero ID leaves
                                // documentoItem null, and the item is skipped.
                                if (documento.Modelo != "55")
                                {
                                    if (documentoItem == null)
                                        documentoItem = doc.DocumentoItem.FirstOrDefault(x => x.GUID == item.GUID);
                                    if (documentoItem == null)
                                        documentoItem = new DocumentoItem();
                                }

                                if (documentoItem != null)
                                {
                                    documentoItem.ItemSequencia = sequencia;
                                    sequencia++;
                                    // DocumentoID comes from the incoming document's ID, which
                                    // equals doc.ID because doc was loaded by that ID.
                                    documentoItem.DocumentoID = documento.ID;
                                    documentoItem.ItemID = item.ItemID;
                                    documentoItem.ItemNome = item.ItemNome;
                                    documentoItem.TributoAutomatico = item.TributoAutomatico;
                                    // The CFOP is required by the earlier validation, so .Value
                                    // does not throw here.
                                    documentoItem.CFOPID = item.CFOPID.Value;
                                    documentoItem.NCMID = item.NCMID ?? null;
                                    documentoItem.Quantidade = item.Quantidade;
                                    documentoItem.Preco = item.Preco;
                                    // SubTotal and PrecoTotal are recomputed from quantity, price
                                    // and charges rather than taken from the payload, using the
                                    // same cent rounding as on create.
                                    documentoItem.SubTotal = Math.Round(item.Quantidade * item.Preco, 2);
                                    documentoItem.Frete = item.Frete;
                                    documentoItem.Seguro = item.Seguro;
                                    documentoItem.DescontoValor = item.DescontoValor;
                                    documentoItem.OutrasDespesasValor = item.OutrasDespesasValor;
                                    documentoItem.PrecoTotal = documentoItem.SubTotal + documentoItem.Frete + documentoItem.Seguro + documentoItem.OutrasDespesasValor - documentoItem.DescontoValor;
                                    // The remaining item fields, including the interstate ICMS
                                    // values later summed into the header, are copied as sent.
                                    documentoItem.AliquotaIntUFDestinatario = item.AliquotaIntUFDestinatario;
                                    documentoItem.AliquotaInterestadual = item.AliquotaInterestadual;
                                    documentoItem.BaseCalculoUFDestinatario = item.BaseCalculoUFDestinatario;
                                    documentoItem.Fator = item.Fator;
                                    documentoItem.MedidaID = item.MedidaID ?? null;
                                    documentoItem.MedidaNome = item.MedidaNome;
                                    documentoItem.PedidoCompra = item.PedidoCompra;
                                    documentoItem.PedidoCompraItem = item.PedidoCompraItem;
                                    documentoItem.PercFCPUFDestino = item.PercFCPUFDestino;
                                    documentoItem.PercProvisorio = item.PercProvisorio;
                                    documentoItem.RegraTributacaoID = item.RegraTributacaoID ?? null;
                                    documentoItem.ValorICMSFCPUFDestino = item.ValorICMSFCPUFDestino;
                                    documentoItem.ValorICMSUFDestinatario = item.ValorICMSUFDestinatario;
                                    documentoItem.ValorICMSUFRemetente = item.ValorICMSUFRemetente;
                                    documentoItem.IIBaseCalculo = item.IIBaseCalculo;
                                    documentoItem.IIDespesaAduaneira = item.IIDespesaAduaneira;
                                    documentoItem.IIIOF = item.IIIOF;
                                    documentoItem.IIValor = item.IIValor;
                                    documentoItem.ValorPautaFiscal = item.ValorPautaFiscal;

                                    foreach (var tributo in item.DocumentoItemTributo)
                                    {
                                        DocumentoItemTributo documentoItemTributo = tributo.ID == 0 ? new DocumentoItemTributo() : documentoItem.DocumentoItemTributo.FirstOrDefault(y => y.ID == tributo.ID);
                                        // Outside model 55, taxes are matched only by GUID, which
                                        // overrides any match by ID. If no GUID matches, a new row
                                        // is created.
                                        if (documento.Modelo != "55")
                                        {
                                            documentoItemTributo = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.GUID == tributo.GUID);
                                            if (documentoItemTributo == null)
                                                documentoItemTributo = new DocumentoItemTributo();
                                        }

                                        if (documentoItemTributo != null)
                                        {
                                            documentoItemTributo.TributoTipo = tributo.TributoTipo;
                                            // DocumentoItemID is the tracked item's ID, which is
                                            // still 0 for an item created in this call.
                                            documentoItemTributo.DocumentoItemID = documentoItem.ID;
                                            // When the incoming item has ItemID 0, the tax takes
                                            // the ItemID already on the tracked item.
                                            if (item.ItemID == 0)
                                                documentoItemTributo.ItemID = documentoItem.ItemID;
                                            else
                                                documentoItemTributo.ItemID = item.ItemID;
                                            // Every tax field is copied from the incoming row. A
                                            // nullable field that arrives null stays null on the
                                            // stored row.
                                            documentoItemTributo.Valor = tributo.Valor;
                                            documentoItemTributo.Aliquota = tributo.Aliquota ?? null;
                                            documentoItemTributo.AliquotaReais = tributo.AliquotaReais ?? null;
                                            documentoItemTributo.BaseCalculo = tributo.BaseCalculo;
                                            documentoItemTributo.Origem = tributo.Origem ?? null;
                                            documentoItemTributo.CST = tributo.CST;
                                            documentoItemTributo.ClasseEnquadamento = tributo.ClasseEnquadamento;
                                            documentoItemTributo.CodigoEnquadramento = tributo.CodigoEnquadramento ?? null;
                                            documentoItemTributo.FormulaTributoID = tributo.FormulaTributoID ?? null;
                                            documentoItemTributo.Modalidade = tributo.Modalidade;
                                            documentoItemTributo.QdeUnidPadrao = tributo.QdeUnidPadrao ?? null;
                                            documentoItemTributo.QdeVendida = tributo.QdeVendida ?? null;
                                            documentoItemTributo.ReducaoBase = tributo.ReducaoBase ?? null;
                                            documentoItemTributo.STAliquota = tributo.STAliquota ?? null;
                                            documentoItemTributo.STBaseCalculo = tributo.STBaseCalculo ?? null;
                                            documentoItemTributo.ValorST = tributo.ValorST;
                                            documentoItemTributo.MotivoDesoneracaoICMS = tributo.MotivoDesoneracaoICMS;
                                            documentoItemTributo.ICMSFCPBase = tributo.ICMSFCPBase;
                                            documentoItemTributo.ICMSFCPAliquota = tributo.ICMSFCPAliquota;
                                            documentoItemTributo.ICMSFCPValor = tributo.ICMSFCPValor;
                                            documentoItemTributo.ICMSFCPSTBase = tributo.ICMSFCPSTBase;
                                            documentoItemTributo.ICMSFCPSTAliquota = tributo.ICMSFCPSTAliquota;
                                            documentoItemTributo.ICMSFCPSTValor = tributo.ICMSFCPSTValor;
                                            documentoItemTributo.STMVA = tributo.STMVA ?? null;
                                            documentoItemTributo.STModalidade = tributo.STModalidade ?? null;
                                            documentoItemTributo.STReducaoBase = tributo.STReducaoBase ?? null;
                                            documentoItemTributo.STSomarIPIBase = tributo.STSomarIPIBase;
                                            documentoItemTributo.Tipo = tributo.Tipo;
                                            documentoItemTributo.TributoID = tributo.TributoID;

                                            // Taxes are accumulated inside the null check, so in
                                            // model 55 a tax whose non-zero ID is not found under
                                            // the item adds nothing to the header totals.
                                            if (tributo.TributoTipo == (byte)TributoTipo.ICMS)
                                            {
                                                if (tributo.MotivoDesoneracaoICMS != null && tributo.MotivoDesoneracaoICMS > 0)
                                                    ICMSDesonerado += tributo.Valor;
                                                else
                                                {
                                                    ICMSBase += tributo.BaseCalculo;
                                                    ICMSValor += tributo.Valor;
                                                    if (tributo.STBaseCalculo != null)
                                                        STReducaoBase += tributo.STBaseCalculo.Value;
                                                    STAliquota += tributo.ValorST;
                                                }
                                                ICMSFCPBase += tributo.ICMSFCPBase;
                                                ICMSFCPValor += tributo.ICMSFCPValor;
                                                ICMSFCPSTBase += tributo.ICMSFCPSTBase;
                                                ICMSFCPSTValor += tributo.ICMSFCPSTValor;
                                            }
                                            else if (tributo.TributoTipo == (byte)TributoTipo.IPI)
                                                IPIValor += tributo.Valor;
                                            else if (tributo.TributoTipo == (byte)TributoTipo.PIS)
                                                PISValor += tributo.Valor;
                                            else if (tributo.TributoTipo == (byte)TributoTipo.COFINS)
                                                COFINSValor += tributo.Valor;

                                            if (documentoItemTributo.GUID == Guid.Empty)
                                                documentoItemTributo.GUID = Guid.NewGuid();

                                            // New taxes are attached only when the incoming ID is
                                            // 0. A tax that is newly created through the GUID
                                            // fallback, while carrying a non-zero ID, is not added
                                            // to the item.
                                            if (tributo.ID == 0)
                                            {
                                                documentoItemTributo.Inclusao = DateTime.Now;
                                                documentoItemTributo.Edicao = DateTime.Now;

                                                documentoItem.DocumentoItemTributo.Add(documentoItemTributo);
                                            }
                                        }
                                    }

                                    #region Sped
                                    // On edit, the approximate-tax shares use the PrecoTotal just
                                    // recomputed for this item, with the same IBPT table and
                                    // rounding as on create.
                                    if (ibpt != null && ibpt.ID != 0)
                                    {
                                        if (documentoItem.NCMID != null)
                                        {
                                            IBPTImpostos imposto = ibptr.ObterPorNcm(ibpt.ID, documentoItem.NCMID.Value);

                                            if (imposto == null)
                                            {
                                                // This fallback loads the NCM through ObterPorId,
                                                // while the create path uses a detached read. Both
                                                // use only the NCM's Codigo.
                                                var ncm = ncmr.ObterPorId(documentoItem.NCMID.Value);
                                                if (ncm != null)
                                                    imposto = ibptr.ObterPorNcmCodigo(ibpt.ID, ncm.Codigo);
                                            }

                                            if (imposto != null)
                                            {
                                                documentoItem.ImpostoNacionalFederal = Math.Round((documentoItem.PrecoTotal * imposto.NacionalFederal) / 100, 2);
                                                documentoItem.ImpostoImportadosFederal = Math.Round((documentoItem.PrecoTotal * imposto.ImportadosFederal) / 100, 2);
                                                documentoItem.ImpostoEstadual = Math.Round((documentoItem.PrecoTotal * imposto.Estadual) / 100, 2);
                                                documentoItem.ImpostoMunicipal = Math.Round((documentoItem.PrecoTotal * imposto.Municipal) / 100, 2);
                                                documentoItem.ImpostoTotal = Math.Round((documentoItem.ImpostoNacionalFederal + documentoItem.ImpostoImportadosFederal + documentoItem.ImpostoEstadual + documentoItem.ImpostoMunicipal), 2);
                                            }
                                        }
                                    }
                                    #endregion Sped

                                    // Grade rows follow the same ID-based sync, limited to this
                                    // item's stored rows and the incoming item's rows.
                                    for (int g = documentoItem.DocumentoItemGrade.Count - 1; g >= 0; g--)
                                    {
                                        var notaExiste = item.DocumentoItemGrade.Any(x => x.ID == documentoItem.DocumentoItemGrade.ElementAt(g).ID);
                                        if (!notaExiste)
                                            context.DocumentoItemGrade.Remove(documentoItem.DocumentoItemGrade.ElementAt(g));
                                    }

                                    foreach (var grade in item.DocumentoItemGrade)
                                    {
                                        // A grade row with a non-zero ID that is not stored under
                                        // this item is skipped and not created.
                                        var documentoItemGrade = grade.ID == 0 ? new DocumentoItemGrade() : documentoItem.DocumentoItemGrade.FirstOrDefault(x => x.ID == grade.ID);
                                        if (documentoItemGrade != null)
                                        {
                                            documentoItemGrade.LinhaID = grade.LinhaID;
                                            documentoItemGrade.ColunaID = grade.ColunaID;
                                            documentoItemGrade.Qtde = grade.Qtde;

                                            if (documentoItemGrade.ID == 0)
                                                documentoItem.DocumentoItemGrade.Add(grade);
                                        }
                                    }

                                    // Lots follow the same delete, update and create pattern as
                                    // grades, limited to this item.
                                    for (int g = documentoItem.DocumentoItemLote.Count - 1; g >= 0; g--)
                                    {
                                        var notaExiste = item.DocumentoItemLote.Any(x => x.ID == documentoItem.DocumentoItemLote.ElementAt(g).ID);
                                        if (!notaExiste)
                                            context.DocumentoItemLote.Remove(documentoItem.DocumentoItemLote.ElementAt(g));
                                    }

                                    foreach (var lote in item.DocumentoItemLote)
                                    {
                                        var documentoItemLote = lote.ID == 0 ? new DocumentoItemLote() : documentoItem.DocumentoItemLote.FirstOrDefault(x => x.ID == lote.ID);
                                        if (documentoItemLote != null)
                                        {
                                            documentoItemLote.Lote = lote.Lote;
                                            documentoItemLote.Serie = lote.Serie;
                                            documentoItemLote.Fabricacao = lote.Fabricacao;
                                            // Both a null date and DateTime.MinValue are stored as
                                            // null, so an unset date from a form that defaults to
                                            // MinValue does not reach the database as a real date.
                                            if (lote.DataVencimento != null && lote.DataVencimento.Value != DateTime.MinValue)
                                                documentoItemLote.DataVencimento = lote.DataVencimento.Value;
                                            else
                                                documentoItemLote.DataVencimento = null;
                                            documentoItemLote.Qtde = lote.Qtde;

                                            if (documentoItemLote.ID == 0)
                                                documentoItem.DocumentoItemLote.Add(documentoItemLote);
                                        }
                                    }
                                    // add ou atualiza registro de item
                                    if (documentoItem.GUID == Guid.Empty)
                                        documentoItem.GUID = Guid.NewGuid();

                                    // Only items with incoming ID 0 are added here. Items created
                                    // through the GUID fallback that carry a non-zero ID are not
                                    // added.
                                    if (item.ID == 0)
                                    {
                                        // Inclusao and Edicao are stamped only on items added in
                                        // this call. Existing items keep their stamps.
                                        documentoItem.Inclusao = DateTime.Now;
                                        documentoItem.Edicao = DateTime.Now;

                                        doc.DocumentoItem.Add(documentoItem);
                                    }
                                }
                            }
                            #endregion Itens

                            #region DocumentoDocumentoReferenciado
                            // References are kept only for returns or cover operations. Otherwise,
                            // every stored reference is deleted.
                            if (documento.FinalidadeEmissao == (byte)Enumerador.Fiscal.DocumentoDFEFinalidadeEmissao.Devolucao_de_mercadoria || operacao.Acobertamento)
                            {
                                // Within this branch, references use the same ID-based sync as
                                // items: stored references missing from the payload are removed
                                // through the context.
                                for (int i = doc.DocumentoDocumentoReferenciado.Count - 1; i >= 0; i--)
                                {
                                    var notaExiste = documento.DocumentoDocumentoReferenciado.Any(x => x.ID == doc.DocumentoDocumentoReferenciado.ElementAt(i).ID);
                                    if (!notaExiste)
                                        context.DocumentoDocumentoReferenciado.Remove(doc.DocumentoDocumentoReferenciado.ElementAt(i));
                                }

                                foreach (var docReferenciado in documento.DocumentoDocumentoReferenciado)
                                {
                                    var referenciado = docReferenciado.ID == 0 ? new DocumentoDocumentoReferenciado() : doc.DocumentoDocumentoReferenciado.FirstOrDefault(x => x.ID == docReferenciado.ID);
                                    if (referenciado != null)
                                    {
                                        referenciado.Operacao = docReferenciado.Operacao;
                                        referenciado.DocumentoID = documento.ID;
                                        // PessoaReferenciadoID is set to the document's own
                                        // participant for every reference, whatever the payload
                                        // held.
                                        referenciado.PessoaReferenciadoID = documento.PessoaID;

                                        if (referenciado.Operacao == (byte)Enumerador.Fiscal.DocumentoReferenciadoOperacao.NFE || referenciado.Operacao == (byte)Enumerador.Fiscal.DocumentoReferenciadoOperacao.CTE || referenciado.Operacao == (byte)Enumerador.Fiscal.DocumentoReferenciadoOperacao.NotaFiscal || referenciado.Operacao == (byte)Enumerador.Fiscal.DocumentoReferenciadoOperacao.CupomFiscal || referenciado.Operacao == (byte)Enumerador.Fiscal.DocumentoReferenciadoOperacao.NotaFiscal)
                                        {
                                            // Fiscal coupon (CF) references keep model, ECF and
                                            // COO, and clear the key. The other electronic types
                                            // keep the key and clear the coupon fields. Paper
                                            // references keep the CNPJ, number, series and UF
                                            // data.
                                            if (referenciado.Operacao == (byte)Enumerador.Fiscal.DocumentoReferenciadoOperacao.CupomFiscal)
                                            {
                                                referenciado.Chave = "";
                                                referenciado.Modelo = docReferenciado.Modelo;
                                                referenciado.ECF = docReferenciado.ECF;
                                                referenciado.NumeroCOO = docReferenciado.NumeroCOO;
                                            }
                                            else
                                            {
                                                referenciado.Chave = docReferenciado.Chave;
                                                referenciado.Modelo = null;
                                                referenciado.ECF = "";
                                                referenciado.NumeroCOO = "";
                                            }
                                            // For key and coupon references, CNPJ, number,
                                            // referenced emission date, series, subseries and UF
                                            // are always cleared, so no paper data survives a
                                            // change of type.
                                            referenciado.CNPJ = "";
                                            referenciado.Numero = null;
                                            referenciado.EmissaoReferenciado = null;
                                            referenciado.Serie = "";
                                            referenciado.SubSerie = "";
                                            referenciado.UFID = null;
                                        }
                                        else
                                        {
                                            referenciado.Chave = "";
                                            referenciado.ECF = "";
                                            referenciado.NumeroCOO = "";

                                            referenciado.Modelo = docReferenciado.Modelo;
                                            referenciado.CNPJ = docReferenciado.CNPJ;
                                            referenciado.Numero = docReferenciado.Numero ?? null;
                                            referenciado.EmissaoReferenciado = docReferenciado.EmissaoReferenciado ?? null;
                                            referenciado.Serie = docReferenciado.Serie;
                                            referenciado.UFID = docReferenciado.UFID ?? null;
                                        }

                                        // New references get creation stamps and a new GUID every
                                        // time, even when the payload carried a GUID.
                                        if (docReferenciado.ID == 0)
                                        {
                                            referenciado.Inclusao = DateTime.Now;
                                            referenciado.Edicao = DateTime.Now;
                                            referenciado.GUID = Guid.NewGuid();

                                            doc.DocumentoDocumentoReferenciado.Add(referenciado);
                                        }

                                        sequencia++;
                                    }
                                }

                            }
                            else
                            {
                                // When the document is neither a return nor a cover operation,
                                // every stored reference is removed, whatever the payload holds.
                                for (int i = doc.DocumentoDocumentoReferenciado.Count - 1; i >= 0; i--)
                                {
                                    context.DocumentoDocumentoReferenciado.Remove(doc.DocumentoDocumentoReferenciado.ElementAt(i));
                                }
                            }
                            #endregion DocumentoDocumentoReferenciado
                            #region Totais
                            // Para os novos campos de ICMS Total de base e valores de ST
                            doc.ICMSBase = ICMSBase;
                            doc.ICMSValor = ICMSValor;
                            doc.ICMSFCPBase = ICMSFCPBase;
                            doc.ICMSFCPValor = ICMSFCPValor;
                            doc.ICMSFCPSTBase = ICMSFCPSTBase;
                            doc.ICMSFCPSTValor = ICMSFCPSTValor;
                            doc.ICMSSTBase = STReducaoBase;
                            doc.ICMSSTValor = STAliquota;
                            doc.IPIValor = IPIValor;
                            doc.COFINSValor = COFINSValor;
                            doc.PISValor = PISValor;
                            doc.ICMSDesonerado = ICMSDesonerado;


                            // Header totals are recomputed from the tracked items after the sync,
                            // using the same formula as on create. This path has no check that the
                            // total is greater than zero.
                            doc.TotalItens = doc.DocumentoItem.Sum(x => x.SubTotal);
                            doc.TotalFrete = doc.DocumentoItem.Sum(x => x.Frete);
                            doc.TotalSeguro = doc.DocumentoItem.Sum(x => x.Seguro);
                            doc.TotalOutrasDespesas = doc.DocumentoItem.Sum(x => x.OutrasDespesasValor);
                            doc.TotalDesconto = doc.DocumentoItem.Sum(x => x.DescontoValor);
                            doc.TotalNota = doc.TotalItens + STAliquota + IPIValor + doc.TotalFrete + doc.TotalOutrasDespesas + doc.TotalSeguro - doc.TotalDesconto - doc.ICMSDesonerado;
                            doc.ICMSFCPUFDestino = doc.DocumentoItem.Sum(x => x.ValorICMSFCPUFDestino);
                            doc.ICMSPartilhaDestinatario = doc.DocumentoItem.Sum(x => x.ValorICMSUFDestinatario);
                            doc.ICMSPartilhaRemetente = doc.DocumentoItem.Sum(x => x.ValorICMSUFRemetente);
                            doc.ImpostoNacionalFederal = doc.DocumentoItem.Sum(x => x.ImpostoNacionalFederal);
                            doc.ImpostoImportadosFederal = doc.DocumentoItem.Sum(x => x.ImpostoImportadosFederal);
                            doc.ImpostoEstadual = doc.DocumentoItem.Sum(x => x.ImpostoEstadual);
                            doc.ImpostoMunicipal = doc.DocumentoItem.Sum(x => x.ImpostoMunicipal);
                            doc.ImpostoTotalImpostos = doc.DocumentoItem.Sum(x => x.ImpostoTotal);
                            #endregion Totais

                            #region Transportador
                            // The freight responsibility, transporter, type, barge, wagon and
                            // information fields are copied as sent before the transporter type
                            // decides which of the other fields survive.
                            doc.TransportadorFretePorConta = documento.TransportadorFretePorConta ?? null;
                            doc.TransportadorID = documento.TransportadorID ?? null;
                            doc.TransportadorTipo = documento.TransportadorTipo ?? null;
                            doc.TransportadorIdentificacaoBalsa = documento.TransportadorIdentificacaoBalsa;
                            doc.TransportadorIdentificacaoVagao = documento.TransportadorIdentificacaoVagao;
                            doc.TransportadorInformacoes = documento.TransportadorInformacoes;
                            // Placa, veículo, município and RNTC on the header are cleared, and
                            // the transport list is reset, whenever a transporter type is set.
                            // They are kept only when the type is none.
                            if (doc.TransportadorTipo != (int)Enumerador.Fiscal.OperacaoTransportadorTipo.SemTransportador)
                            {
                                doc.TransportadorPlaca = "";
                                doc.TransportadorVeiculo = "";
                                doc.TransportadorMunicipioID = null;
                                doc.TransportadorRNTC = "";
                                doc.DocumentoTransportador = new Collection<DocumentoTransportador>();
                            }
                            else
                            {
                                doc.TransportadorPlaca = documento.TransportadorPlaca;
                                doc.TransportadorVeiculo = documento.TransportadorVeiculo;
                                doc.TransportadorMunicipioID = documento.TransportadorMunicipioID ?? null;
                                doc.TransportadorRNTC = documento.TransportadorRNTC;

                                // With no transporter type, the DocumentoTransportador rows follow
                                // the same ID-based sync as the other child collections.
                                for (int i = doc.DocumentoTransportador.Count - 1; i >= 0; i--)
                                {
                                    var notaExiste = documento.DocumentoTransportador.Any(x => x.ID == doc.DocumentoTransportador.ElementAt(i).ID);
                                    if (!notaExiste)
                                        context.DocumentoTransportador.Remove(doc.DocumentoTransportador.ElementAt(i));
                                }

                                foreach (var transportador in documento.DocumentoTransportador)
                                {
                                    var transportadorEditado = transportador.ID == 0 ? new DocumentoTransportador() : doc.DocumentoTransportador.FirstOrDefault(x => x.ID == transportador.ID);
                                    if (transportadorEditado != null)
                                    {
                                        transportadorEditado.DocumentoID = doc.ID;
                                        transportadorEditado.MunicipioID = transportador.MunicipioID;
                                        transportadorEditado.Placa = transportador.Placa;
                                        transportadorEditado.RNTC = transportador.RNTC;
                                        transportadorEditado.Veiculo = transportador.Veiculo;
                                    }
                                    if(transportador.ID == 0)
                                    {
                                        transportadorEditado.Inclusao = DateTime.Now;
                                        transportadorEditado.Edicao = DateTime.Now;
                                        transportadorEditado.GUID = Guid.NewGuid();
                                        doc.DocumentoTransportador.Add(transportadorEditado);
                                    }
                                }
                            }
                            #endregion Transportador

                            #region Volumes
                            // Volumes are always synced, whatever the transporter type, and stored
                            // volumes missing from the payload are removed through the context.
                            for (int i = doc.DocumentoVolume.Count - 1; i >= 0; i--)
                            {
                                var notaExiste = documento.DocumentoVolume.Any(x => x.ID == doc.DocumentoVolume.ElementAt(i).ID);
                                if (!notaExiste)
                                    context.DocumentoVolume.Remove(doc.DocumentoVolume.ElementAt(i));
                            }
                            foreach (var volume in documento.DocumentoVolume)
                            {
                                var volumeEditado = volume.ID == 0 ? new DocumentoVolume() : doc.DocumentoVolume.FirstOrDefault(x => x.ID == volume.ID);
                                if (volumeEditado != null)
                                {
                                    volumeEditado.DocumentoID = documento.ID;
                                    volumeEditado.Quantidade = volume.Quantidade;
                                    volumeEditado.Especie = volume.Especie;
                                    volumeEditado.Marca = volume.Marca;
                                    volumeEditado.Numeracao = volume.Numeracao;
                                    volumeEditado.PesoBruto = volume.PesoBruto;
                                    volumeEditado.PesoLiquido = volume.PesoLiquido;

                                    // Seals are only added or updated under each volume. This loop
                                    // deletes none of them.
                                    foreach (var vLacre in volume.DocumentoVolumeLacre)
                                    {
                                        var vEditadoLacre = vLacre.ID == 0 ? new DocumentoVolumeLacre() : volumeEditado.DocumentoVolumeLacre.FirstOrDefault(y => y.ID == vLacre.ID);
                                        if (vEditadoLacre != null)
                                        {
                                            vEditadoLacre.ID = vLacre.ID;
                                            // DocumentoVolumeID is the tracked volume's ID, which
                                            // is 0 for a volume created in this call.
                                            vEditadoLacre.DocumentoVolumeID = volumeEditado.ID;
                                            vEditadoLacre.Numero = vLacre.Numero;

                                            if (vLacre.ID == 0)
                                            {
                                                vEditadoLacre.Inclusao = DateTime.Now;
                                                vEditadoLacre.Edicao = DateTime.Now;
                                                vEditadoLacre.GUID = Guid.NewGuid();
                                                volumeEditado.DocumentoVolumeLacre.Add(vEditadoLacre);
                                            }
                                        }
                                    }


                                    if (volume.ID == 0)
                                    {
                                        volumeEditado.Inclusao = DateTime.Now;
                                        volumeEditado.Edicao = DateTime.Now;
                                        volumeEditado.GUID = Guid.NewGuid();
                                        doc.DocumentoVolume.Add(volumeEditado);
                                    }

                                    sequencia++;
                                }
                            }
                            #endregion Volumes

                            #region DocumentoMovimento
                            // Movement links are synced by ID like the other children, with
                            // DocumentoID taken from doc.
                            for (int i = doc.DocumentoMovimento.Count - 1; i >= 0; i--)
                            {
                                var notaExiste = documento.DocumentoMovimento.Any(x => x.ID == doc.DocumentoMovimento.ElementAt(i).ID);
                                if (!notaExiste)
                                    context.DocumentoMovimento.Remove(doc.DocumentoMovimento.ElementAt(i));
                            }
                            foreach (var documentoMovimento in documento.DocumentoMovimento)
                            {
                                var documentoMovimentoEditado = documentoMovimento.ID == 0 ? new DocumentoMovimento() : doc.DocumentoMovimento.FirstOrDefault(x => x.ID == documentoMovimento.ID);
                                if (documentoMovimentoEditado != null)
                                {
                                    documentoMovimentoEditado.DocumentoID = doc.ID;
                                    documentoMovimentoEditado.MovimentoID = documentoMovimento.MovimentoID;
                                    documentoMovimentoEditado.QtdeItems = documentoMovimento.QtdeItems;
                                    documentoMovimentoEditado.ValorTotal = documentoMovimento.ValorTotal;
                                    if (documentoMovimento.ID == 0)
                                        doc.DocumentoMovimento.Add(documentoMovimentoEditado);
                                }
                            }
                            #endregion DocumentoMovimento

                            #region Forma Pagamento
                            // The payment lines being copied already carry the codes and balanced
                            // values computed on the incoming lines earlier in this method.
                            for (int i = doc.DocumentoFormaPagamento.Count - 1; i >= 0; i--)
                            {
                                var notaExiste = documento.DocumentoFormaPagamento.Any(x => x.ID == doc.DocumentoFormaPagamento.ElementAt(i).ID);
                                if (!notaExiste)
                                    context.DocumentoFormaPagamento.Remove(doc.DocumentoFormaPagamento.ElementAt(i));
                            }
                            foreach (var documentoFormaPagamento in documento.DocumentoFormaPagamento)
                            {
                                var documentoFormaPagamentoEditado = documentoFormaPagamento.ID == 0 ? new Models.Fiscal.DocumentoFormaPagamento() : doc.DocumentoFormaPagamento.FirstOrDefault(x => x.ID == documentoFormaPagamento.ID);

                                // New payment lines are first matched by GUID, so a line already
                                // added under the same GUID gets updated rather than duplicated.
                                if (documentoFormaPagamento.ID == 0)
                                    documentoFormaPagamentoEditado = doc.DocumentoFormaPagamento.FirstOrDefault(x => x.GUID == documentoFormaPagamento.GUID);
                                // A line that is still unmatched after the ID and GUID lookups
                                // becomes a new row, so no incoming payment line is skipped here.
                                if (documentoFormaPagamentoEditado == null)
                                    documentoFormaPagamentoEditado = new Models.Fiscal.DocumentoFormaPagamento();

                                if (documentoFormaPagamentoEditado != null)
                                {
                                    documentoFormaPagamentoEditado.DocumentoID = doc.ID;
                                    documentoFormaPagamentoEditado.FormaPagamentoID = documentoFormaPagamento.FormaPagamentoID;
                                    documentoFormaPagamentoEditado.FormaPagamentoTipo = documentoFormaPagamento.FormaPagamentoTipo;
                                    documentoFormaPagamentoEditado.FormaPagamentoOperacao = documentoFormaPagamento.FormaPagamentoOperacao;
                                    documentoFormaPagamentoEditado.CredenciadoraCartao = documentoFormaPagamento.CredenciadoraCartao;
                                    documentoFormaPagamentoEditado.QtdeParcelas = documentoFormaPagamento.QtdeParcelas;
                                    documentoFormaPagamentoEditado.Valor = documentoFormaPagamento.Valor;
                                    documentoFormaPagamentoEditado.ValorBruto = documentoFormaPagamento.ValorBruto;
                                    documentoFormaPagamentoEditado.Desconto = documentoFormaPagamento.Desconto;
                                    // Codigo is the value assigned by the numbering pass above for
                                    // lines that had none, or the one the caller sent.
                                    documentoFormaPagamentoEditado.Codigo = documentoFormaPagamento.Codigo;

                                    // Stored installments can only be deleted from a payment that
                                    // already exists. A new payment has no stored installments.
                                    if (documentoFormaPagamentoEditado.ID != 0)
                                    {
                                        for (int j = documentoFormaPagamentoEditado.DocumentoFormaPagamentoParcela.Count - 1; j >= 0; j--)
                                        {
                                            var notaExiste = documentoFormaPagamento.DocumentoFormaPagamentoParcela.Any(x => x.ID == documentoFormaPagamentoEditado.DocumentoFormaPagamentoParcela.ElementAt(j).ID);
                                            if (!notaExiste)
                                                context.DocumentoFormaPagamentoParcela.Remove(documentoFormaPagamentoEditado.DocumentoFormaPagamentoParcela.ElementAt(j));
                                        }
                                    }
                                    // ToList copies the incoming installments before iterating, so
                                    // the loop works on a fixed snapshot.
                                    foreach (var documentoFormaPagamentoParcela in documentoFormaPagamento.DocumentoFormaPagamentoParcela.ToList())
                                    {
                                        var documentoFormaPagamentoParcelaEditado = documentoFormaPagamentoParcela.ID == 0 ? new DocumentoFormaPagamentoParcela() : documentoFormaPagamentoEditado.DocumentoFormaPagamentoParcela.FirstOrDefault(x => x.ID == documentoFormaPagamentoParcela.ID);
                                        if (documentoFormaPagamentoParcelaEditado != null)
                                        {
                                            // Production documents require installment due dates
                                            // no earlier than emission, and an installment number
                                            // other than zero.
                                            if (documento.TipoEmitente == (int)Enumerador.Fiscal.Ambiente.Producao && documentoFormaPagamentoParcela.Vencimento < documento.Emissao)
                                                throw new Exception("Data de vencimento da parcela não informada ou menor que Data de Emissão");
                                            if (documento.TipoEmitente == (int)Enumerador.Fiscal.Ambiente.Producao && documentoFormaPagamentoParcela.Parcela == 0)
                                                throw new Exception("Número da parcela inválido ou não informado.");

                                            // The parent payment's ID is 0 for a payment created
                                            // in this call.
                                            documentoFormaPagamentoParcelaEditado.DocumentoFormaPagamentoID = documentoFormaPagamentoEditado.ID;
                                            documentoFormaPagamentoParcelaEditado.Parcela = documentoFormaPagamentoParcela.Parcela;
                                            documentoFormaPagamentoParcelaEditado.Vencimento = documentoFormaPagamentoParcela.Vencimento;
                                            documentoFormaPagamentoParcelaEditado.Valor = documentoFormaPagamentoParcela.Valor;

                                            if (documentoFormaPagamentoParcela.ID == 0)
                                            {
                                                documentoFormaPagamentoParcelaEditado.Inclusao = DateTime.Now;
                                                documentoFormaPagamentoParcelaEditado.Edicao = DateTime.Now;
                                                documentoFormaPagamentoParcelaEditado.GUID = Guid.NewGuid();

                                                documentoFormaPagamentoEditado.DocumentoFormaPagamentoParcela.Add(documentoFormaPagamentoParcelaEditado);
                                            }
                                        }
                                    }

                                    // Lines with incoming ID 0 get fresh stamps and a new GUID
                                    // before being added to the stored document.
                                    if (documentoFormaPagamento.ID == 0)
                                    {
                                        documentoFormaPagamentoEditado.Inclusao = DateTime.Now;
                                        documentoFormaPagamentoEditado.Edicao = DateTime.Now;
                                        documentoFormaPagamentoEditado.GUID = Guid.NewGuid();

                                        doc.DocumentoFormaPagamento.Add(documentoFormaPagamentoEditado);
                                    }
                                }
                            }
                            #endregion Forma Pagamento

                            #region Integracao
                            // Integration links are synced here. The block after the create and
                            // edit branches then marks their targets as imported, reading the
                            // incoming list.
                            for (int i = doc.DocumentoIntegracao.Count - 1; i >= 0; i--)
                            {
                                var notaExiste = documento.DocumentoIntegracao.Any(x => x.ID == doc.DocumentoIntegracao.ElementAt(i).ID);
                                if (!notaExiste)
                                    context.DocumentoIntegracao.Remove(doc.DocumentoIntegracao.ElementAt(i));
                            }
                            foreach (var integracao in documento.DocumentoIntegracao)
                            {
                                var integracaoEditado = integracao.ID == 0 ? new DocumentoIntegracao() : doc.DocumentoIntegracao.FirstOrDefault(x => x.ID == integracao.ID);
                                if (integracaoEditado != null)
                                {
                                    integracaoEditado.DocumentoID = doc.ID;
                                    integracaoEditado.IntegracaoID = integracao.IntegracaoID;
                                    integracaoEditado.QtdeItems = integracao.QtdeItems;
                                    integracaoEditado.Codigo = integracao.Codigo;
                                    integracaoEditado.Tipo = integracao.Tipo;
                                    if (integracao.ID == 0)
                                        doc.DocumentoIntegracao.Add(integracaoEditado);
                                }
                            }
                            #endregion Integracao

                            // An edit is saved before its audit entry is written, so the entry
                            // records doc.ID after the save. validaDocumento chooses between the
                            // save that takes the user and the basic save, matching the Novo and
                            // NovoBasic split used on create.
                            if (validaDocumento)
                                context.SaveChanges(usuario);
                            else
                                context.SaveChangesBasic();

                            #region Auditoria
                            // This post-save audit leaves every previous value empty and reads the
                            // new values from the incoming documento, including its Modelo, which
                            // the edit does not copy onto doc.
                            if (!sincronizacao)
                            {
                                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao
                                   , "Documentos Fiscais Eletrônicos (DFe)"
                                   , "Fiscal/Documento"
                                   , "Fiscal/DocumentoDFE"
                                   , doc.ID.ToString()
                                   , "[{'campo': 'Emissão', 'anterior': '', 'atual': '" + documento.Emissao.ToShortDateString() + "'},{'campo': 'Participante', 'anterior': '', 'atual': '" + documento.PessoaNome + "'},{'campo': 'Modelo', 'anterior': '', 'atual': '" + documento.Modelo + "'},{'campo': 'Natureza Operação', 'anterior': '', 'atual': '" + documento.NaturezaOperacaoDescricao + "'},{'campo': 'Total Nota', 'anterior': '', 'atual': '" + documento.TotalNota.ToString("N") + "'}]"
                                   , usuario);
                                auditoriaRepository.Salvar(auditoria, usuario);
                            }
                            #endregion Auditoria

                            #endregion Editar
                        }

                        //Ajustar integração
                        foreach (var item in documento.DocumentoIntegracao)
                        {
                            // Stock adjustments and transfers listed in the document's
                            // integrations are marked as imported, but only when they belong to
                            // the user's company. IDs that are not found are skipped silently.
                            if (item.Tipo == (int)Enumerador.Fiscal.DocumentoIntegracaoTipo.AcertoAjusteEstoque)
                            {
                                // The adjustment is loaded with tracking, so setting Importado is
                                // written by the save that follows. The lookup is limited to the
                                // user's company.
                                var acertoAjuste = context.AcertoAjuste.FirstOrDefault(f => f.ID == item.IntegracaoID && f.EmpresaID == usuario.EmpresaID);
                                if (acertoAjuste != null)
                                    acertoAjuste.Importado = true;
                            }
                            else if (item.Tipo == (int)Enumerador.Fiscal.DocumentoIntegracaoTipo.TransferenciaEstoque)
                            {
                                // Transfers use the same company-scoped, tracked lookup, and a
                                // missing ID leaves nothing changed.
                                var transferencia = context.TransferenciaEstoque.FirstOrDefault(f => f.ID == item.IntegracaoID && f.EmpresaID == usuario.EmpresaID);
                                if (transferencia != null)
                                    transferencia.Importado = true;
                            }
                        }

                        // The second save persists the Importado flags set just above. For a new
                        // document it is also the first save of the document shown here, unless
                        // Novo or NovoBasic already saved it.
                        if (validaDocumento)
                            context.Save();
                        else
                            context.SaveChangesBasic();
                        #endregion Trying to Salve Documento
                        // Commit happens only after both saves succeed. An exception thrown at any
                        // earlier point skips this call.
                        trans.Commit();
                    }
                }
                catch (DbEntityValidationException dbVal)
                {
                    // Entity validation errors are joined into one message of the form - Campo:
                    // "X", Erro: "Y", with no separator between entries, so callers get every
                    // failing field at once.
                    string erros = "";
                    foreach (var entityValidationErrors in dbVal.EntityValidationErrors)
                    {
                        foreach (var validationError in entityValidationErrors.ValidationErrors)
                        {
                            erros += string.Format("- Campo: \"{0}\", Erro: \"{1}\"", validationError.PropertyName, validationError.ErrorMessage);
                        }
                    }
                    // When the exception holds no validation entries, the rethrown message is
                    // empty.
                    throw new Exception(erros);

                }
                catch (Exception ex)
                {
                    // Every other failure is rethrown as a plain Exception whose message comes
                    // from the inner exception chain. Because the transaction is not committed, it
                    // rolls back when disposed.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    // The transaction is disposed here and again when the using block ends. If it
                    // was not committed, the first dispose rolls it back.
                    trans.Dispose();
                }
            }
        }
}
}
