/*
 * Finds the DocumentoMovimento linked to a movement ID, filtered by the movement's company and
 * establishment. It comes in three variants: a tracked entity, an untracked copy, and one that
 * loads the document and its items eagerly. Each returns the first match, or null when none
 * exists.
 */
using Models;
using Models.Fiscal;
using Models.Seguranca;
using System.Data.Entity;
using System.Linq;

namespace Repository.Fiscal
{ 
    /// <summary> 
    /// Repositório
    /// </summary> 
    public class DocumentoMovimentoRepository : GenericRepository<DocumentoMovimento> 
    { 
        public DocumentoMovimentoRepository(EntitiesContext context)
            : base(context)
        {
        }

        public DocumentoMovimento ObterPorMovimentoId(long movimentoId, int empresaId, long estabelecimentoId)
        {
            return context.DocumentoMovimento.FirstOrDefault(x => x.MovimentoID == movimentoId && x.Movimento.EmpresaID == empresaId && x.Movimento.EstabelecimentoID == estabelecimentoId);
        }


        public DocumentoMovimento ObterPorMovimentoIdSemEstaAtachado(long movimentoId, int empresaId, long estabelecimentoId)
        {
            // AsNoTracking returns an entity the context does not track, so changes made to it are
            // not written by a later SaveChanges.
            return context.DocumentoMovimento.AsNoTracking().FirstOrDefault(x => x.MovimentoID == movimentoId && x.Movimento.EmpresaID == empresaId && x.Movimento.EstabelecimentoID == estabelecimentoId);
        }

        public DocumentoMovimento ObterPorMovimentoIdComIncludes(long movimentoId, int empresaId, long estabelecimentoId)
        {
            // Include loads Documento and its DocumentoItem collection in the same query, so
            // reading them later needs no further queries.
            return context.DocumentoMovimento.Include(i => i.Documento).Include(i => i.Documento.DocumentoItem).FirstOrDefault(x => x.MovimentoID == movimentoId && x.Movimento.EmpresaID == empresaId && x.Movimento.EstabelecimentoID == estabelecimentoId);
        }
    } 
} 
