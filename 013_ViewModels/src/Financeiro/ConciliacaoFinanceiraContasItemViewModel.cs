/*
 * One account row in the reconciliation results, combining stored values with display strings
 * computed on read. Situacao and SituacaoConciliado are bytes that hold the values of the nested
 * enums. SituacaoConciliadoFormatado turns SituacaoConciliado into a label. Diferenca,
 * VencimentoSegunda and IdentificadorConta are derived from the stored fields on each read, so
 * they follow any later change to those fields.
 */
using System;

namespace ViewModels.Financeiro
{
    public class ConciliacaoFinanceiraContasItemViewModel
    {
        /// <summary>How a statement line matched the accounts (Situacao).</summary>
        public enum situacaoTipo
        {
            EncontradaSemProblemas = 0,
            ContaNaoEncontrada = 1,
            ContaNaoEncontradaNoArquivo = 2,
            ContaBaixaNao = 3
        }

        /// <summary>Which field matched the line to its account (SituacaoConciliado), as SituacaoConciliadoFormatado names them.</summary>
        public enum situacaoConciliadoTipo
        {
            CodigoAutorizacao = 0,
            NSU = 1,
            DataVenda = 2,
            DataPrevistoRecebimento = 3
        }

        public bool Marcado { get; set; }
        
        /// <summary>
        /// Holds a situacaoTipo value as a byte. ConciliacaoFinanceiraContasViewModel groups rows
        /// by comparing this value to 0, 1 and 2.
        /// </summary>
        public byte Situacao { get; set; }

        public byte SituacaoPagamento { get; set; }

        public long ContaID { get; set; }

        public Guid ContaGUID { get; set; }

        public long ContaPagamentoID { get; set; }
        
        public DateTime Emissao { get; set; }

        public DateTime Vencimento { get; set; }

        public DateTime Pagamento { get; set; }

        public string FormaPagamentoNome { get; set; }

        public string ParticipanteNome { get; set; }

        public string ParticipanteCodigo { get; set; }

        public string ParticipanteDocumento { get; set; }

        public decimal TotalConta { get; set; }

        public decimal TotalPagamento { get; set; }

        public decimal TaxaAdm { get; set; }

        public decimal TaxaAntecipacao { get; set; }

        public decimal TotalLiquido { get; set; }

        public string NSU { get; set; }

        public string CodigoAutorizacao { get; set; }

        public string NossoNumero { get; set; }

        public string Bandeira { get; set; }

        public string Natureza { get; set; }

        public byte Parcela { get; set; }

        public byte Parcelas { get; set; }

        public bool TEF { get; set; }

        public string Observacao { get; set; }

        public string Documento { get; set; }

        /// <summary>
        /// Uses a fixed day-first pattern with 24-hour time. The short-date properties below follow
        /// the current culture instead.
        /// </summary>
        public string EmissaoFormatado => Emissao.ToString("dd/MM/yyyy HH:mm");

        public string VencimentoFormatado => Vencimento.ToShortDateString();

        public string PagamentoFormatado => Pagamento.ToShortDateString();
        
        /// <summary>
        /// "N" gives digit grouping and the current culture's default number of decimal places.
        /// </summary>
        public string TotalContaFormatado => TotalConta.ToString("N");

        public string TotalPagamentoFormatado => TotalPagamento.ToString("N");

        public string TaxaAdmFormatado => TaxaAdm.ToString("N");

        public string TaxaAntecipacaoFormatado => TaxaAntecipacao.ToString("N");

        public string TotalLiquidoFormatado => TotalLiquido.ToString("N");

        /// <summary>
        /// Paid minus net. For example, TotalPagamento 100.00 and TotalLiquido 97.50 give 2.50; a
        /// negative result means less was paid than the net amount.
        /// </summary>
        public decimal Diferenca => TotalPagamento - TotalLiquido;

        public byte SituacaoConciliado { get; set; }

        public string SituacaoConciliadoFormatado
        {
            get
            {
                // Any byte other than 0, 1 or 2 falls through to the last label. This includes 3
                // and unlisted values such as 7.
                if (SituacaoConciliado == (byte)situacaoConciliadoTipo.CodigoAutorizacao)
                    return "Código Autorização";
                else if (SituacaoConciliado == (byte)situacaoConciliadoTipo.NSU)
                    return "NSU";
                else if (SituacaoConciliado == (byte)situacaoConciliadoTipo.DataVenda)
                    return "Emissão/Valor";
                else
                    return "Vencimento/Valor";
            }
        }

        public string TEFFormatado
        {
            get
            {
                if (!TEF)
                    return "Não";
                else
                    return "Sim";
            }
        }

        /// <summary>
        /// Moves a weekend due date to the following Monday: a Saturday gets two days added, a
        /// Sunday one, and a weekday is returned unchanged. The time of day is kept.
        /// </summary>
        public DateTime VencimentoSegunda
        {
            get
            {
                if (Vencimento.DayOfWeek == DayOfWeek.Saturday)
                {
                    return Vencimento.AddDays(2);
                }
                if (Vencimento.DayOfWeek == DayOfWeek.Sunday)
                {
                    return Vencimento.AddDays(1);
                }

                return Vencimento;
            }
        }

        /// <summary>
        /// Removing the dashes from the default lowercase GUID text always leaves 32 hex digits, so
        /// taking six never fails. The first six are upper-cased into a short tag, and two accounts
        /// can share the same tag.
        /// </summary>
        public string IdentificadorConta => ContaGUID.ToString().Replace("-", "").Substring(0, 6).ToUpper();
    }
}
