/*
 * Links one coupon to one neighbourhood (Bairro) through CupomID and BairroID, and BairroGuid is
 * unmapped text carried alongside.
 */
using System;
using Models.dbo;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Models.Movimentacao
{
    [Table("Movimentacao.CupomBairro")]
    public class CupomBairro
    {
        //Atributos
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        /// <summary>
        /// A non-nullable int always has a value, so [Required] still passes when it is left at 0.
        /// </summary>
        [Required]
        public int CupomID { get; set; }
        public Int64 BairroID { get; set; }

        //Relacionamento
        public virtual Bairro Bairro { get; set; }

        //Não mapeados
        [NotMapped]
        public string BairroGuid { get; set; }
    }
}
