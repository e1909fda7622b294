/*
 * Entity for table Estoque.TransferenciaEstoqueItemLoteAutorizado: a lot entry under one
 * TransferenciaEstoqueItem, holding a quantity and lot, manufacture and serial texts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Estoque
{
    [Table("Estoque.TransferenciaEstoqueItemLoteAutorizado")]
    public class TransferenciaEstoqueItemLoteAutorizado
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
        /// The only nullable date here, so a lot row may have no expiry; Fabricacao is free text,
        /// not a DateTime.
        /// </summary>
        public DateTime? DataVencimento { get; set; }

        public virtual TransferenciaEstoqueItem TransferenciaEstoqueItem { get; set; }
    }
}
