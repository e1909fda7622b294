/*
 * Maps one row of table Estoque.BalancoItemLote, a quantity broken out by lot, manufacture, serial
 * and optional expiry under a BalancoItem, with a byte Contagem.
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
    [Table("Estoque.BalancoItemLote")]
    public class BalancoItemLote
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long BalancoItemID { get; set; }
        public decimal Qtde { get; set; }

        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        public DateTime? DataVencimento { get; set; }
        /// <summary>
        /// Starts at 0 on each new object, so it is stored as 0 unless set.
        /// </summary>
        public byte Contagem { get; set; } = 0;

        public virtual BalancoItem BalancoItem { get; set; }
    }
}
