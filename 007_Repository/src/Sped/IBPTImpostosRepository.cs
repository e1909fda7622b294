/*
 * Filters IBPT tax rows by NCM id, version and UF id, on top of the inherited generic repository
 * operations.
 */
namespace Repository.Sped
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Models;
    using Models.Sped;

    public class IBPTImpostosRepository : GenericRepository<IBPTImpostos>
    {
        public IBPTImpostosRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// The query is returned unexecuted, so it runs against the context only when enumerated.
        /// </summary>
        public IEnumerable<IBPTImpostos> ObterPorNcmVersaoUf(Int32 NcmId, String Versao, Byte UfId)
        {
            return context.IBPTImpostos.Where(p => p.NCMID == NcmId && p.Versao == Versao && p.UFID == UfId);
        }
    }
}
