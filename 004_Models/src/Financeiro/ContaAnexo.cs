/*
 * Maps an attachment row to the bill it belongs to; ContaID is required and names that Conta.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ContaAnexo")]
    public class ContaAnexo
    {
        [Key]
        public long ID { get; set; }
        public long ContaID { get; set; }

        [ForeignKey("ContaID")]
        public virtual Conta Conta { get; set; }
    }
}
