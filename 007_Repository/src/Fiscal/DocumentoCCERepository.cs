/*
 * Stores correction records tied to a document, numbering them per document and moving them from
 * Situacao 1 to 4 once a Chave is received. Salvar checks the user's permission and that the
 * parent Documento belongs to the user's company. It then inserts with the next sequence from
 * ObterProximaSequencia, or updates the stored record, all inside one transaction.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Linq;
using ViewModels.Fiscal;
using ViewModels.Seguranca;
using Integration;
using System.Data.Entity.Infrastructure;
using System.Web;
using System.IO.Compression;
using Infra;

namespace Repository.Fiscal
{
    public class DocumentoCCERepository : GenericRepository<DocumentoCCE>
    {
        public DocumentoCCERepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Loads every record of the document into memory and returns the highest Sequencia plus
        /// one, or 1 when there are none. For example, sequences 1, 2 and 3 give 4.
        /// </summary>
        public byte ObterProximaSequencia(long documentoId)
        {
            var lista = ObterTodos().Where(x => x.DocumentoID == documentoId).ToList();

            byte sequencia = 0;

            if (lista.Any())
            {
                sequencia = lista.Max(x => Convert.ToByte(x.Sequencia));
            }

            // Because of the cast to byte, 255 plus 1 wraps to 0 in the default unchecked context.
            // Convert.ToByte throws if a stored Sequencia does not fit in a byte.
            return (byte)(sequencia + 1);
        }

        public void Salvar(DocumentoCCE cce, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepo = new AutorizacaoRepository(context);
                    if (cce.ID == 0)
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoCCE/Novo")) { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                        var documentoIdNovo = cce.DocumentoID;
                        // Company ownership is checked through the parent document, since the
                        // record itself is looked up only by DocumentoID.
                        if (!context.Documento.Any(x => x.ID == documentoIdNovo && x.EmpresaID == usuario.EmpresaID))
                            throw new Exception("Registro não encontrado");

                        cce.Sequencia = ObterProximaSequencia(cce.DocumentoID);
                        cce.Situacao = 1; //Pendente

                        this.Novo(cce, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoCCE/Editar")) { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                        var cceBD = this.ObterPorId(cce.ID);

                        if (cceBD == null)
                            throw new Exception("Registro não encontrado");

                        var documentoIdBanco = cceBD.DocumentoID;
                        if (!context.Documento.Any(x => x.ID == documentoIdBanco && x.EmpresaID == usuario.EmpresaID))
                            throw new Exception("Registro não encontrado");

                        // Once a record reaches Situacao 4 it can no longer be edited here.
                        if (cceBD.Situacao == 4)
                            throw new Exception("CCe já autorizado não é permitido editar");

                        // An incoming Chave authorizes the record and stores Autorizacao and XML
                        // with it. Without a Chave, only Motivo is updated.
                        if (!string.IsNullOrEmpty(cce.Chave) && cceBD.Situacao != 4)
                        {
                            //Autorizada
                            cceBD.Situacao = 4;
                            cceBD.Chave = cce.Chave;
                            cceBD.Autorizacao = cce.Autorizacao;
                            cceBD.XML = cce.XML;
                        }
                        else
                        {
                            cceBD.Motivo = cce.Motivo;
                        }

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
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
