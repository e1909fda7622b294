/*
 * Stores RPS number and token records per company and establishment and hands out one not yet
 * linked to a document. Salvar validates the number and token and checks the user's permission.
 * Inside a transaction it then inserts a record stamped with the user's company and establishment,
 * or updates the stored one. GetProximoCodigo picks records whose DocumentoID, DocumentoLoteID and
 * DocumentoLoteItemID are all null.
 */
using System;
using System.Linq;
using System.Transactions;
using Models.Fiscal;
using Models;
using Models.Seguranca;
using Repository.Seguranca;
using Infra.Resource;

namespace Repository.Fiscal
{
    public class DocumentoAIRPSRepository : GenericRepository<DocumentoAIRPS>
    {
        public DocumentoAIRPSRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
		/// Obter próximo código para criação de um novo objeto do tipo DocumentoAIRPS
		/// </summary>
		/// <returns>DocumentoAIRPS</returns>
		public DocumentoAIRPS GetProximoCodigo(int empresaId, long estabelecimentoId)
        {
            // With no record for the company and establishment, or on any exception, an empty new
            // DocumentoAIRPS comes back. When records exist but every one is linked,
            // FirstOrDefault yields null, so callers must handle both cases.
            try
            {
                var temRegistro = ObterTodos().Any(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId);

                return temRegistro ? ObterTodos().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.DocumentoID == null && x.DocumentoLoteID == null && x.DocumentoLoteItemID == null).FirstOrDefault() : new DocumentoAIRPS();
            }
            catch
            {
                return new DocumentoAIRPS();
            }
        }

        public void Salvar(DocumentoAIRPS documentoAIRPS, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Both checks run before the permission check and apply to inserts and updates
                    // alike.
                    if (string.IsNullOrEmpty(documentoAIRPS.NumeroRPS))
                        throw new Exception("Numero do RPS não localizado.");

                    if (string.IsNullOrEmpty(documentoAIRPS.TokenRPS))
                        throw new Exception("Numero Token não localizado.");

                    var autorizacaoRepo = new AutorizacaoRepository(context);

                    if (documentoAIRPS.ID == 0)
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoNFSE/CadastrarAIRPS"))
                            throw new Exception("Você não tem autorização para esta ação(Gravar arquivos AIRPS na base de dados)");

                        documentoAIRPS.EmpresaID = usuario.EmpresaID;
                        documentoAIRPS.EstabelecimentoID = usuario.EstabelecimentoID;

                        this.Novo(documentoAIRPS, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoNFSE/AtualizarAIRPS")) { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                        var documentoAUIRPSBanco = ObterPorId(documentoAIRPS.ID);

                        // A record of another company is treated as missing.
                        if (documentoAUIRPSBanco == null || documentoAUIRPSBanco.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Registro não encontrado");

                        // Only NumeroRPS, TokenRPS and DataUtilizacao are copied, so the stored
                        // links to documents and lots keep their values.
                        documentoAUIRPSBanco.NumeroRPS = documentoAIRPS.NumeroRPS;
                        documentoAUIRPSBanco.TokenRPS = documentoAIRPS.TokenRPS;
                        documentoAUIRPSBanco.DataUtilizacao = documentoAIRPS.DataUtilizacao;


                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The transaction is left uncommitted, and the error is rethrown as a new
                    // Exception carrying InnerException.Exception's message.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }

            }

        }
    }
}
