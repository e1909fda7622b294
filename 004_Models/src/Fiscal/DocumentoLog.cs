/*
 * Stores one log entry about a fiscal document, keyed back to it by DocumentoID. No navigation is
 * declared, so the document is not loaded with the entry, and NF may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoLog")]
    public class DocumentoLog
    {
        [Key]
        public long ID { get; set; }
        public DateTime Data { get; set; }
        public string Detalhe { get; set; }
        public long DocumentoID { get; set; }
        public string Modelo { get; set; }
        public string Motivo { get; set; }
        public long? NF { get; set; }
        public string Serie { get; set; }
        public byte Situacao { get; set; }
    }
}
