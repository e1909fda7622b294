using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Enumerador;
using Enumerador.Financeiro;

namespace Models.Financeiro
{
    /// <summary>
    /// A bill to receive or to pay (Tipo), with its instalment, totals, payments and cost splits.
    /// </summary>
    [Table("Financeiro.Conta")]
    public class Conta
    {
        public Conta()
        {
            this.ContaComissao = new HashSet<ContaComissao>();
            this.ContaPagamento = new HashSet<ContaPagamento>();
            this.ContaRateio = new HashSet<ContaRateio>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public byte Status { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public decimal Acrescimo { get; set; }
        public long? CaixaID { get; set; }
        public DateTime? Cancelado { get; set; }
        public string CanceladoMotivo { get; set; }
        public long? CentroResultadoID { get; set; }
        public long? ComissionadoID { get; set; }
        public byte ConciliacaoBancaria { get; set; }
        public long? ContaOrigemID { get; set; }
        public long? ContratoID { get; set; }
        public decimal Desconto { get; set; }
        public int? DescontoEncargoID { get; set; }
        public string Documento { get; set; }
        public DateTime Emissao { get; set; }
        public int FormaPagamentoID { get; set; }
        public string Historico { get; set; }
        public Guid? MovimentoFormaPagamentoGUID { get; set; }
        public long? MovimentoID { get; set; }
        public byte Origem { get; set; }
        public DateTime? Pagamento { get; set; }
        public byte Parcela { get; set; }
        public byte Parcelas { get; set; }
        public long PessoaID { get; set; }
        public long? PlanoContaID { get; set; }
        public int? PrevisaoFormaPagamentoID { get; set; }
        public bool RatearCustos { get; set; }
        public DateTime? Referencia { get; set; }
        public long? SincronizacaoID { get; set; }
        public byte SincronizacaoStatus { get; set; }
        public byte Situacao { get; set; }
        public byte Tipo { get; set; }
        public long? TipoDocumentoID { get; set; }
        public byte? TipoOcorrencia { get; set; }
        public byte TipoPagamento { get; set; }
        public decimal Total { get; set; }
        public decimal TotalConta { get; set; }
        public decimal Valor { get; set; }
        public DateTime Vencimento { get; set; }

        [ForeignKey("CentroResultadoID")]
        public virtual CentroResultado CentroResultado { get; set; }
        [ForeignKey("DescontoEncargoID")]
        public virtual DescontoEncargo DescontoEncargo { get; set; }
        [ForeignKey("EstabelecimentoID")]
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        [ForeignKey("PessoaID")]
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        [ForeignKey("PlanoContaID")]
        public virtual PlanoConta PlanoConta { get; set; }
        [ForeignKey("PrevisaoFormaPagamentoID")]
        public virtual FormaPagamento PrevisaoFormaPagamento { get; set; }
        [ForeignKey("TipoDocumentoID")]
        public virtual TipoDocumento TipoDocumento { get; set; }
        public virtual ICollection<ContaComissao> ContaComissao { get; set; }
        public virtual ICollection<ContaPagamento> ContaPagamento { get; set; }
        public virtual ICollection<ContaRateio> ContaRateio { get; set; }

        [NotMapped]
        public string CentroResultadoNome { get; set; }
        [NotMapped]
        public System.Collections.Generic.List<ViewModels.Financeiro.ContaParcela> ContaParcela { get; set; }
        [NotMapped]
        public string DescontoEncargoNome { get; set; }
        [NotMapped]
        public string EmissaoFormatado { get { return Emissao.ToString("dd/MM/yyyy"); } }
        [NotMapped]
        public string Identificador { get { return ID.ToString(); } }
        [NotMapped]
        public int PagamentosAutorizados { get; set; }
        [NotMapped]
        public string PessoaNome { get; set; }
        [NotMapped]
        public string PlanoContaNome { get; set; }
        [NotMapped]
        public string SituacaoNome { get { return GenericEnum<ContaSituacao>.GetDescription(Situacao); } }
        [NotMapped]
        public string TipoNome { get { return GenericEnum<ContaTipo>.GetDescription(Tipo); } }
        [NotMapped]
        public string VencimentoFormatado { get { return Vencimento.ToString("dd/MM/yyyy"); } }

        public enum Origens
        {
            Manual = 0,
            Venda = 1,
            Compra = 2
        }

        /// <summary>
        /// The ContaSituacao codes under the names the repositories use: a bill received in full
        /// is Pago, one paid in part is Amortizado, one awaiting approval is still Aberto.
        /// </summary>
        public enum Situacoes
        {
            Aberto = (int)ContaSituacao.Aberto,
            Pago = (int)ContaSituacao.Pago,
            Cancelado = (int)ContaSituacao.Cancelado,
            Provisoria = (int)ContaSituacao.Provisoria,
            Negociada = (int)ContaSituacao.Negociada,
            Estornada = (int)ContaSituacao.Estornada,
            Amortizado = (int)ContaSituacao.Amortizado,
            PendenteAprovacao = Aberto,
            PagoaMenor = Amortizado,
            Recebida = Pago
        }

        /// <summary>
        /// Entrada is a bill to receive, Saida a bill to pay (ContaTipo).
        /// </summary>
        public enum Tipos
        {
            Entrada = (int)ContaTipo.ContaReceber,
            Saida = (int)ContaTipo.ContaPagar
        }

        /// <summary>
        /// What is left to pay: Total less the payments whose situation is Pago.
        /// </summary>
        public decimal Saldo()
        {
            var pago = ContaPagamento == null ? 0 : ContaPagamento.Where(w => w.Situacao == (byte)ContaPagamentoSituacao.Pago).Sum(s => s.Valor);
            return Total - pago;
        }

        /// <summary>
        /// The situation that the payments give: Pago when nothing is left, Amortizado when part
        /// is paid, Aberto when nothing is. A cancelled, negotiated or reversed bill keeps its own.
        /// </summary>
        public byte Conferir()
        {
            if (Situacao == (byte)ContaSituacao.Cancelado || Situacao == (byte)ContaSituacao.Negociada || Situacao == (byte)ContaSituacao.Estornada)
                return Situacao;
            var saldo = Saldo();
            if (saldo <= 0)
                return (byte)ContaSituacao.Pago;
            return saldo < Total ? (byte)ContaSituacao.Amortizado : (byte)ContaSituacao.Aberto;
        }

        /// <summary>
        /// The fine of the bill's DescontoEncargo on its balance at data: none until the due date
        /// plus the grace days have passed (ignorarCarencia counts from the due date itself), then
        /// MultaReferencia as a percentage of the balance or as a fixed value, by MultaTipo.
        /// </summary>
        public decimal GetMulta(DateTime data, bool ignorarCarencia)
        {
            if (DescontoEncargo == null)
                return 0;
            var limite = Vencimento.Date.AddDays(ignorarCarencia ? 0 : DescontoEncargo.MultaDiasCarencia);
            if (data.Date <= limite)
                return 0;
            if (DescontoEncargo.MultaTipo == (byte)TipoValor.Valor)
                return DescontoEncargo.MultaReferencia;
            return Math.Round(Saldo() * DescontoEncargo.MultaReferencia / 100, 2);
        }

        /// <summary>
        /// The late interest of the bill's DescontoEncargo at data: MultaValorMoraReferencia for
        /// each day past the due date, as a percentage of the balance (compounded daily when
        /// JurosComposto) or as a fixed value per day, by MultaValorMoraTipo. The grace days of
        /// the fine hold here too unless ignorarCarencia; arredondar rounds to cents.
        /// </summary>
        public decimal GetJuros(DateTime data, bool ignorarCarencia, bool arredondar)
        {
            if (DescontoEncargo == null || data.Date <= Vencimento.Date)
                return 0;
            if (!ignorarCarencia && data.Date <= Vencimento.Date.AddDays(DescontoEncargo.MultaDiasCarencia))
                return 0;
            var dias = (data.Date - Vencimento.Date).Days;
            decimal juros;
            if (DescontoEncargo.MultaValorMoraTipo == (byte)TipoValor.Valor)
                juros = DescontoEncargo.MultaValorMoraReferencia * dias;
            else if (DescontoEncargo.JurosComposto)
                juros = Saldo() * ((decimal)Math.Pow((double)(1 + DescontoEncargo.MultaValorMoraReferencia / 100), dias) - 1);
            else
                juros = Saldo() * DescontoEncargo.MultaValorMoraReferencia / 100 * dias;
            return arredondar ? Math.Round(juros, 2) : juros;
        }
    }
}
