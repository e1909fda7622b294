/*
 * Maps a quote (orçamento) header to the Movimentacao.Orcamento table through Entity Framework
 * annotations. It holds the amounts (discount, surcharge, subtotal, total), a validity date, and
 * sync flags. It links to the company, establishment, customer, optional seller and price table.
 * It owns collections of item lines and payment lines. Properties marked NotMapped are never
 * stored: some build display text from stored fields on every read, and the rest are plain strings
 * that exist only in memory.
 */
using Enumerador.Movimentacao;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.Orcamento")]
    public class Orcamento
    {
        /// <summary>
        /// Only the item and payment collections start as empty sets, so callers can add to them
        /// without a null check. MovimentoOrcamento is left null on a new instance until it is
        /// assigned or loaded.
        /// </summary>
        public Orcamento()
        {
            this.OrcamentoItem = new HashSet<OrcamentoItem>();
            this.OrcamentoFormaPagamento = new HashSet<OrcamentoFormaPagamento>();
        }
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Situacao { get; set; }
        public int PrecoID { get; set; }
        public string Codigo { get; set; }
        public DateTime Validade { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public string Observacao { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.Display(Name = "Participante")]
        public long PessoaID { get; set; }
        /// <summary>
        /// Nullable, so a quote may have no seller; the Vendedor navigation then stays null.
        /// </summary>
        public long? VendedorID { get; set; }
        /// <summary>
        /// 0: Pendente
        /// 1: Sincronizado
        /// </summary>
        public byte SincronizacaoStatus { get; set; }
        public byte SincronizacaoTipo { get; set; }
        public long? SincronizacaoID { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        /// <summary>
        /// ForeignKey is needed because Pessoa appears twice. Pessoa pairs with PessoaID by naming
        /// convention, while Vendedor has no matching name and is tied to VendedorID here.
        /// </summary>
        [ForeignKey(nameof(VendedorID))]
        public virtual Pessoa Vendedor { get; set; }
        public virtual Preco Preco { get; set; }
        public virtual ICollection<MovimentoOrcamento> MovimentoOrcamento { get; set; }
        public virtual ICollection<OrcamentoItem> OrcamentoItem { get; set; }
        public virtual ICollection<OrcamentoFormaPagamento> OrcamentoFormaPagamento { get; set; }

        /// <summary>
        /// Turns the raw Situacao byte into its OrcamentoSituacao description on every read, so it
        /// always follows the stored value.
        /// </summary>
        [NotMapped]
        public string SituacaoNome { get => Enumerador.GenericEnum<OrcamentoSituacao>.GetDescription(this.Situacao); }
        /// <summary>
        /// Only status 1 reads "Sim"; 0 and any other byte read "Não".
        /// </summary>
        [NotMapped]
        public string SincronizacaoStatusFormatado { get => this.SincronizacaoStatus == 1 ? "Sim" : "Não"; }
        /// <summary>
        /// ToShortDateString follows the current thread culture, so the text can differ between
        /// servers, unlike the fixed pattern of InclusaoFormatado.
        /// </summary>
        [NotMapped]
        public string ValidadeFormatado { get => this.Validade.ToShortDateString(); }
        /// <summary>
        /// Fixed day/month/year pattern with 24-hour hours and minutes; seconds are dropped.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get => this.Inclusao.ToString("dd/MM/yyyy HH:mm"); }
        /// <summary>
        /// This and the following string properties are plain in-memory values; nothing in this
        /// class fills them from the foreign keys.
        /// </summary>
        [NotMapped]
        public string PessoaGUID { get; set; }
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
        [NotMapped]
        public string PrecoGUID { get; set; }
        [NotMapped]
        public string VendedorGUID { get; set; }
        [NotMapped]
        public string UsuarioGUID { get; set; }
        [NotMapped]
        public string Data { get; set; }
    }
}
