/*
 * Entity row for a file attached to a person, linked to its Pessoa through PessoaID; the
 * attributes require a name of at most 100 characters and a stored path.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>A file attached to a person; Caminho is relative to the upload address.</summary>
    public class PessoaAnexo
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long PessoaID { get; set; }

        /// <summary>
        /// In the message, {0} takes the field name and {1} the limit of 100.
        /// </summary>
        [Required, StringLength(100, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        [Required]
        public string Caminho { get; set; }
        public string Extensao { get; set; }

        public virtual Pessoa Pessoa { get; set; }
    }
}
