/*
 * Maps one price change of an item to the Movimentacao.ItemPrecoHistorico table. It stores the
 * price, minimum price, margin and real margin, each next to its previous value. It also links the
 * price list, an optional person and an optional movement. OrigemNome turns the stored Origem byte
 * into text through the ItemPrecoHistoricoOrigem enumerator.
 */
using Enumerador;
using Enumerador.Movimentacao;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemPrecoHistorico")]
    public class ItemPrecoHistorico
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Byte Origem { get; set; }
        [Required]
        public Int32 PrecoID { get; set; }
        public Int64 ItemID { get; set; }
        public Int64? PessoaID { get; set; }
        /// <summary>
        /// The lower bound equals decimal.MinValue, so only the 99999999999999999 ceiling limits
        /// the four margin fields.
        /// </summary>
        [Range(typeof(decimal), "-79228162514264337593543950335", "99999999999999999")]
        [DataType(DataType.Currency)]
        public decimal Lucro { get; set; }
        [Range(typeof(decimal), "-79228162514264337593543950335", "99999999999999999")]
        [DataType(DataType.Currency)]
        public decimal LucroAnterior { get; set; }
        [Range(typeof(decimal), "-79228162514264337593543950335", "99999999999999999")]
        [DataType(DataType.Currency)]
        public decimal LucroReal { get; set; }
        [Range(typeof(decimal), "-79228162514264337593543950335", "99999999999999999")]
        [DataType(DataType.Currency)]
        public decimal LucroRealAnterior { get; set; }
        public decimal PrecoAnterior { get; set; }
        public decimal Preco { get; set; }
        public decimal PrecoMinimo { get; set; }
        public decimal PrecoMinimoAnterior { get; set; }
        public Int64? MovimentoID { get; set; }

        /// <summary>
        /// The decimal Preco property already holds the name Preco, so this navigation is Preco1,
        /// and ForeignKey binds it to PrecoID.
        /// </summary>
        [ForeignKey("PrecoID")]
        public virtual Preco Preco1 { get; set; }
        public virtual Item Item { get; set; }
        public virtual dbo.Pessoa Pessoa { get; set; }

        /// <summary>
        /// Read-only and unmapped, it is computed from Origem on each read, so it follows any
        /// change to that byte.
        /// </summary>
        [NotMapped]
        public string OrigemNome
        {
            get
            {
                return GenericEnum<ItemPrecoHistoricoOrigem>.GetDescription(this.Origem);
            }
        }
    }
}
