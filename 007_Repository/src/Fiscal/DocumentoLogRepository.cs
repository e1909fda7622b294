/*
 * Saves a fiscal document log entry inside a database transaction. An entry with ID 0 is inserted
 * through the base repository's Novo, but only after the user's permission group is authorized for
 * the DF-e creation route. Any other entry is loaded by ID and its fields are overwritten, then
 * saved with the user. The transaction is committed only after the insert or update returns. Any
 * failure is rethrown as a new Exception whose message comes from InnerException.Exception.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Data.Entity;

namespace Repository.Fiscal
{ 
    /// <summary> 
    /// Repositório
    /// </summary> 
    public class DocumentoLogRepository : GenericRepository<DocumentoLog> 
    { 
        public DocumentoLogRepository(EntitiesContext context)
            : base(context)
        {
        }

        #region Salvar

        /// <summary>
        /// Metodo responsavel por Salvar o registro. 
        /// </summary>
        public void Salvar(DocumentoLog documentoLog, Usuario usuario)
        {

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {

                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    // ID 0 marks an entry not yet stored, so the permission check and Novo apply
                    // only to inserts.
                    if (documentoLog.ID == 0)
                    {
                        if(!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoDFE/Novo",""))
                        {
                            throw new Exception("Você não tem autorização para incluir uma DF-e");
                        }
                        
                        Novo(documentoLog, usuario);
                    }
                    else
                    {
                        // Copies the fields one by one onto the entity loaded from the context, so
                        // SaveChanges writes them as an update of that tracked row.
                        var entity = ObterPorId(documentoLog.ID);

                        entity.DocumentoID = documentoLog.DocumentoID;
                        entity.Modelo = documentoLog.Modelo;
                        entity.NF = documentoLog.NF;
                        entity.Serie = documentoLog.Serie;
                        entity.Data = documentoLog.Data;
                        entity.Situacao = documentoLog.Situacao;
                        entity.Motivo = documentoLog.Motivo;
                        entity.Detalhe = documentoLog.Detalhe;

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();

                }
                catch (Exception ex)
                {
                    // Every error, including the authorization refusal above, reaches the caller
                    // as a plain Exception carrying the message built from ex.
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
