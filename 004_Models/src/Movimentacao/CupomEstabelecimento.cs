/*
 * Links one coupon to one establishment through CupomID and EstabelecimentoID, with a navigation
 * only to the Estabelecimento side, and EstabelecimentoGuid is unmapped text.
 */
using System;
using Models.dbo;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Models.Movimentacao
{
    [Table("Movimentacao.CupomEstabelecimento")]
    public class CupomEstabelecimento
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
        /// Int64 while CupomID is int, matching the key type of Estabelecimento.
        /// </summary>
        public Int64 EstabelecimentoID { get; set; }

        //Relacionamento
        public virtual Estabelecimento Estabelecimento { get; set; }

        //Não mapeados
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
