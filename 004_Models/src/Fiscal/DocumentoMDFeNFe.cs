/*
 * Records an access key (Chave) carried by an MDFe document. DocumentoOrigemID is nullable and has
 * no navigation here, so a row may hold a key with no origin ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoMDFeNFe")]
    public class DocumentoMDFeNFe
    {
        [Key]
        public long ID { get; set; }
        public string Chave { get; set; }
        public long DocumentoID { get; set; }
        public long? DocumentoOrigemID { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
    }
}
