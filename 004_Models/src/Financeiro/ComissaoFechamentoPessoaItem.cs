/*
 * Maps one row of Financeiro.ComissaoFechamentoPessoaItem under a ComissaoFechamentoPessoa, with
 * optional links to a Processo, a Conta and a Movimento and the amounts Valor, Quantidade and
 * Total. The class holds no logic, so Total is whatever value is assigned and is not computed from
 * Valor and Quantidade.
 */
using Models.Crm;
using Models.Movimentacao;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ComissaoFechamentoPessoaItem")]
    public class ComissaoFechamentoPessoaItem
    {
        public ComissaoFechamentoPessoaItem()
        {
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }

        public long ComissaoFechamentoPessoaID { get; set; }
        /// <summary>
        /// All three references are nullable, so an item may point at any mix of Processo, Conta
        /// and Movimento, including none of them.
        /// </summary>
        public long? ProcessoID { get; set; }
        public long? ContaID { get; set; }
        public long? MovimentoID { get; set; }
        public decimal Valor { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Total { get; set; }

        public virtual Processo Processo { get; set; }
        public virtual Conta Conta { get; set; }
        public virtual Models.Movimentacao.Movimento Movimento { get; set; }
        public virtual ComissaoFechamentoPessoa ComissaoFechamentoPessoa { get; set; }
    }
}
