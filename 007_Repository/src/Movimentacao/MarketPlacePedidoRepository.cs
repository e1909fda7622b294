/*
 * Looks up marketplace orders by GUID or by the movement they are linked to. Only the GUID lookup
 * loads the related marketplace, and only the list lookup filters by company.
 */
using Models;
using Models.Movimentacao;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Movimentacao
{
    public class MarketPlacePedidoRepository : GenericRepository<MarketPlacePedido>
    {
        public MarketPlacePedidoRepository(EntitiesContext context)
            : base(context)
        {

        }

        public MarketPlacePedido ObterPorGuid(Guid guid)
        {
            return context.MarketPlacePedido
                .AsNoTracking()
                .Include(i => i.MarketPlace)
                .FirstOrDefault(f => f.GUID == guid);
        }

        /// <summary>
        /// Unlike the other lookups, the result is tracked by the context and is not filtered by
        /// company; with several matches, whichever one the database returns first is used.
        /// </summary>
        public MarketPlacePedido ObterPorMovimentoId(long movimentoId)
        {
            return context.MarketPlacePedido
               .FirstOrDefault(f => f.MovimentoID != null && f.MovimentoID.Value == movimentoId);
        }

        /// <summary>
        /// Materialized with ToList, so the query runs here rather than when the caller enumerates
        /// it.
        /// </summary>
        public IList<MarketPlacePedido> ObterTodosMovimentoId(long movimentoId, int empresaId)
        {
            return context.MarketPlacePedido
              .AsNoTracking()
              .Where(w => w.MovimentoID != null && w.MovimentoID.Value == movimentoId && w.EmpresaID == empresaId)
              .ToList();
        }
    }
}
