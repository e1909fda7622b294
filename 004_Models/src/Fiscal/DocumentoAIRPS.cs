/*
 * Maps a Fiscal.DocumentoAIRPS row holding an RPS number and token for a company and
 * establishment. Its nullable document, batch and batch item keys have no navigation properties
 * here, so related rows must be loaded by ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoAIRPS")]
    public class DocumentoAIRPS
    {
        [Key]
        public long ID { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public DateTime? DataUtilizacao { get; set; }
        public long? DocumentoID { get; set; }
        public long? DocumentoLoteID { get; set; }
        public long? DocumentoLoteItemID { get; set; }
        public string NumeroRPS { get; set; }
        public string TokenRPS { get; set; }
    }
}
