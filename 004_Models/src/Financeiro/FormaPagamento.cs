/*
 * Maps a payment method of a company: its type, model, origin and card or integration settings,
 * the financial account and collecting agent it settles into, and the conditions and
 * establishments it is offered under. Conta refers to it through FormaPagamentoID and
 * PrevisaoFormaPagamentoID. Several NotMapped fields carry names and GUID strings of related rows
 * and are not stored in the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Financeiro;

namespace Models.Financeiro
{
    [Table("Financeiro.FormaPagamento")]
    public class FormaPagamento
    {
        public FormaPagamento()
        {
            // Only the two join collections are created here; Unidades stays null on a new
            // instance until it is assigned or loaded.
            this.FormaPagamentoCondicaoPagamento = new HashSet<FormaPagamentoCondicaoPagamento>();
            this.FormaPagamentoEstabelecimento = new HashSet<FormaPagamentoEstabelecimento>();
        }

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public byte Status { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// Nullable; the FormaPagamentoEstabelecimento collection holds establishment links as
        /// separate rows alongside this single optional one.
        /// </summary>
        public long? EstabelecimentoID { get; set; }
        public bool Ativo { get; set; }
        public decimal? CartaoTaxa { get; set; }
        public string Chave { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string Codigo { get; set; }
        /// <summary>
        /// Both links are optional int keys; their navigations are null when the key is null.
        /// </summary>
        public int? ContaFinanceiraAgenteCobradorID { get; set; }
        public int? ContaFinanceiraID { get; set; }
        public string CredenciadoraCartao { get; set; }
        public int? Dias { get; set; }
        public bool EditarParcela { get; set; }
        public byte? Fintech { get; set; }
        public string Imagem { get; set; }
        public byte Modelo { get; set; }
        public string Nome { get; set; }
        public byte? OperacaoTipo { get; set; }
        public byte? Operadora { get; set; }
        public byte Origem { get; set; }
        public bool? PagamentoImediato { get; set; }
        public long? PessoaID { get; set; }
        public bool TEF { get; set; }
        public byte Tipo { get; set; }
        public bool Venda { get; set; }

        [ForeignKey("ContaFinanceiraID")]
        public virtual ContaFinanceira ContaFinanceira { get; set; }
        [ForeignKey("ContaFinanceiraAgenteCobradorID")]
        public virtual ContaFinanceiraAgenteCobrador ContaFinanceiraAgenteCobrador { get; set; }
        [ForeignKey("EstabelecimentoID")]
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        [ForeignKey("PessoaID")]
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual ICollection<FormaPagamentoCondicaoPagamento> FormaPagamentoCondicaoPagamento { get; set; }
        public virtual ICollection<FormaPagamentoEstabelecimento> FormaPagamentoEstabelecimento { get; set; }
        public virtual ICollection<Models.Localizacao.Unidade> Unidades { get; set; }

        [NotMapped]
        public string AdministradoraNome { get; set; }
        /// <summary>
        /// These GUID fields are plain strings, not Guid, and are not mapped, so whatever fills
        /// them must convert the values and they are not persisted.
        /// </summary>
        [NotMapped]
        public string ContaFinanceiraAgenteCobradorGUID { get; set; }
        [NotMapped]
        public string ContaFinanceiraAgenteCobradorNome { get; set; }
        [NotMapped]
        public string ContaFinanceiraGUID { get; set; }
        [NotMapped]
        public string ContaFinanceiraNome { get; set; }
        [NotMapped]
        public string EdicaoFormatado
        {
            get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parses with pt-BR rules, day before month; a null string yields DateTime.MinValue
            // and text that does not parse throws FormatException.
            set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
        [NotMapped]
        public string InclusaoFormatado
        {
            get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        [NotMapped]
        public string OperacaoTipoNome { get { return OperacaoTipo == null ? "" : GenericEnum<FormaPagamentoOperacao>.GetDescription((int)OperacaoTipo.Value); } }
        [NotMapped]
        public string PessoaGUID { get; set; }
        [NotMapped]
        public string TipoNome { get { return GenericEnum<FormaPagamentoTipo>.GetDescription(Tipo); } }

        /// <summary>
        /// Int-based while the Origem property is a byte, so comparing them needs a cast.
        /// </summary>
        public enum Origens
        {
            normal = 0,
            sangria = 1,
            suprimento = 2
        }

        /// <summary>
        /// TIPO_FINANCEIRO, Type and Enums.FormasPagamentoTipo each name 0 Dinheiro, so a Tipo of 0
        /// reads the same through any of them.
        /// </summary>
        public enum TIPO_FINANCEIRO
        {
            DINHEIRO = 0
        }

        public enum Type
        {
            Dinheiro = 0
        }
    }
}
