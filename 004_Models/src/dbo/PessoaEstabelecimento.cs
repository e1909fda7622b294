/*
 * Links a Pessoa to an Estabelecimento; unlike the other link rows here, its key is an int.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using ViewModels;
    
    public class PessoaEstabelecimento
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long PessoaID { get; set; }
        public long EstabelecimentoID { get; set; }

        /// <summary>
        /// EstabelecimentoNome and EstabelecimentoGuid are not stored; they carry display text and
        /// an identifier string with the object only.
        /// </summary>
        [NotMapped]
        [Display(Description = "Estabelecimento")]
        public string EstabelecimentoNome { get; set; }

        public virtual Pessoa Pessoa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
