/*
 * Links one coupon to one person (Pessoa) through CupomID and PessoaID, with PessoaGuid kept as
 * unmapped text beside the keys.
 */
using System;
using Models.dbo;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Models.Movimentacao
{
    [Table("Movimentacao.CupomPessoa")]
    public class CupomPessoa
    {
        //Atributos
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [Required]
        public int CupomID { get; set; }
        /// <summary>
        /// Not marked [Required], but as a non-nullable Int64 it is always present and defaults to
        /// 0.
        /// </summary>
        public Int64 PessoaID { get; set; }

        //Relacionamento
        public virtual Pessoa Pessoa { get; set; }

        //Não mapeados
        [NotMapped]
        public string PessoaGuid { get; set; }
    }
}
