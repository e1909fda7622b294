/*
 * Entity row that links a person to a payment method they may use, through PessoaID and
 * FormaPagamentoID. Two unmapped strings carry the method's GUID and name for code that needs
 * them.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Models.Financeiro;

    /// <summary>A payment method a person may use; Tipo repeats the method's TipoFormaPagamento.</summary>
    public class PessoaFormaPagamento
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long PessoaID { get; set; }
        public int FormaPagamentoID { get; set; }
        public byte Tipo { get; set; }

        public virtual Pessoa Pessoa { get; set; }
        public virtual FormaPagamento FormaPagamento { get; set; }

        /// <summary>
        /// Not mapped to a column, so it is never saved or loaded with the row and holds a value
        /// only when code sets it.
        /// </summary>
        [NotMapped]
        public string FormaPagamentoGuid { get; set; }

        /// <summary>Filled for the audit text only.</summary>
        [NotMapped]
        public string FormaPagamentoNome { get; set; }
    }
}
