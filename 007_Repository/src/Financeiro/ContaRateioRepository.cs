/*
 * Reads cost-split rows (ContaRateio) of financial accounts for a period, widening the dates to
 * whole days and filtering through the linked Conta. One query filters by due date within a
 * company and establishment; the other selects by plan account and lets a numeric code choose
 * which date of the account is compared.
 */
using Models;
using Models.Financeiro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Financeiro
{
    public class ContaRateioRepository : GenericRepository<ContaRateio>
    {
        public ContaRateioRepository(EntitiesContext context) : base(context)
        {
        }

        public IList<ContaRateio> ObterPorPeriodoVencimento(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Filters on the account's Vencimento only, with no check on the account's Status.
            return context.ContaRateio.Where(x => x.Conta.EmpresaID == empresaID && x.Conta.Vencimento.CompareTo(dataInicio) >= 0 && x.Conta.Vencimento.CompareTo(datafim) <= 0 && x.Conta.EstabelecimentoID == estabelecimentoID).ToList();
        }

        /// <summary>
        /// There is no establishment parameter, so results cover every establishment of the
        /// company, limited to accounts with Status Normal.
        /// </summary>
        public IList<ContaRateio> GetPorPeriodoPlanoConta(DateTime inicio, DateTime fim, int empresaID, long planoContaId, byte tipoperiodo)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // tipoperiodo picks the date field: 0 Vencimento, 1 Inclusao, 2 Emissao, 3 Pagamento
            // and 4 Referencia, all on the account.
            switch (tipoperiodo)
            {
                case 0:
                    return context.ContaRateio.Where(x => x.Conta.EmpresaID == empresaID && x.Conta.Status == (int)Enumerador.Geral.StatusCadastro.Normal && x.Conta.Vencimento.CompareTo(dataInicio) >= 0 && x.Conta.Vencimento.CompareTo(datafim) <= 0 && x.PlanoContaID == planoContaId).ToList();
                case 1:
                    return context.ContaRateio.Where(x => x.Conta.EmpresaID == empresaID && x.Conta.Status == (int)Enumerador.Geral.StatusCadastro.Normal && x.Conta.Inclusao.CompareTo(dataInicio) >= 0 && x.Conta.Inclusao.CompareTo(datafim) <= 0 && x.PlanoContaID == planoContaId).ToList();
                case 2:
                    return context.ContaRateio.Where(x => x.Conta.EmpresaID == empresaID && x.Conta.Status == (int)Enumerador.Geral.StatusCadastro.Normal && x.Conta.Emissao.CompareTo(dataInicio) >= 0 && x.Conta.Emissao.CompareTo(datafim) <= 0 && x.PlanoContaID == planoContaId).ToList();
                case 3:
                    // When the account has no Pagamento date, the rateio row's own Inclusao is
                    // compared instead, so unpaid accounts still match by inclusion date.
                    return context.ContaRateio.Where(x => x.Conta.EmpresaID == empresaID && x.Conta.Status == (int)Enumerador.Geral.StatusCadastro.Normal && (x.Conta.Pagamento ?? x.Inclusao).CompareTo(dataInicio) >= 0 && (x.Conta.Pagamento ?? x.Inclusao).CompareTo(datafim) <= 0 && x.PlanoContaID == planoContaId).ToList();
                case 4:
                    // Referencia falls back the same way to the rateio row's Inclusao when null.
                    return context.ContaRateio.Where(x => x.Conta.EmpresaID == empresaID && x.Conta.Status == (int)Enumerador.Geral.StatusCadastro.Normal && (x.Conta.Referencia ?? x.Inclusao).CompareTo(dataInicio) >= 0 && (x.Conta.Referencia ?? x.Inclusao).CompareTo(datafim) <= 0 && x.PlanoContaID == planoContaId).ToList();
                // Any other code behaves like 0 and filters by Vencimento.
                default:
                    return context.ContaRateio.Where(x => x.Conta.EmpresaID == empresaID && x.Conta.Status == (int)Enumerador.Geral.StatusCadastro.Normal && x.Conta.Vencimento.CompareTo(dataInicio) >= 0 && x.Conta.Vencimento.CompareTo(datafim) <= 0 && x.PlanoContaID == planoContaId).ToList();
            }

        }
    }
}
