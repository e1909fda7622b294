/*
 * Maps one row of table Estoque.AcertoAjusteItemLote, a quantity broken out by lot, manufacture
 * and serial text and an optional expiry date, under the AcertoAjusteItem keyed by
 * AcertoAjusteItemID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlClient;

namespace Models.Estoque
{
    [Table("Estoque.AcertoAjusteItemLote")]
    public class AcertoAjusteItemLote
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long AcertoAjusteItemID { get; set; }
        public decimal Qtde { get; set; }

        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// Nullable, so a row with no expiry stores null instead of a default date.
        /// </summary>
        public DateTime? DataVencimento { get; set; }

        public virtual AcertoAjusteItem AcertoAjusteItem { get; set; }
    }
}
