/*
 * Describes a traction vehicle used by an MDFe document. It ties the document to a Frota vehicle
 * row, holds owner and RNTRC data for that vehicle, and owns the list of drivers in
 * DocumentoMDFeVeiculoTracaoCondutor, whose rows point back here by DocumentoMDFeVeiculoTracaoID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoMDFeVeiculoTracao")]
    public class DocumentoMDFeVeiculoTracao
    {
        public DocumentoMDFeVeiculoTracao()
        {
            // Starts empty so drivers can be attached to a new vehicle before it is saved.
            this.DocumentoMDFeVeiculoTracaoCondutor = new HashSet<DocumentoMDFeVeiculoTracaoCondutor>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string CIOT { get; set; }
        public string CodigoAgendamentoPorto { get; set; }
        public long DocumentoID { get; set; }
        public string ProprietarioCPFCNPJ { get; set; }
        public string ProprietarioIE { get; set; }
        public bool ProprietarioNaoEmitente { get; set; }
        public string ProprietarioNome { get; set; }
        public string RNTRC { get; set; }
        public string RNTRCProprietario { get; set; }
        /// <summary>
        /// TipoProprietario and UFID are nullable, so owner type and state may be left unset,
        /// unlike the required VeiculoID.
        /// </summary>
        public byte? TipoProprietario { get; set; }
        public byte? UFID { get; set; }
        public long VeiculoID { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
        [ForeignKey("VeiculoID")]
        public virtual Models.Frota.Veiculo Veiculo { get; set; }
        public virtual ICollection<DocumentoMDFeVeiculoTracaoCondutor> DocumentoMDFeVeiculoTracaoCondutor { get; set; }
    }
}
