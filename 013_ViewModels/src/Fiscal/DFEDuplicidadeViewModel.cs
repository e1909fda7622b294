/*
 * Holds data for checking duplicate fiscal documents. A DFEDuplicidade groups notes with their
 * items, Furos entries that carry only an NF number, and per-payment-form totals. The constructor
 * creates each list empty, so callers can add to them without null checks. The formatted getters
 * turn raw numbers and dates into display strings each time they are read. DFEDuplicidadeFiltro
 * shifts a list of numbers by one in a chosen direction and hands them back either as a list or as
 * a comma-joined string. AtualizaNumeros must run before either getter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.Fiscal
{
    public class DFEDuplicidade
    {
        public DFEDuplicidade()
        {
            this.Notas = new List<DFEDuplicidadeNota>();
            this.Furos = new List<DFEDuplicidadeFuro>();
            this.Pagamentos = new List<DFEDuplicidadePagamentos>();
        }

        public IList<DFEDuplicidadeNota> Notas { get; set; }
        public IList<DFEDuplicidadeFuro> Furos { get; set; }
        public IList<DFEDuplicidadePagamentos> Pagamentos { get; set; }
    }

    public class DFEDuplicidadeNota
    {
        public DFEDuplicidadeNota()
        {
            Itens = new List<DFEDuplicidadeNotaItem>();
        }

        public long ID { get; set; }
        public DateTime Emissao { get; set; }
        public long NF { get; set; }
        public decimal Total { get; set; }
        public List<DFEDuplicidadeNotaItem> Itens { get; set; }
        /// <summary>
        /// The "/" in this pattern is replaced by the current culture's date separator, and HH
        /// gives 24-hour time down to seconds.
        /// </summary>
        public string EmissaoFormatado { get { return Emissao.ToString("dd/MM/yyyy HH:mm:ss"); } }
        /// <summary>
        /// "N" with no precision uses the current culture's default decimal digits and group
        /// separator.
        /// </summary>
        public string TotalFormatado { get { return Total.ToString("N"); } }
    }

    public class DFEDuplicidadeNotaItem
    {
        public long ID { get; set; }
        public long ItemID { get; set; }
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public decimal Qde { get; set; }
        public decimal Preco { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal PrecoTotal { get; set; }
        /// <summary>
        /// Qde uses the same culture-dependent "N" format as the prices, so a whole quantity still
        /// shows decimal places.
        /// </summary>
        public string QdeFormatado { get { return Qde.ToString("N"); } }
        public string PrecoFormatado { get { return Preco.ToString("N"); } }
        public string PrecoTotalFormatado { get { return PrecoTotal.ToString("N"); } }
    }

    public class DFEDuplicidadeFuro
    {
        public long NF { get; set; }
    }

    public class DFEDuplicidadePagamentos
    {
        public int FormaPagamentoID { get; set; }
        public string FormaPagamento { get; set; }
        public decimal Total { get; set; }
        public string TotalFormatado { get { return Total.ToString("N"); } }
    }

    public class DFEDuplicidadeFiltro
    {
        /// <summary>
        /// Stays null until AtualizaNumeros runs, and each call replaces the list instead of
        /// appending to it.
        /// </summary>
        private List<long> _numeros { get; set; } 

        /// <summary>
        /// With buscaPor 0 each number is stored minus one, and with 1 it is stored plus one. Any
        /// other value leaves the new list empty. For example, numeros [10, 20] with buscaPor 0
        /// becomes [9, 19], and with buscaPor 1 it becomes [11, 21].
        /// </summary>
        public void AtualizaNumeros(List<long> numeros, byte buscaPor)
        {
            _numeros = new List<long>();
            foreach (var item in numeros)
            {
                if (buscaPor == 0) _numeros.Add(item - 1);
                else if (buscaPor == 1) _numeros.Add(item + 1);
            }
        }

        /// <summary>
        /// Joins the shifted numbers with commas and no spaces, so [9, 19] gives "9,19".
        /// </summary>
        public string ObterNumerosComVirgula() { return string.Join(",", _numeros.ToArray()); }
        /// <summary>
        /// Returns the stored list itself, so changes the caller makes to it also show up in later
        /// ObterNumerosComVirgula results.
        /// </summary>
        public List<long> ObterNumeros() { return _numeros; }
    }
}
