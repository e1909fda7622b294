/*
 * Link row placing one document in one lot. Each [ForeignKey] names the scalar ID that carries its
 * relation, and both IDs are non-nullable, so both relations are required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoLoteItem")]
    public class DocumentoLoteItem
    {
        [Key]
        public long ID { get; set; }
        public long DocumentoID { get; set; }
        public long DocumentoLoteID { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
        [ForeignKey("DocumentoLoteID")]
        public virtual DocumentoLote DocumentoLote { get; set; }
    }
}
