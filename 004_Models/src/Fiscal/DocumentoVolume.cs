/*
 * One packed volume of a fiscal document, with Especie, Marca, Numeracao, Quantidade and gross and
 * net weight. The seals on it are held in DocumentoVolumeLacre rows that point back by
 * DocumentoVolumeID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoVolume")]
    public class DocumentoVolume
    {
        public DocumentoVolume()
        {
            // Starts empty so seals can be added before saving. The set compares by reference,
            // since DocumentoVolumeLacre does not override Equals, so two seals with an equal
            // Numero are both kept.
            this.DocumentoVolumeLacre = new HashSet<DocumentoVolumeLacre>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long DocumentoID { get; set; }
        public string Especie { get; set; }
        public string Marca { get; set; }
        public string Numeracao { get; set; }
        public decimal PesoBruto { get; set; }
        public decimal PesoLiquido { get; set; }
        public int Quantidade { get; set; }

        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
        public virtual ICollection<DocumentoVolumeLacre> DocumentoVolumeLacre { get; set; }
    }
}
