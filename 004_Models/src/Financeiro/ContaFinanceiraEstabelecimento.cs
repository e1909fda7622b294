/*
 * Join entity mapped to Financeiro.ContaFinanceiraEstabelecimento that links one ContaFinanceira
 * to one Estabelecimento through their keys, with unmapped fields for display.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ContaFinanceiraEstabelecimento")]
    public class ContaFinanceiraEstabelecimento
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public int ContaFinanceiraID { get; set; }

        public long EstabelecimentoID { get; set; }

        public virtual ContaFinanceira ContaFinanceira { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Not stored, and nothing in this class sets it. It carries the establishment's GUID as
        /// text, separate from the long EstabelecimentoID.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
        
        [NotMapped]
        [Display(Description = "Estabelecimento")]
        public string EstabelecimentoNome { get; set; }
    }
}
