/*
 * Describes one line of a movement, with item identity, sequence, values, quantity, discount,
 * surcharge, total and note, plus child lists for grid cells, lots and complements. The
 * constructor creates all three lists empty, so a new line can be iterated without null checks.
 */
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    public class MovimentoItemViewModel
    {
        public MovimentoItemViewModel()
        {
            MovimentoItemGrade = new List<MovimentoItemGradeViewModel>();
            MovimentoItemLote = new List<MovimentoItemLoteViewModel>();
            MovimentoItemComplemento = new List<MovimentoItemComplementoViewModel>();
        }
        public string GUID { get; set; }
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public string ItemGUID { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorBruto { get; set; }
        /// <summary>
        /// Sequencial is a short, so it holds at most 32767.
        /// </summary>
        public short Sequencial { get; set; }
        public decimal Qde { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        /// <summary>
        /// ValorTotal is stored as supplied; nothing here computes it from Valor, Qde, Desconto and
        /// Acrescimo.
        /// </summary>
        public decimal ValorTotal { get; set; }
        public string Observacao { get; set; }
        public List<MovimentoItemGradeViewModel> MovimentoItemGrade { get; set; }
        public List<MovimentoItemLoteViewModel> MovimentoItemLote { get; set; }
        public List<MovimentoItemComplementoViewModel> MovimentoItemComplemento { get; set; }

    }
}
