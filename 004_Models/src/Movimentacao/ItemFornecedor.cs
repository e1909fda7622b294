/*
 * Maps a supplier's reference for an item to the Movimentacao.ItemFornecedor table. It links the
 * item to a Pessoa acting as supplier and to an optional unit, and owns a collection of dated
 * differential prices. The Codigo, Nome and Guid strings are unmapped and exist only in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemFornecedor")]
    public class ItemFornecedor
    {
        /// <summary>
        /// The price collection starts empty, so a new link can take prices before anything is
        /// loaded.
        /// </summary>
        public ItemFornecedor()
        {
            this.ItemFornecedorPrecoDiferencial = new HashSet<ItemFornecedorPrecoDiferencial>();
        }

        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [Required]
        public Int64 FornecedorID { get; set; }
        public Int64 ItemID { get; set; }
        [NotMapped]
        [Display(Description = "Fornecedor - Código")]
        public string FornecedorCodigo { get; set; }
        [NotMapped]
        [Display(Description = "Fornecedor - Nome")]
        public string FornecedorNome { get; set; }
        [NotMapped]
        [Display(Description = "Fornecedor - Medida")]
        public string MedidaNome { get; set; }
        /// <summary>
        /// Required rejects null, empty and whitespace-only text by default, so a blank reference
        /// fails validation with this message.
        /// </summary>
        [Required(ErrorMessage = "Campo referência do fornecedor obrigatório")]
        [Display(Description = "Fornecedor - Referência")]
        public string Referencia { get; set; }
        public int? MedidaID { get; set; }

        public virtual dbo.Pessoa Fornecedor { get; set; }
        public virtual Item Item { get; set; }
        public virtual Medida Medida { get; set; }

        [NotMapped]
        public string FornecedorGuid { get; set; }

        public virtual ICollection<ItemFornecedorPrecoDiferencial> ItemFornecedorPrecoDiferencial { get; set; }
    }
}
