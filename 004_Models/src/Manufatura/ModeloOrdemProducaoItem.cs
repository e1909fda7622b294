/*
 * Maps one item line of a production order template: the item id, a quantity and a Tipo byte,
 * linked back to its ModeloOrdemProducao through ModeloOrdemProducaoID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Movimentacao;

namespace Models.Manufatura
{
    [Table("Manufatura.ModeloOrdemProducaoItem")]
    public class ModeloOrdemProducaoItem
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int ModeloOrdemProducaoID { get; set; }
        public long ItemID { get; set; }
        /// <summary>
        /// A raw byte; no enum or description property is attached to it in this class.
        /// </summary>
        public byte Tipo { get; set; }
        public decimal Qde { get; set; }

        public virtual ModeloOrdemProducao ModeloOrdemProducao { get; set; }
        public virtual Item Item { get; set; }
    }
}
