/*
 * Maps one dated supplier price of an ItemFornecedor row to the
 * Movimentacao.ItemFornecedorPrecoDiferencial table. Inicio is always set, while Fim is nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemFornecedorPrecoDiferencial")]
    public class ItemFornecedorPrecoDiferencial
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [Required]
        public Int64 ItemFornecedorID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Fim { get; set; }
        public Decimal Valor { get; set; }
    }
}
