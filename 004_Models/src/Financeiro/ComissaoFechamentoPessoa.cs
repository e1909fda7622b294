/*
 * Maps one row of Financeiro.ComissaoFechamentoPessoa that ties a Pessoa, and optionally a Conta,
 * to a parent ComissaoFechamento through ComissaoFechamentoID. It owns its
 * ComissaoFechamentoPessoaItem rows, and the constructor starts that collection empty so items can
 * be added to a new row at once.
 */
using Models.dbo;
using Models.Movimentacao;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ComissaoFechamentoPessoa")]
    public class ComissaoFechamentoPessoa
    {
        public ComissaoFechamentoPessoa()
        {
            this.ComissaoFechamentoPessoaItem = new HashSet<ComissaoFechamentoPessoaItem>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }

        public long ComissaoFechamentoID { get; set; }
        public long PessoaID { get; set; }
        /// <summary>
        /// Nullable, so a row can exist with no Conta linked, while PessoaID and
        /// ComissaoFechamentoID are always required.
        /// </summary>
        public long? ContaID { get; set; }
        public decimal Valor { get; set; }
        public decimal Total { get; set; }

        public virtual Pessoa Pessoa { get; set; }
        public virtual Conta Conta { get; set; }

        public virtual ComissaoFechamento ComissaoFechamento { get; set; }
        public virtual ICollection<ComissaoFechamentoPessoaItem> ComissaoFechamentoPessoaItem { get; set; }
    }
}
