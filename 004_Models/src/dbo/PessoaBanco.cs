/*
 * Entity row for one bank account of a person, linked through PessoaID to its Pessoa and through
 * BancoID to its Banco. Branch, account and their check digits are length-limited text.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>A bank account of a person; Tipo is the account kind.</summary>
    public class PessoaBanco
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long PessoaID { get; set; }
        public int BancoID { get; set; }
        public byte Tipo { get; set; }

        /// <summary>
        /// Kept as strings, so leading zeros in branch and account numbers are preserved; each
        /// check digit sits in its own field of at most two characters.
        /// </summary>
        [StringLength(10, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Agencia { get; set; }
        [StringLength(2, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string AgenciaDV { get; set; }
        [StringLength(20, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Conta { get; set; }
        [StringLength(2, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string ContaDV { get; set; }
        /// <summary>
        /// Marks the person's main account among their PessoaBanco rows.
        /// </summary>
        public bool Principal { get; set; }

        /// <summary>
        /// Banco is the navigation for BancoID; BancoNome below is not stored and holds the bank's
        /// name only when code sets it.
        /// </summary>
        public virtual Banco Banco { get; set; }
        public virtual Pessoa Pessoa { get; set; }

        /// <summary>Filled for the audit text only.</summary>
        [NotMapped]
        public string BancoNome { get; set; }
    }
}
