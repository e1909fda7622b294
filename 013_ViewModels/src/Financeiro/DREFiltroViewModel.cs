/*
 * Carries the DRE report filter: start and end as text, which date the period uses (one of the
 * TipoPeriodoDRE values), status, establishments as one string, and whether to show the result
 * accounts. The two getters rewrite the period ends as month-first text with a time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Financeiro
{
    public class DREFiltroViewModel
    {
        /// <summary>Which date of the accounts the DRE period filters on (TipoPeriodo).</summary>
        public enum TipoPeriodoDRE
        {
            Emissão = 0,
            Vencimento = 1,
            Pagamento = 2
        }

        public string Inicio { get; set; }
        public string Fim { get; set; }

        public byte TipoPeriodo { get; set; }

        public string Situacao { get; set; }

        public string Estabelecimentos { get; set; }

        public bool MostrarPlanoContaResultado { get; set; }

        /// <summary>
        /// Parses Inicio with the current culture and writes it month first with hour and minute,
        /// so under pt-BR a day/month input comes out month/day with "00:00" when no time was
        /// given. Text that is not a date throws FormatException.
        /// </summary>
        public string GetInicioMMDDYYYY()
        {
            return Convert.ToDateTime(Inicio).ToString("MM/dd/yyyy HH:mm");
        }

        public string GetFimMMDDYYYY()
        {
            return Convert.ToDateTime(Fim).ToString("MM/dd/yyyy HH:mm");
        }
    }
}
