/*
 * Returns the tax rows of document items whose document belongs to a company and establishment and
 * was issued on a day between two dates, inclusive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models.Fiscal;
using Models;
using Infra.Resource;

namespace Repository.Fiscal
{
    public class DocumentoItemTributoRepository : GenericRepository<DocumentoItemTributo>
    {
        public DocumentoItemTributoRepository(EntitiesContext context)
            : base(context)
        {

        }

        public List<DocumentoItemTributo> GetPeriodoPorEmissaoEntradasAutorizado(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            // These are the same whole-day bounds, so the times in inicio and fim are dropped.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // The filter keeps entry documents in any situation, plus documents of any nature that
            // are authorized.
            return this.context.DocumentoItemTributo.Where(w => w.DocumentoItem.Documento.EmpresaID == empresaId && w.DocumentoItem.Documento.EstabelecimentoID == estabelecimentoId && (w.DocumentoItem.Documento.Natureza == (int)Enumerador.Fiscal.DocumentoNatureza.Entrada || w.DocumentoItem.Documento.Situacao == (int)Enumerador.Fiscal.DocumentoDFESituacao.Autorizado) && w.DocumentoItem.Documento.Emissao.CompareTo(dataInicio) >= 0 && w.DocumentoItem.Documento.Emissao.CompareTo(datafim) <= 0).ToList();
        }
    }
}
