/*
 * A driver of one MDFe traction vehicle. CondutorID is nullable and has no navigation here, so a
 * driver may rest on CondutorCPF and CondutorNome alone.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoMDFeVeiculoTracaoCondutor")]
    public class DocumentoMDFeVeiculoTracaoCondutor
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string CondutorCPF { get; set; }
        public long? CondutorID { get; set; }
        public string CondutorNome { get; set; }
        public long DocumentoMDFeVeiculoTracaoID { get; set; }

        [ForeignKey("DocumentoMDFeVeiculoTracaoID")]
        public virtual DocumentoMDFeVeiculoTracao DocumentoMDFeVeiculoTracao { get; set; }
    }
}
