/*
 * Entity Framework link row of Movimentacao.ItemEstabelecimento pairing one Item with one
 * Estabelecimento. The two strings in the Parâmetros de Tela region are NotMapped, so they travel
 * with the object in memory but are neither saved nor loaded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemEstabelecimento")]
    public class ItemEstabelecimento
    {
        #region Propriedades
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long EstabelecimentoID { get; set; }
        public long ItemID { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Item Item { get; set; }

        #endregion

        #region Parâmetros de Tela
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        /// <summary>
        /// Display here sets Description, not Name, so it supplies description text rather than the
        /// display name.
        /// </summary>
        [NotMapped]
        [Display(Description = "Estabelecimento")]
        public string EstabelecimentoNome { get; set; }
        #endregion
    }
}
