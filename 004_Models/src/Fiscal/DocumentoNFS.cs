/*
 * Adds NFS fields to a fiscal document through DocumentoID: two dates (Competencia, Prestacao),
 * free text in OutrasInformacoes, two flags, and several byte codes kept as raw numbers with no
 * enum type in this class.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoNFS")]
    public class DocumentoNFS
    {
        [Key]
        public long ID { get; set; }
        public DateTime Competencia { get; set; }
        public long DocumentoID { get; set; }
        public byte Exigibilidade { get; set; }
        public bool IncetivadorCultural { get; set; }
        public byte NaturezaOperacao { get; set; }
        public bool OptanteSimplesNacional { get; set; }
        public string OutrasInformacoes { get; set; }
        public DateTime Prestacao { get; set; }
        public byte RPSTipo { get; set; }
        public byte RegimeEspecialTributacao { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
    }
}
