/*
 * Maps a unit of measure allowed for an item to the Movimentacao.ItemMedida table, with a
 * conversion Fator and a Principal flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemMedida")]
    public class ItemMedida
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [Required]
        public Int32 MedidaID { get; set; }
        public Int64 ItemID { get; set; }
        public Boolean Principal { get; set; }
        /// <summary>
        /// The allowed range is 0 to 10000000 inclusive. A value above the top also fails, yet it
        /// shows this same below-zero message.
        /// </summary>
        [Range(0, 10000000, ErrorMessage = "Campo fator de conversão não pode ser menor que 0,00")]
        [Display(Description = "Medida - Fator")]
        public decimal Fator { get; set; }

        public virtual Medida Medida { get; set; }
        public virtual Item Item { get; set; }

        [NotMapped]
        public string MedidaGuid { get; set; }
        [NotMapped]
        [Display(Description = "Medida - Nome")]
        public string MedidaNome { get; set; }
    }
}
