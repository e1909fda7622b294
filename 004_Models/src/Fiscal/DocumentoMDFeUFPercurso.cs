/*
 * One UFPercurso entry of an MDFe document: each row pairs DocumentoID with a byte UFID, so three
 * states take three rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoMDFeUFPercurso")]
    public class DocumentoMDFeUFPercurso
    {
        [Key]
        public long ID { get; set; }
        public long DocumentoID { get; set; }
        public byte UFID { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
    }
}
