/*
 * Shapes a cash register statement for display. ExtratoCaixaViewModel stores raw fields and, on
 * each read, derives from them a short session code, a CSS label class, formatted dates and
 * totals, a kind name and a history text. HistoricoFormatado branches on the exact strings that
 * TipoNome returns, so the two must change together. The sangria/suprimento and estorno view
 * models mostly hold settable display fields. The filter class carries criteria as text and ids.
 */
using System;

namespace ViewModels.Financeiro
{
    public class ExtratoCaixaViewModel
    {
        /// <summary>
        /// Takes the GUID's default text, drops the hyphens and keeps the first six hex digits in
        /// upper case, e.g. a1b2c3d4-... gives A1B2C3.
        /// </summary>
        public string Sessao { get { return GUID.ToString().Replace("-", "").Substring(0, 6).ToUpper(); } }

        public DateTime Emissao { get; set; }

        public byte? TipoConta { get; set; }

        public string Codigo { get; set; }

        public decimal? Total { get; set; }

        public string PlanoContaNome { get; set; }

        public DateTime Inicio { get; set; }

        public TimeSpan InicioHora { get; set; }

        public DateTime? Conclusao { get; set; }

        public TimeSpan? ConclusaoHora { get; set; }

        public byte Situacao { get; set; }

        public bool CaixaRecalculado { get; set; }

        /// <summary>
        /// The checks run in order. No conclusion with Situacao 0 gives primary, and a conclusion
        /// with Situacao 0 gives danger. A conclusion with CaixaRecalculado gives success.
        /// Everything else gives warning, including no conclusion with a nonzero Situacao.
        /// </summary>
        public string Cor
        {
            get
            {
                if (!Conclusao.HasValue && Situacao == 0)
                    return "label label-primary";

                if (Conclusao.HasValue && Situacao == 0)
                    return "label label-danger";

                if (Conclusao.HasValue && CaixaRecalculado)
                    return "label label-success";

                return "label label-warning";
            }
        }

        public string DataInicioCaixaFormatado
        {
            // The backslash escapes the colon, which TimeSpan custom formats require. hh is only
            // the hours part, so 1 day, 2 hours and 5 minutes prints 02:05.
            get { return Inicio.ToShortDateString() + " " + InicioHora.ToString("hh\\:mm"); }
        }

        public string DataConclusaoCaixaFormatado
        {
            get
            {
                // Returns null unless both the date and the time are present.
                if (Conclusao.HasValue && ConclusaoHora.HasValue)
                    return Conclusao.Value.ToShortDateString() + " " + ConclusaoHora.Value.ToString("hh\\:mm");

                return null;
            }
        }

        public string DataMovimentoContaFormatado
        {
            get { return Emissao.ToString("dd/MM/yyyy HH:mm"); }
        }

        public string TotalFormatado
        {
            // A null Total prints as zero, e.g. R$ 0,00 under pt-BR formatting.
            get { return "R$ " + Total.GetValueOrDefault().ToString("N"); }
        }

        public string TipoNome
        {
            get
            {
                // Any TipoConta value, or a non-null PlanoContaNome even if empty, gives
                // Lançamento; otherwise the adiantamento GUID decides between Adiantamento and
                // Movimento.
                if (!TipoConta.HasValue && PlanoContaNome == null)
                {
                    if (CaixaAdiantamentoGUID.HasValue)
                        return "Adiantamento";

                    return "Movimento";
                }

                return "Lançamento";
            }
        }

        public string HistoricoFormatado
        {
            get
            {
                // Compares against the literal names that TipoNome returns, so renaming them there
                // breaks this branch.
                if (TipoNome == "Adiantamento" || TipoNome == "Movimento")
                {
                    var codigo = "";
                    if (!string.IsNullOrEmpty(Codigo))
                        codigo = "Código: " + Codigo + ", ";

                    // E.g. Codigo 12 and Total 50 give Código: 12, Total: R$ 50,00 under pt-BR; an
                    // empty Codigo drops the prefix.
                    return codigo + "Total: R$ " + Total.GetValueOrDefault().ToString("N");
                }

                var result = "Conta";

                // Only TipoConta 0 and 1 have names; a null or any other value keeps the text
                // Conta.
                if (TipoConta == 0)
                    result = "Contas a Receber";
                else if (TipoConta == 1)
                    result = "Contas a Pagar";

                // Uses IsNullOrEmpty, so an empty PlanoContaNome is left out here, even though
                // TipoNome already counted it as Lançamento.
                if (!string.IsNullOrEmpty(PlanoContaNome))
                    result += ", Plano de Contas: " + PlanoContaNome;

                return result;
            }
        }

        public long ID { get; set; }

        public Guid GUID { get; set; }

        /// <summary>
        /// HistoricoFormatado does not read this; it builds its own text.
        /// </summary>
        public string Historico { get; set; }

        public Guid? CaixaAdiantamentoGUID { get; set; }

        public string ValorInicio { get; set; }

        public string ValorConclusao { get; set; }

        public string Observacao { get; set; }
    }

    public class ExtratoCaixaFiltroViewModel
    {
        public string Inicio { get; set; }

        public string InicioHora { get; set; }

        public string Fim { get; set; }

        public string FimHora { get; set; }

        public int FrenteCaixaID { get; set; }

        public string ColaboradorIDs { get; set; }

        public string Sessao { get; set; }

        /// <summary>
        /// This is signed, unlike the byte type fields elsewhere in this namespace, so negative
        /// values fit.
        /// </summary>
        public sbyte Tipo { get; set; }

        public int EmpresaID { get; set; }

        public long EstabelecimentoID { get; set; }
    }

    /// <summary>
    /// Here Cor, HistoricoFormatado and TipoNome are plain settable strings, unlike the computed
    /// ones on ExtratoCaixaViewModel, so whatever builds these rows must fill them.
    /// </summary>
    public class ExtratoCaixaSangriasSuprimentoViewModel
    {
        public string HistoricoFormatado { get; set; }

        public string Sessao { get; set; }

        public DateTime Data { get; set; }

        public string TipoNome { get; set; }

        public long ID { get; set; }

        public decimal Total { get; set; }

        public byte Natureza { get; set; }

        public string TotalFormatado
        {
            get { return "R$ " + Total.ToString("N"); }
        }

        public string DataMovimentoContaFormatado
        {
            get { return Data.ToString("dd/MM/yyyy HH:mm"); }
        }

        public string Cor { get; set; }
    }

    /// <summary>
    /// TipoNome is fixed to Estorno, and Total is not nullable, so its formatting needs no default.
    /// </summary>
    public class ExtratoCaixaEstornoViewModel
    {
        public string Sessao { get; set; }

        public string FormaPagamento { get; set; }

        public byte FormaPagamentoTipo { get; set; }

        public decimal Total { get; set; }

        public DateTime Data { get; set; }

        public string Codigo { get; set; }

        public long ID { get; set; }

        public string Cor { get; set; }

        public string DataMovimentoContaFormatado
        {
            get { return Data.ToString("dd/MM/yyyy HH:mm"); }
        }

        public string TotalFormatado
        {
            get { return "R$ " + Total.ToString("N"); }
        }

        public string TipoNome
        {
            get { return "Estorno"; }
        }
    }
}
