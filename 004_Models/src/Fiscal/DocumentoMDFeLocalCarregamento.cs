/*
 * One loading place of an MDFe document, tied to the document and to a municipality through their
 * [ForeignKey] IDs. UFID is a plain byte column with no navigation in this class.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoMDFeLocalCarregamento")]
    public class DocumentoMDFeLocalCarregamento
    {
        [Key]
        public long ID { get; set; }
        public long DocumentoID { get; set; }
        public int MunicipioID { get; set; }
        public byte UFID { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
        [ForeignKey("MunicipioID")]
        public virtual Models.dbo.Municipio Municipio { get; set; }
    }
}
