/*
 * Links a fiscal document to a movement row through two required IDs. It also stores a QtdeItems
 * count (a short, so at most 32,767) and a ValorTotal for the pair.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoMovimento")]
    public class DocumentoMovimento
    {
        [Key]
        public long ID { get; set; }
        public long DocumentoID { get; set; }
        public long MovimentoID { get; set; }
        public short QtdeItems { get; set; }
        public decimal ValorTotal { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
        [ForeignKey("MovimentoID")]
        public virtual Models.Movimentacao.Movimento Movimento { get; set; }

        /// <summary>
        /// Not stored: carries the movement's GUID as text alongside the numeric MovimentoID.
        /// </summary>
        [NotMapped]
        public string MovimentoGUID { get; set; }
    }
}
