/*
 * Summary row for one reconciliation, pairing stored totals with read-only display strings. The
 * byte codes Tipo, Situacao, PeriodoTipo and Conciliador each become a label through GenericEnum
 * over their own enum. Each decimal total has a matching string formatted with "N". The Extrato
 * totals and QtdeExtrato sit beside the account-side totals, but nothing here computes one from
 * the other.
 */
using Newtonsoft.Json;
using System;

namespace ViewModels.Financeiro
{
    public class ConciliacaoFinanceiraViewModel
    {
        public long ID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Inicio { get; set; }

        public DateTime Fim { get; set; }

        public string ContaFinanceiraNome { get; set; }

        public string Administradora { get; set; }

        public byte Tipo { get; set; }

        public byte Situacao { get; set; }

        public byte PeriodoTipo { get; set; }

        public byte Conciliador { get; set; }

        /// <summary>
        /// Unlike the other byte codes, Por has no label property.
        /// </summary>
        public byte Por { get; set; }

        public decimal Total { get; set; }

        public decimal TotalTaxaAntecipacao { get; set; }

        public decimal TotalAjusteDebito { get; set; }

        public decimal TotalDiferenca { get; set; }

        public decimal TotalReceber { get; set; }

        public decimal TotalTaxaAdministracao { get; set; }

        public decimal TotalValorExtrato { get; set; }

        public decimal TotalTaxaAdministracaoExtrato { get; set; }

        public decimal TotalTaxaAntecipacaoExtrato { get; set; }

        public decimal TotalLiquidoExtrato { get; set; }

        public int QtdeExtrato { get; set; }

        /// <summary>
        /// Uses a fixed day-first pattern with seconds, independent of culture. Periodo uses the
        /// culture's short date instead.
        /// </summary>
        public string InclusaoFormatado => Inclusao.ToString("dd/MM/yyyy HH:mm:ss");

        /// <summary>
        /// Joins the two culture short dates with " a ". Nothing checks that Inicio comes before
        /// Fim.
        /// </summary>
        public string Periodo => Inicio.ToShortDateString() + " a " + Fim.ToShortDateString();

        /// <summary>
        /// Each code is read through its own enum, so the same byte can give different labels in
        /// TipoNome and PeriodoTipoNome.
        /// </summary>
        public string TipoNome => Enumerador.GenericEnum<Enumerador.Financeiro.ConciliacaoFinanceiraTipo>.GetDescription(Tipo);

        public string SituacaoNome => Enumerador.GenericEnum<Enumerador.Financeiro.ConciliacaoFinanceiraSituacao>.GetDescription(Situacao);

        public string PeriodoTipoNome => Enumerador.GenericEnum<Enumerador.Financeiro.ConciliacaoFinanceiraPeriodo>.GetDescription(PeriodoTipo);

        public string ConciliadorNome => Enumerador.GenericEnum<Enumerador.Financeiro.ConciliacaoFinanceiraConciliador>.GetDescription(Conciliador);

        public string TotalFormatado => Total.ToString("N");

        public string TotalTaxaAntecipacaoFormatado => TotalTaxaAntecipacao.ToString("N");

        public string TotalAjusteDebitoFormatado => TotalAjusteDebito.ToString("N");

        public string TotalDiferencaFormatado => TotalDiferenca.ToString("N");

        public string TotalReceberFormatado => TotalReceber.ToString("N");

        public string TotalTaxaAdministracaoFormatado => TotalTaxaAdministracao.ToString("N");

        public string TotalValorExtratoFormatado => TotalValorExtrato.ToString("N");

        public string TotalTaxaAdministracaoExtratoFormatado => TotalTaxaAdministracaoExtrato.ToString("N");

        public string TotalTaxaAntecipacaoExtratoFormatado => TotalTaxaAntecipacaoExtrato.ToString("N");

        public string TotalLiquidoExtratoFormatado => TotalLiquidoExtrato.ToString("N");
    }
}
