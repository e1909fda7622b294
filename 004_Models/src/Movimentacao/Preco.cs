/*
 * Maps a price table to Movimentacao.Preco, with change tracking. It holds a code and a name, both
 * length-limited, plus a type, a percentage, and Status and Situacao bytes. Collections link the
 * table to item prices, establishments, payment forms and users. The NotMapped members describe
 * the type via ItemTipo and convert Inclusao and Edicao to and from text. The date text uses a
 * fixed pattern, and parsing uses pt-BR.
 */
using Enumerador.Movimentacao;
using Enumerador.Seguranca;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.Preco")]
    [TrackChanges("Preço", "Movimentacao/Preco")]
    public class Preco
    {
        /// <summary>
        /// All four link collections start empty, so a new price table can collect links before it
        /// is saved.
        /// </summary>
        public Preco()
        {
            this.ItemPreco = new HashSet<ItemPreco>();
            this.PrecoEstabelecimento = new HashSet<PrecoEstabelecimento>();
            this.PrecoFormaPagamento = new HashSet<PrecoFormaPagamento>();
            this.PrecoUsuario = new HashSet<PrecoUsuario>();
        }

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Display(Name = "Código")]
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        /// <summary>
        /// The audit attribute is given ItemTipo, the same enum TipoNome uses to describe Tipo.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Lista, typeof(ItemTipo))]
        public byte Tipo { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Monetario)]
        public decimal Percentual { get; set; }
        [SkipTracking(false)]
        public byte Status { get; set; }
        [SkipTracking(false)]
        public byte Situacao { get; set; } = (byte)Situacoes.Ativo;

        /// <summary>
        /// Values of Situacao: closing a register sets the prices none of its movements used to
        /// Inativo.
        /// </summary>
        public enum Situacoes : byte
        {
            Inativo = 0,
            Ativo = 1
        }

        /// <summary>
        /// Unlike the collections, this navigation is not virtual, so Entity Framework lazy-loading
        /// proxies will not fill it on access.
        /// </summary>
        public Empresa Empresa { get; set; }
        public virtual ICollection<ItemPreco> ItemPreco { get; set; }
        public virtual ICollection<PrecoEstabelecimento> PrecoEstabelecimento { get; set; }
        public virtual ICollection<PrecoFormaPagamento> PrecoFormaPagamento { get; set; }
        public virtual ICollection<PrecoUsuario> PrecoUsuario { get; set; }

        [Display(Name = "Tipo")]
        [NotMapped]
        public string TipoNome { get { return Enumerador.GenericEnum<ItemTipo>.GetDescription(this.Tipo); } }
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        /// <summary>
        /// In-memory only; it is not linked to the PrecoEstabelecimento collection.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
