/*
 * Represents one movement of goods with its header, totals, tax totals, delivery data and sync
 * data. It is the Entity Framework root that payments, items, commissions, logs, situations and
 * marketplace orders hang from. Byte and short codes such as Situacao, Modalidade, Status and
 * Natureza are stored as numbers, and the nested enums give names to those numbers for casting.
 * Three navigations reach Pessoa, so two of them are tied to their key columns by attribute. The
 * constructor fills eight of the nine collections, and Close only changes Status in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Aeb;
using Models.Fiscal;

namespace Models.Movimentacao
{
    /// <summary>
    /// A sale, purchase or other movement of goods: header, totals, fiscal totals, payments,
    /// items and delivery data. The nested enums give the values of its byte codes.
    /// </summary>
    [Table("Movimentacao.Movimento")]
    public class Movimento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public decimal Acrescimo { get; set; }
        public decimal? AcrescimoPercentual { get; set; }
        public bool Adiantamento { get; set; }
        public byte AtendimentoTipo { get; set; }
        public decimal? BeneficioLoja { get; set; }
        public decimal? BeneficioMarketPlace { get; set; }
        public string BeneficioTarget { get; set; }
        public decimal? BeneficioValor { get; set; }
        public decimal COFINSValor { get; set; }
        public string CPFCNPJ { get; set; }
        public long? CaixaID { get; set; }
        public DateTime? Cancelamento { get; set; }
        public string CanceladoPor { get; set; }
        public DateTime? Devolvido { get; set; }
        public string DevolvidoPor { get; set; }
        public byte? CashbackMarketPlaceTipo { get; set; }
        public string Celular { get; set; }
        public string Codigo { get; set; }
        public string CodigoExternoIdentificacao { get; set; }
        public string Cupom { get; set; }
        public decimal Desconto { get; set; }
        public decimal? DescontoPercentual { get; set; }
        public DateTime Emissao { get; set; }
        public int EmpresaID { get; set; }
        public DateTime? Entrega { get; set; }
        public byte? EntregaMarketPlaceTipo { get; set; }
        public long? EntregadorID { get; set; }
        public long EstabelecimentoID { get; set; }
        public decimal Frete { get; set; }
        public byte? FreteTipo { get; set; }
        public decimal ICMSBase { get; set; }
        public decimal ICMSDesonerado { get; set; }
        public decimal ICMSSTBase { get; set; }
        public decimal ICMSSTValor { get; set; }
        public decimal ICMSValor { get; set; }
        public decimal IPIValor { get; set; }
        public decimal ImpostoImportacao { get; set; }
        public string InformacaoAdicionalInteresseContribuinteDescricao { get; set; }
        public string InformacaoAdicionalInteresseFiscoDescricao { get; set; }
        public bool IntegracaoAplicativoCashback { get; set; }
        public bool IntegracaoAplicativoEntrega { get; set; }
        public byte? MarketPlaceTipo { get; set; }
        public byte Modalidade { get; set; }
        public string Motivo { get; set; }
        public string MotivoUsuarioID { get; set; }
        /// <summary>
        /// A nullable bool, so null is a third state distinct from false, and code that reads it
        /// has to decide how null is treated.
        /// </summary>
        public bool? NaoGeraFinanceiro { get; set; }
        /// <summary>
        /// Stored as a short rather than a byte so it can hold -1; see NaturezaOperacao.
        /// </summary>
        public short Natureza { get; set; }
        public long NaturezaOperacaoID { get; set; }
        public string Observacao { get; set; }
        public int? OperacaoID { get; set; }
        public byte Origem { get; set; }
        public decimal PISValor { get; set; }
        public long? PedidoID { get; set; }
        public long PessoaID { get; set; }
        public int? PrecoID { get; set; }
        public DateTime? PrevisaoEntrega { get; set; }
        public bool? PrevisaoPagamentoCartao { get; set; }
        public decimal? PrevisaoPagamentoDinheiro { get; set; }
        public decimal? PrevisaoPagamentoDinheiroTroco { get; set; }
        public int? QdeCriancas { get; set; }
        public int? QdeHomens { get; set; }
        public int? QdeMulheres { get; set; }
        public int? QdePessoas { get; set; }
        public string Senha { get; set; }
        public long? SincronizacaoID { get; set; }
        public bool SincronizacaoNaoValidarExclusaoFormaPagamento { get; set; }
        public byte SincronizacaoStatus { get; set; }
        public byte SincronizacaoTipo { get; set; }
        /// <summary>
        /// Situacao and Status are separate columns. Situacao is a non-null byte read through the
        /// Situacao enums, while Status is nullable. A movement can therefore have no Status at
        /// all, which is different from MovimentoStatus.Aberto (0).
        /// </summary>
        public byte Situacao { get; set; }
        public byte? Status { get; set; }
        public decimal SubTotal { get; set; }
        public byte Tipo { get; set; }
        public decimal Total { get; set; }
        public decimal TotalItens { get; set; }
        public decimal TotalNota { get; set; }
        public decimal TotalSeguro { get; set; }
        public decimal TotalTributos { get; set; }
        public decimal Troco { get; set; }
        public string UsuarioAutorizadoID { get; set; }
        public string UsuarioCriarID { get; set; }
        public decimal ValorICMSFCPUFDestino { get; set; }
        public decimal ValorICMSUFDestinatario { get; set; }
        public decimal ValorICMSUFRemetente { get; set; }
        public long? VendedorID { get; set; }
        public int? PrioridadeID { get; set; }
        /// <summary>
        /// A nullable int matching MarketPlace.ID, so the marketplace link is optional.
        /// </summary>
        public int? MarketPlaceID { get; set; }
        public int? MovimentoMotivoID { get; set; }

        public virtual Caixa Caixa { get; set; }
        /// <summary>
        /// Pessoa, Entregador and Vendedor all reach Pessoa. Pessoa pairs with PessoaID by
        /// convention, and this attribute pins Entregador to EntregadorID so the three links cannot
        /// be confused.
        /// </summary>
        [ForeignKey("EntregadorID")]
        public virtual Pessoa Entregador { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual MarketPlace MarketPlace { get; set; }
        /// <summary>
        /// MovimentoEndereco's ID is not generated by the database, so it has to be assigned before
        /// the address row is saved.
        /// </summary>
        public virtual MovimentoEndereco MovimentoEndereco { get; set; }
        public virtual MovimentoMotivo MovimentoMotivo { get; set; }
        public virtual Operacao Operacao { get; set; }
        public virtual Pedido Pedido { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        public virtual Preco Preco { get; set; }
        /// <summary>
        /// Ties Prioridade, of type OrdemServicoPrioridade, to the nullable PrioridadeID, so a
        /// priority is optional.
        /// </summary>
        [ForeignKey("PrioridadeID")]
        public virtual OrdemServicoPrioridade Prioridade { get; set; }
        [ForeignKey("VendedorID")]
        public virtual Pessoa Vendedor { get; set; }

        public virtual ICollection<MarketPlacePedido> MarketPlacePedido { get; set; }
        public virtual ICollection<MovimentoComissao> MovimentoComissao { get; set; }
        public virtual ICollection<MovimentoFormaPagamento> MovimentoFormaPagamento { get; set; }
        public virtual ICollection<MovimentoItem> MovimentoItem { get; set; }
        public virtual ICollection<MovimentoLog> MovimentoLog { get; set; }
        public virtual ICollection<MovimentoObjeto> MovimentoObjeto { get; set; }
        public virtual ICollection<MovimentoOrcamento> MovimentoOrcamento { get; set; }
        public virtual ICollection<MovimentoSituacao> MovimentoSituacao { get; set; }
        /// <summary>
        /// Contas is the only collection the constructor leaves unset, so on a new instance it is
        /// null until it is assigned or loaded.
        /// </summary>
        public virtual ICollection<Models.Financeiro.Conta> Contas { get; set; }

        /// <summary>
        /// Entity Framework neither loads nor saves NotMapped members, and the settable ones stay
        /// null until code fills them.
        /// </summary>
        [NotMapped]
        public string AtendimentoAbertura { get; set; }
        [NotMapped]
        public string AtendimentoCodigo { get; set; }
        [NotMapped]
        public long? AtendimentoID { get; set; }
        /// <summary>
        /// Getter-only and recomputed on each read; the / and : in the pattern take the current
        /// culture's separators.
        /// </summary>
        [NotMapped]
        public string EmissaoFormatado => Emissao.ToString("dd/MM/yyyy HH:mm:ss");
        [NotMapped]
        public string MarketPlaceTipoNome { get; set; }
        [NotMapped]
        public string ModalidadeNome { get; set; }
        [NotMapped]
        public string PessoaNome { get; set; }
        /// <summary>
        /// Returns an empty string when PrevisaoEntrega is null; otherwise it uses the same pattern
        /// as EmissaoFormatado.
        /// </summary>
        [NotMapped]
        public string PrevisaoEntregaFormatado => PrevisaoEntrega.HasValue ? PrevisaoEntrega.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
        [NotMapped]
        public string SituacaoNome { get; set; }
        /// <summary>
        /// N2 uses the current culture: a Total of 1234.5 gives 1,234.50 under en-US and 1.234,50
        /// under pt-BR.
        /// </summary>
        [NotMapped]
        public string TotalFormatado => Total.ToString("N2");

        #region Enumeradores
        /// <summary>
        /// Values of Situacao: 0 open, 1 closed, 2 cancelled (as Romaneio reads them), 3 reversed.
        /// Processado and Cancelar are the names the till summary gives to closed and cancelled.
        /// </summary>
        public enum SituacaoMovimento : byte
        {
            /// <summary>
            /// Names that share a number are the same value, so SituacaoMovimento.Processado ==
            /// SituacaoMovimento.Confirmado is true. ToString on 1 or 2 may return either name, so
            /// compare by value, not by name.
            /// </summary>
            Pendente = 0,
            Confirmado = 1,
            Processado = 1,
            Cancelado = 2,
            Cancelar = 2,
            Estornado = 3
        }

        public enum Situacoes : byte
        {
            /// <summary>
            /// Matches SituacaoMovimento on 0 to 2, but names 3 Devolvido where SituacaoMovimento
            /// says Estornado.
            /// </summary>
            EmAberto = 0,
            Finalizado = 1,
            Cancelado = 2,
            Devolvido = 3
        }

        public enum SituacaoENUM : byte
        {
            /// <summary>
            /// Has no member for 3, so casting a stored 3 gives an unnamed value, and
            /// Enum.IsDefined returns false for it.
            /// </summary>
            Pendente = 0,
            Concluido = 1,
            Cancelado = 2
        }

        /// <summary>
        /// Values of Modalidade, numbered as Enumerador.Movimentacao.VendaModalidade.
        /// </summary>
        public enum ModalidadeMovimento : byte
        {
            /// <summary>
            /// Each member is a constant cast to byte, so a VendaModalidade value outside 0 to 255
            /// stops compilation. The global:: prefix makes Enumerador resolve from the root
            /// namespace rather than from Models.Movimentacao or its parents.
            /// </summary>
            Balcao = (byte)global::Enumerador.Movimentacao.VendaModalidade.Balcao,
            OrdemServico = (byte)global::Enumerador.Movimentacao.VendaModalidade.OrdemServico,
            Comanda = (byte)global::Enumerador.Movimentacao.VendaModalidade.Comanda,
            Encomenda = (byte)global::Enumerador.Movimentacao.VendaModalidade.Encomenda,
            Mesa = (byte)global::Enumerador.Movimentacao.VendaModalidade.Mesa,
            Orcamento = (byte)global::Enumerador.Movimentacao.VendaModalidade.Orcamento
        }

        public enum Modalidades : byte
        {
            Pedido = 0
        }

        public enum MovimentoModalidade : byte
        {
            Presencial = 0,
            Delivery = 1,
            MarketPlace = 2
        }

        /// <summary>
        /// Values of MarketPlaceTipo; the two Aiqfome entries share the Aiqfome number of
        /// Enumerador.Movimentacao.MarketPlaceTipo only where they name the same platform.
        /// </summary>
        public enum MovimentoMarketPlaceTipoEnum : byte
        {
            IntegracaoIFood = 0,
            AiQFome = 19,
            IntegracaoAiqfome = 119
        }

        /// <summary>
        /// Values of Status, the order status that EncomendaStatus names: a delivery run closes
        /// an order with 5 (Finalizada) and a cancellation writes 6.
        /// </summary>
        public enum MovimentoStatus : byte
        {
            /// <summary>
            /// Only 0 and 5 are named here, so any other stored Status casts to an unnamed value.
            /// </summary>
            Aberto = 0,
            Finalizado = 5
        }

        public enum SincronizacaoMovimentoStatus : byte
        {
            NaoSincronizado = 0,
            Sincronizado = 1
        }

        public enum AdiantamentoGerado : byte
        {
            /// <summary>
            /// GERADO is 0, so a default-initialized value of this type reads as GERADO.
            /// </summary>
            GERADO = 0,
            RECEBIDO = 1
        }

        /// <summary>
        /// Values of Natureza: the sale flow writes -1 for an outgoing movement.
        /// </summary>
        public enum NaturezaOperacao : short
        {
            Saida = -1,
            Entrada = 1
        }
        #endregion

        /// <summary>
        /// Closes the movement with its register: Status becomes MovimentoStatus.Finalizado.
        /// </summary>
        public void Close()
        {
            // Only Status changes: Situacao, Edicao and the collections keep their values, and
            // nothing reaches the database until the context saves. Calling it twice leaves Status
            // at 5.
            Status = (byte)MovimentoStatus.Finalizado;
        }

        public Movimento()
        {
            // New instances start with empty sets, so children can be added to an unsaved movement
            // without null checks.
            MarketPlacePedido = new HashSet<MarketPlacePedido>();
            MovimentoComissao = new HashSet<MovimentoComissao>();
            MovimentoFormaPagamento = new HashSet<MovimentoFormaPagamento>();
            MovimentoItem = new HashSet<MovimentoItem>();
            MovimentoLog = new HashSet<MovimentoLog>();
            MovimentoObjeto = new HashSet<MovimentoObjeto>();
            MovimentoOrcamento = new HashSet<MovimentoOrcamento>();
            MovimentoSituacao = new HashSet<MovimentoSituacao>();
        }
    }
}
