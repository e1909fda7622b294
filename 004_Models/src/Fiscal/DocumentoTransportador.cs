/*
 * Carrier data for a fiscal document: plate, RNTC and vehicle as plain strings, plus an optional
 * municipality. MunicipioID is nullable, and when it is null the Municipio navigation stays null
 * too.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoTransportador")]
    public class DocumentoTransportador
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long DocumentoID { get; set; }
        public int? MunicipioID { get; set; }
        public string Placa { get; set; }
        public string RNTC { get; set; }
        public string Veiculo { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
        [ForeignKey("MunicipioID")]
        public virtual Models.dbo.Municipio Municipio { get; set; }
    }
}
