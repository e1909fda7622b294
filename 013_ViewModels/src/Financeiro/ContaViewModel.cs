/*
 * Holds one account row for display: stored amounts, dates, instalment numbers and related names.
 * Read-only properties turn these into display text. Status text and colour both check Situacao
 * and Vencimento against today's date first. Saldo is worked out from the amounts and feeds
 * SaldoFormatado. Short six-character codes come from the account GUID and from the optional
 * cash-session GUID.
 */
using Enumerador.Financeiro;
using System;

namespace ViewModels.Financeiro
{

    public class ContaViewModel
    {
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public byte Situacao { get; set; }
        public byte Tipo { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime Vencimento { get; set; }
        public decimal Valor { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Total { get; set; }
        public string Historico { get; set; }
        public string Documento { get; set; }
        public byte Parcela { get; set; }
        public byte Parcelas { get; set; }
        public string PlanoContaNome { get; set; }
        public long PessoaID { get; set; }
        public string PessoaNome { get; set; }
        public string FormaPagamentoNome { get; set; }
        public string FormaPagamentoPrevisaoNome { get; set; }
        public string CentroResultadoNome { get; set; }
        public string TipoDocumentoNome { get; set; }
        public string ContaFinanceiraNome { get; set; }
        public string NSU { get; set; }
        public DateTime? UltimoPagamento { get; set; }
        public decimal UltimoValorPago { get; set; }
        public decimal TotalPago { get; set; }
        public int TipoConciliacaoBancaria { get; set; }
        public string TipoNome { get; set; }
        public Guid? CaixaGuid { get; set; }
        public long? ContaOrigemID { get; set; }
        public string EstabelecimentoNome { get; set; }
        public byte ConciliacaoBancaria { get; set; }

        /// <summary>
        /// Instalment number over instalment count, e.g. Parcela 2 and Parcelas 5 give "2/5".
        /// </summary>
        public string ParcelaFormatado
        {
            get { return string.Format("{0}/{1}", Parcela, Parcelas); }
        }
        /// <summary>
        /// An open account whose due date is before today reads "Atrasado" in place of its enum
        /// description. Only the date parts are compared, so an account due today is not late.
        /// </summary>
        public string SituacaoNome
        {
            get
            {
                if (Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Aberto)
                {
                    if (Vencimento.Date < DateTime.Now.Date)
                        return "Atrasado";
                }

                return Enumerador.GenericEnum<ContaSituacao>.GetDescription(Situacao);
            }
        }

        /// <summary>
        /// Uses the same overdue test as SituacaoNome, so the late text always comes with "danger".
        /// Every other open account gets "info". Each listed status has its own class, and any
        /// status not listed falls to "success".
        /// </summary>
        public string SituacaoCor
        {
            get
            {
                if (Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Aberto)
                {
                    if (Vencimento.Date < DateTime.Now.Date)
                        return "danger";
                }

                if (Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Aberto) return "info";
                if (Situacao == (byte)Enumerador.Financeiro.ContaSituacao.Amortizado) return "warning";
                if (Situacao == (byte)Enumerador.Financeiro.ContaSituacao.APagar) return "navy";
                if (Situacao == (byte)Enumerador.Financeiro.ContaSituacao.APagarCartao) return "primary";
                if (Situacao == (byte)Enumerador.Financeiro.ContaSituacao.PreAutorizada) return "nowrap";
                return "success";
            }
        }

        /// <summary>
        /// Always uses a fixed day/month/year pattern with hour and minute, while the two
        /// properties below use the current culture's short date with no time.
        /// </summary>
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm"); }
        }

        public string EmissaoFormatado
        {
            get { return Emissao.ToShortDateString(); }
        }

        public string VencimentoFormatado { get { return Vencimento.ToShortDateString(); } }

        /// <summary>
        /// Empty text unless there is a last-payment date and TotalPago is non-zero, so a date
        /// alone with nothing paid shows blank.
        /// </summary>
        public string PagamentoFormatado
        {
            get
            {
                if (!UltimoPagamento.HasValue || TotalPago == 0) return "";
                return UltimoPagamento.Value.ToString("dd/MM/yyyy HH:mm");
            }
        }

        /// <summary>
        /// Derived from the parts rather than from the stored Total, e.g. Valor 100 + Acrescimo 10
        /// - Desconto 5 - TotalPago 30 gives 75. A negative result means more was paid than owed.
        /// </summary>
        public decimal Saldo
        {
            get
            {
                return Valor + Acrescimo - Desconto - TotalPago;
            }
        }

        /// <summary>
        /// "N" uses the current culture's number format with two decimals, e.g. 1234.5 shows as
        /// "1.234,50" under pt-BR.
        /// </summary>
        public string ValorFormatado { get { return Valor.ToString("N"); } }

        public string DescontoFormatado { get { return Desconto.ToString("N"); } }

        public string AcrescimoFormatado { get { return Acrescimo.ToString("N"); } }

        public string TotalFormatado { get { return Total.ToString("N"); } }

        public string SaldoFormatado { get { return Saldo.ToString("N"); } }

        public string TotalPagoFormatado { get { return TotalPago.ToString("N"); } }

        /// <summary>
        /// The actual payment form name wins. When it is null or empty, the forecast payment form
        /// name is used, and this may itself be null.
        /// </summary>
        public string FormaPagamento
        {
            get
            {
                if (!string.IsNullOrEmpty(FormaPagamentoNome)) return FormaPagamentoNome;
                return FormaPagamentoPrevisaoNome;
            }
        }

        /// <summary>
        /// ContaReceber gives "D", ContaPagar gives "C", and any other type gives "O".
        /// </summary>
        public string NaturezaNome
        {
            get
            {
                if (Tipo == (byte)ContaTipo.ContaReceber || Tipo == (byte)ContaTipo.ContaReceber)
                    return "D"; //Debito

                if (Tipo == (byte)ContaTipo.ContaPagar || Tipo == (byte)ContaTipo.ContaPagar)
                    return "C"; //Crédito

                return "O";
            }
        }

        public string Erro { get; set; }

        /// <summary>
        /// First six hex digits of the cash-session GUID, in upper case once the dashes are
        /// removed. A GUID starting "1a2b3c4d-" gives "1A2B3C". With no CaixaGuid it is empty.
        /// </summary>
        public string Sessao
        {
            get
            {
                if (CaixaGuid.HasValue)
                    return CaixaGuid.Value.ToString().Replace("-", "").Substring(0, 6).ToUpper();

                return "";
            }
        }

        /// <summary>
        /// Same six-character cut as Sessao, but taken from the account's own GUID, which is not
        /// nullable, so there is always a value.
        /// </summary>
        public string Identificador
        {
            get
            {
                return GUID.ToString().Replace("-", "").Substring(0, 6).ToUpper();
            }
        }

        public string ConciliacaoBancariaNome
        {
            get
            {
                return Enumerador.GenericEnum<ContaConciliacaoBancariaTipo>.GetDescription(this.ConciliacaoBancaria);
            }
        }
    }
}
