using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ContaComissao")]
    public class ContaComissao
    {
        [Key]
        public long ID { get; set; }
        public long ComissionadoID { get; set; }
        public long ContaID { get; set; }
        public byte Situacao { get; set; }
        public byte Tipo { get; set; }
        public decimal Valor { get; set; }

        [ForeignKey("ContaID")]
        public virtual Conta Conta { get; set; }
    }
}
