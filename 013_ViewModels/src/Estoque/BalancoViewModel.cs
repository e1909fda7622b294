/*
 * Plain data holders for a Balanco: a summary record, filter inputs, an item and measure pair, and
 * a flat row of item-level figures. The summary and row classes add read-only properties that turn
 * stored dates and the Situacao code into text. These are computed on every read, so they always
 * match the raw fields and keep no extra state.
 */
using Enumerador;
using Enumerador.Estoque;
using System;

namespace ViewModels.Estoque
{
    public class BalancoViewModel
    {
        public long ID { get; set; }
        public string Nome { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public DateTime Inicio { get; set; }
        public Nullable<DateTime> Fim { get; set; }
        public byte Situacao { get; set; }
        public string ResponsavelNome { get; set; }
        public string SetorNome { get; set; }

        #region "Outros"
        /// <summary>
        /// Looked up from Situacao on each read through the BalancoSituacao description helper;
        /// changing Situacao changes this text at once.
        /// </summary>
        public string SituacaoNome { get { return GenericEnum<BalancoSituacao>.GetDescription(Situacao); } }
        /// <summary>
        /// Gives day, month, four-digit year and 24-hour time. The "/" and ":" in a custom pattern
        /// take the current culture's date and time separators, so output can vary by culture.
        /// </summary>
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm"); } }
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm"); } }
        public string InicioFormatado { get { return Inicio.ToString("dd/MM/yyyy HH:mm"); } }
        /// <summary>
        /// Fim is nullable, so a Balanco with no end yields an empty string rather than a formatted
        /// default date.
        /// </summary>
        public string FimFormatado { get { return Fim.HasValue ? Fim.Value.ToString("dd/MM/yyyy HH:mm") : ""; } }
        #endregion
    }

    public class BalancoFiltroViewModel
    {
        public long EstabelecimentoId { get; set; }
        public byte TipoPeriodo { get; set; }
        /// <summary>
        /// Dates and hours arrive as separate raw strings; nothing in this class parses, validates
        /// or combines them.
        /// </summary>
        public string Inicio { get; set; }
        public string InicioHora { get; set; }
        public string Fim { get; set; }
        public string FimHora { get; set; }
        public byte Situacao { get; set; }
        public long ResponsavelId { get; set; }
        public long SetorId { get; set; }
    }

    public class BalancoItemZerarViewModel
    {
        public long ItemID { get; set; }
        public int MedidaID { get; set; }
    }

    public class BalancoInconsistenciasViewModel
    {
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        public string Nome { get; set; }
        public string Responsavel { get; set; }
        public string Setor { get; set; }
        public string ItemCodigo { get; set; }
        public string Item { get; set; }
        public string Medida { get; set; }
        public decimal Custo { get; set; }
        public decimal EstoqueAtual { get; set; }
        public decimal ContagemFinal { get; set; }
        public decimal ContagemAjustada { get; set; }
        public decimal QdeLancada { get; set; }
        public decimal QdeAtualProcessada { get; set; }
        public decimal CustoTotal { get; set; }
        public short Natureza { get; set; }
        public decimal QdePrevisao { get; set; }
        public decimal Qde { get; set; }
        public byte Tipo { get; set; }

        #region "Outros"
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm"); } }
        public string EmissaoFormatado { get { return Emissao.ToString("dd/MM/yyyy HH:mm"); } }
        public string InicioFormatado { get { return Inicio.ToString("dd/MM/yyyy HH:mm"); } }
        /// <summary>
        /// Fim here is not nullable, so an unset value still prints the default DateTime instead of
        /// a blank, unlike FimFormatado in BalancoViewModel.
        /// </summary>
        public string FimFormatado { get { return Fim.ToString("dd/MM/yyyy HH:mm"); } }


        #endregion
    }
}
