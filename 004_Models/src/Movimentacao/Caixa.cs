/*
 * Represents one cash-register session (caixa): who opened it, at which FrenteCaixa and financial
 * account, when it started and ended, its sync state and the position totals stored for it. The
 * constructor gives every mapped child collection and PosicaoTransferenciaFormaPagamentos an empty
 * instance, so they can be added to or enumerated at once. The other Posicao lists stay null until
 * something assigns them. Start and end are each split into a date and a TimeSpan, which
 * DataInicioFormatado joins for display. ContasPagamento and ContasRecebimento are computed from
 * Contas, so they see only the accounts that were loaded into it.
 */
using Enumerador;
using Enumerador.Financeiro;
using Enumerador.Pdv;
using Models.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Models.dbo;
using Models.Financeiro;

namespace Models.Movimentacao
{
    [Table("Movimentacao.Caixa")]
    public class Caixa
    {
        public Caixa()
        {
            // The class does not override Equals, so these sets compare entities by reference and
            // ignore a second add of the same instance.
            this.CaixaHistorico = new HashSet<CaixaHistorico>();
            this.CaixaValor = new HashSet<CaixaValor>();
            this.Movimentos = new HashSet<Movimento>();
            this.Contas = new HashSet<Models.Financeiro.Conta>();
            this.Precos = new HashSet<Preco>();
            // A List, unlike the sets above, so it keeps insertion order and accepts duplicates.
            this.PosicaoTransferenciaFormaPagamentos = new List<ViewModels.Movimentacao.PosicaoTransferenciaFormaPagamentoViewModel>();
        }

        //Atributos
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public Int64? EstabelecimentoID { get; set; }
        /// <summary>
        /// Starts at 0; SituacaoNome reads it through ConferenciaCaixaSituacao.
        /// </summary>
        public Byte Situacao { get; set; } = 0;
        public int FrenteCaixaID { get; set; }
        public int ContaFinanceiraID { get; set; }
        /// <summary>
        /// Nullable, unlike ContaFinanceiraID, so a session can have no destination account; the
        /// ContaFinanceiroDestino navigation pairs with this key.
        /// </summary>
        public int? ContaFinanceiroDestinoID { get; set; }
        public Int64 PessoaID { get; set; }
        public Int64? ResponsavelID { get; set; }
        public string Observacao { get; set; }
        /// <summary>
        /// Inicio holds the date and InicioHora the time of day, and both are needed for the full
        /// opening moment, as DataInicioFormatado shows.
        /// </summary>
        public DateTime Inicio { get; set; }
        public TimeSpan InicioHora { get; set; }
        /// <summary>
        /// Conclusao and ConclusaoHora are both nullable, so a session can have no end recorded.
        /// </summary>
        public DateTime? Conclusao { get; set; }
        public TimeSpan? ConclusaoHora { get; set; }
        public decimal ValorTransferido { get; set; } = 0;
        //Os campos abaixos são referentes a Sincronização de dados
        public Byte SincronizacaoStatus { get; set; } = 0;
        public Byte SincronizacaoFecharStatus { get; set; } = 0;
        public Byte SincronizacaoTipo { get; set; } = 0;
        public Int64? SincronizacaoID { get; set; }
        public string Versao { get; set; }
        public int? DispositivoID { get; set; }
        public bool RecalcularCaixa { get; set; } = false;
        public bool CaixaRecalculado { get; set; } = false;
        public string UsuarioID { get; set; }
        public int? UnidadeID { get; set; }
        public DateTime? Fechamento { get; set; }
        public decimal ValorInicial { get; set; }
        //Posição do caixa, gravada por SalvarSaldo
        public decimal SaldoInicial { get; set; }
        public decimal? SaldoDinheiro { get; set; }
        public decimal SaldoDinheiroEsperado { get; set; }
        public decimal Saldo { get; set; }
        public decimal Recebimento { get; set; }
        public decimal Pagamento { get; set; }
        public decimal ValoresInformados { get; set; }
        public decimal SuprimentosSangriasNegativo { get; set; }
        public decimal VendaPorPreco { get; set; }
        public int RetornosEstornos { get; set; }
        public int OcorrenciaDevolucaoIndevida { get; set; }
        public decimal NroProdutos { get; set; }
        public decimal ProdutosSemImpressao { get; set; }
        public int NroSemImpressao { get; set; }
        public int NroCancelamentos { get; set; }
        public int NroPedido { get; set; }
        public decimal NroVenda { get; set; }
        public decimal NroLancamento { get; set; }
        public int NroPedidoBalcao { get; set; }
        public decimal NroTotalPedidoBalcao { get; set; }
        public int NroPedidoMesa { get; set; }
        public decimal NroTotalPedidoMesa { get; set; }
        public int NroPedidoComanda { get; set; }
        public decimal NroTotalPedidoComanda { get; set; }
        public int NroPedidoDelivery { get; set; }
        public decimal NroTotalPedidoDelivery { get; set; }
        public decimal TotalAPagar { get; set; }
        public decimal TotalAReceber { get; set; }
        public decimal TotalAdquirenteLiquido { get; set; }

        //Relacionamento
        public virtual Models.Configuracao.Dispositivo Dispositivo { get; set; }
        public virtual FrenteCaixa FrenteCaixa { get; set; }
        public virtual Models.Financeiro.ContaFinanceira ContaFinanceira { get; set; }
        public virtual Models.Financeiro.ContaFinanceira ContaFinanceiroDestino { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        /// <summary>
        /// Pessoa and Responsavel both point at Pessoa. The attribute ties Responsavel to the
        /// nullable ResponsavelID, so a session may have no responsible person, while the
        /// non-nullable PessoaID always carries a value.
        /// </summary>
        [ForeignKey("ResponsavelID")]
        public virtual Models.dbo.Pessoa Responsavel { get; set; }

        public virtual ICollection<CaixaHistorico> CaixaHistorico { get; set; }
        public virtual ICollection<CaixaValor> CaixaValor { get; set; }
        /// <summary>
        /// UsuarioID is a string, so the key it refers to on Usuario is string-typed as well, and a
        /// null UsuarioID leaves the link empty.
        /// </summary>
        [ForeignKey("UsuarioID")]
        public virtual Models.Seguranca.Usuario Usuario { get; set; }
        public virtual Models.Localizacao.Unidade Unidade { get; set; }
        public virtual ICollection<Movimento> Movimentos { get; set; }
        public virtual ICollection<Models.Financeiro.Conta> Contas { get; set; }
        public virtual ICollection<Preco> Precos { get; set; }

        //Não Mapeados
        [NotMapped]
        public string SituacaoNome => GenericEnum<Enumerador.Financeiro.ConferenciaCaixaSituacao>.GetDescription(this.Situacao);
        [NotMapped]
        public string SincronizacaoTipoNome => GenericEnum<Enumerador.Pdv.SincronizaTipo>.GetDescription(this.SincronizacaoTipo);
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
        [NotMapped]
        public string FrenteCaixaGUID { get; set; }
        [NotMapped]
        public string ContaFinanceiraGUID { get; set; }
        [NotMapped]
        public string ContaFinanceiroDestinoGUID { get; set; }
        [NotMapped]
        public string PessoaGUID { get; set; }
        [NotMapped]
        public string ResponsavelGUID { get; set; }
        [NotMapped]
        public string DataInicio { get; set; }
        [NotMapped]
        public string DataConclusao { get; set; }
        /// <summary>
        /// Takes the first six hex digits of the GUID in upper case, so a GUID starting 3f2a9c1b
        /// gives 3F2A9C. The first group already has eight digits, so removing the hyphens never
        /// shifts these six, and Substring cannot run short.
        /// </summary>
        [NotMapped]
        public string Sessao => GUID.ToString().Replace("-", "").Substring(0, 6).ToUpper();      
        /// <summary>
        /// The date part follows the current culture's short date. The backslash escapes the colon,
        /// which TimeSpan custom formats require. hh is the hours component, so whole days in
        /// InicioHora are dropped and 9 h 5 min prints as 09:05.
        /// </summary>
        [NotMapped]
        public string DataInicioFormatado => this.Inicio.ToShortDateString() + " " + this.InicioHora.ToString(@"hh\:mm");
        /// <summary>
        /// These flags are unmapped, so they are false on every new instance, including each one
        /// loaded from the database.
        /// </summary>
        [NotMapped]
        public bool CaixaAutomatico { get; set; } = false;
        [NotMapped]
        public bool CaixaFechamentoManual { get; set; } = false;
        /// <summary>
        /// Payments and receipts of this register's accounts (Conta.Tipos Saida / Entrada), as
        /// CaixaRepository.CarregaContaPagamento selects them.
        /// </summary>
        [NotMapped]
        public IEnumerable<ContaPagamento> ContasPagamento => Contas.Where(w => w.Tipo == (int)Conta.Tipos.Saida).SelectMany(s => s.ContaPagamento);
        /// <summary>
        /// Same flattening as ContasPagamento, for Tipo Entrada. Both are re-evaluated on every
        /// enumeration, and a Conta whose ContaPagamento is null makes SelectMany throw.
        /// </summary>
        [NotMapped]
        public IEnumerable<ContaPagamento> ContasRecebimento => Contas.Where(w => w.Tipo == (int)Conta.Tipos.Entrada).SelectMany(s => s.ContaPagamento);
        //Posição do caixa (listas montadas por CaixaRepository.PosicaoCaixa)
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaMovimentoViewModel> PosicaoCaixaMovimento { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaSangriasSuprimentoViewModel> PosicaoCaixaSangriasSuprimento { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaLancamentoViewModel> PosicaoCaixaPagamento { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaLancamentoViewModel> PosicaoCaixaRecebimento { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaProdutoViewModel> PosicaoCaixaProduto { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaCategoriaViewModel> PosicaoCaixaCategoria { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaModalidadeViewModel> PosicaoCaixaModalidade { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaPrecoViewModel> PosicaoCaixaPreco { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaCancelamentoViewModel> PosicaoCaixaCancelamento { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaEstornoViewModel> PosicaoCaixaEstorno { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaFormaPagamentoViewModel> PosicaoCaixaFormaPagamento { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaSaldoInicialViewModel> PosicaoCaixaSaldoInicial { get; set; }
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoCaixaAquirenteViewModel> PosicaoCaixaAdquirente { get; set; }
        /// <summary>
        /// The only Posicao list the constructor creates, so it starts empty rather than null.
        /// </summary>
        [NotMapped]
        public List<ViewModels.Movimentacao.PosicaoTransferenciaFormaPagamentoViewModel> PosicaoTransferenciaFormaPagamentos { get; set; }
    }
}
