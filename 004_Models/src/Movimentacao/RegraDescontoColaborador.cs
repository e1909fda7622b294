/*
 * Maps one link between a RegraDesconto and a Pessoa. The rule key is an int, while PessoaID is a
 * long.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.RegraDescontoColaborador")]
    public class RegraDescontoColaborador
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int RegraDescontoID { get; set; }
        public long PessoaID { get; set; }
    
        public virtual RegraDesconto RegraDesconto { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }

        /// <summary>
        /// Unstored text for the rule and person GUIDs; setting these changes neither foreign key.
        /// </summary>
        [NotMapped]
        public string RegraDescontoGuid { get; set; }

        [NotMapped]
        public string PessoaGuid { get; set; }
    }
}
