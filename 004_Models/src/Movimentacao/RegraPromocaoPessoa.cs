/*
 * Maps one link between a RegraPromocao and a Pessoa, both by long keys, with navigation
 * properties to each.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Movimentacao.RegraPromocaoPessoa")]
    public class RegraPromocaoPessoa
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long RegraPromocaoID { get; set; }
        public long PessoaID { get; set; }

        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual RegraPromocao RegraPromocao { get; set; }

        /// <summary>
        /// Unstored GUID text. Only PessoaID is saved, and this class never derives it from here.
        /// </summary>
        [NotMapped]
        public string PessoaGuid { get; set; }
    }
}
