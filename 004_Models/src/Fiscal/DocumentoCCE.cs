/*
 * Maps a Fiscal.DocumentoCCE row attached to one Documento through the required DocumentoID.
 * Sequencia is a byte, so it holds 0 to 255, and Autorizacao stays null until a time is set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoCCE")]
    public class DocumentoCCE
    {
        [Key]
        public long ID { get; set; }
        public DateTime? Autorizacao { get; set; }
        public string Chave { get; set; }
        public long DocumentoID { get; set; }
        public string Motivo { get; set; }
        public byte Sequencia { get; set; }
        public byte Situacao { get; set; }
        public string XML { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
    }
}
