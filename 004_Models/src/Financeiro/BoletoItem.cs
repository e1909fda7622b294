/*
 * Maps one Financeiro.BoletoItem row, which ties a Boleto to one Conta and one Pessoa with its own
 * Valor. The matching key columns back the three navigations, and Vencimento is a NotMapped
 * nullable date kept only in memory.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.BoletoItem")]
    public class BoletoItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long BoletoID { get; set; }
        public long ContaID { get; set; }
        public long PessoaID { get; set; }
        public decimal Valor { get; set; }

        //NAVEGAÇÃO

        public virtual Boleto Boleto { get; set; }
        public virtual Conta Conta { get; set; }
        public virtual Pessoa Pessoa { get; set; }

        //EXTRA

        [NotMapped]
        public DateTime? Vencimento { get; set; }
    }
}
