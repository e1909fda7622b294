/*
 * Manages lots of fiscal documents for each company and establishment. Salvar works inside one
 * transaction. It requires at least one item, and each item's document must belong to the user's
 * company and establishment and be neither authorized nor cancelled. It then fills a missing code
 * from GetProximoCodigo and checks the lot-generation permission. A new lot is inserted stamped
 * with the user's company and establishment. For an existing lot, the stored items are
 * synchronized with the incoming list. Failures are rethrown with a message built by
 * InnerException.Exception.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Data.Entity;
using System.Linq;

namespace Repository.Fiscal
{ 
    /// <summary> 
    /// Repositório
    /// </summary> 
    public class DocumentoLoteRepository : GenericRepository<DocumentoLote> 
    { 
        public DocumentoLoteRepository(EntitiesContext context) : base(context) { }

        #region Ter próximo código

        /// <summary> 
        /// Metodo responsavel por obter o próximo código disponivel. 
        /// </summary>
        /// <param name="empresaId">Id da empresa</param> 
        /// <param name="estabelecimentoId">Id do estabelecimento</param> 
        public long GetProximoCodigo(int empresaId, long estabelecimentoId)
        {
            try
            {
                // Takes the largest numeric code among this company and establishment's lots and
                // adds one, for example stored codes "3" and "7" give 8, and no lots gives 1.
                // ToList brings the rows into memory, where each string code goes through
                // Convert.ToInt64.
                return Convert.ToInt64(ObterTodos().Any(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId) ? ObterTodos().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId).ToList().Max(x => Convert.ToInt64(x.Codigo)) + 1 : 1);
            }
            catch
            {
                // Any exception, such as a non-numeric stored code, makes the method return 1.
                return 1;
            }
        }

        #endregion

        #region Salvar

        /// <summary>
        /// Metodo responsavel por Salvar o registro. 
        /// </summary>
        public void Salvar(DocumentoLote documentoLote, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                { 
                    if (!documentoLote.DocumentoLoteItem.Any())
                    {
                        throw new Exception("Nenhum documento fiscal adicionado nesse lote, obrigatório no mínimo um documento.");
                    }

                    foreach (var item in documentoLote.DocumentoLoteItem)
                    {
                        // The lookup is scoped to the user's company and establishment, so a
                        // document from another establishment is reported as not found.
                        var documento = context.Documento.FirstOrDefault(x => x.ID == item.DocumentoID && x.EmpresaID == usuario.EmpresaID && x.EstabelecimentoID == usuario.EstabelecimentoID);

                        if (documento == null)
                        {
                            throw new Exception("Documento não encontrado");
                        }

                        // Situacao is stored as an int and compared against the eStatusDocumento
                        // values.
                        if (documento.Situacao == (int)Models.Fiscal.Documento.eStatusDocumento.Autorizado)
                        {
                            throw new Exception("Não é permitido documento autorizado");
                        }

                        if (documento.Situacao == (int)Models.Fiscal.Documento.eStatusDocumento.Cancelado)
                        {
                            throw new Exception("Não é permitido documento cancelado");
                        }
                    }

                    // This runs before the ID check, so new and existing lots without a code both
                    // get the next number, for example "5" when codes 1 to 4 exist.
                    if(string.IsNullOrEmpty(documentoLote.Codigo))
                    {
                        documentoLote.Codigo = GetProximoCodigo(usuario.EmpresaID, usuario.EstabelecimentoID).ToString();
                    }

                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    if (documentoLote.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoNFSE/GerarLote", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        
                        // Company and establishment come from the user, not from the incoming
                        // object.
                        documentoLote.EmpresaID = usuario.EmpresaID;
                        documentoLote.EstabelecimentoID = usuario.EstabelecimentoID;

                        Novo(documentoLote, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoNFSE/GerarLote", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The stored lot is loaded with the same company and establishment filter,
                        // so a lot from elsewhere raises "Lote não encontrado".
                        var entity = ObterTodos().FirstOrDefault(x => x.ID == documentoLote.ID && x.EmpresaID == usuario.EmpresaID && x.EstabelecimentoID == usuario.EstabelecimentoID);

                        if (entity == null)
                        {
                            throw new Exception("Lote não encontrado");
                        }

                        // Walks the stored items from the last index down, so a removal does not
                        // shift the positions still to be visited. For example, stored IDs 10, 11,
                        // 12 with incoming IDs 11 and 0 remove 12 and then 10.
                        for (int i = entity.DocumentoLoteItem.Count - 1; i >= 0; i--)
                        {
                            if (documentoLote.DocumentoLoteItem.All(x => x.ID != entity.DocumentoLoteItem.ElementAt(i).ID))
                            {
                                context.DocumentoLoteItem.Remove(entity.DocumentoLoteItem.ElementAt(i));
                            }
                        }
                        
                        foreach (var item in documentoLote.DocumentoLoteItem)
                        {
                            // ID 0 means a new item. Any other ID is matched against the stored
                            // items, and only DocumentoID is copied onto it.
                            var documentoLoteItem = item.ID == 0 ? new DocumentoLoteItem() : entity.DocumentoLoteItem.FirstOrDefault(x => x.ID == item.ID);

                            documentoLoteItem.DocumentoID = item.DocumentoID;

                            if (item.ID == 0)
                            {
                                entity.DocumentoLoteItem.Add(documentoLoteItem);
                            }
                        }

                        // A single SaveChanges writes the removals, additions and DocumentoID
                        // changes together.
                        context.SaveChanges(usuario);
                    }


                    transaction.Commit();

                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }
        #endregion
    } 
} 
