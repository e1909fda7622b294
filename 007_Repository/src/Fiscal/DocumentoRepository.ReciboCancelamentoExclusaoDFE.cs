/*
 * Records a receipt on an existing fiscal document, cancels an authorized one, or deletes a
 * pending one. Each of the three methods runs inside its own transaction on the shared context.
 * Each loads the stored record with ObterPorId and treats a record from another company as not
 * found. It then gates the action on the numeric Situacao: editing is refused at 4 or 5 for
 * TipoEmissao 0 and leaves the record at 3, cancelling needs 4, and deleting needs 1. Audit
 * entries are written through an AuditoriaRepository built on the same context before the commit.
 */
using Infra.Resource;
using Models.dbo;
using Models.Fiscal;
using Models.Seguranca;
using Repository.dbo;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using ViewModels.Fiscal;

namespace Repository.Fiscal
{
   public partial class DocumentoRepository:GenericRepository<Documento>
    {
        /// <summary>
        /// Validates the incoming documento against the database, then updates only the stored
        /// record's Recibo, Situacao and Edicao; validaDocumento turns off the CPF/CNPJ check and
        /// the audit entry and picks which save method runs.
        /// </summary>
        public void SalvarRecibo(Documento documento, Usuario usuario, bool validaDocumento = true, bool sincronizacao = false)
        {
            // Declared outside the using block so the previous receipt is still available for the
            // log written after the transaction has finished.
            string reciboAtual = "";
            using (System.Data.Entity.DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {                    
                    if (documento.DocumentoItem.Count == 0)
                    {
                        throw new Exception("Não é possível salvar DF-e sem itens");
                    }

                    // A document whose issue date is later than its entry/exit date is rejected;
                    // equal dates pass.
                    if(documento.Emissao > documento.EntradaSaida)
                    {
                        throw new Exception("Emissão não pode ser maior Entrada/Saída");
                    }

                    if (documento.PessoaID == 0)
                    {
                        throw new Exception("Participante não encontrado");
                    }

                    // The participant lookup is filtered by the user's company, so a PessoaID from
                    // another company fails the same way as a missing one.
                    var pessoa = context.Pessoa.AsNoTracking().FirstOrDefault(x => x.ID == documento.PessoaID && x.EmpresaID == usuario.EmpresaID);

                    if (pessoa == null)
                    {
                        throw new Exception("Participante não encontrado");
                    }

                    // Contains is a substring test, so any Modelo text holding "55" triggers the
                    // check. A participant with Tipo 1 must have a CPF, and every other Tipo must
                    // have a CNPJ.
                    if (!String.IsNullOrEmpty(documento.Modelo) && documento.Modelo.Contains("55") && validaDocumento)
                    {
                        if (pessoa.Tipo == 1)
                        {
                            if (String.IsNullOrEmpty(pessoa.CPF))
                            {
                                throw new Exception("Participante não tem CPF cadastrado");
                            }
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(pessoa.CNPJ))
                            {
                                throw new Exception("Participante não tem CNPJ cadastrado");
                            }
                        }
                    }

                    // The required-field checks here and below apply only when TipoEmissao is 0;
                    // other emission types skip them.
                    if (documento.TipoEmissao == 0 && documento.IndFormaPagamento == null)
                    {
                        throw new Exception("Forma de Pagamento Obrigatório");
                    }

                    if (documento.TipoEmissao == 0 && documento.NaturezaOperacaoID == null)
                    {
                        throw new Exception("Natureza da Operação Obrigatório");
                    }
                    // The operation must exist for the user's company, and its Modelo must not be
                    // "0".
                    var operacao = context.Operacao.AsNoTracking().FirstOrDefault(x => x.ID == documento.OperacaoID && x.EmpresaID == usuario.EmpresaID);

                    if (operacao == null)
                    {
                        throw new Exception("Operação não encontrada");
                    }

                    if (operacao.Modelo == "0")
                    {
                        throw new Exception("Modelo de Operação inválida para DF-e");
                    }

                    if (documento.TipoEmissao == 0 && documento.FinalidadeEmissao == null)
                    {
                        throw new Exception("Finalidade Obrigatório");
                    }

                    // Purpose 4 (return) requires at least one referenced document; for model 55
                    // operations every payment entry is also removed from the incoming documento.
                    if (documento.TipoEmissao == 0 && documento.FinalidadeEmissao == 4)//Devolução
                    {
                        if (documento.DocumentoDocumentoReferenciado.Count == 0)
                        {
                            throw new Exception("Nenhum documento referênciado para a devolução da mercadoria");
                        }

                        if (operacao.Modelo == "55")
                        {
                            // Walks the collection from the last index down so each removal never
                            // shifts an element that is still to be visited.
                            for (int i = documento.DocumentoFormaPagamento.Count - 1; i >= 0; i--)
                            {
                                documento.DocumentoFormaPagamento.Remove(documento.DocumentoFormaPagamento.ElementAt(i));
                            }
                        }
                    }

                    var estabelecimentoRepository = new EstabelecimentoRepository(context);
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    var auditoriaRepository = new AuditoriaRepository(context);
                    
                    // An ID of 0 means the document was never stored; this method only edits, so
                    // it stops here.
                    if (documento.ID == 0)
                    {
                        throw new Exception("Registro não encontrado");
                    }
                    else
                    {
                        //Edita o cabeçalho
                        var conta = ObterPorId(documento.ID);
                        if (conta == null || conta.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Registro não encontrado");
                        }
                        
                        // The old receipt is captured before it is overwritten a few lines below.
                        if (!String.IsNullOrEmpty(conta.Recibo))
                        {
                            reciboAtual = conta.Recibo;
                        }
                        
                        if (documento.TipoEmissao == 0 && conta.Situacao == 4)
                        {
                            throw new Exception("Nota autorizada, por isso não é permitida editar esse documento");
                        }

                        if (documento.TipoEmissao == 0 && conta.Situacao == 5)
                        {
                            throw new Exception("Nota cancelada, por isso não é permitida editar esse documento");
                        }

                        //Auditoria
                        if (validaDocumento)
                        {
                            // Audit type 2 stores old and new values for Recibo and Total Nota as
                            // a JSON-like text. The old total comes from the stored record and the
                            // new one from the incoming document.
                            var audit = auditoriaRepository.CriarAuditoria(2, "Documentos Fiscais Eletrônicos (DFe)", "Fiscal/Documento", "Fiscal/DocumentoDFE", documento.ID.ToString(), "[" +
                                                                                        "{'campo': 'Recibo', 'anterior': '" + conta.Recibo + "', 'atual': '" + documento.Recibo + "'}," +
                                                                                        "{'campo': 'Total Nota', 'anterior': '" + conta.TotalNota.ToString("N") + "', 'atual': '" + documento.TotalNota.ToString("N") + "'}" +
                                                                                        "]", usuario);
                            auditoriaRepository.Salvar(audit, usuario);
                        }

                        conta.Edicao = DateTime.Now;
                        conta.Recibo = documento.Recibo;
                        // Status 3 is set whenever a receipt is saved, replacing whatever non-4/5
                        // status was there before.
                        conta.Situacao = 3;
                        //Apenas o Documento Processar não tem validações!
                        if (validaDocumento)
                        {
                            // The validated path and the processing path call different context
                            // save methods; the choice follows validaDocumento.
                            context.Save();
                        }
                        else
                        {
                            context.SaveChangesBasic();
                        }
                    }
                                        
                    // Nothing is persisted unless this commit runs; any exception above leaves the
                    // transaction uncommitted when it is disposed.
                    transaction.Commit();

                }
                catch (System.Data.Entity.Validation.DbEntityValidationException e)
                {
                    // Flattens every entity validation error into one message with no separator
                    // between entries. For example, two errors become "- Campo: "A", Erro: "x"-
                    // Campo: "B", Erro: "y"".
                    string msg = "";

                    foreach (var eve in e.EntityValidationErrors)
                    {
                        foreach (var ve in eve.ValidationErrors)
                        {
                            msg += string.Format("- Campo: \"{0}\", Erro: \"{1}\"",
                                    ve.PropertyName,
                                    ve.ErrorMessage);
                        }
                    }
                    // Throwing from inside a catch block is not caught by the sibling catch below,
                    // so the flattened message reaches the caller as is.
                    throw new Exception(msg);
                }
                catch (Exception ex)
                {
                    // Every other exception is rethrown as a new Exception whose message is built
                    // by InnerException.Exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }

            }
            // The log is written only when a receipt existed and the new one is empty, i.e. the
            // receipt was cleared. It runs after the transaction, so it is not rolled back with
            // it. For example, an old receipt "123" and a null new one produce Detalhe "Recibo
            // anterior: 123".
            if (!string.IsNullOrEmpty(reciboAtual) && string.IsNullOrEmpty(documento.Recibo) && reciboAtual != documento.Recibo)
            {
                DocumentoLogRepository logRepository = new DocumentoLogRepository(context);
                // Reads documento.Operacao, so the caller's documento must have that navigation
                // property set or this line throws.
                logRepository.Salvar(new DocumentoLog()
                {
                    DocumentoID = documento.ID,
                    Modelo = documento.Operacao.Modelo,
                    Situacao = 1,
                    Data = DateTime.Now,
                    Motivo = "Alteração de recibo",
                    Detalhe ="Recibo anterior: "+ reciboAtual
                }, usuario);
            }
        }

        /// <summary>
        /// Marks an authorized document for cancellation and returns its GUID as text. Exceptions
        /// here are not wrapped, unlike in SalvarRecibo.
        /// </summary>
        public string CancelarDFE(long id, string justificativa, Usuario usuario, string chaveCancelamento, bool sincronizacao = false)
        {
            using (System.Data.Entity.DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Null, empty, or fewer than 15 characters is rejected; a 14-character
                    // justification fails and a 15-character one passes.
                    if (String.IsNullOrEmpty(justificativa) || justificativa.Length < 15)
                    {
                        throw new Exception("Informe no mínimo 15 caracteres");
                    }

                  

                    var conta = ObterPorId(id);
                    if (conta == null || conta.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Documento não encontrado");
                    }

                    // Only status 4 (authorized) can be cancelled; pending, receipt-saved or
                    // already cancelled documents are refused.
                    if (conta.Situacao != 4)
                    {
                        throw new Exception("Documento não está autorizado, por isso não é permitido cancelar");
                    }


                    // On the synchronization path the status goes straight to 5 here, because no
                    // server response will follow.
                    if (sincronizacao)
                    {
                        //Quando não é sincronização so atualiza a situação depois que o servidor retornar uma resposta (em sucesso ou falha)
                        conta.Situacao = 5;
                    }
                    // The justification and cancellation key are stored in both paths, so the
                    // later server step can read them from the record.
                    conta.CancelamentoJustificativa = justificativa;
                    conta.ChaveCancelamento = chaveCancelamento;

                    var auditoriaRepository = new AuditoriaRepository(context);
                    // Audit type 4 logs the document's current values with empty previous values,
                    // and it records Situação as Cancelado even when the status has not yet been
                    // changed to 5.
                    var audit = auditoriaRepository.CriarAuditoria(4, "Documentos Fiscais Eletrônicos (DFe)", "Fiscal/Documento", "Fiscal/DocumentoDFE", conta.ID.ToString(), "[" +
                                                                                 "{'campo': 'Emissão', 'anterior': '', 'atual': '" + conta.Emissao.ToShortDateString() + "'}," +
                                                                                 "{'campo': 'Participante', 'anterior': '', 'atual': '" + conta.PessoaNome + "'}," +
                                                                                 "{'campo': 'Modelo', 'anterior': '', 'atual': '" + conta.Modelo + "'}," +
                                                                                 "{'campo': 'Chave', 'anterior': '', 'atual': '" + conta.Chave + "'}," +
                                                                                 "{'campo': 'Natureza Operação', 'anterior': '', 'atual': '" + conta.NaturezaOperacaoDescricao + "'}," +
                                                                              
                                                                                 "{'campo': 'Total Nota', 'anterior': '', 'atual': '" + conta.TotalNota.ToString("N") + "'}," +
                                                                                 "{'campo': 'Situação', 'anterior': '', 'atual': 'Cancelado'}" +
                                                                                 "]", usuario);
                    auditoriaRepository.Salvar(audit, usuario);



                    

                    // This save overload takes the user, unlike the context save calls in
                    // SalvarRecibo.
                    context.SaveChanges(usuario);


                    transaction.Commit();
                    // The GUID is read after the commit; it is the value the caller uses to
                    // identify the cancelled document.
                    return conta.GUID.ToString();

                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes a document only while it is still pending (status 1), writing a type 3 audit
        /// entry in the same transaction first.
        /// </summary>
        public void ExcluirDFE(long id, Usuario usuario)
        {
            using (System.Data.Entity.DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {                    
                    var conta = ObterPorId(id);
                    if (conta == null || conta.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Documento não encontrado");
                    }

                    if (conta.Situacao != 1)
                    {
                        throw new Exception("Documento não está pendente, por isso não é permitido excluir");
                    }


                    var auditoriaRepository = new AuditoriaRepository(context);
                    // The audit is built from the loaded record before Excluir runs, so the
                    // deleted document's values are kept in the audit text.
                    var audit = auditoriaRepository.CriarAuditoria(3, "Documentos Fiscais Eletrônicos (DFe)", "Fiscal/Documento", "Fiscal/DocumentoDFE", conta.ID.ToString(), "[" +
                                                                              "{'campo': 'Emissão', 'anterior': '', 'atual': '" + conta.Emissao.ToShortDateString() + "'}," +
                                                                              "{'campo': 'Participante', 'anterior': '', 'atual': '" + conta.PessoaNome + "'}," +
                                                                              "{'campo': 'Modelo', 'anterior': '', 'atual': '" + conta.Modelo + "'}," +
                                                                              "{'campo': 'Natureza Operação', 'anterior': '', 'atual': '" + conta.NaturezaOperacaoDescricao + "'}," +
                                                                              "{'campo': 'Total Nota', 'anterior': '', 'atual': '" + conta.TotalNota.ToString("N") + "'}" +
                                                                              "]", usuario);
                    auditoriaRepository.Salvar(audit, usuario);

                    // If Excluir throws, the transaction is never committed, so the audit entry
                    // written above is not committed either.
                    Excluir(conta, usuario);
                  
                    transaction.Commit();

                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }
    }
}
