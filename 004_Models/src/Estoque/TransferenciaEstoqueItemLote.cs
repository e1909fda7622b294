/*
 * Maps one row of table Estoque.TransferenciaEstoqueItemLote, a quantity broken out by lot,
 * manufacture, serial and optional expiry under the TransferenciaEstoqueItem keyed by
 * TransferenciaEstoqueItemID, in the same form as the other lot tables.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlClient;

using Models.dbo;
using Models.Seguranca;
using Models.Movimentacao;

namespace Models.Estoque
{
    [Table("Estoque.TransferenciaEstoqueItemLote")]
    public class TransferenciaEstoqueItemLote
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long TransferenciaEstoqueItemID { get; set; }
        public decimal Qtde { get; set; }

        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// Nullable, so a lot without an expiry stores null.
        /// </summary>
        public DateTime? DataVencimento { get; set; }

        public virtual TransferenciaEstoqueItem TransferenciaEstoqueItem { get; set; }
    }
}
