/*
 * Defines read models for listing movements, the filter used to query them, and flat report rows.
 * MovimentoViewModel and MovimentoCompletoViewModel take raw stored values (dates, byte codes,
 * decimals, a GUID) and expose computed string properties that format them, translate codes
 * through GenericEnum lookups, choose a status style keyword and infer a payment description.
 * These properties hold no state and are recomputed on every read. MovimentoFiltroViewModel
 * carries query criteria, and the two Faturamento classes are flat payment rows with a few
 * formatted copies.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Enumerador;
using Enumerador.Movimentacao;

namespace ViewModels.Movimentacao
{
    /// <summary>
    /// Every property from ID through ManifestoChave is stored data; everything after is a
    /// read-only projection of it, so changing a source property changes the projections on their
    /// next read.
    /// </summary>
    public class MovimentoViewModel
    {
        public long ID { get; set; }
        public string GUID { get; set; }
        public string Codigo { get; set; }
        public string CodigoExterno { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime? PrevisaoEntrega { get; set; }
        public DateTime? Entrega { get; set; }
        public DateTime? Cancelamento { get; set; }
        public string PessoaCodigo { get; set; }
        public string PessoaNome { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Frete { get; set; }
        public decimal Total { get; set; }
        public string Vendedor { get; set; }
        public string Operacao { get; set; }
        public string Setor { get; set; }
        /// <summary>
        /// Modalidade, Situacao, AtendimentoTipo and Origem are byte codes whose display names come
        /// from casting to int and passing them through GenericEnum lookups further down.
        /// </summary>
        public byte Modalidade { get; set; }
        public byte Situacao { get; set; }
        /// <summary>
        /// Status is nullable: null makes SituacaoEncomendaNome empty and makes StatusCor return
        /// the same keyword as code 0.
        /// </summary>
        public byte? Status { get; set; }
        public string Observacao { get; set; }
        public long EstabelecimentoID { get; set; }
        public string EstabelecimentoNome { get; set; }
        public string EntregadorNome { get; set; }
        public byte? MarketPlaceTipo { get; set; }
        public byte AtendimentoTipo { get; set; }
        public byte Origem { get; set; }
        public decimal? PrevisaoPagamentoDinheiro { get; set; }
        public decimal? PrevisaoPagamentoDinheiroTroco { get; set; }
        public string UsuarioNome { get; set; }
        public string UsuarioApelido { get; set; }
        public Guid? CaixaGuid { get; set; }
        public int ManifestoSituacao { get; set; }
        public long ManifestoID { get; set; }
        public string ManifestoChave { get; set; }

        /// <summary>
        /// HH is a 24-hour clock and dd/MM puts the zero-padded day before the month; in .NET
        /// custom formats the slash becomes the current culture's date separator.
        /// </summary>
        public string InclusaoFormatado => Inclusao.ToString("dd/MM/yyyy HH:mm");
        public string EmissaoFormatado => Emissao.ToString("dd/MM/yyyy HH:mm");
        /// <summary>
        /// Unlike EmissaoFormatado, this drops the time part.
        /// </summary>
        public string EmissaoCompraFormatado => Emissao.ToString("dd/MM/yyyy");
        /// <summary>
        /// Nullable dates are checked before .Value is read, so a missing date yields an empty
        /// string instead of an exception.
        /// </summary>
        public string PrevisaoEntregaFormatado => PrevisaoEntrega == null ? "" : PrevisaoEntrega.Value.ToString("dd/MM/yyyy HH:mm");
        public string CancelamentoFormatado => Cancelamento == null ? "" : Cancelamento.Value.ToString("dd/MM/yyyy HH:mm");
        public string SituacaoVendaNome => GenericEnum<VendaSituacao>.GetDescription((int)Situacao);
        /// <summary>
        /// The "N" format uses the current culture's separators and default decimal count, so
        /// 1234.5 renders as 1,234.50 in the invariant culture.
        /// </summary>
        public string SubTotalFormatado => SubTotal.ToString("N");
        public string DescontoFormatado => Desconto.ToString("N");
        public string AcrescimoFormatado => Acrescimo.ToString("N");
        public string FreteFormatado => Frete.ToString("N");
        public string TotalFormatado => Total.ToString("N");
        /// <summary>
        /// Concatenation treats null as empty, so a missing code and name still give " - " rather
        /// than throwing.
        /// </summary>
        public string Participante => PessoaCodigo + " - " + PessoaNome;
        /// <summary>
        /// A null Status short-circuits to an empty string; otherwise the nullable value is passed
        /// with an empty string as the second argument.
        /// </summary>
        public string SituacaoEncomendaNome => Status == null ? "" : GenericEnum<EncomendaStatus>.GetDescription(Status, "");
        public string EntregaFormatado => Entrega == null ? "" : Entrega.Value.ToString("dd/MM/yyyy");
        /// <summary>
        /// The code is unwrapped with .Value only after the null check, so a null marketplace type
        /// yields an empty name.
        /// </summary>
        public string MarketPlaceTipoNome => MarketPlaceTipo == null ? "" : GenericEnum<MarketPlaceTipo>.GetDescription(MarketPlaceTipo.Value);

        /// <summary>
        /// Maps Status to a style keyword: 0 gives warning, 1 brown, 2 navy, 3 success, 4 nowrap, 5
        /// lazur, any other value such as 9 gives danger. MovimentoCompletoViewModel.StatusCor
        /// repeats the same table, so a change must be made in both places.
        /// </summary>
        public string StatusCor
        {
            get
            {
                // The null check keeps a null Status out of the switch, so it reaches the final
                // warning return rather than the default danger case.
                if (Status != null)
                    switch (Status)
                    {
                        case 0:
                            return "warning";
                        case 1:
                            return "brown";
                        case 2:
                            return "navy";
                        case 3:
                            return "success";
                        case 4:
                            return "nowrap";
                        case 5:
                            return "lazur";
                        default:
                            return "danger";
                    }

                return "warning";
            }
        }

        public string ModalidadeNome => GenericEnum<VendaModalidade>.GetDescription((int)Modalidade);
        public string AtendimentoTipoNome => GenericEnum<AtendimentoTipo>.GetDescription((int)AtendimentoTipo);
        public string OrigemNome => GenericEnum<VendaOrigem>.GetDescription((int)Origem);

        /// <summary>
        /// A non-null cash forecast wins outright, even when it is zero. Otherwise the note text is
        /// searched for fixed phrases, and with neither the result is empty.
        /// </summary>
        public string PrevisaoPagamento
        {
            get
            {
                if (PrevisaoPagamentoDinheiro != null)
                {
                    // A null change amount counts as zero, and only a strictly positive amount is
                    // shown: change 50 gives "Dinheiro, Troco para: 50.00" in the invariant
                    // culture, while change 0 gives just "Dinheiro".
                    decimal troco = 0;
                    if (PrevisaoPagamentoDinheiroTroco != null)
                        troco = (decimal)PrevisaoPagamentoDinheiroTroco;

                    if (troco > 0)
                        return "Dinheiro, Troco para: " + troco.ToString("N");
                    return "Dinheiro";
                }

                // The phrases are tested in this order and the first hit returns, so a note that
                // holds both the card and cheque phrases yields Cartão. Contains is an ordinal,
                // case-sensitive match, so a lowercase or unaccented variant does not match.
                if (!String.IsNullOrEmpty(Observacao))
                {
                    if (Observacao.Contains("Pagamento em cartão")) return "Cartão";
                    if (Observacao.Contains("Pagamento em cheque")) return "Cheque";
                    if (Observacao.Contains("Pagamento em boleto")) return "Boleto";
                    if (Observacao.Contains("Pagamento em ticket")) return "Ticket";
                    if (Observacao.Contains("Pagamento em crediário")) return "Crediário";
                }

                return "";
            }
        }

        /// <summary>
        /// Prefers the nickname; a null or empty nickname falls back to the full name, which may
        /// itself be null.
        /// </summary>
        public string Usuario
        {
            get
            {
                if (!String.IsNullOrEmpty(UsuarioApelido)) return UsuarioApelido;
                return UsuarioNome;
            }
        }
        /// <summary>
        /// The default Guid text has 32 lowercase hex digits plus hyphens. Removing the hyphens and
        /// upper-casing the first six gives a short tag, so a GUID starting 3f2a9c1b- yields
        /// 3F2A9C. The stripped string always has 32 characters, so Substring(0, 6) cannot overrun,
        /// and a null GUID gives an empty string.
        /// </summary>
        public string CaixaSessao
        {
            get
            {
                if (CaixaGuid != null) return CaixaGuid.Value.ToString().Replace("-", "").Substring(0, 6).ToUpper();
                return "";
            }
        }

        /// <summary>
        /// ManifestoSituacao is already an int, so it is passed without the cast used for the byte
        /// codes.
        /// </summary>
        public string ManifestoSituacaoNome => GenericEnum<Enumerador.Fiscal.ManifestoSituacao>.GetDescription(ManifestoSituacao);
    }

    /// <summary>
    /// Query criteria for movements; the plural ID fields are strings beside their single long
    /// counterparts.
    /// </summary>
    public class MovimentoFiltroViewModel
    {
        /// <summary>
        /// Presets MarketPlaceTipo, AtendimentoTipo and Status to 100, while every other field
        /// keeps its default (0, null, false or DateTime.MinValue). Object initializers run after
        /// this and can override the presets.
        /// </summary>
        public MovimentoFiltroViewModel()
        {
            MarketPlaceTipo = 100;
            AtendimentoTipo = 100;
            Status = 100;
        }
        public byte TipoPeriodo { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public string EstabelecimentoIDs { get; set; }
        public byte Situacao { get; set; }
        public long PessoaID { get; set; }
        public string PessoaIDs { get; set; }
        public string PessoaCodigo { get; set; }
        public string PessoaNome { get; set; }
        public string Codigo { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        public byte Modalidade { get; set; }
        public byte MarketPlaceTipo { get; set; }
        public byte Status { get; set; }
        public long VendedorID { get; set; }
        public string VendedorIDs { get; set; }
        public long EntregadorID { get; set; }
        public byte AtendimentoTipo { get; set; }
        public byte Origem { get; set; }
        public string OperacaoNome { get; set; }
        public string SetorNome { get; set; }
        public bool VisualizarManifesto { get; set; }
    }

    /// <summary>
    /// Puts movement header fields, one item's fields and one payment form's fields side by side in
    /// a single flat object, with Movimento and Item prefixes telling the levels apart. Its
    /// projections mirror MovimentoViewModel but read the prefixed fields. It has no cancellation
    /// date, cash session or manifest members.
    /// </summary>
    public class MovimentoCompletoViewModel
    {
        public long MovimentoIdentificacao { get; set; }
        public string GUID { get; set; }
        public string MovimentoCodigo { get; set; }
        public string EstabelecimentoNome { get; set; }
        public string EstabelecimentoCodigo { get; set; }
        public DateTime MovimentoInclusao { get; set; }
        public DateTime MovimentoEmissao { get; set; }
        public DateTime? PrevisaoEntrega { get; set; }
        public DateTime? Entrega { get; set; }
        public string PessoaCodigo { get; set; }
        public string PessoaNome { get; set; }
        public string VendedorNome { get; set; }
        public decimal MovimentoSubTotal { get; set; }
        public decimal MovimentoDesconto { get; set; }
        public decimal MovimentoAcrescimo { get; set; }
        public decimal MovimentoFrete { get; set; }
        public decimal MovimentoTotal { get; set; }
        public string Vendedor { get; set; }
        public string Operacao { get; set; }
        public string Setor { get; set; }
        public byte Modalidade { get; set; }
        public byte Situacao { get; set; }
        public byte? Status { get; set; }
        public string Observacao { get; set; }
        public string EntregadorNome { get; set; }
        public byte? MarketPlaceTipo { get; set; }
        public byte AtendimentoTipo { get; set; }
        public byte Origem { get; set; }
        public decimal? PrevisaoPagamentoDinheiro { get; set; }
        public decimal? PrevisaoPagamentoDinheiroTroco { get; set; }
        public string UsuarioNome { get; set; }
        public string UsuarioApelido { get; set; }
        public long ItemIdentificacao { get; set; }
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public decimal ItemQde { get; set; }
        public decimal ItemValor { get; set; }
        public decimal ItemDesconto { get; set; }
        public decimal ItemAcrescimo { get; set; }
        public decimal ItemFrete { get; set; }
        public decimal ItemValorTotal { get; set; }
        public string Medida { get; set; }
        public long FormaPagamentoIdentificacao { get; set; }
        public string FormaPagamentoNome { get; set; }
        public decimal FormaPagamentoValor { get; set; }

        /// <summary>
        /// These use the same patterns as MovimentoViewModel, applied to MovimentoInclusao and
        /// MovimentoEmissao.
        /// </summary>
        public string InclusaoFormatado => MovimentoInclusao.ToString("dd/MM/yyyy HH:mm");
        public string EmissaoFormatado => MovimentoEmissao.ToString("dd/MM/yyyy HH:mm");
        public string EmissaoCompraFormatado => MovimentoEmissao.ToString("dd/MM/yyyy");
        public string PrevisaoEntregaFormatado => PrevisaoEntrega == null ? "" : PrevisaoEntrega.Value.ToString("dd/MM/yyyy HH:mm");
        public string SituacaoVendaNome => GenericEnum<VendaSituacao>.GetDescription((int)Situacao);
        public string SubTotalFormatado => MovimentoSubTotal.ToString("N");
        public string DescontoFormatado => MovimentoDesconto.ToString("N");
        public string AcrescimoFormatado => MovimentoAcrescimo.ToString("N");
        public string FreteFormatado => MovimentoFrete.ToString("N");
        public string TotalFormatado => MovimentoTotal.ToString("N");
        public string Participante => PessoaCodigo + " - " + PessoaNome;
        public string SituacaoEncomendaNome => Status == null ? "" : GenericEnum<EncomendaStatus>.GetDescription(Status, "");
        public string EntregaFormatado => Entrega == null ? "" : Entrega.Value.ToString("dd/MM/yyyy");
        public string MarketPlaceTipoNome => MarketPlaceTipo == null ? "" : GenericEnum<MarketPlaceTipo>.GetDescription(MarketPlaceTipo.Value);

        /// <summary>
        /// Same table as MovimentoViewModel.StatusCor: codes 0 to 5 map to fixed keywords, other
        /// codes give danger and null gives warning.
        /// </summary>
        public string StatusCor
        {
            get
            {
                if (Status != null)
                    switch (Status)
                    {
                        case 0:
                            return "warning";
                        case 1:
                            return "brown";
                        case 2:
                            return "navy";
                        case 3:
                            return "success";
                        case 4:
                            return "nowrap";
                        case 5:
                            return "lazur";
                        default:
                            return "danger";
                    }

                return "warning";
            }
        }

        public string ModalidadeNome => GenericEnum<VendaModalidade>.GetDescription((int)Modalidade);
        public string AtendimentoTipoNome => GenericEnum<AtendimentoTipo>.GetDescription((int)AtendimentoTipo);
        public string OrigemNome => GenericEnum<VendaOrigem>.GetDescription((int)Origem);

        /// <summary>
        /// Same rules as MovimentoViewModel.PrevisaoPagamento: a non-null cash forecast gives
        /// Dinheiro, with the change appended only when it is above zero; otherwise it returns the
        /// first matching payment phrase in Observacao, or else an empty string.
        /// </summary>
        public string PrevisaoPagamento

        {
            get
            {
                if (PrevisaoPagamentoDinheiro != null)
                {
                    decimal troco = 0;
                    if (PrevisaoPagamentoDinheiroTroco != null)
                        troco = (decimal)PrevisaoPagamentoDinheiroTroco;

                    if (troco > 0)
                        return "Dinheiro, Troco para: " + troco.ToString("N");
                    return "Dinheiro";
                }


                if (!String.IsNullOrEmpty(Observacao))
                {
                    if (Observacao.Contains("Pagamento em cartão")) return "Cartão";
                    if (Observacao.Contains("Pagamento em cheque")) return "Cheque";
                    if (Observacao.Contains("Pagamento em boleto")) return "Boleto";
                    if (Observacao.Contains("Pagamento em ticket")) return "Ticket";
                    if (Observacao.Contains("Pagamento em crediário")) return "Crediário";
                }

                return "";
            }
        }

        public string Usuario

        {
            get
            {
                if (!String.IsNullOrEmpty(UsuarioApelido)) return UsuarioApelido;
                return UsuarioNome;
            }
        }
    }

    /// <summary>
    /// One payment-form value of a movement for a daily billing row. Only Emissao, shown without
    /// time, and Valor get formatted copies.
    /// </summary>
    public class FaturamentoDiarioFormaPagamentoViewModel
    {
        public long MovimentoID { get; set; }
        public string ReferenciaMes { get; set; }
        public DateTime Emissao { get; set; }
        public byte FormaPagamentoTipo { get; set; }
        public decimal Valor { get; set; }
        public string FormaPagamentoNome { get; set; }
        public decimal ComissaoValor { get; set; }
        public string PessoaNome { get; set; }
        public string EstabelecimentoNome { get; set; }
        public string EmissaoFormatado => Emissao.ToString("dd/MM/yyyy");
        public string ValorFormatado => Valor.ToString("N");
    }

    /// <summary>
    /// Extends the daily row with an apportioned amount, the movement subtotal, surcharge and
    /// total, and seller and payment form IDs. ValorRateado is stored, not computed here, and Total
    /// and ComissaoValor have no formatted copies.
    /// </summary>
    public class FaturamentoDiarioFormaPagamentoRateadoViewModel
    {
        public long MovimentoID { get; set; }
        public string ReferenciaMes { get; set; }
        public DateTime Emissao { get; set; }
        public byte FormaPagamentoTipo { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorRateado { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Total { get; set; }
        public long VendedorID { get; set; }
        public long FormaPagamentoID { get; set; }
        public string FormaPagamentoNome { get; set; }
        public decimal ComissaoValor { get; set; }
        public string PessoaNome { get; set; }
        public string VendedorNome { get; set; }
        public string EstabelecimentoNome { get; set; }
        public string EmissaoFormatado => Emissao.ToString("dd/MM/yyyy");
        public string ValorFormatado => Valor.ToString("N");
        public string ValorRateadoFormatado => ValorRateado.ToString("N");
        public string SubTotalFormatado => SubTotal.ToString("N");
        public string AcrescimoFormatado => Acrescimo.ToString("N");
    }
}
