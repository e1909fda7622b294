/*
 * Reads sale movements (Movimento rows) from the repository's context and returns them as lists,
 * with each method building one filtered query. Most queries are scoped to a company and
 * establishment, taken from the Usuario or passed in, while the synchronization queries filter by
 * company only. Most of them also require Saida nature and accept a row whose Status is null as
 * well as one that is Finalizado. The date-range methods first widen the given dates to whole
 * days. The synchronization methods start from VendasParaSincronizar so that related items load
 * with each sale, and each public method runs its query at once through ToList.
 */
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Dapper;


namespace Repository.Movimentacao
{
    public partial class MovimentoRepository : GenericRepository<Movimento>
    {
        /// <summary>
        /// Returns cancelled Saida movements of the user's company and establishment whose Inclusao
        /// falls within the whole days from inicio to fim, both ends inclusive.
        /// </summary>
        public List<Movimento> GetVendasCanceladaPorInclusao(DateTime inicio, DateTime fim, Usuario usuario)
        {
            // The range is rebuilt from the year, month and day of each argument, so the time of
            // day is dropped. For example, 5 March 2024 at 14:10 becomes 05/03/2024 00:00:00.000.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            // The end bound is 23:59:59.997 of fim's day, so with inicio and fim both on 5 March
            // the range is 05/03 00:00:00.000 to 05/03 23:59:59.997; if fim's day is before
            // inicio's, no row can match and the list is empty.
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // CompareTo >= 0 and <= 0 make both bounds inclusive; the Status test passes when
            // Status is null or Finalizado, so rows never given a status are kept.
            return context.Movimento.Where(x => x.EmpresaID == usuario.EmpresaID && 
                                                x.EstabelecimentoID == usuario.EstabelecimentoID && 
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Cancelada &&
                                                x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0 &&
                                                (x.Status == null || x.Status.Value == (int)Models.Movimentacao.Movimento.MovimentoStatus.Finalizado)).ToList();
        }

        /// <summary>
        /// Uses the same whole-day range as GetVendasCanceladaPorInclusao, but tested against
        /// Emissao instead of Inclusao.
        /// </summary>
        public List<Movimento> GetVendasCanceladaPorEmissao(DateTime inicio, DateTime fim, Usuario usuario)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Unlike the Inclusao version, this filter has no Status condition, so cancelled rows
            // with any Status are returned.
            return context.Movimento.Where(x => x.EmpresaID == usuario.EmpresaID &&
                                                x.EstabelecimentoID == usuario.EstabelecimentoID &&
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Cancelada &&
                                                x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0).ToList();
        }


        /// <summary>
        /// Returns every Estornada Saida movement authorised by this user on the given cash
        /// register, with no date, Status or PedidoID condition.
        /// </summary>
        public List<Movimento> GetVendasEstornadaPorUsuarioCaixa(Usuario usuario, long caixaId)
        {
            // The checks that UsuarioAutorizadoID and CaixaID are not null drop rows where either
            // is unset before CaixaID.Value is compared with caixaId.
            return context.Movimento.Where(x => x.UsuarioAutorizadoID != null &&
                                                x.CaixaID != null &&
                                                x.UsuarioAutorizadoID == usuario.Id &&
                                                x.EmpresaID == usuario.EmpresaID &&
                                                x.EstabelecimentoID == usuario.EstabelecimentoID &&
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Estornada &&
                                                x.CaixaID.Value == caixaId).ToList();
        }

        /// <summary>
        /// Narrows the register and user scope of GetVendasEstornadaPorUsuarioCaixa to rows with no
        /// PedidoID, Inclusao within the whole-day range, and Status null or Finalizado.
        /// </summary>
        public List<Movimento> GetVendasEstornadaPorUsuarioCaixaPorInclusao(DateTime inicio, DateTime fim, Usuario usuario, long caixaId)
        {
            // These are the same whole-day bounds as in GetVendasCanceladaPorInclusao: inicio at
            // 00:00:00.000 and fim at 23:59:59.997.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // PedidoID == null keeps only rows without a PedidoID;
            // GetVendasEstornadaPorUsuarioCaixaAtendimento takes the complementary set with
            // PedidoID != null.
            return context.Movimento.Where(x => x.UsuarioAutorizadoID != null &&
                                                x.CaixaID != null &&
                                                x.UsuarioAutorizadoID == usuario.Id &&
                                                x.EmpresaID == usuario.EmpresaID &&
                                                x.EstabelecimentoID == usuario.EstabelecimentoID &&
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Estornada &&
                                                x.CaixaID.Value == caixaId &&
                                                x.PedidoID == null &&
                                                x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0 &&
                                                (x.Status == null || x.Status.Value == (int)Models.Movimentacao.Movimento.MovimentoStatus.Finalizado)).ToList();
        }

        /// <summary>
        /// Identical to the Inclusao variant, except that Emissao is the date tested against the
        /// range.
        /// </summary>
        public List<Movimento> GetVendasEstornadaPorUsuarioCaixaPorEmissao(DateTime inicio, DateTime fim, Usuario usuario, long caixaId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            return context.Movimento.Where(x => x.UsuarioAutorizadoID != null &&
                                                x.CaixaID != null &&
                                                x.UsuarioAutorizadoID == usuario.Id &&
                                                x.EmpresaID == usuario.EmpresaID &&
                                                x.EstabelecimentoID == usuario.EstabelecimentoID &&
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Estornada &&
                                                x.CaixaID.Value == caixaId && 
                                                x.PedidoID == null &&
                                                x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0 &&
                                                (x.Status == null || x.Status.Value == (int)Models.Movimentacao.Movimento.MovimentoStatus.Finalizado)).ToList();
        }

        /// <summary>
        /// Returns this user's Estornada rows on the register that do carry a PedidoID, with no
        /// date bound; together with the PorInclusao and PorEmissao variants, which require
        /// PedidoID to be null, it splits the reversals by that field.
        /// </summary>
        public List<Movimento> GetVendasEstornadaPorUsuarioCaixaAtendimento(Usuario usuario, long caixaId)
        {
            return context.Movimento.Where(x => x.UsuarioAutorizadoID != null &&
                                                x.CaixaID != null &&
                                                x.UsuarioAutorizadoID == usuario.Id &&
                                                x.EmpresaID == usuario.EmpresaID &&
                                                x.EstabelecimentoID == usuario.EstabelecimentoID &&
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Estornada &&
                                                x.CaixaID.Value == caixaId &&
                                                x.PedidoID != null &&
                                                (x.Status == null || x.Status.Value == (int)Models.Movimentacao.Movimento.MovimentoStatus.Finalizado)).ToList();
        }

        public List<Movimento> GetVendasEstornadaPorUsuarioCaixaFaltandoSincronizar(Usuario usuario, long caixaId)
        {
            // Uses the same user and register scope as above, limited to rows whose
            // SincronizacaoStatus is still NaoSincronizado; no PedidoID or date condition applies,
            // so rows with and without a PedidoID are both returned.
            return context.Movimento.Where(x => x.UsuarioAutorizadoID != null &&
                                                x.CaixaID != null &&
                                                x.UsuarioAutorizadoID == usuario.Id &&
                                                x.EmpresaID == usuario.EmpresaID &&
                                                x.EstabelecimentoID == usuario.EstabelecimentoID &&
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Estornada &&
                                                x.CaixaID.Value == caixaId &&
                                                x.SincronizacaoStatus == (int)Models.Movimentacao.Movimento.SincronizacaoMovimentoStatus.NaoSincronizado &&
                                                (x.Status == null || x.Status.Value == (int)Models.Movimentacao.Movimento.MovimentoStatus.Finalizado)).ToList();
        }

        public List<Movimento> GetVendasEstornadaFaltandoSincronizar(int empresaId)
        {
            // Filters the eager-loading query from VendasParaSincronizar, so each returned sale
            // comes with its items and complements; the scope is the company alone, across all
            // establishments, users and registers.
            return VendasParaSincronizar().Where(x => x.EmpresaID == empresaId && 
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Estornada &&
                                                x.SincronizacaoStatus == (int)Models.Movimentacao.Movimento.SincronizacaoMovimentoStatus.NaoSincronizado &&
                                                (x.Status == null || x.Status.Value == (int)Models.Movimentacao.Movimento.MovimentoStatus.Finalizado)).ToList();
        }

        /// <summary>
        /// The closed sales still to be sent: the rows VendaFechar leaves (an Entrada sale, as it
        /// accepts no other, Encerrada, Finalizado and NaoSincronizado), scoped only by empresaId.
        /// </summary>
        public List<Movimento> GetVendasEncerradaFaltandoSincronizar(int empresaId)
        {
            // Composing on the IQueryable means the Includes and this Where run as a single
            // database query when ToList executes.
            return VendasParaSincronizar().Where(x => x.EmpresaID == empresaId &&
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Entrada &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Encerrada &&
                                                x.SincronizacaoStatus == (int)Models.Movimentacao.Movimento.SincronizacaoMovimentoStatus.NaoSincronizado &&
                                                (x.Status == null || x.Status.Value == (int)Models.Movimentacao.Movimento.MovimentoStatus.Finalizado)).ToList();
        }

        /// <summary>
        /// The cancelled orders still to be sent: the rows CancelarEncomenda leaves (Cancelada,
        /// Status Cancelado, NaoSincronizado).
        /// </summary>
        public List<Movimento> GetEncomendasCanceladaFaltandoSincronizar(int empresaId)
        {
            // There is no Natureza condition here, and Status must be non-null and equal
            // EncomendaStatus.Cancelado, a value from a different enumeration than the
            // MovimentoStatus.Finalizado test used elsewhere; a row with a null Status is
            // excluded.
            return VendasParaSincronizar().Where(x => x.EmpresaID == empresaId &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Cancelada &&
                                                x.SincronizacaoStatus == (int)Models.Movimentacao.Movimento.SincronizacaoMovimentoStatus.NaoSincronizado &&
                                                x.Status != null && x.Status.Value == (int)Enumerador.Movimentacao.EncomendaStatus.Cancelado).ToList();
        }

        /// <summary>
        /// Sales with what the sync's payload (VendaEncerradasObjeto) reads without a null check:
        /// each line's item and each complement's own item.
        /// </summary>
        private IQueryable<Movimento> VendasParaSincronizar()
        {
            // Each Include path also loads every navigation along it: the first brings each
            // MovimentoItem with its Item, the second adds each line's complements with their
            // ItemComplemento, and the third adds each complement's sub-items with their Item.
            // Nothing executes here; callers add Where and ToList.
            return context.Movimento.Include(x => x.MovimentoItem.Select(i => i.Item))
                .Include(x => x.MovimentoItem.Select(i => i.MovimentoItemComplemento.Select(c => c.ItemComplemento)))
                .Include(x => x.MovimentoItem.Select(i => i.MovimentoItemComplemento.Select(c => c.MovimentoItemComplementoItem.Select(ci => ci.Item))));
        }

        /// <summary>
        /// Returns at most quantidade Saida rows of the given company and establishment whose
        /// Status is null or Finalizado, with no Situacao condition; Take runs in the query after
        /// the Where, so quantidade 10 yields up to ten matching rows and 0 yields an empty list.
        /// </summary>
        public List<Movimento> GetVendaPorQuantidade(int quantidade, int empresaId, long estabelecimentoId)
        {
            return context.Movimento.Where(x => x.EmpresaID == empresaId &&
                                                x.EstabelecimentoID == estabelecimentoId &&
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                (x.Status == null || x.Status.Value == (int)Models.Movimentacao.Movimento.MovimentoStatus.Finalizado)).Take(quantidade).ToList();
        }


        /// <summary>
        /// Same as GetVendaPorQuantidade with the extra requirement that Situacao is Encerrada, so
        /// the cap of quantidade applies only to rows that pass that test.
        /// </summary>
        public List<Movimento> GetVendaPorQuantidadeEncerrada(int quantidade, int empresaId, long estabelecimentoId)
        {
            return context.Movimento.Where(x => x.EmpresaID == empresaId &&
                                                x.EstabelecimentoID == estabelecimentoId &&
                                                x.Natureza == (int)Enumerador.Movimentacao.MovimentoNatureza.Saida &&
                                                x.Situacao == (int)Enumerador.Movimentacao.VendaSituacao.Encerrada &&
                                                (x.Status == null || x.Status.Value == (int)Models.Movimentacao.Movimento.MovimentoStatus.Finalizado)).Take(quantidade).ToList();
        }
    }
}
