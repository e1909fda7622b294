/*
 * Returns the document items whose document belongs to a company and establishment and was issued
 * between two dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models.Fiscal;
using Models;
using Infra.Resource;

namespace Repository.Fiscal
{
    public class DocumentoItemRepository : GenericRepository<DocumentoItem>
    {
        public DocumentoItemRepository(EntitiesContext context)
            : base(context)
        {

        }

        public List<DocumentoItem> GetPeriodoPorEmissao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            // The bounds cover whole days, from midnight of inicio to 23:59:59.997 of fim, so the
            // time part of both arguments is ignored.
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            return this.context.DocumentoItem.Where(x => x.Documento.EmpresaID == empresaId && x.Documento.EstabelecimentoID == estabelecimentoId && x.Documento.Emissao.CompareTo(dataInicio) >= 0 && x.Documento.Emissao.CompareTo(datafim) <= 0).ToList();
        }
    }
}
