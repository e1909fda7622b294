/*
 * Reads Empresa data through the Entity Framework context handed to the base repository: either
 * one Empresa with its related graph loaded eagerly, or the Estabelecimento rows of one Empresa
 * that have SincronizarRabbit set.
 */
using Models.dbo;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.dbo
{
    public partial class EmpresaRepository : GenericRepository<Models.dbo.Empresa>
    {
        public EmpresaRepository(Models.EntitiesContext context)
            : base(context)
        {
        }
        public Models.dbo.Empresa ObterPorIdIncludes(int id)
        {
            // Each Select-based Include loads that collection on every Estabelecimento as part of
            // the same query; FirstOrDefault yields null when no Empresa has this ID.
            return context.Empresa
              .Include(i => i.EmpresaSocio)
              .Include(i => i.Estabelecimento)
              .Include(i => i.Estabelecimento.Select(s => s.EstabelecimentoAutorizacaoDownload))
              .Include(i => i.Estabelecimento.Select(s => s.EstabelecimentoCertificado))
              .Include(i => i.Estabelecimento.Select(s => s.EstabelecimentoConfiguracao))
              .Include(i => i.Estabelecimento.Select(s => s.EstabelecimentoConfiguracaoNFCe))
              .Include(i => i.Estabelecimento.Select(s => s.EstabelecimentoConfiguracaoNFSeNotas))
              .Include(i => i.Estabelecimento.Select(s => s.EstabelecimentoContato))
              .Include(i => i.Estabelecimento.Select(s => s.EstabelecimentoEmail))
              .Include(i => i.Estabelecimento.Select(s => s.EstabelecimentoHistorico))
              .FirstOrDefault(f => f.ID == id);

        }

        public IEnumerable<Estabelecimento> ObterTodosEstabelecimentosRabbit(int empresaId)
        {
            // The query is deferred and runs only when enumerated, so the context must still be
            // open at that point.
            return context.Estabelecimento.Where(w => w.EmpresaID == empresaId && w.SincronizarRabbit);
        }
    }
}
