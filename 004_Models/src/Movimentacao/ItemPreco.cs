/*
 * Entity Framework row of table Movimentacao.ItemPreco that pairs one Item with one Preco record
 * and stores profit and price amounts for that pairing.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemPreco")]
    public class ItemPreco
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [Required]
        public int PrecoID { get; set; }
        public long ItemID { get; set; }
        /// <summary>
        /// Validation accepts any value down to decimal.MinValue but rejects positives above 17
        /// nines, so 99999999999999999 passes and 100000000000000000 fails.
        /// </summary>
        [Range(typeof(decimal), "-79228162514264337593543950335", "99999999999999999")]
        [System.ComponentModel.DataAnnotations.DataType(DataType.Currency)]
        public decimal Lucro { get; set; }
        [Range(typeof(decimal), "-79228162514264337593543950335", "99999999999999999")]
        [System.ComponentModel.DataAnnotations.DataType(DataType.Currency)]
        public decimal LucroReal { get; set; }

        /// <summary>
        /// The price amount owns the name Preco, so the navigation to the Preco entity is called
        /// Preco1.
        /// </summary>
        [Display(Description = "Tabela de Preço")]
        [SkipTracking(AuditoriaCampoTipo.DoNotTrackAnyTime)]
        public decimal Preco { get; set; }
        public decimal PrecoMinimo { get; set; }

        /// <summary>
        /// Without this attribute the navigation name Preco1 would not match PrecoID.
        /// </summary>
        [ForeignKey("PrecoID")]
        public virtual Preco Preco1 { get; set; }
        public virtual Item Item { get; set; }

        /// <summary>
        /// Unmapped, so these values never reach the table.
        /// </summary>
        [NotMapped]
        public string PrecoGuid { get; set; }
        [NotMapped]
        public string PrecoNome { get; set; }
    }
}
