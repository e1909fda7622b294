/*
 * Entity Framework entity for Movimentacao.ColetagemAdicional: an extra Quantidade of one Item
 * under one Coletagem, with a ResponsavelID. It declares no navigation properties, so these links
 * are key columns only.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ColetagemAdicional")]
    public class ColetagemAdicional
    {
        #region Propriedades

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int ColetagemID { get; set; }
        public long ItemID { get; set; }
        public long ResponsavelID { get; set; }
        public decimal Quantidade { get; set; }

        #endregion
    }
}
