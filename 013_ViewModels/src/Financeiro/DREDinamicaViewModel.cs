/*
 * Holds one line of a configurable DRE report: group, code, account-plan code and its indent text,
 * a total, and up to two levels of grouping, each with its name, total and order. CodigoNome and
 * the formatted totals are what a view shows.
 */
using Enumerador.Financeiro;
using System;

namespace ViewModels.Financeiro
{
    public class DREDinamicaViewModel
    {
        public string Grupo { get; set; }
        public string Codigo { get; set; }
        public string PlanoContaCodigo { get; set; }
        public string PlanoContaEspacos { get; set; }
        public decimal Total { get; set; }
        public string Agrupador { get; set; }
        public decimal TotalAgrupador { get; set; }
        public byte Ordem { get; set; }

        public Guid? DREModeloAgrupadorAgrupadorGUID { get; set; }
        public string AgrupadorAgrupador { get; set; }
        public byte OrdemAgrupador { get; set; }

        public byte Operacao { get; set; }
        public long? ID { get; set; }
        public byte ResumoTipo { get; set; }
        public byte? Tipo { get; set; }

        /// <summary>
        /// Code, one space, then PlanoContaEspacos; when that is null the result ends in a single
        /// space.
        /// </summary>
        public string CodigoNome
        {
            get { return Codigo + " " + PlanoContaEspacos; }
        }

        public string TotalFormatado { get { return Total.ToString("N"); } }

        public string TotalAgrupadorFormatado { get { return TotalAgrupador.ToString("N"); } }
    }
}
