/*
 * Maps one reference from a Documento, required through DocumentoID, to another document described
 * by its own key, model, series, number and issuer fields. PessoaReferenciadoID and UFID are plain
 * nullable values with no navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoDocumentoReferenciado")]
    public class DocumentoDocumentoReferenciado
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string CNPJ { get; set; }
        public string Chave { get; set; }
        public long DocumentoID { get; set; }
        public string ECF { get; set; }
        public DateTime? EmissaoReferenciado { get; set; }
        public string Modelo { get; set; }
        public long? Numero { get; set; }
        public string NumeroCOO { get; set; }
        public byte Operacao { get; set; }
        public long? PessoaReferenciadoID { get; set; }
        public string Serie { get; set; }
        public string SubSerie { get; set; }
        /// <summary>
        /// A nullable byte, so a state code above 255 cannot be stored, and null means none was
        /// given.
        /// </summary>
        public byte? UFID { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
    }
}
