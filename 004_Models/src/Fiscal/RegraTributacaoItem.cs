/*
 * Maps a Fiscal.RegraTributacaoItem row that pairs one RegraTributacao with one Item, collected by
 * RegraTributacao.RegraTributacaoItem.
 */
using Models.dbo;
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.RegraTributacaoItem")]
    public class RegraTributacaoItem
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int RegraTributacaoID { get; set; }

        /// <summary>
        /// A long key. ItemGUID below is its NotMapped text companion and is not stored.
        /// </summary>
        public long ItemID { get; set; }

        public virtual RegraTributacao RegraTributacao { get; set; }

        public virtual Item Item { get; set; }

        [NotMapped]
        public string ItemGUID { get; set; }
    }
}
