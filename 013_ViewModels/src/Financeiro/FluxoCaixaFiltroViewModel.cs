/*
 * Carries the cash-flow filter: report model, start and end dates each with a separate hour
 * string, which date to filter on, operation type, chosen statuses and establishments, whether to
 * show overdue and running totals, and a projection id.
 */
using Enumerador.Financeiro;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Financeiro
{
    public class FluxoCaixaFiltroViewModel
    {
        /// <summary>
        /// Only EstablecimentosId starts as an empty list.
        /// </summary>
        public FluxoCaixaFiltroViewModel()
        {
            EstabelecimentosId = new List<long>();
        }

        [Display(Name = "Modelo")]
        public byte Modelo { get; set; }

        [Display(Name = "Inicio")]
        public string Inicio { get; set; }
        public string InicioHora { get; set; }

        [Display(Name = "Fim")]
        public string Fim { get; set; }
        public string FimHora { get; set; }

        [Display(Name = "Tipo Data")]
        public byte TipoData { get; set; }

        [Display(Name = "Filtro Operação")]
        public byte Tipo { get; set; }

        /// <summary>
        /// Situacoes is not created by the constructor, so it is null until something assigns it.
        /// </summary>
        [Display(Name = "Situação")]
        public List<byte> Situacoes { get; set; }

        [Display(Name = "Estabelecimentos")]
        public List<long> EstabelecimentosId { get; set; }

        [Display(Name = "Vencidos")]
        public bool MostrarVencidos { get; set; }
        [Display(Name = "Acumulados")]
        public bool MostrarAcumulados { get; set; }
        /// <summary>
        /// A long id; zero is its default when no projection is chosen.
        /// </summary>
        [Display(Name = "Projeção")]
        public long MetaProjecaoID { get; set; }
    }
}
