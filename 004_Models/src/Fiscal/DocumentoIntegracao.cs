/*
 * Maps a Fiscal.DocumentoIntegracao row that ties a Documento to an IntegracaoID with a code, a
 * type and a nullable item count. IntegracaoID has no navigation property in this class.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoIntegracao")]
    public class DocumentoIntegracao
    {
        [Key]
        public long ID { get; set; }
        public string Codigo { get; set; }
        public long DocumentoID { get; set; }
        public long IntegracaoID { get; set; }
        public short? QtdeItems { get; set; }
        public byte Tipo { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
    }
}
