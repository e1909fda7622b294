/*
 * Models a cash-register position report: PosicaoCaixaViewModel holds session totals plus detail
 * lists built from the row classes that follow, and each row class adds read-only Formatado
 * properties that turn its numbers and dates into display strings. None of these classes computes
 * or checks a total; every amount is assigned by the code that fills the report, and the getters
 * only format it when read, using the current culture. The root constructor creates every list
 * except TEFVinculados and TEFNaoVinculados, which stay null until assigned.
 * PosicaoCaixaFiltrosViewModel is a separate set of boolean switches that nothing in this file
 * reads.
 */
using Infra.Resource;
using System;
using System.Collections.Generic;
using ViewModels.Financeiro;

namespace ViewModels.Movimentacao
{
    public class PosicaoCaixaViewModel
    {
        /// <summary>
        /// Pre-creating the lists lets report builders Add rows directly and lets views iterate an
        /// empty list instead of null.
        /// </summary>
        public PosicaoCaixaViewModel()
        {
            SaldoInicialPagamento = new List<PosicaoCaixaSaldoInicialViewModel>();
            Sangrias = new List<PosicaoCaixaSangriasSuprimentoViewModel>();
            Suprimentos = new List<PosicaoCaixaSangriasSuprimentoViewModel>();
            Movimentos = new List<PosicaoCaixaMovimentoViewModel>();
            MovimentosAbertos = new List<PosicaoCaixaMovimentoViewModel>();
            MovimentosCancelados = new List<PosicaoCaixaMovimentoViewModel>();
            Lancamentos = new List<PosicaoCaixaLancamentoViewModel>();
            Produtos = new List<PosicaoCaixaProdutoViewModel>();
            Estornos = new List<PosicaoCaixaEstornoViewModel>();
            Adiantamentos = new List<PosicaoCaixaAdiantamentoViewModel>();
            TabelaPreco = new List<PosicaoCaixaTabelaPrecoViewModel>();
            Recebimentos = new List<FormaPagamentoViewModel>();
            Comissoes = new List<ComissaoViewModel>();
            Modalidade = new List<PosicaoCaixaModalidadeViewModel>();
            FormaPagamento = new List<PosicaoCaixaFormaPagamentoViewModel>();
            FormaPagamentoTotalGeral = new List<PosicaoCaixaFormaPagamentoViewModel>();
            AdiantamentosCaixa = new List<PosicaoCaixaAdiantamentoViewModel>();
            AdiantamentosOutroCaixa = new List<PosicaoCaixaAdiantamentoViewModel>();
            PedidosPorHora = new List<PosicaoCaixaPedidosPorHoraViewModel>();
            PedidosPorModalidade = new List<PosicaoCaixaPedidosPorHoraViewModel>();
            ItensPorCategoria = new List<PosicaoCaixaProdutoViewModel>();
            Itens10MaisVendidos = new List<PosicaoCaixaProdutoViewModel>();
            PedidosPorCategoria = new List<PosicaoCaixaProdutoViewModel>();
            Entregadores = new List<PosicaoCaixaVendedorViewModel>();
            Vendedores = new List<PosicaoCaixaVendedorViewModel>();
            TefSemVendaVinculada = new List<PosicaoCaixaTEFViewModel>();
            VendaDetalhadaPorFormaPagamento = new List<PosicaoCaixaFormaPagamentoViewModel>();
        }

        public string Sessao { get; set; }
        public string ContaFinanceiraDestino { get; set; }
        public string Observacao { get; set; }
        public DateTime Inicio { get; set; }
        /// <summary>
        /// Start date and time live in separate fields that InicioFormatado joins, so InicioHora
        /// must hold a time of day rather than a span longer than a day.
        /// </summary>
        public TimeSpan InicioHora { get; set; }
        public DateTime? Conclusao { get; set; }
        public decimal SaldoInicial { get; set; }
        public decimal TotalVendas { get; set; }
        public decimal TotalSangrias { get; set; }
        public decimal TotalSuprimentos { get; set; }
        public decimal TotalEstornados { get; set; }
        public decimal TotalLancamentos { get; set; }
        public decimal TotalLancamentosReceber { get; set; }
        public decimal TotalLancamentosPagar { get; set; }
        /// <summary>
        /// This free-text sign is printed before the amount in TotalLancamentosFormatado, while
        /// TotalLancamentos itself is formatted exactly as stored, sign included.
        /// </summary>
        public string TotalLancamentoSinal { get; set; }
        public decimal TotalAdiantamento { get; set; }
        public decimal TotalAdiantamentoOutrosCaixa { get; set; }
        /// <summary>
        /// SaldoAtual is stored rather than computed from SaldoInicial, sales, sangrias and
        /// suprimentos, so SaldoAtualFormatado prints whatever the filler assigned.
        /// </summary>
        public decimal SaldoAtual { get; set; }
        public decimal TotalMovimentos { get; set; }
        /// <summary>
        /// The counts QtdeMovimentos and QtdeMovimentosEstornados are decimals, and
        /// TicketMovimentos is not derived from the totals in this class; TicketMovimentosFormatado
        /// shows the stored value as is.
        /// </summary>
        public decimal QtdeMovimentos { get; set; }
        public decimal TotalMovimentosEstornados { get; set; }
        public decimal QtdeMovimentosEstornados { get; set; }
        public decimal TicketMovimentos { get; set; }
        public long ID { get; set; }
        public TimeSpan? ConclusaoHora { get; set; }
        public List<PosicaoCaixaSaldoInicialViewModel> SaldoInicialPagamento { get; set; }
        public List<PosicaoCaixaSangriasSuprimentoViewModel> Sangrias { get; set; }
        public List<PosicaoCaixaSangriasSuprimentoViewModel> Suprimentos { get; set; }
        public List<PosicaoCaixaMovimentoViewModel> Movimentos { get; set; }
        public List<PosicaoCaixaMovimentoViewModel> MovimentosAbertos { get; set; }
        public List<PosicaoCaixaMovimentoViewModel> MovimentosCancelados { get; set; }
        public List<PosicaoCaixaLancamentoViewModel> Lancamentos { get; set; }
        public List<PosicaoCaixaProdutoViewModel> Produtos { get; set; }
        public List<PosicaoCaixaEstornoViewModel> Estornos { get; set; }
        public List<PosicaoCaixaAdiantamentoViewModel> Adiantamentos { get; set; }
        public List<PosicaoCaixaAdiantamentoViewModel> AdiantamentosCaixa { get; set; }
        public List<PosicaoCaixaAdiantamentoViewModel> AdiantamentosOutroCaixa { get; set; }
        /// <summary>
        /// This plain flag is kept alongside AdiantamentosOutroCaixa; no member of this class reads
        /// it.
        /// </summary>
        public bool AdiantamentosOutroCaixaDetalhar { get; set; }
        public List<PosicaoCaixaTabelaPrecoViewModel> TabelaPreco { get; set; }
        /// <summary>
        /// Recebimentos and Comissoes use FormaPagamentoViewModel and ComissaoViewModel from the
        /// Financeiro namespace rather than the row classes below.
        /// </summary>
        public List<FormaPagamentoViewModel> Recebimentos { get; set; }
        public List<ComissaoViewModel> Comissoes { get; set; }
        public List<PosicaoCaixaModalidadeViewModel> Modalidade { get; set; }
        public List<PosicaoCaixaFormaPagamentoViewModel> FormaPagamento { get; set; }
        public List<PosicaoCaixaFormaPagamentoViewModel> FormaPagamentoTotalGeral { get; set; }
        /// <summary>
        /// A foreach over either of these two lists on a fresh instance throws
        /// NullReferenceException, because the constructor creates no list for them.
        /// </summary>
        public List<PosicaoCaixaTEFViewModel> TEFVinculados { get; set; }
        public List<PosicaoCaixaTEFViewModel> TEFNaoVinculados { get; set; }
        public List<PosicaoCaixaPedidosPorHoraViewModel> PedidosPorHora { get; set; }
        public List<PosicaoCaixaPedidosPorHoraViewModel> PedidosPorModalidade { get; set; }
        public List<PosicaoCaixaProdutoViewModel> ItensPorCategoria { get; set; }
        public List<PosicaoCaixaProdutoViewModel> Itens10MaisVendidos { get; set; }
        public List<PosicaoCaixaProdutoViewModel> PedidosPorCategoria { get; set; }
        public List<PosicaoCaixaVendedorViewModel> Vendedores { get; set; }
        public List<PosicaoCaixaVendedorViewModel> Entregadores { get; set; }
        public List<PosicaoCaixaTEFViewModel> TefSemVendaVinculada { get; set; }
        public List<PosicaoCaixaFormaPagamentoViewModel> VendaDetalhadaPorFormaPagamento { get; set; }

        #region Formatado

        public string InicioFormatado
        {
            get
            {
                // ToShortDateString follows the current culture. The TimeSpan pattern hh\\:mm
                // prints the hours component (0 to 23) and the minutes with an escaped literal
                // colon, so 13 h 5 min gives 13:05, while a span of 1 day 2 h prints 02:00 because
                // days are dropped.
                return Inicio.ToShortDateString() + " " + InicioHora.ToString("hh\\:mm");
            }
        }
        public string ConclucaoFormatado
        {
            get
            {
                // An open session returns an empty string. Once Conclusao is set, ConclusaoHora
                // must be set too, because .Value on a null TimeSpan? throws
                // InvalidOperationException.
                if (!Conclusao.HasValue) return "";
                return Conclusao.Value.ToShortDateString() + " " + ConclusaoHora.Value.ToString("hh\\:mm");
            }
        }
        public string SaldoInicialFormatado
        {
            get
            {
                // The N format uses the current culture's group and decimal separators with its
                // default two decimals, so 1234.5 becomes 1,234.50 under en-US and 1.234,50 under
                // pt-BR; every other amount Formatado in this file behaves the same way.
                return SaldoInicial.ToString("N");
            }
        }
        public string TotalVendasFormatado
        {
            get
            {
                return TotalVendas.ToString("N");
            }
        }
        public string TotalSangriasFormatado
        {
            get
            {
                return TotalSangrias.ToString("N");
            }
        }
        public string TotalSuprimentosFormatado
        {
            get
            {
                return TotalSuprimentos.ToString("N");
            }
        }
        public string TotalEstornadosFormatado
        {
            get
            {
                return TotalEstornados.ToString("N");
            }
        }
        public string TotalLancamentosFormatado
        {
            get
            {
                // Concatenation treats a null sign as empty, so the result then starts with a
                // space; with sign - and 150, the output is - 150.00 under en-US.
                return TotalLancamentoSinal + " " + TotalLancamentos.ToString("N");
            }
        }
        public string TotalLancamentosReceberFormatado
        {
            get
            {
                return TotalLancamentosReceber.ToString("N");
            }
        }
        public string TotalLancamentosPagarFormatado
        {
            get
            {
                return TotalLancamentosPagar.ToString("N");
            }
        }
        public string TotalAdiantamentoFormatado
        {
            get
            {
                return TotalAdiantamento.ToString("N");
            }
        }
        public string TotalAdiantamentoOutrosCaixaFormatado
        {
            get
            {
                return TotalAdiantamentoOutrosCaixa.ToString("N");
            }
        }
        public string SaldoAtualFormatado
        {
            get
            {
                return SaldoAtual.ToString("N");
            }
        }
        public string TotalMovimentosFormatado
        {
            get
            {
                return TotalMovimentos.ToString("N");
            }
        }
        public string TicketMovimentosFormatado
        {
            get
            {
                return TicketMovimentos.ToString("N");
            }
        }
        public string TotalMovimentosEstornadosFormatado
        {
            get
            {
                return TotalMovimentosEstornados.ToString("N");
            }
        }

        #endregion
    }

    /// <summary>
    /// Each row pairs a payment-form name with its opening amount, as listed in
    /// SaldoInicialPagamento.
    /// </summary>
    public class PosicaoCaixaSaldoInicialViewModel
    {
        public string FormaPagamento { get; set; }
        public decimal Valor { get; set; }

        #region Formatado

        public string ValorFormatado
        {
            get
            {
                return Valor.ToString("N");
            }
        }

        #endregion

    }
    /// <summary>
    /// One row type serves both the Sangrias and Suprimentos lists, and Natureza is kept as a raw
    /// byte with no name lookup here.
    /// </summary>
    public class PosicaoCaixaSangriasSuprimentoViewModel
    {
        public long ID { get; set; }
        public DateTime Data { get; set; }
        public string ContaFinanceira { get; set; }
        public decimal Valor { get; set; }
        public string Observacao { get; set; }
        public byte Natureza { get; set; }

        #region Formatado

        public string ValorFormatado
        {
            get
            {
                return Valor.ToString("N");
            }
        }
        public string DataFormatado
        {
            get
            {
                // In a custom pattern, / and : are replaced by the current culture's date and time
                // separators, and HH is the 24-hour clock, so 14:07 never shows as 02:07.
                return Data.ToString("dd/MM/yyyy HH:mm");
            }
        }

        #endregion
    }
    /// <summary>
    /// This sale row is shared by Movimentos, MovimentosAbertos and MovimentosCancelados. SubTotal,
    /// Desconto, Acrescimo and Total are independent stored values, none derived from the others.
    /// </summary>
    public class PosicaoCaixaMovimentoViewModel
    {
        public PosicaoCaixaMovimentoViewModel()
        {
            // Each sale row owns its own payment list, created empty so Pagamentos can be filled
            // per sale without a null check.
            Pagamentos = new List<PosicaoCaixaFormaPagamentoViewModel>();
        }
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public string Codigo { get; set; }
        public string VendedorNome { get; set; }
        public string PessoaNome { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Total { get; set; }
        public byte Situacao { get; set; }
        public byte Modalidade { get; set; }
        public List<PosicaoCaixaFormaPagamentoViewModel> Pagamentos { get; set; }

        #region Formatado

        public string InclusaoFormatado
        {
            get
            {
                return Inclusao.ToString("dd/MM/yyyy HH:mm");
            }
        }
        public string EmissaoFormatado
        {
            get
            {
                return Emissao.ToString("dd/MM/yyyy HH:mm");
            }
        }
        public string SubTotalFormatado
        {
            get
            {
                return SubTotal.ToString("N");
            }
        }
        public string DescontoFormatado
        {
            get
            {
                return Desconto.ToString("N");
            }
        }
        public string AcrescimoFormatado
        {
            get
            {
                return Acrescimo.ToString("N");
            }
        }
        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }
        public string SituacaoNome
        {
            get
            {
                // Situacao is passed as a raw byte to GetDescription for VendaSituacao, so the
                // text shown for any byte, including one outside the enumeration, depends on that
                // helper.
                return Enumerador.GenericEnum<Enumerador.Movimentacao.VendaSituacao>.GetDescription(Situacao);
            }
        }
        public string ModalidadeNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Movimentacao.VendaModalidade>.GetDescription(Modalidade);
            }
        }

        #endregion
    }
    public class PosicaoCaixaLancamentoViewModel
    {
        public DateTime Data { get; set; }
        public byte Tipo { get; set; }
        /// <summary>
        /// TipoNome is stored next to Tipo rather than looked up from it, so the two must be filled
        /// together to stay consistent.
        /// </summary>
        public string TipoNome { get; set; }
        public string PlanoConta { get; set; }
        public string Participante { get; set; }
        public string FormaPagamento { get; set; }
        public decimal Valor { get; set; }
        public string Historico { get; set; }
        public long ContaID { get; set; }

        #region Formatado

        public string DataFormatado
        {
            get
            {
                return Data.ToString("dd/MM/yyyy HH:mm");
            }
        }
        public string ValorFormatado
        {
            get
            {
                return Valor.ToString("N");
            }
        }

        #endregion
    }
    /// <summary>
    /// This product row is reused by Produtos, ItensPorCategoria, Itens10MaisVendidos and
    /// PedidosPorCategoria, and its Total is stored rather than computed as Quantidade times Preco.
    /// </summary>
    public class PosicaoCaixaProdutoViewModel
    {
        public string Categoria { get; set; }
        public string Codigo { get; set; }
        public string Produto { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Preco { get; set; }
        public decimal Total { get; set; }
        public bool QuantidadeFracionado { get; set; }

        #region Formatado

        public string QuantidadeFormatado
        {
            get
            {
                // Whole-unit products go through Monetario.ToIntRoundUp and print with the
                // result's plain ToString, without N grouping; fractional products keep four
                // decimals through N4, so 1.5 prints as 1.5000 under en-US.
                if (!QuantidadeFracionado)
                    return Monetario.ToIntRoundUp(Quantidade).ToString();
                else
                    return Quantidade.ToString("N4");
            }
        }
        public string PrecoFormatado
        {
            get
            {
                return Preco.ToString("N");
            }
        }
        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }

        #endregion
    }
    public class PosicaoCaixaComissaoViewModel
    {
        public string Colaborador { get; set; }
        public decimal Total { get; set; }

        #region Formatado

        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }

        #endregion
    }
    /// <summary>
    /// Holds the sales total per price table, keyed by an int ID and listed in TabelaPreco.
    /// </summary>
    public class PosicaoCaixaTabelaPrecoViewModel
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public decimal Total { get; set; }
        #region Formatado

        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }

        #endregion
    }
    /// <summary>
    /// This advance row serves Adiantamentos, AdiantamentosCaixa and AdiantamentosOutroCaixa. Total
    /// and TotalRecebido are kept and formatted separately, and no balance between them is computed
    /// here.
    /// </summary>
    public class PosicaoCaixaAdiantamentoViewModel
    {
        public PosicaoCaixaAdiantamentoViewModel()
        {
            Pagamentos = new List<PosicaoCaixaFormaPagamentoViewModel>();
        }
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public string Codigo { get; set; }
        public string VendedorNome { get; set; }
        public string PessoaNome { get; set; }
        public int FormaPagamentoID { get; set; }
        public string FormaPagamento { get; set; }
        public decimal Total { get; set; }
        public decimal TotalRecebido { get; set; }
        /// <summary>
        /// Movimento.AdiantamentoGerado: 0 generated (sale still open), 1 received.
        /// </summary>
        public byte Gerado { get; set; }
        public byte Situacao { get; set; }
        public byte Modalidade { get; set; }
        public string UsuarioOutroCaixa { get; set; }
        public long? CaixaID { get; set; }
        /// <summary>
        /// CaixaGUID is a non-nullable Guid while CaixaID is nullable, so Sessao always yields six
        /// characters even when no register GUID was assigned.
        /// </summary>
        public Guid CaixaGUID { get; set; }
        public List<PosicaoCaixaFormaPagamentoViewModel> Pagamentos { get; set; }

        #region Formatado

        public string InclusaoFormatado
        {
            get
            {
                return Inclusao.ToString("dd/MM/yyyy HH:mm");
            }
        }
        public string EmissaoFormatado
        {
            get
            {
                return Emissao.ToString("dd/MM/yyyy HH:mm");
            }
        }
        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }
        public string TotalRecebidoFormatado
        {
            get
            {
                return TotalRecebido.ToString("N");
            }
        }
        public string SituacaoNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Movimentacao.VendaSituacao>.GetDescription(Situacao);
            }
        }
        public string ModalidadeNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Movimentacao.VendaModalidade>.GetDescription(Modalidade);
            }
        }
        public string Sessao
        {
            get
            {
                // Guid.ToString gives 32 hex digits in 8-4-4-4-12 groups with hyphens. Removing
                // the hyphens and taking the first 6 characters, uppercased, gives the short code,
                // so 1a2b3c4d-... becomes 1A2B3C.
                return CaixaGUID.ToString().Replace("-", "").Substring(0, 6).ToUpper();
            }
        }

        #endregion
    }
    public class PosicaoCaixaEstornoViewModel
    {
        public string FormaPagamento { get; set; }
        public decimal Total { get; set; }
        public DateTime Emissao { get; set; }
        public string Codigo { get; set; }
        public string PessoaNome { get; set; }
        public byte Modalidade { get; set; }
        public string DevolvidoPor { get; set; }
        /// <summary>
        /// DevolvidoEm is nullable and has no Formatado counterpart, and EmissaoFormatado shows
        /// only the date, unlike the date-and-time patterns used by most other rows.
        /// </summary>
        public DateTime? DevolvidoEm { get; set; }

        #region Formatado

        public string EmissaoFormatado
        {
            get
            {
                return Emissao.ToString("dd/MM/yyyy");
            }
        }
        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }

        #endregion
    }
    /// <summary>
    /// This per-sale row is nested under PosicaoCaixaModalidadeViewModel.Movimentos, and its
    /// situation and modality names come from the same GetDescription lookups as the sale rows.
    /// </summary>
    public class PosicaoCaixaMovimentacaoModalidadeViewModel
    {
        public string Codigo { get; set; }
        public DateTime Emissao { get; set; }
        public decimal Valor { get; set; }
        public byte Situacao { get; set; }
        public byte Modalidade { get; set; }
        #region Formatado

        public string SituacaoVendaNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Movimentacao.VendaSituacao>.GetDescription(Situacao);
            }
        }
        public string ModalidadeNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Movimentacao.VendaModalidade>.GetDescription(Modalidade);
            }
        }
        public string EmissaoFormatado
        {
            get
            {
                return Emissao.ToString("dd/MM/yyyy HH:mm");
            }
        }
        public string ValorFormatado
        {
            get
            {
                return Valor.ToString("N");
            }
        }

        #endregion

    }
    public class PosicaoCaixaModalidadeViewModel
    {
        public PosicaoCaixaModalidadeViewModel()
        {
            // Each modality total owns its list of contributing sales, created empty per instance.
            Movimentos = new List<PosicaoCaixaMovimentacaoModalidadeViewModel>();
        }
        public string Nome { get; set; }
        public DateTime Inclusao { get; set; }
        public decimal Total { get; set; }
        public List<PosicaoCaixaMovimentacaoModalidadeViewModel> Movimentos { get; set; }
        public byte Tipo { get; set; }
        public byte Modalidade { get; set; }

        #region Formatado

        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }
        public string InclusaoFormatado
        {
            get
            {
                // This pattern includes seconds (HH:mm:ss), unlike the minute-level timestamps of
                // the sale, advance and cash-movement rows.
                return Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        #endregion
    }
    public class PosicaoCaixaMovimentacaoPorFormaPagamentoViewModel
    {
        public string Codigo { get; set; }
        public DateTime Emissao { get; set; }
        public decimal Valor { get; set; }
        public byte Situacao { get; set; }
        #region Formatado

        public string SituacaoVendaNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Movimentacao.VendaSituacao>.GetDescription(Situacao);
            }
        }
        public string EmissaoFormatado
        {
            get
            {
                return Emissao.ToString("dd/MM/yyyy HH:mm");
            }
        }
        public string ValorFormatado
        {
            get
            {
                return Valor.ToString("N");
            }
        }

        #endregion

    }
    /// <summary>
    /// This row is shared by FormaPagamento, FormaPagamentoTotalGeral,
    /// VendaDetalhadaPorFormaPagamento and the Pagamentos lists of sales and advances, and its
    /// Movimentos list starts empty in each of those uses.
    /// </summary>
    public class PosicaoCaixaFormaPagamentoViewModel
    {
        public PosicaoCaixaFormaPagamentoViewModel()
        {
            Movimentos = new List<PosicaoCaixaMovimentacaoPorFormaPagamentoViewModel>();
        }
        public int ID { get; set; }
        public string Nome { get; set; }
        public string ContaFinanceira { get; set; }
        public DateTime Inclusao { get; set; }
        public decimal Total { get; set; }
        public List<PosicaoCaixaMovimentacaoPorFormaPagamentoViewModel> Movimentos { get; set; }

        #region Formatado

        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }
        public string InclusaoFormatado
        {
            get
            {
                return Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        #endregion
    }
    /// <summary>
    /// This row serves both PedidosPorHora and PedidosPorModalidade; Hora is a plain int with no
    /// range enforced here.
    /// </summary>
    public class PosicaoCaixaPedidosPorHoraViewModel
    {
        public int Hora { get; set; }
        public byte Modalidade { get; set; }
        public int Quantidade { get; set; }
        public decimal Total { get; set; }
        #region Formatado

        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }
        public string ModalidadeNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Movimentacao.VendaModalidade>.GetDescription(Modalidade);
            }
        }

        #endregion
    }
    /// <summary>
    /// Used by TEFVinculados, TEFNaoVinculados and TefSemVendaVinculada, each row carries only the
    /// inclusion time, the original NSU and the amount.
    /// </summary>
    public class PosicaoCaixaTEFViewModel
    {
        public DateTime Inclusao { get; set; }
        public string NSUOriginal { get; set; }
        public decimal Valor { get; set; }

        #region Formatado

        public string InclusaoFormatado
        {
            get
            {
                return Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }
        public string ValorFormatado
        {
            get
            {
                return Valor.ToString("N");
            }
        }


        #endregion
    }
    /// <summary>
    /// Shared by Vendedores and Entregadores, this row keeps QtdMovimentos as a decimal count, and
    /// only Total has a formatted form.
    /// </summary>
    public class PosicaoCaixaVendedorViewModel
    {
        public string Nome { get; set; }
        public decimal QtdMovimentos { get; set; }
        public decimal Total { get; set; }
        public string TotalFormatado
        {
            get
            {
                return Total.ToString("N");
            }
        }
    }

    /// <summary>
    /// These boolean switches all default to false, so a new instance selects no section until the
    /// caller turns sections on; none of them is read in this file.
    /// </summary>
    public class PosicaoCaixaFiltrosViewModel
    {
        public long Id { get; set; }
        public int EmpresaId { get; set; }
        public bool ExibirAbertura { get; set; }
        public bool ExibirAdiantamentos { get; set; }
        public bool ExibirAdiantamentosOutrosCaixa { get; set; }
        public bool ExibirSangrias { get; set; }
        public bool ExibirSuprimentos { get; set; }
        public bool ExibirLancamentos { get; set; }
        public bool ExibirProdutos { get; set; }
        public bool ExibirMovimentos { get; set; }
        public bool ExibirVendasAbertas { get; set; }
        public bool ExibirVendasCanceladas { get; set; }
        public bool ExibirVendasEncerradas { get; set; }
        public bool ExibirVendasEstornadas { get; set; }
        public bool ExibirVendasPorTabelasPrecos { get; set; }
        public bool ExibirTotaisModalidade { get; set; }
        public bool ExibirTotaisPorFormaPagamento { get; set; }
        public bool ExibirTotaisGeralPorFormaPagamento { get; set; }
        public bool ExibirTEFPagamentosVinculados { get; set; }
        public bool ExibirTEFPagamentosNaoVinculados { get; set; }
        public bool ExibirPedidosPorHora { get; set; }
        public bool ExibirPorModalidade { get; set; }
        public bool ExibirProdutosPorCategoria { get; set; }
        public bool ExibirOs10ProdutosMaisVendidos { get; set; }
        public bool ExibirMovimentosPorCategoria { get; set; }

    }
}
