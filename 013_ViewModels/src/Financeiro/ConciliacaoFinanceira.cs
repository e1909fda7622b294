/*
 * Carries a financial reconciliation result to a view. ConciliacaoFinanceiraResultViewModel holds
 * the header ids, the totals and counts, and five collections, each holding one kind of row:
 * items, adjustments, unreconciled items, already reconciled items and items not found. Every
 * *Formatado member here is a plain settable string. Whatever fills these objects must therefore
 * format each value itself and keep the text in step with its decimal. Dates such as Emissao and
 * Vencimento are also passed as text.
 */
using System.Collections.Generic;

namespace ViewModels.Financeiro
{
    public class ConciliacaoFinanceiraItemViewModel
    {
        public long ID { get; set; }

        public bool Marcado { get; set; }

        public decimal Valor { get; set; }

        public string NSU { get; set; }

        public string CodigoAutorizacao { get; set; }

        public string Emissao { get; set; }

        public string Vencimento { get; set; }

        public string FormaPagamentoNome { get; set; }

        #region Dados referente a Conta a Receber

        public string ParticipanteNome { get; set; }

        public decimal TotalConta { get; set; }

        #endregion

        /// <summary>
        /// This is not derived from Valor, so set it together with Valor or the two will disagree.
        /// </summary>
        public string ValorFormatado { get; set; }

        public decimal ValorReceber { get; set; }

        public long ContaPagamentoID { get; set; }

        /// <summary>
        /// The fee percentage and the fee value are independent. Nothing here computes one from the
        /// other or checks that ValorReceber equals Valor less the fees.
        /// </summary>
        public decimal TaxaAdministrativaPercentual { get; set; }

        public decimal TaxaAdministrativaValor { get; set; }

        public decimal TaxaAntecipacaoValor { get; set; }

        public string ValorReceberFormatado { get; set; }

        public decimal ValorExtrato { get; set; }

        /// <summary>
        /// This is a string, not a decimal like ValorExtrato above it, so it cannot be summed
        /// without parsing.
        /// </summary>
        public string ValorDiferenca { get; set; }

        public string Observacao { get; set; }

        public string Bandeira { get; set; }

        /// <summary>
        /// This is an int here, while the unreconciled row type stores Parcela and Parcelas as
        /// byte, so copying from here to there needs a narrowing cast.
        /// </summary>
        public int Parcela { get; set; }

        public int Parcelas { get; set; }

        public string SituacaoConciliadoFormatado { get; set; }
    }

    /// <summary>
    /// The collections are IEnumerable with no constructor, so each one is null until assigned and
    /// may be a lazily evaluated sequence.
    /// </summary>
    public class ConciliacaoFinanceiraResultViewModel
    {
        public long ID { get; set; }

        public byte Tipo { get; set; }

        public string TipoNome { get; set; }

        public byte PeriodoTipo { get; set; }

        public byte Situacao { get; set; }

        public string InicioFormatado { get; set; }

        public string FimFormatado { get; set; }

        /// <summary>
        /// These ids are nullable, so an unset ContaFinanceiraID, PlanoContaID,
        /// PlanoContaAntecipacaoID, AdministradoraID or AgenteCobradorID reads as null rather than
        /// 0.
        /// </summary>
        public int? ContaFinanceiraID { get; set; }

        public long? PlanoContaID { get; set; }

        public long? PlanoContaAntecipacaoID { get; set; }

        public long? AdministradoraID { get; set; }

        public long? AgenteCobradorID { get; set; }

        public decimal TotalTaxaAntecipacao { get; set; }

        public string TotalTaxaAntecipacaoFormatado { get; set; }

        public decimal TotalAjusteDebito { get; set; }

        public string TotalAjusteDebitoFormatado { get; set; }

        public decimal TotalDiferenca { get; set; }

        public string TotalDiferencaFormatado { get; set; }

        public decimal TotalReceber { get; set; }

        public string TotalReceberFormatado { get; set; }

        public decimal TotalTaxaAdministracao { get; set; }

        public string TotalTaxaAdministracaoFormatado { get; set; }

        public long Por { get; set; }

        public long Conciliador { get; set; }

        /// <summary>
        /// This is the only statement total with no string twin after it.
        /// </summary>
        public decimal TotalValorExtrato { get; set; }

        public decimal TotalArquivoBruto { get; set; }

        public string TotalArquivoBrutoFormatado { get; set; }

        /// <summary>
        /// The string after this total is named TotalArquivoTaxaAdmFormatado. The next two totals
        /// follow the same Arquivo naming: TotalTaxaAntecipacaoExtrato is followed by
        /// TotalArquivoTaxaAntecipacaoFormatado, and TotalLiquidoExtrato by
        /// TotalArquivoLiquidoFormatado.
        /// </summary>
        public decimal TotalTaxaAdministracaoExtrato { get; set; }

        public string TotalArquivoTaxaAdmFormatado { get; set; }

        public decimal TotalTaxaAntecipacaoExtrato { get; set; }

        public string TotalArquivoTaxaAntecipacaoFormatado { get; set; }

        public decimal TotalLiquidoExtrato { get; set; }

        public string TotalArquivoLiquidoFormatado { get; set; }

        /// <summary>
        /// Counts are kept apart from the totals and the row collections; nothing here checks, for
        /// example, that TotalConciliadosQtde matches the number of rows.
        /// </summary>
        public int TotalArquivoQtde { get; set; }

        public decimal TotalConciliados { get; set; }

        public int TotalConciliadosQtde { get; set; }

        public string TotalConciliadosFormatado { get; set; }

        public decimal TotalNaoConciliados { get; set; }

        public int TotalNaoConciliadosQtde { get; set; }

        public string TotalNaoConciliadosFormatado { get; set; }

        public decimal TotalNaoEncontrados { get; set; }

        public int TotalNaoEncontradosQtde { get; set; }

        public string TotalNaoEncontradosFormatado { get; set; }

        public IEnumerable<ConciliacaoFinanceiraItemViewModel> ConciliacaoFinanceiraItem { get; set; }

        public IEnumerable<ConciliacaoFinanceiraItemAjusteViewModel> ConciliacaoFinanceiraItemAjuste { get; set; }

        public IEnumerable<ConciliacaoFinanceiraItemNaoConciliadasViewModel> ConciliacaoFinanceiraItemNaoConciliadas { get; set; }

        public IEnumerable<ConciliacaoFinanceiraItemJaConciliadasViewModel> ConciliacaoFinanceiraItemJaConciliadas { get; set; }

        public IEnumerable<ConciliacaoFinanceiraItemNaoEncontradaViewModel> ConciliacaoFinanceiraItemNaoEncontrada { get; set; }
    }

    /// <summary>
    /// Holds gross, fee and net amounts, each with a string twin. TotalLiquido is stored, not
    /// computed from TotalBruto less the two fees.
    /// </summary>
    public class ConciliacaoFinanceiraItemNaoConciliadasViewModel
    {
        public string Emissao { get; set; }

        public string Vencimento { get; set; }

        public long ID { get; set; }

        public decimal TotalBruto { get; set; }

        public string TotalBrutoFormatado { get; set; }

        public decimal TaxaAdministrativa { get; set; }

        public string TaxaAdministrativaFormatado { get; set; }

        public decimal TaxaAntecipacao { get; set; }

        public string TaxaAntecipacaoFormatado { get; set; }

        public decimal TotalLiquido { get; set; }

        public string TotalLiquidoFormatado { get; set; }

        public string NSU { get; set; }

        public string CodigoAutorizacao { get; set; }

        public string Observacao { get; set; }

        public string Bandeira { get; set; }

        public byte Parcelas { get; set; }

        public byte Parcela { get; set; }

        public string ParticipanteCodigo { get; set; }

        /// <summary>
        /// Natureza is text here, while ConciliacaoBancariaEstabelecimentoViewModel stores it as a
        /// byte.
        /// </summary>
        public string Natureza { get; set; }

        public string ParticipanteDocumento { get; set; }

        public string ParticipanteNome { get; set; }
    }

    /// <summary>
    /// Has the same members as ConciliacaoFinanceiraItemNaoEncontradaViewModel, except that the
    /// other type also carries ValorFormatado and TotalContaFormatado.
    /// </summary>
    public class ConciliacaoFinanceiraItemJaConciliadasViewModel
    {
        public long ID { get; set; }

        public string Emissao { get; set; }

        public string Vencimento { get; set; }

        public long ContaPagamentoID { get; set; }

        public decimal Valor { get; set; }

        public string TEFFormatado { get; set; }

        public string FormaPagamentoNome { get; set; }

        public decimal TotalConta { get; set; }

        public string ParticipanteDocumento { get; set; }

        public string ParticipanteCodigo { get; set; }

        public string CodigoAutorizacao { get; set; }

        public string NSU { get; set; }

        public string ParticipanteNome { get; set; }
    }

    public class ConciliacaoFinanceiraItemNaoEncontradaViewModel
    {
        public long ID { get; set; }

        public string Emissao { get; set; }

        public string Vencimento { get; set; }

        public long ContaPagamentoID { get; set; }

        public decimal Valor { get; set; }

        public string TEFFormatado { get; set; }

        public string FormaPagamentoNome { get; set; }

        public decimal TotalConta { get; set; }

        public string ParticipanteDocumento { get; set; }

        public string ParticipanteCodigo { get; set; }

        public string CodigoAutorizacao { get; set; }

        public string NSU { get; set; }

        public string ParticipanteNome { get; set; }

        public string ValorFormatado { get; set; }

        public string TotalContaFormatado { get; set; }
    }

    /// <summary>
    /// Credit and debit are separate amounts, each with its own string twin that must be filled
    /// separately.
    /// </summary>
    public class ConciliacaoFinanceiraItemAjusteViewModel
    {
        public long ID { get; set; }

        public string DataCredito { get; set; }

        public decimal ValorCredito { get; set; }

        public decimal ValorDebito { get; set; }

        /// <summary>
        /// Tipo and TipoNome are set independently; nothing here maps the code to its name.
        /// </summary>
        public byte Tipo { get; set; }

        public string TipoNome { get; set; }

        public string Numero { get; set; }

        public string ProdutoCodigo { get; set; }

        public string ProdutoNome { get; set; }

        public string ValorCreditoFormatado { get; set; }

        public string ValorDebitoFormatado { get; set; }
    }
}
